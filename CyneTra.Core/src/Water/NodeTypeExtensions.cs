/*
 * Maps a node type to the matching asset category for Junction, Reservoir and Tank; any other node
 * type falls back to Junction.
 */
using CyneTra.Core.Common;

namespace CyneTra.Core.Water
{
    public static class NodeTypeExtensions
    {
        public static WaterAssetType ToFacilityType(this NodeType nt)
        {
            if (nt == NodeType.Junction)
                return WaterAssetType.Junction;
            else if (NodeType.Reservoir == nt)
                return WaterAssetType.Reservoir;
            else if (NodeType.Tank == nt)
                return WaterAssetType.Tank;

            return WaterAssetType.Junction;
        }
    }
}
