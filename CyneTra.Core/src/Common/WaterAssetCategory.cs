namespace CyneTra.Core.Common
{
    /// <summary>
    /// The water network's data categories of the twin editor, in the order of
    /// AssetRegInfo.WaterCategaryVisible (the Twin Builder options dialog reads and writes the same
    /// slots). Slot 7 is not named by any caller.
    /// </summary>
    public enum WaterAssetCategory
    {
        Geometry = 0,
        Hydraulic = 1,
        Quality = 2,
        SystemSafety = 3,
        Resilience = 4,
        Output = 5,
        Summary = 6,
        MSX = 8,
        Surge = 9
    }
}
