using System.Collections.Generic;

namespace CyneTra.AssetModule.SavedItems;

/// <summary>Loaded saved-query registry with provenance.</summary>
public sealed record SavedAssetQueryRegistry(
    string AssetDomain,
    IReadOnlyList<SavedAssetQueryInfo> Queries,
    IReadOnlyList<SavedAssetSourceProvenance> Provenance);
