namespace CyneTra.Core.SWMM;

/// <summary>
/// Steady_Flow is 0, so it is the default routing model.
/// </summary>
public enum RoutingModel
{
    Steady_Flow,
    Kinematic_Wave,
    Dynamic_Wave,
    Implicit_FSGI
}
