/*
 * Immutable record of completed versus total assets and pounds, plus a pound id.
 */
namespace CyneTra.AssetModule.Service
{
    public sealed record ValveCriticalityPoundLayerProgress(
        int CompletedAssets,
        int TotalAssets,
        int CompletedPounds,
        int TotalPounds,
        string PoundId
    );
}
