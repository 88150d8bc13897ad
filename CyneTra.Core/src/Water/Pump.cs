/*
 * Describes a pump link as an editable, serializable record and turns stored simulation results
 * into display text for a property grid. Input properties carry grid, validation, database and
 * JSON attributes, while result properties are JSON-ignored and read-only. Results are filled in
 * from outside through Output (one dictionary per time step, keyed by parameter name), Summary (a
 * flat array read by fixed position), TraceOutput, MsxResults/MsxSummary and the nullable surge
 * values. Each output getter takes the entry for the current TimeStep and a unit suffix chosen
 * from FlowUnit, PUnit or UnitInfos, and appends the suffix only when DisplayUnit is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing.Design;
using CyneTra.Core.Info;
using CyneTra.Editor;
using Newtonsoft.Json;

namespace CyneTra.Core.Water
{
    public class Pump : CyneTra.Core.Common.ILink
    {
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        #region Basic Info

        /// <summary>
        /// UID is marked as a database identity, yet the constructor also assigns a fresh Guid, so
        /// every new instance already has a non-empty key before it is stored.
        /// </summary>
        [Key()]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        [JsonIgnore]
        public virtual System.Guid UID { get; set; }

        [StringLength(64)]
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Pump ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Browsable(false)]
        public int NetworkIndex { get; set; }

        [Required]
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("From")]
        [Description("Start node of the pump.")]
        [Editor(typeof(CyneTra.Editor.UpstreamPicker), typeof(UITypeEditor))]
        public virtual string FromNodeId { get; set; }

        [Required]
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("To")]
        [Description("End node of the pump.")]
        [Editor(typeof(CyneTra.Editor.DownstreamPicker), typeof(UITypeEditor))]
        public virtual string ToNodeId { get; set; }

        /// <summary>
        /// Indexed by TimeStep; each dictionary maps names such as "Flow", "Headloss", "Status",
        /// "UpPress", "DownPress", "HeadGained", "Speed", "Cost" or "Quality" to that step's value.
        /// It is excluded from JSON, so after loading it stays null until results are assigned
        /// again.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Read only through GetSummaryValue at fixed positions: 0 and 1 for min and max flow, 10
        /// for average flow, and 8, 9 and 14 for min, max and average quality.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        [Browsable(false)]
        public virtual List<Common.Vertix> Points { get; set; }

        #endregion

        #region Hydraulic Properties

        [Category("2: Hydraulic")]
        [DisplayName("Pump Curve ID")]
        [Description("The ID of the pump curve used to describe the relationship between the head delivered by the pump and the flow through the pump.")]
        [TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
        public virtual string PumpCurveId { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Type")]
        [Browsable(false)]
        public virtual PumpType PumpType { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Minor Loss")]
        public virtual float MinorLoss { get; set; }

        [Category("2: Hydraulic")]
        [Description("The power supplied by the pump in horsepower (kw). Assumes that the pump supplies the same amount of energy no matter what the flow is. Leave blank if a pump curve will be used instead.")]
        public virtual float? Power { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Speed")]
        [Description("Relative speed setting (normal speed is 1.0, 0 means pump is off).")]
        public virtual float SpeedSetting { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Speed Pattern ID")]
        [Description("ID of time pattern that describes how speed setting varies with time.")]
        [TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
        public virtual string SpeedPatternId { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Initial Status")]
        [Description("Pump’s status at the start of the simulation.")]
        public virtual Common.LinkStatus InitialStatus { get; set; }

        [Category("3: Fixed Pressure Pump")]
        [DisplayName("Fixed Pressure Pump")]
        [Description("Whether the pump automatically adjusts its speed over time to maintain the user-specified pressure.")]
        public virtual bool FixedPressurePump { get; set; } = false;

        [Category("3: Fixed Pressure Pump")]
        [DisplayName("Target Junction")]
        [Description("The junction where pressure is controlled. Leave blank if pressure is controlled by a downstream junction. Enter a remote junction ID if pressure is controlled by a remote junction.")]
        [Editor(typeof(CyneTra.Editor.JunctionPicker), typeof(UITypeEditor))]
        public virtual string TargetNode { get; set; }

        [Category("3: Fixed Pressure Pump")]
        [DisplayName("Target Pressure")]
        [Description("Pressure at the target junction that the pump is controlling (psi or m).")]
        public virtual float TargetPressure { get; set; } = 120;

        [Category("3: Fixed Pressure Pump")]
        [DisplayName("No. of Additional Parallel Pumps")]
        [Description("When modeling Fixed Pressure Pumps (FPPs) in parallel, please enter the number of additional pumps in parallel. It is assumed that all FFPs have the same head-flow characteristic curve and controlled by the same target node and the same target pressure. Enter zero if there is only one FPP and no parallel pumps.")]
        public virtual int Parallel { get; set; } = 0;

        /// <summary>
        /// With the defaults the speed range runs from 0 to 2; nothing in this class checks that
        /// MinSpeed is below MaxSpeed or clamps SpeedSetting to them.
        /// </summary>
        [Category("3: Fixed Pressure Pump")]
        [DisplayName("Max Speed")]
        [Description("Maximum pump speed setting.")]
        public virtual float MaxSpeed { get; set; } = 2;

        [Category("3: Fixed Pressure Pump")]
        [DisplayName("Min Speed")]
        [Description("Minimum pump speed setting.")]
        public virtual float MinSpeed { get; set; } = 0;

        /// <summary>
        /// The fixed-flow settings are hidden from the grid but carry no JsonIgnore, so their
        /// values are still written to and read from JSON.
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
        [TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
        public virtual string FlowPattern { get; set; } = "";

        [Category("4: Energy")]
        [DisplayName("Efficiency Curve")]
        [TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
        public virtual string EfficCurveId { get; set; }

        [Category("4: Energy")]
        [DisplayName("Energy Price")]
        public virtual float? EnergyPrice { get; set; }

        [Category("4: Energy")]
        [DisplayName("Price Pattern ID")]
        [TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
        public virtual string EnergyPatternId { get; set; }

        /// <summary>
        /// The defaults nest the preferred band (2000 to 5000) inside the allowable band (500 to
        /// 6000); this class does not enforce that ordering when values are edited.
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

        #endregion
        #region Time

        /// <summary>
        /// FlowUnit decides the lowercased flow label used when UnitInfos is null, and its numeric
        /// value also decides whether head values show "ft" or "m".
        /// </summary>
        [Browsable(false)]
        public FlowUnit FlowUnit { get; set; }

        /// <summary>
        /// Every per-step getter reads Output[TimeStep]; a negative value or one at or past
        /// Output.Count makes them report no value instead of throwing.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        #endregion

        #region Output Process

        /// <summary>
        /// When set, element 1 supplies the flow label for Flow, the flow summaries and the surge
        /// flows, overriding FlowUnit; an array with fewer than two elements makes those getters
        /// throw, because the lookup sits outside any try block.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        /// <summary>
        /// Starts every pump in GPM with its own Guid and no tracer results, so Quality falls back
        /// to Output until TraceOutput is filled.
        /// </summary>
        public Pump()
        {
            this.FlowUnit = FlowUnit.GPM;
            UID = System.Guid.NewGuid();
            TraceOutput = null;
        }

        public void SetTimeStep(int nTimeStep)
        {
            TimeStep = 0;
        }
        public void SetFlowUnit(FlowUnit nFlowUnit)
        {
            this.FlowUnit = nFlowUnit;
        }
        public void SetDisplayUnit(bool displayUnit)
        {
            this.DisplayUnit = displayUnit;
        }

        /// <summary>
        /// The enum member name is used verbatim as the suffix for UpPressure and DownPressure.
        /// </summary>
        [Browsable(false)]
        public PressureUnit PUnit { get; set; }

        public void SetPressureUnit(PressureUnit nPressureUnit)
        {
            PUnit = nPressureUnit;
        }

        /// <summary>
        /// When false, both GetOutputValue overloads and GetSummaryValue report nothing, but
        /// Status, the trace branch of Quality, the MSX getters and the surge getters do not check
        /// it.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;
        /// <summary>
        /// Returns null when the pump is inactive, the step is out of range, or the step's
        /// dictionary lacks sParameter (the KeyNotFoundException is caught). For example, with
        /// Output[0]["Flow"] = 12.5, TimeStep 0, DisplayUnit true and sUnit "gpm", the result is
        /// "12.5 gpm". With DisplayUnit true and an empty sUnit the text still ends in a space.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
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
        /// Numeric twin of the string overload: every case that yields null there yields 0 here, so
        /// a real zero and a missing value look the same.
        /// </summary>
        public float GetOutputValue(string sParameter)
        {
            if (!Active) return 0;
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return 0;
            try
            {
                return Output[TimeStep][sParameter];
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
                // Lowercased enum name by default, replaced by UnitInfos[1].Unit whenever
                // UnitInfos is present.
                string sUnit = this.FlowUnit.ToString().ToLower();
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
                // Enum members with a numeric value below 5 give feet and all others give metres;
                // HeadGained uses the same rule.
                string sUnit = (int)this.FlowUnit < 5 ? "ft" : "m";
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
                // Tracer results take priority over the "Quality" entry in Output. Each pair
                // becomes "key: value" rounded to two decimals, with "%" when DisplayUnit is true,
                // joined by single spaces: {"R1": 33.333, "T2": 66.667} gives "R1: 33.33% T2:
                // 66.67%".
                if (TraceOutput != null && TraceOutput.Count > 0)
                {
                    string sValue = "";
                    foreach (var pair in TraceOutput)
                    {
                        string sText = pair.Key + ": " + Math.Round(pair.Value, 2).ToString() + (DisplayUnit ? "%" : "");
                        if (string.IsNullOrEmpty(sValue))
                        {
                            sValue = sText;
                        }
                        else
                        {
                            sValue += ' ' + sText;
                        }
                    }

                    return sValue;
                }
                else
                {
                    // No unit is passed, so with DisplayUnit true the value ends in a trailing
                    // space.
                    return GetOutputValue("Quality", 2, "");
                }
            }
        }

        /// <summary>
        /// Left null by the constructor; an empty dictionary also sends Quality back to Output.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public Dictionary<string, float> TraceOutput { get; set; }

        [Category("5: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Status
        {
            get
            {
                string sStatus = "Open";
                // With no result for the step the pump reads "Open"; Active is not checked here.
                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return sStatus;
                // Unlike GetOutputValue this lookup is not guarded, so a step dictionary without
                // "Status" throws KeyNotFoundException. Stored codes of 2 or less read "Closed",
                // anything higher "Open".
                if (Output[TimeStep]["Status"] <= 2)
                    sStatus = "Closed";
                return sStatus;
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
                // Pressure suffix is the PressureUnit member name as written, with no case change.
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
                // Same lookup as UpPressure but for the "DownPress" entry.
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
                string sUnit = (int)this.FlowUnit < 5 ? "ft" : "m";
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
                // Rounded to three decimals; reads 0 when the pump is inactive or the step or key
                // is missing.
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
                // Rounded to two decimals, with the same 0 fallback as Speed.
                return Math.Round(GetOutputValue("Cost"), 2);
            }
        }

        /// <summary>
        /// Returns null when the pump is inactive, Summary is null or nIndex is at or past its
        /// length; a negative index throws inside the try and also yields null. Appends " " + sUnit
        /// only when DisplayUnit is true, so a summary of 42 with unit "gpm" reads "42 gpm".
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            if (Summary == null) return null;
            if (Summary.Length <= nIndex) return null;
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
                string sUnit = this.FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                // Same unit choice as Flow, applied to summary position 0.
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
                string sUnit = this.FlowUnit.ToString().ToLower();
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
                string sUnit = this.FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                // Average flow is read from position 10, not the slot after max flow.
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
                // Quality summaries pass an empty unit, so with DisplayUnit true the text ends in
                // a space.
                string sUnit = "";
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
                // Average quality is read from position 14, apart from min and max at 8 and 9.
                return GetSummaryValue(14, 2, sUnit);
            }
        }

        /// <summary>
        /// Returns only the first dictionary of MsxResults, or null when the list is null or empty;
        /// later entries are never read here.
        /// </summary>
        public Dictionary<string, double> GetMSXResults()
        {
            if (MsxResults == null || MsxResults.Count < 1) return null;
            return MsxResults[0];
        }

        [Category("7: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public List<Dictionary<string, double>> MsxResults { get; set; }

        [Category("7: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public Dictionary<string, (double, double, double)> MsxSummary { get; set; } = null;

        [Category("7: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX  Output")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public DictionaryPropertyGridAdapter MsxOutput
        {
            get
            {
                // Shows the same first dictionary that GetMSXResults returns; Dictionary<string,
                // double> implements the non-generic IDictionary, so it can be passed to the
                // adapter directly.
                if (MsxResults == null || MsxResults.Count < 1)
                    return null;
                IDictionary idict = MsxResults[0];
                return new DictionaryPropertyGridAdapter(idict);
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
                // Builds a new adapter on every read and passes MsxSummary as it is, including
                // when it is still null.
                return new SummaryDictionaryPropertyGridAdapter(MsxSummary);
            }
        }

        #endregion

        #region Surge Result

        /// <summary>
        /// Surge values are nullable so "no surge result" stays distinct from a real 0; they are
        /// serialized, unlike the per-step results.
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
                // An empty string, not null, marks a missing value, and Active is not consulted.
                if (SMaxFlow == null) return "";
                string sUnit = "";
                // The unit follows the Flow rules but is added only when DisplayUnit is true; the
                // value is rounded to two decimals, so 1234.567 with "gpm" reads "1234.57 gpm".
                if (DisplayUnit)
                {
                    sUnit = " " + this.FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }
                return Math.Round((double)SMaxFlow, 2).ToString() + sUnit;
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
                // Same null, unit and rounding rules as SurgeMaxFlow, applied to SMinFlow.
                if (SMinFlow == null) return "";
                string sUnit = "";
                if (DisplayUnit)
                {
                    sUnit = " " + this.FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }
                return Math.Round((double)SMinFlow, 2).ToString() + sUnit;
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
                // Same null, unit and rounding rules as SurgeMaxFlow, applied to SAvgFlow.
                if (SAvgFlow == null) return "";
                string sUnit = "";
                if (DisplayUnit)
                {
                    sUnit = " " + this.FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }
                return Math.Round((double)SAvgFlow, 2).ToString() + sUnit;
            }
        }
        #endregion
    }
}
