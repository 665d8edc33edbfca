/*
 * Selection filter whose rule depends on the LimitSelection setting, read on every call. When the
 * setting is on, only conduits pass; when it is off, elements in the conduit fitting category pass
 * as well.
 */
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Stratus.Works.Revit.Filters
{
    public class ConduitSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            // With LimitSelection off, fittings are matched by category only. Unlike
            // ConduitFilter, there is no FamilyInstance check.
            return !WorksApplication.SettingsViewModel.LocalSettings.LimitSelection
                ? element is Conduit || element.Category != null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting
                : element is Conduit;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
