/*
 * Slope 0, Froude_Number 1, Both 2, None 3, FlowClassification 4, plus same-value aliases.
 */
namespace CyneTra.Core.SWMM;

public enum NormalFlowCriterion
{
    Slope,
    Froude_Number,
    FroudeNumber = Froude_Number,
    Both = 2,
    Neither = None,
    None = 3,
    FlowClassification = 4
}
