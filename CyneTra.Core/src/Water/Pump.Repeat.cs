/*
 * Describes one pump link of a water network model and exposes its inputs and simulation results
 * as property-grid entries. Input properties are plain auto-properties carrying grid categories,
 * editors and JSON or database attributes. Results arrive from outside into Output (one dictionary
 * per time step), Summary, TraceOutput, MsxResults, MsxSummary and the nullable surge values, and
 * read-only getters turn them into display strings. Those getters read the shared state TimeStep,
 * Active, DisplayUnit, FlowUnit, PUnit and UnitInfos, so the Set methods and result properties
 * must be filled before the grid reads them; otherwise the getters yield null, 0, "Open" or an
 * empty string.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using System.Xml.Serialization;
using CyneTra.Editor;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// 水泵/加压泵
    /// </summary>
    public class Pump : ILink
    {
        #region Basic Attributes
        /// <summary>
        /// Kept out of both the grid and JSON output, and not read anywhere in this class.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }
        /// <summary>
        /// 唯一标识
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        [JsonIgnore]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// 节点ID
        /// </summary>
        [StringLength(64)]
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Pump ID")]
        public string AssetId { get; set; }

        /// <summary>
        /// 节点注释
        /// </summary>
        [Category("(ID)")]
        public string Description { get; set; }

        /// <summary>
        /// EPANET里index,只读
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; }

        /// <summary>
        /// 从哪个节点序号
        /// </summary>
        [Required]
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("From")]
        [Description("Start node of the pump.")]
        [Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        public virtual string FromNodeId { get; set; }

        /// <summary>
        /// 到哪个节点序号
        /// </summary>
        [Required]
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("To")]
        [Description("End node of the pump.")]
        [Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        public virtual string ToNodeId { get; set; }

        #endregion

        #region Results
        /// <summary>
        /// 计算结果
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// 汇总
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }
        #endregion

        /// <summary>
        /// 节点位置
        /// </summary>
        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        /// <summary>
        /// Stored as a plain curve ID string; nothing in this class checks that a curve with this
        /// ID exists.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Pump Curve ID")]
        [Description("The ID of the pump curve used to describe the relationship between the head delivered by the pump and the flow through the pump.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public virtual string PumpCurveId { get; set; }

        /// <summary>
        /// Hidden from the grid, so it can be set only from code or from deserialized data.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Type")]
        [Browsable(false)]
        public virtual PumpType PumpType { get; set; }

        /// <summary>
        /// 水头损失
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Minor Loss")]
        public virtual float MinorLoss { get; set; }

        /// <summary>
        /// 是否固定压力泵
        /// </summary>
        [Category("3: Fixed Pressure Pump")]
        [DisplayName("Fixed Pressure Pump")]
        [Description("Whether the pump automatically adjusts its speed over time to maintain the user-specified pressure.")]
        public virtual bool FixedPressurePump { get; set; } = false;

        /// <summary>
        /// Nullable so that a blank value can be told apart from zero; the description pairs a
        /// blank value with using a pump curve instead.
        /// </summary>
        [Category("2: Hydraulic")]
        [Description("The power supplied by the pump in horsepower (kw). Assumes that the pump supplies the same amount of energy no matter what the flow is. Leave blank if a pump curve will be used instead.")]
        public virtual float? Power { get; set; }

        /// <summary>
        /// 速度
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Speed")]
        [Description("Relative speed setting (normal speed is 1.0, 0 means pump is off).")]
        public virtual float SpeedSetting { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Speed Pattern ID")]
        [Description("ID of time pattern that describes how speed setting varies with time.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public virtual string SpeedPatternId { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Initial Status")]
        [Description("Pump’s status at the start of the simulation.")]
        public virtual LinkStatus InitialStatus { get; set; }

        /// <summary>
        /// The description allows an empty value, and this class never reads TargetNode itself.
        /// </summary>
        [Category("3: Fixed Pressure Pump")]
        [DisplayName("Target Junction")]
        [Description("The junction where pressure is controlled. Leave blank if pressure is controlled by a downstream junction. Enter a remote junction ID if pressure is controlled by a remote junction.")]
        [Editor(typeof(JunctionPicker), typeof(UITypeEditor))]
        public virtual string TargetNode { get; set; }

        /// <summary>
        /// Defaults to 120 in whatever pressure unit the model uses; no range check is applied
        /// here.
        /// </summary>
        [Category("3: Fixed Pressure Pump")]
        [DisplayName("Target Pressure")]
        [Description("Pressure at the target junction that the pump is controlling (psi or m).")]
        public virtual float TargetPressure { get; set; } = 120;

        /// <summary>
        /// Counts the extra pumps beyond this one, so 0 means a single pump and 2 means three
        /// identical pumps sharing the same target node and pressure.
        /// </summary>
        [Category("3: Fixed Pressure Pump")]
        [DisplayName("No. of Additional Parallel Pumps")]
        [Description("When modeling Fixed Pressure Pumps (FPPs) in parallel, please enter the number of additional pumps in parallel. It is assumed that all FFPs have the same head-flow characteristic curve and controlled by the same target node and the same target pressure. Enter zero if there is only one FPP and no parallel pumps.")]
        public virtual int Parallel { get; set; } = 0;

        /// <summary>
        /// This fixed-flow group (with TargetFlow and FlowPattern) is hidden from the grid, so its
        /// defaults of false, 5000 and an empty pattern remain unless code or loaded data changes
        /// them.
        /// </summary>
        [Category("4: Fixed Flow Pump")]
        [DisplayName("Fixed Flow Pump")]
        [Browsable(false)]
        public virtual bool FixedFlowPump { get; set; } = false;

        [Category("4: Fixed Flow Pump")]
        [DisplayName("Target Flow")]
        [Browsable(false)]
        public virtual float TargetFlow { get; set; } = 5000;

        [Category("4: Fixed Flow Pump")]
        [DisplayName("Flow Pattern ID")]
        [Browsable(false)]
        [TypeConverter(typeof(BaseStringConverter))]
        public virtual string FlowPattern { get; set; } = "";

        [Category("4: Energy")]
        [DisplayName("Efficiency Curve")]
        [TypeConverter(typeof(BaseStringConverter))]
        public virtual string EfficCurveId { get; set; }

        [Category("4: Energy")]
        [DisplayName("Energy Price")]
        public virtual float? EnergyPrice { get; set; }

        [Category("4: Energy")]
        [DisplayName("Price Pattern ID")]
        [TypeConverter(typeof(BaseStringConverter))]
        public virtual string EnergyPatternId { get; set; }

        /// <summary>
        /// The four operating limits default to nested ranges, allowable 500 to 6000 around
        /// preferred 2000 to 5000; the setters enforce neither that nesting nor any order.
        /// </summary>
        [Category("4: Energy")]
        [DisplayName(" Preferred Op. - Min")]
        [Description("Minimum preferred operational flow of the pump.")]
        public virtual double MinPrefer { get; set; } = 2000;

        [Category("4: Energy")]
        [DisplayName(" Preferred Op. - Max")]
        [Description("Maximum preferred operational flow of the pump.")]
        public virtual double MaxPrefer { get; set; } = 5000;

        [Category("4: Energy")]
        [DisplayName(" Allowable Op. - Min")]
        [Description("Minimum allowable operational flow of the pump.")]
        public virtual double MinAllow { get; set; } = 500;

        [Category("4: Energy")]
        [DisplayName(" Allowable Op. - Max")]
        [Description("Maximum allowable operational flow of the pump.")]
        public virtual double MaxAllow { get; set; } = 6000;

        /// <summary>
        /// Sets the unit label of every flow output and, through its position relative to LPS in
        /// the enum, the ft or m label for head values; the constructor sets it to GPM.
        /// </summary>
        [Browsable(false)]
        public FlowUnit FlowUnit { get; set; }
        /// <summary>
        /// Set Time Step
        /// </summary>
        /// <param name="nTimeStep"></param>
        public void SetTimeStep(int nTimeStep)
        {
            this.TimeStep = 0;
        }

        /// <summary>
        /// Callers set units and the display flag through these methods before the grid reads the
        /// output getters, which rebuild their labels on every read.
        /// </summary>
        public void SetFlowUnit(FlowUnit nFlowUnit)
        {
            this.FlowUnit = nFlowUnit;
        }
        public void SetDisplayUnit(bool displayUnit)
        {
            this.DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Its enum name is used as written, without lowercasing, as the label for the upstream and
        /// downstream pressure outputs.
        /// </summary>
        [Browsable(false)]
        public PressureUnit PUnit { get; set; }
        public void SetPressureUnit(PressureUnit nPressureUnit)
        {
            this.PUnit = nPressureUnit;
        }

        #region Get Output Value with Time Step
        /// <summary>
        /// 读取输出（带单位设置）
        /// </summary>
        /// <param name="sParameter">英文名称</param>
        /// <param name="nDecimal"></param>
        /// <returns></returns>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            // An inactive pump reports no result even when Output holds data.
            if (!Active)
                return null;
            // Guards the index: TimeStep must be 0 or more and less than Output.Count, so with
            // three rows, TimeStep 3 yields null.
            if (!(this.TimeStep >= 0 && this.Output != null && this.Output.Count > TimeStep))
                return null;
            // A missing key throws KeyNotFoundException, which the catch turns into null; the
            // value uses float's default ToString, so with DisplayUnit on and unit gpm, 12.5
            // becomes "12.5 gpm".
            try
            {
                return this.Output[TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 读取输出（返回原始值）
        /// </summary>
        /// <param name="sParameter"></param>
        /// <returns></returns>
        public float GetOutputValue(string sParameter)
        {
            // This raw overload maps every failure case to 0, so callers cannot tell a missing
            // result from a true zero.
            if (!Active)
                return 0;
            if (!(this.TimeStep >= 0 && this.Output != null && this.Output.Count > TimeStep))
                return 0;
            try
            {
                return this.Output[TimeStep][sParameter];
            }
            catch
            {
                return 0;
            }
        }

        [Category("5: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Flow
        {
            get
            {
                // The unit label starts as the lowercase enum name (GPM gives gpm) and is replaced
                // by the second UnitInfos entry whenever UnitInfos is set, which then needs at
                // least two entries.
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                return GetOutputValue("Flow", 2, sUnit);
            }
        }

        [Category("5: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Headloss
        {
            get
            {
                // Relies on enum declaration order: any FlowUnit declared before LPS labels head
                // in ft, while LPS and every later value label it in m.
                string sUnit = FlowUnit < FlowUnit.LPS ? "ft" : "m";
                return GetOutputValue("Headloss", 2, sUnit);
            }
        }

        [Category("5: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                // Tracer results take precedence over the plain Quality value whenever at least
                // one tracer entry exists.
                if (TraceOutput != null && TraceOutput.Count > 0)
                {
                    string result = "";
                    foreach (var item in TraceOutput)
                    {
                        // Each entry becomes "key: value" rounded to two places, plus % when
                        // DisplayUnit is on; {A: 33.333, B: 66.667} gives "A: 33.33% B: 66.67%".
                        string str = item.Key + ": " + Math.Round(item.Value, 2) + (DisplayUnit ? "%" : "");
                        // Each piece contains ": " and is never empty, so an empty result only
                        // means this is the first piece, and no leading space is added.
                        if (string.IsNullOrEmpty(result))
                        {
                            result = str;
                        }
                        else
                        {
                            result = result + " " + str;
                        }
                    }

                    return result;
                }
                else
                {
                    // With an empty unit and DisplayUnit on, the returned text ends with a
                    // trailing space.
                    return GetOutputValue("Quality", 2, "");
                }
            }
        }

        /// <summary>
        /// 示踪结果
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public Dictionary<string, float> TraceOutput { get; set; } = null;

        [Category("5: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Status
        {
            get
            {
                // Unlike the other getters, this ignores Active and reports Open when there is no
                // result row for TimeStep.
                string result = "Open";
                if (!(this.TimeStep >= 0 && this.Output != null && this.Output.Count > TimeStep))
                    return result;
                // Status codes of 2 or less read as Closed and any higher code as Open; for
                // example, 3 gives Open.
                if (this.Output[TimeStep]["Status"] <= 2)
                    result = "Closed";
                return result;
            }
        }

        [Category("5: Output")]
        [ReadOnly(true)]
        [DisplayName("Pressure at Upstream")]
        [JsonIgnore]
        public virtual string UpPressure
        {
            get
            {
                string sUnit = PUnit.ToString();
                return GetOutputValue("UpPress", 2, sUnit);
            }
        }

        [Category("5: Output")]
        [ReadOnly(true)]
        [DisplayName("Pressure at Downstream")]
        [JsonIgnore]
        public virtual string DownPressure
        {
            get
            {
                string sUnit = PUnit.ToString();
                return GetOutputValue("DownPress", 2, sUnit);
            }
        }

        [Category("5: Output")]
        [ReadOnly(true)]
        [DisplayName("Head Gained")]
        [JsonIgnore]
        public virtual string HeadGained
        {
            get
            {
                // The same enum-order rule as Headloss picks ft or m here.
                string sUnit = FlowUnit < FlowUnit.LPS ? "ft" : "m";
                return GetOutputValue("HeadGained", 2, sUnit);
            }
        }

        [Category("5: Output")]
        [ReadOnly(true)]
        [DisplayName("Pump Speed")]
        [Description("The relative speed setting of the fixed pressure pump.")]
        [JsonIgnore]
        public virtual double Speed
        {
            get
            {
                // Uses the raw overload, so a missing result shows as 0 rather than blank; values
                // round to three places, so 0.87654 becomes 0.877.
                return Math.Round(GetOutputValue("Speed"), 3);
            }
        }

        [Category("5: Output")]
        [ReadOnly(true)]
        [DisplayName("Energy Cost")]
        [Description("Energy cost of the pump.")]
        [JsonIgnore]
        public virtual double Cost
        {
            get
            {
                // Rounded to two places, so 12.3456 gives 12.35; missing results give 0.
                return Math.Round(GetOutputValue("Cost"), 2);
            }
        }
        #endregion

        #region Get Summary Value
        /// <summary>
        /// Reads one slot of the per-pump summary array by fixed position, returning null when the
        /// pump is inactive or the array is null or too short for nIndex, and appends the unit the
        /// same way GetOutputValue does.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;
            // The flow and quality getters below use slots 0, 1, 10, 8, 9 and 14, so all of them
            // resolve only when Summary has at least 15 entries.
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

        [Category("6: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Flow")]
        [JsonIgnore]
        public virtual string MinFlow
        {
            get
            {
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                // Slot 0 holds the minimum flow and slot 1 the maximum; units follow the same
                // UnitInfos override as Flow.
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [Category("6: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Flow")]
        [JsonIgnore]
        public virtual string MaxFlow
        {
            get
            {
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                return GetSummaryValue(1, 2, sUnit);
            }
        }

        [Category("6: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Flow")]
        [JsonIgnore]
        public virtual string AvgFlow
        {
            get
            {
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                // Average flow comes from slot 10, not from the slot after the maximum.
                return GetSummaryValue(10, 2, sUnit);
            }
        }

        [Category("6: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Quality")]
        [JsonIgnore]
        public virtual string MinQuality
        {
            get
            {
                string sUnit = "";
                // Quality summaries carry no unit, so with DisplayUnit on the text ends with a
                // single trailing space.
                return GetSummaryValue(8, 2, sUnit);
            }
        }

        [Category("6: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Quality")]
        [JsonIgnore]
        public virtual string MaxQuality
        {
            get
            {
                string sUnit = "";
                return GetSummaryValue(9, 2, sUnit);
            }
        }

        [Category("6: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Quality")]
        [JsonIgnore]
        public virtual string AvgQuality
        {
            get
            {
                string sUnit = "";
                // Average quality comes from slot 14.
                return GetSummaryValue(14, 2, sUnit);
            }
        }
        #endregion

        #region MSX Results
        /// <summary>
        /// Returns only the first MSX result dictionary regardless of TimeStep, or null when there
        /// are none.
        /// </summary>
        public Dictionary<string, double> GetMSXResults()
        {
            if (MsxResults == null || MsxResults.Count < 1)
                return null;
            return MsxResults[0];
        }

        /// <summary>
        /// MSX 计算结果
        /// </summary>
        [Category("7: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public List<Dictionary<string, double>> MsxResults { get; set; }

        [Category("7: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX  Output")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public DictionaryPropertyGridAdapter MsxOutput
        {
            get
            {
                // A new adapter over the first MSX dictionary is built on every read; the getter
                // returns null when no MSX results exist.
                if (MsxResults == null || MsxResults.Count < 1)
                    return null;
                else
                    return new DictionaryPropertyGridAdapter(MsxResults[0]);
            }
        }

        [Category("7: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX Summary")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SummaryDictionaryPropertyGridAdapter MsxOutputSummary
        {
            get
            {
                // Unlike MsxOutput, this always builds an adapter, even when MsxSummary is null.
                return new SummaryDictionaryPropertyGridAdapter(MsxSummary);
            }
        }

        /// <summary>
        /// MSX 汇总
        /// </summary>
        [Category("7: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public Dictionary<string, (double Min, double Max, double Avg)> MsxSummary { get; set; } = null;
        #endregion

        #region Surge Results
        /// <summary>
        /// An unset surge value makes the matching display property return an empty string rather
        /// than null.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMaxFlow { get; set; }
        [Category("8: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Flow")]
        [JsonIgnore]
        public virtual string SurgeMaxFlow
        {
            get
            {
                // These surge getters ignore both Active and TimeStep.
                if (!SMaxFlow.HasValue)
                    return "";
                string sUnit = "";
                // The unit, with its leading space, is added only when DisplayUnit is on, so
                // 12.3456 shown in gpm gives "12.35 gpm".
                if (DisplayUnit)
                {
                    sUnit = " " + FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }
                return Math.Round(SMaxFlow.Value, 2) + sUnit;
            }
        }

        [Browsable(false)]
        public virtual double? SMinFlow { get; set; }
        [Category("8: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Flow")]
        [JsonIgnore]
        public virtual string SurgeMinFlow
        {
            get
            {
                if (!SMinFlow.HasValue)
                    return "";
                string sUnit = "";
                if (DisplayUnit)
                {
                    sUnit = " " + FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }
                return Math.Round(SMinFlow.Value, 2) + sUnit;
            }
        }

        [Browsable(false)]
        public virtual double? SAvgFlow { get; set; }
        [Category("8: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Flow")]
        [JsonIgnore]
        public virtual string SurgeAvgFlow
        {
            get
            {
                if (!SAvgFlow.HasValue)
                    return "";
                string sUnit = "";
                if (DisplayUnit)
                {
                    sUnit = " " + FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }
                return Math.Round(SAvgFlow.Value, 2) + sUnit;
            }
        }
        #endregion


        /// <summary>
        /// EPANET里的激活状态,只读
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;
        /// <summary>
        /// Index into Output shared by every per-step getter; a negative value makes them return
        /// null, 0 or Open.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;
        /// <summary>
        /// When set, its second entry overrides the flow unit label in Flow, the flow summaries and
        /// the surge flows.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;
        /// <summary>
        /// Controls whether unit labels and tracer percent signs are appended to displayed values.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        /// <summary>
        /// Defaults flow units to GPM and assigns a new random UID at construction, so each new
        /// pump has a distinct key before it is stored.
        /// </summary>
        public Pump()
        {
            FlowUnit = FlowUnit.GPM;
            UID = Guid.NewGuid();
            TraceOutput = null;
        }

    }
}
