namespace CyneTra.Core.Info;

/// <summary>
/// SystemValve is 0, so it is the default isolation method.
/// </summary>
public enum ValveIsolationMethod
{
    SystemValve,
    ClosablePipe,
    Active = 2,
    ByAllValves = 3,
    ByClosablePipes = 4,
    ClosableFittings = 5,
    ClosablePipes = 6,
    ClosableValves = 7,
    ClosePipes = 8,
    Proximity = 9,
    ValveLayer = 10,
    bySpatialRelationship = 11
}
