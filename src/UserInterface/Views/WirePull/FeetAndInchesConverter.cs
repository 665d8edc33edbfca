/*
 * Formats a length for display using the units of the current Revit document. When no valid
 * document is set, it falls back to three decimals.
 */
using Autodesk.Revit.DB;
using System;
using System.Windows.Data;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
    class FeetAndInchesConverter : IValueConverter
    {
        /// <summary>
        /// The field is static and set from outside, so every instance formats with whichever
        /// document was set last.
        /// </summary>
        public static Document _Document;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double stringValue = System.Convert.ToDouble(value);

            if (stringValue == 0 && parameter != null && parameter.ToString() == "IgnoreZeros")
            {
                return string.Empty;
            }

            if (_Document != null && _Document.IsValidObject)
            {
                return UnitFormatUtils.Format(_Document.GetUnits(), new ForgeTypeId("autodesk.spec.aec:length"), stringValue, false);
            }

            // Example: 12.5 becomes "12.500", a bare number with no unit text.
            return stringValue.ToString("F3");

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
