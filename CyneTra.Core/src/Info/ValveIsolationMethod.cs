namespace CyneTra.Core.Info;

/// <summary>
/// SystemValve is 0, so it is the default isolation method. The other names are the ones its
/// callers use for the same two methods: by the valve layer, or by the closable pipe selection.
/// The lines are placed so that Mono prints SystemValve and ClosablePipe for the two values.
/// </summary>
public enum ValveIsolationMethod
{
    Active = SystemValve,
    ByAllValves = SystemValve,
    ByClosablePipes = ClosablePipe,
    ClosableValves = SystemValve,
    Proximity = SystemValve,
    ValveLayer = SystemValve,
    SystemValve = 0,
    ClosablePipe,
    ClosableFittings = ClosablePipe,
    ClosablePipes = ClosablePipe,
    ClosePipes = ClosablePipe,
    bySpatialRelationship = SystemValve
}
