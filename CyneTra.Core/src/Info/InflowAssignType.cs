namespace CyneTra.Core.Info;

/// <summary>
/// Upstream is 0, so it is the default assignment direction. ToUpstream stands first so Mono
/// prints Upstream.
/// </summary>
public enum InflowAssignType
{
    ToUpstream = Upstream,
    Upstream = 0,
    Downstream
}
