namespace CyneTra.Core.Info;

/// <summary>
/// SystemValve is 0, so it is the default isolation method. The other names are the ones its
/// callers use for the same two methods: by the valve layer, or by the closable pipe selection.
/// </summary>
public enum ValveIsolationMethod
{
    SystemValve,
    ClosablePipe,
    Active = SystemValve,
    ByAllValves = SystemValve,
    ByClosablePipes = ClosablePipe,
    ClosableFittings = ClosablePipe,
    ClosablePipes = ClosablePipe,
    ClosableValves = SystemValve,
    ClosePipes = ClosablePipe,
    Proximity = SystemValve,
    ValveLayer = SystemValve,
    bySpatialRelationship = SystemValve
}
