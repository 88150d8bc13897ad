/*
 * NO_INLET is 0 and the default, BYPASS 1, CAPTURE 2.
 */
namespace CyneTra.Core.SWMM;

public enum NodeInletType
{
    NO_INLET,
    BYPASS,
    CAPTURE
}
