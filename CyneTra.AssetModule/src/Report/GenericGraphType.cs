/*
 * Names the five kinds of generic graph the report code can draw.
 */
namespace CyneTra.AssetModule.Report
{
    public enum GenericGraphType
    {
        CalibrationCorrelation,
        CalibrationMeanComparison,
        RDIICalibration,
        FireflowRating,
        PressureComparison
    }
}
