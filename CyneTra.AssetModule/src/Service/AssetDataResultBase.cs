/*
 * Shared result shape holding readiness, an optional reason, asset identity, provenance and
 * warnings, with init-only properties.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Service
{
    public class AssetDataResultBase
    {
        public bool Ready { get; init; }
        public string? Reason { get; init; }
        public string AssetDomain { get; init; } = string.Empty;
        public string AssetType { get; init; } = string.Empty;
        public int? AssetTypeId { get; init; }
        public string AssetTypeName { get; init; } = string.Empty;
        public string? LayerName { get; init; }
        public string? AssetId { get; init; }
        /// <summary>
        /// Both lists start empty, so readers see no null unless an initializer sets one.
        /// </summary>
        public List<AssetDataProvenance> Provenance { get; init; } = new();
        public List<string> Warnings { get; init; } = new();
    }
}
