/*
 * Groups a simulation's option sets and derives default settings for implicit routing from them.
 * The constructor creates the general, date, time-step and dynamic-wave option objects. Implicit
 * options are built on first read, from the routing step, report step and minimum surface area
 * already set. After that, the stored object is returned unchanged until it is replaced.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Core.SWMM
{
    public class OptionSimulation
    {

        public OptionGeneral OptionGeneral { get; set; }
        public OptionDates OptionDates { get; set; }
        public OptionTimeSteps OptionTimeSteps { get; set; }
        public OptionDynamicWave OptionDynamicWave { get; set; }

        /// <summary>
        /// Backing field for OptionImplicit. While it is null, the next read of the property builds
        /// it from the other option sets.
        /// </summary>
        public OptionImplicit m_pOptionImplicit;
        public OptionImplicit OptionImplicit
        {
            get
            {
                // Derived only once; later edits to OptionTimeSteps or OptionDynamicWave do not
                // reach an existing implicit option object.
                if (m_pOptionImplicit == null)
                {
                    m_pOptionImplicit = new OptionImplicit();
                    if (OptionTimeSteps != null)
                    {
                        int nSeconds = 0;
                        // A plain number is taken as seconds. Any other text is parsed as a time.
                        // Either way the implicit routing step is six times the base step: "30"
                        // gives 180 seconds.
                        if (Utl.StringHandling.IsNumeric(OptionTimeSteps.RoutingStep))
                        {
                            double val = Utl.StringHandling.Str2Dbl(OptionTimeSteps.RoutingStep);
                            val *= 6;
                            nSeconds = (int)val;
                        }
                        else
                        {
                            nSeconds = Utl.ModelUtl.GetSeconds(OptionTimeSteps.RoutingStep);
                            nSeconds *= 6;
                        }
                        // If the step is zero or unparsable, the routing and report steps keep the
                        // defaults of a new OptionImplicit.
                        if (nSeconds > 0)
                        {
                            m_pOptionImplicit.RoutingStep = Utl.ModelUtl.GetTime(nSeconds, false);
                            m_pOptionImplicit.ReportStep = m_pOptionImplicit.RoutingStep;
                            int nReportSeconds = Utl.ModelUtl.GetSeconds(OptionTimeSteps.ReportStep);
                            // The report step may not be shorter than the routing step. A
                            // 900-second report step is kept over 180, while a 60-second one is
                            // raised to 180.
                            if (nReportSeconds < nSeconds) nReportSeconds = nSeconds;

                            m_pOptionImplicit.ReportStep = Utl.ModelUtl.GetTime(nReportSeconds, false);
                        }
                    }

                    if (OptionDynamicWave != null)
                    {
                        // Copies the dynamic-wave minimum surface area so implicit routing starts
                        // from the same value.
                        m_pOptionImplicit.MinSurfArea = OptionDynamicWave.MinSurfArea;
                    }
                }

                return m_pOptionImplicit;
            }
            set
            {
                // Assigning null makes the next read derive a fresh object.
                m_pOptionImplicit = value;
            }
        }

        /// <summary>
        /// Creates the four option sets so the implicit options can be derived from them on first
        /// read.
        /// </summary>
        public OptionSimulation()
        {
            OptionGeneral = new OptionGeneral();
            OptionDates = new OptionDates();
            OptionTimeSteps = new OptionTimeSteps();
            OptionDynamicWave = new OptionDynamicWave();
        }
        
    }
    /// <summary>
    /// General simulation switches shown in a property grid and grouped by numbered category. Every
    /// process-model flag is on by default, and ponding is off.
    /// </summary>
    public class OptionGeneral
    {

        [Category("1: General")]
        [DisplayName("Runoff Model")]
        public RunoffModel RunoffModel { get; set; } = RunoffModel.EPASWMM;

        [Category("1: General")]
        [DisplayName("Flow Unit")]
        public SWMMFlowUnit FlowUnit { get; set; } = SWMMFlowUnit.CFS;

        [Category("1: General")]
        [DisplayName("Routing Model")]
        public RoutingModel RoutingModel { get; set; } = RoutingModel.Dynamic_Wave;

        [Category("1: General")]
        [DisplayName("Link Offsets")]
        public LinkOffsets LinkOffsets { get; set; } = LinkOffsets.Depth;

        [Category("2: Water Quality")]
        [DisplayName(" Water Quality Model")]
        public QualityModel QualityModel { get; set; } = QualityModel.EPASWMM;

        [Category("2: Water Quality")]
        [DisplayName("Trace Nodes")]
        [Editor(typeof(Editor.MultipleNodePicker), typeof(UITypeEditor))]
        public string TraceNodes { get; set; } = "";

        [Category("3: Subsurface")]
        [DisplayName(" Subsurface Hydrology")]
        public SubsurfaceHydrology Subsurface { get; set; } = SubsurfaceHydrology.EPASWMM;

        [Category("3: Subsurface")]
        [DisplayName("Infiltration Model")]
        public Editor.SWMM.InfiltrationType InfilModel { get; set; } = Editor.SWMM.InfiltrationType.Horton;


        [Category("4: Process Models")]
        [DisplayName("Include Rainfall/Runoff")]
        public bool IncludeRainfall { get; set; } = true;

        [Category("4: Process Models")]
        [DisplayName("Include RDII")]
        public bool IncludeRDII { get; set; } = true;

        [Category("4: Process Models")]
        [DisplayName("Include Snow Melt")]
        public bool IncludeSnowMelt { get; set; } = true;

        [Category("4: Process Models")]
        [DisplayName("Include Water Routing")]
        public bool IncludeRouting { get; set; } = true;

        [Category("4: Process Models")]
        [DisplayName("Include Water Quality")]
        public bool IncludeQuality { get; set; } = true;

        [Category("4: Process Models")]
        [DisplayName("Include Groundwater")]
        public bool IncludeGroundwater { get; set; } = true;

        [Category("4: Process Models")]
        [DisplayName("Include Dry Weather Flow")]
        public bool IncludeDWF { get; set; } = true;

        [Category("4: Process Models")]
        [DisplayName("Include Direct Inflow")]
        public bool IncludeDirect { get; set; } = true;


        [Category("5: Routing Options")]
        [DisplayName("Allow Ponding")]
        public bool AllowPonding { get; set; } = false;

        [Category("5: Routing Options")]
        [DisplayName("Min. Conduit Slope (%)")]
        public double MinSlope { get; set; } = 0;

        [Category("5: Design")]
        [DisplayName("Steady State Analysis")]
        public SteadyStateType SteadyStateType { get; set; } = SteadyStateType.None;
    }
}
