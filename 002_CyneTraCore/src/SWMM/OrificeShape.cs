namespace CyneTra.Core.SWMM;

/// <summary>
/// CIRCULAR is 0, so it is the default shape.
/// </summary>
public enum OrificeShape
{
    CIRCULAR,
    RECT_CLOSED
}
