/*
 * Shapes a paged discovery response: the returned capabilities, the total, matched and returned
 * counts, the paging position, the detail level and payload size measurements.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityDiscoveryResult
{
    public IReadOnlyList<CapabilityInfo> Capabilities { get; set; } = System.Array.Empty<CapabilityInfo>();
    public int TotalCount { get; set; }
    public int MatchedCount { get; set; }
    public int ReturnedCount { get; set; }
    public int Offset { get; set; }
    public int Limit { get; set; }
    public bool HasMore { get; set; }
    /// <summary>
    /// NextOffset is left out of the JSON when null, while HasMore is always written.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? NextOffset { get; set; }
    /// <summary>
    /// Defaults to the index detail level when not set.
    /// </summary>
    public string DetailLevel { get; set; } = CapabilityDiscoveryRequest.DetailLevelIndex;
    public CapabilityDiscoveryMeasurements Measurements { get; set; } = new();
}

/// <summary>
/// Byte sizes of the returned, index-form and full-detail payloads, plus the one capability with
/// the largest payload and its size.
/// </summary>
public sealed class CapabilityDiscoveryMeasurements
{
    public int ReturnedPayloadBytes { get; set; }
    public int IndexPayloadBytes { get; set; }
    public int FullDetailPayloadBytes { get; set; }
    public string? LargestCapabilityId { get; set; }
    public int LargestCapabilityPayloadBytes { get; set; }
}
