/*
 * Eight inflow kinds, from EXTERNAL 0 to MASS 7, in declaration order.
 */
namespace CyneTra.Core.SWMM;

public enum InflowType
{
    EXTERNAL,
    DRY_WEATHER,
    WET_WEATHER,
    GROUNDWATER,
    RDII,
    FLOW,
    CONCEN,
    MASS
}
