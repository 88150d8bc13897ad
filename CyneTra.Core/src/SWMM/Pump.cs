/*
 * Represents one pump link of an SWMM network as a model that the property grid can edit and JSON
 * can serialize, plus read-only views of simulation results. Input attributes such as end nodes,
 * curve, initial status and startup and shutoff depths are plain properties. Results arrive
 * through Output, one dictionary of named values per time step, and Summary, a flat array read by
 * fixed index. The formatted result properties read Output at the current TimeStep and Summary by
 * position. They attach a unit label chosen from FlowUnit or, when set, from UnitInfos, and show
 * it only while DisplayUnit is true.
 */
using System.ComponentModel;
using System.Drawing.Design;
using CyneTra.Editor;
using Newtonsoft.Json;
using CyneTra.Core.Common;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

using CyneTra.Core.Info;


namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// SWMM pump class
    /// </summary>
    public class Pump : IAsset
    {
        #region  ----  Fields  ----

        #region  ----  Readonly  ----

        #endregion  ----  Readonly  ----

        #region  ----  Static  ----

        #endregion  ----  Static  ----

        #endregion  ----  Fields  ----

        #region  ----  Properties  ----

        #region  ----  Model  ----

        /// <summary>
        /// Element metadata, hidden from the grid and left out of JSON.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        #region  (ID)
        [Category("(ID)"), ReadOnly(true)]
        [DisplayName("Pump ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }
        #endregion  (ID)

        #region  ----  Output  ----

        /// <summary>
        /// Per-time-step results: the list index is the time step, and each dictionary maps a
        /// parameter name such as "Flow" or "Velocity" to its value. Quality reads the keys after
        /// the first SWMM_Link_Output_Count entries as constituent values.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Summary results by position: 0 is max flow, 1 the time of max flow and 2 max velocity,
        /// as read by the summary properties below.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public double[] Summary { get; set; }

        #endregion  ----  Output  ----

        #endregion  ----  Model  ----

        #region  ----  IAsset  ----

        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        /// <summary>
        /// Picks unit labels. Values below 3 give feet-based labels and others metric ones; the
        /// value is also cast to SWMMFlowUnit to name the flow unit.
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

        public void SetDisplayUnit(bool displayUnit)
        {
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Returns the value stored under sParameter at TimeStep as text, with a space and sUnit
        /// appended while DisplayUnit is true. For example, Output[TimeStep]["Velocity"] = 1.5 with
        /// sUnit "m/s" gives "1.5 m/s". Returns null when the pump is inactive, the parameter is
        /// null or absent, or TimeStep is negative or beyond the last stored step.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (Active == false) return null;
            if (sParameter == null) return null;
            if (TimeStep < 0) return null;

            if (Output != null)
            {
                if (Output.Count <= TimeStep) return null;
                var dic = Output[TimeStep];
                float v;
                if (dic != null && dic.TryGetValue(sParameter, out v)) return v + (DisplayUnit ? " " + sUnit : "");
            }

            return null;
        }

        /// <summary>
        /// Numeric form of the lookup above. Every case that gives null there gives 0 here, so a
        /// missing value reads the same as a real zero.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (Active == false) return 0;
            if (sParameter == null) return 0;
            if (TimeStep < 0) return 0;

            if (Output != null)
            {
                if (Output.Count <= TimeStep) return 0;
                var dic = Output[TimeStep];
                float v;
                if (dic != null && dic.TryGetValue(sParameter, out v)) return v;
            }

            return 0;
        }
        #endregion  ----  IAsset  ----

        #region  ----  IUndoAble  ----


        #endregion  ----  IUndoAble  ----

        #region  ----  ILink  ----

        [Browsable(false), JsonIgnore]
        public bool IsNode { get { return false; } }

        [Browsable(false), JsonIgnore]
        public bool IsArea { get { return false; } }

        /// <summary>
        /// Reports the pump as a link joining FromNodeId and ToNodeId, not as a node or area.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public bool IsLink { get { return true; } }

        #region  1: Geometry
        [Category("1: Geometry"), ReadOnly(true)]
        [DisplayName("From")]
        [Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        public virtual string FromNodeId { get; set; }

        [Category("1: Geometry"), ReadOnly(true)]
        [DisplayName("To")]
        [Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        public virtual string ToNodeId { get; set; }
        #endregion  1: Geometry

        #region  2: Hydraulic
        /// <summary>
        /// New pumps start in the ON status unless it is set otherwise.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Initial Status")]
        [Description("Pump’s status at the start of the simulation.")]
        public PumpStatus Status { get; set; } = PumpStatus.ON;

        [Category("2: Hydraulic")]
        [DisplayName("Pump Curve ID")]
        [Description("ID of a pump curve.")]
        [TypeConverter(typeof(Editor.BaseStringConverter))]
        public string Curve { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Startup Depth")]
        [Description("Depth at the inlet node when the pump turns on (ft or m) (default is 0).")]
        public double Startup { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Shutoff Depth")]
        [Description("Depth at inlet node when the pump shuts off (ft or m) (default is 0).")]
        public double Shutoff { get; set; }
        #endregion  2: Hydraulic

        #region  Output: Hydraulic
        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Flow
        {
            get
            {
                // The flow label is the lowercase name of the SWMMFlowUnit value for FlowUnit.
                // When UnitInfos is set, its entry 0 replaces that name.
                var unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) unit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, unit);
            }
        }

        [Category("Output"), ReadOnly(true), Browsable(false), JsonIgnore]
        public virtual string Velocity
        {
            get
            {
                // Velocity has no UnitInfos override, so its label depends only on FlowUnit.
                var unit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetOutputValue("Velocity", 2, unit);
            }
        }

        [Category("Output"), ReadOnly(true), Browsable(false), JsonIgnore]
        [Description("Flow volume.")]
        public virtual string Volume
        {
            get
            {
                var unit = FlowUnit < 3 ? "ft3" : "m3";
                // When UnitInfos is set, entry 1 supplies the volume label.
                if (UnitInfos != null) unit = UnitInfos[1].Unit;
                return GetOutputValue("Volume", 2, unit);
            }
        }

        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Quality
        {
            get
            {
                if (Active == false) return "";
                if (TimeStep < 0) return "";
                if (Output == null) return "";
                if (Output.Count <= TimeStep) return "";
                var dic = Output[TimeStep];
                if (dic == null) return "";
                if (dic.Count <= SWMMModelInfo.SWMM_Link_Output_Count) return ""; //성분농도 없음

                string sQuality = "";
                // Any exception while building the text yields an empty string instead of escaping
                // the getter.
                try
                {
                    // Keys are taken by position: those at or after SWMM_Link_Output_Count are
                    // formatted as "name: value", rounded to two places and joined by single
                    // spaces. For example, two extra keys A = 12.345 and B = 4.1 give "A: 12.35 B:
                    // 4.1".
                    var keyList = dic.Keys.ToList();

                    for (var i = SWMMModelInfo.SWMM_Link_Output_Count; i < dic.Count; i++)
                    {
                        var key = keyList[i];
                        if (string.IsNullOrEmpty(sQuality)) sQuality = key + @": " + Math.Round(dic[key], 2);
                        else sQuality += @" " + key + @": " + Math.Round(dic[key], 2);
                    }

                    return sQuality;
                }
                catch
                {
                    return "";
                }
            }
        }
        #endregion  Output: Hydraulic


        #region  Summary: Hydraulic
        /// <summary>
        /// Formats Summary[nIndex] with an optional unit suffix. Returns null when the pump is
        /// inactive, Summary is absent or nIndex is past its end.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (Active == false) return null;

            if (Summary == null) return null;
            if (Summary.Length <= nIndex) return null;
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
        /// Numeric form used for the max-flow time. It gives 0 when Summary is absent or too short,
        /// and it does not check Active.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {

            if (Summary == null) return 0;
            if (Summary.Length <= nIndex) return 0;
            try
            {
                return Summary[nIndex];
            }
            catch
            {
                return 0;
            }
        }

        [Category("Summary: Hydraulic"), ReadOnly(true), DisplayName("Max Flow")]
        [JsonIgnore]
        public virtual string MaxFlow
        {
            get
            {
                var unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) unit = UnitInfos[0].Unit;
                return GetSummaryValue(0, 2, unit);
            }
        }

        [Category("Summary: Hydraulic"), ReadOnly(true), DisplayName("Max Flow Time")]
        [JsonIgnore]
        public virtual string MaxFlowTime
        {
            get
            {
                var t = GetSummaryValue(1);
                // Zero, which also comes back when Summary is missing, and negative times show as
                // null. Other values are turned into display text by SWMMModelInfo.GetSWMMTime.
                if (t <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(t);
            }
        }

        [Category("Summary: Hydraulic"), ReadOnly(true), Browsable(false), DisplayName("Max. Velocity")]
        [JsonIgnore]
        public virtual string MaxVelocity
        {
            get
            {
                var unit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetSummaryValue(2, 2, unit);
            }
        }
        #endregion  Summary: Hydraulic


        #region  Summary: Pumping
        /// <summary>
        /// Pumping summary values are stored directly on the object and serialized, unlike the
        /// Output and Summary views above.
        /// </summary>
        [Category("Summary: Pumping"), ReadOnly(true), DisplayName(@"% Utilized")]
        public double Utilized { get; set; }

        [Category("Summary: Pumping"), ReadOnly(true), DisplayName("Number of start-ups")]
        public int StartUps { get; set; }

        /// <summary>
        /// Raw total volume, hidden from the grid. TotalVolume shows it with a unit taken from
        /// UnitInfos entry 4 when that array is set, else from FlowUnit.
        /// </summary>
        [Browsable(false)]
        public double TotalV { get; set; }

        [Category("Summary: Pumping"), ReadOnly(true), DisplayName("Total Volume"), JsonIgnore]
        public virtual string TotalVolume
        {
            get
            {
                var unit = FlowUnit < 3 ? "ft3" : "m3";
                if (UnitInfos != null) unit = UnitInfos[4].Unit;
                return TotalV + (DisplayUnit ? " " + unit : "");
            }
        }

        [Category("Summary: Pumping"), ReadOnly(true), DisplayName(@"Power Usage (kw-hr)")]
        public double PowerUsage { get; set; }

        [Category("Summary: Pumping"), ReadOnly(true), DisplayName(@"% Time Below Pump Curve")]
        public double BelowCurve { get; set; }

        [Category("Summary: Pumping"), ReadOnly(true), DisplayName(@"% Time Above Pump Curve")]
        public double AboveCurve { get; set; }
        #endregion  Summary: Pumping
        #endregion  ILink

        #region  ----  ISWMMLink  ----

        #region  (ID)
        /// <summary>
        /// Controls the Output lookups and the string summary lookups: when it is false they return
        /// null, empty or 0. Defaults to true.
        /// </summary>
        [Category("(ID)"), ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;
        #endregion  (ID)

        #region  Summary: Steady State
        [Category("Summary: Steady State"), ReadOnly(true)]
        [DisplayName("Peak Flow")]
        [Description("Peak flow from steady state analysis.")]
        [JsonIgnore]
        public virtual string PeakFlow
        {
            get
            {
                var unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) unit = UnitInfos[0].Unit;
                // PFlow is shown whatever Active is, with the same flow-unit label as Flow.
                return PFlow + (DisplayUnit ? " " + unit : "");
            }
        }

        [Browsable(false)]
        public double PFlow { get; set; } = 0;
        #endregion  Summary: Steady State
        #endregion  ----  ISWMMLink  ----

        #region  ----  HEC-RAS  ----

            

        #endregion  ----  HEC-RAS  ----

        #region  ----  Other  ----

        /// <summary>
        /// Index into Output used by every output getter. A negative value makes them return null,
        /// empty or 0.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Optional unit labels that override the FlowUnit-based ones. When it is set, entries 0, 1
        /// and 4 are read, so it needs at least five entries.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        /// <summary>
        /// When false, every formatted value is returned as a bare number without its unit label.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;
        #endregion  ----  Other  ----

        #endregion  ----  Properties  ----

        #region  ----  Events  ----


        #endregion  ----  Events  ----

        #region  ----  Constructor  ----

        /// <summary>
        /// FlowUnit starts at 0, so labels begin feet-based and the flow label is the name of
        /// SWMMFlowUnit value 0.
        /// </summary>
        public Pump()
        {
            FlowUnit = 0;
        }
        #endregion  ----  Constructor  ----

        #region  ----  Methods  ----

        #region  ----  IUndoAble  ----


        #endregion  ----  IUndoAble  ----

        #endregion  ----  Methods  ----
    }
}
