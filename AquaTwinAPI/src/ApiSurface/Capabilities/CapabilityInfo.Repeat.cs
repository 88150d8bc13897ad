/*
 * Describes one capability as serialized for discovery. The Lane and Risk enums are hidden from
 * JSON and exposed instead as camel-cased strings; RequiresApproval is omitted when false and
 * InteractionKind when null.
 */
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityInfo
{
    public string SchemaVersion { get; set; } = string.Empty;

    public string CapabilityId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    [JsonIgnore]
    public CapabilityLane Lane { get; set; }

    [JsonPropertyName("lane")]
    public string LaneName => ToCamelCase(Lane.ToString());

    public List<string> Domain { get; set; } = [];

    public string ObjectType { get; set; } = string.Empty;

    public List<string> Licenses { get; set; } = [];

    public List<string> HostMode { get; set; } = [];

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? InteractionKind { get; set; }

    [JsonIgnore]
    public CapabilityRisk Risk { get; set; }

    [JsonPropertyName("risk")]
    public string RiskName => ToCamelCase(Risk.ToString());

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool RequiresApproval { get; set; }

    /// <summary>
    /// A new instance reads as unavailable until the catalog's policy step assigns a real
    /// availability.
    /// </summary>
    public CapabilityAvailability Availability { get; set; } =
        CapabilityAvailability.Unavailable("Capability availability has not been evaluated.");

    public List<CapabilityExample> Examples { get; set; } = [];

    /// <summary>
    /// Only the first character is lowered, so HostInteraction becomes hostInteraction and
    /// VerifiedRead becomes verifiedRead.
    /// </summary>
    private static string ToCamelCase(string value)
    {
        return string.IsNullOrEmpty(value)
            ? value
            : char.ToLowerInvariant(value[0]) + value[1..];
    }
}
