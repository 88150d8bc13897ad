/*
 * Seven evaporation entries, from CONSTANT 0 to DRYONLY 6, in declaration order.
 */
namespace CyneTra.Core.SWMM;

public enum EvapType
{
    CONSTANT,
    MONTHLY,
    TIMESERIES,
    TEMPERATURE,
    FILE,
    RECOVERY,
    DRYONLY
}
