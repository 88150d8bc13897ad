/*
 * Models a storage tank node for a property-grid editor: input properties are grouped by Category
 * attributes, and read-only getters turn simulation results into display text. Results arrive as
 * per-step dictionaries in Output, a positional Summary array, MSX dictionaries, and nullable
 * outage and surge values. Callers store one loaded step in Output[0] and set units through
 * SetFlowUnit, SetPressureUnit, SetDisplayUnit and UnitInfos; those values then pick the index and
 * unit labels for every output getter. Missing or unreadable results come back as null, an empty
 * string or 0, never as an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;

using CyneTra.Core.Common;
using CyneTra.Core.Info;

using CyneTra.Editor;

namespace CyneTra.Core.Water
{
    public class Tank : INode
    {
        /// <summary>
        /// Element-specific information such as X,Y coordinates, id, etc.
        /// (Read from the .inp file.)
        /// </summary>        
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        /// <summary>
        /// Primary key; the constructor also assigns a fresh Guid, so a new Tank has a non-empty
        /// UID before it is ever stored.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        [JsonIgnore]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// Limited to 64 characters for storage and shown read-only in the grid, so it is set by
        /// code rather than edited by the user.
        /// </summary>
        [StringLength(64)]
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Tank ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }        

        /// <summary>
        /// Hidden from the grid; set from outside and not read anywhere in this class.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; }

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double X { get; set; }

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double Y { get; set; }

        #region "output"

        /// <summary>
        /// One dictionary per time step, keyed by result names this class reads: "Flow", "Head",
        /// "Level", "Pressure", "Quality", "Volume", "% Full" and "Overflow". TimeStep selects the
        /// entry, and SetTimeStep keeps it at 0, so only Output[0] is read.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Positional summary statistics read by GetSummaryValue: 0/1/8 are min/max/avg net flow,
        /// 2/3/9 min/max/avg head, 6/7/11 min/max/quality.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Only the two GetOutputValue overloads test this flag, so Flow, Head, Pressure and the
        /// fallback branch of Quality go blank for an inactive tank. Level, Volume, Fullness,
        /// Overflow and the summary getters read their data directly and are not affected.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        #endregion





        [Category(@"2: Hydraulic")]
        [Description("The elevation of the bottom of the tank, where water level is zero (ft or m).")]
        public virtual float Elevation { get; set; }

        [Category(@"2: Hydraulic")]
        [Description("Tank diameter (ft or m). For cylindrical tanks this is the actual diameter. For square or rectangular tanks it can be an equivalent diameter equal to 1.128 times the square root of the cross-sectional area. For tanks whose geometry will be described by a curve it can be set to any value.")]
        public virtual float Diameter { get; set; }

        [Category(@"2: Hydraulic")]
        [DisplayName("Init. Level")]
        [Description("The height of the water surface above the bottom elevation of the tank at the start of the simulation (ft or m). This is a required property and must be between the Minimum Level and Maximum Level.")]
        public virtual float? InitLevel { get; set; } // Required ( > 0.0m or > 0.0ft)

        [Category(@"2: Hydraulic")]
        [DisplayName("Min. Level")]
        [Description("Minimum water surface elevation above the tank bottom (ft or m). The tank will not be allowed to drain below this level.")]
        public virtual float? MinLevel { get; set; } // Required

        [Category(@"2: Hydraulic")]
        [DisplayName("Max. Level")]
        [Description("Maximum water surface elevation above the tank bottom(ft or m).The tank will not be allowed to fill above this level unless Can Overflow is set to true.")]
        public virtual float? MaxLevel { get; set; } // Required

        [Category(@"2: Hydraulic")]
        [DisplayName("Can Overflow")]
        [Description("Indicates if level can exceed maximum.")]
        public virtual bool CanOverflow { get; set; } = false;


        [Category(@"2: Hydraulic")]
        [DisplayName("Min. Volume")]        
        [Description("Optional property used to describe the bottom geometry of non-cylindrical tanks when a full volume–depth curve is not provided (ft3 or m3).")]
        public virtual float? MinVolume { get; set; }

        [Category(@"2: Hydraulic")]        
        [DisplayName("Level Pattern ID")]
        [Description("ID of time pattern that describes how tank water level varies with time.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public virtual string LevelPattern { get; set; } = ""; // Optional

        [Category(@"2: Hydraulic")]
        [DisplayName("Volume Curve")]
        [Description("Curve describing the relationship between tank volume and water level. If not specified, the tank is assumed to be cylindrical.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public virtual string VolumeCurveId { get; set; }

        [Category(@"3: Water Quality")]
        [DisplayName("Mixing Model")]
        [Description("Tank mixing models:\n Completely Mixed (MIXED)\n Two-Compartment Mixing (TWO_COMP)\n Plug Flow (FIFO)\n Stacked Plug Flow (LIFO)")]
        public virtual MixType MixingModel { get; set; }

        [Category(@"3: Water Quality")]
        [DisplayName("Mixing Fraction")]
        [Description("Represents the fraction of the total tank volume devoted to the inlet / outlet compartment. Only applies to the two-compartment model.")]
        public virtual float? MixingFraction { get; set; }

        [Category(@"3: Water Quality")]
        [DisplayName("Bulk Coeff.")]
        public virtual float? BulkReactionCoeff { get; set; }

        [Category(@"3: Water Quality")]
        [DisplayName("Init. Quality")]
        [Description("Water quality level in the tank at the start of the simulation.")]
        public virtual double? InitQuality { get; set; }

        [Category(@"3: Water Quality")]
        [DisplayName("Source Type")]
        [Description("A modifier for Source Quality in the Water Quality Simulation Model to indicate that it's value is a Concentration, a Mass booster, a SetPoint, or a FlowPaced")]
        public virtual SourceType? SourceType { get; set; }

        [Category(@"3: Water Quality")]
        [DisplayName("Source Quality")]
        [Description("Quality of any water entering the network at this location.")]
        public virtual float? SourceQuality { get; set; }

        [Category(@"3: Water Quality")]
        [DisplayName("Source Pattern")]
        [Description("The ID of the time pattern used to characterize time variation in Water Quality.")]
        public virtual string SourcePatternId { get; set; }



        [Browsable(false)]
        public FlowUnit FlowUnit { get; set; }             

        /// <summary>
        /// Whatever step number is passed, TimeStep ends up 0, which matches the single-step layout
        /// of Output.
        /// </summary>
        public void SetTimeStep(int nTimeStep)
        {
            // Output holds only the loaded period (the callers read one step into Output[0] before
            // calling this), so every step shows Output[0].
            TimeStep = 0;
        }

        /// <summary>
        /// Sets the flow unit; Flow and the net-flow summaries use its lowercase name as the
        /// default label, and its position relative to LPS chooses ft/ft3 or m/m3 labels and the
        /// branch taken in GetPressure.
        /// </summary>
        public void SetFlowUnit(FlowUnit nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }
        /// <summary>
        /// When false, every getter below omits its unit suffix, including the "%" in trace output
        /// and " hr" in OutageEmptyTime.
        /// </summary>
        public void SetDisplayUnit(bool displayUnit)
        {
            DisplayUnit = displayUnit;
        }

        [Browsable(false)]
        public PressureUnit PUnit { get; set; }

        /// <summary>
        /// Only used as a label: Pressure and the surge pressure getters append PUnit.ToString();
        /// GetPressure does no conversion based on it.
        /// </summary>
        public void SetPressureUnit(PressureUnit nPressureUnit)
        {
            PUnit = nPressureUnit;
        }

        /// <summary>
        /// Returns null when the tank is inactive, TimeStep is negative or past the end of Output,
        /// or Output is null. A missing key throws KeyNotFoundException inside the try and also
        /// yields null. Otherwise the raw float is interpolated, followed by a space and sUnit when
        /// DisplayUnit is true, for example 12.5 with "gpm" gives "12.5 gpm".
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {            
            if (Active == false) return null;

            if (TimeStep < 0 || Output == null) return null;
            if (Output.Count <= TimeStep) return null;

            try
            {
                return $"{Output[TimeStep][sParameter]}{(DisplayUnit == true ? " " + sUnit : "")}" ;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Numeric twin of the string overload with the same guards, but each failure returns 0, so
        /// callers cannot tell a missing value from a real zero.
        /// </summary>
        public float GetOutputValue(string sParameter)
        {            
            if (Active == false) return 0;

            if (TimeStep < 0 || Output == null) return 0;
            if (Output.Count <= TimeStep) return 0;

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
        /// The label defaults to the lowercased FlowUnit name (GPM gives "gpm"); when UnitInfos is
        /// set, its FLOW entry replaces that label.
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]        
        [DisplayName("Net Flow")]
        [JsonIgnore]
        public virtual string Flow
        {
            get
            {
                var sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[(int)UnitIndex.FLOW].Unit;

                return GetOutputValue("Flow", 2, sUnit);
            }            
        }

        
        /// <summary>
        /// The head label comes from FlowUnit alone ("ft" for units ordered before LPS, "m"
        /// otherwise); unlike Flow and Volume it ignores UnitInfos.
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Head {
            get
            {
                var sUnit = ((int)FlowUnit) < (int)FlowUnit.LPS ? "ft" : "m";
                return GetOutputValue("Head", 2, sUnit);
            }            
        }
        

        
        /// <summary>
        /// Reads Output directly and rounds to two decimals, so 3.14159 with a flow unit before LPS
        /// shows as "3.14 ft". A missing "Level" key throws inside the try and returns null.
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Level { 
            get
            {
                if (TimeStep < 0 || Output == null) return null;
                if (Output.Count <= TimeStep) return null;
                var sUnit = ((int)FlowUnit) < (int)FlowUnit.LPS ? "ft" : "m";
                try
                {
                    var sOutput = Math.Round((double)Output[TimeStep]["Level"], 2)
                        + (DisplayUnit == true ? " " + sUnit : "");
                                            
                    return sOutput;
                }
                catch
                {
                    return null;
                }
            }            
        }

        

        /// <summary>
        /// Value comes straight from the "Pressure" output entry; no conversion from head is done
        /// here, only the PUnit label is added.
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Pressure {
            get
            {
                var sUnit = PUnit.ToString();
                return GetOutputValue("Pressure", 2, sUnit);
            }            
        }

        
        /// <summary>
        /// Non-empty TraceOutput takes priority over the stored "Quality" result. Each entry
        /// becomes "key: value" rounded to two places, with "%" when DisplayUnit is true, joined by
        /// single spaces in the dictionary's enumeration order; {"R1": 40.123, "J2": 59.877} gives
        /// "R1: 40.12% J2: 59.88%". With no trace data it falls back to GetOutputValue with an
        /// empty unit.
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality {
            get
            {
                if (TraceOutput != null && TraceOutput.Count > 0)
                {
                    string sOutput = "";
                    foreach (var kvp in TraceOutput)
                    {
                        var sOut = $"{kvp.Key}: {Math.Round((double)kvp.Value, 2)}{(DisplayUnit == true ? "%" : "")}";
                        if(string.IsNullOrEmpty(sOutput))
                        {
                            sOutput = sOut;
                        }
                        else
                        {
                            sOutput = sOutput + " " + sOut;
                        }
                    }
                    return sOutput;
                }
                else
                {
                    return GetOutputValue("Quality", 2, "");
                }
            }            
        }

        
        /// <summary>
        /// The label starts as ft3 or m3 by FlowUnit and is replaced by the VOLUME entry of
        /// UnitInfos when present. A missing "Volume" key returns null through the explicit
        /// ContainsKey check instead of the catch.
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Volume {
            get
            {                
                if(TimeStep < 0 || Output == null) return null;
                if(Output.Count <= TimeStep) return null;

                var sUnit = ((int)FlowUnit) < (int)FlowUnit.LPS ? "ft3" : "m3";
                try
                {
                    if (UnitInfos != null)
                        sUnit = UnitInfos[(int)UnitIndex.VOLUME].Unit;

                    if (!Output[TimeStep].ContainsKey("Volume")) return null;
                    var sOutput = Math.Round((double)Output[TimeStep]["Volume"], 2)
                    + (DisplayUnit == true ? " " + sUnit : "");
                    
                    return sOutput;
                }
                catch
                {
                    return null;
                }
            }            
        }

        /// <summary>
        /// Numeric, so each failure (no Output, step out of range, missing "% Full" key) returns 0
        /// rather than null; a value of 87.456 is shown as 87.46.
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [DisplayName("% Full")]
        [JsonIgnore]
        public virtual float Fullness
        {
            get
            {
                if (TimeStep < 0 || Output == null) return 0;
                if (Output.Count <= TimeStep) return 0;
                try
                {
                    if (!Output[TimeStep].ContainsKey("% Full")) return 0;
                    return (float)Math.Round((double)Output[TimeStep]["% Full"], 2);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Uses the same unit choice as Volume, ft3/m3 or the UnitInfos VOLUME label, and returns
        /// null when the step has no "Overflow" entry.
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Overflow
        {
            get
            {
                if (TimeStep < 0 || Output == null) return null;
                if (Output.Count <= TimeStep) return null;
                var sUnit = ((int)FlowUnit) < (int)FlowUnit.LPS ? "ft3" : "m3";
                try
                {
					if (UnitInfos != null)  sUnit = UnitInfos[(int)UnitIndex.VOLUME].Unit;

					if (!Output[TimeStep].ContainsKey("Overflow")) return null;
					var sOutput = Math.Round((double)Output[TimeStep]["Overflow"], 2)
                    + (DisplayUnit == true ? " " + sUnit : "");

                    return sOutput;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns null when Summary is null or nIndex is past its end; a negative index throws
        /// inside the try and also gives null. The value is interpolated unrounded, with " " plus
        /// sUnit when DisplayUnit is true.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (Summary == null) return null;

            if (Summary.Length <= nIndex) return null;
                        

            try
            {
                return $"{Summary[nIndex]}{(DisplayUnit == true ? " " + sUnit : "")}";
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Stored value shown as is; nothing in this class computes or rounds it.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Turnover Time (Days)")]
        public virtual double? Turnover { get; set; }

        /// <summary>
        /// Raw total overflow volume behind TotalOverflow; null means no result, which the display
        /// getter shows as an empty string.
        /// </summary>
        [Browsable(false)]
        public virtual double? TotalOFlow { get; set; }

        /// <summary>
        /// Returns "" rather than null when TotalOFlow has no value. The unit is resolved only when
        /// DisplayUnit is true: ft3/m3 by FlowUnit, overridden by UnitInfos VOLUME, so 1234.567
        /// might show as "1234.57 m3".
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Total Overflow")]
        public virtual string TotalOverflow
        {
            get
            {
                if (TotalOFlow.HasValue == false)
                    return "";

                var sUnit = "";
                if (DisplayUnit == true)
                {
                    sUnit = ((int)FlowUnit) < (int)FlowUnit.LPS ? "ft3" : "m3";
					if (UnitInfos != null) sUnit = UnitInfos[(int)UnitIndex.VOLUME].Unit;
					sUnit = " " + sUnit;
                }

                return Math.Round(TotalOFlow.Value, 2) + sUnit;
            }
        }

        /// <summary>
        /// Summary index 0; the label follows the same FlowUnit/UnitInfos rule as Flow.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Net Flow")]
        [JsonIgnore]
        public virtual string MinNetFlow
        {
            get
            {
                var sUnit = FlowUnit.ToString().ToLower();
				if (UnitInfos != null)
					sUnit = UnitInfos[(int)UnitIndex.FLOW].Unit;

				return GetSummaryValue(0, 2, sUnit);
            }
        }

        /// <summary>
        /// Summary index 1, with the same flow label rule.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Net Flow")]
        [JsonIgnore]
        public virtual string MaxNetFlow {
            get
            {
                var sUnit = FlowUnit.ToString().ToLower();
				if (UnitInfos != null)
					sUnit = UnitInfos[(int)UnitIndex.FLOW].Unit;

				return GetSummaryValue(1, 2, sUnit);
            }
        }

        /// <summary>
        /// Average net flow sits at summary index 8, not next to the min/max entries.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Net Flow")]
        [JsonIgnore]
        public virtual string AvgNetFlow
        {
            get
            {
                var sUnit = FlowUnit.ToString().ToLower();
				if (UnitInfos != null)
					sUnit = UnitInfos[(int)UnitIndex.FLOW].Unit;

				return GetSummaryValue(8, 2, sUnit);
            }
        }

        /// <summary>
        /// Summary index 2; the label comes from FlowUnit only, ft or m.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Head")]
        [JsonIgnore]
        public virtual string MinHead {
            get
            {
                var sUnit = ((int)FlowUnit) < (int)FlowUnit.LPS ? "ft" : "m";
                return GetSummaryValue(2, 2, sUnit);
            }            
        }

        /// <summary>
        /// Summary index 3, with the same ft/m rule as MinHead.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Head")]
        [JsonIgnore]
        public virtual string MaxHead {
            get
            {
                var sUnit = ((int)FlowUnit) < (int)FlowUnit.LPS ? "ft" : "m";
                return GetSummaryValue(3, 2, sUnit);
            }            
        }

        /// <summary>
        /// Average head sits at summary index 9.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Head")]
        [JsonIgnore]
        public virtual string AvgHead {
            get
            {
                var sUnit = ((int)FlowUnit) < (int)FlowUnit.LPS ? "ft" : "m";
                return GetSummaryValue(9, 2, sUnit);
            }            
        }

        /// <summary>
        /// Summary index 6, with no unit; when DisplayUnit is true GetSummaryValue still appends a
        /// single space.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Quality")]
        [JsonIgnore]
        public virtual string MinQuality {
            get
            {
                var sUnit = "";
                return GetSummaryValue(6, 2, sUnit);
            }                        
        }

        /// <summary>
        /// Summary index 7, with no unit, like MinQuality.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Quality")]
        [JsonIgnore]
        public virtual string MaxQuality {
            get
            {
                var sUnit = "";
                return GetSummaryValue(7, 2, sUnit);
            }            
        }

        /// <summary>
        /// Average quality sits at summary index 11.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Quality")]
        [JsonIgnore]
        public virtual string AvgQuality
        { 
            get
            {
                var sUnit = "";
                return GetSummaryValue(11, 2, sUnit);
            }            
        }

        /// <summary>
        /// Raw outage supply volume behind OutageSupply; ClearOutageResults sets it back to null.
        /// </summary>
        [Browsable(false)]
        public virtual double? OutageVol { get; set; }

        /// <summary>
        /// Unlike the other volume getters this one rounds to three decimals and uses "Mgal"
        /// instead of ft3 for units before LPS; it ignores UnitInfos. 0.12345 with GPM shows as
        /// "0.123 Mgal".
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Outage: Total Supply")]
        [JsonIgnore]
        public virtual string OutageSupply
        {
            get
            {
                if (OutageVol.HasValue == false)
                    return "";

                var sUnit = "";
                if (DisplayUnit == true)
                    sUnit = " " + (((int)FlowUnit) < (int)FlowUnit.LPS ? "Mgal" : "m3");

                return Math.Round(OutageVol.Value, 3) + sUnit;
            }
        }

        /// <summary>
        /// Raw draining duration behind OutageEmptyTime, in hours going by its label; reset by
        /// ClearOutageResults.
        /// </summary>
        [Browsable(false)]
        public virtual double? OutageEmpty { get; set; }

        /// <summary>
        /// Returns "" when no outage result is stored; otherwise rounds to two places and appends "
        /// hr" when DisplayUnit is true.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Outage: Draining Duration")]
        [JsonIgnore]
        public virtual string OutageEmptyTime
        {
            get
            {
                if (OutageEmpty.HasValue == false)
                    return "";

                var sUnit = "";
                if (DisplayUnit == true)
                    sUnit = " hr";

                return Math.Round(OutageEmpty.Value, 2) + sUnit;
            }
        }

        /// <summary>
        /// Tri-state: null means no earthquake result, which ClearEarthquakeResults restores.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName(" Earthquake: Out of Service")]
        public virtual bool? QuakeOut { get; set; }

        /// <summary>
        /// Clears both outage values, so OutageSupply and OutageEmptyTime show empty strings until
        /// new results are stored.
        /// </summary>
        public void ClearOutageResults()
        {
            OutageVol = null;
            OutageEmpty = null;
        }

        public void ClearEarthquakeResults()
        {
            QuakeOut = null;
        }


        /// <summary>
        /// Returns only the first MSX result set, mirroring the single-step use of Output; null
        /// when the list is null or empty.
        /// </summary>
        public Dictionary<string, double> GetMSXResults()
        {
            if (MsxResults == null || MsxResults.Count < 1) return null;

            return MsxResults[0];
        }
        
        /// <summary>
        /// Per-step MSX species results; like Output, only index 0 is read, by GetMSXResults and
        /// MsxOutput.
        /// </summary>
        [Category("6: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public List<Dictionary<string, double>> MsxResults { get; set; }
        

        /// <summary>
        /// Builds a new adapter over MsxResults[0] on every read so the grid can expand the species
        /// values; null when there are no results.
        /// </summary>
        [Category("6: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX  Output")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public DictionaryPropertyGridAdapter MsxOutput
        {
            get
            {
                if (MsxResults == null || MsxResults.Count < 1) return null;
                return new DictionaryPropertyGridAdapter(MsxResults[0]);
            }
        }

        /// <summary>
        /// Always returns a new adapter, passing MsxSummary even when it is null.
        /// </summary>
        [Category("6: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX Summary")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SummaryDictionaryPropertyGridAdapter MsxOutputSummary
        {
            get
            {
                return new SummaryDictionaryPropertyGridAdapter(MsxSummary);
            }
        }

        

        /// <summary>
        /// Per-species summary as a three-value tuple, handed unchanged to the summary adapter.
        /// </summary>
        [Category("6: MSX")]
        [Browsable(false)]
        [JsonIgnore]
        public Dictionary<string, (double, double, double)> MsxSummary { get; set; } = null;

        /// <summary>
        /// Pressure is head minus the tank Elevation; for flow units before LPS the difference is
        /// then divided by 2.308. For example, head 123.08 over elevation 100 gives 23.08 / 2.308 =
        /// 10, while SI head 55.5 over elevation 50 gives 5.5. A null head yields null, which the
        /// surge getters show as "".
        /// </summary>
        public double? GetPressure(double? rHead)
        {
            if (!rHead.HasValue) return null;            

            double? rPressure = 0;

            if (((int)FlowUnit) < (int)FlowUnit.LPS)
                rPressure = (rHead - Elevation) / 2.308;
            else
                rPressure = (rHead - Elevation);

            return rPressure;
        }


        /// <summary>
        /// Raw surge maximum head; SurgeMaxHead shows it and SurgeMaxPressure converts it through
        /// GetPressure.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMaxHead { get; set; }

        /// <summary>
        /// Empty string when no surge result exists; the unit is ft or m by FlowUnit, and UnitInfos
        /// is not consulted.
        /// </summary>
        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Head")]
        [JsonIgnore]
        public virtual string SurgeMaxHead
        {
            get
            {
                if (SMaxHead.HasValue == false)
                    return "";

                var sUnit = "";
                if (DisplayUnit == true)
                    sUnit = " " + (((int)FlowUnit) < (int)FlowUnit.LPS ? "ft" : "m");

                return Math.Round(SMaxHead.Value, 2) + sUnit;
            }
        }

        /// <summary>
        /// Derived from SMaxHead via GetPressure, so it depends on Elevation and FlowUnit; only the
        /// label comes from PUnit.
        /// </summary>
        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Pressure")]
        [JsonIgnore]
        public virtual string SurgeMaxPressure
        {
            get
            {
                var rMax = GetPressure(SMaxHead);
                if (rMax.HasValue == false)
                    return "";

                var sUnit = "";
                if (DisplayUnit == true)
                    sUnit = " " + PUnit.ToString();

                return Math.Round(rMax.Value, 2) + sUnit;
            }
        }


        /// <summary>
        /// Raw surge minimum head, feeding SurgeMinHead and SurgeMinPressure.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMinHead { get; set; }

        /// <summary>
        /// Same formatting as SurgeMaxHead, applied to the minimum.
        /// </summary>
        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Head")]
        [JsonIgnore]
        public virtual string SurgeMinHead
        {
            get
            {
                if (SMinHead.HasValue == false)
                    return "";

                var sUnit = "";
                if (DisplayUnit == true)
                    sUnit = " " + (((int)FlowUnit) < (int)FlowUnit.LPS ? "ft" : "m");

                return Math.Round(SMinHead.Value, 2) + sUnit;
            }
        }

        /// <summary>
        /// Minimum head converted through GetPressure; "" when SMinHead is null.
        /// </summary>
        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Pressure")]
        [JsonIgnore]
        public virtual string SurgeMinPressure
        {
            get
            {
                var rMin = GetPressure(SMinHead);
                if (rMin.HasValue == false)
                    return "";

                var sUnit = "";
                if (DisplayUnit == true)
                    sUnit = " " + PUnit.ToString();

                return Math.Round(rMin.Value, 2) + sUnit;
            }
        }


        /// <summary>
        /// Raw surge average head, feeding SurgeAvgHead and SurgeAvgPressure.
        /// </summary>
        [Browsable(false)]
        public virtual double? SAvgHead { get; set; }

        /// <summary>
        /// Same formatting as the other surge head getters.
        /// </summary>
        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Head")]
        [JsonIgnore]
        public virtual string SurgeAvgHead
        {
            get
            {
                if (SAvgHead.HasValue == false)
                    return "";

                var sUnit = "";
                if (DisplayUnit == true)
                    sUnit = " " + (((int)FlowUnit) < (int)FlowUnit.LPS ? "ft" : "m");

                return Math.Round(SAvgHead.Value, 2) + sUnit;
            }
        }

        /// <summary>
        /// Average head converted through GetPressure, labelled with PUnit.
        /// </summary>
        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Pressure")]
        [JsonIgnore]
        public virtual string SurgeAvgPressure
        {
            get
            {
                var rAvg = GetPressure(SAvgHead);
                if (rAvg.HasValue == false)
                    return "";

                var sUnit = "";
                if (DisplayUnit == true)
                    sUnit = " " + PUnit.ToString();

                return Math.Round(rAvg.Value, 2) + sUnit;
            }
        }


        /// <summary>
        /// Source-trace percentages by key; when non-null and non-empty they replace the stored
        /// quality value in Quality.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public Dictionary<string, float> TraceOutput { get; set; }

        #region Default setting.


        /// <summary>
        /// Index into Output used by every per-step getter; negative values or values at or beyond
        /// Output.Count make them return null or 0.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;


		/// <summary>
		/// When set, entries at UnitIndex.FLOW and UnitIndex.VOLUME override the default flow and
		/// volume labels; head and pressure labels ignore it.
		/// </summary>
		[JsonIgnore]
		[Browsable(false)]
		public UnitInfo[] UnitInfos { get; set; } = null;


		/// <summary>
		/// Defaults to true, so unit suffixes appear until SetDisplayUnit(false) is called.
		/// </summary>
		[Browsable(false)]
        public bool DisplayUnit { get; set; } = true;
        #endregion

        /// <summary>
        /// Starts in GPM, which selects the ft/ft3 labels and the divided branch of GetPressure
        /// until SetFlowUnit changes it, and leaves TraceOutput null so Quality reads the stored
        /// "Quality" result.
        /// </summary>
        public Tank()
        {
            FlowUnit = FlowUnit.GPM;
            UID = Guid.NewGuid();
            TraceOutput = null;
        }
    }
}
