/*
 * PER_AREA is 0 and the default; PER_CURB is 1.
 */
namespace CyneTra.Core.SWMM;

public enum NormalizerType
{
    PER_AREA,
    PER_CURB
}
