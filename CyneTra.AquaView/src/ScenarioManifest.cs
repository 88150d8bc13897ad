namespace CyneTra.AquaView;

using System.IO;
using System.Text.Json;

/// <summary>
/// Scenario-level metadata.
/// </summary>
internal sealed class AquaViewScenarioManifest
{
    /// <summary>Manifest format version written to disk.</summary>
    public const int CurrentVersion = 1;

    /// <summary>Manifest schema version.</summary>
    public int Version { get; set; } = CurrentVersion;

    /// <summary>Scenario name this manifest belongs to.</summary>
    public string ScenarioName { get; set; } = "Base";

    /// <summary>Flood payload file name.</summary>
    public string FloodDataFile { get; set; } = "flood-data.json";

    /// <summary>Network payload file name.</summary>
    public string NetworkFile { get; set; } = "network.json";

    /// <summary>Terrain metadata for the scenario.</summary>
    public AquaViewTerrainInfo Terrain { get; set; } = new();

    /// <summary>UTC timestamp of the last manifest refresh.</summary>
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Reads an Aqua-View scenario manifest from disk, returning null on any error.
    /// </summary>
    public static AquaViewScenarioManifest? ReadData(string path)
    {
        // A missing file is reported as null, the same as a read or parse failure, so callers
        // cannot tell the two apart.
        if (!File.Exists(path))
        {
            return null;
        }

        // Any I/O, JSON or conversion error is swallowed, and the method returns null rather than
        // throwing.
        try
        {
            var json = File.ReadAllText(path);
            // Name matching ignores case, so files written with camelCase names still bind to
            // these PascalCase properties.
            var manifest = JsonSerializer.Deserialize<AquaViewScenarioManifest>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // A JSON literal null deserializes to null rather than throwing, so it is checked
            // separately.
            if (manifest is null)
            {
                return null;
            }

            // Blank or whitespace names fall back to the same defaults that the property
            // initializers use, because explicit JSON nulls or empty strings bypass those
            // initializers.
            manifest.ScenarioName = string.IsNullOrWhiteSpace(manifest.ScenarioName) ? "Base" : manifest.ScenarioName;
            manifest.FloodDataFile = string.IsNullOrWhiteSpace(manifest.FloodDataFile) ? "flood-data.json" : manifest.FloodDataFile;
            manifest.NetworkFile = string.IsNullOrWhiteSpace(manifest.NetworkFile) ? "network.json" : manifest.NetworkFile;
            // An explicit "terrain": null would otherwise leave Terrain null, and the lines below
            // dereference it.
            manifest.Terrain ??= new AquaViewTerrainInfo();
            // RootPath must be settled before TilesPath, because the tiles default is derived from
            // it. For example, RootPath "Dem" with no TilesPath gives "Dem\tiles" on Windows.
            manifest.Terrain.RootPath = string.IsNullOrWhiteSpace(manifest.Terrain.RootPath) ? "Terrain" : manifest.Terrain.RootPath;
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
}

/// <summary>
/// Terrain metadata captured in the scenario manifest.
/// </summary>
internal sealed class AquaViewTerrainInfo
{
    /// <summary>Folder path that contains the terrain data.</summary>
    public string RootPath { get; set; } = "Terrain";

    /// <summary>Folder path that stores the cached terrain tiles.</summary>
    public string TilesPath { get; set; } = Path.Combine("Terrain", "tiles");

    /// <summary>Minimum zoom level available from the cached tiles.</summary>
    public int MinZoom { get; set; } = 5;

    /// <summary>Maximum zoom level available from the cached tiles.</summary>
    public int MaxZoom { get; set; } = 18;

    /// <summary>Terrain tile encoding.</summary>
    public string TileFormat { get; set; } = "terrarium";

    /// <summary>Source elevation layer name.</summary>
    public string ElevationLayerName { get; set; } = string.Empty;

    /// <summary>Longitude lower bound of the terrain raster in WGS84 degrees.</summary>
    public double MinLon { get; set; }

    /// <summary>Longitude upper bound of the terrain raster in WGS84 degrees.</summary>
    public double MaxLon { get; set; }

    /// <summary>Latitude lower bound of the terrain raster in WGS84 degrees.</summary>
    public double MinLat { get; set; }

    /// <summary>Latitude upper bound of the terrain raster in WGS84 degrees.</summary>
    public double MaxLat { get; set; }

    /// <summary>Path of the source raster.</summary>
    public string SourceRasterPath { get; set; } = string.Empty;

    /// <summary>Summary of the source raster spatial reference.</summary>
    public string SourceSpatialReferenceSummary { get; set; } = string.Empty;

    /// <summary>Last write time of the source raster.</summary>
    public DateTime SourceRasterLastWriteUtc { get; set; }

    /// <summary>Time the terrain metadata was generated.</summary>
    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;
}
