namespace CyneTra.Core.Info;

/// <summary>
/// SystemValve is 0, so it is the default isolation method.
/// </summary>
public enum ValveIsolationMethod
{
    SystemValve,
    ClosablePipe
}
