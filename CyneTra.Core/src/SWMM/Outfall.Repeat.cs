/*
 * Models an outfall node of a SWMM network for a property grid and for JSON storage. Its input
 * fields are editable and serialized, while its result properties read simulation values that are
 * held only in memory. Per-step results live in Output, one dictionary of named values per time
 * step, which TimeStep indexes. Run statistics live in the flat Summary array and are read by
 * position. Each result getter picks a unit label from FlowUnit, swaps in an entry of UnitInfos
 * when that array is set, and passes it to GetOutputValue or GetSummaryValue, which append it only
 * while DisplayUnit is true.
 */
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using CyneTra.Core.Info;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Common;

namespace CyneTra.Core.SWMM
{
    public class Outfall : IAsset
    {
        [Browsable(false), JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        [Category("(ID)")]
        [ReadOnly(true), DisplayName("Outfall ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        /// <summary>
        /// One entry per reported time step, each mapping a result name such as Depth or Head to
        /// its value. It is not serialized, so after a load it stays empty until results are
        /// assigned again.
        /// </summary>
        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Run statistics are read by fixed position; the Summary region reads positions 0 to 14,
        /// and an array too short for a position makes that getter return null or 0.
        /// </summary>
        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Selects the unit labels for the result getters: codes below 3 give ft, ft3 and Mgal,
        /// other codes give m, m3 and ML. The flow labels come from casting the same value to
        /// SWMMFlowUnit.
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

        #region Functions

        /// <summary>
        /// Builds the display text of one step result. It returns null when the outfall is
        /// inactive, when TimeStep falls outside Output, or when the lookup throws, for example on
        /// a missing key or a null step dictionary. The value uses default float formatting, so
        /// 1.5f with unit ft gives "1.5 ft", or "1.5" when DisplayUnit is false.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
            {
                return null;
            }
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
            {
                return null;
            }
            try
            {
                return ($"{Output[TimeStep][sParameter]}" + (DisplayUnit ? " " + sUnit : ""));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Numeric form with the same guards, returning 0 where the text form returns null, so a
        /// missing value and a stored zero both read as 0.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active)
            {
                return 0.00;
            }
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
            {
                return 0.00;
            }
            try
            {
                return Output[TimeStep][sParameter];
            }
            catch
            {
                return 0.00;
            }
        }

        #endregion

        #region INetwork Properties

        /// <summary>
        /// IsNode is the only kind flag that is true, which places the outfall among node assets.
        /// </summary>
        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public bool IsNode { get => true; }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public bool IsArea { get => false; }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public bool IsLink { get => false; }

        #endregion

        [Category("1: Geometry"), ReadOnly(true)]
        public double X { get; set; }

        [Category("1: Geometry"), ReadOnly(true)]
        public double Y { get; set; }

        /// <summary>
        /// Alias of Elevation that is hidden from the grid and left out of JSON, so the elevation
        /// is stored only once, under Elevation.
        /// </summary>
        [Category("2: Hydraulic"), DisplayName("Rim El.")]
        [Description("Ground elevation of the outfall (ft or m).")]
        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public double RimElv { get => Elevation; set => Elevation = value; }

        [Category("2: Hydraulic"), DisplayName("Invert El.")]
        [Description("The outfall’s invert elevation (ft or m).")]
        public double Elevation { get; set; }

        [Category("2: Hydraulic"), DisplayName("Type")]
        public OutfallType Type { get; set; }

        [Category("2: Hydraulic"), DisplayName("Fixed Stage")]
        [Description("Elevation of a fixed stage outfall (ft or m).")]
        public double Stage { get; set; }

        [Category("2: Hydraulic"), DisplayName("Tidal Curve ID")]
        [Description("ID of a curve containing tidal height (i.e., outfall stage) v. hour of day over a complete tidal cycle.")]
        public string TidalCurve { get; set; }

        [Category("2: Hydraulic"), DisplayName("Time Series")]
        [Description("ID of a time series that describes how outfall stage varies with time.")]
        public string TimeSeries { get; set; }

        [Category("2: Hydraulic"), DisplayName("Tide Gate")]
        [Description("Whether a tide gate is present that prevents backflow.")]
        public bool Gated { get; set; } = false;

        [Category("2: Hydraulic"), DisplayName("Route To")]
        [Description("Optional ID of a subcatchment that receives the outfall's discharge. The default is not to route the outfall’s discharge.")]
        public string RouteTo { get; set; }

        [Category("3: Inflows")]
        public Inflow Inflows { get; set; }

        [Category("4: Treatment")]
        public Treatment Treatment { get; set; }

        /// <summary>
        /// The result getters below are JsonIgnore and ReadOnly, so they only reflect the current
        /// step of Output and are never persisted.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string Depth
        {
            get
            {
                // With FlowUnit 0, the constructor default, this gives ft.
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetOutputValue("Depth", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string Head
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetOutputValue("Head", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true), Newtonsoft.Json.JsonIgnore, Description("Volume of stored and ponded water.")]
        public virtual string Volume
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft3" : "m3");
                // A set UnitInfos takes precedence over the built-in label; the volume unit comes
                // from slot 2, while the flow getters use slot 0.
                if (UnitInfos != null) sUnit = UnitInfos[2].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        [Category("Output"), DisplayName("Lateral Inflow"), ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string LateralInflow
        {
            get
            {
                // The flow label is the lower-case SWMMFlowUnit name of FlowUnit, unless UnitInfos
                // slot 0 overrides it.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Lateral Inflow", 2, sUnit);
            }
        }

        [Category("Output"), DisplayName("Total Inflow"), ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string TotalInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Total Inflow", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string Flooding
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flooding", 2, sUnit);
            }
        }

        /// <summary>
        /// Lists every extra result of the current step as "key: value" pairs joined by single
        /// spaces, or returns an empty string when there are none.
        /// </summary>
        [Category("Output"), ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string Quality
        {
            get
            {
                if (!Active)
                {
                    return "";
                }
                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                {
                    return "";
                }
                var oDictOutput = Output[TimeStep];
                // Quality entries come after the first SWMM_Node_Output_Count keys of the step
                // dictionary, so a dictionary with no more entries than that has nothing to list.
                if (oDictOutput == null || oDictOutput.Count <= SWMMModelInfo.SWMM_Node_Output_Count)
                {
                    return "";
                }

                try
                {
                    String sQuality = "";
                    // Keys are taken by their position in the dictionary's enumeration order,
                    // starting after the fixed node outputs. Example: two extra keys K1 = 1.2345
                    // and K2 = 0.5 give "K1: 1.23 K2: 0.5".
                    List<string> sKeys = oDictOutput.Keys.ToList();
                    for (int i = SWMMModelInfo.SWMM_Node_Output_Count; i < oDictOutput.Count; i ++)
                    {
                        var sKey = sKeys[i];
                        // The first pair gets no leading space and each later pair is prefixed
                        // with one.
                        if (string.IsNullOrEmpty(sQuality))
                            sQuality = sKey + ": " + Math.Round((double)(oDictOutput[sKey]),2).ToString();
                        else
                            sQuality = sQuality + " " + sKey + ": " + Math.Round((double)(oDictOutput[sKey]), 2).ToString();
                    }
                    return sQuality;
                }
                catch
                {
                    // Any failure while building the text yields an empty string rather than a
                    // partial list.
                    return "";
                }
            }
        }

        #region Summary

        /// <summary>
        /// Formats Summary[nIndex] with the unit suffix when DisplayUnit is set. It returns null
        /// when inactive, when the array is missing or too short, or when a negative index throws
        /// inside the try.
        /// </summary>
        string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
            {
                return null;
            }
            if (Summary == null || Summary.Length <= nIndex)
            {
                return null;
            }
            try
            {
                return ($"{Summary[nIndex]}" + (DisplayUnit ? " " + sUnit : ""));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Raw numeric read used by the time getters. Unlike the text overload it does not check
        /// Active, and it returns 0 for a missing array, for an index past the end, or for a
        /// negative index.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex)
            {
                return 0;
            }
            try
            {
                return (Summary[nIndex]);
            }
            catch
            {
                return 0;
            }
        }

        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Average Depth"), Newtonsoft.Json.JsonIgnore]
        public virtual string AvgDepth
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Max. Depth"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxDepth
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetSummaryValue(1, 2, sUnit);
            }
        }

        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Max Depth Time"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxDepthTime
        {
            get
            {
                // Position 3 holds the time of maximum depth; zero or less is shown as null rather
                // than being passed to SWMMModelInfo.GetSWMMTime.
                var dTime = GetSummaryValue(3);
                if (dTime <= 0)
                    return null;
                return SWMMModelInfo.GetSWMMTime(dTime);
            }
        }

        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Max. HGL"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxHead
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                // Maximum head is read from position 2, between average depth at 0 and the depth
                // time at 3, so positions do not follow display order.
                return GetSummaryValue(2, 2, sUnit);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Max Lateral Flow"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxLatInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(4, 2, sUnit);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Max Inflow"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxTotalInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(5, 2, sUnit);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Max Inflow Time"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxInfolowTime
        {
            get
            {
                var dTime = GetSummaryValue(6);
                if (dTime <= 0)
                    return null;
                return SWMMModelInfo.GetSWMMTime(dTime);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Lateral Inflow Vol"), Newtonsoft.Json.JsonIgnore]
        public virtual string LatInflowVol
        {
            get
            {
                // Volume totals use Mgal or ML by FlowUnit, or UnitInfos slot 4 when set, and pass
                // 4 as the decimal count.
                string sUnit = (FlowUnit < 3 ? "Mgal" : "ML");
                if (UnitInfos != null) sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(7, 4, sUnit);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Total Inflow Vol"), Newtonsoft.Json.JsonIgnore]
        public virtual string TotalInflowVol
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "Mgal" : "ML");
                if (UnitInfos != null) sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(8, 4, sUnit);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Flow Balance Err"), Newtonsoft.Json.JsonIgnore]
        public virtual string BalanceErr
        {
            get
            {
                // The balance error is a percentage, so its label is fixed regardless of FlowUnit.
                var sUnit = "%";
                return GetSummaryValue(9, 4, sUnit);
            }
        }

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Hours Flooded"), Newtonsoft.Json.JsonIgnore]
        public virtual string FloodedHr
        {
            get
            {
                var sUnit = "hrs";
                return GetSummaryValue(10, 2, sUnit);
            }
        }

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Max. Flooding"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxFlooding
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(11, 2, sUnit);
            }
        }

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Max Flooding Time"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxFloodingTime
        {
            get
            {
                var dTime = GetSummaryValue(12);
                if (dTime <= 0)
                    return null;
                return SWMMModelInfo.GetSWMMTime(dTime);
            }
        }

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Total Flood Vol"), Newtonsoft.Json.JsonIgnore]
        public virtual string TotalFloodVol
        {
            get
            {
                // Flood volume takes its override from UnitInfos slot 3, not slot 4 like the
                // inflow volumes.
                string sUnit = (FlowUnit < 3 ? "Mgal" : "ML");
                if (UnitInfos != null) sUnit = UnitInfos[3].Unit;
                return GetSummaryValue(13, 3, sUnit);
            }
        }

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Max Ponded Depth"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxPondDepth
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetSummaryValue(14, 3, sUnit);
            }
        }

        #endregion

        /// <summary>
        /// When false, the text getters built on GetOutputValue and GetSummaryValue return null and
        /// Quality returns an empty string. The time getters use the numeric GetSummaryValue, which
        /// ignores Active, so they can still show times.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true), DisplayName("Active")]
        public bool Active { get; set; } = true;


        /// <summary>
        /// Stays -1 until an index is assigned.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Index into Output for every step result; a value below 0, or at or past Output.Count,
        /// makes those getters return null, 0 or an empty string.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Optional unit overrides read by fixed slot: 0, 2, 3 and 4 in this class. If the array is
        /// set but too short for a slot, the getter that reads that slot throws, because the read
        /// sits outside any try.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        /// <summary>
        /// Controls whether formatted results carry a trailing space and unit label.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        /// <summary>
        /// FlowUnit 0 selects ft labels, and the SWMMFlowUnit member with value 0, until
        /// SetFlowUnit is called.
        /// </summary>
        public Outfall()
        {
            FlowUnit = 0;
        }

    }
}
