/*
 * Five link kinds, from Conduit 0 to Outlet 4, in declaration order.
 */
namespace CyneTra.Core.SWMM;

public enum RuleActionLinkType
{
    Conduit,
    Pump,
    Orifice,
    Weir,
    Outlet
}
