/*
 * Provides two WPF value converters. One renders a length in feet using the active Revit
 * document's units, and the other maps a bool to a Visibility value driven by flags in the
 * converter parameter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Converters
{
	[ValueConversion(typeof(double), typeof(string))]
	public class FeetAndInchesConverter : IValueConverter
	{
		/// <summary>
		/// Shared by every instance; when it is unset or invalid, Convert falls back to plain
		/// decimal feet.
		/// </summary>
		public static Document? _Document;
		public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
		{
			var retFirst = System.Convert.ToDouble(value); //always in feet
			// Only an exact zero with the IgnoreZeros parameter gives an empty string.
			if (retFirst == 0.0D && null != parameter && parameter.ToString() == "IgnoreZeros")
				return string.Empty;

			// With a valid document the value is formatted in its length units; otherwise it shows
			// three decimals, e.g. 2.5 becomes 2.500.
			if (_Document != null && _Document.IsValidObject)
				return UnitFormatUtils.Format(_Document.GetUnits(), SpecTypeId.Length, retFirst, false);
            else
			    return retFirst.ToString("F3");
		}

		/// <summary>
		/// Conversion back is not supported and returns null.
		/// </summary>
		public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The parameter is a semicolon list of the flags Collapsed and Invert, e.g.
            // Invert;Collapsed.
            string[] extras = new string[0];
            if (parameter != null)
            {
                extras = parameter.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // The hidden state defaults to Hidden, which keeps layout space; the Collapsed flag
            // removes the space instead.
            var collapsed = System.Windows.Visibility.Hidden;
            if (extras.Contains<string>("Collapsed"))
            {
                collapsed = System.Windows.Visibility.Collapsed;
            }

            // Only a boxed true counts as true; null and non-bool values take the false branch.
            // With Invert;Collapsed, true yields Collapsed.
            if (true.Equals(value))
            {
                if (extras.Contains("Invert"))
                    return collapsed;

                return System.Windows.Visibility.Visible;
            }
            else
            {
                if (extras.Contains("Invert"))
                    return System.Windows.Visibility.Visible;

                return collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
