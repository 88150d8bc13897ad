/*
 * Holds one pump link's editable settings and its simulation results, shown in a property grid and
 * saved as JSON. Results come in two shapes: Output, a list of per-time-step dictionaries keyed by
 * parameter name, and Summary, a flat array read by position. SetTimeStep, SetFlowUnit and
 * SetDisplayUnit set the state that every display getter reads, so they need to be set before the
 * grid reads values; otherwise the getters use time step 0 and FlowUnit 0. Each getter picks a
 * unit string from FlowUnit, lets UnitInfos override it when present, and formats through
 * GetOutputValue or GetSummaryValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using Newtonsoft.Json;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor;


namespace CyneTra.Core.SWMM
{
    /*
    [PumpID]
        FnodeID TnodeID PumpCurve (Status or Startup Shutoff)
    */
    public class Pump : IAsset
    {
        /// <summary>
        /// Element information instance.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        #region POLICY SIGNATURE

        [Category("(ID)"), ReadOnly(true), DisplayName("Pump ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }
        [Category("(ID)")]
        public string Tag { get; set; }

        /// <summary>
        /// When false, the Output and Summary based getters return null, 0 or an empty string
        /// instead of reading data; the double GetSummaryValue overload and the TotalV and PFlow
        /// based getters do not check it.
        /// </summary>
        [Category("(ID)"), ReadOnly(true), DisplayName("Active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// Starts at -1, which no list position takes, until an index is assigned.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;
        #endregion

        #region OUTPUT_PARAMETERS
        /// <summary>
        /// Output data values.
        /// The value corresponds to a time step. The dictionary key defines the output parameter name.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Summary data values.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public double[] Summary { get; set; }

        /// <summary>
        /// Vertices list defining segment shape.
        /// </summary>
        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        /// <summary>
        /// Index into Output; the default 0 selects the first stored step, and a negative or
        /// too-large value makes every Output getter return its empty result.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Used both as an int compared with 3 and as a SWMMFlowUnit cast: values below 3 give ft/s
        /// and ft3, anything else gives m/s and m3.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        /// <summary>
        /// Optional unit overrides read by position: index 0 for flow units, 1 for Volume, 4 for
        /// TotalVolume. The array must be long enough for the index a getter reads, because those
        /// reads sit outside any try.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        /// <summary>
        /// When false, formatted values carry neither the unit nor the space before it.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        public void SetTimeStep(int nTimeStep)
        {
            TimeStep = nTimeStep;
        }
        public void SetFlowUnit(int nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }
        public void SetDisplayUnit(bool displayUnit)
        {
            DisplayUnit = displayUnit;
        }
        /// <summary>
        /// Formats Output[TimeStep][sParameter] as text plus an optional space and unit. Example:
        /// TimeStep 2, Output[2]["Velocity"] = 1.5, sUnit "ft/s" and DisplayUnit true give "1.5
        /// ft/s". A missing key throws inside the try and yields null, the same result as an
        /// inactive pump, an empty Output or an out-of-range step.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            // Check for output data and project option saved. 
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return null;
            try
            {
                return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : "");

            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Numeric counterpart; every failure path returns 0, so a missing parameter, an inactive
        /// pump and a true zero reading look the same. The stored float is widened to double.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active) return 0;
            // Check for output data and project option saved. 
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return 0;
            try
            {
                return (double)Output[TimeStep][sParameter];
            }
            catch
            {
                return 0;
            }
        }
        #endregion

        #region ASSET
        /// <summary>
        /// A pump reports itself as a link, not a node.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public bool IsNode { get { return false; } }
        [Browsable(false), JsonIgnore]
        public bool IsArea { get { return false; } }
        [Browsable(false), JsonIgnore]
        public bool IsLink { get { return true; } }
        #endregion

        #region GEOMETRY

        [Category("1: Geometry"), ReadOnly(true), DisplayName("From"),
            Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        virtual public string FromNodeId { get; set; }
        [Category("1: Geometry"), ReadOnly(true), DisplayName("To"),
            Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        virtual public string ToNodeId { get; set; }

        #endregion

        #region HYDRAULIC
        [Category("2: Hydraulic"), DisplayName("Pump Curve ID"),
            Description("ID of a pump curve."),
            TypeConverter(typeof(BaseStringConverter))]
        public string Curve { get; set; }

        [Category("2: Hydraulic"), DisplayName("Initial Status"),
            Description("Pump’s status at the start of the simulation.")]
        public PumpStatus Status { get; set; } = PumpStatus.ON;

        [Category("2: Hydraulic"), DisplayName("Startup Depth"),
            Description("Depth at the inlet node when the pump turns on (ft or m) (default is 0).")]
        public double Startup { get; set; } = 0.0;

        [Category("2: Hydraulic"), DisplayName("Shutoff Depth"),
            Description("Depth at inlet node when the pump shuts off (ft or m) (default is 0).")]
        public double Shutoff { get; set; } = 0.0;

        #endregion

        #region OUTPUT

        /// <summary>
        /// The default unit is the lowercased name of the SWMMFlowUnit member matching FlowUnit;
        /// UnitInfos[0].Unit replaces it when UnitInfos is set.
        /// </summary>
        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Flow
        {
            get
            {
                var sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, sUnit);
            }
        }
        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Velocity
        {
            get
            {
                var sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetOutputValue("Velocity", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true), Description("Flow volume."), JsonIgnore]
        public virtual string Volume
        {
            get
            {
                var sUnit = FlowUnit < 3 ? "ft3" : "m3";
                if (UnitInfos != null) sUnit = UnitInfos[1].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }
        /// <summary>
        /// Entries at positions from SWMM_Link_Output_Count onward, in the dictionary's enumeration
        /// order, are listed as "name: value" pairs rounded to two places and joined by single
        /// spaces. Example: if the count is 5 and a step holds seven entries whose last two are A =
        /// 1.234 and B = 0.5, the result is "A: 1.23 B: 0.5". A step with no more entries than the
        /// count returns an empty string.
        /// </summary>
        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Quality
        {
            get
            {
                if (!Active) return "";
                // Check time steps.
                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return "";
                var values = Output[TimeStep];
                if (values == null || values.Count <= SWMMModelInfo.SWMM_Link_Output_Count) return "";
                try
                {
                    string sQ = "";
                    // Keys are copied to a list so they can be reached by position n.
                    var keys = values.Keys.ToList();
                    for (int n = SWMMModelInfo.SWMM_Link_Output_Count; n < values.Count; n++)
                    {
                        var key = keys[n];
                        // The first pair is written without a leading space; each later pair is
                        // prefixed with one.
                        if (string.IsNullOrEmpty(sQ))
                            sQ = key + ": " + Math.Round(values[key], 2).ToString();
                        else
                            sQ = sQ + " " + key + ": " + Math.Round(values[key], 2).ToString();
                    }
                    return sQ;
                }
                catch
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Formats Summary[nIndex] with an optional unit. A negative nIndex passes the length
        /// check, throws on the array read and is caught, giving null.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            // Check for output data and project option saved. 
            if (Summary == null || Summary.Length <= nIndex) return null;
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
        /// Public numeric read of Summary by position, returning 0 when Summary is missing or too
        /// short; unlike the string overload it does not consult Active.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            // Check for output data and project option saved. 
            if (Summary == null || Summary.Length <= nIndex) return 0;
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
        /// Reads Summary slot 0, with the same unit choice as Flow.
        /// </summary>
        [Category("Summary: Hydraulic"), JsonIgnore, ReadOnly(true), DisplayName("Max Flow")]
        public virtual string MaxFlow
        {
            get
            {
                var sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        /// <summary>
        /// Reads Summary slot 1; zero or negative returns null, otherwise the value is passed to
        /// SWMMModelInfo.GetSWMMTime for display.
        /// </summary>
        [Category("Summary: Hydraulic"), JsonIgnore, ReadOnly(true), DisplayName("Max Flow Time")]
        public virtual string MaxFlowTime
        {
            get
            {
                double dTime = GetSummaryValue(1);
                if (dTime <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(dTime);
            }
        }

        /// <summary>
        /// Reads Summary slot 2; the unit follows FlowUnit only, since no UnitInfos entry is
        /// consulted.
        /// </summary>
        [Category("Summary: Hydraulic"), JsonIgnore, ReadOnly(true), DisplayName("Max. Velocity")]
        public virtual string MaxVelocity
        {
            get
            {
                var sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetSummaryValue(2, 2, sUnit);
            }
        }
        /// <summary>
        /// Utilized, StartUps, PowerUsage, BelowCurve and AboveCurve are stored values set from
        /// outside, not read from Summary, and they are serialized.
        /// </summary>
        [Category("Summary: Pumping"), DisplayName("% Utilized"), ReadOnly(true)]
        public double Utilized { get; set; }

        [Category("Summary: Pumping"), DisplayName("Number of start-ups"), ReadOnly(true)]
        public int StartUps { get; set; }

        [Browsable(false)]
        public double TotalV { get; set; }

        /// <summary>
        /// Built from TotalV rather than Summary, so it ignores Active and always shows a number;
        /// UnitInfos[4] overrides the unit.
        /// </summary>
        [Category("Summary: Pumping"), JsonIgnore, ReadOnly(true), DisplayName("Total Volume")]
        public virtual string TotalVolume
        {
            get
            {
                var sUnit = FlowUnit < 3 ? "ft3" : "m3";
                if (UnitInfos != null) sUnit = UnitInfos[4].Unit;
                return TotalV.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }
        [Category("Summary: Pumping"), DisplayName("Power Usage (kw-hr)"), ReadOnly(true)]
        public double PowerUsage { get; set; }

        [Category("Summary: Pumping"), DisplayName("% Time Below Pump Curve"), ReadOnly(true)]
        public double BelowCurve { get; set; }

        [Category("Summary: Pumping"), DisplayName("% Time Above Pump Curve"), ReadOnly(true)]
        public double AboveCurve { get; set; }

        /// <summary>
        /// Formats PFlow with the same unit choice as Flow and reads neither Output nor Summary.
        /// </summary>
        [Category("Summary: Steady State"), JsonIgnore, DisplayName("Peak Flow"),
            Description("Peak flow from steady state analysis."), ReadOnly(true)]
        public virtual string PeakFlow
        {
            get
            {
                var sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return PFlow.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }
        [Browsable(false)]
        public double PFlow { get; set; } = 0;

        #endregion

        #region METHODS
        /// <summary>
        /// FlowUnit starts at 0, so Velocity, Volume and their summaries use ft/s and ft3 until
        /// SetFlowUnit changes it.
        /// </summary>
        public Pump()
        {
            FlowUnit = 0;
        }
        #endregion
    }
}
