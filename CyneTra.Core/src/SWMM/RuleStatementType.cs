/*
 * Statement kinds 0 to 7; Conditon (1) and Condition (6) are distinct values.
 */
namespace CyneTra.Core.SWMM;

public enum RuleStatementType
{
    RuleID,
    Conditon,
    Action,
    Variable,
    Expression,
    Priority,
    Condition = 6,
    Rule = 7
}
