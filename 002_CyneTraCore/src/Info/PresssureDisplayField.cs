namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, with CurrentTime at 0 as the default.
/// </summary>
public enum PresssureDisplayField
{
    CurrentTime,
    Min,
    Max,
    Avg,
    AvgPressure = Avg,
    MaxPressure = Max,
    MinPressure = Min,
    Pressure = CurrentTime
}
