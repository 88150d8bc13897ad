/*
 * Publishes one host-interaction capability that opens or attaches to the Scenario Manager dialog.
 * Availability and an availability version come from injected delegates. GetCapabilities reports
 * live availability, while GetCapabilityDefinitions always reports Available, so the definition
 * stays stable while the listing follows host state. The parameterless constructor fixes
 * availability to Available and the version to "static".
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using System.Text.Json;
namespace AquaTwinAPI.Domain.Model;
public sealed class ScenarioManagerInteractionCapabilityProvider
    : ICapabilityProvider, ICapabilityDefinitionProvider, ICapabilityAvailabilityProvider {
    private readonly Func<CapabilityAvailability> _availability;
    private readonly Func<string> _availabilityVersion;
    public const string CapabilityId = "model.scenarios.open";
    public ScenarioManagerInteractionCapabilityProvider() : this(CapabilityAvailability.Available, () => "static") {
    }
    public ScenarioManagerInteractionCapabilityProvider(Func<CapabilityAvailability> availability, Func<string>? availabilityVersion = null) {
        _availability = availability ?? throw new ArgumentNullException(nameof(availability));
        // With no version delegate, the version reads "unversioned".
        _availabilityVersion = availabilityVersion ?? (() => "unversioned");
    }
    /// <summary>
    /// The availability delegate is invoked on each call, so the listing reflects current state.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => [Create(_availability())];
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => [Create(CapabilityAvailability.Available())];
    /// <summary>
    /// A null from the delegate becomes an empty string.
    /// </summary>
    public string GetAvailabilityVersion() => _availabilityVersion() ?? string.Empty;
    /// <summary>
    /// Only an exact ordinal match on the id consults the delegate; any other id is unavailable.
    /// </summary>
    public CapabilityAvailability GetCapabilityAvailability(string capabilityId)
        => string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal) ? _availability() : CapabilityAvailability.Unavailable("Unknown Scenario Manager interaction capability.");
    /// <summary>
    /// Both listing paths share this builder and differ only in the availability passed in.
    /// </summary>
    private static CapabilityInfo Create(CapabilityAvailability availability) => new() {
        SchemaVersion = "2026-10-13",
        CapabilityId = CapabilityId,
        DisplayName = "Open Scenario Manager",
        Description = "Opens or attaches to the real native Scenario Manager dialog through the generic semantic host-interaction flow. Native Scenario Manager forms retain state, validation, prompts, and mutation ownership. selectedScenario selects only in assist mode; makeCurrent requires execute mode and updates native identity while completionPending remains true until the native close continuation confirms model loading.",
        Lane = CapabilityLane.HostInteraction,
        Domain = ["model", "digitalTwin", "water", "sewer", "storm"],
        ObjectType = "scenarioManagerDialog",
        Licenses = ["Water", "Water Pro", "Sewer", "Sewer 2D"],
        HostMode = ["arcgis"],
        InteractionKind = "semanticUi",
        Risk = CapabilityRisk.HostView,
        RequiresApproval = true,
        Availability = availability,
        ArgumentSchema = ScenarioManagerInteractionArguments.OpenSchema,
        Examples = [
            new() { Label = "Open Scenario Manager", ArgumentsJson = "{\"surfaceKind\":\"scenarios\"}" },
            new() { Label = "Attach to one visible Scenario Manager dialog", ArgumentsJson = "{\"surfaceKind\":\"scenarios\",\"surfaceId\":\"scenarios:...\"}" },
        ],
    };
}
