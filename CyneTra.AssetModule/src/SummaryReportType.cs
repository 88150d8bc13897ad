/*
 * HydrantCurveAnalysis and FireflowThreshold are aliases with the same values as HydrantCurve and
 * Fireflow, so each pair compares equal.
 */
namespace CyneTra.AssetModule
{
    public enum SummaryReportType
    {
        FailurePrediction,
        RiskSummary,
        HydrantCurve,
        HydrantCurveAnalysis = HydrantCurve,
        Fireflow,
        FireflowThreshold = Fireflow,
        ScatterPlot,
        SWMMOutage,
        Default,
        Network
    }
}
