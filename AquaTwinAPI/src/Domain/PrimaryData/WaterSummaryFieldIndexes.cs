namespace AquaTwinAPI.Domain.PrimaryData;

/// <summary>
/// Columns of a water node's Summary array, as WaterModelInfo.ReadOutputSummary fills it and the
/// junction's summary properties read it; the value is the column index. Controls follows the
/// twelve columns and is no column of its own.
/// </summary>
internal enum WaterNodeSumFldIndex
{
    MinDemand = 0,
    MaxDemand,
    MinHead,
    MaxHead,
    MinPressure,
    MaxPressure,
    MinQuality,
    MaxQuality,
    AvgDemand,
    AvgHead,
    AvgPressure,
    AvgQuality,
    Controls
}

/// <summary>
/// Columns of a water link's Summary array, as the pipe's and pump's summary properties read it.
/// Power follows the fifteen columns and is no column of its own.
/// </summary>
internal enum WaterLinkSumFldIndex
{
    MinFlow = 0,
    MaxFlow,
    MinVelocity,
    MaxVelocity,
    MinUnitHeadloss,
    MaxUnitHeadloss,
    MinPressure,
    MaxPressure,
    MinQuality,
    MaxQuality,
    AvgFlow,
    AvgVelocity,
    AvgUnitHeadloss,
    AvgPressure,
    AvgQuality,
    Power
}
