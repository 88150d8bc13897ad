/*
 * Data kinds: Zone 0 as the default, Tank 1, Reservoir 2, TankLevel 3.
 */
namespace CyneTra.Core.Info;

public enum PZADataType
{
    Zone,
    Tank,
    Reservoir,
    TankLevel = 3
}
