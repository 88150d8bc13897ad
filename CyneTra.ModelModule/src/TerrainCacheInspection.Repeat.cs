namespace CyneTra.ModelModule {
    /// <summary>
    /// AquaView 현재 맵 terrain tile 인벤토리 조사 결과.
    /// </summary>
    public readonly record struct TerrainCacheInspection(
        TerrainCacheStatus Status,
        string? TilePath,
        string? ManifestJson,
        TerrainBaselineStatus BaselineStatus,
        double? BaselineElevation) {
        /// <summary>
        /// Building counts as usable, so tiles produced so far may be read while the cache is still
        /// being filled.
        /// </summary>
        public bool HasUsableTiles => Status is TerrainCacheStatus.Ready or TerrainCacheStatus.Building;
    }
}
