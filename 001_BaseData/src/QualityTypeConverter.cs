using System;
using System.ComponentModel;
using System.Globalization;

namespace BaseData
{
    /// <summary>
    /// Shows a quality object in the grid as its quality value, expandable to its flags.
    /// </summary>
    public class QualityTypeConverter<T> : ExpandableObjectConverter where T : IQuality
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
            {
                return string.Format(culture, "0x{0:X2}", ((T)value).Quality);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Shows a class in the grid by its description, expandable to its properties.
    /// </summary>
    public class ClassTypeConverter<T> : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
            {
                return Attributes.TypeDescription(typeof(T)) ?? typeof(T).Name;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
