namespace CyneTra.AssetModule
{
    /// <summary>
    /// Values are implicit in declaration order; FailurePrediction is 0 and the default.
    /// </summary>
    public enum SummaryReportType
    {
        FailurePrediction,
        RiskSummary,
        HydrantCurve,
        Fireflow,
        ScatterPlot,
        SWMMOutage,
        Default,
        Network
    }
}
