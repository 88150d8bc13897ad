namespace AquaTwinAPI.Domain.AquaView;

using AquaTwinAPI.ApiSurface.Capabilities;

/// <summary>
/// Capability provider for the sewer <strong>2D Flood Viewer</strong> interaction.
/// </summary>
/// <remarks>
/// <para>
/// The capability is a host interaction: it opens the visible Sewer 2D Flood Viewer
/// in the running ArcGIS host. It does not run a model, does not mutate project data,
/// and does not scrape controls.
/// </para>
/// </remarks>
public sealed class Sewer2DFloodViewerInteractionCapabilityProvider : ICapabilityProvider
{
    /// <summary>The <c>sewer.2d.floodViewer.open</c> capability id.</summary>
    public const string LaunchFloodViewerCapabilityId = "sewer.2d.floodViewer.open";

    /// <summary>
    /// Left null by the parameterless constructor, so the capability then reports the default
    /// availability.
    /// </summary>
    private readonly Func<CapabilityAvailability> _availabilityResolver;

    /// <summary>Creates a provider whose capability reports the default availability.</summary>
    public Sewer2DFloodViewerInteractionCapabilityProvider() { }

/// <summary>
/// A null resolver is rejected here; callers wanting the default must use the parameterless
/// constructor instead.
/// </summary>
public Sewer2DFloodViewerInteractionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
{
_availabilityResolver = availabilityResolver
?? throw new ArgumentNullException(nameof(availabilityResolver));
}

public IReadOnlyList<CapabilityInfo> GetCapabilities()
{
// A fresh array is built on every call, so availability is re-evaluated each time capabilities are
// listed.
return new[]
{new CapabilityInfo
{SchemaVersion = "2026-05-18",
CapabilityId = LaunchFloodViewerCapabilityId,
DisplayName = "Open Sewer 2D Flood Viewer",Description =
"Open the visible Sewer 2D Flood Viewer in the running ArcGIS host. " +
"This is a host interaction capability: it launches the existing UI and " +
"does not run a model, mutate project data, or scrape controls.",
Lane = CapabilityLane.HostInteraction,
Domain = { "sewer", "modelRuntime", "flood", "ui" },
ObjectType = "sewer2dFloodViewer",
Licenses = { "Sewer2D" },
HostMode = { "arcgis" },
InteractionKind = "hostCommand",
Risk = CapabilityRisk.HostView,
Availability =_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available(),
Examples =
{new CapabilityExample { Label = "Open Flood Viewer", ArgumentsJson = "{}" }}}};
}
}
