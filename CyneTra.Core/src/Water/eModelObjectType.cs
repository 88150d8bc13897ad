using CyneTra.Core.Common;

namespace CyneTra.Core.Water;

/// <summary>The asset type a network graph link carries: the water asset type's number.</summary>
public enum eModelObjectType
{
    Junction = WaterAssetType.Junction, Tank = WaterAssetType.Tank, Reservoir = WaterAssetType.Reservoir,
    Pump = WaterAssetType.Pump, Valve = WaterAssetType.Valve, Pipe = WaterAssetType.Pipe
}
