/*
 * Lets a TypeDescriptor consumer, such as a property grid, show a List<Category> as text.
 * CanConvertTo advertises string as a target, and ConvertTo renders the list as its item count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization.Json;

namespace CyneTra.Core.Water
{
    public class CategoryListConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return (destinationType == typeof(String) ||
                base.CanConvertTo(context, destinationType));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a non-null List<Category> going to a string target is handled here. A list of
            // three items gives "3" and an empty list gives an empty string; any other value, null
            // included, goes to the base converter.
            if ((destinationType == typeof(string)) && 
                (value is List<Category> categories))
            {
                if (categories == null || categories.Count == 0)
                    return "";
                else
                    return $"{categories.Count}";
            }
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
