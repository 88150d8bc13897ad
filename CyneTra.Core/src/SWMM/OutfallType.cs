/*
 * Five outfall kinds, from FREE 0 to TIMESERIES 4, in order.
 */
namespace CyneTra.Core.SWMM;

public enum OutfallType
{
    FREE,
    NORMAL,
    FIXED,
    TIDAL,
    TIMESERIES
}
