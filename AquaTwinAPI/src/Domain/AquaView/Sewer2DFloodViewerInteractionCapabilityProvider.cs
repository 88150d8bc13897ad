/*
 * Publishes one host-interaction capability that opens the Sewer 2D Flood Viewer, without
 * performing the launch itself. Both capability queries delegate to CreateCapabilities, which
 * builds a fresh single-entry list on each call. The two queries differ only in the availability
 * they pass in: GetCapabilities consults the optional resolver at call time, while
 * GetCapabilityDefinitions always reports the definition as available.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using System.Text.Json;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// Capability-only adapter for the existing visible Sewer 2D Flood Viewer command.
/// The capability identifier is intentionally specific; it does not authorize
/// arbitrary docked panes, model/runtime actions or UI scraping.
/// </summary>
public sealed class Sewer2DFloodViewerInteractionCapabilityProvider :
    ICapabilityProvider,
    ICapabilityDefinitionProvider
{
    public const string LaunchFloodViewerCapabilityId =
        "sewer.2d.floodViewer.open";

    /// <summary>
    /// Null when the parameterless constructor was used; GetCapabilities then reports the
    /// capability as available.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public Sewer2DFloodViewerInteractionCapabilityProvider()
    {
    }

    public Sewer2DFloodViewerInteractionCapabilityProvider(
        Func<CapabilityAvailability> availabilityResolver)
    {
        // A null argument is rejected here, so a provider without a resolver can only come from
        // the parameterless constructor.
        _availabilityResolver = availabilityResolver
            ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // The resolver is invoked on every call, so availability tracks current host state; a null
        // result falls back to Available, just as a missing resolver does.
        return CreateCapabilities(
            _availabilityResolver?.Invoke()
            ?? CapabilityAvailability.Available());
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
    {
        return CreateCapabilities(CapabilityAvailability.Available());
    }

    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(
        CapabilityAvailability availability)
    {
        return new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = LaunchFloodViewerCapabilityId,
                ArgumentSchema = JsonSerializer.SerializeToElement(new
                {
                    description = "Arguments are ignored for every JSON root shape; use {}. Opens the native ArcGIS Flood Viewer for the active scenario's associated 2D model, retaining existing license/file/model readiness, UI dispatch and cancellation. Success reports launch; WebView and flood-data streaming may still be pending. The returned session exposes a View-only window with no setters or invoke commands. GetState returns an empty semantic session and does not certify rendering or data readiness."
                }),
                DisplayName = "Open Sewer 2D Flood Viewer",
                Description =
                    "Open the visible Sewer 2D Flood Viewer in the running ArcGIS host. " +
                    "This is a host interaction capability: it launches the existing UI " +
                    "and does not run a model, mutate project data, or scrape controls.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "sewer", "modelRuntime", "flood", "ui" },
                ObjectType = "sewer2dFloodViewer",
                Licenses = { "Sewer2D" },
                HostMode = { "arcgis" },
                InteractionKind = "hostCommand",
                Risk = CapabilityRisk.HostView,
                Availability = availability,
                Examples =
                {
                    new CapabilityExample
                    {
                        // The empty-object example matches the schema description's advice to pass
                        // {}.
                        Label = "Open Flood Viewer",
                        ArgumentsJson = "{}"
                    }
                }
            }
        };
    }
}
