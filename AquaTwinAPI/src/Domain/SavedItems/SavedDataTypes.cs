/*
 * Declares immutable records for a saved query definition and for a paged set of result rows with
 * the sources they came from. They hold data only and run no checks, so any consistency between
 * their fields rests on the code that builds them.
 */
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.SavedItems
{
    public sealed record SavedQueryRegistryItem(
        string Name,
        string Parent,
        string AssetDomain,
        string AssetType,
        int AssetTypeId,
        string DataSourceType,
        string Field1,
        string FieldOperation1,
        object? CompareValue1,
        bool IsAnd,
        string Field2,
        string FieldOperation2,
        object? CompareValue2,
        bool ActiveOnly,
        bool UseExpression,
        string Expression,
        string Comment,
        bool CanEvaluate,
        string NotReadyReason);

    /// <summary>
    /// Record equality compares Rows and Provenance by list reference, not by their contents.
    /// </summary>
    public sealed record SavedRowsEnvelope(
        bool Ready,
        string AssetDomain,
        string SourceName,
        int Offset,
        int Limit,
        int TotalAvailable,
        int Returned,
        bool Truncated,
        IReadOnlyList<IReadOnlyDictionary<string, object?>> Rows,
        IReadOnlyList<ReadSourceProvenance> Provenance);

    public sealed record ReadSourceProvenance(string Source, string Detail);
}
