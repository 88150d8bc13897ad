using System.Text.Json;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Portable Flood Viewer export snapshot payload, version 1.
/// </summary>
public sealed record FloodViewerExportSnapshotV1(
    JsonElement Bootstrap,
    JsonElement Mesh,
    IReadOnlyList<JsonElement> Frames,
    IReadOnlyList<JsonElement> Network,
    JsonElement? Walls);

public sealed record FloodViewerExportSnapshotRequest(
    string ModelName,
    string ScenarioName,
    JsonElement ViewerState,
    JsonElement Presets,
    string ActivePresetId,
    AquaViewStandaloneTimeline Timeline,
    int OutputPrecision,
    int FlowPrecision,
    AquaViewStandaloneParameterUnits ParameterUnits,
    string? ModelDataPath = null,
    string? InspectionName = null,
    int TimelineIndex = 0);

/// <summary>
/// Reads a viewer state and presets from an export request into their portable forms: unknown
/// members are dropped, the network size scale is kept within 0.4..3, and presets are normalized as
/// the viewer settings are.
/// </summary>
public static class PortableFloodViewerStateNormalizer
{
    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    public static PortableFloodViewerStateV1 Normalize(JsonElement state)
    {
        var normalized = state.ValueKind == JsonValueKind.Object
            ? JsonSerializer.Deserialize<PortableFloodViewerStateV1>(state.GetRawText(), Options) ?? new()
            : new PortableFloodViewerStateV1();
        var scale = normalized.Symbology?.NetworkSizeScale ?? 1.0;
        return new PortableFloodViewerStateV1
        {
            Basemap = string.IsNullOrWhiteSpace(normalized.Basemap) ? "world-street" : normalized.Basemap,
            DarkMode = normalized.DarkMode,
            ShowBuildings = normalized.ShowBuildings,
            ShowWall = normalized.ShowWall,
            Camera = normalized.Camera,
            Symbology = new PortableFloodViewerSymbologyV1
            {
                NetworkSizeScale = double.IsFinite(scale) ? Math.Min(3, Math.Max(0.4, scale)) : 1.0
            }
        };
    }

    public static List<AquaViewPresetSettings> NormalizePresets(JsonElement presets) =>
        AquaViewViewerSettings.Normalize(new AquaViewViewerSettings
        {
            Presets = presets.ValueKind == JsonValueKind.Array
                ? JsonSerializer.Deserialize<List<AquaViewPresetSettings>>(presets.GetRawText(), Options) ?? new()
                : new()
        }).Presets;
}

/// <summary>
/// Missing JSON properties keep these initial values, so Symbology is a default instance rather
/// than null unless the payload sends null.
/// </summary>
public sealed class PortableFloodViewerStateV1
{
    public string Basemap { get; init; } = "world-street";
    public bool DarkMode { get; init; }
    public bool ShowBuildings { get; init; } = true;
    public bool ShowWall { get; init; } = true;
    /// <summary>
    /// Null when no camera view is given, so readers must handle its absence.
    /// </summary>
    public PortableFloodViewerCameraV1? Camera { get; init; }
    public PortableFloodViewerSymbologyV1 Symbology { get; init; } = new();
}

public sealed class PortableFloodViewerCameraV1
{
    public double Longitude { get; init; }
    public double Latitude { get; init; }
    public double Zoom { get; init; }
    public double Bearing { get; init; }
    public double Pitch { get; init; }
}

/// <summary>
/// Symbology carried in a portable viewer state; the exported network styles read their size scale
/// from it ("symbology.networkSizeScale").
/// </summary>
public sealed class PortableFloodViewerSymbologyV1
{
    public double NetworkSizeScale { get; init; } = 1.0;
}
