/*
 * Explicit is 0 and DiffusiveWave 1; each has a Description, and EnumDescriptionTypeConverter is
 * the type converter.
 */
using System.ComponentModel;

namespace CyneTra.Core.Info;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum TwoDRoutingType
{
    [Description("Explicit Shallow Water")]
    Explicit,
    [Description("Implicit Diffusion Wave")]
    DiffusiveWave
}
