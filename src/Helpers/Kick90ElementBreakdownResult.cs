/*
 * Plain data holder with an Oriented flag and three elements, two offset legs and an offset body,
 * each paired with a direction vector.
 */
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class Kick90ElementBreakdownResult
    {
        public bool Oriented { get; set; }
        public Element OffsetLeg1 { get; set; }
        public XYZ OffsetLeg1Direction { get; set; }
        public Element OffsetLeg2 { get; set; }
        public XYZ OffsetLeg2Direction { get; set; }
        public Element OffsetBody { get; set; }
        public XYZ OffsetDirection { get; set; }
    }
}
