/*
 * Immutable record carrying one asset query: target domain and type, filters, field selections,
 * paging, scenario and time step, sorting and computed fields.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Service
{
    /// <summary>
    /// Omitted arguments default to offset 0, limit 100, 50000 rows scanned and an included output
    /// summary, and every list may be null.
    /// </summary>
    public sealed record AssetQueryRequest(
        string AssetDomain,
        string AssetType,
        IReadOnlyList<AssetQueryCriterion>? Criteria = null,
        IReadOnlyList<string>? PrimaryFields = null,
        int Offset = 0,
        int Limit = 100,
        int MaxRowsScanned = 50000,
        AssetQueryExpression? Where = null,
        IReadOnlyList<string>? DigitalTwinFields = null,
        IReadOnlyList<AssetQuerySecondaryFieldSelection>? SecondaryFields = null,
        string? ScenarioName = null,
        int? TimeStep = null,
        bool IncludeOutputSummary = true,
        AssetQuerySort? Sort = null,
        IReadOnlyList<AssetQueryComputedFieldDefinition>? ComputedFields = null,
        IReadOnlyList<string>? ComputedProjectionFields = null);
}
