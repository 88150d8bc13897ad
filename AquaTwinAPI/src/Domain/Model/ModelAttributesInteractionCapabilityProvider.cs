/*
 * Publishes the single model.attributes.open capability, whose argument schema comes from
 * ModelAttributesInteractionArguments. Runtime availability and its version string come from
 * delegates that are evaluated on each call. Capability definitions are always reported as
 * available, so their content never depends on host state.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Model;

public sealed class ModelAttributesInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider, ICapabilityAvailabilityProvider
{
    public const string CapabilityId = "model.attributes.open";

    /// <summary>
    /// Called on every GetCapabilities call and on every matching GetCapabilityAvailability call,
    /// so the result can follow current host state.
    /// </summary>
    private readonly Func<CapabilityAvailability> _availability;
    private readonly Func<string> _availabilityVersion;

    /// <summary>
    /// Always available, with the fixed version string static.
    /// </summary>
    public ModelAttributesInteractionCapabilityProvider()
        : this(() => CapabilityAvailability.Available(), static () => "static")
    {
    }

    /// <summary>
    /// A null availability delegate throws. A missing version delegate falls back to the constant
    /// unversioned.
    /// </summary>
    public ModelAttributesInteractionCapabilityProvider(Func<CapabilityAvailability> availability, Func<string>? availabilityVersion = null)
    {
        _availability = availability ?? throw new ArgumentNullException(nameof(availability));
        _availabilityVersion = availabilityVersion ?? (static () => "unversioned");
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
        => new[] { Create(_availability()) };

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
        => new[] { Create(CapabilityAvailability.Available()) };

    /// <summary>
    /// A delegate that returns null is reported as an empty string.
    /// </summary>
    public string GetAvailabilityVersion()
        => _availabilityVersion() ?? string.Empty;

    /// <summary>
    /// Ordinal, case-sensitive comparison. Any other ID is reported unavailable without invoking
    /// the availability delegate.
    /// </summary>
    public CapabilityAvailability GetCapabilityAvailability(string capabilityId)
        => string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal)
            ? _availability()
            : CapabilityAvailability.Unavailable("Unknown model Attributes interaction capability.");

    /// <summary>
    /// Builds a new CapabilityInfo on each call. Only Availability differs between the runtime view
    /// and the definition view.
    /// </summary>
    private static CapabilityInfo Create(CapabilityAvailability availability) => new()
    {
        SchemaVersion = "2026-10-13",
        CapabilityId = CapabilityId,
        ArgumentSchema = ModelAttributesInteractionArguments.OpenSchema,
        DisplayName = "Open Model Attributes",
        Description = "Opens or attaches to the real native Model Attributes dialog through the generic semantic host-interaction flow. Native forms retain state, validation, prompts, and mutation ownership.",
        Lane = CapabilityLane.HostInteraction,
        Domain = { "model", "digitalTwin", "water", "sewer", "storm" },
        ObjectType = "modelAttributesDialog",
        Licenses = { "Water", "Water Pro", "Sewer", "Sewer 2D" },
        HostMode = { "arcgis" },
        InteractionKind = "semanticUi",
        Risk = CapabilityRisk.HostView,
        RequiresApproval = true,
        Availability = availability,
        Examples =
        {
            new() { Label = "Open Model Attributes", ArgumentsJson = "{\"surfaceKind\":\"modelAttributes\"}" },
            new() { Label = "Attach using the current returned Surface ID (replace <surfaceId>)", ArgumentsJson = "{\"surfaceKind\":\"modelAttributes\",\"surfaceId\":\"<surfaceId>\"}" }
        }
    };
}
