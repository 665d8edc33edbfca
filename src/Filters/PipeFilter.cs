/*
 * Selection filter for piping. It accepts Pipe segments, pipe fittings that are family instances,
 * and fabrication parts in the Piping domain. One flag covers straights and one covers fittings.
 * The branches are tried in order, so a Pipe or a matching fitting never reaches the fabrication
 * checks. References are always refused.
 */
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Stratus.Works.Revit.Filters
{
    public class PipeFilter : ISelectionFilter
    {
        bool isAllowPipe;
        bool isAllowPipeFitting;

        /// <summary>
        /// The constructor parameter names differ from the fields they set; both default to true.
        /// </summary>
        public PipeFilter(bool isAllowPiping = true, bool isAllowPipingFitting = true)
        {
            isAllowPipe = isAllowPiping;
            isAllowPipeFitting = isAllowPipingFitting;
        }

        public bool AllowElement(Element elem)
        {
            bool result = false;
            if (elem == null)
            {
                result = false;
            }
            else if (isAllowPipe && (elem is Pipe))
            {
                result = true;
            }
            else if (isAllowPipeFitting && (elem.Category != null)
                && elem.Category.Id.IntegerValue.Equals((int)BuiltInCategory.OST_PipeFitting)
                && elem is FamilyInstance)
            {
                result = true;
            }
            else if (elem is FabricationPart fabPart)
            {
                // With isAllowPipe on, a Piping fabrication straight passes.
                if (isAllowPipe)
                {
                    if (fabPart.DomainType.Equals(ConnectorDomainType.Piping))
                    {
                        if (fabPart.IsAStraight())
                        {
                            result = true;
                        }
                    }
                }
                // With isAllowPipeFitting on, any Piping fabrication part that is not a hanger
                // passes, straights included. So with this flag on, isAllowPipe no longer limits
                // which fabrication straights pass.
                if (isAllowPipeFitting)
                {
                    if (!fabPart.IsAHanger())
                    {
                        if (fabPart.DomainType.Equals(ConnectorDomainType.Piping))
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
