namespace CyneTra.AssetModule.SavedItems
{
    /// <summary>
    /// Parsed saved-asset query metadata.
    /// </summary>
    public sealed record SavedAssetQueryInfo(
        string Name,
        string Parent,
        string AssetDomain,
        string AssetType,
        int AssetTypeId,
        string DataSourceType,
        string Field1,
        string FieldOperation1,
        object CompareValue1,
        bool IsAnd,
        string Field2,
        string FieldOperation2,
        object CompareValue2,
        bool ActiveOnly,
        bool UseExpression,
        string Expression,
        string Comment,
        bool CanEvaluate,
        string NotReadyReason
    );

    /// <summary>
    /// Normalized asset resolve result for a saved query or layer source.
    /// </summary>
    public sealed record SavedAssetResolveResult(
        bool Ready,
        string NotReadyReason,
        string SourceKind,
        string SourceName,
        string AssetDomain,
        System.Collections.Generic.IReadOnlyList<SavedAssetRef> Assets,
        System.Collections.Generic.IReadOnlyList<SavedAssetSourceProvenance> Provenance
    );
}
