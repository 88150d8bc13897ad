/*
 * Damping levels in order: NO_DAMPING 0, PARTIAL_DAMPING 1, FULL_DAMPING 2.
 */
namespace CyneTra.Core.SWMM;

public enum InertialDampingType
{
    NO_DAMPING,
    PARTIAL_DAMPING,
    FULL_DAMPING
}
