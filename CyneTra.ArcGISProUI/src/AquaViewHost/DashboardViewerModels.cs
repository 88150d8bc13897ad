namespace CyneTra.ArcGISProUI.AquaViewHost
{
    /// <summary>
    /// One progress report while a dashboard export collects and packages its data: the stage text
    /// and the overall percent shown in the viewer's loading state.
    /// </summary>
    internal sealed record DashboardExportProgressUpdate(string Message, int Percent);

    /// <summary>
    /// The primary network asset of the last network payload: its id, longitude/latitude extent
    /// (null when no coordinate was read), total length in feet, that length in miles, and feature
    /// count.
    /// </summary>
    internal sealed class NetworkAssetSummary
    {
        public string AssetId { get; init; } = string.Empty;

        public (double MinLon, double MinLat, double MaxLon, double MaxLat)? Bounds { get; init; }

        public double TotalLength { get; init; }

        public double TotalMiles { get; init; }

        public int FeatureCount { get; init; }
    }
}
