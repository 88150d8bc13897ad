/*
 * Publishes a single read-only Twin Sets catalog capability through three provider interfaces.
 * GetCapabilities and GetCapabilityAvailability call the injected availability delegate on every
 * call. GetCapabilityDefinitions always reports Available, so the definition is described the same
 * way whatever the current state. Each descriptor comes from Create, and calls to it differ only
 * in the Availability they pass.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Model;

/// <summary>
/// Publishes the read-only Twin Sets catalog capability.
/// </summary>
public sealed class TwinSetsCatalogReadCapabilityProvider
    : ICapabilityProvider, ICapabilityDefinitionProvider, ICapabilityAvailabilityProvider
{
    public const string CapabilityId = "model.twinSets.catalog.read";

    private readonly Func<CapabilityAvailability> _availability;
    private readonly Func<string> _availabilityVersion;

    /// <summary>
    /// Passes the Available method as the delegate and pins the version string to "static".
    /// </summary>
    public TwinSetsCatalogReadCapabilityProvider()
        : this(CapabilityAvailability.Available, () => "static") { }

    public TwinSetsCatalogReadCapabilityProvider(
        Func<CapabilityAvailability> availability,
        Func<string>? availabilityVersion = null)
    {
        // A null availability delegate throws at construction. A null version delegate falls back
        // to "unversioned".
        _availability = availability ?? throw new ArgumentNullException(nameof(availability));
        _availabilityVersion = availabilityVersion ?? (() => "unversioned");
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities() =>
    [
        Create(_availability()),
    ];

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() =>
    [
        Create(CapabilityAvailability.Available()),
    ];

    /// <summary>
    /// If the version delegate returns null, the result is an empty string rather than null.
    /// </summary>
    public string GetAvailabilityVersion() => _availabilityVersion() ?? string.Empty;

    public CapabilityAvailability GetCapabilityAvailability(string capabilityId)
    {
        // The match is ordinal and case-sensitive, so any other ID, including a differently cased
        // one, gets Unavailable with this message.
        return string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal)
            ? _availability()
            : CapabilityAvailability.Unavailable("Unknown Twin Sets catalog capability.");
    }

    /// <summary>
    /// Builds a new CapabilityInfo per call. Domain, Licenses, HostMode and Examples use collection
    /// initializers, which add items to collections the object already holds instead of assigning
    /// new ones.
    /// </summary>
    private static CapabilityInfo Create(CapabilityAvailability availability) => new()
    {
        SchemaVersion = "2026-10-13",
        CapabilityId = CapabilityId,
        DisplayName = "Read Twin Sets catalog",
        Description = "Reads the current AquaTwin Twin Sets type, set, or merge-target catalog without exposing paths or mutable model objects.",
        Lane = CapabilityLane.Read,
        Domain = { "model", "digitalTwin", "water", "sewer", "storm" },
        ObjectType = "twinSetCatalog",
        Licenses = { "Water", "Water Pro", "Sewer", "Sewer 2D" },
        HostMode = { "arcgis" },
        Risk = CapabilityRisk.VerifiedRead,
        RequiresApproval = false,
        Availability = availability,
        ArgumentSchema = TwinSetsCatalogReadOptions.ArgumentSchema(),
        Examples =
        {
            new CapabilityExample
            {
                // Each example pairs a label with a raw JSON argument string. For example, the
                // "sets" view is requested with a limit of 100.
                Label = "List Twin Sets",
                ArgumentsJson = "{\"view\":\"sets\",\"limit\":100}",
            },
            new CapabilityExample
            {
                Label = "List merge targets",
                ArgumentsJson = "{\"view\":\"mergeTargets\",\"typeId\":\"Pipe\",\"sourceName\":\"Existing\"}",
            },
        },
    };
}
