/*
 * SIDE and Sideway share 0, the default; BOTTOM and Bottom share 1.
 */
namespace CyneTra.Core.SWMM;

public enum OrificeType
{
    Sideway = SIDE,
    SIDE = 0,
    BOTTOM,
    Bottom = BOTTOM
}
