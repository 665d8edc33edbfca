/*
 * Converts between enum values and their numbers or other types in both directions, with
 * ConvertBack reusing Convert. A Type passed as the parameter overrides the binding's target type.
 * Failures are passed to ExceptionHandler.ShowMessageInDebug, and the conversion result is then
 * null.
 */
using System;
using System.Windows.Data;
using Calrerel.Electrical.WPF.Styles.Helpers;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    public class EnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is null)
            {
                return null;
            }

            var parameterType = parameter as Type;

            if (parameterType != null)
            {
                return Convert(parameterType, value);
            }

            return Convert(targetType, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }

        private object Convert(Type targetType, object value)
        {
            try
            {
                // Enum targets are built from the raw value, so an int 2 with an enum target gives
                // the enum value 2.
                if (targetType.IsEnum)
                {
                    return Enum.ToObject(targetType, value);
                }

                if (value.GetType().IsEnum)
                {
                    // An enum source becomes its underlying number type, such as int, whatever
                    // target type was requested.
                    var type = Enum.GetUnderlyingType(value.GetType());
                    return System.Convert.ChangeType(value, type);
                }

                return System.Convert.ChangeType(value, targetType);
            }

            catch (Exception exception)
            {
                ExceptionHandler.ShowMessageInDebug(exception);
            }

            return null;
        }
    }
}
