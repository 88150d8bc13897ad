namespace CyneTra.Core.UDF;

/// <summary>
/// Minutes is 0, so durations are measured in minutes by default; Turnovers is 1. The line order
/// keeps Minutes and Turnovers printed under Mono.
/// </summary>
public enum FlushDuration
{
    ByMinute = Minutes,
    ByTurnover = Turnovers,
    Minute = Minutes,
    Minutes = 0,
    Turnovers,
    TurnOverVolume = Turnovers
}
