namespace CyneTra.AquaView.WebHost;

/// <summary>
/// The published static Flood Viewer package and its entry page.
/// </summary>
public sealed record FloodViewerExportPackageResult(
    string OutputFolder,
    string IndexPath);
