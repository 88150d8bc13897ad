using CyneTra.Core.Common;

namespace CyneTra.Core.SWMM;

/// <summary>The asset type a network graph link carries: the sewer asset type's number.</summary>
public enum eModelObjectType
{
    Junction = SewerAssetType.Junction, Outfall = SewerAssetType.Outfall, Divider = SewerAssetType.Divider,
    Storage = SewerAssetType.Storage, Pump = SewerAssetType.Pump, Orifice = SewerAssetType.Orifice,
    Weir = SewerAssetType.Weir, Outlet = SewerAssetType.Outlet, Conduit = SewerAssetType.Conduit
}
