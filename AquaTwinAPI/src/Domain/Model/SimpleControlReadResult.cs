/*
 * Defines the payload of the simple control list read as init-only classes whose JSON names are
 * fixed by JsonPropertyName attributes. SimpleControlListResult carries the project, scenario and
 * asset selector fields together with its controls, and each control is described by one
 * SimpleControlReadItem.
 */
using System.Text.Json.Serialization;

namespace AquaTwinAPI.Domain.Model
{
    public sealed class SimpleControlListResult
    {
        [JsonPropertyName("projectDisplayName")] public string ProjectDisplayName { get; init; } = "";
        [JsonPropertyName("activeScenario")] public string ActiveScenario { get; init; } = "";
        [JsonPropertyName("domain")] public string Domain { get; init; } = "water";
        [JsonPropertyName("assetType")] public string? AssetType { get; init; }
        [JsonPropertyName("assetId")] public string? AssetId { get; init; }
        /// <summary>
        /// Derived from Controls rather than stored, so the serialized count always matches the
        /// serialized list; having no setter, it cannot be assigned in an initializer.
        /// </summary>
        [JsonPropertyName("totalCount")] public int TotalCount => Controls.Count;
        /// <summary>
        /// Defaults to an empty array so that TotalCount reads 0 instead of failing when no
        /// controls are assigned.
        /// </summary>
        [JsonPropertyName("controls")] public IReadOnlyList<SimpleControlReadItem> Controls { get; init; } = Array.Empty<SimpleControlReadItem>();
    }

    public sealed class SimpleControlReadItem
    {
        [JsonPropertyName("ordinal")] public int Ordinal { get; init; }
        [JsonPropertyName("uid")] public Guid Uid { get; init; }
        [JsonPropertyName("controlType")] public string ControlType { get; init; } = "";
        [JsonPropertyName("assetId")] public string? AssetId { get; init; }
        [JsonPropertyName("assetType")] public string? AssetType { get; init; }
        [JsonPropertyName("resolvedAssetId")] public string? ResolvedAssetId { get; init; }
        /// <summary>
        /// Nullable, so JSON null is written when no value is set, unlike the non-nullable numeric
        /// fields, which serialize 0 when left unset.
        /// </summary>
        [JsonPropertyName("enable")] public bool? Enable { get; init; }
        [JsonPropertyName("setting")] public float Setting { get; init; }
        [JsonPropertyName("nodeId")] public string? NodeId { get; init; }
        [JsonPropertyName("nodeSetting")] public float NodeSetting { get; init; }
        [JsonPropertyName("timeSeconds")] public int TimeSeconds { get; init; }
        [JsonPropertyName("comments")] public string? Comments { get; init; }
        [JsonPropertyName("linkDescription")] public string? LinkDescription { get; init; }
        [JsonPropertyName("nodeDescription")] public string? NodeDescription { get; init; }
        [JsonPropertyName("statement")] public string Statement { get; init; } = "";
    }
}
