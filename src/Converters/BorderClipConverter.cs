/*
 * Multi-value converter that turns a measured width and height into a frozen clip geometry
 * anchored at the origin. Inputs are read by position: values[0] and values[1] must both be
 * doubles, values[2] may be a CornerRadius and values[3] a Thickness. Missing or mistyped required
 * inputs yield UnsetValue, so the binding falls back instead of clipping.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using Calrerel.Electrical.WPF.Styles.CustomControls;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    /// <summary>
    /// This converter takes in BorderWidth, BorderHeight, (Optional: CornerRadius), (Optional: Border BorderThickness)) and returns Background paths clipped for CornerRadius and Border BorderThickness.
    /// Geometry is returned Frozen for optimal performance.
    /// </summary>
    public class BorderClipConverter : IMultiValueConverter
    {
        /// <summary>
        /// The converter holds no state, so this one shared instance can serve every binding that
        /// references it from XAML.
        /// </summary>
        public static readonly BorderClipConverter Singleton = new BorderClipConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length > 1)
            {
                if (values[0] is double && values[1] is double)
                {
                    double width = (double)values[0];
                    double height = (double)values[1];

                    // Sizes under one unit, such as 0 before the first layout pass, produce no
                    // geometry.
                    if (width < 1 || height < 1)
                        return DependencyProperty.UnsetValue;

                    CornerRadius cornerRadius = new CornerRadius();
                    Thickness borderThickness = new Thickness();

                    //Optionals
                    if (values.Length > 2)
                    {
                        if (values[2] is CornerRadius)
                        {
                            cornerRadius = (CornerRadius)values[2];

                            // The Thickness is only read inside the CornerRadius branch, so a
                            // Thickness at index 3 is ignored when index 2 is not a CornerRadius.
                            if (values.Length > 3)
                                if (values[3] is Thickness)
                                    borderThickness = (Thickness)values[3];
                        }
                    }

                    System.Windows.Media.Geometry geometry = ClipBorderHelper.CalculateRoundRectangle(new Rect(0.0, 0.0, width, height), borderThickness, cornerRadius); //Calculates geometry
                    geometry.Freeze(); //Allows for Frozen optimization
                    return geometry;
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
