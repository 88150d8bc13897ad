/*
 * Immutable record that bundles the saved queries for one asset domain with a readiness flag, a
 * count and provenance entries.
 */
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.SavedItems;

public sealed record SavedQueryRegistryPayload(
    bool Ready,
    string AssetDomain,
    int Count,
    IReadOnlyList<SavedQueryRegistryItem> Queries,
    IReadOnlyList<ReadSourceProvenance> Provenance);
