/*
 * Groups the general simulation settings edited in a property grid. These are the model choices
 * for runoff, flow unit, infiltration, routing and link offsets; the quality model and trace
 * nodes; on/off switches for each process model; the routing options; and the steady-state design
 * mode. The defaults give a dynamic-wave run in CFS with Horton infiltration and every process
 * model switched on. All values are plain auto-properties with no validation or coupling between
 * them. OptionSimulation creates one instance in its constructor and exposes it.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;

namespace CyneTra.Core.SWMM
{
    public class OptionGeneral
    {
        #region Attributes
        #region General attribute
        [Category("1: General")]
        [DisplayName("Runoff Model")]
        public RunoffModel RunoffModel { get; set; } = RunoffModel.EPASWMM;

        [Category("1: General")]
        [DisplayName("Flow Unit")]
        public SWMMFlowUnit FlowUnit { get; set; } = SWMMFlowUnit.CFS;

        [Category("1: General")]
        [DisplayName("Infiltration Model")]
        public InfiltrationType InfilModel { get; set; } = InfiltrationType.Horton;

        [Category("1: General")]
        [DisplayName("Routing Model")]
        public RoutingModel RoutingModel { get; set; } = RoutingModel.Dynamic_Wave;

        [Category("1: General")]
        [DisplayName("Link Offsets")]
        public LinkOffsets LinkOffsets { get; set; } = LinkOffsets.Depth;
        #endregion General attribute

        #region Water Quality attribute
        [Category("2: Water Quality")]
        [DisplayName(" Water Quality Model")]
        public QualityModel QualityModel { get; set; } = QualityModel.EPASWMM;

        [Category("2: Water Quality")]
        [DisplayName("Trace Nodes")]
        [Editor(typeof(MultipleNodePicker), typeof(System.Drawing.Design.UITypeEditor))]
        public string TraceNodes { get; set; } = "";
 
        #endregion Water Quality attribute

        #region Process Models attribute
        [Category("3: Process Models")]
        [DisplayName("Include Rainfall/Runoff")]
        public bool IncludeRainfall { get; set; } = true;

        [Category("3: Process Models")]
        [DisplayName("Include RDII")]
        public bool IncludeRDII { get; set; } = true;

        [Category("3: Process Models")]
        [DisplayName("Include Snow Melt")]
        public bool IncludeSnowMelt { get; set; } = true;

        [Category("3: Process Models")]
        [DisplayName("Include Water Routing")]
        public bool IncludeRouting { get; set; } = true;
        
        [Category("3: Process Models")]
        [DisplayName("Include Water Quality")]
        public bool IncludeQuality { get; set; } = true;
        
        [Category("3: Process Models")]
        [DisplayName("Include Groundwater")]
        public bool IncludeGroundwater { get; set; } = true;
        
        [Category("3: Process Models")]
        [DisplayName("Include Dry Weather Flow")]
        public bool IncludeDWF { get; set; } = true;
        
        [Category("3: Process Models")]
        [DisplayName("Include Direct Inflow")]
        public bool IncludeDirect { get; set; } = true;
        #endregion

        #region Routing Options attribute
        [Category("4: Routing Options")]
        [DisplayName("Allow Ponding")]
        public bool AllowPonding { get; set; } = false;

        [Category("4: Routing Options")]
        [DisplayName("Min. Conduit Slope (%)")]
        public double MinSlope { get; set; }
        #endregion Routing Options attribute

        #region Design attribute
        [Category("5: Design")]
        [DisplayName("Steady State Analysis")]
        public SteadyStateType SteadyStateType { get; set; } = SteadyStateType.None;
        #endregion Design attribute
        #endregion
    }
}
