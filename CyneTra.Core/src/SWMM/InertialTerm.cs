/*
 * NoDamping and Keep share 0, the default; Dampen is 1 and Ignore 2.
 */
namespace CyneTra.Core.SWMM;

public enum InertialTerm
{
    NoDamping = Keep,
    Keep = 0,
    Dampen,
    Ignore
}
