using AquaTwinAPI.Domain.SecondaryData;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// ArcGIS-owned post-success side effect. It runs only after the application operation
/// has completed and records any refresh handoff failure separately from the mutation result.
/// </summary>
internal sealed class ArcGisAssetAnalysisActionObserver : IAssetAnalysisActionObserver
{
    private readonly IArcGisAssetTreeRefreshScheduler _assetTreeRefresh;

    internal ArcGisAssetAnalysisActionObserver(IArcGisAssetTreeRefreshScheduler assetTreeRefresh)
    {
        _assetTreeRefresh = assetTreeRefresh ?? throw new ArgumentNullException(nameof(assetTreeRefresh));
    }

    /// <summary>
    /// Preview and details are not used here. The returned text comes from the refresh scheduler,
    /// so a failed refresh handoff is reported apart from the action's own result.
    /// </summary>
    public string? OnActionCompleted(
        AssetAnalysisDirectActionPreview preview,
        object? details)
    {
        return _assetTreeRefresh.RequestRefresh();
    }
}
