/*
 * Circular names share 0, the default; the rectangular names share 1.
 */
namespace CyneTra.Core.SWMM;

public enum OrificeShape
{
    Circular = CIRCULAR,
    CIRCULAR = 0,
    RECT_CLOSED,
    Rectangular = RECT_CLOSED
}
