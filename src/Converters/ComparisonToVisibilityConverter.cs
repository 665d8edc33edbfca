/*
 * Picks one of two Visibility values by testing whether the bound value matches the converter
 * parameter. A XAML parameter is usually a string, so the test is chosen by the value's runtime
 * type, and the parameter is parsed or turned into a string to match it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    public class ComparisonToVisibilityConverter : IValueConverter
    {

        /// <summary>
        /// With no initializer this defaults to Visible, the zero value of Visibility.
        /// </summary>
        public Visibility EqualValue { get; set; }
        public Visibility NotEqualValue { get; set; } = Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return NotEqualValue;

            bool isEqual = false;

            // Handle different types
            if (value is int intValue && int.TryParse(parameter.ToString(), out int intParam))
            {
                isEqual = (intValue == intParam);
            }
            else if (value is double doubleValue && double.TryParse(parameter.ToString(), out double doubleParam))
            {
                // Doubles match within 0.0001, so 2.00005 equals parameter "2".
                isEqual = Math.Abs(doubleValue - doubleParam) < 0.0001;
            }
            else if (value is string stringValue)
            {
                isEqual = stringValue.Equals(parameter.ToString());
            }
            else if (value.GetType().IsEnum)
            {
                // It's already an enum value, just compare directly
                if (parameter.GetType().IsEnum && parameter.GetType() == value.GetType())
                {
                    isEqual = value.Equals(parameter);
                }
                else
                {
                    // Try parsing the parameter as the appropriate enum type
                    try
                    {
                        // Parsing ignores case, so "open" matches a member named Open; an unknown
                        // name throws and leaves isEqual false.
                        object paramEnum = Enum.Parse(value.GetType(), parameter.ToString(), true);
                        if (paramEnum != null)
                        {
                            isEqual = value.Equals(paramEnum);
                        }
                    }
                    catch
                    {
                        // Not compatible, return false
                    }
                }
            }
            else
            {
                // Default object comparison
                isEqual = value.Equals(parameter);
            }

            return isEqual ? EqualValue : NotEqualValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only true writes the parameter back; false or null leaves the source unchanged.
            if (value != null && value.Equals(true))
                return parameter;

            return Binding.DoNothing;
        }
    }
}
