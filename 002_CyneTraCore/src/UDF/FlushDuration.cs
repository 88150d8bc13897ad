namespace CyneTra.Core.UDF;

/// <summary>
/// Minutes is 0, so durations are measured in minutes by default; Turnovers is 1. The line order
/// keeps Turnovers printed under Mono.
/// </summary>
public enum FlushDuration
{
    Minutes,
    ByMinute = Minutes,
    ByTurnover = Turnovers,
    Minute = Minutes,
    Turnovers,
    TurnOverVolume = Turnovers
}
