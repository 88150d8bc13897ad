/*
 * Represents one valve link of a water network: editable attributes grouped for a property grid,
 * JSON and a database key, plus simulation results shown as text. A caller sets TimeStep and the
 * unit settings through the Set methods, then fills Output, Summary, TraceOutput, MsxResults and
 * the surge values. The read-only string properties read the current step or a summary slot and
 * append a unit label when DisplayUnit is true. FlowUnit values ordered before LPS select US
 * labels and formulas; the rest select metric ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System.Drawing.Design;
using CyneTra.Editor;
using System.ComponentModel.DataAnnotations;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Water
{
    public class Valve : ILink
    {
        #region properties
        /// <summary>
        /// When false, both GetOutputValue overloads return null or 0, so the time-series outputs
        /// built on them go blank; Status, the tracer text in Quality, and the summary, MSX and
        /// surge properties do not check it.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;


        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        /// <summary>
        /// The constructor assigns a new Guid, so every Valve built through it starts with a
        /// non-empty UID.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        [JsonIgnore]
        public virtual Guid UID { get; set; }


        [StringLength(64)]
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Valve ID")]
        public string AssetId { get; set; }


        [Category("(ID)")]
        public string Description { get; set; }


        [Browsable(false)]
        public int NetworkIndex { get; set; }


        [Required]
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("From")]
        [Description("Start node of the valve.")]
        [Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        public virtual string FromNodeId { get; set; }


        [Required]
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("To")]
        [Description("End node of the valve.")]
        [Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        public virtual string ToNodeId { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Type")]
        [Description("Valve type")]
        public virtual ValveType? ValveType { get; set; } = Water.ValveType.PRV;


        /// <summary>
        /// GetVelocity reads this as inches in US units, where dividing by 24 gives the radius in
        /// feet. In metric units it reads millimetres, where dividing by 2000 gives the radius in
        /// metres. A null or non-positive value gives no velocity.
        /// </summary>
        [Category("2: Hydraulic")]
        public virtual float? Diameter { get; set; } = 12;


        /// <summary>
        /// One dictionary per time step, indexed by TimeStep and keyed by the names the output
        /// properties read: Flow, Headloss, Quality, Status, UpPress and DownPress.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }


        /// <summary>
        /// Read by fixed position: 0 minimum flow, 1 maximum flow, 10 average flow, 8 minimum
        /// quality, 9 maximum quality and 14 average quality; other slots are not read here.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }


        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }


        [Category("2: Hydraulic")]
        [DisplayName("Valve Curve")]
        [Description("For GPV, it is a head loss curve (x: flow, y: head loss). For TCV, it is a minor loss curve (x: valve openess percentage, y: minor loss coefficient). For PCV, it is a valve characteristic curve (x: valve openess percentage, y: relative discharge coefficient in percentage). For flow-modulated PRV, the curve represents the pressure setting (y axis) versus flow rate (x axis) in user input units.")]
        [System.ComponentModel.TypeConverter(typeof(BaseStringConverter))]
        public virtual string ValveCurveId { get; set; }


        [Category("2: Hydraulic")]
        [DisplayName("Valve Pattern")]
        [Description("Pattern ID of control valve settings. (For PRV, PSV and FCV only.)")]
        [System.ComponentModel.TypeConverter(typeof(BaseStringConverter))]
        public virtual string Pattern { get; set; }


        [Category("2: Hydraulic")]
        [DisplayName("Init. Setting")]
        public virtual float? InitialSetting { get; set; } = 0;


        [Category("2: Hydraulic")]
        [DisplayName("Minorloss Coeff.")]
        [Description("Unitless minor loss coefficient that applies when the valve is completely opened.")]
        public virtual float MinorLoss { get; set; }


        [Category("2: Hydraulic")]
        [DisplayName("Initial Status")]
        [Description("Initial status can be Open or Closed. If initial status is None, the control valve is active. If initial status is Open or Closed, the setting of the valve is ignored.")]
        public virtual ValveStatus? InitialStatus { get; set; } = ValveStatus.None;

        #endregion

        /// <summary>
        /// GPM is the default flow unit, which also selects the US branch for headloss, velocity
        /// and force labels. TraceOutput starts null, so Quality reads from Output until tracer
        /// results are assigned.
        /// </summary>
        public Valve()
        {
            this.FlowUnit = Water.FlowUnit.GPM;
            UID = Guid.NewGuid();
            TraceOutput = null;
        }


        #region implement methods


        #region time series output

        [Browsable(false)]
        public FlowUnit FlowUnit { get; set; }
        /// <summary>
        /// Selects which Output entry the time-series properties read; there is no range check
        /// here, because the getters treat an out-of-range step as having no output.
        /// </summary>
        public void SetTimeStep(int nTimeStep)
        {
            this.TimeStep = nTimeStep;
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
        /// When false, values are returned without the space and unit label.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        [Browsable(false)]
        public PressureUnit PUnit { get; set; }

        public void SetPressureUnit(PressureUnit nPressureUnit)
        {
            PUnit = nPressureUnit;
        }

        /// <summary>
        /// Only index 1 is read: its Unit replaces the flow label and its UnitType becomes the
        /// source unit in GetVelocity, so a non-null array needs at least two entries.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public UnitInfo[] UnitInfos { get; set; } = null;

        [Browsable(false)]
        public int TimeStep { get; set; } = 0;
        /// <summary>
        /// Returns null when the valve is inactive, the step has no entry, or the parameter key is
        /// missing (the lookup throws and the exception is caught). The value is not rounded: with
        /// DisplayUnit on, Output[0]["Flow"] = 12.5 and sUnit "gpm" give "12.5 gpm".
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;

            if (TimeStep >= 0 && Output != null && Output.Count > TimeStep)
            {
                try
                {
                    return Output[TimeStep][sParameter].ToString() + (this.DisplayUnit ? " " + sUnit : "");
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Same checks as the string overload, but every miss yields 0, so a missing value cannot
        /// be told apart from a real zero.
        /// </summary>
        public float GetOutputValue(string sParameter)
        {
            if (!Active)
                return 0;

            if (TimeStep >= 0 && Output != null && Output.Count > TimeStep)
            {
                try
                {
                    return Output[TimeStep][sParameter];
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }

        [Category("3: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Flow
        {
            get
            {
                // The label defaults to the lower-cased enum name, e.g. GPM gives "gpm", unless
                // UnitInfos supplies one.
                string sUnit = this.FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;

                return GetOutputValue("Flow", 2, sUnit);
            }
        }

        [Category("3: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Headloss
        {
            get
            {
                String sUnit = "m";
                // Flow units ordered before LPS are taken as US units, so headloss is labelled in
                // feet; otherwise it is labelled in metres.
                if (this.FlowUnit < FlowUnit.LPS)
                    sUnit = "ft";

                return GetOutputValue("Headloss", 2, sUnit);
            }
        }

        [Category("3: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                // Tracer results take priority over Output. Each entry becomes "name: value"
                // rounded to two places, with "%" when DisplayUnit is on, and entries are joined
                // by single spaces; e.g. {A: 33.333, B: 50} gives "A: 33.33% B: 50%".
                if (this.TraceOutput != null && TraceOutput.Count > 0)
                {
                    string sQuality = "";
                    foreach (KeyValuePair<string, float> qualPair in this.TraceOutput)
                    {
                        string str = qualPair.Key + ": " + Math.Round(qualPair.Value, 2).ToString() + (DisplayUnit ? "%" : "");
                        if (string.IsNullOrEmpty(sQuality))
                        {
                            sQuality = str;
                        }
                        else
                        {
                            sQuality = sQuality + " " + str;
                        }
                    }
                    return sQuality;
                }
                else
                {
                    // Without tracer results the plain Quality value from Output is used, with an
                    // empty unit label.
                    return GetOutputValue("Quality", 2, "");
                }
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public Dictionary<string, float> TraceOutput { get; set; }




        [Category("3: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Status
        {
            get
            {
                // Falls back to "Open" when the step has no output. Unlike GetOutputValue, it
                // ignores Active and does not catch a missing "Status" key, which throws to the
                // caller.
                var val = "Open";

                if (!(TimeStep >= 0 && Output != null && Output.Count > TimeStep))
                    return val;

                // Codes of 2 or less are shown as closed, e.g. 2 gives "Closed" and 3 gives
                // "Open".
                if (Output[TimeStep]["Status"] <= 2)
                    val = "Closed";
                return val;
            }
        }

        [Category("3: Output")]
        [ReadOnly(true)]
        [DisplayName("Pressure at Upstream")]
        [JsonIgnore]
        public virtual string UpPressure
        {
            get
            {
                // The pressure label is the PressureUnit name as written, not lower-cased.
                var sUnit = PUnit.ToString();
                return GetOutputValue("UpPress", 2, sUnit);
            }
        }

        [Category("3: Output")]
        [ReadOnly(true)]
        [DisplayName("Pressure at Downstream")]
        [JsonIgnore]
        public virtual string DownPressure
        {
            get
            {
                var sUnit = PUnit.ToString();
                return GetOutputValue("DownPress", 2, sUnit);
            }
        }

        #endregion

        #region summary results

        /// <summary>
        /// Returns null when Summary is missing or shorter than nIndex + 1; a negative index throws
        /// inside the try and also ends as null. Unlike the time-series lookup, it checks neither
        /// Active nor TimeStep.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (Summary == null || Summary.Length <= nIndex)
                return null;

            try
            {
                return Summary[nIndex].ToString() + (this.DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        [Category("4: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Flow")]
        [JsonIgnore]
        public virtual string MinFlow
        {
            get
            {
                // Minimum, maximum and average flow all use the same label rule as Flow: the
                // lower-cased FlowUnit name unless UnitInfos[1] supplies one.
                string sUnit = this.FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;

                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [Category("4: Summary")]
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

        [Category("4: Summary")]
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

                return GetSummaryValue(10, 2, sUnit);
            }
        }


        [Category("4: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Quality")]
        [JsonIgnore]
        public virtual string MinQuality
        {
            get
            {
                var sUnit = "";
                return GetSummaryValue(8, 2, sUnit);
            }
        }

        [Category("4: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Quality")]
        [JsonIgnore]
        public virtual string MaxQuality
        {
            get
            {
                var sUnit = "";
                return GetSummaryValue(9, 2, sUnit);
            }
        }

        [Category("4: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Quality")]
        [JsonIgnore]
        public virtual string AvgQuality
        {
            get
            {
                var sUnit = "";
                return GetSummaryValue(14, 2, sUnit);
            }
        }
        #endregion

        #region MSX Results
       
        /// <summary>
        /// Returns only the first result set, or null when there is none. The dictionary is
        /// returned by reference, so changes to it alter MsxResults[0].
        /// </summary>
        public Dictionary<string,double> GetMSXResults()
        {
            if (MsxResults == null || MsxResults.Count < 1)
                return null;

            return MsxResults[0];

        }

        [Category("5: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public List<Dictionary<string, double>> MsxResults { get; set; }
        [Category("5: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX  Output")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public DictionaryPropertyGridAdapter MsxOutput
        {
            // A new adapter over the first MSX result set is built on every read; later sets are
            // not shown.
            get
            {
                if (MsxResults == null || MsxResults.Count<1)
                    return null;

                return new DictionaryPropertyGridAdapter(MsxResults[0]);
            }
        }

        /// <summary>
        /// Each key maps to three doubles; it is read here only through MsxOutputSummary.
        /// </summary>
        [Browsable(false)]
        [Category("5: MSX")]
        [JsonIgnore]
        public Dictionary<string, (double, double, double)> MsxSummary { get; set; } = null;

        [Category("5: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX Summary")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SummaryDictionaryPropertyGridAdapter MsxOutputSummary
        {
            get
            {
                // Unlike MsxOutput, no null check is made here, so a null MsxSummary is handed to
                // the adapter as is.
                return new SummaryDictionaryPropertyGridAdapter(MsxSummary);
            }
        }
        #endregion

        /// <summary>
        /// Turns a flow in the current flow unit into a mean velocity: flow divided by the circular
        /// area of Diameter. Returns null when the flow is null, or when Diameter is null or not
        /// positive. The result is cast to float before being stored in the nullable double.
        /// </summary>
        public double? GetVelocity(double? rFlow)
        {
            if (rFlow == null)
                return null;

            if (Diameter == null || Diameter <= 0)
                return null;


            double? rVelo = null;


            var flowUnit = this.FlowUnit;
            // UnitInfos[1].UnitType, when present, overrides the unit the flow is converted from,
            // while the branch below still follows FlowUnit.
            if (UnitInfos != null)
                flowUnit = (FlowUnit)this.UnitInfos[1].UnitType;

            // US branch: cubic feet per second over π·(D/24)² square feet gives ft/s; e.g. 1 cfs
            // in a 12-inch valve has an area of π·0.5² ≈ 0.785, giving about 1.27 ft/s.
            if (this.FlowUnit < FlowUnit.LPS)
            {
                var rDem = ModelUtl.FlowUnitConversion((double)rFlow, flowUnit, FlowUnit.CFS);
                var v_ = rDem / (Math.PI * Math.Pow((double)Diameter / 24, 2));
                rVelo = (float)v_;
            }
            else
            {
                // Metric branch: cubic metres per hour divided by 3600 give m³/s, and dividing by
                // π·(D/2000)² m² gives m/s; e.g. 100 m³/h in 200 mm is 0.0278 / 0.0314 ≈ 0.88 m/s.
                var rDem = ModelUtl.FlowUnitConversion((double)rFlow, flowUnit, FlowUnit.CMH) / 3600;
                var v_ = rDem / (Math.PI * Math.Pow((double)Diameter / 2000, 2));
                rVelo = (float)v_;

            }
            return rVelo;

        }

        #region surge

        /// <summary>
        /// Surge results are assigned from outside; null means no result, and the matching display
        /// property then returns an empty string.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMaxFlow { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Flow")]
        [JsonIgnore]
        public virtual string SurgeMaxFlow
        {
            // Rounded to two places with the same flow label as Flow, e.g. 12.345678 gpm gives
            // "12.35 gpm"; the label and its leading space are dropped when DisplayUnit is off.
            get
            {
                if (SMaxFlow == null)
                    return "";

                var sUnit = "";
                if (this.DisplayUnit)
                {
                    sUnit = " " + this.FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }

                return Math.Round((double)SMaxFlow, 2).ToString() + sUnit;
            }
        }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Velocity")]
        [JsonIgnore]
        public virtual string SurgeMaxVelocity
        {
            get
            {
                // Velocity is derived from SMaxFlow through GetVelocity, so it is empty when
                // either the flow or Diameter is missing or Diameter is not positive.
                double? dVeloc = GetVelocity(SMaxFlow);


                if (dVeloc == null)
                    return "";

                var sUnit = "";
                if (this.DisplayUnit)
                    sUnit = " " + (this.FlowUnit < FlowUnit.LPS ? "ft/s" : "m/s");

                return Math.Round((double)dVeloc, 2).ToString() + sUnit;

            }
        }

        [Browsable(false)]
        public virtual double? SMinFlow { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Flow")]
        [JsonIgnore]
        public virtual string SurgeMinFlow
        {
            get
            {
                if (SMinFlow == null)
                    return "";

                var sUnit = "";
                if (this.DisplayUnit)
                {
                    sUnit = " " + this.FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }

                return Math.Round((double)SMinFlow, 2).ToString() + sUnit;
            }
        }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Velocity")]
        [JsonIgnore]
        public virtual string SurgeMinVelocity
        {
            get
            {
                // Because the area is positive, a negative minimum flow gives a negative velocity;
                // the sign is kept.
                double? dVeloc = GetVelocity(SMinFlow);

                if (dVeloc == null)
                    return "";

                var sUnit = "";
                if (this.DisplayUnit)
                    sUnit = " " + (this.FlowUnit < FlowUnit.LPS ? "ft/s" : "m/s");

                return Math.Round((double)dVeloc, 2).ToString() + sUnit;

            }
        }

        [Browsable(false)]
        public virtual double? SAvgFlow { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Flow")]
        [JsonIgnore]
        public virtual string SurgeAvgFlow
        {
            get
            {
                if (SAvgFlow == null)
                    return "";

                var sUnit = "";
                if (this.DisplayUnit)
                {
                    sUnit = " " + this.FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }

                return Math.Round((double)SAvgFlow, 2).ToString() + sUnit;
            }
        }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Velocity")]
        [JsonIgnore]
        public virtual string SurgeAvgVelocity
        {
            get
            {
                double? dVeloc = GetVelocity(SAvgFlow);

                if (dVeloc == null)
                    return "";

                var sUnit = "";
                if (this.DisplayUnit)
                    sUnit = " " + (this.FlowUnit < FlowUnit.LPS ? "ft/s" : "m/s");

                return Math.Round((double)dVeloc, 2).ToString() + sUnit;

            }
        }

        /// <summary>
        /// The force values are only labelled, not converted between unit systems.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMaxForce { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Transient Force")]
        [JsonIgnore]
        public virtual string SurgeMaxForce
        {
            get
            {
                if (SMaxForce == null)
                    return "";

                var sUnit = "";
                // The label follows the flow unit system: lbf for flow units ordered before LPS,
                // KN otherwise.
                if (this.DisplayUnit)
                    sUnit = " " + (this.FlowUnit < FlowUnit.LPS ? "lbf" : "KN");

                return Math.Round((double)SMaxForce, 2).ToString() + sUnit;
            }
        }

        [Browsable(false)]
        public virtual double? SMinForce { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Transient Force")]
        [JsonIgnore]
        public virtual string SurgeMinForce
        {
            get
            {
                if (SMinForce == null)
                    return "";

                var sUnit = "";
                if (this.DisplayUnit)
                    sUnit = " " + (this.FlowUnit < FlowUnit.LPS ? "lbf" : "KN");

                return Math.Round((double)SMinForce, 2).ToString() + sUnit;
            }
        }

        [Browsable(false)]
        public virtual double? SAvgForce { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Transient Force")]
        [JsonIgnore]
        public virtual string SurgeAvgForce
        {
            get
            {
                if (SAvgForce == null)
                    return "";

                var sUnit = "";
                if (this.DisplayUnit)
                    sUnit = " " + (this.FlowUnit < FlowUnit.LPS ? "lbf" : "KN");

                return Math.Round((double)SAvgForce, 2).ToString() + sUnit;
            }
        }

        #endregion

        #endregion

    }
}
