/*
 * Immutable records nesting saved selections: a payload lists selection items for an asset domain,
 * and each item carries a total plus per-asset-type counts.
 */
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.SavedItems;

public sealed record SavedSelectionRegistryPayload(
    bool Ready,
    string AssetDomain,
    int Count,
    IReadOnlyList<SavedSelectionRegistryItem> Selections,
    IReadOnlyList<ReadSourceProvenance> Provenance
);

public sealed record SavedSelectionRegistryItem(
    string Name,
    string Comment,
    string Tag,
    string AssetDomain,
    int TotalCount,
    IReadOnlyList<SavedSelectionAssetCount> AssetCounts
);

/// <summary>
/// One asset type's count within a selection, identified by both its name and numeric id.
/// </summary>
public sealed record SavedSelectionAssetCount(
    string AssetType,
    int AssetTypeId,
    int Count
);
