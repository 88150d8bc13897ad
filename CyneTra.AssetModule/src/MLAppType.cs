/*
 * Enumerates the four machine-learning application kinds.
 */
namespace CyneTra.AssetModule
{
    public enum MLAppType
    {
        FailurePrediction,
        DemandForcast,
        AnormalyDetection,
        TimeseriesForecast
    }
}
