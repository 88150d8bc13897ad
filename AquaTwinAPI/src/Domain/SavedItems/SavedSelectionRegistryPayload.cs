/*
 * Immutable records that describe saved selections for one asset domain: each selection holds a
 * total and counts per asset type, and the registry payload pairs the selections with warnings,
 * each holding a name and a reason, and with provenance.
 */
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.SavedItems;

public sealed record SavedSelectionRegistryPayload(
    bool Ready,
    string AssetDomain,
    int Count,
    IReadOnlyList<SavedSelectionRegistryItem> Selections,
    IReadOnlyList<SavedSelectionRegistryWarning> Warnings,
    IReadOnlyList<ReadSourceProvenance> Provenance);

public sealed record SavedSelectionRegistryWarning(
    string Name,
    string Reason);

public sealed record SavedSelectionRegistryItem(
    string Name,
    string Comment,
    string Tag,
    string AssetDomain,
    int TotalCount,
    IReadOnlyList<SavedSelectionAssetCount> AssetCounts);

/// <summary>
/// The count for one asset type within a selection, which names the type by both its text name and
/// its numeric id.
/// </summary>
public sealed record SavedSelectionAssetCount(
    string AssetType,
    int AssetTypeId,
    int Count);
