/*
 * GroupingRules is 0 and the default, RiskGroup 1, RiskAndBudget 2.
 */
namespace CyneTra.Core.Rehab;

public enum ProjectGroupingMethod
{
    GroupingRules,
    RiskGroup,
    RiskAndBudget = 2
}
