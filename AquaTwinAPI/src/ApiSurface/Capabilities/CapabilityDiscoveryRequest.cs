/*
 * Holds the capability IDs, filters, text query, paging window and detail level for one capability
 * discovery call.
 */
using System.Collections.Generic;

namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityDiscoveryRequest
{
    /// <summary>
    /// Limit starts at 20, and 100 is the declared ceiling; this class does not clamp Limit or
    /// Offset.
    /// </summary>
    public const int DefaultLimit = 20;
    public const int MaxLimit = 100;
    /// <summary>
    /// These two strings are the named DetailLevel values; DetailLevel itself starts null.
    /// </summary>
    public const string DetailLevelIndex = "index";
    public const string DetailLevelFull = "full";

    public IReadOnlyList<string> CapabilityIds { get; set; } = System.Array.Empty<string>();
    public bool? IncludeUnavailable { get; set; }
    public string? Lane { get; set; }
    public string? Domain { get; set; }
    public string? Toolset { get; set; }
    public string? Query { get; set; }
    public int Limit { get; set; } = DefaultLimit;
    public int Offset { get; set; }
    public string? DetailLevel { get; set; }
}
