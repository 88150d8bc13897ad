namespace CyneTra.Core.Water
{
    /// <summary>
    /// Indexes of Junction.Summary (see Junction.GetSummaryValue): min/max/avg demand, head,
    /// pressure and quality of a run. An outage run's pressure is the junction's minimum pressure.
    /// </summary>
    public enum JunctionSummaryValType
    {
        MinDemand = 0,
        MaxDemand = 1,
        MinHead = 2,
        MaxHead = 3,
        MinPressure = 4,
        MaxPressure = 5,
        MinQuality = 6,
        MaxQuality = 7,
        AvgDemand = 8,
        AvgHead = 9,
        AvgPressure = 10,
        AvgQuality = 11,
        OutagePressure = MinPressure
    }
}
