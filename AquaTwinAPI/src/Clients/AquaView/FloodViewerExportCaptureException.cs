namespace AquaTwinAPI.Clients.AquaView;

/// <summary>
/// A flood viewer export failed while its overlays (mesh, frames, network, walls) were captured,
/// after preparation had succeeded.
/// </summary>
public sealed class FloodViewerExportCaptureException : Exception
{
    public FloodViewerExportCaptureException(string message) : base(message) { }
}
