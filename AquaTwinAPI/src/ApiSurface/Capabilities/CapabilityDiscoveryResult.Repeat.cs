/*
 * One discovery page with its counts: TotalCount is taken before the id, lane and query filters,
 * MatchedCount after them, and NextOffset is null and omitted from JSON when no page follows.
 */
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityDiscoveryResult
{
    public IReadOnlyList<CapabilityInfo> Capabilities { get; set; } = [];

    public int TotalCount { get; set; }

    public int MatchedCount { get; set; }

    public int ReturnedCount { get; set; }

    public int Offset { get; set; }

    public int Limit { get; set; }

    public bool HasMore { get; set; }

    public string DetailLevel { get; set; } = CapabilityDiscoveryRequest.DetailLevelIndex;

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? NextOffset { get; set; }

    public CapabilityDiscoveryMeasurements Measurements { get; set; } = new();
}
