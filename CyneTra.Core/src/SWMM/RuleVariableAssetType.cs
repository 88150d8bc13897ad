/*
 * Same nine names and numbers as the first nine of RuleConditionAssetType.
 */
namespace CyneTra.Core.SWMM;

public enum RuleVariableAssetType
{
    Simulation,
    Node,
    Link,
    Conduit,
    Pump,
    Orifice,
    Weir,
    Outlet,
    Gage
}
