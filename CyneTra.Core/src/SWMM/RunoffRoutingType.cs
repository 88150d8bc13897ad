/*
 * TO_OUTLET is 0 and the default, TO_IMPERV 1, TO_PERV 2.
 */
namespace CyneTra.Core.SWMM;

public enum RunoffRoutingType
{
    TO_OUTLET,
    TO_IMPERV,
    TO_PERV
}
