namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, with CurrentTime at 0 as the default. MinPressure, MaxPressure
/// and Pressure stand first so Mono prints Min, Max and CurrentTime.
/// </summary>
public enum PresssureDisplayField
{
    MinPressure = Min,
    MaxPressure = Max,
    Pressure = CurrentTime,
    CurrentTime = 0,
    Min,
    Max,
    Avg,
    AvgPressure = Avg
}
