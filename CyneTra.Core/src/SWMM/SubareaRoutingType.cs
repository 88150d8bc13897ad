/*
 * IMPERVIOUS 0, PERVIOUS 1, OUTLET 2; unlike RunoffRoutingType, outlet is last.
 */
namespace CyneTra.Core.SWMM;

public enum SubareaRoutingType
{
    IMPERVIOUS,
    PERVIOUS,
    OUTLET
}
