/*
 * Buildup function kinds, from NO at 0 to EXTERNAL at 4.
 */
namespace CyneTra.Core.SWMM;

public enum BuildupType
{
    NO,
    POWER,
    EXPON,
    SATUR,
    EXTERNAL
}
