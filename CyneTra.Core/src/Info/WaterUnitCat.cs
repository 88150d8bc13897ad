/*
 * Categories numbered in order: Demand 0 as the default, Flow 1, StorageVolume 2.
 */
namespace CyneTra.Core.Info;

public enum WaterUnitCat
{
    Demand,
    Flow,
    StorageVolume,
}
