/*
 * Turns an int into a bool that is true when the int equals the integer parameter, and can turn a
 * true value back into that parameter. Inverse flips the result, and because it is a dependency
 * property it can itself be bound.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    public class IntToBoolConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty InverseProperty = DependencyProperty.Register("Inverse", typeof(bool), typeof(IntToBoolConverter));

        public bool Inverse
        {
            get => (bool)GetValue(InverseProperty);
            set { SetValue(InverseProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int and the parameter must parse as an int; otherwise this
            // throws.
            if ((int)value == int.Parse(parameter.ToString()))
                return !Inverse;

            return Inverse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the checked side writes its parameter; unchecking leaves the source alone.
            return (bool)value != Inverse ? parameter : Binding.DoNothing;
        }
    }
}
