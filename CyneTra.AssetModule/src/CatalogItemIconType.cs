namespace CyneTra.AssetModule
{
    /// <summary>
    /// Indexes into the Data Explorer's tree image list (DocWinData.imageList1), named after the
    /// catalog items they show. The numbers are the key positions the designer sets.
    /// </summary>
    public enum CatalogItemIconType
    {
        WaterSystemSafety = 16,
        WaterTemperatureModel = 52,
        WaterAquifer = 28,
        WaterSnowpack = 29,
        WaterUnitHydrograph = 30,
        WaterLidControl = 31,
        GISStreetSection = 32,
        GISTransectedCrossSection = 34,
        WaterPollutant = 35,
        WaterLanduse = 36,
        WaterTimeSeries = 37,
        SmallTag = 65
    }
}
