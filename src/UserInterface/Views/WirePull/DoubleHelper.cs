using System;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
    public static class DoubleHelper
    {
        /// <summary>
        /// Normalize the decimal number
        /// </summary>
        public static decimal Normalize(this decimal value)
        {
            // Dividing by 1 with 28 scale digits drops trailing zeros: 2.5000m becomes 2.5m.
            return value / 1.0000000000000000000000000000m;
        }

        /// <summary>
        /// Rounds the double to 4 places and removes extra decimal places
        /// </summary>
        public static string FormatDouble(double value)
        {
            // For example 3.14159 gives "3.1416" and 2.0 gives "2". Format and parse use the
            // current culture.
            return System.Convert.ToDecimal(value.ToString("F4")).Normalize().ToString();
        }
    }
}
