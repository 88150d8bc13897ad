/*
 * Record holding one filter's field, operator and value, optionally scoped to a dataset table.
 */
namespace CyneTra.AssetModule.Service
{
    public sealed record AssetQueryCriterion(
        string Source,
        string Field,
        string Operator,
        object? Value,
        string? DatasetType = null,
        string? DatasetId = null,
        string? Table = null);
}
