/*
 * Revit selection filter that accepts cable tray segments and cable tray fittings, with a
 * constructor flag for each kind; both flags default to on. Picking a reference is always refused.
 */
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Stratus.Works.Revit.Filters
{
    public class CableTrayFilter : ISelectionFilter
    {
        bool isAllowCableTray;
        bool isAllowCableTrayFitting;

        public CableTrayFilter(bool isAllowCableTray = true, bool isAllowCableTrayFitting = true)
        {
            this.isAllowCableTray = isAllowCableTray;
            this.isAllowCableTrayFitting = isAllowCableTrayFitting;
        }

        public bool AllowElement(Element elem)
        {
            bool result = false;
            // A null element is rejected before any of its properties are read.
            if (elem == null)
            {
                result = false;
            }
            else if (isAllowCableTray && (elem is CableTray))
            {
                result = true;
            }
            else if (isAllowCableTrayFitting && (elem.Category != null))
            {
                // A fitting passes only if it has the cable tray fitting category and is also a
                // FamilyInstance. An element of any other type in that category is rejected.
                if (elem.Category.Id.IntegerValue.Equals((int)BuiltInCategory.OST_CableTrayFitting))
                {
                    if (elem is FamilyInstance)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        public bool AllowReference(Reference refer, XYZ pos)
        {
            return false;
        }
    }
}
