/*
 * Represents a valve link in a water network model: it holds the valve's editable inputs and turns
 * stored simulation results into display strings for a property grid. Results are filled in from
 * outside and formatted again on every read. They come from Output (one dictionary per time step,
 * chosen by TimeStep), Summary (a flat statistics array), TraceOutput, MsxResults, MsxSummary and
 * the surge S* numbers. Unit labels come from FlowUnit, PUnit and, when it is set, UnitInfos, so
 * these should be set before the grid reads any output property.
 */
namespace CyneTra.Core.Water
{
    using CyneTra.Core.Common;
    using CyneTra.Core.Info;
    using CyneTra.Core.Utl;
    using CyneTra.Editor;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Drawing.Design;

    /// <summary>
    /// The attributes drive three things: property-grid layout (Category, DisplayName, Browsable,
    /// ReadOnly), JSON serialization (JsonIgnore keeps computed and result properties out), and the
    /// database key (Key, DatabaseGenerated).
    /// </summary>
    public class Valve : ILink
    {
        /// <summary>
        /// A new valve defaults to GPM flow and gets a new random identifier. It starts with no
        /// trace results, so Quality reads the per-step Output value until TraceOutput is filled.
        /// </summary>
        public Valve()
        {
            this.FlowUnit = FlowUnit.GPM;
            UID = Guid.NewGuid();
            TraceOutput = null;
        }

        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        /// <summary>
        /// Marked as an identity key, but the constructor already assigns a Guid. Because it is
        /// excluded from JSON, a deserialized valve keeps the Guid from its constructor.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        [JsonIgnore]
        public virtual Guid UID { get; set; }

        [StringLength(64)]
        [ReadOnly(true)]
        [Category("(ID)")]
        [DisplayName("Valve ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Browsable(false)]
        public int NetworkIndex { get; set; }

        [Required]
        [ReadOnly(true)]
        [Category("1: Geometry")]
        [DisplayName("From")]
        [Description("Start node of the valve.")]
        [Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        public virtual string FromNodeId { get; set; }

        [Required]
        [ReadOnly(true)]
        [Category("1: Geometry")]
        [DisplayName("To")]
        [Description("End node of the valve.")]
        [Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        public virtual string ToNodeId { get; set; }

        /// <summary>
        /// Element i holds the named results for time step i. The getters read it with the keys
        /// Flow, Headloss, Quality, Status, UpPress and DownPress, at index TimeStep.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Read by fixed slot: 0 and 1 are minimum and maximum flow, 10 is average flow, and 8, 9
        /// and 14 are minimum, maximum and average quality. If the array is too short for a slot,
        /// the matching property shows null.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public Double[] Summary { get; set; }

        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Valve Curve")]
        [TypeConverter(typeof(BaseStringConverter))]
        [Description("For GPV, it is a head loss curve (x: flow, y: head loss). For TCV, it is a minor loss curve (x: valve openess percentage, y: minor loss coefficient). For PCV, it is a valve characteristic curve (x: valve openess percentage, y: relative discharge coefficient in percentage). For flow-modulated PRV, the curve represents the pressure setting (y axis) versus flow rate (x axis) in user input units.")]
        public virtual string ValveCurveId { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Valve Pattern")]
        [TypeConverter(typeof(BaseStringConverter))]
        [Description("Pattern ID of control valve settings. (For PRV, PSV and FCV only.)")]
        public virtual string Pattern { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Minor Loss Coeff.")]
        [Description("Unitless minor loss coefficient that applies when the valve is completely opened.")]
        public virtual float MinorLoss { get; set; }

        [Browsable(false)]
        public FlowUnit FlowUnit { get; set; }

        public void SetTimeStep( int nTimeStep)
        {
            this.TimeStep = 0;
        }

        public void SetFlowUnit( FlowUnit nFlowUnit)
        {
            this.FlowUnit = nFlowUnit;
        }

        public void SetDisplayUnit( bool displayUnit)
        {
            this.DisplayUnit = displayUnit;
        }

        [Browsable(false)]
        public PressureUnit PUnit { get; set; }
        public void SetPressureUnit(PressureUnit nPressureUnit)
        {
            PUnit = nPressureUnit;
        }

        /// <summary>
        /// Looks up sParameter in the dictionary for the current TimeStep and appends a space plus
        /// sUnit when DisplayUnit is true. It returns null when the valve is inactive, Output is
        /// null, TimeStep is negative or at or past Output.Count, or the key is missing (the lookup
        /// exception is caught). For example, a Flow of 12.5 with unit gpm gives "12.5 gpm". The
        /// float is written with its default ToString and is not rounded.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if(!Active)
                return null;

            if (this.TimeStep >= 0 && this.Output != null &&
                this.Output.Count > this.TimeStep)
            {
                try
                {
                    return this.Output[this.TimeStep][sParameter].ToString() + (this.DisplayUnit? " " + sUnit :"");
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Numeric form of the lookup above with the same guards, but it returns 0 instead of null,
        /// so a missing value reads the same as a real zero.
        /// </summary>
        public float GetOutputValue(string sParameter)
        {
            if (!Active)
                return 0f;

            if (this.TimeStep >= 0 && this.Output != null &&
                this.Output.Count > this.TimeStep)
            {
                try
                {
                    return this.Output[this.TimeStep][sParameter];
                }
                catch
                {
                    return 0f;
                }
            }
            return 0f;
        }
        [Category("3: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Flow
        {
            get
            {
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
                string sUnit = (int)this.FlowUnit < 5? "ft":"m";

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
                if (TraceOutput != null && TraceOutput.Count > 0)
                {
                    string sOut = "";
                    foreach ( KeyValuePair<string,float> val in TraceOutput)
                    {
                        string sVal = val.Key + ": " + Math.Round(val.Value,2).ToString() + (this.DisplayUnit ? "%" : "");
                        // The first entry starts the string, which keeps a leading space out of
                        // the result.
                        if (string.IsNullOrEmpty(sOut))
                        { 
                            sOut = sVal; }

                        else 
                        {
                            sOut = sOut + " " + sVal;
                        }
                    }
                    return sOut;

                }
                else
                {

                    return GetOutputValue("Quality", 2, "");
                }
            }
        }
        /// <summary>
        /// A null or empty dictionary makes Quality fall back to the Output lookup.
        /// </summary>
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
                string status = "Open";
                if (this.TimeStep >= 0 && this.Output != null &&
                    this.Output.Count > this.TimeStep)
                {
                    if (this.Output[this.TimeStep]["Status"] <= 2)
                        status = "Closed";
                }
                    return status;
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
                string sUnit = this.PUnit.ToString();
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
                string sUnit = this.PUnit.ToString();
                return GetOutputValue("DownPress", 2, sUnit);
            }
        }

        /// <summary>
        /// Reads one Summary slot and appends a space plus sUnit when DisplayUnit is true. A null
        /// array, or an index at or past its length, gives null. Unlike the per-step lookups, it
        /// does not check Active, and the double is not rounded.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (this.Summary == null || !(this.Summary.Length > nIndex))
                return null;

            try
            {
                return this.Summary[nIndex].ToString() + (this.DisplayUnit ? " " + sUnit : "");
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
                string sUnit = this.FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;

                // Minimum flow is slot 0 and uses the same label rules as Flow.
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
                // Average flow is in slot 10, not next to minimum and maximum at 0 and 1.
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
                string sUnit = "";
                // The quality summaries pass an empty label. With DisplayUnit true the text still
                // ends in a single space, because the space is added before the label whether or
                // not the label is empty.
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
                string sUnit ="";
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
                string sUnit = "";
                return GetSummaryValue(14, 2, sUnit);
            }
        }

        /// <summary>
        /// Returns only the first result dictionary, or null when MsxResults is null or empty.
        /// Later entries are not reachable through this method or through MsxOutput.
        /// </summary>
        public Dictionary<string, double> GetMSXResults()
        {
            if(MsxResults==null || MsxResults.Count<1)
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
            get
            {
                if (MsxResults == null || MsxResults.Count < 1)
                    return null;

                // A new adapter is built on every read over the first result set, which converts
                // implicitly because Dictionary implements the non-generic IDictionary.
                return new DictionaryPropertyGridAdapter(MsxResults[0]);
            }
        }


        [Category("5: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX Summary")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SummaryDictionaryPropertyGridAdapter MsxOutputSummary
        {
            // Builds a new adapter over MsxSummary on every read, even when MsxSummary is null.
            // MsxOutput, by contrast, returns null when there are no results.
            get
            {
                return new SummaryDictionaryPropertyGridAdapter(MsxSummary);
            }
        }

        /// <summary>
        /// Turns a flow into mean velocity through a circle of size Diameter; a null flow, a null
        /// Diameter, or a Diameter of zero or less gives null. The source unit is FlowUnit, or
        /// UnitInfos[1].UnitType when UnitInfos is set, while the US or metric branch follows
        /// FlowUnit alone. For US units, 1 cfs through a 12 inch valve gives 1 / (π·0.5²) ≈ 1.27
        /// ft/s.
        /// </summary>
        public Nullable<double> GetVelocity(Nullable<double> rFlow)
        {
            if (!rFlow.HasValue || !Diameter.HasValue || Diameter <= 0)
                return null;

            Nullable<double> vel = null;
            // take care of unit
            FlowUnit fUnit = this.FlowUnit;
            if (UnitInfos != null)
                fUnit = (FlowUnit)UnitInfos[1].UnitType;

            if ((int)this.FlowUnit < 5)
            {
                // Flow is converted to cubic feet per second and Diameter is read as inches, so
                // Diameter / 24 is the radius in feet.
                var m3_flow = ModelUtl.FlowUnitConversion(rFlow.Value, fUnit, FlowUnit.CFS);
                // The result goes through float before it is stored in the double, so only single
                // precision is kept.
                vel = (float)(m3_flow / (Math.PI * Math.Pow((Diameter.Value / 24.0), 2)));
            }
            else
            {
                // Cubic metres per hour divided by 3600 gives cubic metres per second; Diameter is
                // read as millimetres, so Diameter / 2000 is the radius in metres.
                var m3_flow = ModelUtl.FlowUnitConversion(rFlow.Value, fUnit, FlowUnit.CMH) / 3600;
                vel = (float)(m3_flow / (Math.PI * Math.Pow((Diameter.Value / 2000.0), 2)));
            }
            // in m/s or ft/s

            return vel;
        }

        /// <summary>
        /// Surge results are stored as plain numbers. Each has a formatted Surge* property that
        /// shows an empty string when the number is null.
        /// </summary>
        [Browsable(false)]
        public virtual Nullable<double> SMaxFlow { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Flow")]
        [JsonIgnore]
        public virtual string SurgeMaxFlow
        {
            // Rounds to two places and adds the Flow label with a leading space only when
            // DisplayUnit is true. For example, 123.456 with GPM gives "123.46 gpm".
            get
            {
                if (!SMaxFlow.HasValue)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                {
                    sUnit = " " + this.FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }

                return Math.Round(SMaxFlow.Value, 2).ToString() + sUnit;
            }
        }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Velocity")]
        [JsonIgnore]
        public virtual string SurgeMaxVelocity
        {
            // The velocity comes from SMaxFlow through GetVelocity, so a missing flow or a
            // Diameter of zero or less shows an empty string. The label follows the same below-5
            // FlowUnit split as Headloss.
            get
            {
                Nullable<double> vel = GetVelocity(SMaxFlow);

                if (!vel.HasValue)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + ((int)this.FlowUnit < 5 ? "ft/s" : "m/s");

                return Math.Round(vel.Value, 2).ToString() + sUnit;
            }
        }

        [Browsable(false)]
        public virtual Nullable<double> SMinFlow { get; set; }
        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Flow")]
        [JsonIgnore]
        public virtual string SurgeMinFlow
        {
            get
            {
                // Same formatting as SurgeMaxFlow, applied to SMinFlow.
                if (!SMinFlow.HasValue)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                {
                    sUnit = " " + this.FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }

                return Math.Round(SMinFlow.Value, 2).ToString() + sUnit;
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
                // Same as SurgeMaxVelocity, with SMinFlow as input.
                Nullable<double> vel = GetVelocity(SMinFlow);

                if (!vel.HasValue)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + ((int)this.FlowUnit < 5 ? "ft/s" : "m/s");

                return Math.Round(vel.Value, 2).ToString() + sUnit;
            }
        }

        [Browsable(false)]
        public virtual Nullable<double> SAvgFlow { get; set; }
        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Flow")]
        [JsonIgnore]
        public virtual string SurgeAvgFlow
        {
            get
            {
                // Same formatting as SurgeMaxFlow, applied to SAvgFlow.
                if (!SAvgFlow.HasValue)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                {
                    sUnit = " " + this.FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }

                return Math.Round(SAvgFlow.Value, 2).ToString() + sUnit;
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
                // Same as SurgeMaxVelocity, with SAvgFlow as input.
                Nullable<double> vel = GetVelocity(SAvgFlow);
                if (!vel.HasValue)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + ((int)this.FlowUnit < 5 ? "ft/s" : "m/s");

                return Math.Round(vel.Value, 2).ToString() + sUnit;
            }
        }

        [Browsable(false)]
        public virtual Nullable<double> SMaxForce { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Transient Force")]
        [JsonIgnore]
        public virtual string SurgeMaxForce
        {
            // The label is lbf on the US side and KN otherwise. The stored number is only rounded
            // to two places and is not converted.
            get
            {
                if (!SMaxForce.HasValue)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + ((int)this.FlowUnit < 5 ? "lbf" : "KN");

                return Math.Round(SMaxForce.Value, 2).ToString() + sUnit;
            }
        }

        [Browsable(false)]
        public virtual Nullable<double> SMinForce { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Transient Force")]
        [JsonIgnore]
        public virtual string SurgeMinForce
        {
            get
            {
                // Same as SurgeMaxForce, for SMinForce.
                if (!SMinForce.HasValue)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + ((int)this.FlowUnit < 5 ? "lbf" : "KN");

                return Math.Round(SMinForce.Value, 2).ToString() + sUnit;
            }
        }

        [Browsable(false)]
        public virtual Nullable<double> SAvgForce { get; set; }

        [Category("6: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Transient Force")]
        [JsonIgnore]
        public virtual string SurgeAvgForce
        {
            get
            {
                // Same as SurgeMaxForce, for SAvgForce.
                if (!SAvgForce.HasValue)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + ((int)this.FlowUnit < 5 ? "lbf" : "KN");

                return Math.Round(SAvgForce.Value, 2).ToString() + sUnit;
            }
        }

        #region General Properties

        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        #endregion

        [Category("2: Hydraulic")]
        [DisplayName("Type")]
        [Description("Valve type")]
        public virtual Nullable<ValveType> ValveType { get; set; } = global::CyneTra.Core.Water.ValveType.PRV;

        [Category("2: Hydraulic")]
        public virtual Nullable<float> Diameter { get; set; } = 12;

        [Category("2: Hydraulic")]
        [DisplayName("Init. Setting")]
        public virtual Nullable<float> InitialSetting { get; set; } = 0f;

        [Category("2: Hydraulic")]
        [DisplayName("Initial Status")]
        [Description("Initial status can be Open or Closed. If initial status is None, the control valve is active. If initial status is Open or Closed, the setting of the valve is ignored.")]
        public virtual Nullable<ValveStatus> InitialStatus { get; set; } = global::CyneTra.Core.Common.ValveStatus.None;

        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        [Category("5: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public Dictionary<string, (double, double, double)> MsxSummary { get; set; } = null;
    }

}
