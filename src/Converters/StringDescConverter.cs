using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SignalStudio.Converters
{
    /// <summary>
    /// Converts the values of an enum to the text of their Description attribute and that text
    /// back to the value. A value without a description, and text that is no description, are
    /// converted by name as an EnumConverter does.
    /// </summary>
    public class StringDescConverter : EnumConverter
    {
        public StringDescConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                var name = Enum.GetName(EnumType, value);
                var description = name == null ? null : DescriptionOf(EnumType.GetField(name));
                if (description != null)
                {
                    return description;
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null)
            {
                var field = EnumType.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => DescriptionOf(x) == text);
                if (field != null)
                {
                    return field.GetValue(null);
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        private static string DescriptionOf(FieldInfo field)
        {
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? null : attribute.Description;
        }
    }
}
