/*
 * The node names share 0, the link names 1 and the subcatchment names 2; the SWMM_ kinds take 5 to
 * 7.
 */
namespace CyneTra.Core.Info;

public enum SymbologyType
{
    NODE = Node,
    NodeSymbol = Node,
    Node = 0,
    LINK = Link,
    LinkSymbol = Link,
    Link = 1,
    Subcatchment = 2,
    SWMM_Conduit = 5,
    SWMM_Junction = 6,
    SWMM_SubCatchment = 7,
    SubcatchSymbol = Subcatchment
}
