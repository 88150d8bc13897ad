/*
 * Models a reservoir node whose head is fixed, holding its hydraulic and water-quality inputs
 * together with simulation results, and turning those results into read-only display strings for a
 * property grid. Per-time-step results live in Output, a list of parameter-to-value maps indexed
 * by TimeStep. GetOutputValue reads the current step, and Flow, Head, Pressure and Quality add
 * units chosen from FlowUnit, PUnit, UnitInfos and DisplayUnit. The Summary array feeds the
 * net-flow statistics, and the MSX and surge properties present further result sets, with surge
 * pressures computed from heads by GetPressure. Callers set TimeStep, the units and the result
 * collections before reading the display properties.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// Represents a reservoir, which is a node that represents an infinite source or sink for flow, i.e. it has a total hydraulic head that cannot be changed .
    /// </summary>
    [Serializable]
    public class Reservoir : INode
    {
        #region NodeData

        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        /// <summary>
        /// key
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        [JsonIgnore]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// ID of this reservoir
        /// </summary>
        [StringLength(64)]
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Reservoir ID")]
        public string AssetId { get; set; }

        /// <summary>
        /// Unlike AssetId this has no ReadOnly attribute, so the property grid lets the user edit
        /// it.
        /// </summary>
        [Category("(ID)")]
        public string Description { get; set; }

        [Browsable(false)]
        public int NetworkIndex { get; set; }

        /// <summary>
        /// X-coordinate of this node.
        /// </summary>
        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double X { get; set; }

        /// <summary>
        /// Y-coordinate of this node.
        /// </summary>
        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double Y { get; set; }

        /// <summary>
        /// Holds one dictionary per time step, keyed by parameter names such as "Flow", "Head",
        /// "Pressure" and "Quality". It carries no JsonIgnore, so results are serialized with the
        /// reservoir, whereas Summary is not.
        /// </summary>
        [Browsable(false)]
        public List<Dictionary<string,float>> Output { get; set; }
        
        /// <summary>
        /// Read only through GetSummaryValue: slots 0 and 1 feed the min and max net flow, and slot
        /// 8 feeds the average.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// GetPressure subtracts this value from a head to get a pressure.
        /// </summary>
        [Category("2: Hydraulic")]
        [Description("Hydraulic head of water in the reservoir (ft or m).")]
        public virtual float Elevation { get; set; }

        /// <summary>
        /// pattern assigned to this reservoir
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Head Pattern ID")]
        [Description("ID of a time pattern used to model time variation in the reservoir head. Useful when the reservoir represents a tie-in to another system whose pressure varies over time.")]
        public virtual string HeadPatternId { get; set; }

        [Category("3: Water Quality")]
        [DisplayName("Init. Quality")]
        [Description("Water quality level in the reservoir at the start of the simulation.")]
        public virtual double? InitQuality { get; set; }

        [Category("3: Water Quality")]
        [DisplayName("Source Type")]
        [Description("A modifier for Source Quality in the Water Quality Simulation Model to indicate that it's value is a Concentration, a Mass booster, a SetPoint, or a FlowPaced.")]
        public virtual SourceType? SourceType { get; set; }

        [Category("3: Water Quality")]
        [DisplayName("Source Quality")]
        [Description("Quality of any water entering the network at this location.")]
        public virtual double? SourceQuality { get; set; }

        [Category("3: Water Quality")]
        [DisplayName("Source Pattern")]
        [Description("The ID of the time pattern used to characterize time variation in Water Quality.")]
        public virtual string SourcePatternId { get; set; }

        /// <summary>
        /// Selects the head unit: enum values below 5 give "ft" and all others give "m". Its
        /// lower-case name is also the default flow unit text.
        /// </summary>
        [Browsable(false)]
        public FlowUnit FlowUnit { get; set; }

        public void SetTimeStep(int nTimeStep)
        {
            TimeStep = 0;
        }

        public void SetFlowUnit(FlowUnit nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }

        /// <summary>
        /// Controls whether a unit suffix is added to every formatted output and surge string.
        /// </summary>
        public void SetDisplayUnit(bool displayUnit)
        {
            DisplayUnit = displayUnit;
        }

        [Browsable(false)]
        public PressureUnit PUnit { get; set; }

        public void SetPressureUnit(PressureUnit nPressureUnit)
        {
            PUnit = nPressureUnit;
        }

        /// <summary>
        /// Returns null when the node is inactive, TimeStep is negative or past the end of Output,
        /// Output is null, or the current step has no entry for sParameter (the lookup exception is
        /// caught). The value is appended with " " + sUnit only when DisplayUnit is true, so an
        /// empty unit still leaves a trailing space.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;
            if (TimeStep < 0 || Output == null || !(Output.Count > TimeStep))
                return null;
            try
            {
                return Output[this.TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Has the same guards as the string overload but returns 0 in each failure case, so a
        /// missing value cannot be told apart from a real zero.
        /// </summary>
        public float GetOutputValue(string sParameter)
        {
            if (!Active)
                return 0;
            if (TimeStep < 0 || Output == null || !(Output.Count > TimeStep))
                return 0;

            try
            {
                return Output[this.TimeStep][sParameter];
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Net inflow (outflow is negative) to this node 
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [DisplayName("Net Flow")]
        [JsonIgnore]
        public virtual string Flow
        {
            get
            {
                // The default unit is the enum name in lower case, for example GPM gives "gpm";
                // when UnitInfos is set, the first entry's Unit overrides it.
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, sUnit);
            }
        }
        
        /// <summary>
        /// Hydraulic head (pressure head + elevation) at this node.
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Head
        {
            get
            {
                // Uses the same enum-below-5 split as the surge head strings, so head units agree
                // across the grid.
                string sUnit = (int)(FlowUnit) < 5 ? "ft" : "m";
                return GetOutputValue("Head", 2, sUnit);
            }
        }

        /// <summary>
        /// Pressure at this node
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Pressure
        {
            get
            {
                // The pressure unit text is the PUnit enum name exactly as declared, with no case
                // change.
                string sUnit = PUnit.ToString();
                return GetOutputValue("Pressure", 2, sUnit); 
            }
        }
        
        /// <summary>
        /// Quality at this node (constituent concentration, age or percent).
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                // When trace results exist they replace the plain quality value. Each pair is
                // rounded to 2 places and the pairs are joined by spaces, for example {A: 40.123,
                // B: 59.877} gives "A: 40.12% B: 59.88%" when DisplayUnit is true.
                if (TraceOutput != null && TraceOutput.Count > 0)
                {
                    string s = "";
                    foreach(var pTrace in TraceOutput)
                    {
                        string sTrace = pTrace.Key + ": " + Math.Round(pTrace.Value,2).ToString()+ (DisplayUnit ? "%" : "");
                        if(string.IsNullOrEmpty(s))
                        {
                            s = sTrace;
                        }
                        else
                        {
                            s = s + " " + sTrace;
                        }
                    }
                    return s;
                }
                else
                {
                    // Passes an empty unit, so with DisplayUnit on the text ends in a lone space.
                    return GetOutputValue("Quality", 2, "");
                }
            }
        }

        /// <summary>
        /// Returns 0 when Summary is null or nIndex is at or past its length. A negative index
        /// throws inside the try and also yields 0.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || !(Summary.Length > nIndex))
                return 0d;
            try
            {
                return Summary[nIndex];
            }
            catch
            {
                return 0d;
            }
        }

        /// <summary>
        /// Minimum Net Flow value
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Net Flow")]
        [JsonIgnore]
        public virtual string MinNetFlow 
        { 
            get 
            {
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;

                // Compares magnitudes only. For slot values -30 and 12 the minimum shown is 12,
                // and MaxNetFlow would show 30. The values are not rounded before formatting.
                double d1 = Math.Abs(GetSummaryValue(0));
                double d2 = Math.Abs(GetSummaryValue(1));

                if (d2 < d1)
                    d1 = d2;
                return d1.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        /// <summary>
        /// Maximum Net Flow value
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Net Flow")]
        [JsonIgnore]
        public virtual string MaxNetFlow
        {
            get
            {
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;

                double d1 = Math.Abs(GetSummaryValue(0));
                double d2 = Math.Abs(GetSummaryValue(1));

                if (d2 > d1)
                    d1 = d2;
                return d1.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        /// <summary>
        /// Average Net Flow value
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Net Flow")]
        [JsonIgnore]
        public virtual string AvgNetFlow
        {
            get
            {
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                // Shows the absolute value of slot 8, so a negative average appears positive.
                double d1 = Math.Abs(GetSummaryValue(8));
                return d1.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        #endregion

        #region MSX_INFORMATION

        /// <summary>
        /// Only the first entry of this list is ever read, by GetMSXResults and MsxOutput.
        /// </summary>
        [Category("6: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public List<Dictionary<string, double>> MsxResults { get; set; }

        /// <summary>
        /// Returns null for a null or empty list; otherwise it returns the first dictionary itself,
        /// not a copy made here.
        /// </summary>
        public Dictionary<string, double> GetMSXResults()
        {
            if (MsxResults == null || MsxResults.Count < 1)
                return null;
            return MsxResults[0];
        }

        [Category("6: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX  Output")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Editor.DictionaryPropertyGridAdapter MsxOutput
        {
            get
            {
                if (MsxResults == null || MsxResults.Count < 1)
                    return null;
                // A new adapter is built on each read, wrapping the first MSX result dictionary.
                return new Editor.DictionaryPropertyGridAdapter(MsxResults[0]);
            }
        }

        [Category("6: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public Dictionary<string, (double, double, double)> MsxSummary { get; set; } = null;

        [Category("6: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX Summary")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Editor.SummaryDictionaryPropertyGridAdapter MsxOutputSummary
        {
            get
            {
                // Wraps MsxSummary as it stands, including when it is null, and builds a fresh
                // adapter on each read.
                return new Editor.SummaryDictionaryPropertyGridAdapter(MsxSummary);
            }
        }
        #endregion

        /// <summary>
        /// Returns null for a null head. Otherwise it subtracts Elevation and, for flow-unit enum
        /// values below 5, divides by 2.308: head 150 and Elevation 100 give 50 / 2.308 ≈ 21.66,
        /// while other flow units give 50 unchanged.
        /// </summary>
        public double? GetPressure(double? rHead)
        {
            if (!rHead.HasValue)
                return null;
            double? p = 0;
            if ((int)(FlowUnit) < 5)
                p = (rHead - Elevation) / 2.308;
            else
                p = (double)(rHead - Elevation);
            return p;
        }

        /// <summary>
        /// Raw surge maximum head. When it is null, both SurgeMaxHead and SurgeMaxPressure show an
        /// empty string.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMaxHead { get; set; }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Head")]
        [JsonIgnore]
        public virtual string SurgeMaxHead
        {
            get
            {
                if (!SMaxHead.HasValue)
                    return "";
                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + ((int)(FlowUnit) < 5 ? "ft" : "m");
                // The value is rounded to 2 places, and the unit is prefixed with a space only
                // when DisplayUnit is true.
                return Math.Round(SMaxHead.Value, 2).ToString() + sUnit;
            }
        }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Pressure")]
        [JsonIgnore]
        public virtual string SurgeMaxPressure
        {
            get
            {
                // Converts the maximum head through GetPressure, so the result is relative to this
                // reservoir's Elevation and its unit is the PUnit name.
                var r = GetPressure(SMaxHead);
                if (!r.HasValue)
                    return "";
                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + PUnit.ToString();
                return Math.Round(r.Value, 2).ToString() + sUnit;
            }
        }

        /// <summary>
        /// Raw surge minimum head, shown through SurgeMinHead and SurgeMinPressure in the same way
        /// as the maximum.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMinHead { get; set; }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Head")]
        [JsonIgnore]
        public virtual string SurgeMinHead 
        { 
            get
            {
                if (!SMinHead.HasValue)
                    return "";
                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + ((int)(FlowUnit) < 5 ? "ft" : "m");
                return Math.Round(SMinHead.Value, 2).ToString() + sUnit;
            }
        }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Pressure")]
        [JsonIgnore]
        public virtual string SurgeMinPressure
        {
            get
            {
                var r = GetPressure(SMinHead);
                if (!r.HasValue)
                    return "";
                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + PUnit.ToString();
                return Math.Round(r.Value, 2).ToString() + sUnit;
            }
        }

        /// <summary>
        /// Raw surge average head; a null value makes both average surge strings empty.
        /// </summary>
        [Browsable(false)]
        public virtual double? SAvgHead { get; set; }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Head")]
        [JsonIgnore]
        public virtual string SurgeAvgHead
        {
            get
            {
                if (!SAvgHead.HasValue)
                    return "";
                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + ((int)(FlowUnit) < 5 ? "ft" : "m");
                return Math.Round(SAvgHead.Value, 2).ToString() + sUnit;
            }
        }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Pressure")]
        [JsonIgnore]
        public virtual string SurgeAvgPressure
        {
            get
            {
                var r = GetPressure(SAvgHead);
                if (!r.HasValue)
                    return "";
                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + PUnit.ToString();
                return Math.Round(r.Value, 2).ToString() + sUnit;
            }
        }

        /// <summary>
        /// When false, GetOutputValue returns null or 0, which blanks Flow, Head, Pressure and the
        /// plain Quality value. The summary, trace, MSX and surge properties do not check it.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// Index into Output for the current step. It defaults to 0, so the first step is shown
        /// until it is changed.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Per-trace quality percentages keyed by trace name. While null or empty, Quality falls
        /// back to the Output value.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public Dictionary<string, float> TraceOutput { get; set; }

        /// <summary>
        /// When null, flow properties use the FlowUnit enum name; otherwise only element 0 is
        /// consulted.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        /// <summary>
        /// Starts with GPM, so heads show in "ft" and GetPressure divides by 2.308 until
        /// SetFlowUnit changes it. Each instance gets a distinct UID.
        /// </summary>
        public Reservoir()
        {
            FlowUnit = FlowUnit.GPM;
            UID = System.Guid.NewGuid();
            TraceOutput = null;
        }
    }
}
