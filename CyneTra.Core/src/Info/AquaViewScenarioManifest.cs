/*
 * Reads and writes a scenario's JSON manifest, which names the scenario, its flood-data and
 * network files, and the terrain folder and tile locations. ReadData returns null for a missing
 * file, unreadable or malformed JSON, or a JSON null. Otherwise it fills every blank name with the
 * same default the property initializers use. SaveData stamps UpdatedAtUtc, creates the parent
 * folder when needed, writes indented JSON, and reports any failure as false instead of throwing.
 */
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System;
using System.IO;

namespace CyneTra.Core.Info;

public sealed class AquaViewScenarioManifest
{
    /// <summary>
    /// ReadData keeps whatever Version the file holds and never compares it with this value.
    /// </summary>
    public const int CurrentVersion = 1;

    public int Version { get; set; } = CurrentVersion;
    public string ScenarioName { get; set; } = "Base";
    public string FloodDataFile { get; set; } = "flood-data.json";
    public string NetworkFile { get; set; } = "network.json";
    public AquaViewTerrainInfo Terrain { get; set; } = new();
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;

    public static AquaViewScenarioManifest ReadData(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            using var reader = new StreamReader(path);
            var jsonString = reader.ReadToEnd();
            // A file whose content is the JSON literal null deserializes to null, and the reader
            // treats that like a missing file.
            var manifest = JsonConvert.DeserializeObject<AquaViewScenarioManifest>(jsonString);
            if (manifest == null)
            {
                return null;
            }

            // Whitespace-only values count as missing, so a manifest read back never has a blank
            // name; e.g. "ScenarioName": "  " becomes "Base".
            manifest.ScenarioName = string.IsNullOrWhiteSpace(manifest.ScenarioName) ? "Base" : manifest.ScenarioName;
            manifest.FloodDataFile = string.IsNullOrWhiteSpace(manifest.FloodDataFile) ? "flood-data.json" : manifest.FloodDataFile;
            manifest.NetworkFile = string.IsNullOrWhiteSpace(manifest.NetworkFile) ? "network.json" : manifest.NetworkFile;
            // RootPath must be filled before TilesPath, because the TilesPath default is built
            // from it; e.g. Terrain { "RootPath": "Dem" } with no TilesPath gives Dem joined with
            // tiles.
            manifest.Terrain ??= new AquaViewTerrainInfo();
            manifest.Terrain.RootPath = string.IsNullOrWhiteSpace(manifest.Terrain.RootPath) ? AquaViewProjectPaths.TerrainFolderName : manifest.Terrain.RootPath;
            manifest.Terrain.TilesPath = string.IsNullOrWhiteSpace(manifest.Terrain.TilesPath) ? Path.Combine(manifest.Terrain.RootPath, AquaViewProjectPaths.TilesFolderName) : manifest.Terrain.TilesPath;
            return manifest;
        }
        catch
        {
            // Read and parse errors give the same null as a missing file, so callers cannot tell
            // the two apart.
            return null;
        }
    }

    public bool SaveData(string path)
    {
        try
        {
            // For a bare file name, GetDirectoryName yields an empty string, so no folder is
            // created and the file goes to the current directory.
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The timestamp is set on this instance before writing, so it stays changed even if
            // the write below fails.
            UpdatedAtUtc = DateTime.UtcNow;
            var jsonString = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(path, jsonString);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
