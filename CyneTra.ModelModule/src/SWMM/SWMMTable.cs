namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// The category groups of the SWMM twin editor's columns, numbered as the WaterCategaryVisible
    /// flags that show them (the same slots the water twin editor uses for Geometry, Hydraulic,
    /// Output and Summary).
    /// </summary>
    public enum SWMMTable
    {
        Geometry = 0,
        Hydraulic = 1,
        Runoff = 2,
        WaterQuality = 3,
        Output = 5,
        Summary = 6,
        Exchange = 7
    }
}
