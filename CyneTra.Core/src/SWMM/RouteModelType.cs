/*
 * NO_ROUTING is 0 and the default; SF, KW, EKW and DW take 1 to 4.
 */
namespace CyneTra.Core.SWMM;

public enum RouteModelType
{
    NO_ROUTING,
    SF,
    KW,
    EKW,
    DW
}
