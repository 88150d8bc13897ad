namespace CyneTra.Core.Info;

/// <summary>
/// Node is 0, so it is the default symbology target.
/// </summary>
public enum SymbologyType
{
    Node,
    NODE = Node,
    Link = 1,
    LINK = Link,
    Subcatchment = 2,
    LinkSymbol = 3,
    NodeSymbol = 4,
    SWMM_Conduit = 5,
    SWMM_Junction = 6,
    SWMM_SubCatchment = 7,
    SubcatchSymbol = 8
}
