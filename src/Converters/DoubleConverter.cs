/*
 * Shows a double with two decimals and parses edited text back into a double.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;

namespace Calrerel.Stratus.Works.Revit.Converters
{

    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // F2 rounds for display, so 3.14159 shows as "3.14".
            return System.Convert.ToDouble(value).ToString("F2");
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var input = value.ToString();
            double result = 0f;

            // Text that does not parse returns UnsetValue instead of a number.
            if (!Double.TryParse(input, out result))
                return DependencyProperty.UnsetValue;

            return result;
        }
    }
}
