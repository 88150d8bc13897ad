/*
 * Eleven asset kinds 0 to 10; the first nine match RuleVariableAssetType.
 */
namespace CyneTra.Core.SWMM;

public enum RuleConditionAssetType
{
    Simulation,
    Node,
    Link,
    Conduit,
    Pump,
    Orifice,
    Weir,
    Outlet,
    Gage,
    Variable,
    Expression
}
