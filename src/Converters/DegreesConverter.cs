/*
 * Formats radian values as whole-degree text with a degree sign. With parameter "List" it joins a
 * List<double> with commas; otherwise it converts a single value, and parameter "IgnoreZeros"
 * blanks an exact zero.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    public class DegreesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter != null && parameter.ToString() == "List")
            {
                var list = value as List<double>;
                if (list != null)
                {
                    string result = "";
                    foreach (var rad in list)
                    {
                        if (!string.IsNullOrEmpty(result))
                            result += ", ";
                        // F0 rounds to a whole number, so 1.5708 radians gives about 90.0002 and
                        // shows as "90°".
                        result += (rad * 180 / Math.PI).ToString("F0") + "°";
                    }
                    return result;
                }
            }
            else
            {
                // A null value converts to 0 here, so it shows "0°" unless IgnoreZeros is set.
                var rad = System.Convert.ToDouble(value);

                if (rad == 0 && parameter != null && parameter.ToString() == "IgnoreZeros")
                {
                    return string.Empty;
                }

                return (rad * 180 / Math.PI).ToString("F0") + "°";
            }

            // Reached when the List parameter is given but the value is not a List<double>.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null; // One-way only
        }
    }
}
