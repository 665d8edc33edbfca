/*
 * Selection filter for HVAC ductwork. It accepts Duct segments, duct fittings that are family
 * instances, and fabrication parts in the HVAC domain. One flag covers straights and one covers
 * fittings. The branches are tried in order, so a Duct or a matching fitting never reaches the
 * fabrication checks. References are always refused.
 */
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Stratus.Works.Revit.Filters
{
    public class DuctFilter : ISelectionFilter
    {
        bool isAllowDuct;
        bool isAllowDuctFitting;

        public DuctFilter(bool isAllowDuct = true, bool isAllowDuctFitting = true)
        {
            this.isAllowDuct = isAllowDuct;
            this.isAllowDuctFitting = isAllowDuctFitting;
        }

        public bool AllowElement(Element elem)
        {
            bool result = false;
            if (elem == null)
            {
                result = false;
            }
            else if (isAllowDuct && (elem is Duct))
            {
                result = true;
            }
            else if (isAllowDuctFitting && (elem.Category != null)
                && elem.Category.Id.IntegerValue.Equals((int)BuiltInCategory.OST_DuctFitting)
                && elem is FamilyInstance)
            {
                result = true;
            }
            else if (elem is FabricationPart facPart)
            {
                // With isAllowDuct on, an HVAC fabrication straight passes.
                if (isAllowDuct)
                {
                    if (facPart.DomainType.Equals(ConnectorDomainType.Hvac))
                    {
                        if (facPart.IsAStraight())
                        {
                            result = true;
                        }
                    }
                }
                // With isAllowDuctFitting on, any HVAC fabrication part that is not a hanger
                // passes, straights included. So once this flag is on, turning isAllowDuct off no
                // longer excludes fabrication straights.
                if (isAllowDuctFitting)
                {
                    if (!facPart.IsAHanger())
                    {
                        if (facPart.DomainType.Equals(ConnectorDomainType.Hvac))
                        {
                            result = true;
                        }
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
