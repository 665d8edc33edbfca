using Calrerel.Stratus.Works.Revit.Helpers;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>
    /// Feet values shown as feet, inches and fractions (ConduitRoutingHelper.FormatFeetInchFraction):
    /// offset rise, run and length, elevations, and the spacing matrix keys the spacing lookups compare.
    /// </summary>
    public class FeetInchFormattingTests
    {
        [Fact]
        public void FeetInchesAndFractionsJoinAsTheyAreRead()
        {
            Assert.Equal("4' 7-1/4\"", ConduitRoutingHelper.FormatFeetInchFraction(4 + 7.25 / 12));
            Assert.Equal("1' 1/2\"", ConduitRoutingHelper.FormatFeetInchFraction(1 + 0.5 / 12));
            Assert.Equal("10\"", ConduitRoutingHelper.FormatFeetInchFraction(10.0 / 12));
            Assert.Equal("-2' 3\"", ConduitRoutingHelper.FormatFeetInchFraction(-2.25));
            Assert.Equal("", ConduitRoutingHelper.FormatFeetInchFraction(0));
        }

        [Fact]
        public void RoundingToThePrecisionCarriesIntoInchesAndFeet()
        {
            Assert.Equal("2'", ConduitRoutingHelper.FormatFeetInchFraction(1 + 11.999 / 12));
            Assert.Equal("1/64\"", ConduitRoutingHelper.FormatFeetInchFraction(1.0 / 64 / 12, 64));
            // A precision outside 2..64 falls back to sixteenths, where 1/64" rounds away.
            Assert.Equal("", ConduitRoutingHelper.FormatFeetInchFraction(1.0 / 64 / 12, 10));
        }
    }
}
