/*
 * Names the kinds of detail report, from risk and rehab results to forecasts, with Default last.
 */
namespace CyneTra.AssetModule.Report
{
    public enum DetailReportType
    {
        RiskResult,
        RehabResult,
        LCCARehabPlan,
        MLRootCauseRecommendation,
        FailurePredictResult,
        LoadForecastResult,
        RULResult,
        LOFResult,
        COFResult,
        PipeOutageTankResult,
        Default
    }
}
