namespace CyneTra.Core.UDF;

/// <summary>
/// Minutes is 0, so durations are measured in minutes by default.
/// </summary>
public enum FlushDuration
{
    Minutes,
    Turnovers,
    ByMinute = Minutes,
    ByTurnover = Turnovers,
    Minute = Minutes,
    TurnOverVolume = Turnovers
}
