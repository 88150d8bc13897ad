/*
 * Steady_Flow 0, Kinematic_Wave 1, Dynamic_Wave 2 and Implicit_FSGI 3, each with one alias.
 */
namespace CyneTra.Core.SWMM;

public enum RoutingModel
{
    STEADY = Steady_Flow,
    Steady_Flow = 0,
    KINWAVE = Kinematic_Wave,
    Kinematic_Wave = 1,
    DYNWAVE = Dynamic_Wave,
    Dynamic_Wave = 2,
    Implicit_FSGI,
    Implicit = Implicit_FSGI
}
