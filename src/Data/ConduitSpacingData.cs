/*
 * Holds one row of conduit spacing data: a size label with its horizontal and vertical spacing
 * values, set through the constructor or the public setters.
 */
namespace Calrerel.Stratus.Works.Revit.Data
{
    public class ConduitSpacingData
    {
        public string Size { get; set; }

        public double HorizontalSpacing { get; set; }

        public double VerticalSpacing { get; set; }

        public ConduitSpacingData(string tradeSize, double horizontalSpacing, double verticalSpacing)
        {
            Size = tradeSize;
            HorizontalSpacing = horizontalSpacing;
            VerticalSpacing = verticalSpacing;
        }
    }
}
