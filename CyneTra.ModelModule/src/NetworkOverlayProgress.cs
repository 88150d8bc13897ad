/*
 * Progress report for loading a network overlay, tracked per asset and per feature count.
 */
namespace CyneTra.ModelModule
{
    public sealed record NetworkOverlayProgress(
        string Stage,
        string AssetId,
        string AssetLabel,
        int AssetIndex,
        int AssetCount,
        long CompletedFeatures,
        long TotalFeatures,
        bool IsComplete);
}
