/*
 * Discovery parameters; the catalog turns a non-positive Limit into 25, caps it at 100, treats a
 * negative Offset as 0, and accepts DetailLevel "index" or "full" ignoring case.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityDiscoveryRequest
{
    public const int DefaultLimit = 25;
    public const int MaxLimit = 100;
    public const string DetailLevelIndex = "index";
    public const string DetailLevelFull = "full";

    public bool? IncludeUnavailable { get; set; }

    public string? Lane { get; set; }

    public string? Query { get; set; }

    public IReadOnlyList<string> CapabilityIds { get; set; } = [];

    public int Offset { get; set; }

    public int Limit { get; set; } = DefaultLimit;

    public string? DetailLevel { get; set; }
}
