/*
 * Keeps only selected corners of a bound CornerRadius and zeroes the rest, using a four-character
 * mask passed as the converter parameter. Mask characters map in order to top-left, top-right,
 * bottom-right and bottom-left, and any character other than '0' keeps that corner.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    public class CornerRadiusMaskConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Set default all to zero and override
            CornerRadius maskedCornerRadius = new CornerRadius(0);

            //Make sure value and parameter are valid
            CornerRadius opCornerRadius;
            // A non-CornerRadius value or a non-string parameter returns all corners zero rather
            // than failing.
            if (!(value is CornerRadius))
                return maskedCornerRadius;
            else
                opCornerRadius = (CornerRadius)value;

            if (!(parameter is string))
                return maskedCornerRadius;

            //Check for formatting %%%%
            string maskString = (string)parameter;

            // Spaces and commas are stripped only when the raw mask is not already four
            // characters, so "1, 0, 0, 1" becomes "1001" and keeps top-left and bottom-left.
            if (maskString.Length != 4)
            {
                maskString = maskString.Replace(" ", ""); //Strip spaces
                maskString = maskString.Replace(",", ""); //Strip comma separation
            }

            if (maskString.Length == 4)
            {
                if (maskString[0] != '0')
                    maskedCornerRadius.TopLeft = opCornerRadius.TopLeft;
                if (maskString[1] != '0')
                    maskedCornerRadius.TopRight = opCornerRadius.TopRight;
                if (maskString[2] != '0')
                    maskedCornerRadius.BottomRight = opCornerRadius.BottomRight;
                if (maskString[3] != '0')
                    maskedCornerRadius.BottomLeft = opCornerRadius.BottomLeft;

                return maskedCornerRadius;
            }

            // A mask that is still not four characters after stripping passes the radius through
            // unmasked.
            return opCornerRadius;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
