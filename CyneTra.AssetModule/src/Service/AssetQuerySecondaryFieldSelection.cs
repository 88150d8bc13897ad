/*
 * Record naming a dataset type, optional id and table, and the fields to pick from it.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Service
{
    public sealed record AssetQuerySecondaryFieldSelection(
        string DatasetType,
        string? DatasetId = null,
        string? Table = null,
        IReadOnlyList<string>? Fields = null);
}
