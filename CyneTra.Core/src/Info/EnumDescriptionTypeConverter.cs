/*
 * Shows enum values as the text of their Description attribute and turns such text back into the
 * enum value. Anything the attribute lookup cannot handle falls back to the ordinary EnumConverter
 * behaviour.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Converts enum values to and from their description text.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null)
            {
                // The lookup needs a declared member name. A combined flags value (ToString gives
                // "A, B") or an undefined number finds no field here and falls through to the base
                // conversion.
                System.Reflection.FieldInfo pField = value.GetType().GetField(value.ToString());
                if (pField != null)
                {
                    DescriptionAttribute pDescription = Attribute.GetCustomAttribute(pField, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    // A member without a Description attribute is shown by its plain name.
                    return pDescription != null ? pDescription.Description : value.ToString();
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string sText = value as string;
            if (sText != null)
            {
                // Each field is tested for both its description and its name. The first field that
                // matches either one wins. Comparison is exact and case-sensitive.
                foreach (System.Reflection.FieldInfo pField in EnumType.GetFields())
                {
                    DescriptionAttribute pDescription = Attribute.GetCustomAttribute(pField, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (pDescription != null && pDescription.Description == sText)
                        return pField.GetValue(null);
                    if (pField.Name == sText)
                        return pField.GetValue(null);
                }
            }
            // Non-string input, or text that matches no field, goes to EnumConverter's own
            // parsing.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
