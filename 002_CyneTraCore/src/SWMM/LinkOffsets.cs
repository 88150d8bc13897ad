namespace CyneTra.Core.SWMM;

/// <summary>
/// Depth is 0, so offsets are depths by default.
/// </summary>
public enum LinkOffsets
{
    Depth,
    Elevation
}
