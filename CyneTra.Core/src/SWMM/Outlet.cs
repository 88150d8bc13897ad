/*
 * Holds one outlet link of a SWMM network, with its end nodes, rating-curve settings and the
 * simulation results loaded for it, for the property grid and JSON. Results come from per-step
 * dictionaries in Output and a positional Summary array. Display properties choose a unit label
 * from FlowUnit or UnitInfos and format the value through GetOutputValue or GetSummaryValue.
 * TimeStep stays 0, and an inactive outlet shows null or empty values.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Outlet element
    /// </summary>
    public class Outlet : IAsset
    {
        /// <summary>
        /// Skipped by JSON and not set by the constructor, so it is null after deserialization
        /// until assigned.
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        /// <summary>
        /// Id of the outlet
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Outlet ID")]
        public string AssetId { get; set; }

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
        /// Defaults to -1; nothing in this class reads it.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Vertix values kept with the outlet; hidden from the grid but serialized, and virtual so
        /// subclasses can replace it.
        /// </summary>
        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        /// <summary>
        /// Per-step result dictionaries; only entry TimeStep is read. Keys after the first
        /// SWMM_Link_Output_Count entries are shown as quality constituents.
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Positional summary statistics: 0 max flow, 1 max flow time, 2 max velocity, 4 max depth,
        /// 14 net volume.
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Output time step index
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Values below 3 choose ft-based labels and 3 or more choose metric labels; flow labels
        /// use the SWMMFlowUnit name.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        /// <summary>
        /// When non-null, index 0 supplies the flow label and index 1 the volume label, so the
        /// array needs at least 2 entries.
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
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Reads Output[TimeStep][sParameter] directly. A missing key, a null sParameter or a null
        /// entry throws, and the catch turns all of these into null. The value is followed by a
        /// space and sUnit when DisplayUnit is true.
        /// </summary>
        public string? GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            if (!((TimeStep >= 0) && (Output != null))) return null;
            if (!(Output.Count > TimeStep)) return null;
            try
            {
                return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? $" {sUnit}" : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup as a number; every failure case gives 0.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active) return 0;
            if (!((TimeStep >= 0) && (Output != null))) return 0;
            if (!(Output.Count > TimeStep)) return 0;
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
        /// Node flag
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsNode => false;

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
        public bool IsLink => true;

        /// <summary>
        /// From node id
        /// </summary>
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("From")]
        [Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        public virtual string? FromNodeId { get; set; }

        /// <summary>
        /// To node id
        /// </summary>
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("To")]
        [Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        public virtual string? ToNodeId { get; set; }

        /// <summary>
        /// Inlet offset
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Inlet Offset")]
        [Description("Amount that the outlet is offset above the invert of its inlet node (ft or m).")]
        public double Offset { get; set; }

        /// <summary>
        /// Outlet type
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Rating Curve")]
        [Description("ID of a rating curve.")]
        public OutletRatingCurveType RatingCurveType { get; set; }

        /// <summary>
        /// Flap gate
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Flap Gate")]
        [Description("Wether a flap gate prevents reverse flow.")]
        public bool Gated { get; set; } = false;

        /// <summary>
        /// Tabular curve
        /// </summary>
        [Category("3: Tabular Curve")]
        [DisplayName("Curve ID")]
        public string? Curve { get; set; }

        /// <summary>
        /// Coefficient
        /// </summary>
        [Category("4: Functional Curve")]
        [DisplayName("Coefficient")]
        public double Coefficient { get; set; }

        /// <summary>
        /// Exponent
        /// </summary>
        [Category("4: Functional Curve")]
        [DisplayName("Exponent")]
        public double Exponent { get; set; }

        /// <summary>
        /// FlowUnit 0 starts the outlet with the ft-based label set.
        /// </summary>
        public Outlet()
        {
            this.FlowUnit = 0;
        }

        /// <summary>
        /// Output properties are skipped by JSON and recomputed from Output on each read.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Flow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Depth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Depth", 2, sUnit);
            }
        }

        /// <summary>
        /// Velocity has no UnitInfos override; it is always ft/s or m/s.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Velocity
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetOutputValue("Velocity", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Volume
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft3" : "m3";
                // Volume takes UnitInfos[1], while the outfall uses index 2.
                if (UnitInfos != null) sUnit = UnitInfos[1].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Capacity
        {
            get
            {
                // With an empty unit and DisplayUnit true, the text ends in a bare trailing space,
                // as in "0.75 ".
                string sUnit = "";
                return GetOutputValue("Capacity", 2, sUnit);
            }
        }

        /// <summary>
        /// Joins every entry past SWMM_Link_Output_Count as space-separated "key: value" pairs
        /// rounded to 2 decimals. It returns "" when the outlet is inactive, results are missing,
        /// there are no extra entries, or an exception occurs.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? Quality
        {
            get
            {
                if (!Active) return "";
                if (!((TimeStep >= 0) && (Output != null))) return "";
                if (!(Output.Count > TimeStep)) return "";
                var dicOutput = Output[TimeStep];
                if (dicOutput == null) return "";
                if (dicOutput.Count <= SWMMModelInfo.SWMM_Link_Output_Count) return "";
                try
                {
                    string sText = "";
                    List<string> keys = dicOutput.Keys.ToList();
                    for (int i = SWMMModelInfo.SWMM_Link_Output_Count; i < dicOutput.Count; i++)
                    {
                        string key = keys[i];
                        // The first pair is written without a leading space; each later pair is
                        // prefixed with one.
                        if (string.IsNullOrEmpty(sText)) sText = key + ": " + Math.Round(dicOutput[key], 2).ToString();
                        else sText += " " + key + ": " + Math.Round(dicOutput[key], 2).ToString();
                    }
                    return sText;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns null when the outlet is inactive or Summary is null or too short. A negative
        /// index throws inside the try and is caught as null.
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
        /// Ignores Active, unlike the string form; every failure case returns 0.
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

        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Max Flow")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Max Flow Time")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxFlowTime
        {
            get
            {
                // Index 1 holds the time; 0 or less shows nothing, otherwise
                // SWMMModelInfo.GetSWMMTime formats it.
                double fValue = GetSummaryValue(1);
                if (fValue <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(fValue);
            }
        }

        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Velocity")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxVelocity
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetSummaryValue(2, 2, sUnit);
            }
        }

        /// <summary>
        /// Reads index 4; index 3 is not read by any property here.
        /// </summary>
        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Water Depth")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? MaxDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(4, 2, sUnit);
            }
        }

        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Net Volume")]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string? NetVolume
        {
            get
            {
                // Net volume at index 14 has no UnitInfos override and uses "Mltrs" for metric
                // flow units.
                string sUnit = FlowUnit < 3 ? "Mgal" : "Mltrs";
                return GetSummaryValue(14, 2, sUnit);
            }
        }


        /// <summary>
        /// Defaults to true and is serialized; when false, both string formatters omit the unit
        /// suffix.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;
    }
}
