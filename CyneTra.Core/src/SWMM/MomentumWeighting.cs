/*
 * Central is 0 and the default; Upwind is 1.
 */
namespace CyneTra.Core.SWMM;

public enum MomentumWeighting
{
    Central,
    Upwind
}
