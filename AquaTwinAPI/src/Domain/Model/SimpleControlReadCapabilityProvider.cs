/*
 * Publishes a single read capability that lists Simple Controls through the catalogue, definition
 * and availability interfaces. Live listings and availability lookups call the injected
 * availability delegate on every request. Definitions always report the capability as available,
 * so they do not depend on current host state. Every path uses the descriptor built by Create and
 * differs only in availability. The version delegate falls back to a fixed "unversioned" string.
 */
namespace AquaTwinAPI.Domain.Model;

using AquaTwinAPI.ApiSurface.Capabilities;
using System.Text.Json;

public sealed class SimpleControlReadCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider, ICapabilityAvailabilityProvider
{
    public const string CapabilityId = "model.simpleControl.list";
    /// <summary>
    /// Invoked on every GetCapabilities and matching availability call; its result is never cached
    /// here.
    /// </summary>
    private readonly Func<CapabilityAvailability> _availability;
    private readonly Func<string> _availabilityVersion;

    public SimpleControlReadCapabilityProvider(Func<CapabilityAvailability> availability, Func<string>? availabilityVersion = null)
    {
        // A missing delegate fails at construction instead of at the first query.
        _availability = availability ?? throw new ArgumentNullException(nameof(availability));
        // Without a supplied delegate, the reported availability version never changes.
        _availabilityVersion = availabilityVersion ?? (static () => "unversioned");
    }

    /// <summary>
    /// Builds a fresh descriptor each call, so availability reflects the delegate's current answer.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => [Create(_availability())];
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => [Create(CapabilityAvailability.Available())];
    public string GetAvailabilityVersion() => _availabilityVersion();
    /// <summary>
    /// Any ID other than CapabilityId yields an Unavailable result rather than an exception.
    /// </summary>
    public CapabilityAvailability GetCapabilityAvailability(string capabilityId) => capabilityId == CapabilityId
        ? _availability()
        : CapabilityAvailability.Unavailable("Unknown Simple Control read capability.");

    /// <summary>
    /// Creates a new CapabilityInfo and reserializes the argument schema on each call. The schema
    /// forbids extra fields and requires assetType and assetId together, matching the two examples:
    /// {} for all controls and one filled pair for a single asset.
    /// </summary>
    private static CapabilityInfo Create(CapabilityAvailability availability) => new()
    {
        SchemaVersion = "2026-10-13",
        CapabilityId = CapabilityId,
        DisplayName = "List Simple Controls",
        Description = "Accepts {} or exactly the paired string assetType/assetId filter. Native Water asset type names are case-sensitive; link IDs use native resolution without trimming. Returns the complete current collection or exact resolved asset-ID subset in native order, without pagination. Payload: projectDisplayName, activeScenario, domain, assetType/assetId (resolved filter or null), totalCount, controls. Each control includes ordinal (zero-based collection position), uid (current record only), assetId, resolvedAssetId, assetType (null if unresolved), enable, controlType, setting, nodeId, nodeSetting, timeSeconds, comments, linkDescription, nodeDescription, statement. Reads never commit editor text, save, or generate UIDs. Native saves can replace UIDs.",
        Lane = CapabilityLane.Read,
        Domain = { "model", "digitalTwin", "water" },
        ObjectType = "simpleControl",
        Licenses = { "Water", "Water Pro" },
        HostMode = { "arcgis" },
        Risk = CapabilityRisk.VerifiedRead,
        RequiresApproval = false,
        Availability = availability,
        ArgumentSchema = JsonSerializer.SerializeToElement(new
        {
            type = "object", additionalProperties = false,
            properties = new Dictionary<string, object>
            {
                ["assetType"] = new { type = "string", minLength = 1, description = "Exact nonempty native asset type; not trimmed or normalized. Native resolution remains authoritative." },
                ["assetId"] = new { type = "string", minLength = 1, description = "Exact nonempty native asset ID, preserving case, whitespace and leading zeros. Supply with assetType; omit both to read all controls." }
            },
            dependentRequired = new Dictionary<string, string[]> { ["assetType"] = ["assetId"], ["assetId"] = ["assetType"] }
        }),
        Examples = { new CapabilityExample { Label = "Read every Simple Control", ArgumentsJson = "{}" }, new CapabilityExample { Label = "Read every statement for one pump", ArgumentsJson = "{\"assetType\":\"Pump\",\"assetId\":\"P-1\"}" } }
    };
}
