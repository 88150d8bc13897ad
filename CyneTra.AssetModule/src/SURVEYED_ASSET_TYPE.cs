using CyneTra.Core.Common;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The sewer asset types that inspections survey, as AssetRegInfo.SewerActiveAssetType holds
    /// them: manholes are sewer junctions, pipes are conduits.
    /// </summary>
    public enum SURVEYED_ASSET_TYPE
    {
        MANHOLE = SewerAssetType.Junction,
        PIPE = SewerAssetType.Conduit
    }
}
