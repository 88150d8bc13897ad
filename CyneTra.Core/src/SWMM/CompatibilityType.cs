/*
 * SWMM5 is 0 and the default; SWMM3 is 1 and SWMM4 2.
 */
namespace CyneTra.Core.SWMM;

public enum CompatibilityType
{
    SWMM5,
    SWMM3,
    SWMM4
}
