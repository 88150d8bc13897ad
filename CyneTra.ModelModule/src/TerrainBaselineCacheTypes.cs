/*
 * Status values for terrain baseline and cache checks; Unavailable and ReusableCache share the
 * values of Missing and Valid.
 */
namespace CyneTra.ModelModule;

public enum TerrainBaselineStatus
{
    NotApplicable,
    Missing,
    Unavailable = Missing,
    Available
}

public enum TerrainCacheStatus
{
    Valid,
    ReusableCache = Valid,
    Missing,
    VersionMismatch,
    ElevationLayerChanged,
    RasterPathChanged,
    RasterModified,
    TilesDirectoryMissing,
    ExtentChanged,
    Building
}
