/*
 * Loads a scenario manifest JSON file that names where a scenario's flood data, network and
 * terrain tiles live, and fills in default names for blank fields. ReadData returns null for a
 * missing, unreadable or unparsable file instead of throwing, so callers must handle null. On
 * success, the scenario name, file names and both terrain paths are non-blank.
 */
using System.Text.Json;

namespace CyneTra.AquaView;

internal sealed class AquaViewScenarioManifest
{
    public const int CurrentVersion = 1;

    /// <summary>
    /// Property names are matched case-insensitively. Any exception from reading or parsing is
    /// caught and turned into null, and a file holding a literal JSON null also gives null.
    /// </summary>
    public static AquaViewScenarioManifest? ReadData(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            var json = File.ReadAllText(path);
            var manifest = JsonSerializer.Deserialize<AquaViewScenarioManifest>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            if (manifest is null)
            {
                return null;
            }

            manifest.ScenarioName = string.IsNullOrWhiteSpace(manifest.ScenarioName) ? "Base" : manifest.ScenarioName;
            manifest.FloodDataFile = string.IsNullOrWhiteSpace(manifest.FloodDataFile) ? "flood-data.json" : manifest.FloodDataFile;
            manifest.NetworkFile = string.IsNullOrWhiteSpace(manifest.NetworkFile) ? "network.json" : manifest.NetworkFile;
            // Terrain is defaulted before its fields are read, because "terrain": null in the JSON
            // would leave it null despite the property initializer.
            manifest.Terrain ??= new AquaViewTerrainInfo();
            manifest.Terrain.RootPath = string.IsNullOrWhiteSpace(manifest.Terrain.RootPath) ? "Terrain" : manifest.Terrain.RootPath;
            // TilesPath is derived only after RootPath is settled. A manifest with root "DEM" and
            // no tiles path therefore gets "DEM" combined with "tiles" using the platform
            // separator.
            manifest.Terrain.TilesPath = string.IsNullOrWhiteSpace(manifest.Terrain.TilesPath)
                ? Path.Combine(manifest.Terrain.RootPath, "tiles")
                : manifest.Terrain.TilesPath;

            return manifest;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Version, UpdatedAtUtc and the terrain bounds and zoom levels are not checked on read. A file
    /// without them keeps these initializer values.
    /// </summary>
    public int Version { get; set; } = CurrentVersion;
    public string ScenarioName { get; set; } = "Base";
    public string FloodDataFile { get; set; } = "flood-data.json";
    public string NetworkFile { get; set; } = "network.json";
    public AquaViewTerrainInfo Terrain { get; set; } = new();
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}

internal sealed class AquaViewTerrainInfo
{
    public string RootPath { get; set; } = "Terrain";
    public string TilesPath { get; set; } = Path.Combine("Terrain", "tiles");
    public double MinLon { get; set; }
    public double MaxLon { get; set; }
    public double MinLat { get; set; }
    public double MaxLat { get; set; }
    public int MinZoom { get; set; } = 5;
    public int MaxZoom { get; set; } = 18;
    public string TileFormat { get; set; } = "terrarium";
    public string ElevationLayerName { get; set; } = string.Empty;
    public string SourceRasterPath { get; set; } = string.Empty;
    public DateTime SourceRasterLastWriteUtc { get; set; }
    public string SourceSpatialReferenceSummary { get; set; } = string.Empty;
    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;
}
