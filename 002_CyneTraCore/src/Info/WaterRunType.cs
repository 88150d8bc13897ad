namespace CyneTra.Core.Info;

/// <summary>
/// Standard is 0, so it is the default run type.
/// </summary>
public enum WaterRunType
{
    Standard,
    Isolation,
    Earthquake,
    Wildfire,
    Outage,
    BreakAnalysis,
    Fireflow
}
