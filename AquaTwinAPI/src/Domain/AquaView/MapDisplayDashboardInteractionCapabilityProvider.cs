/*
 * Publishes one capability describing a live Map Display dashboard session, whose argument schema
 * is the open schema from MapDisplayDashboardInteractionArguments. GetCapabilities reports
 * availability from an optional resolver, while GetCapabilityDefinitions always reports the
 * capability as available; both build the entry through Create.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>Capability for controlling the native Map Display dashboard.</summary>
public sealed class MapDisplayDashboardInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    public const string CapabilityId = "aquaview.mapDisplay.dashboard.session";
    /// <summary>
    /// Optional; when it is null, GetCapabilities reports the capability as available.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public MapDisplayDashboardInteractionCapabilityProvider(
        Func<CapabilityAvailability>? availabilityResolver = null) => _availabilityResolver = availabilityResolver;

    /// <summary>
    /// The resolver runs on every call, so the reported availability follows its current answer.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() =>
        Create(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());
    /// <summary>
    /// Ignores the resolver, so definitions list the capability as available even when
    /// GetCapabilities would not.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() =>
        Create(CapabilityAvailability.Available());

    /// <summary>
    /// Builds a new array and CapabilityInfo on each call, so every caller gets its own instance.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> Create(CapabilityAvailability availability) => new[]
    {
        new CapabilityInfo
        {
            SchemaVersion = "2026-10-22",
            CapabilityId = CapabilityId,
            DisplayName = "Open live Map Display Dashboard session",
            Description = "Open a Map Display dashboard for the current Water or Sewer project. Expose bounded semantic rendering, playback, selection, styling, native graph, memory, screenshot and fresh-package export operations. No simulation is run and no ArcGIS map selection is used. Commands return operation identifiers; poll mapDisplayState for actual presented frames and completion.",
            ArgumentSchema = MapDisplayDashboardInteractionArguments.OpenSchema,
            Lane = CapabilityLane.HostInteraction,
            Domain = { "water", "sewer", "mapDisplay", "dashboard", "ui" },
            ObjectType = "dashboard",
            HostMode = { "arcgis" },
            InteractionKind = "semanticUi",
            Risk = CapabilityRisk.HostView,
            RequiresApproval = true,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    // The first example sets all four open members within ReadOpen's limits; in
                    // the C# literal each \\\\ becomes \\ in the JSON text, which decodes to one
                    // backslash. The second example gives only timeoutSeconds, so the other
                    // options take their defaults.
                    Label = "Open a new regression-owned Map Display dashboard for the current Sewer project",
                    ArgumentsJson = "{\"projectPath\":\"C:\\\\Data\\\\Test\\\\Benchmark_Case_1\\\\Benchmark_Case_1.aprx\",\"domain\":\"sewer\",\"requireNewViewer\":true,\"timeoutSeconds\":180}",
                },
                new CapabilityExample
                {
                    Label = "Open or inspect the current project's Map Display dashboard",
                    ArgumentsJson = "{\"timeoutSeconds\":180}",
                },
            },
        },
    };
}
