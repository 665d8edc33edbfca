/*
 * Selection filter that accepts only conduit fittings whose part type, read through GetPartType,
 * equals the Sleeve value. The document passed to the constructor is stored but AllowElement never
 * reads it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Helpers;

namespace Calrerel.Stratus.Works.Revit.Filters
{
    public class CouplingSelectionFilter : ISelectionFilter
    {
        private Document doc;

        public CouplingSelectionFilter(Document document)
        {
            doc = document;
        }

        public bool AllowElement(Element element)
        {
            // GetPartType runs for every element offered, before the category test, so it is also
            // called on elements the category check would reject.
            int PartType = element.GetPartType();          
            return element.Category != null && PartType == (int)Works.PartType.Sleeve && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
