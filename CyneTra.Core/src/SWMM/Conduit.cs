/*
 * Models one SWMM conduit link for the editor, exposing its inputs to a property grid through
 * Category and DisplayName attributes and persisting them as JSON, while simulation results are
 * attached later and turned into display strings. Per-step results sit in Output as a list of
 * parameter-name-to-value dictionaries indexed by TimeStep, run-wide results sit in the Summary
 * array and are read by fixed slot, and design, tractive-stress and steady-state results are plain
 * numbers set from outside. FlowUnit and DisplayUnit, set through SetFlowUnit and SetDisplayUnit,
 * decide which unit text is appended, with UnitInfos overriding flow and volume units when
 * present. The cross-section properties forward to the XSection object, and
 * CalculateDesignCapacity combines its depth with Roughness and the summary slope through
 * Manning's equation.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// A link asset: IsLink is true and IsNode and IsArea are false. Each result getter returns a
    /// neutral value (0, null, "" or "False") instead of throwing when the conduit is inactive or
    /// results are absent.
    /// </summary>
    public class Conduit : IAsset
    {
        #region Interface IAsset property
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        [DisplayName("Conduit ID"), Category("(ID)"), ReadOnly(true)]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        /// <summary>
        /// One dictionary per loaded step, keyed by result name ("Flow", "Depth", "Velocity",
        /// "Volume", "Capacity", then any quality entries). It is JsonIgnore, so results are never
        /// written with the asset and must be reloaded after deserialization.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>>? Output { get; set; }

        /// <summary>
        /// Run-wide results read by slot index: 0 max flow, 1 max flow time, 2 max velocity, 3 max
        /// capacity, 4 max depth, 5 max d/D, 6 remaining capacity, 7 slope, 8 proposed size, 9 max
        /// exceed flag, 10 avg flow, 11 avg d/D, 12 travel time, 13 avg velocity, 14 net volume. A
        /// shorter array makes the missing slots read as 0 or null.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[]? Summary { get; set; }

        /// <summary>
        /// Vertex path between the end nodes; ReverseDirection rebuilds it in reverse order.
        /// </summary>
        [Browsable(false)]
        public virtual List<Vertix>? Points { get; set; }

        /// <summary>
        /// Unit-system code: values below 3 select feet-based labels and the 1.486 Manning
        /// constant, and 3 and above select metric ones. The getters cast it to SWMMFlowUnit for
        /// the flow unit name.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        public void SetTimeStep(int nTimeStep)
        {
            // Output holds only the loaded period (the callers read one step into Output[0] before
            // calling this), so every step shows Output[0].
            TimeStep = 0;
        }

        public void SetFlowUnit(int nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }

        /// <summary>
        /// When false, every formatted getter returns the bare number without a unit suffix.
        /// </summary>
        public void SetDisplayUnit(bool displayUnit)
        {
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Numeric lookup of one result at the current TimeStep. Returns 0 when the conduit is
        /// inactive, the name is null, the step is not loaded or the name is absent, so callers
        /// cannot tell a missing value from a real zero.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active || sParameter == null || TimeStep < 0 || Output == null)
                return 0;

            // Guards against a TimeStep beyond the loaded steps; Output[TimeStep] would otherwise
            // throw.
            if (Output.Count <= TimeStep)
                return 0;

            Dictionary<string, float> pStepOutput = Output[TimeStep];
            if (pStepOutput == null)
                return 0;

            float fV;
            if (pStepOutput.TryGetValue(sParameter, out fV))
                return fV;

            return 0;
        }

        /// <summary>
        /// String form of the same lookup: returns null in every case the numeric overload returns
        /// 0. nDecimal is not applied; the float's default text is used.
        /// </summary>
        public string? GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active || sParameter == null || TimeStep < 0 || Output == null)
                return null;

            if (Output.Count <= TimeStep)
                return null;

            Dictionary<string, float> pStepOutput = Output[TimeStep];
            if (pStepOutput == null)
                return null;

            float fV;
            // Example: a stored 1.5f with sUnit "cfs" gives "1.5 cfs", or "1.5" when DisplayUnit
            // is false.
            if (pStepOutput.TryGetValue(sParameter, out fV))
                return fV + (DisplayUnit ? " " + sUnit : "");

            return null;
        }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsNode { get { return false; } }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsArea { get { return false; } }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsLink { get { return true; } }
        #endregion

        #region Properties
        /// <summary>
        /// ReadOnly in the grid; when false, output, quality, exceed and formatted summary getters
        /// report nothing.
        /// </summary>
        [DisplayName("Active"), Category("(ID)"), ReadOnly(true)]
        public bool Active { get; set; } = true;

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Index into Output; SetTimeStep keeps it at 0.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// When set, entry 0 supplies the flow unit label and entry 1 the volume unit label, so it
        /// needs at least two entries for Volume to read it.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[]? UnitInfos { get; set; } = null;

        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        #region 1: Geometry
        [DisplayName("From"), Category("1: Geometry"), ReadOnly(true),
        Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        public virtual string? FromNodeId { get; set; }
        [DisplayName("To"), Category("1: Geometry"), ReadOnly(true),
            Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        public virtual string? ToNodeId { get; set; }
        #endregion

        #region 2: Hydraulic
        /// <summary>
        /// Backing field keeps the full value; the getter rounds, so readers, JSON serialization
        /// included, see 2 decimals.
        /// </summary>
        private double length = 0;
        [Category("2: Hydraulic"), Description("Conduit length (ft or m).")]
        public double Length
        {
            get { return Math.Round(length, 2); }
            set { length = value; }
        }

        [DisplayName("Roughness"), Category("2: Hydraulic"), Description("Manning’s roughness coefficient (n).")]
        public double Roughness { get; set; } = 0.01;

        [DisplayName("Offset of Inlet"), Category("2: Hydraulic"),
            Description("Offset of the conduit’s upstream end above the invert of its upstream node (ft or m)")]
        public double InletOffset { get; set; }

        [DisplayName("Offset of Outlet"), Category("2: Hydraulic"),
            Description("Offset of the conduit’s downstream end above the invert of its downstream node (ft or m).")]
        public double OutletOffset { get; set; }

        [DisplayName("Init. Flow"), Category("2: Hydraulic"),
            Description("Flow in the conduit at the start of the simulation (flow units) (default is 0).")]
        public double FlowInit { get; set; }

        [DisplayName("Max. Flow"), Category("2: Hydraulic"),
            Description("Maximum flow allowed in the conduit (flow units).")]
        public double FlowMax { get; set; }
        #endregion

        #region 3: Minor Loss
        [DisplayName("Entry Loss Coeff."), Category("3: Minor Loss"),
            Description("Minor head loss coefficient at the conduit’s entrance.")]
        public double EntryLoss { get; set; }

        [DisplayName("Exit Loss Coeff."), Category("3: Minor Loss"),
            Description("Minor head loss coefficient at the conduit’s exit.")]
        public double ExitLoss { get; set; }

        [DisplayName("Avg. Loss Coeff."), Category("3: Minor Loss"),
            Description("Average minor head loss coefficient across the length of the conduit.")]
        public double AvgLoss { get; set; }

        [DisplayName("Flap Gate"), Category("3: Minor Loss"),
            Description("Wether the conduit has a flap valve that prevents back flow.")]
        public bool Gated { get; set; } = false;

        [DisplayName("Seepage Rate"), Category("3: Minor Loss"),
            Description("Rate of seepage loss into the surrounding soil (in/hr or mm/hr). (Default is 0.)")]
        public double Seepage { get; set; }
        #endregion

        #region 4: Cross Section
        /// <summary>
        /// The serialized cross-section object; the JsonIgnore properties below only forward to it,
        /// so its data is saved once. The constructor creates it, but deserialization or callers
        /// may set it to null.
        /// </summary>
        [DisplayName(" Cross Section"), Category("4: Cross Section")]
        public XSection XSection { get; set; }

        [DisplayName("Conduit Shape"), Category("4: Cross Section"),
            Description("Cross section shape of the conduit.")]
        [JsonIgnore]
        public XsectType ShapeType
        {
            // With no XSection the getters fall back to CIRCULAR, 0 depth and parameters, empty
            // culvert and transect and 1 barrel, and the setters discard the value.
            get { if (XSection == null) return XsectType.CIRCULAR; return XSection.Shape; }
            set { if (XSection != null) XSection.Shape = value; }
        }
        [DisplayName("Max. Depth"), Category("4: Cross Section"),
            Description("Maximum depth of the conduit's cross section. (ft or m)")]
        [JsonIgnore]
        public double DepthMax
        {
            // Rounded to 3 decimals on read; CalculateDesignCapacity uses this rounded depth.
            get { if (XSection == null) return 0; return Math.Round(XSection.G1, 3); }
            set { if (XSection != null) XSection.G1 = value; }
        }

        [DisplayName("Parameter 2"), Category("4: Cross Section"),
            Description("The second parameter of the conduit's cross section.")]
        [JsonIgnore]
        public double Parameter2
        {
            get { if (XSection == null) return 0; return XSection.G2; }
            set { if (XSection != null) XSection.G2 = value; }
        }

        [DisplayName("Parameter 3"), Category("4: Cross Section"),
            Description("The third parameter of the conduit's cross section.")]
        [JsonIgnore]
        public double Parameter3
        {
            get { if (XSection == null) return 0; return XSection.G3; }
            set { if (XSection != null) XSection.G3 = value; }
        }

        [DisplayName("Parameter 4"), Category("4: Cross Section"),
            Description("The 4th parameter of the conduit's cross section.")]
        [JsonIgnore]
        public double Parameter4
        {
            get { if (XSection == null) return 0; return XSection.G4; }
            set { if (XSection != null) XSection.G4 = value; }
        }

        [DisplayName("Culvert Code"), Category("4: Cross Section"),
            Editor(typeof(CulvertCodeEditor), typeof(UITypeEditor))]
        [JsonIgnore]
        public string Culvert
        {
            get { if (XSection == null) return ""; return XSection.Culvert; }
            set { if (XSection != null) XSection.Culvert = value; }
        }

        [DisplayName("Barrels"), Category("4: Cross Section")]
        [JsonIgnore]
        public int Barrels
        {
            get { if (XSection == null) return 1; return XSection.Barrels; }
            set { if (XSection != null) XSection.Barrels = value; }
        }

        [DisplayName("Transect"), Category("4: Cross Section")]
        [JsonIgnore]
        public string Transect
        {
            get { if (XSection == null) return ""; return XSection.Tsect; }
            set { if (XSection != null) XSection.Tsect = value; }
        }
        #endregion

        #region 5: Inlet
        [DisplayName("Inlet"), Category("5: Inlet")]
        public InletUsage? Inlet { get; set; }
        #endregion

        #region Output
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Flow
        {
            get
            {
                // Default label is the SWMMFlowUnit enum name lowercased; UnitInfos[0] replaces it
                // when present.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Depth
        {
            get
            {
                // Codes below 3 get feet labels, the rest metric.
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Depth", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Velocity
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetOutputValue("Velocity", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true), Description("Flow volume.")]
        [JsonIgnore]
        public virtual string? Volume
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft3" : "m3";
                // Volume reads the second UnitInfos entry, unlike the flow getters which use the
                // first.
                if (UnitInfos != null)
                {
                    sUnit = UnitInfos[1].Unit;
                }

                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        [DisplayName("d/D"), Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Capacity
        {
            get
            {
                string sUnit = "";
                return GetOutputValue("Capacity", 2, sUnit);
            }
        }

        /// <summary>
        /// Current-step flow over the Manning capacity in summary slot 3. Flow is taken as an
        /// absolute value so reverse flow counts too: flow -0.9 with capacity 1.8 gives 0.5. A
        /// capacity of 0 or less returns 0 rather than dividing.
        /// </summary>
        [DisplayName("q/Q"), Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual double qQ
        {
            get
            {
                double rMaxQ = GetSummaryValue(3);
                if (rMaxQ <= 0)
                    return 0;

                double rFlow = GetOutputValue("Flow");
                double rRatio = Math.Abs(rFlow) / rMaxQ;
                rRatio = Math.Round(rRatio, 2);

                return rRatio;
            }
        }

        /// <summary>
        /// Reflects the value passed to SetExceedDD: only an exact 1 shows "True"; null or any
        /// other value shows "False".
        /// </summary>
        [DisplayName("Exceed Design d/D"), Category("Output"), ReadOnly(true),
            Description("If the water depth exceeds the maximum d/D requirement at the current time step.")]
        [JsonIgnore]
        public virtual string ExceedDD
        {
            get
            {
                return m_rExceedDD == 1 ? "True" : "False";
            }
        }

        /// <summary>
        /// Stores the current-step exceed flag; GetExceedDD and ExceedDD read it back.
        /// </summary>
        public void SetExceedDD(double? rValue)
        {
            m_rExceedDD = rValue;
        }

        /// <summary>
        /// Numeric form of the flag for the current step. It returns 0 unless the conduit is active
        /// and the step is loaded in Output, so a flag set before results are loaded reads as 0.
        /// </summary>
        public double GetExceedDD()
        {
            if (!Active)
                return 0;

            if (TimeStep < 0 || Output == null)
                return 0;

            if (Output.Count <= TimeStep)
                return 0;

            return m_rExceedDD == null ? 0 : (double)m_rExceedDD;
        }

        /// <summary>
        /// Concatenates the entries that follow the standard link results into one line, for
        /// example "TSS: 12.5 BOD: 3.1", each rounded to 2 decimals.
        /// </summary>
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Quality
        {
            get
            {
                if (!Active)
                    return "";

                if (TimeStep < 0 || Output == null)
                    return "";

                if (Output.Count <= TimeStep)
                    return "";

                Dictionary<string, float> pStepOutput = Output[TimeStep];
                if (pStepOutput == null)
                    return "";
                // A step with no more entries than the standard link results has no quality
                // values, so it returns empty.
                if (pStepOutput.Count <= SWMMModelInfo.SWMM_Link_Output_Count)
                    return "";

                try
                {
                    string sLines = "";
                    // Keys are taken in the dictionary's enumeration order, and everything from
                    // position SWMM_Link_Output_Count onward is treated as a pollutant.
                    List<string> keyList = pStepOutput.Keys.ToList();
                    for (int i = SWMMModelInfo.SWMM_Link_Output_Count; i < pStepOutput.Count; i++)
                    {
                        string sKey = keyList[i];
                        if (string.IsNullOrEmpty(sLines))
                            sLines = sKey + ": " + Math.Round(pStepOutput[sKey], 2).ToString();
                        else
                            sLines = sLines + " " + sKey + ": " + Math.Round(pStepOutput[sKey], 2).ToString();
                    }

                    return sLines;
                }
                catch
                {
                    // Any failure while building the text yields an empty string rather than an
                    // exception in the property grid.
                    return "";
                }
            }
        }
        #endregion

        #region Summary
        /// <summary>
        /// Formatted summary lookup: null when inactive or the slot is out of range, otherwise the
        /// raw double with the unit appended. nDecimal is not applied. A call with only an index
        /// binds to the public double overload below, because C# prefers the candidate that needs
        /// no default arguments.
        /// </summary>
        private string? GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;

            if (Summary == null || Summary.Length <= nIndex)
                return null;

            try
            {
                return Summary[nIndex] + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Numeric summary lookup, used for the ratios and for CalculateDesignCapacity. Unlike the
        /// formatted form it does not check Active. A missing array or slot returns 0.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex)
                return 0;

            // A negative index passes the length check, throws on access and is caught here,
            // returning 0.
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
        /// Writes a slot only if the array exists and is long enough; out-of-range or negative
        /// indexes are silently ignored, and the array is never created or grown here.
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

        #region Hydraulic
        [DisplayName("Avg Flow"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? AvgFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                // Average flow lives in slot 10, after the slots used for maxima.
                return GetSummaryValue(10, 2, sUnit);
            }
        }

        [DisplayName("Max Flow"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? MaxFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [DisplayName("Max Flow Time"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? MaxFlowTime
        {
            get
            {
                // Slot 1 holds the time offset of the peak; an offset of 0 or less is treated as
                // unknown and shows nothing.
                double rOffset = GetSummaryValue(1);
                if (rOffset <= 0)
                    return null;

                return SWMMModelInfo.GetSWMMTime(rOffset);
            }
        }

        [DisplayName("Max Velocity"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? MaxVelocity
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetSummaryValue(2, 2, sUnit);
            }
        }

        [DisplayName("Max Water Depth"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? MaxDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";

                return GetSummaryValue(4, 2, sUnit);
            }
        }

        [DisplayName("Avg d/D"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? AvgDD
        {
            get
            {
                string sUnit = "";

                return GetSummaryValue(11, 2, sUnit);
            }
        }

        [DisplayName("Max d/D"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? MaxDD
        {
            get
            {
                string sUnit = "";

                return GetSummaryValue(5, 2, sUnit);
            }
        }

        /// <summary>
        /// Peak flow (slot 0) over Manning capacity (slot 3), rounded to 2 decimals: max 2.7 with
        /// capacity 1.8 gives 1.5. Unlike qQ and PeakQQ the flow is not made absolute, so a
        /// negative peak gives a negative ratio.
        /// </summary>
        [DisplayName("Max q/Q"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual double MaxQQ
        {
            get
            {
                double rMaxQ = GetSummaryValue(3);
                if (rMaxQ <= 0)
                    return 0;

                double rMaxFlow = GetSummaryValue(0);
                double rRatio = rMaxFlow / rMaxQ;
                rRatio = Math.Round(rRatio, 2);

                return rRatio;
            }
        }

        /// <summary>
        /// Slope in slot 7 is also the slope CalculateDesignCapacity uses; the 6 passed here is not
        /// applied to the text.
        /// </summary>
        [DisplayName("Slope"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Slope
        {
            get
            {
                string sUnit = "";

                return GetSummaryValue(7, 6, sUnit);
            }
        }

        /// <summary>
        /// Set from outside; nothing in this class computes it.
        /// </summary>
        [DisplayName("Surcharge d/D"), Category("Summary:  Hydraulic"), ReadOnly(true),
            Description("Surcharge d/D = upstream's max. water depth / conduit size.")]
        [JsonIgnore]
        public virtual double SurchargeDD { get; set; }

        [DisplayName("Max Reynolds Number"), Category("Summary:  Hydraulic"), ReadOnly(true),
            Description("Maximum Reynolds number of the conduit during the simulation.")]
        [JsonIgnore]
        public virtual double MaxReynolds { get; set; }

        [DisplayName("Travel Time"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? TravelTime
        {
            get
            {
                string sUnit = "min";

                return GetSummaryValue(12, 2, sUnit);
            }
        }

        [DisplayName("Avg Velocity"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? AvgVelocity
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetSummaryValue(13, 2, sUnit);
            }
        }

        [DisplayName("Net Volume"), Category("Summary:  Hydraulic"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string? NetVolume
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "Mgal" : "Mltrs";
                return GetSummaryValue(14, 2, sUnit);
            }
        }
        #endregion

        #region Design
        /// <summary>
        /// Uses the enum-name unit only; UnitInfos is not consulted here, unlike the other flow
        /// getters.
        /// </summary>
        [DisplayName("Max Capacity"), Category("Summary: Design"), ReadOnly(true),
            Description("Maximum capacity of the pipe using Manning's equation.")]
        [JsonIgnore]
        public virtual string? MaxCapacity
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                return GetSummaryValue(3, 2, sUnit);
            }
        }

        /// <summary>
        /// Same slot 3 capacity that qQ, MaxQQ and PeakQQ divide by.
        /// </summary>
        public double GetMaxQ()
        {
            return GetSummaryValue(3);
        }

        [DisplayName("Remaining Capacity"), Category("Summary: Design"), ReadOnly(true),
            Description("The calculated maximum capacity minus the max. flow in the pipe.")]
        [JsonIgnore]
        public virtual string? RemainCapacity
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(6, 2, sUnit);
            }
        }

        [DisplayName("Proposed Pipe Size"), Category("Summary: Design"), ReadOnly(true),
            Description("If the maximum flow exceeds the design capacity, a proposed diameter is calculated" +
            " using the maximum flow and Manning's equation. Or if the maximum d/D exceeds the design d/D, "+ 
            "the conduit is upsized to the next standard size.")]
        [JsonIgnore]
        public virtual string? ProposedSize
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                // Slot 8 is shown only when positive, so no proposal reads as an empty string.
                double val = GetSummaryValue(8);
                if (val > 0)
                    return val + (DisplayUnit ? " " + sUnit : "");

                return "";
            }
        }

        [DisplayName("Exceed Design d/D (Max Depth)"),
            Category("Summary: Design"), ReadOnly(true),
            Description("If the maximum water depth exceeds the maximum d/D requirement.")]
        [JsonIgnore]
        public virtual string MaxExceedDD
        {
            get
            {
                // Slot 9 is a flag: exactly 1 is "True", anything else, including a missing slot,
                // is "False".
                return GetSummaryValue(9) == 1 ? "True" : "False";
            }
        }

        public double GetMaxExceedDD()
        {
            return GetSummaryValue(9);
        }

        /// <summary>
        /// Shows the DCap computed by CalculateDesignCapacity, empty while it is 0 or less.
        /// </summary>
        [DisplayName("Design Capacity"), Category("Summary: Design"), ReadOnly(true),
            Description("Flow capacity on design d/D.")]
        [JsonIgnore]
        public virtual string? DesignCapacity
        {
            get
            {
                if (DCap <= 0)
                    return "";
                else
                {
                    string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = UnitInfos[0].Unit;
                    return DCap + (DisplayUnit ? " " + sUnit : "");
                }
            }
        }

        [DisplayName("Remaining Design Capacity"), Category("Summary: Design"), ReadOnly(true),
            Description("Remaining flow capacity before exceeding design d/D.")]
        [JsonIgnore]
        public virtual string? RemainDesignCapacity
        {
            get
            {
                // Shows "0" rather than empty when there is no remaining design capacity, matching
                // the floor applied in CalculateDesignCapacity.
                if (RDCap <= 0)
                    return "0";
                else
                {
                    string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = UnitInfos[0].Unit;
                    return RDCap + (DisplayUnit ? " " + sUnit : "");
                }
            }
        }

        /// <summary>
        /// Design capacity and remaining design capacity, written only by CalculateDesignCapacity
        /// and already converted and rounded there.
        /// </summary>
        [Browsable(false)]
        public double DCap { get; set; } = 0;
        [Browsable(false)]
        public double RDCap { get; set; } = 0;

        [DisplayName("Population Coverage"), Category("Summary: Design"), ReadOnly(true),
            Description("Cumulative population served by the upstream network, calculated "+
            "using the Population Coverage Calculator.")]
        public double PopCoverage { get; set; } = 0;
        #endregion

        #region Tractive Force
        /// <summary>
        /// Empty when no design stress is set; the value comes from DStress, set from outside.
        /// </summary>
        [DisplayName("Design Tractive Stress"), Category("Summary: Tractive Stress"), ReadOnly(true),
            Description("Minimum tractive stress required to prevent sediment deposition in the conduit.")]
        [JsonIgnore]
        public virtual string? DesignTractiveStress
        {
            get
            {
                if (DStress <= 0)
                    return "";
                else
                {
                    string sUnit = FlowUnit < 3 ? "lbs/ft2" : "Pa";
                    return DStress + (DisplayUnit ? " " + sUnit : "");
                }
            }
        }

        [DisplayName("Max Tractive Stress"), Category("Summary: Tractive Stress"), ReadOnly(true),
            Description("Maximum tractive stress in the conduit during the simulation.")]
        [JsonIgnore]
        public virtual string? MaxTractiveStress
        {
            get
            {
                if (MStress <= 0)
                    return "0";
                else
                {
                    string sUnit = FlowUnit < 3 ? "lbs/ft2" : "Pa";
                    return MStress + (DisplayUnit ? " " + sUnit : "");
                }
            }
        }

        [DisplayName("Meets Design Tractive Stress"), Category("Summary: Tractive Stress"), ReadOnly(true),
            Description("If the maximum tractive stress meets the design tractive stress requirement.")]
        [JsonIgnore]
        public virtual string? MeetDesignStress
        {
            get
            {
                if (DStress <= 0)
                    return "";

                // Meets the requirement when the maximum stress is at least the design stress;
                // equal values count as meeting it.
                return MStress >= DStress ? "True" : "False";
            }
        }

        [Browsable(false)]
        public double DStress { get; set; } = 0;
        [Browsable(false)]
        public double MStress { get; set; } = 0;
        #endregion

        /// <summary>
        /// Computes partly full Manning capacity at design depth ratio rDesignDD for circular
        /// conduits. It returns false only when rDesignDD is 0 or less; it returns true for other
        /// shapes or a missing slope, depth or roughness, with both results left at 0. The ratio
        /// should lie in (0, 1] for the Acos argument to stay within [-1, 1].
        /// </summary>
        public bool CalculateDesignCapacity(double rDesignDD, int nFlowPecision = 2, int nOutputFlowUnitType = -1)
        {
            // Both results are reset first, so an early return or a non-circular shape never
            // leaves a stale capacity.
            DCap = 0;
            RDCap = 0;
            if (rDesignDD <= 0)
                return false;

            double rSlope = GetSummaryValue(7);
            if (rSlope > 0 && DepthMax > 1e-05 && Roughness > 1e-05 && ShapeType == XsectType.CIRCULAR)
            {
                // Manning constant: 1.486 for feet-based units, 1.0 for metric, so DCap comes out
                // in cfs or cms.
                double rManningK = 1.486;
                if (FlowUnit >= 3)
                    rManningK = 1.0;

                // Central angle of the wetted segment. Example: d/D 0.5 gives 2·acos(0) = π, a
                // half-full pipe.
                double rTheta = 2 * Math.Acos(1 - 2 * rDesignDD);
                double rWetPerimeter = rTheta * (DepthMax / 2);
                // Segment area D²/8·(θ − sin θ); with θ = π it is πD²/8, half the circle, and the
                // wetted perimeter πD/2, giving a hydraulic radius of D/4.
                double rArea = DepthMax * DepthMax / 8 * (rTheta - Math.Sin(rTheta));
                double rHydRadius = rArea / rWetPerimeter;
                // Q = k/n·A·R^(2/3)·S^(1/2). Example: D 1 ft, n 0.013, S 0.01, d/D 0.5 gives A
                // 0.3927, R 0.25 and Q ≈ 114.31 × 0.3927 × 0.3969 × 0.1 ≈ 1.78 cfs.
                DCap = rManningK / Roughness * rArea * Math.Pow(rHydRadius, 2.0 / 3.0) * Math.Pow(rSlope, 0.5);

                // Output unit defaults to the conduit's own FlowUnit; a non-negative
                // nOutputFlowUnitType overrides it.
                SWMMFlowUnit outUnit = (SWMMFlowUnit)FlowUnit;
                if (nOutputFlowUnitType >= 0)
                    outUnit = (SWMMFlowUnit)nOutputFlowUnitType;

                // The raw result is in cfs or cms, so it is converted from that base unit rather
                // than from FlowUnit.
                if (FlowUnit >= 3)
                    DCap = ModelUtl.FlowUnitConversion(DCap, SWMMFlowUnit.CMS, outUnit);
                else
                    DCap = ModelUtl.FlowUnitConversion(DCap, SWMMFlowUnit.CFS, outUnit);
                DCap = Math.Round(DCap, nFlowPecision);

                // Max flow in slot 0 is stored in FlowUnit, so it is converted from FlowUnit into
                // the same output unit before subtracting.
                double rMaxFlow = ModelUtl.FlowUnitConversion(GetSummaryValue(0), (SWMMFlowUnit)FlowUnit, outUnit);
                // Remaining design capacity is the design capacity minus the simulated max flow
                // (summary slot 0, converted into the same unit), floored at 0. Example: DCap 1.78 and max flow 2.10 give -0.32,
                // which is stored as 0.
                RDCap = DCap - rMaxFlow;
                RDCap = Math.Round(RDCap, nFlowPecision);
                if (RDCap < 0)
                    RDCap = 0;
            }

            return true;
        }

        #region 4: Steady State
        /// <summary>
        /// Shows PFlow, set from outside, even when it is 0, unlike PeakDepth and PeakDD which hide
        /// non-positive values.
        /// </summary>
        [DisplayName("Peak Flow"), Category("Summary: Steady State"), ReadOnly(true),
            Description("Peak flow from steady state analysis.")]
        [JsonIgnore]
        public virtual string? PeakFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return PFlow + (DisplayUnit ? " " + sUnit : "");
            }
        }

        [DisplayName("Peak Velocity"), Category("Summary: Steady State"), ReadOnly(true), Description("Peak velocity from steady state analysis.")]
        [JsonIgnore]
        public virtual string? PeakVelocity
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                return PVelocity + (DisplayUnit ? " " + sUnit : "");
            }
        }

        [DisplayName("Peak Depth"), Category("Summary: Steady State"), ReadOnly(true), Description("Water depth on peak flow.")]
        [JsonIgnore]
        public virtual string? PeakDepth
        {
            get
            {
                if (PDepth <= 0)
                    return "";
                else
                {
                    string sUnit = FlowUnit < 3 ? "ft" : "m";
                    return PDepth + (DisplayUnit ? " " + sUnit : "");
                }
            }
        }

        [DisplayName("Peak d/D"), Category("Summary: Steady State"), ReadOnly(true), Description("d/D on peak flow.")]
        [JsonIgnore]
        public virtual string? PeakDD
        {
            get
            {
                if (Pdd <= 0)
                    return "";
                else
                    return "" + Pdd;
            }
        }

        /// <summary>
        /// Absolute steady-state peak flow over the slot 3 capacity, rounded to 2 decimals; 0 when
        /// no capacity is stored.
        /// </summary>
        [DisplayName("Peak q/Q"), Category("Summary: Steady State"), ReadOnly(true), Description("q/Q on peak flow.")]
        [JsonIgnore]
        public virtual double PeakQQ
        {
            get
            {
                double rMaxQ = GetSummaryValue(3);
                if (rMaxQ <= 0)
                    return 0;

                double rFlow = Math.Abs(PFlow);
                double rRatio = rFlow / rMaxQ;
                rRatio = Math.Round(rRatio, 2);

                return rRatio;
            }
        }

        [Browsable(false)]
        public double PFlow { get; set; } = 0;
        [Browsable(false)]
        public double PVelocity { get; set; } = 0;
        [Browsable(false)]
        public double PDepth { get; set; } = 0;
        [Browsable(false)]
        public double Pdd { get; set; } = 0;
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Current-step exceed flag, null until SetExceedDD is called. Being private, it is not
        /// serialized by Newtonsoft's default contract.
        /// </summary>
        private double? m_rExceedDD = null;

        /// <summary>
        /// Swaps the end node IDs and replaces Points with a reversed list of new Vertix copies, so
        /// the first vertex stays with the new FromNodeId. Null or empty Points are left untouched,
        /// and the result is always true.
        /// </summary>
        public bool ReverseDirection()
        {
            string sNodeId = FromNodeId;
            FromNodeId = ToNodeId;
            ToNodeId = sNodeId;

            if (Points != null && Points.Count > 0)
            {
                int nCount = Points.Count;
                List<Vertix> arv = new List<Vertix>();
                for (int i = nCount - 1; i >= 0; i--)
                {
                    arv.Add(new Vertix(Points[i].X, Points[i].Y, Points[i].Z));
                }

                Points = arv;
            }

            return true;
        }

        /// <summary>
        /// Starts with flow unit code 0 and a circular section with G1 of 1, so DepthMax reads 1
        /// and the cross-section getters have data without any extra setup.
        /// </summary>
        public Conduit()
        {
            FlowUnit = 0;
            XSection = new XSection() { Shape = XsectType.CIRCULAR, G1 = 1 };
        }
    }
}
