/*
 * Type converter that shows enum members by their Description attribute text, falling back to the
 * member name when the attribute is absent or empty.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    public class EnumDescriptionToCbConverter : System.ComponentModel.EnumConverter
    {
        public EnumDescriptionToCbConverter(Type type)
            : base(type)
        { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only string output is produced; any other destination type, or a null value, gives
            // null.
            if (destinationType != typeof(string)
                || value == null)
                return null;

            // Flag combinations and undefined numbers have no field of that name, so they give
            // null.
            var field = value.GetType().GetField(value.ToString());
            if (field == null)
                return null;

            var attr = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attr.Length == 0 || string.IsNullOrEmpty(attr[0].Description))
            {
                return value.ToString();
            }

            return attr[0].Description;
        }
    }
}
