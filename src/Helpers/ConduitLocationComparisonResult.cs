/*
 * Plain settable record pairing a direction label with horizontal and vertical distances; it
 * neither computes nor checks any value.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class ConduitLocationComparisonResult
    {
        public string Direction { get; set; }
        public double HorizontalDistance { get; set; }
        public double VerticalDistance { get; set; }
    }
}
