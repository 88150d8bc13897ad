namespace CyneTra.Core.UDF;

/// <summary>
/// Minutes is 0, so durations are measured in minutes by default.
/// </summary>
public enum FlushDuration
{
    Minutes,
    Turnovers,
    ByMinute = 2,
    ByTurnover = 3,
    Minute = 4,
    TurnOverVolume = 5
}
