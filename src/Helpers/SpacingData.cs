/*
 * Pairs a diameter with its minimum horizontal and vertical spacing, as settable values.
 */
using Autodesk.Revit.DB.Electrical;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class SpacingData
    {
        public double Diameter { get; set; }
        public double MinimumHorizontalSpacing { get; set; }
        public double MinimumVerticalSpacing { get; set; }
    }
}
