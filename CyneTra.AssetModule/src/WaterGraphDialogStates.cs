using System.Collections.Generic;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The time series graph dialog's choices as the MCP host reads them. The list and string
    /// properties start empty rather than null.
    /// </summary>
    public sealed class WaterTimeSeriesGraphDialogState
    {
        public string AssetType { get; set; } = string.Empty;

        public string AssetId { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string CurrentScenario { get; set; } = string.Empty;

        public List<string> AvailableParameters { get; set; } = new List<string>();

        public string Parameter { get; set; } = string.Empty;

        public List<string> AvailableScenarios { get; set; } = new List<string>();

        public List<string> CheckedScenarios { get; set; } = new List<string>();

        public WaterTimeSeriesGraphOtherNetworkElementsState OtherNetworkElements { get; set; } = new WaterTimeSeriesGraphOtherNetworkElementsState();
    }

    /// <summary>
    /// The other network elements compared on the time series graph.
    /// </summary>
    public sealed class WaterTimeSeriesGraphOtherNetworkElementsState
    {
        public bool Enabled { get; set; }

        public string AssetType { get; set; } = string.Empty;

        public List<string> AssetIds { get; set; } = new List<string>();

        public string Parameter { get; set; } = string.Empty;
    }

    /// <summary>
    /// The multiple graph dialog's choices as the MCP host reads them.
    /// </summary>
    public sealed class WaterMultipleGraphDialogState
    {
        public string AssetType { get; set; } = string.Empty;

        public List<string> AssetIds { get; set; } = new List<string>();

        public List<string> CheckedAssetIds { get; set; } = new List<string>();

        public List<string> AvailableParameters { get; set; } = new List<string>();

        public string Parameter { get; set; } = string.Empty;

        public bool AbsoluteValue { get; set; }
    }
}
