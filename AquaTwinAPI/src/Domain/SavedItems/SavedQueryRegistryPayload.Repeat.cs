/*
 * Immutable record carrying one asset domain's saved queries, a count, a readiness flag and source
 * provenance.
 */
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.SavedItems;

public sealed record SavedQueryRegistryPayload(
    bool Ready,
    string AssetDomain,
    int Count,
    IReadOnlyList<SavedQueryRegistryItem> Queries,
    IReadOnlyList<ReadSourceProvenance> Provenance
);
