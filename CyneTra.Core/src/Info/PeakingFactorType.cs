/*
 * Flow 0 and Population 1; FlowBased 2 and PopulationBased 3 are separate values.
 */
namespace CyneTra.Core.Info;

public enum PeakingFactorType
{
    Flow,
    Population,
    FlowBased = 2,
    PopulationBased = 3
}
