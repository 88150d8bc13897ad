/*
 * Same numbers as NormalFlowCriterion's Slope, Froude_Number, Both and None.
 */
namespace CyneTra.Core.SWMM;

public enum NormalFlowType
{
    SLOPE,
    FROUDE,
    BOTH,
    NEITHER
}
