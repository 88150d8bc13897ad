/*
 * Depth 0 and Elevation 1 have uppercase aliases; the offset names are separate values 2–4.
 */
namespace CyneTra.Core.SWMM;

public enum LinkOffsets
{
    DEPTH = Depth,
    Depth = 0,
    ELEVATION = Elevation,
    Elevation = 1,
    DepthOffset = 2,
    ElevationOffset = 3,
    DepthOffsets = 4
}
