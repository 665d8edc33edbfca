/*
 * Static slot for a feet-and-inches converter; it stays null until something assigns it.
 */
using Calrerel.Stratus.Works.Revit.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    public static class ExternalConverters
    {
        public static IFeetAndInchesConverter FeetAndInchesConverter;
    }
}
