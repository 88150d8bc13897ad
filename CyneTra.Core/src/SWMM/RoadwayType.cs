/*
 * Surfaces numbered in order: PAVED 0, GRAVEL 1, ASPHALT 2, BITUMINOUS 3.
 */
namespace CyneTra.Core.SWMM;

public enum RoadwayType
{
    PAVED,
    GRAVEL,
    ASPHALT = 2,
    BITUMINOUS = 3
}
