namespace CyneTra.Core.Info;

/// <summary>
/// ElapsedTime is 0, so it is the default time label.
/// </summary>
public enum TimeLabelOption
{
    ElapsedTime,
    ClockTime,
    DateTime
}
