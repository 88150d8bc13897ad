/*
 * Holds one outfall node of a SWMM network for the editor's property grid and JSON, together with
 * the simulation results loaded for it. Results arrive as per-step dictionaries in Output and as a
 * positional array in Summary. Each read-only display property picks a key or index and a unit
 * label from FlowUnit or UnitInfos, then formats the value through GetOutputValue or
 * GetSummaryValue. Output, Summary, FlowUnit, UnitInfos and DisplayUnit must be set before the
 * grid reads those properties. TimeStep stays 0, so reads always go to Output[0], and an inactive
 * outfall shows null or empty values.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using System.ComponentModel;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Outfall element
    /// </summary>
    public class Outfall : IAsset
    {
        /// <summary>
        /// Hidden from the grid and skipped by JSON, and the constructor does not set it, so a
        /// deserialized outfall has it null until code assigns it.
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        /// <summary>
        /// Id of the outfall
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Outfall ID")]
        public string AssetId { get; set; }

        /// <summary>
        /// Free-text fields that stay editable in the grid, unlike the read-only AssetId.
        /// </summary>
        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        ///Active flag
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// Defaults to -1 until assigned; nothing in this class reads it.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Each entry maps result names such as "Depth" or "Head" to the values for one step, and
        /// only entry TimeStep is read. Quality treats every key after the first
        /// SWMM_Node_Output_Count entries as a constituent, so the order in which entries are added
        /// matters.
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Positional summary statistics whose meaning is fixed only by the properties below: 0
        /// average depth, 1 max depth, 2 max head, 3 max depth time, 4 to 9 inflow figures, 10 to
        /// 14 flooding figures.
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Index into Output; SetTimeStep always resets it to 0. It is serialized even though it is
        /// hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Chooses the unit labels. Values below 3 give ft, ft3 and Mgal; 3 and above give m, m3
        /// and ML. Flow labels use the SWMMFlowUnit name instead. For example, FlowUnit 4 labels
        /// Depth as "m".
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        /// <summary>
        /// When non-null, this overrides the FlowUnit labels: index 0 for flow rates, 2 for volume,
        /// 3 for flood volume and 4 for inflow volumes. The array must be at least 5 long, because
        /// these reads are outside any try block.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        /// <summary>
        /// Set output time step index
        /// </summary>
        /// <param name="nTimeStep"></param>
        public void SetTimeStep(int nTimeStep)
        {
            // Output holds only the loaded period (the callers read one step into Output[0] before
            // calling this), so every step shows Output[0].
            this.TimeStep = 0;
        }

        /// <summary>
        /// Set flow unit
        /// </summary>
        /// <param name="nFlowUnit">flow unit value</param>
        public void SetFlowUnit(int nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }

        /// <summary>
        /// Set display unit or not
        /// </summary>
        /// <param name="displayUnit"></param>
        public void SetDisplayUnit(bool displayUnit)
        {
            // DisplayUnit is declared at the end of the class; when it is false, both string
            // formatters drop the unit suffix.
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Returns the value of sParameter at TimeStep as text, followed by a space and sUnit when
        /// DisplayUnit is true. The float uses its default current-culture ToString, so 1.5 with
        /// "ft" gives "1.5 ft". Each failure case returns null.
        /// </summary>
        public string? GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            // Checked first because TryGetValue throws on a null key.
            if (sParameter == null) return null;
            // Together with the next check, this keeps Output[TimeStep] in range before indexing.
            if (!((TimeStep >= 0) && (Output != null))) return null;
            if (!(Output.Count > TimeStep)) return null;
            var dicOutput = Output[TimeStep];
            if (dicOutput == null) return null;
            // A missing key falls through to null rather than throwing, so a result absent from
            // this run just shows blank.
            if (dicOutput.TryGetValue(sParameter, out float fValue)) { return fValue.ToString() + (DisplayUnit ? $" {sUnit}" : ""); }
            return null;
        }

        /// <summary>
        /// Numeric form of the lookup. Every failure gives 0, so a missing value cannot be told
        /// from a real zero.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active) return 0;
            if (sParameter == null) return 0;
            if (!((TimeStep >= 0) && (Output != null))) return 0;
            if (!(Output.Count > TimeStep)) return 0;
            var dicOutput = Output[TimeStep];
            if (dicOutput == null) return 0;
            if (dicOutput.TryGetValue(sParameter, out float fValue)) { return fValue; }
            return 0;
        }

        /// <summary>
        /// Node flag
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsNode => true;

        /// <summary>
        /// Area flag
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsArea => false;

        /// <summary>
        /// Link flag
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsLink => false;

        /// <summary>
        /// x coordinate position
        /// </summary>
        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double X { get; set; }

        /// <summary>
        /// y coordinate position
        /// </summary>
        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double Y { get; set; }

        /// <summary>
        /// Rim elevation
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Rim El.")]
        [Description("Ground elevation of the outfall (ft or m).")]
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public double RimElv { get => Elevation; set => Elevation = value; }

        /// <summary>
        /// Invert elevation
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Invert El.")]
        [Description("The outfall’s invert elevation (ft or m).")]
        public double Elevation { get; set; }

        /// <summary>
        /// Outfall type
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Type")]
        public OutfallType Type { get; set; }

        /// <summary>
        /// Fixed stage elevation
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Fixed Stage")]
        [Description("Elevation of a fixed stage outfall (ft or m).")]
        public double Stage { get; set; }

        /// <summary>
        /// Tidal curve
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Tidal Curve ID")]
        [Description("ID of a curve containing tidal height (i.e., outfall stage) v. hour of day over a complete tidal cycle.")]
        public string TidalCurve { get; set; }

        /// <summary>
        /// Time series
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Time Series")]
        [Description("ID of a time series that describes how outfall stage varies with time.")]
        public string TimeSeries { get; set; }

        /// <summary>
        /// Tide gate
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Tide Gate")]
        [Description("Whether a tide gate is present that prevents backflow.")]
        public bool Gated { get; set; } = false;

        /// <summary>
        /// Route to subcatchment
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Route To")]
        [Description("Optional ID of a subcatchment that receives the outfall's discharge. The default is not to route the outfall’s discharge.")]
        public string? RouteTo { get; set; }

        /// <summary>
        /// Both may be null; unlike the output properties, they are serialized.
        /// </summary>
        [Category("3: Inflows")]
        public Inflow? Inflows { get; set; }

        [Category("4: Treatment")]
        public Treatment? Treatment { get; set; }

        /// <summary>
        /// Sets FlowUnit to 0, which is below 3, so labels start with the ft/ft3/Mgal set until
        /// SetFlowUnit is called.
        /// </summary>
        public Outfall()
        {
            this.FlowUnit = 0;
        }

        /// <summary>
        /// The output properties are excluded from JSON and recomputed from Output on every read.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Depth
        {
            get
            {
                // Depth takes no UnitInfos override, so it is always labelled ft or m.
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Depth", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Head
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Head", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [Description("Volume of stored and ponded water.")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Volume
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft3" : "m3";
                // Volume uses UnitInfos[2], not [0] like the flow rates.
                if (UnitInfos != null) sUnit = UnitInfos[2].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("Lateral Inflow")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? LateralInflow
        {
            get
            {
                // The label is the SWMMFlowUnit member name lowercased. If FlowUnit has no
                // matching member, the enum prints its number instead.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Lateral Inflow", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("Total Inflow")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? TotalInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Total Inflow", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Flooding
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flooding", 2, sUnit);
            }
        }

        /// <summary>
        /// Joins every entry past the fixed node results as "key: value" pairs separated by single
        /// spaces, rounded to 2 decimals. For example, extra entries TSS=12.345 and Lead=0.5 give
        /// "TSS: 12.35 Lead: 0.5".
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Quality
        {
            get
            {
                // Unlike GetOutputValue, each failure here yields an empty string rather than
                // null.
                if (!Active) return "";
                if (!((TimeStep >= 0) && (Output != null))) return "";
                if (!(Output.Count > TimeStep)) return "";
                var dicOutput = Output[TimeStep];
                if (dicOutput == null) return "";
                // With no entries beyond the fixed node results, there are no constituents to
                // show.
                if (dicOutput.Count <= SWMMModelInfo.SWMM_Node_Output_Count) return "";
                try
                {
                    string sText = "";
                    // The keys are copied to a list so they can be reached by position, because
                    // the split between fixed results and constituents is positional.
                    List<string> keys = dicOutput.Keys.ToList();
                    for (int i = SWMMModelInfo.SWMM_Node_Output_Count; i < dicOutput.Count; i++)
                    {
                        string key = keys[i];
                        // The first pair gets no leading separator; later pairs are prefixed with
                        // a space.
                        if (string.IsNullOrEmpty(sText)) sText = key + ": " + Math.Round(dicOutput[key], 2).ToString();
                        else sText += " " + key + ": " + Math.Round(dicOutput[key], 2).ToString();
                    }
                    return sText;
                }
                catch
                {
                    // Any exception while building the text shows as blank instead of reaching the
                    // grid.
                    return "";
                }
            }
        }

        /// <summary>
        /// Output holds this key only when the soil storage method produced it; otherwise the
        /// lookup returns null.
        /// </summary>
        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("Rainfall I&I")]
        [Description("Only available for soil storage method.")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? RainII
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Rainfall I&I", 2, sUnit);
            }
        }

        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("GW I&I")]
        [Description("Only available for soil storage method.")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? GWII
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("GW I&I", 2, sUnit);
            }
        }

        /// <summary>
        /// Formats Summary[nIndex] with a unit suffix, or returns null when the outfall is inactive
        /// or Summary is null or too short. A negative index passes the length check, throws in the
        /// indexer, and is caught as null.
        /// </summary>
        private string? GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            if (Summary == null) return null;
            if (!(Summary.Length > nIndex)) return null;
            try
            {
                return Summary[nIndex].ToString() + (DisplayUnit ? $" {sUnit}" : ""); ;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the string form, this ignores Active, so an inactive outfall still yields its
        /// summary numbers. A missing array, a short array or a negative index gives 0.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null) return 0;
            if (!(Summary.Length > nIndex)) return 0;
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
        /// Summary index 0 is average depth.
        /// </summary>
        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Average Depth")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? AvgDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Max. Depth")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(1, 2, sUnit);
            }
        }

        /// <summary>
        /// Reads index 3 through the numeric overload.
        /// </summary>
        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Max Depth Time")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxDepthTime
        {
            get
            {
                double fValue = GetSummaryValue(3);
                // A time of 0 or less counts as no time, so nothing is shown; positive values are
                // converted by SWMMModelInfo.GetSWMMTime.
                if (fValue <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(fValue);
            }
        }

        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Max. HGL")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxHead
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(2, 2, sUnit);
            }
        }



        /// <summary>
        /// Indices 4 and 5 are peak lateral and total inflow, both labelled with the flow-rate
        /// unit.
        /// </summary>
        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Max Lateral Flow")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxLatInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(4, 2, sUnit);
            }
        }

        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Max Inflow")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxTotalInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(5, 2, sUnit);
            }
        }

        /// <summary>
        /// Index 6 is handled like MaxDepthTime: null when not positive.
        /// </summary>
        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Max Inflow Time")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxInfolowTime
        {
            get
            {
                double fValue = GetSummaryValue(6);
                if (fValue <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(fValue);
            }
        }

        /// <summary>
        /// Inflow volumes, at indices 7 and 8, use UnitInfos[4] and pass 4 decimals.
        /// </summary>
        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Lateral Inflow Vol")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? LatInflowVol
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null) sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(7, 4, sUnit);
            }
        }

        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Total Inflow Vol")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? TotalInflowVol
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null) sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(8, 4, sUnit);
            }
        }

        /// <summary>
        /// Index 9 is always labelled "%", whatever FlowUnit is.
        /// </summary>
        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Flow Balance Err")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? BalanceErr
        {
            get
            {
                string sUnit = "%";
                return GetSummaryValue(9, 4, sUnit);
            }
        }

        /// <summary>
        /// Index 10 is always labelled "hrs".
        /// </summary>
        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Hours Flooded")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? FloodedHr
        {
            get
            {
                string sUnit = "hrs";
                return GetSummaryValue(10, 2, sUnit);
            }
        }

        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Max. Flooding")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxFlooding
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(11, 2, sUnit);
            }
        }

        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Max Flooding Time")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxFloodingTime
        {
            get
            {
                double fValue = GetSummaryValue(12);
                if (fValue <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(fValue);
            }
        }

        /// <summary>
        /// Flood volume uses UnitInfos[3], while the inflow volumes use [4].
        /// </summary>
        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Total Flood Vol")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? TotalFloodVol
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null) sUnit = UnitInfos[3].Unit;
                return GetSummaryValue(13, 3, sUnit);
            }
        }

        /// <summary>
        /// Index 14 is the last summary entry this class reads; an array of 15 or more covers every
        /// summary property.
        /// </summary>
        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Max Ponded Depth")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxPondDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(14, 3, sUnit);
            }
        }

        /// <summary>
        /// Defaults to true and is serialized but hidden. It is read by both string formatters, so
        /// changing it affects every output and summary label at once.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;
    }
}
