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
    AquaViewStandaloneParameterUnits ParameterUnits);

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
