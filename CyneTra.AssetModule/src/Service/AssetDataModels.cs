/*
 * Immutable request records describe three asset queries: one asset's digital-twin properties, a
 * paged row listing with optional field selection and filters, and an asset profile; a fourth
 * record holds a single filter condition. Being records, they compare by value.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Service
{
    public sealed record AssetDigitalTwinPropertiesRequest(
        string AssetDomain,
        string AssetType,
        string AssetId,
        bool IncludeHidden = false,
        bool IncludeEmptySections = false,
        string? ScenarioName = null,
        int? TimeStep = null,
        bool IncludeOutputSummary = true);

    /// <summary>
    /// AssetId is optional only in this record, and paging defaults to the first 100 rows starting
    /// at offset 0.
    /// </summary>
    public sealed record AssetDigitalTwinRowsRequest(
        string AssetDomain,
        string AssetType,
        string? AssetId = null,
        IReadOnlyList<string>? Fields = null,
        IReadOnlyList<AssetDataFilter>? Filters = null,
        int Offset = 0,
        int Limit = 100,
        bool IncludeHidden = false,
        string? ScenarioName = null,
        int? TimeStep = null,
        bool IncludeOutputSummary = true,
        bool AllowSourceWidePerAssetFallback = true);

    public sealed record AssetProfileRequest(
        string AssetDomain,
        string AssetType,
        string AssetId,
        bool IncludeHidden = false,
        bool IncludeEmptySections = false);

    /// <summary>
    /// Value is typed as object?, so a filter's operand type is not fixed by the record itself.
    /// </summary>
    public sealed record AssetDataFilter(string Field, string Operator, object? Value);
}
