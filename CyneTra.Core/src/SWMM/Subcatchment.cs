/*
 * Holds one subcatchment's input parameters and its simulation results so a property grid can show
 * them and Newtonsoft can save them. Input values sit in numbered grid categories, with defaults
 * set by property initializers. Result properties are read-only and marked JsonIgnore, so they are
 * left out of saved JSON. Results come in two shapes: Output, a list of name-to-value dictionaries
 * indexed by TimeStep, and Summary, a flat array read by position. The result getters go through
 * GetOutputValue or GetSummaryValue, and FlowUnit and DisplayUnit decide which unit text follows
 * each number.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// The System.ComponentModel attributes on each property control how a property grid groups,
    /// names, hides and edits it, and Newtonsoft's JsonIgnore marks what is left out when the
    /// object is serialized.
    /// </summary>
    public class Subcatchment : IAsset
    {
        #region Properties
        #region Parameters
        #region (ID)
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Subcatchment ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }
        #endregion

        #region 1: General
        [Category("1: General")]
        [DisplayName("Rain Gage")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string Raingage { get; set; }

        [Category("1: General")]
        [DisplayName("Outlet")]
        [Description("ID of the node or subcatchment that receives runoff from the subcatchment.")]
        [Editor(typeof(SubcatchOutletEditor), typeof(UITypeEditor))]
        public string Outlet { get; set; }

        [Category("1: General")]
        [Description("Area of the subcatchment (ac or ha).")]
        public double Area { get; set; }

        [Category("1: General")]
        [Description("Characteristic width of the subcatchment (ft or m).")]
        public double Width { get; set; }

        [Category("1: General")]
        [DisplayName("% Slope")]
        [Description("The subcatchment’s slope (percent).")]
        public double Slope { get; set; }

        [Category("1: General")]
        [DisplayName("% Imperv")]
        [Description("Percentage of the subcatchment’s area that is impervious.")]
        public double Imperv { get; set; } = 25;

        [Category("1: General")]
        [DisplayName("Curb Length")]
        [Description("Total curb length (any length units) used to describe pollutant buildup. Use 0 if not applicable.")]
        public double CurbLength { get; set; }

        [Category("1: General")]
        [DisplayName("Snow Pack")]
        [Description("Optional ID of a snow pack that characterizes snow accumulation and melting over the subcatchment.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string SnowPack { get; set; }
        #endregion

        #region 2: Subarea
        [Category("2: Subarea")]
        [DisplayName("N-Imperv")]
        [Description("Manning's coefficient (n) for overland flow over the impervious sub-area.")]
        public double Nimp { get; set; } = 0.01;

        [Category("2: Subarea")]
        [DisplayName("N-Perv")]
        [Description("Manning's coefficient (n) for overland flow over the pervious sub-area.")]
        public double Nperv { get; set; } = 0.1;

        [Category("2: Subarea")]
        [DisplayName("Dstore-Imperv")]
        [Description("Depression storage for the impervious sub-area (in or mm).")]
        public double DstoreImp { get; set; } = 0.05;

        [Category("2: Subarea")]
        [DisplayName("Dstore-Perv")]
        [Description("Depression storage for the pervious sub-area (in or mm)")]
        public double DstorePerv { get; set; } = 0.05;

        [Category("2: Subarea")]
        [DisplayName("% Zero-Imperv")]
        [Description("Percent of impervious area with no depression storage.")]
        public double PercentZero { get; set; } = 25;

        [Category("2: Subarea")]
        [DisplayName("Subarea Routing")]
        [Description("IMPERVIOUS if pervious area runoff runs onto impervious area, PERVIOUS if impervious runoff runs onto pervious area, " +
            "or OUTLET if both areas drain to the subcatchment's outlet (default = OUTLET).")]
        public SubareaRoutingType RouteTo { get; set; } = SubareaRoutingType.OUTLET;

        [Category("2: Subarea")]
        [DisplayName("% Routed")]
        [Description("Percent of runoff routed from one type of area to another (default = 100).")]
        public double PercentRouted { get; set; } = 100;
        #endregion

        #region 3: Infiltration
        [Category("3: Infiltration")]
        public Infiltration Infiltration { get; set; }
        #endregion

        #region 4: Groundwater
        /// <summary>
        /// Unlike Infiltration, this and the later nested parameter objects are not created by the
        /// constructor, so they are null on a new instance until assigned.
        /// </summary>
        [Category("4: Groundwater")]
        public Groundwater Groundwater { get; set; }
        #endregion

        #region 5: LID Usages
        [Category("5: LID Usages")]
        [DisplayName("LID Usages")]
        public LIDUsage LIDUsage {  get; set; }
        #endregion

        #region 6: Land Uses
        [Category("6: Land Uses")]
        [DisplayName("Land Uses")]
        public Coverage Coverage {  get; set; }
        #endregion

        #region 7: Initial Buildup
        [Category("7: Initial Buildup")]
        [DisplayName("Initial Buildup")]
        public Loading Loading {  get; set; }
        #endregion

        #region 8: Soil Storage
        [Category("8: Soil Storage")]
        [DisplayName("Soil Storage")]
        public SoilStorage SoilStorage {  get; set; }
        #endregion

        #region 9: Runoff
        [Category("9: Runoff")]
        [DisplayName("Runoff Coefficient")]
        [Description("Runoff coefficient (0-1).")]
        public double RunoffCoef { get; set; } = 1;

        [Category("9: Runoff")]
        [DisplayName("Time of Concentration")]
        [Description("The time it takes for runoff to travel from the most remote point of a subcatchment to the outlet (minutes). " +
            "Used in Rational, Modified Rational, San Diego, Colorado and Santa Barbara runoff models.")]
        public double TC { get; set; } = 20;

        [Category("9: Runoff")]
        [DisplayName("Rainfall Duration")]
        [Description("The duration of rainfall (minutes). Used in Modified Rational runoff model.")]
        public double Duration { get; set; } = 120;

        [Category("9: Runoff")]
        [DisplayName("Rainfall Intensity")]
        [Description("Rainfall intensity (in/hr or mm/hr). Used in Rational, Modified Rational and San Diego runoff models.")]
        public double Intensity { get; set; } = 1;

        [Category("9: Runoff")]
        [DisplayName("Peak Time")]
        [Description("The time it takes for runoff to peak (minutes). Used in SCS and Delmarva runoff models.")]
        public double TimePeak { get; set; } = 30;

        [Category("9: Runoff")]
        [DisplayName("SCS IA Coefficient")]
        [Description("Initial abstraction coefficient. Used in SCS runoff models.")]
        public double IA { get; set; } = 0.2;
        #endregion
        #endregion

        #region Hidden Propeties
        /// <summary>
        /// When false, the string output getters return null, Quality returns an empty string and
        /// the numeric GetOutputValue returns 0. The numeric GetSummaryValue does not check this
        /// flag.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public ElementInfo ElmInfo { get; set; }

        // Unit Info
        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        // Show/Hide unit beside value
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        [Browsable(false)]
        public int FlowUnit { get; set; }
        #endregion

        #region Output
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        [Browsable(false)]
        public int TimeStep { get; set; } = 0;
        
        public void SetTimeStep(int nTimeStep)
        {
            // Output holds only the loaded period (the callers read one step into Output[0] before
            // calling this), so every step shows Output[0].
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
        /// Looks up sParameter in the dictionary for the current TimeStep and formats it with
        /// float.ToString, so the number is not rounded here. An inactive asset, a TimeStep outside
        /// Output, a null entry, a missing key or any exception all give null.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;
            else
            {
                // The bounds are checked before indexing, so a null or short Output list gives
                // null instead of throwing; for example, Count 1 with TimeStep 0 passes.
                if (TimeStep >= 0 && Output != null && Output.Count > TimeStep)
                {
                    try
                    {
                        var unitData = Output[TimeStep];

                        if (unitData != null && unitData.TryGetValue(sParameter, out float value))
                            return value.ToString() + (DisplayUnit == true ? " " + sUnit : "");
                        else
                            return null;
                    }
                    catch
                    {
                        return null;
                    }
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Same lookup as the string overload, but it returns the raw float widened to double and
        /// gives 0 on every failure, so a missing key cannot be told apart from a real zero result.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active)
                return 0;
            else
            {
                if (TimeStep >= 0 && Output != null && Output.Count > TimeStep)
                {
                    try
                    {
                        var unitData = Output[TimeStep];

                        if (unitData != null && unitData.TryGetValue(sParameter, out float value))
                            return value;
                        else
                            return 0;
                    }
                    catch
                    {
                        return 0;
                    }
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// IsNode and IsArea both report true and IsLink reports false; these constant getters are
        /// left out of JSON.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public bool IsNode { get { return true; } }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsArea { get { return true; } }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsLink { get { return false; } }
        #endregion

        #region Output
        #region Extend
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Rainfall
        {
            get
            {
                // FlowUnit 0, the constructor's value, gives "in/hr"; FlowUnit 3 or higher gives
                // "mm/hr".
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";

                return GetOutputValue("Rainfall", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("Snow Depth")]
        [JsonIgnore]
        public virtual string SnowDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in" : "mm";

                return GetOutputValue("Snow Depth", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Evaporation
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/day" : "mm/day";

                return GetOutputValue("Evaporation", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("Infil. Loss")]
        [JsonIgnore]
        public virtual string Infil
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";

                return GetOutputValue("Infiltration", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Runoff
        {
            get
            {
                // Enum.ToString falls back to the number for a value with no SWMMFlowUnit member,
                // so an unmatched FlowUnit prints as digits in the unit text.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();

                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;

                return GetOutputValue("Runoff", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("GW Flow")]
        [JsonIgnore]
        public virtual string GroundWaterFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();

                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;

                return GetOutputValue("GW Flow", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("GW Elevation")]
        [JsonIgnore]
        public virtual string GroundWaterElv
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";

                // The dictionary key "GW Elv" differs from the display name, so the key and the
                // producer of Output must stay in step.
                return GetOutputValue("GW Elv", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("Soil Moisture")]
        [JsonIgnore]
        public virtual string SoilMoisture
        {
            get
            {
                string sUnit = "";

                return GetOutputValue("Soil Moisture", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                // Every failure path returns an empty string rather than null, unlike the other
                // output getters.
                if (!Active)
                    return "";
                else
                {
                    if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                        return "";

                    var dic = Output[TimeStep];

                    // Check Quality Pollutant
                    if (dic == null || dic.Count <= SWMMModelInfo.SWMM_Subcatch_Output_Count)
                        return "";

                    try
                    {
                        string sResult = "";

                        // Positions follow the dictionary's enumeration order, so the pollutants
                        // are whatever keys enumerate after the first SWMM_Subcatch_Output_Count.
                        // For example, if that count were 8 and the entry held ten keys, the keys
                        // at positions 8 and 9 would be listed, as in "TSS: 12.35 Lead: 0.04".
                        List<string> lstKeys = dic.Keys.ToList();

                        for (int i = SWMMModelInfo.SWMM_Subcatch_Output_Count; i < dic.Count; i++)
                        {
                            string sKey = lstKeys[i];

                            // The first pair has no leading space and later pairs are prefixed
                            // with one, giving a single space-separated line. Each value is
                            // rounded to two decimals, so 12.3456 shows as 12.35.
                            if (string.IsNullOrEmpty(sResult))
                                sResult = $"{sKey}: {Math.Round(dic[sKey], 2)}";
                            else
                                sResult += $" {sKey}: {Math.Round(dic[sKey], 2)}";
                        }

                        return sResult;
                    }
                    catch
                    {
                        return "";
                    }
                }
            }
        }
        #endregion

        #region Soil Storage
        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("Soil Infiltration")]
        [JsonIgnore]
        public virtual string SoilInfiltration
        {
            get
            {
                // All soil storage results below use the rate unit, in/hr or mm/hr, chosen by the
                // same FlowUnit test.
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";

                return GetOutputValue("Soil Infiltration", 2, sUnit);
            }
        }

        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("Evapotranspiration")]
        [JsonIgnore]
        public virtual string Evapotranspiration
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";

                return GetOutputValue("Evapotranspiration", 2, sUnit);
            }
        }

        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("Percolation")]
        [JsonIgnore]
        public virtual string Percolation
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";

                return GetOutputValue("Percolation", 2, sUnit);
            }
        }

        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("Rainfall I&I")]
        [JsonIgnore]
        public virtual string RainII
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";

                return GetOutputValue("Rainfall I&I", 2, sUnit);
            }
        }

        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("GW Recharge")]
        [JsonIgnore]
        public virtual string GWRecharge
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";

                return GetOutputValue("GW Recharge", 2, sUnit);
            }
        }

        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("Baseflow Loss")]
        [JsonIgnore]
        public virtual string BaseflowLoss
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";

                return GetOutputValue("Baseflow Loss", 2, sUnit);
            }
        }

        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("GW I&I")]
        [JsonIgnore]
        public virtual string GWII
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";

                return GetOutputValue("GW I&I", 2, sUnit);
            }
        }
        #endregion

        #region Summary
        /// <summary>
        /// Formats like the string GetOutputValue and also checks Active. A negative nIndex passes
        /// the length test and then throws inside the try, so it returns null rather than failing.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;
            else
            {
                if (Summary != null && Summary.Length > nIndex)
                {
                    try
                    {
                        return Summary[nIndex].ToString() + (DisplayUnit == true ? " " + sUnit : "");
                    }
                    catch
                    {
                        return null;
                    }
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// This public numeric form skips the Active check, so an inactive subcatchment still
        /// reports its stored summary. Missing data or a failed read gives 0.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary != null && Summary.Length > nIndex)
            {
                try
                {
                    return Summary[nIndex];
                }
                catch
                {
                    return 0;
                }
            }
            else
                return 0;
        }

        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Peak Runoff")]
        [JsonIgnore]
        public virtual string MaxRunoff
        {
            get
            {
                // Peak runoff uses the same flow label rule as Runoff, including the UnitInfos
                // override, and reads Summary index 3.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();

                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;

                return GetSummaryValue(3, 2, sUnit);
            }
        }

        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Total Precipitation")]
        [JsonIgnore]
        public virtual string TotalRainfall
        {
            get
            {
                // Totals are depths, so they use "in" or "mm" rather than a rate, with the same
                // FlowUnit below-3 test.
                string sUnit = FlowUnit < 3 ? "in" : "mm";

                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Total Evaporation")]
        [JsonIgnore]
        public virtual string TotalEvap
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in" : "mm";

                return GetSummaryValue(1, 2, sUnit);
            }
        }

        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Total Infiltration")]
        [JsonIgnore]
        public virtual string TotalInfil
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in" : "mm";

                return GetSummaryValue(2, 2, sUnit);
            }
        }
        #endregion
        #endregion
        #endregion

        #region Constructor
        public Subcatchment()
        {
            FlowUnit = 0;
            // Infiltration is the only nested parameter object created here; the rest start as
            // null.
            Infiltration = new Infiltration();
        }
        #endregion
    }
}
