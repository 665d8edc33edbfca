/*
 * Formats angles stored in radians as whole degrees for display. It handles either a single value
 * or, with the List parameter, a comma-separated series.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
    class DegreesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter != null && parameter.ToString() == "List")
            {
                var stringList = value as List<double>;
                if (stringList != null)
                {
                    string list = "";
                    foreach (var item in stringList)
                    {
                        if (!string.IsNullOrEmpty(list))
                        {
                            list += ", ";
                        }

                        // Example: π/2 gives 90 and π/6 gives 30, so a list of 1.5708 and 0.5236
                        // shows as "90°, 30°". F0 rounds to whole degrees.
                        list += (item * 180 / Math.PI).ToString("F0") + "°";

                    }
                    return list;
                }
            }
            else
            {
                double stringValue = System.Convert.ToDouble(value);

                if (stringValue == 0 && parameter != null && parameter.ToString() == "IgnoreZeros")
                {
                    return string.Empty;
                }

                return (stringValue * 180 / Math.PI).ToString("F0") + "°";
            }
            // This is reached only when List was asked for but the value is not a List<double>.
            return string.Empty;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
