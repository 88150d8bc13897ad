namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Schedules a refresh of the Data Explorer asset tree after an MCP action changed asset data.
/// </summary>
internal interface IArcGisAssetTreeRefreshScheduler
{
    /// <summary>Schedules the refresh and returns the message that tells what was done.</summary>
    string RequestRefresh();
}
