/*
 * Selection filter for conduits, conduit fittings and flexible pipes, with a constructor flag for
 * each kind. Conduits and fittings are on by default; flex pipes are off. The branches are tested
 * in order and the first one that matches decides the result. References are never accepted.
 */
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Stratus.Works.Revit.Filters
{
    public class ConduitFilter : ISelectionFilter
    {
        bool isAllowConduit;
        bool isAllowConduitFitting;
        bool isAllowFlexPipe;

        public ConduitFilter(bool isAllowConduit = true, bool isAllowConduitFitting = true, bool isAllowFlexPipe = false)
        {
            this.isAllowConduit = isAllowConduit;
            this.isAllowConduitFitting = isAllowConduitFitting;
            this.isAllowFlexPipe = isAllowFlexPipe;
        }

        public bool AllowElement(Element elem)
        {
            bool result = false;
            if (elem == null)
            {
                result = false;
            }
            else if (isAllowConduit && (elem is Conduit))
            {
                result = true;
            }
            else if (isAllowConduitFitting && (elem.Category != null)
                && elem.Category.Id.IntegerValue.Equals((int)BuiltInCategory.OST_ConduitFitting)
                && elem is FamilyInstance)
            {
                result = true;
            }
            else if(isAllowFlexPipe && elem is FlexPipe && elem.Category != null)
            {
                if (elem.Category.Id.IntegerValue.Equals((int)BuiltInCategory.OST_FlexPipeCurves))
                {
                    result = true;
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
