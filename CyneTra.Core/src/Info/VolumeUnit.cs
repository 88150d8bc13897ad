/*
 * Eight volume units numbered 0 to 7 in order, ft3 being the default.
 */
namespace CyneTra.Core.Info;

public enum VolumeUnit
{
    ft3,
    gal,
    Mgal,
    MIgal,
    af,
    m3,
    l,
    ML
}
