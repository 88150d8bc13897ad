#nullable disable
namespace CyneTra.AssetModule.SubcatchmentTool
{
    /// <summary>
    /// Third step of the catchment delineation: runs the Flow Accumulation tool on the flow
    /// direction raster (the dialog of frmFlowDirection), adds the output raster to the map and
    /// remembers the layer and output name in the shared SubcatchmentToolInfo.
    /// </summary>
    internal class frmFlowAccumulation : frmFlowDirection
    {
        protected override string ToolName => "FlowAccumulation_sa";
        protected override string StepName => "Flow Accumulation";
        protected override string Description => "Creates a raster of accumulated flow into each cell, from the flow direction raster.";
        protected override string InputName => "Flow direction layer";
        protected override string InputLayer { get => m_pSubcatchToolInfo.FlowDirectionLyr; set => m_pSubcatchToolInfo.FlowDirectionLyr = value; }
        protected override string OutputName { get => m_pSubcatchToolInfo.OutputFlowAccum; set => m_pSubcatchToolInfo.OutputFlowAccum = value; }
    }
}
