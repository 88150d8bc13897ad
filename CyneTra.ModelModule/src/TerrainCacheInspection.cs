/*
 * Describes a terrain cache inspection: status, tile path, manifest JSON and baseline elevation.
 */
namespace CyneTra.ModelModule;

public readonly record struct TerrainCacheInspection(
    TerrainCacheStatus Status,
    string? TilePath,
    string? ManifestJson,
    TerrainBaselineStatus BaselineStatus,
    double? BaselineElevation)
{
    /// <summary>
    /// Tiles also count as usable while the cache is still being built.
    /// </summary>
    public bool HasUsableTiles => Status == TerrainCacheStatus.ReusableCache || Status == TerrainCacheStatus.Building;
}
