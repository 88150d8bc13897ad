using CyneTra.Core.Common;

namespace CyneTra.Core.SWMM;

/// <summary>The UnitInfos slot of a SWMM output value's unit.</summary>
public enum SWMMUnitType { FlowRate, FlowVolume, Volume, FloodVolume, TotalVolume }

public enum SWMMDataIndex { FLOW, FLOW_VOLUME, VOLUME, FLOOD_VOLUME, TOTAL_VOLUME }

/// <summary>SWMM asset kinds by the sewer asset type's number (a node is a manhole, a gage a rain gage).</summary>
public enum SWMMAssetType
{
    Junction = SewerAssetType.Junction, Outfall = SewerAssetType.Outfall, Divider = SewerAssetType.Divider,
    Storage = SewerAssetType.Storage, Pump = SewerAssetType.Pump, Orifice = SewerAssetType.Orifice,
    Weir = SewerAssetType.Weir, Outlet = SewerAssetType.Outlet, Conduit = SewerAssetType.Conduit,
    Subcatchment = SewerAssetType.Subcatchment, Gage = SewerAssetType.Raingage,
    Manhole = SewerAssetType.Junction, Node = SewerAssetType.Junction
}
