/*
 * Formats a length given in Revit internal units as display text, using the Units passed at
 * construction. The false argument asks for display formatting rather than editing formatting.
 */
using Calrerel.Stratus.Works.Revit.Interfaces;
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class DoubleFormatter : IDoubleFormatter
    {
        private Units _units;
        public DoubleFormatter(Units units)
        {
            _units = units;
        }

        public string Format(double value)
        {
            return UnitFormatUtils.Format(_units, new ForgeTypeId("autodesk.spec.aec:length"), value, false);
        }
    }
}
