/*
 * Supplies the readable text "Nozzle Size" and "Target Flow" for the two HydrantOperationMethod
 * members and turns that text back into the members, leaving every other value and type to
 * EnumConverter's default handling. It also offers all enum values as a fixed list to pick from,
 * so a property grid can show it as a drop-down.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace CyneTra.Core.UDF;

/// <summary>
/// Shows HydrantOperationMethod values by readable names and converts those names back,
/// e.g. HydrantOperationMethod.NozzleSize is shown as "Nozzle Size".
/// </summary>

public class HydrantOperationMethodConverter : EnumConverter
{
    public HydrantOperationMethodConverter() : base(typeof(HydrantOperationMethod))
    {
    }

    public override object ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        // Only string output for a HydrantOperationMethod value gets custom text; any other value
        // or target type falls through to the base converter.
        if (destinationType == typeof(string) && value is HydrantOperationMethod method)
        {
            return method switch
            {
                HydrantOperationMethod.NozzleSize => "Nozzle Size",
                HydrantOperationMethod.TargetFlow => "Target Flow",
                _ => base.ConvertTo(context, culture, value, destinationType)
            };
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string displayName)
        {
            // Matching is exact and case-sensitive, so "nozzle size" goes to base.ConvertFrom,
            // where EnumConverter parses member names such as "NozzleSize".
            return displayName switch
            {
                "Nozzle Size" => HydrantOperationMethod.NozzleSize,
                "Target Flow" => HydrantOperationMethod.TargetFlow,
                _ => base.ConvertFrom(context, culture, value)
            };
        }

        return base.ConvertFrom(context, culture, value);
    }

    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        // The list comes from Enum.GetValues, so a new enum member appears here automatically but
        // shows its default text unless it is also added to both switches.
        return new StandardValuesCollection(Enum.GetValues(typeof(HydrantOperationMethod)));
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

    /// <summary>
    /// Returning true limits choices to the listed values instead of allowing free text.
    /// </summary>
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;
}
