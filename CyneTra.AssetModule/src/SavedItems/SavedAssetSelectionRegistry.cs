using System.Collections.Generic;

namespace CyneTra.AssetModule.SavedItems;

/// <summary>Loaded saved-selection registry with warnings and provenance.</summary>
public sealed record SavedAssetSelectionRegistry(
    string AssetDomain,
    IReadOnlyList<SavedAssetSelectionInfo> Selections,
    IReadOnlyList<SavedAssetSelectionWarning> Warnings,
    IReadOnlyList<SavedAssetSourceProvenance> Provenance);

/// <summary>Name and reason for a saved selection that could not be read.</summary>
public sealed record SavedAssetSelectionWarning(
    string Name,
    string Reason);

/// <summary>Metadata for one saved selection item.</summary>
public sealed record SavedAssetSelectionInfo(
    string Name,
    string Comment,
    string Tag,
    string AssetDomain,
    int TotalCount,
    IReadOnlyList<SavedAssetSelectionCount> AssetCounts);

/// <summary>Selection count for one asset type.</summary>
public sealed record SavedAssetSelectionCount(
    string AssetType,
    int AssetTypeId,
    int Count);
