using CyneTra.Core.Common;

namespace CyneTra.Core;

/// <summary>
/// Asset type numbers as the layer mappings and selections index them. The ASSET_WATER_* and
/// ASSET_SEWER_* names follow WaterAssetType and SewerAssetType; the short names are shared by
/// both networks where the numbers agree, and otherwise name the network the callers use them in
/// (Pipe, Valve and Tank the water network; Conduit, Pump and the regulators the sewer network).
/// </summary>
public static class AssetType
{
    public const int ASSET_WATER_JUNCTION = (int)WaterAssetType.Junction;
    public const int ASSET_WATER_TANK = (int)WaterAssetType.Tank;
    public const int ASSET_WATER_RESERVOIR = (int)WaterAssetType.Reservoir;
    public const int ASSET_WATER_PUMP = (int)WaterAssetType.Pump;
    public const int ASSET_WATER_VALVE = (int)WaterAssetType.Valve;
    public const int ASSET_WATER_PIPE = (int)WaterAssetType.Pipe;

    public const int ASSET_SEWER_MANHOLE = (int)SewerAssetType.Junction;
    public const int ASSET_SEWER_OUTFALL = (int)SewerAssetType.Outfall;
    public const int ASSET_SEWER_DIVIDER = (int)SewerAssetType.Divider;
    public const int ASSET_SEWER_STORAGE = (int)SewerAssetType.Storage;
    public const int ASSET_SEWER_PUMP = (int)SewerAssetType.Pump;
    public const int ASSET_SEWER_ORIFICE = (int)SewerAssetType.Orifice;
    public const int ASSET_SEWER_WEIR = (int)SewerAssetType.Weir;
    public const int ASSET_SEWER_OUTLET = (int)SewerAssetType.Outlet;
    public const int ASSET_SEWER_CONDUIT = (int)SewerAssetType.Conduit;
    /// <summary>The last asset of the sewer network's node-and-link range (the conduits).</summary>
    public const int ASSET_SEWER_EFFLUENT = ASSET_SEWER_CONDUIT;
    public const int ASSET_SEWER_SUBCATCHMENT = (int)SewerAssetType.Subcatchment;

    public const int JUNCTION = ASSET_WATER_JUNCTION;
    public const int Junction = JUNCTION;
    public const int Node = JUNCTION;
    public const int Manhole = ASSET_SEWER_MANHOLE;
    public const int TANK = ASSET_WATER_TANK;
    public const int Tank = TANK;
    public const int RESERVOIR = ASSET_WATER_RESERVOIR;
    public const int VALVE = ASSET_WATER_VALVE;
    public const int Valve = VALVE;
    public const int Pipe = ASSET_WATER_PIPE;
    public const int aWaterPipe = ASSET_WATER_PIPE;
    public const int DistributionPipe = ASSET_WATER_PIPE;
    public const int Hydrant = (int)WaterAssetType.Hydrant;
    public const int OUTFALL = ASSET_SEWER_OUTFALL;
    public const int DIVIDER = ASSET_SEWER_DIVIDER;
    public const int STORAGE = ASSET_SEWER_STORAGE;
    public const int PUMP = ASSET_SEWER_PUMP;
    public const int ORIFICE = ASSET_SEWER_ORIFICE;
    public const int WEIR = ASSET_SEWER_WEIR;
    public const int OUTLET = ASSET_SEWER_OUTLET;
    public const int CONDUIT = ASSET_SEWER_CONDUIT;
    public const int Conduit = CONDUIT;
    public const int aSewerPipe = ASSET_SEWER_CONDUIT;
}
