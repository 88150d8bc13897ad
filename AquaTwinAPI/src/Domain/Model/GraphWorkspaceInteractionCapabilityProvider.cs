/*
 * Describes one host-interaction capability, the Graph Workspace session, so that a capability
 * catalogue can list it. Both interfaces return the same descriptor, built by Create. The two
 * calls differ only in the availability stamped on it: live queries take it from the injected
 * callback, while definitions always report it as available.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;
using WindowView = System.Windows.Window;
using PresentationApplication = System.Windows.Application;

namespace AquaTwinAPI.Domain.Model;

public sealed class GraphWorkspaceInteractionCapabilityProvider(
    Func<CapabilityAvailability>? availability = null
) : ICapabilityProvider, ICapabilityDefinitionProvider
{
    public const string CapabilityId = "model.graphWorkspace.dialog.session";

    /// <summary>
    /// With no callback supplied, the capability reports as available. The callback runs on every
    /// GetCapabilities call, so its result can change between calls.
    /// </summary>
    private readonly Func<CapabilityAvailability> _availability =
        availability ?? (() => CapabilityAvailability.Available());

    public IReadOnlyList<CapabilityInfo> GetCapabilities() =>
        Create(_availability());

    /// <summary>
    /// This ignores the injected callback, so the definition is still listed even when the runtime
    /// check reports the capability unavailable.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() =>
        Create(CapabilityAvailability.Available());

    /// <summary>
    /// Builds a new single-entry list on each call, so callers never share one CapabilityInfo
    /// instance.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> Create(CapabilityAvailability availability) =>
    [
        new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = CapabilityId,
            DisplayName = "Graph Workspace session",
            Description =
                "Open or attach to the native Graph Workspace. Inspect stable document IDs and bounded rendered series; open water, surge, sewer and 2D graph definitions; arrange, refresh, float/dock/close graphs; export workspace window-render PNGs. Save/open/delete and screenshot commands require execution authorization. Does not run simulations. Desktop focus/drag verification needs separate desktop evidence.",
            Lane = CapabilityLane.HostInteraction,
            Domain = { "model", "graph", "ui" },
            ObjectType = "graphWorkspace",
            HostMode = { "arcgis" },
            InteractionKind = "semanticUi",
            Risk = CapabilityRisk.HostView,
            Availability = availability,
            ArgumentSchema = GraphWorkspaceInteractionArguments.OpenSchema,
            Examples =
            {
                new CapabilityExample
                {
                    Label = "Attach to or open an empty Graph Workspace",
                    ArgumentsJson = "{}",
                },
            },
        }
    ];
}
