/*
 * Declares the fields of a partial read engine for map display data: a model snapshot, the
 * resolved assets with lookups by key, object type and topology node id, run metadata, optional
 * per-timestep statistics callbacks and disk cache, a model input reader, and run summary
 * availability state.
 */
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    private const int UniqueValueLimit = 100;
    private readonly AquaViewMapDisplayModelSnapshot _snapshot;
    private readonly IReadOnlyList<ResolvedMapDisplayAsset> _assets;
    private readonly IReadOnlyDictionary<string, ResolvedMapDisplayAsset> _assetsByKey;
    private readonly IReadOnlyDictionary<int, ResolvedMapDisplayAsset[]> _assetsByObjectType;
    private readonly IReadOnlyDictionary<int, string[]> _assetOrdersByObjectType;
    private readonly IReadOnlyDictionary<string, ResolvedMapDisplayAsset[]> _topologyNodesById;
    private readonly AquaViewMapDisplayRunMetadataV1 _metadata;
    /// <summary>
    /// These statistics members are nullable, so they may be absent and code must check them before
    /// invoking.
    /// </summary>
    private readonly Func<int, AquaViewMapDisplayModelSnapshot>? _statisticsSnapshotAtTimestep;
    private readonly Action<string, int, int>? _statisticsProgress;
    private readonly Func<AquaViewMapDisplayLayerRequest, int, AquaViewMapDisplayLayerValues>? _statisticsLayerAtTimestep;
    private readonly AquaViewMapDisplayDiskCache? _statisticsDiskCache;
    private readonly Func<AssetDigitalTwinPropertiesRequest, AssetDigitalTwinPropertiesResult> _modelInputRead;
    private readonly bool _runSummaryPinned;
    private readonly string? _runSummaryUnavailableReason;
}
