/*
 * Lets the host-interaction layer open the Sewer 2D Flood Viewer inside ArcGIS and describe it as
 * a fixed session. Open checks the capability and host kind, then runs the launcher on the WPF
 * dispatcher. If the launcher reports the viewer as not opened, it returns NotReady with the
 * launcher's message. Otherwise it returns Success with a session holding one window element.
 * GetState answers only for this adapter's interaction id, and element set or invoke requests
 * always get NotSupported.
 */
#nullable enable

using AquaTwinAPI.ApiSurface.HostInteraction;
using CyneTra.ArcGISProUI.AquaViewHost;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Owns static Sewer2D Flood Viewer app instruction for the ArcGIS host.
/// </summary>
internal sealed class ArcGisSewer2DFloodViewerInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Stamped into every session this adapter returns, and later requests are compared against it
    /// ordinally, so case must match exactly.
    /// </summary>
    private const string InteractionId = "arcgis.sewer2d.floodViewer";

    /// <summary>
    /// The capability id must match exactly, but host kind ignores case, so "ArcGIS" also passes.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
    {
        return string.Equals(
                   capabilityId,
                   "sewer.2d.floodViewer.open",
                   StringComparison.Ordinal)
               && string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);
    }

    public bool CanHandleInteraction(string interactionId)
    {
        return string.Equals(
            interactionId,
            InteractionId,
            StringComparison.Ordinal);
    }

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        // Re-checked here so a caller that skips CanOpen gets NotSupported instead of a launch.
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }

        // Runs synchronously through the dispatcher with the request's cancellation token.
        var launchResult = LaunchOnUiThread(request.CancellationToken);
        if (!launchResult.Opened)
        {
            // The payload marks Opened as false so callers can tell which viewer failed to open.
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                launchResult.Message,
                new
                {
                    Product = "Sewer 2D",
                    Viewer = "Flood Viewer",
                    Opened = false
                });
        }

        return HostInteractionResult.Success(
            request.CapabilityId,
            nameof(ArcGisSewer2DFloodViewerInteractionAdapter),
            new HostInteractionSession
            {
                InteractionId = InteractionId,
                CapabilityId = request.CapabilityId,
                HostKind = "arcgis",
                Elements = new[]
                {
                    new HostInteractionElement
                    {
                        // No supported commands are listed, consistent with SetElement and
                        // InvokeElement always returning NotSupported.
                        ElementId = "sewer2d.floodViewer.window",
                        DisplayName = "Flood Viewer",
                        ElementType = "window",
                        Mode = "view",
                        IsEnabled = true,
                        IsVisible = true,
                        SupportedCommands = Array.Empty<string>()
                    }
                }
            },
            "Sewer 2D Flood Viewer was opened through the ArcGIS host.");
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!CanHandleInteraction(request.InteractionId))
        {
            // No capability id is derived from the request, so an empty one is reported.
            return HostInteractionResult.NotSupported(string.Empty);
        }

        // Rebuilt from constants on each call without querying the viewer, so it carries no
        // elements and no live window state.
        return HostInteractionResult.Success(
            "sewer.2d.floodViewer.open",
            nameof(ArcGisSewer2DFloodViewerInteractionAdapter),
            new HostInteractionSession
            {
                InteractionId = InteractionId,
                CapabilityId = "sewer.2d.floodViewer.open",
                HostKind = "arcgis",
                Elements = Array.Empty<HostInteractionElement>()
            });
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        return HostInteractionResult.NotSupported("sewer.2d.floodViewer.open");
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        return HostInteractionResult.NotSupported("sewer.2d.floodViewer.open");
    }

    private static ArcGisAquaViewLaunchResult LaunchOnUiThread(
        CancellationToken cancellationToken)
    {
        return ArcGisUiDispatcher.Invoke(
            System.Windows.Application.Current?.Dispatcher,
            cancellationToken,
            ArcGisAquaViewLauncher.LaunchFloodViewer);
    }
}
