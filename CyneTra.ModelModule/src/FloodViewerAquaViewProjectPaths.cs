/*
 * Builds every file and folder path for a scenario's on-disk layout from a project folder and a
 * scenario name, touching nothing on disk. Each path getter nests on a parent getter, so all of
 * them pass through the scenario root and share its name normalization. Path.Combine throws when
 * projectFolder is null.
 */
using System.IO;

namespace CyneTra.ModelModule {
    /// <summary>
    /// Central on-disk layout for a FloodViewer AquaView project: one folder per scenario
    /// under the project folder, with scenario manifest, data, terrain, and the export cache.
    ///
    /// Layout (example):
    /// [ProjectHome]/AquaView/[ScenarioName]/
    /// ├── manifest.json
    /// ├── flood-data.json
    /// ├── network.json
    /// ├── Terrain/
    /// │   └── tiles/
    /// └── Cache/
    ///     ├── cache-manifest.json
    ///     ├── frames/
    ///     └── mesh_geometry.json.gz
    /// </summary>
    internal static class FloodViewerAquaViewProjectPaths {
        /// <summary>
        /// Fallback folder name used when the scenario name is null, empty or whitespace.
        /// </summary>
        public const string DefaultScenarioName = "Base";
        public const string AquaViewFolderName = "AquaView";
        public const string ScenarioManifestFileName = "manifest.json";
        public const string FloodDataFileName = "flood-data.json";
        public const string NetworkFileName = "network.json";
        public const string TerrainFolderName = "Terrain";
        public const string TilesFolderName = "tiles";
        public const string CacheFolderName = "Cache";
        public const string CacheManifestFileName = "cache-manifest.json";
        public const string CacheFramesFolderName = "frames";
        public const string MeshGeometryCacheFileName = "mesh_geometry.json.gz";

        /// <summary>
        /// Trims the name and replaces each character the platform rejects in file names with an
        /// underscore, so the result is a single path segment. For example, "  a/b " becomes "a_b",
        /// since '/' is invalid on every platform.
        /// </summary>
        public static string NormalizeScenarioName(string scenarioName) {
            var normalized = string.IsNullOrWhiteSpace(scenarioName) ? DefaultScenarioName : scenarioName.Trim();
            foreach (var invalidChar in Path.GetInvalidFileNameChars()) {
                normalized = normalized.Replace(invalidChar, '_');
            }
            return string.IsNullOrWhiteSpace(normalized) ? DefaultScenarioName : normalized;
        }

        public static string GetAquaViewRoot(string projectFolder) => Path.Combine(projectFolder, AquaViewFolderName);

        /// <summary>
        /// Because the name is normalized here, null, "" and "Base" all resolve to the same
        /// AquaView/Base folder, and the names "a/b" and "a_b" collide.
        /// </summary>
        public static string GetScenarioRoot(string projectFolder, string scenarioName) =>
            Path.Combine(GetAquaViewRoot(projectFolder), NormalizeScenarioName(scenarioName));

        public static string GetScenarioManifestPath(string projectFolder, string scenarioName) =>
            Path.Combine(GetScenarioRoot(projectFolder, scenarioName), ScenarioManifestFileName);

        public static string GetTerrainRootPath(string projectFolder, string scenarioName) =>
            Path.Combine(GetScenarioRoot(projectFolder, scenarioName), TerrainFolderName);

        /// <summary>
        /// The cache manifest, frames folder and mesh geometry file all nest under this folder, so
        /// one scenario's cached output shares a single directory.
        /// </summary>
        public static string GetCacheRootPath(string projectFolder, string scenarioName) =>
            Path.Combine(GetScenarioRoot(projectFolder, scenarioName), CacheFolderName);

        public static string GetCacheManifestPath(string projectFolder, string scenarioName) =>
            Path.Combine(GetCacheRootPath(projectFolder, scenarioName), CacheManifestFileName);

        public static string GetCacheFramesPath(string projectFolder, string scenarioName) =>
            Path.Combine(GetCacheRootPath(projectFolder, scenarioName), CacheFramesFolderName);

        /// <summary>
        /// The .gz extension is part of the constant file name only. This method does no
        /// compression.
        /// </summary>
        public static string GetCacheMeshGeometryPath(string projectFolder, string scenarioName) =>
            Path.Combine(GetCacheRootPath(projectFolder, scenarioName), MeshGeometryCacheFileName);
    }
}
