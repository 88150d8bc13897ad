/*
 * Product kinds: AssetPro, WaterPro and Sewer2D alias their underscored names at 1, 3 and 5; each
 * other name has its own value, up to 17.
 */
namespace CyneTra.Core.License;

public enum ProductType
{
    Asset,
    Asset_Pro,
    AssetPro = Asset_Pro,
    Water = 2,
    Water_Pro,
    WaterPro = Water_Pro,
    Sewer = 4,
    Sewer_2D,
    Sewer2D = Sewer_2D,
    Surge = 6,
    AquaAssetPro = 7,
    AquaSewerPRO = 8,
    AquaWaterPRO = 9,
    GeoSewerInfo = 10,
    GeoSewerInfo2D = 11,
    GeoSurgeInfo = 12,
    GeoWaterInfo = 13,
    GeoWaterInfoPro = 14,
    TwinAsset = 15,
    TwinSewer = 16,
    TwinWater = 17
}
