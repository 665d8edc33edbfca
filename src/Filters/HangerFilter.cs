/*
 * Selection filter for hangers. It accepts generic-model family instances whose family name
 * exactly matches a fixed set of names. One flag enables the eight names in the multiple-hanger
 * group and another enables the single-hanger name; both default to on. Names are compared with
 * case-sensitive string equality, so a family with any other name, including a renamed copy, is
 * rejected. References are never accepted.
 */
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Stratus.Works.Revit.Filters
{
    public class HangerFilter : ISelectionFilter
    {
        bool isAllowMultipleHanger;
        bool isAllowSingleHanger;

        public HangerFilter(bool isAllowMultipleHanger = true, bool isAllowSingleHanger = true)
        {
            this.isAllowMultipleHanger = isAllowMultipleHanger;
            this.isAllowSingleHanger = isAllowSingleHanger;
        }

        public bool AllowElement(Element elem)
        {
            bool result = false;
            if (elem == null)
            {
                result = false;
            }
            else if ((elem.Category != null) && elem.Category.Id.IntegerValue.Equals((int)BuiltInCategory.OST_GenericModel))
            {
                // Generic models that are not FamilyInstance objects leave result false.
                if (elem is FamilyInstance hanger)
                {
                    if (isAllowMultipleHanger)
                    {
                        // If any of the eight listed names matches, the method returns at once and
                        // the single-hanger check is skipped.
                        if (hanger.Symbol.Family.Name.Equals("DEWALT RT-01") ||
                            hanger.Symbol.Family.Name.Equals("DEWALT RT-02") ||
                            hanger.Symbol.Family.Name.Equals("DEWALT RT-03") ||
                            hanger.Symbol.Family.Name.Equals("DEWALT RT-04") ||
                            hanger.Symbol.Family.Name.Equals("DEWALT RT-05") ||
                            hanger.Symbol.Family.Name.Equals("DEWALT DVS") ||
                            hanger.Symbol.Family.Name.Equals("DEWALT DST") ||
                            hanger.Symbol.Family.Name.Equals("DEWALT SST"))
                        {
                            result = true;
                            return result;
                        }
                    }

                    // This check is reached when the multiple-hanger flag is off or no listed name
                    // matched.
                    if (isAllowSingleHanger && hanger.Symbol.Family.Name.Equals("DEWALT SVS"))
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
