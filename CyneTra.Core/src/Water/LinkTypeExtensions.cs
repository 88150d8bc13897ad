/*
 * Maps a link type to an asset category by enum order: values before Pump become Pipe, Pump stays
 * Pump, and values after Pump become Valve.
 */
using CyneTra.Core.Common;

namespace CyneTra.Core.Water
{
    public static class LinkTypeExtensions
    {

        public static WaterAssetType ToFacilityType(this LinkType nt)
        {
            if (nt < LinkType.Pump)
            {
                return WaterAssetType.Pipe;
            }
            else if (nt == LinkType.Pump)

                return WaterAssetType.Pump;
            else if (nt > LinkType.Pump)
                return WaterAssetType.Valve;

            return WaterAssetType.Pipe;
        }
    }

}
