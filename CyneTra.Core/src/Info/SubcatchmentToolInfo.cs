namespace CyneTra.Core.Info
{
    /// <summary>
    /// Raster names for the catchment delineation steps; each output default matches the input
    /// default of the next step.
    /// </summary>
    public class SubcatchmentToolInfo
    {
        /// <summary>
        /// Elevation Layer
        /// </summary>
        public string ElevationLyr { get; set; }
        /// <summary>
        /// Fill output storage name.
        /// </summary>
        public string OutputFill { get; set; } = "Fill1.tif";
        /// <summary>
        /// Input filled elevation layer name.
        /// </summary>
        public string FilledLyr { get; set; } = "Fill1.tif";
        /// <summary>
        /// Output flow direction raster storage name
        /// </summary>
        public string OutputFlowDirection { get; set; } = "FlowDirection1.tif";

        /// <summary>
        /// Input flow direction raster layer.
        /// </summary>
        public string FlowDirectionLyr { get; set; } = "FlowDirection1.tif";

        /// <summary>
        /// Output flow accumulation raster name.
        /// </summary>
        public string OutputFlowAccum { get; set; } = "FlowAccumulation1.tif";

        /// <summary>
        /// Use snapping point or not.
        /// </summary>
        public bool UseSnap { get; set; } = true;
        /// <summary>
        /// Whether to use selected nodes as outlet points.
        /// </summary>
        public bool SnapNodeSelection { get; set; } = true;

        /// <summary>
        /// Snapping point maximum distance.
        /// </summary>
        public double SnapDist { get; set; } = 5;

        /// <summary>
        /// Flow accumulation layer name.
        /// </summary>
        public string FlowAccumLyr { get; set; } = "FlowAccumulation1.tif";
        /// <summary>
        /// Output outpoint layer name.
        /// </summary>
        public string OutPourPoint { get; set; } = "PourPoints1.tif";

        /// <summary>
        /// Use basins flow directions or not.
        /// </summary>
        public bool UseBasinMethod { get; set; } = false;

        /// <summary>
        /// Watershed flow direction raster layer.
        /// </summary>
        public string WatershedFlowDirectionLyr { get; set; } = "FlowDirection1.tif";

        /// <summary>
        /// Pourpoint layer.
        /// </summary>
        public string PourPointLyr { get; set; } = "PourPoints1.tif";

        /// <summary>
        /// Output watershed polygon layer name.
        /// </summary>
        public string OutputWatershed { get; set; } = "Watershed1.tif";
        /// <summary>
        /// Whether to use outlets with lowest invert.
        /// </summary>
        public bool OutletLowestInvert { get; set; } = true;
        /// <summary>
        /// These two flags have no comment; what they do is not shown here.
        /// </summary>
        public bool OutletOverwrite { get; set; } = false;
        public bool OutletSelectedNode { get; set; } = false;

        /// <summary>
        /// Determine subcatchment cellsize.
        /// </summary>
        public double SubcatchBuffer { get; set; } = 0;

        /// <summary>
        /// Output names for slope, slope zone and flow length rasters.
        /// </summary>
        public string OutputSlope { get; set; } = "Slope1.tif";
        public string OutputSlopeZone { get; set; } = "SlopeZone1.tif";
        public string OutputFlowLength { get; set; } = "FlowLength1.tif";
    }
}
