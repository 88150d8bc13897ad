/*
 * DEPTH 0 and ELEV 1, the same numbers as LinkOffsets' Depth and Elevation.
 */
namespace CyneTra.Core.SWMM;

public enum OffsetType
{
    DEPTH,
    ELEV
}
