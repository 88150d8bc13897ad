/*
 * Publishes the capability descriptor for opening or creating the fire flow system safety dialog,
 * whose interactionId the options capability accepts as parentInteractionId. Availability comes
 * from an optional resolver and is evaluated on each GetCapabilities call, defaulting to
 * Available. GetCapabilityDefinitions always reports Available. The argument schema is taken from
 * FireFlowSystemSafetyInteractionArguments.OpenSchema.
 */
using System.Collections.Generic;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.Water;

/// <summary>Exposes the real Fire Flow System Safety/Options dialogs to agents.</summary>
public sealed class FireFlowSystemSafetyInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    public const string CapabilityId = "fireFlow.systemSafety.open";
    /// <summary>
    /// Null only after the parameterless constructor; the resolver constructor throws on null.
    /// </summary>
    private readonly System.Func<CapabilityAvailability>? _availabilityResolver;

    public FireFlowSystemSafetyInteractionCapabilityProvider() { }

    public FireFlowSystemSafetyInteractionCapabilityProvider(System.Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new System.ArgumentNullException(nameof(availabilityResolver));
    }

    /// <summary>
    /// Calls the resolver on every call, so availability reflects the moment of the request.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());

    /// <summary>
    /// Ignores the resolver, so definitions are listed as Available even when the live check would
    /// report otherwise.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => CreateCapabilities(CapabilityAvailability.Available());

    /// <summary>
    /// Builds a fresh single-element array each time, shared by both public methods.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability) => new[]
    {
        new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = CapabilityId,
            DisplayName = "Open Fire Flow System Safety dialog",
            Description = "Open or create the visible System Safety/Fire Flow dialog through the running ArcGIS host. Element invokes call the same handlers as the dialog buttons and menus. Run awaits native terminal completion; in-flight progress is exposed in get_interaction_state. The dialog exposes read-only values and commands; Options edits use fireFlow.options.open.",
            Lane = CapabilityLane.HostInteraction,
            Domain = { "model", "water", "fireFlow", "ui" },
            ObjectType = "fireFlowSystemSafetyDialog",
            Licenses = { "Water" },
            HostMode = { "arcgis" },
            InteractionKind = "semanticUi",
            Risk = CapabilityRisk.HostView,
            RequiresApproval = true,
            Availability = availability,
            ArgumentSchema = FireFlowSystemSafetyInteractionArguments.OpenSchema,
            Examples = { new CapabilityExample { Label = "Open or create Fire Flow System Safety", ArgumentsJson = "{\"fireFlowId\":\"DemoFireFlow\",\"createIfMissing\":true}" } }
        }
    };
}
