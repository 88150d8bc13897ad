/*
 * Declares immutable request records for asset property metadata, attribute listing and aggregate
 * queries, each keyed by asset domain and type, with optional members taking their defaults when
 * callers leave them out.
 */
using CyneTra.ArcGISNative;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyneTra.AssetModule.Service
{
    public sealed record AssetPropertyMetadataRequest(string AssetDomain, string AssetType, bool IncludeHidden = false);

    /// <summary>
    /// Filters and Fields default to null, and Offset 0 with Limit 100 apply when not given.
    /// </summary>
    public sealed record AssetAttributesRequest(
        string AssetDomain,
        string AssetType,
        string? AssetId = null,
        IReadOnlyList<AssetDataFilter>? Filters = null,
        IReadOnlyList<string>? Fields = null,
        int Offset = 0,
        int Limit = 100,
        bool IncludeHidden = false);

    /// <summary>
    /// ScanMode defaults to "bounded", with MaxRows 50000 and MaxGroups 1000 unless given.
    /// </summary>
    public sealed record AssetAggregateRequest(
        string AssetDomain,
        string AssetType,
        IReadOnlyList<AssetDataFilter>? Filters = null,
        IReadOnlyList<string>? GroupBy = null,
        IReadOnlyList<AssetAggregateMetricRequest>? Metrics = null,
        string? ScanMode = "bounded",
        int MaxRows = 50000,
        int MaxGroups = 1000);

    /// <summary>
    /// Field and Alias are optional, so a metric may name only its Op.
    /// </summary>
    public sealed record AssetAggregateMetricRequest(
        string Op,
        string? Field = null,
        string? Alias = null);
}
