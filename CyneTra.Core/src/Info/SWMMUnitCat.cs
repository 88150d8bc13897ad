/*
 * Five unit categories with fixed numbers, Flow 0 to SumFlowVolume 4.
 */
namespace CyneTra.Core.Info;

public enum SWMMUnitCat
{
    Flow = 0,
    FlowVolume = 1,
    StorageVolume = 2,
    FloodVolume = 3,
    SumFlowVolume = 4
}
