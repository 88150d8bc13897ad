namespace CyneTra.ModelModule;

public enum TerrainBaselineStatus
{
    NotApplicable,
    Missing,
    Available
}

public enum TerrainCacheStatus
{
    Valid,
    Missing,
    VersionMismatch,
    ElevationLayerChanged,
    RasterPathChanged,
    RasterModified,
    TilesDirectoryMissing,
    ExtentChanged,
    Building
}
