namespace CyneTra.Core.Info;

/// <summary>
/// Upstream is 0, so it is the default assignment direction.
/// </summary>
public enum InflowAssignType
{
    Upstream,
    Downstream,
    ToUpstream = Upstream
}
