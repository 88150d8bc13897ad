/*
 * Describes one scenario's data file names and terrain tile settings, read from JSON and then
 * repaired so blank or missing values fall back to defaults. ParseJson deserializes with
 * case-insensitive names and hands the result to Normalize. Normalize pins Version, fills blank
 * names and passes Terrain through AquaViewTerrainInfo.Normalize. Both Normalize methods change
 * the object they are given and return that same object, and they build a fresh default only when
 * given null. Several properties bind to JSON names that differ from their C# names, such as
 * floodDataFile and rootPath.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed class AquaViewScenarioManifest
{
    public const int CurrentVersion = 1;

    /// <summary>
    /// With case-insensitive matching, "scenarioName" and "ScenarioName" bind alike, and the
    /// explicit JsonPropertyName names also match in any casing.
    /// </summary>
    private static readonly JsonSerializerOptions ReadOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public int Version { get; set; } = CurrentVersion;
    public string ScenarioName { get; set; } = "Base";

    [JsonPropertyName("floodDataFile")]
    public string FloodData { get; set; } = "flood-data.json";

    [JsonPropertyName("networkFile")]
    public string NetworkData { get; set; } = "network.json";

    public AquaViewTerrainInfo Terrain { get; set; } = AquaViewTerrainInfo.CreateDefault();
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;

    public static AquaViewScenarioManifest ParseJson(string json)
    {
        // For the JSON literal null, Deserialize returns null, and Normalize then substitutes a
        // default manifest; malformed JSON throws a JsonException, which is not caught here.
        var manifest = JsonSerializer.Deserialize<AquaViewScenarioManifest>(json, ReadOptions);
        return Normalize(manifest);
    }

    public static AquaViewScenarioManifest Normalize(AquaViewScenarioManifest? manifest)
    {
        var normalized = manifest ?? new AquaViewScenarioManifest();
        // Any version read from the file is overwritten rather than checked, so an older or newer
        // number is silently replaced.
        normalized.Version = CurrentVersion;
        normalized.ScenarioName = string.IsNullOrWhiteSpace(normalized.ScenarioName) ? "Base" : normalized.ScenarioName;
        normalized.FloodData = string.IsNullOrWhiteSpace(normalized.FloodData) ? "flood-data.json" : normalized.FloodData;
        normalized.NetworkData = string.IsNullOrWhiteSpace(normalized.NetworkData) ? "network.json" : normalized.NetworkData;
        normalized.Terrain = AquaViewTerrainInfo.Normalize(normalized.Terrain);
        return normalized;
    }
}

public sealed class AquaViewTerrainInfo
{
    [JsonPropertyName("rootPath")]
    public string Root { get; set; } = "Terrain";

    [JsonPropertyName("tilesPath")]
    public string Tiles { get; set; } = @"Terrain\tiles";

    public int MinZoom { get; set; } = 5;
    public int MaxZoom { get; set; } = 18;
    public string TileFormat { get; set; } = "terrarium";
    public string ElevationLayerName { get; set; } = string.Empty;

    [JsonPropertyName("baselineElevation")]
    public double? BaselineElevation { get; set; }

    [JsonPropertyName("sourceRasterPath")]
    public string SourceRaster { get; set; } = string.Empty;
    public DateTime SourceRasterLastWriteUtc { get; set; }
    public double MinLon { get; set; }
    public double MaxLon { get; set; }
    public double MinLat { get; set; }
    public double MaxLat { get; set; }
    public string SourceSpatialReferenceSummary { get; set; } = string.Empty;
    public string BuildStatus { get; set; } = "complete";
    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;

    public static AquaViewTerrainInfo CreateDefault() => new();

    public static AquaViewTerrainInfo Normalize(AquaViewTerrainInfo? terrain)
    {
        var normalized = terrain ?? CreateDefault();
        normalized.Root = string.IsNullOrWhiteSpace(normalized.Root) ? "Terrain" : normalized.Root;
        // The Tiles fallback is built from the already normalized Root, so Root must be fixed
        // first: Root "Dem" gives "Dem\tiles", and a blank Root gives "Terrain\tiles".
        normalized.Tiles = string.IsNullOrWhiteSpace(normalized.Tiles) ? $"{normalized.Root}\\tiles" : normalized.Tiles;
        normalized.TileFormat = string.IsNullOrWhiteSpace(normalized.TileFormat) ? "terrarium" : normalized.TileFormat;
        // These three fields accept empty or whitespace text; they are only guarded against a null
        // that came from JSON.
        normalized.ElevationLayerName = normalized.ElevationLayerName ?? string.Empty;
        normalized.SourceRaster = normalized.SourceRaster ?? string.Empty;
        normalized.SourceSpatialReferenceSummary = normalized.SourceSpatialReferenceSummary ?? string.Empty;
        normalized.BuildStatus = string.IsNullOrWhiteSpace(normalized.BuildStatus) ? "complete" : normalized.BuildStatus;
        return normalized;
    }
}
