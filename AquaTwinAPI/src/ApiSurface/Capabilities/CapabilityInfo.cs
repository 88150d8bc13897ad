using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Capabilities;

/// <summary>
/// Public capability metadata returned through discovery only.
/// Callable tools receive a compact toolset and corresponding JSON Schema.
/// </summary>
public sealed class CapabilityInfo
{
    public string SchemaVersion { get; set; } = string.Empty;

    public string CapabilityId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public List<string> Domain { get; set; } = new();

    public List<string> Toolsets { get; set; } = new();

    /// <summary>
    /// Optional compact JSON Schema for callable arguments. Omit or keep null
    /// for capabilities that accept no arguments. Supply a valid JSON Schema
    /// object, for example {"type":"object","properties":{...}}.
    /// </summary>
    [JsonPropertyName("argumentSchema")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public JsonElement? ArgumentSchema
    {
        get => _argumentSchema;
        // Clone detaches the element from its source JsonDocument, so disposing that document
        // later leaves the stored schema readable.
        set => _argumentSchema = value?.Clone();
    }

    private JsonElement? _argumentSchema;

    public string ObjectType { get; set; } = string.Empty;

    public List<string> Licenses { get; set; } = new();

    public List<string> HostMode { get; set; } = new();

    /// <summary>
    /// Defaults to unavailable, so metadata that was never evaluated is not reported as available.
    /// </summary>
    public CapabilityAvailability Availability { get; set; } = CapabilityAvailability.Unavailable(
        "Capability availability has not been evaluated.");

    public List<CapabilityExample> Examples { get; set; } = new();

    [JsonIgnore]
    public CapabilityLane Lane { get; set; }

    /// <summary>
    /// Serialized as the camel-cased enum name, for example HostInteraction becomes
    /// "hostInteraction".
    /// </summary>
    [JsonPropertyName("lane")]
    public string LaneName => ToCamelCase(Lane.ToString());

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? InteractionKind { get; set; }

    [JsonIgnore]
    public CapabilityRisk Risk { get; set; }

    [JsonPropertyName("risk")]
    public string RiskName => ToCamelCase(Risk.ToString());

    /// <summary>
    /// False is omitted from JSON, so only capabilities that need approval carry this field.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool RequiresApproval { get; set; }

    private static string ToCamelCase(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        // Only the first character is lowered, for example "VerifiedRead" becomes "verifiedRead".
        return char.ToLowerInvariant(value[0]) + value[1..];
    }
}
