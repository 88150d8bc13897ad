/*
 * Explicit is 0 and the default; Semi_Implicit is 1.
 */
namespace CyneTra.Core.SWMM;

public enum NodeContinuity
{
    Explicit,
    Semi_Implicit
}
