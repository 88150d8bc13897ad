namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>Immutable payload from host to viewer for starting project playback.</summary>
public sealed record AquaViewScenarioRunPayload(
    string ScenarioName,
    string ModelPath,
    int TotalFrames,
    IReadOnlyList<string> TimelineLabels,
    bool Initialized,
    string BoundsJson = "null",
    double GlobalMaxDepth = 0.0,
    AquaViewWallSettings? WallSettings = null);

/// <summary>Visual toggles for wall rendering.</summary>
public sealed record AquaViewWallSettings(
    int LayerCount,
    IReadOnlyList<AquaViewWallLayerSettings> Layers);
