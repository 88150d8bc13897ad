/*
 * Represents one conduit link of a SWMM network. It exposes its editable hydraulic, minor-loss and
 * cross-section inputs to a property grid, along with read-only result strings. Per-time-step
 * results come from Output at index TimeStep, and run-wide results come from the Summary array at
 * SWMMModelInfo index constants. Every display getter attaches a unit chosen from FlowUnit,
 * UnitInfos and DisplayUnit. The cross-section properties forward to the owned XSection object.
 * DesignCapacity and RemainDesignCapacity show values only after CalculateDesignCapacity has run
 * on a filled Summary, and the steady-state peaks read PFlow, PVelocity, PDepth and Pdd, which
 * nothing here computes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using CyneTra.Core.Common;
using CyneTra.Editor.SWMM;
using CyneTra.Core.Info;
using CyneTra.Editor;
using CyneTra.Core.Utl;

namespace CyneTra.Core.SWMM
{
    public class Conduit : IAsset
    {
        /// <summary>
        /// Backing field for Length. It keeps the full value as set, and only the getter rounds it,
        /// so later calculations that read the field would see more precision than the grid shows.
        /// </summary>
        private double length;

        #region info and utilities
        [Browsable(false), JsonIgnore]
        public ElementInfo ElmInfo { get; set; }
        [Category("(ID)"), ReadOnly(true)]
        [DisplayName("Conduit ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        [Category("(ID)"), ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// One dictionary per time step, keyed by result name ("Flow", "Depth", "Velocity",
        /// "Volume", "Capacity" and any extra entries). TimeStep selects which dictionary the
        /// output getters read.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Run summary values. Each slot is addressed by a SWMMModelInfo.SWMM_Summary_Link_* index,
        /// and every reader checks the length first, so a short or null array gives 0, null or an
        /// empty string instead of an exception.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Vertex list of the drawn link. ReverseDirection replaces it with a reversed copy, so
        /// callers holding the old list keep the old order.
        /// </summary>
        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        /// <summary>
        /// Index into Output for all current-step getters. A negative value or one at or past
        /// Output.Count makes them return their empty result (0, null or "").
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Stored as the integer value of SWMMFlowUnit. Getters treat values below CMS as US units
        /// (ft, ft/s, ft3) and the rest as metric, and the lower-cased enum name becomes the flow
        /// unit text, e.g. CFS gives "cfs".
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }
        public void SetTimeStep(int nTimeStep)
        {
            TimeStep = 0;
        }
        public void SetFlowUnit(int nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }
        /// <summary>
        /// Optional unit overrides. Index 0 supplies the flow unit text and index 1 the volume unit
        /// text, replacing the defaults derived from FlowUnit whenever the array is non-null.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;
        /// <summary>
        /// When false, every formatted getter drops the trailing " unit" text and returns the bare
        /// number.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;
        public void SetDisplayUnit(bool displayUnit)
        {
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Numeric current-step lookup used by qQ. An inactive conduit, an out-of-range TimeStep, a
        /// missing key or a null step dictionary all yield 0, so a real zero and a missing value
        /// look the same.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active)
                return 0;
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                return 0;

            // The indexer throws when the key is absent or the step entry is null, and the catch
            // turns both cases into 0.
            try
            {
                return Output[TimeStep][sParameter];
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// String form of the same lookup, returning null where the numeric form returns 0, so the
        /// grid shows an empty cell rather than a misleading zero. For a flow of 1.5 with unit
        /// "cfs" and DisplayUnit on, the result is "1.5 cfs".
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                return null;

            try
            {
                return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : ""); ;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// These three flags let shared code tell links from nodes and areas without type checks. A
        /// conduit always reports itself as a link.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public bool IsNode { get { return false; } }
        [Browsable(false), JsonIgnore]
        public bool IsArea { get { return false; } }
        [Browsable(false), JsonIgnore]
        public bool IsLink { get { return true; } }

        #endregion

        #region properties

        [Category("1: Geometry"), ReadOnly(true)]
        [DisplayName("From")]
        [Editor(typeof(CyneTra.Editor.UpstreamPicker), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string FromNodeId { get; set; }
        [Category("1: Geometry"), ReadOnly(true)]
        [DisplayName("To")]
        [Editor(typeof(CyneTra.Editor.DownstreamPicker), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string ToNodeId { get; set; }

        /// <summary>
        /// The grid and any reader see the length rounded to 2 decimals, e.g. a stored 12.3456
        /// reads as 12.35.
        /// </summary>
        [Category("2: Hydraulic")]
        [Description("Conduit length (ft or m).")]
        public double Length { get { return Math.Round(length, 2); } set { length = value; } }
        [Category("2: Hydraulic")]
        [DisplayName("Roughness")]
        [Description("Manning’s roughness coefficient (n).")]
        public double Roughness { get; set; } = 0.01;
        [Category("2: Hydraulic")]
        [DisplayName("Offset of Inlet")]
        [Description("Offset of the conduit’s upstream end above the invert of its upstream node (ft or m)")]
        public double InletOffset { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("Offset of Outlet")]
        [Description("Offset of the conduit’s downstream end above the invert of its downstream node (ft or m).")]
        public double OutletOffset { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("Init. Flow")]
        [Description("Flow in the conduit at the start of the simulation (flow units) (default is 0).")]
        public double FlowInit { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("Max. Flow")]
        [Description("Maximum flow allowed in the conduit (flow units).")]
        public double FlowMax { get; set; }

        //3: Minor Loss
        [Category("3: Minor Loss")]
        [DisplayName("Entry Loss Coeff.")]
        [Description("Minor head loss coefficient at the conduit’s entrance.")]
        public double EntryLoss { get; set; }
        [Category("3: Minor Loss")]
        [DisplayName("Exit Loss Coeff.")]
        [Description("Minor head loss coefficient at the conduit’s exit.")]
        public double ExitLoss { get; set; }
        [Category("3: Minor Loss")]
        [DisplayName("Avg. Loss Coeff.")]
        [Description("Average minor head loss coefficient across the length of the conduit.")]
        public double AvgLoss { get; set; }
        [Category("3: Minor Loss")]
        [DisplayName("Flap Gate")]
        [Description("Wether the conduit has a flap valve that prevents back flow.")]
        public bool Gated { get; set; } = false;
        [Category("3: Minor Loss")]
        [DisplayName("Seepage Rate")]
        [Description("Rate of seepage loss into the surrounding soil (in/hr or mm/hr). (Default is 0.)")]
        public double Seepage { get; set; }

        //4: Cross Section
        [Category("4: Cross Section")]
        [DisplayName(" Cross Section")]
        public XSection XSection { get; set; }

        /// <summary>
        /// Not serialized itself, because the shape is saved once through XSection. Without an
        /// XSection the getter reports CIRCULAR and the setter silently does nothing.
        /// </summary>
        [Category("4: Cross Section")]
        [DisplayName("Conduit Shape")]
        [Description("Cross section shape of the conduit.")]
        [JsonIgnore]
        public XsectType ShapeType
        {
            get
            {
                if (XSection == null)
                    return XsectType.CIRCULAR;

                return XSection.Shape;
            }
            set
            {
                if (XSection != null)
                    XSection.Shape = value;
            }
        }
        /// <summary>
        /// Reads G1 of the cross section rounded to 3 decimals. CalculateDesignCapacity uses this
        /// rounded value as the pipe diameter.
        /// </summary>
        [Category("4: Cross Section")]
        [DisplayName("Max. Depth")]
        [Description("Maximum depth of the conduit's cross section. (ft or m)")]
        [JsonIgnore]
        public double DepthMax
        {
            get
            {
                if (XSection == null)
                    return 0;

                return Math.Round(XSection.G1, 3);
            }
            set
            {
                if (XSection != null)
                    XSection.G1 = value;
            }
        }

        /// <summary>
        /// Parameter2 through Parameter4 forward G2 to G4 unrounded, returning 0 and ignoring
        /// writes when there is no cross section.
        /// </summary>
        [Category("4: Cross Section")]
        [DisplayName("Parameter 2")]
        [Description("The second parameter of the conduit's cross section.")]
        [JsonIgnore]
        public double Parameter2
        {
            get
            {
                if (XSection == null)
                    return 0;

                return XSection.G2;
            }
            set
            {
                if (XSection != null)
                    XSection.G2 = value;
            }
        }

        [Category("4: Cross Section")]
        [DisplayName("Parameter 3")]
        [Description("The third parameter of the conduit's cross section.")]
        [JsonIgnore]
        public double Parameter3
        {
            get
            {

                if (XSection == null)
                    return 0;

                return XSection.G3;
            }
            set
            {
                if (XSection != null)
                    XSection.G3 = value;
            }
        }

        [Category("4: Cross Section")]
        [DisplayName("Parameter 4")]
        [Description("The 4th parameter of the conduit's cross section.")]
        [JsonIgnore]
        public double Parameter4
        {
            get
            {


                if (XSection == null)
                    return 0;

                return XSection.G4;
            }
            set
            {
                if (XSection != null)
                    XSection.G4 = value;
            }
        }

        /// <summary>
        /// Culvert and Transect fall back to an empty string without a cross section.
        /// </summary>
        [Category("4: Cross Section")]
        [DisplayName("Culvert Code")]
        [JsonIgnore]
        [Editor(typeof(CyneTra.Editor.SWMM.CulvertCodeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Culvert
        {
            get
            {
                if (XSection == null)
                    return "";

                return XSection.Culvert;
            }
            set
            {
                if (XSection != null)
                    XSection.Culvert = value;
            }
        }

        /// <summary>
        /// Defaults to one barrel when there is no cross section, so a reader never sees zero
        /// barrels from a missing XSection.
        /// </summary>
        [Category("4: Cross Section")]
        [DisplayName("Barrels")]
        [JsonIgnore]
        public int Barrels
        {
            get
            {
                if (XSection == null)
                    return 1;

                return XSection.Barrels;
            }
            set
            {
                if (XSection != null)
                    XSection.Barrels = value;
            }
        }

        [Category("4: Cross Section")]
        [DisplayName("Transect")]
        [JsonIgnore]
        public string Transect
        {
            get
            {
                if (XSection == null)
                    return "";

                return XSection.Tsect;
            }
            set
            {
                if (XSection != null)
                    XSection.Tsect = value;
            }
        }

        //5: Inlet
        [Category("5: Inlet")]
        [DisplayName("Inlet")]
        public InletUsage Inlet { get; set; }

        //Output
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Flow
        {
            get
            {
                // The default flow unit text is the lower-cased enum name, and a non-null
                // UnitInfos replaces it with entry 0.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, sUnit);
            }
        }
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Depth
        {
            get
            {
                // Depth, Velocity and Volume choose US or metric unit text by whether FlowUnit
                // falls below CMS in the enum.
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";
                return GetOutputValue("Depth", 2, sUnit);
            }
        }
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Velocity
        {
            get
            {
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft/s" : "m/s";
                return GetOutputValue("Velocity", 2, sUnit);
            }
        }
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        [Description("Flow volume.")]
        public virtual string Volume
        {
            get
            {
                // Volume uses UnitInfos entry 1, so a non-null UnitInfos needs at least two
                // entries for this getter to work.
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft3" : "m3";
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("d/D")]
        public virtual string Capacity
        {
            get
            {
                string sUnit = "";
                return GetOutputValue("Capacity", 2, sUnit);
            }
        }
        /// <summary>
        /// Current-step flow as a fraction of full-pipe capacity. The flow's sign is dropped, so
        /// reverse flow counts too: a flow of -0.6 against a capacity of 1.5 gives 0.4.
        /// </summary>
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("q/Q")]
        public virtual double qQ
        {
            get
            {
                // With no capacity summary, or a non-positive one, the ratio is reported as 0
                // instead of dividing by zero.
                double rMaxQ = GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_CapacityFull_Index);
                if (rMaxQ <= 0)
                    return 0;
                double rFlow = GetOutputValue("Flow");

                double rQQ = Math.Abs(rFlow) / rMaxQ;
                rQQ = Math.Round(rQQ, 2);
                return rQQ;
            }
        }


        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Exceed Design d/D")]
        [Description("If the water depth exceeds the maximum d/D requirement at the current time step.")]
        public virtual string ExceedDD
        {
            get
            {
                // The value shows "True" only when the stored flag is exactly 1. An unset (null)
                // flag or any other number shows "False".
                return m_rExceedDD == 1 ? "True" : "False";
            }
        }
        /// <summary>
        /// Stores the per-step design d/D flag. The value is kept as given, and GetExceedDD
        /// interprets it.
        /// </summary>
        public void SetExceedDD(double? rValue)
        {
            m_rExceedDD = rValue;
        }
        /// <summary>
        /// Numeric form of the flag. It gives 0 when the conduit is inactive, when no output exists
        /// for the current step, or when the flag was never set.
        /// </summary>
        public double GetExceedDD()
        {
            if (!Active)
                return 0;
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                return 0;

            return (m_rExceedDD.HasValue) ? m_rExceedDD.Value : 0;
        }

        /// <summary>
        /// Joins every entry of the current step past the fixed link outputs into one line, e.g.
        /// two extra entries A = 1.234 and B = 0.5 become "A: 1.23 B: 0.5".
        /// </summary>
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                if (!Active)
                    return "";
                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                    return "";
                Dictionary<string, float> dicOut = Output[TimeStep];
                // A step dictionary holding no more than the fixed link outputs has no extra
                // entries, so the getter returns an empty string.
                if (dicOut == null || dicOut.Count <= SWMMModelInfo.SWMM_Link_Output_Count)
                    return "";
                try
                {
                    string sQua = "";
                    // The keys are copied to a list so they can be addressed by position. The walk
                    // follows the dictionary's enumeration order and assumes the fixed outputs
                    // come first.
                    List<string> lstKeys = dicOut.Keys.ToList();
                    for (int nIndex = SWMMModelInfo.SWMM_Link_Output_Count; nIndex < dicOut.Count; nIndex++)
                    {
                        string sKey = lstKeys[nIndex];
                        if (string.IsNullOrEmpty(sQua))
                            sQua = sKey + ": " + Math.Round(dicOut[sKey], 2).ToString();
                        else
                            sQua += " " + sKey + ": " + Math.Round(dicOut[sKey], 2).ToString();
                    }
                    return sQua;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Formatting counterpart of the numeric summary reader. It returns null for an inactive
        /// conduit or an index beyond Summary, which leaves the grid cell blank.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;
            if (Summary == null || Summary.Length <= nIndex)
                return null;

            try
            {
                return Summary[nIndex].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Numeric summary reader used by the calculations. Unlike the string form it ignores
        /// Active, so design values can still be computed for an inactive conduit.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex)
                return 0;

            try
            {
                return Summary[nIndex];
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Writes a summary slot only when the array exists and is long enough. Otherwise the call
        /// is a no-op, so it never grows the array.
        /// </summary>
        public void SetSummaryValue(int nIndex, double rValue)
        {
            if (Summary == null || Summary.Length <= nIndex)
                return;
            try
            {
                Summary[nIndex] = rValue;
            }
            catch
            {

            }
        }


        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Avg Flow")]
        public virtual string AvgFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Avg_Flow_Index, 2, sUnit);
            }
        }

        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Max Flow")]
        public virtual string MaxFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_Flow_Index, 2, sUnit);
            }
        }
        /// <summary>
        /// A time of 0 or below is treated as "no maximum recorded" and shown blank. Other values
        /// are formatted by SWMMModelInfo.GetSWMMTime.
        /// </summary>
        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Max Flow Time")]
        public virtual string MaxFlowTime
        {
            get
            {
                double rValue = GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_FlowTime_Index);
                if (rValue <= 0)
                    return null;
                return SWMMModelInfo.GetSWMMTime(rValue);
            }
        }
        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Max Velocity")]
        public virtual string MaxVelocity
        {
            get
            {
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft/s" : "m/s";
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_Velocity_Index, 2, sUnit);
            }
        }
        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Max Water Depth")]
        public virtual string MaxDepth
        {
            get
            {
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_Depth_Index, 2, sUnit);
            }
        }
        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Avg d/D")]
        public virtual string AvgDD
        {
            get
            {
                string sUnit = "";
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Avg_DD_Index, 2, sUnit);
            }
        }
        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Max d/D")]
        public virtual string MaxDD
        {
            get
            {
                string sUnit = "";
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_DD_Index, 2, sUnit);
            }
        }

        /// <summary>
        /// Ratio of the summary maximum flow to full-pipe capacity. Unlike qQ it keeps the sign of
        /// the flow, e.g. a maximum of 2.4 against a capacity of 2.0 gives 1.2.
        /// </summary>
        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Max q/Q")]
        public virtual double MaxQQ
        {
            get
            {
                double rMaxQ = GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_CapacityFull_Index);
                if (rMaxQ <= 0)
                    return 0;
                double rFlow = GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_Flow_Index);

                double rQQ = rFlow / rMaxQ;
                rQQ = Math.Round(rQQ, 2);
                return rQQ;
            }
        }

        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Slope")]
        public virtual string Slope
        {
            get
            {
                string sUnit = "";
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Slope_Index, 6, sUnit);
            }
        }
        /// <summary>
        /// A plain stored value with no calculation here. Whatever code sets it controls what the
        /// grid shows.
        /// </summary>
        [Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Surcharge d/D")]
        [Description("Surcharge d/D = upstream's max. water depth / conduit size.")]
        public virtual double SurchargeDD { get; set; } = 0;

        [Category("Summary: Design"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Max Capacity")]
        [Description("Maximum capacity of the pipe using Manning's equation.")]
        public virtual string MaxCapacity
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_CapacityFull_Index, 2, sUnit);
            }
        }
        /// <summary>
        /// Full-pipe capacity as a number, for callers that need it without unit text.
        /// </summary>
        public double GetMaxQ()
        {
            return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_CapacityFull_Index);
        }
        [Category("Summary: Design"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Remaining Capacity")]
        [Description("The calculated maximum capacity minus the max. flow in the pipe.")]
        public virtual string RemainCapacity
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Remain_Capacity_Index, 2, sUnit);
            }
        }
        [Category("Summary: Design"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Proposed Pipe Size")]
        [Description("If the maximum flow exceeds the design capacity, a proposed diameter is calculated using the maximum flow and Manning's equation." +
            " Or if the maximum d/D exceeds the design d/D, the conduit is upsized to the next standard size.")]
        public virtual string ProposedSize
        {
            get
            {
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";
                // A proposed size of 0 or below means no upsizing was proposed, and the grid shows
                // an empty string.
                double rSize = GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_ProposedSize_Index);
                if (rSize > 0)
                    return rSize.ToString() + (DisplayUnit ? " " + sUnit : ""); ;
                return "";
            }
        }
        [Category("Summary: Design"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Exceed Design d/D (Max Depth)")]
        [Description("If the maximum water depth exceeds the maximum d/D requirement.")]
        public virtual string MaxExceedDD
        {
            get
            {
                // The flag shows "True" only for a stored summary value of exactly 1, and a
                // missing summary reads as 0, which shows "False".
                return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Exceed_DD_Index) == 1 ? "True" : "False";
            }
        }
        public double GetMaxExceedDD()
        {
            return GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Exceed_DD_Index);
        }
        [Category("Summary: Design"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Design Capacity")]
        [Description("Flow capacity on design d/D.")]
        public virtual string DesignCapacity
        {
            get
            {
                // DCap stays 0 until CalculateDesignCapacity succeeds for a circular pipe, so an
                // empty string marks "not computed".
                if (DCap <= 0)
                    return "";

                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return DCap.ToString() + (DisplayUnit ? " " + sUnit : ""); ;
            }
        }
        [Category("Summary: Design"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Remaining Design Capacity")]
        [Description("Remaining flow capacity before exceeding design d/D.")]
        public virtual string RemainDesignCapacity
        {
            get
            {
                // RDCap is clamped at 0 by CalculateDesignCapacity, so this shows "0" both when
                // nothing was computed and when the pipe is already over design capacity.
                if (RDCap <= 0)
                    return "0";

                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return RDCap.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }


        /// <summary>
        /// Computes DCap, the Manning flow at the design d/D, and RDCap, that flow minus the
        /// summary maximum flow, both in the chosen output unit. It returns false only for a
        /// non-positive design d/D. Otherwise it returns true even when slope, depth, roughness or
        /// shape rule out a result and both stay 0.
        /// </summary>
        public bool CalculateDesignCapacity(double rDesignDD, int nFlowPecision = 2, int nOutputFlowUnitType = -1)
        {
            // Both results are reset first, so a call that skips the calculation never leaves
            // values from an earlier call behind.
            DCap = 0;
            RDCap = 0;

            if (rDesignDD <= 0)
                return false;

            // The slope comes from the run summary, so Summary must be filled before this call or
            // the calculation is skipped.
            double rSlope = GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Slope_Index);
            double rResult = 0;

            //Flow capacity of a circular conduit at the design d/D, Manning's equation
            if (rSlope > 0 &&
                DepthMax > 0.00001 &&
                Roughness > 0.00001 && ShapeType == XsectType.CIRCULAR)
            {
                // Manning constant: 1.486 for US units, giving cfs from feet, and 1 for metric,
                // giving cms from metres.
                double rF = 1.486;
                if (FlowUnit >= (int)SWMMFlowUnit.CMS)
                    rF = 1;
                // Central angle of the wetted segment for d/D = rDesignDD. The argument 1 - 2·d/D
                // stays within [-1, 1] only for d/D in 0..1; beyond that Math.Acos returns NaN.
                // For example, d/D = 0.5 gives acos(0) = π/2, so theta = π.
                double rTheta = 2 * Math.Acos(1 - 2 * rDesignDD);
                // Wetted perimeter is theta times the radius. For theta = π and D = 1 it is π/2.
                double rW = rTheta * (DepthMax / 2);
                // Segment area D²/8·(theta − sin theta). For theta = π and D = 1 this is π/8 ≈
                // 0.393, half the full circle, and d/D = 1 gives theta = 2π and the full area π/4.
                double rA = (DepthMax * DepthMax) / 8 * (rTheta - Math.Sin(rTheta));
                double rR = rA / rW;
                // Q = (k/n)·A·R^(2/3)·S^(1/2). With D = 1 ft, n = 0.013, S = 0.01 and d/D = 0.5: R
                // = 0.25, R^(2/3) ≈ 0.397, so Q ≈ 114.3 × 0.393 × 0.397 × 0.1 ≈ 1.78 cfs.
                rResult = (rF / Roughness) * rA * Math.Pow(rR, 2.0 / 3) * Math.Pow(rSlope, 0.5);

                SWMMFlowUnit outputUnit = (SWMMFlowUnit)FlowUnit;
                if (nOutputFlowUnitType >= 0)
                    outputUnit = (SWMMFlowUnit)nOutputFlowUnitType;

                // The raw result is in CMS or CFS depending on the unit system, not in the model's
                // exact flow unit, so it is converted from that base unit into the requested
                // output unit.
                if (FlowUnit >= (int)SWMMFlowUnit.CMS)
                    rResult = ModelUtl.FlowUnitConversion(rResult, SWMMFlowUnit.CMS, outputUnit);
                else
                    rResult = ModelUtl.FlowUnitConversion(rResult, SWMMFlowUnit.CFS, outputUnit);

                // DCap is rounded before RDCap is derived from it, so RDCap is the difference of
                // the rounded capacity and the flow. For example, 1.78 − 1.20 gives 0.58.
                DCap = Math.Round(rResult, nFlowPecision);


                double rFlow = ModelUtl.FlowUnitConversion(GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_Flow_Index), (SWMMFlowUnit)FlowUnit, outputUnit);
                // RDCap uses the summary max flow converted from the model's flow unit into the
                // output unit. It is clamped at 0 so that an overloaded pipe shows no remaining capacity
                // rather than a negative one.
                RDCap = DCap - rFlow;
                RDCap = Math.Round(RDCap, nFlowPecision);
                if (RDCap < 0)
                    RDCap = 0;
            }
            // Reaching here means the design d/D was accepted, whether or not the geometry allowed
            // a capacity to be computed.
            return true;

        }
        [Category("Summary: Steady State"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Peak Flow")]
        [Description("Peak flow from steady state analysis.")]
        public virtual string PeakFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                // PeakFlow and PeakVelocity always show their stored values, even 0. PeakDepth and
                // PeakDD below hide non-positive values instead.
                return PFlow.ToString() + (DisplayUnit ? " " + sUnit : ""); ;
            }
        }

        [Category("Summary: Steady State"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Peak Velocity")]
        [Description("Peak velocity from steady state analysis.")]
        public virtual string PeakVelocity
        {
            get
            {
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft/s" : "m/s";
                return PVelocity.ToString() + (DisplayUnit ? " " + sUnit : ""); ;
            }
        }

        [Category("Summary: Steady State"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Peak Depth")]
        [Description("Water depth on peak flow.")]
        public virtual string PeakDepth
        {
            get
            {
                if (PDepth <= 0)
                    return "";
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";
                return PDepth.ToString() + (DisplayUnit ? " " + sUnit : ""); ;
            }
        }
        [Category("Summary: Steady State"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Peak d/D")]
        [Description("d/D on peak flow.")]
        public virtual string PeakDD
        {
            get
            {
                // The d/D ratio carries no unit text.
                if (Pdd <= 0)
                    return "";
                return Pdd.ToString();
            }
        }

        [Category("Summary: Steady State"), ReadOnly(true)]
        [JsonIgnore]
        [DisplayName("Peak q/Q")]
        [Description("q/Q on peak flow.")]
        public virtual double PeakQQ
        {
            get
            {
                // Steady-state peak flow over full-pipe capacity, sign dropped as in qQ, and 0
                // when the capacity is missing or not positive.
                double rMaxQ = GetSummaryValue(SWMMModelInfo.SWMM_Summary_Link_Max_CapacityFull_Index);
                if (rMaxQ <= 0)
                    return 0;

                double rQQ = Math.Abs(PFlow) / rMaxQ;
                rQQ = Math.Round(rQQ, 2);
                return rQQ;
            }
        }

        /// <summary>
        /// Swaps the end nodes and reverses the vertex list so the geometry runs from the new
        /// upstream node to the new downstream one. Always returns true.
        /// </summary>
        public bool ReverseDirection()
        {
            string sUp = FromNodeId;
            FromNodeId = ToNodeId;
            ToNodeId = sUp;

            //Reset the coordinates
            if(Points !=null && Points.Count > 0)
            {
                // Builds a new list of fresh Vertix copies in reverse order rather than reversing
                // in place, so the old list object is left unchanged.
                int nPoints = Points.Count;
                List<Vertix> lstPoints = new List<Vertix>();
                for (int nIndex = nPoints - 1; nIndex >= 0; nIndex--)
                {
                    lstPoints.Add(new Vertix(Points[nIndex].X, Points[nIndex].Y, Points[nIndex].Z));
                }
                Points = lstPoints;

            }
            return true;
        }

        #endregion
        #region fields
        /// <summary>
        /// Design capacity and remaining design capacity, both written by CalculateDesignCapacity
        /// and shown by DesignCapacity and RemainDesignCapacity.
        /// </summary>
        [Browsable(false)]
        public double DCap { get; set; } = 0;
        [Browsable(false)]
        public double RDCap { get; set; } = 0;
        /// <summary>
        /// Steady-state peak results. They are only read in this class, and their display getters
        /// format them with the current unit text.
        /// </summary>
        [Browsable(false)]
        public double PFlow { get; set; } = 0;
        [Browsable(false)]
        public double PVelocity { get; set; } = 0;
        [Browsable(false)]
        public double PDepth { get; set; } = 0;
        [Browsable(false)]
        public double Pdd { get; set; } = 0;

        /// <summary>
        /// Null until SetExceedDD is called, which ExceedDD shows as "False" and GetExceedDD reads
        /// as 0.
        /// </summary>
        private double? m_rExceedDD = null;

        #endregion
        #region constructions
        /// <summary>
        /// New conduits start in CFS with a circular cross section of depth 1, so the forwarding
        /// properties and the design calculation have a section to work with from the start.
        /// </summary>
        public Conduit()
        {
            FlowUnit = (int)SWMMFlowUnit.CFS;
            XSection = new XSection() { Shape = XsectType.CIRCULAR, G1 = 1 };
        }
        #endregion

    }
}
