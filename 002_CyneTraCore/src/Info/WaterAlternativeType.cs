namespace CyneTra.Core.Info;

/// <summary>
/// Values follow position, from Junction at 0 to Demand at 11. Ceiling is 12, the count of real
/// types. New types must be added before Ceiling.
/// </summary>
public enum WaterAlternativeType
{
    Junction,
    Tank,
    Reservoir,
    Pump,
    Valve,
    Pipe,
    Pattern,
    Curve,
    Control,
    Rule,
    Run,
    Demand,
    Ceiling
}
