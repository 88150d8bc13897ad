/*
 * Defines the on-disk layout of an AquaView project. An AquaView folder sits under the project
 * folder and holds one subfolder per scenario. Each scenario folder holds the manifest,
 * flood-data, network and viewer-settings files, plus Terrain/tiles and Cache subfolders. Two
 * families of builders produce the same paths: one takes a project folder and a scenario name,
 * which goes through NormalizeScenarioName, and the other takes an already-known scenario root. A
 * folder counts as a scenario only when it contains manifest.json, and TryResolveAquaViewRoot uses
 * that test to accept either a project folder or its AquaView folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.Core.Utl;

public static class AquaViewProjectPaths
{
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
    public const string GraphSettingsFileName = "graph-settings.json";
    public const string ViewerSettingsFileName = "viewer-settings.json";
    public const string StandaloneProjectStateFileName = "standalone-state.json";

    /// <summary>
    /// Trims the name, replaces each character the OS forbids in file names with '_', and uses
    /// "Base" for null or blank input; e.g. "Run 1/2" gives "Run 1_2".
    /// </summary>
    public static string NormalizeScenarioName(string scenarioName)
    {
        var normalized = string.IsNullOrWhiteSpace(scenarioName) ? "Base" : scenarioName.Trim();
        foreach (var invalid in Path.GetInvalidFileNameChars())
        {
            normalized = normalized.Replace(invalid, '_');
        }

        return string.IsNullOrWhiteSpace(normalized) ? "Base" : normalized;
    }

    public static string GetAquaViewRoot(string projectFolder)
    {
        return Path.Combine(projectFolder, AquaViewFolderName);
    }

    /// <summary>
    /// Because names are normalized, different names can share a folder; on Windows, "A?B" and
    /// "A_B" both map to A_B.
    /// </summary>
    public static string GetScenarioRoot(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetAquaViewRoot(projectFolder), NormalizeScenarioName(scenarioName));
    }

    /// <summary>
    /// Takes the AquaView folder itself rather than the project folder, so this file sits beside
    /// the scenario folders.
    /// </summary>
    public static string GetStandaloneProjectStatePath(string aquaViewRoot)
    {
        return Path.Combine(aquaViewRoot, StandaloneProjectStateFileName);
    }

    /// <summary>
    /// These project-folder builders only compose paths; nothing is created or checked. They use
    /// the fixed file names, not the FloodDataFile or NetworkFile names a manifest may record.
    /// </summary>
    public static string GetScenarioManifestPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetScenarioRoot(projectFolder, scenarioName), ScenarioManifestFileName);
    }

    public static string GetFloodDataPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetScenarioRoot(projectFolder, scenarioName), FloodDataFileName);
    }

    public static string GetNetworkDataPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetScenarioRoot(projectFolder, scenarioName), NetworkFileName);
    }

    public static string GetTerrainRootPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetScenarioRoot(projectFolder, scenarioName), TerrainFolderName);
    }

    public static string GetTerrainTilesPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetTerrainRootPath(projectFolder, scenarioName), TilesFolderName);
    }

    /// <summary>
    /// Cache holds the cache manifest, the frames folder and the compressed mesh geometry, and,
    /// through the scenario-root builder only, graph settings.
    /// </summary>
    public static string GetCacheRootPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetScenarioRoot(projectFolder, scenarioName), CacheFolderName);
    }

    public static string GetCacheManifestPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetCacheRootPath(projectFolder, scenarioName), CacheManifestFileName);
    }

    public static string GetCacheFramesPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetCacheRootPath(projectFolder, scenarioName), CacheFramesFolderName);
    }

    public static string GetCacheMeshGeometryPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetCacheRootPath(projectFolder, scenarioName), MeshGeometryCacheFileName);
    }

    /// <summary>
    /// Viewer settings live directly in the scenario folder, not under Cache.
    /// </summary>
    public static string GetViewerSettingsPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(GetScenarioRoot(projectFolder, scenarioName), ViewerSettingsFileName);
    }

    /// <summary>
    /// Both out values are empty strings whenever this returns false. E.g. selecting /data/Proj,
    /// whose AquaView/Base holds manifest.json, gives root /data/Proj/AquaView and project
    /// /data/Proj. Selecting /data/Proj/AquaView directly reaches the same result through the
    /// second check.
    /// </summary>
    public static bool TryResolveAquaViewRoot(string selectedFolder, out string aquaViewRoot, out string projectFolder)
    {
        aquaViewRoot = string.Empty;
        projectFolder = string.Empty;
        if (string.IsNullOrWhiteSpace(selectedFolder) || !Directory.Exists(selectedFolder))
        {
            return false;
        }

        // The selection is made absolute against the current directory, so both out paths are full
        // paths.
        var normalizedSelection = Path.GetFullPath(selectedFolder);
        var derivedAquaViewRoot = GetAquaViewRoot(normalizedSelection);
        // The AquaView child is tested first, so a project folder is preferred over treating the
        // selection itself as the root.
        if (ContainsScenarioManifests(derivedAquaViewRoot))
        {
            aquaViewRoot = derivedAquaViewRoot;
            projectFolder = normalizedSelection;
            return true;
        }

        if (ContainsScenarioManifests(normalizedSelection))
        {
            aquaViewRoot = normalizedSelection;
            // GetParent returns null at a file-system root; the selection then serves as its own
            // project folder.
            projectFolder = Directory.GetParent(normalizedSelection)?.FullName ?? normalizedSelection;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns full paths of immediate subfolders only, with no recursion; a blank or missing root
    /// gives an empty array instead of throwing.
    /// </summary>
    public static IReadOnlyList<string> GetScenarioDirectories(string aquaViewRoot)
    {
        if (string.IsNullOrWhiteSpace(aquaViewRoot) || !Directory.Exists(aquaViewRoot))
        {
            return Array.Empty<string>();
        }

        // Keeps only folders with a manifest and sorts them by folder name, ignoring case, so
        // "base" and "Flood2" sort the same on every OS.
        return Directory
            .EnumerateDirectories(aquaViewRoot)
            .Where(IsScenarioDirectory)
            .OrderBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public static bool IsScenarioDirectory(string scenarioDirectory)
    {
        if (string.IsNullOrWhiteSpace(scenarioDirectory) || !Directory.Exists(scenarioDirectory))
        {
            return false;
        }

        return File.Exists(GetScenarioManifestPathFromScenarioRoot(scenarioDirectory));
    }

    /// <summary>
    /// The scenario-root builders do not normalize anything; they combine the given folder as it
    /// is.
    /// </summary>
    public static string GetScenarioManifestPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(scenarioRoot, ScenarioManifestFileName);
    }

    public static string GetFloodDataPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(scenarioRoot, FloodDataFileName);
    }

    public static string GetNetworkDataPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(scenarioRoot, NetworkFileName);
    }

    public static string GetTerrainRootPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(scenarioRoot, TerrainFolderName);
    }

    public static string GetTerrainTilesPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(GetTerrainRootPathFromScenarioRoot(scenarioRoot), TilesFolderName);
    }

    public static string GetCacheRootPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(scenarioRoot, CacheFolderName);
    }

    /// <summary>
    /// Graph settings have only this scenario-root builder and are stored under Cache, unlike
    /// viewer settings.
    /// </summary>
    public static string GetScenarioGraphSettingsPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(GetCacheRootPathFromScenarioRoot(scenarioRoot), GraphSettingsFileName);
    }

    public static string GetCacheManifestPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(GetCacheRootPathFromScenarioRoot(scenarioRoot), CacheManifestFileName);
    }

    public static string GetCacheFramesPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(GetCacheRootPathFromScenarioRoot(scenarioRoot), CacheFramesFolderName);
    }

    public static string GetCacheMeshGeometryPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(GetCacheRootPathFromScenarioRoot(scenarioRoot), MeshGeometryCacheFileName);
    }

    public static string GetViewerSettingsPathFromScenarioRoot(string scenarioRoot)
    {
        return Path.Combine(scenarioRoot, ViewerSettingsFileName);
    }

    /// <summary>
    /// True when at least one immediate subfolder holds manifest.json; a manifest lying directly in
    /// this folder does not count.
    /// </summary>
    private static bool ContainsScenarioManifests(string aquaViewRoot)
    {
        return GetScenarioDirectories(aquaViewRoot).Count > 0;
    }
}
