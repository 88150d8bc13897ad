/*
 * Holds one SWMM subcatchment's input parameters, grouped by Category attributes for a property
 * grid, along with its simulation results. Results come from two places: Output, a list of
 * name-to-value dictionaries with one per time step and indexed by TimeStep, and the Summary array
 * of totals. The read-only Output and Summary properties choose a unit label from FlowUnit or from
 * the first UnitInfos entry, then format the value through GetOutputValue or GetSummaryValue.
 * Callers fill Output or Summary and move TimeStep with SetTimeStep before reading. A missing
 * step, key or index yields null, an empty string or zero instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using CyneTra.Core.Info;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using CyneTra.Core.Common;

namespace CyneTra.Core.SWMM
{
    public class Subcatchment : IAsset
    {
        [Browsable(false), JsonIgnore]
        public ElementInfo ElmInfo { get; set; }
   

        [Category("(ID)"), DisplayName("Subcatchment ID"), ReadOnly(true)]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        /// <summary>
        /// Starts at -1 until it is assigned. Only Browsable(false) is applied, so it is still
        /// written by the JSON serializer.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Index into Output. A negative value or one past the end makes every output getter return
        /// null, an empty string or 0.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// One dictionary per time step, keyed by result names such as "Runoff" or "GW Elv".
        /// Quality assumes the first SWMMModelInfo.SWMM_Subcatch_Output_Count entries are the fixed
        /// results and that any entries after them are pollutant values.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Read by position: 0 is total precipitation, 1 total evaporation, 2 total infiltration
        /// and 3 peak runoff.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public double[] Summary { get; set; }

        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        /// <summary>
        /// When set, its first entry's Unit replaces the flow-unit label for Runoff, GW Flow and
        /// Peak Runoff, so it must then hold at least one element.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public UnitInfo[] UnitInfos { get; set; } = null;
        /// <summary>
        /// Compared with 3 to choose depth labels: values below 3 give in, ft and in/hr, the rest
        /// mm, m and mm/hr. It is also cast to SWMMFlowUnit to name the flow unit.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        /// <summary>
        /// When false, formatted values carry no unit suffix.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        public void SetTimeStep(int nTimeStep)
        {
            TimeStep = nTimeStep;
        }

        public void SetFlowUnit(int nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }

        public void SetDisplayUnit(bool displayUnit)
        {
            this.DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Looks up Output[TimeStep][sParameter] and converts it with the default float ToString,
        /// then appends a space and sUnit when DisplayUnit is true. For example, 1.5 with "in/hr"
        /// gives "1.5 in/hr".
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;

            // Guards the list index so that Output[TimeStep] cannot go out of range.
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                return null;

            try
            {
                // An unknown sParameter throws KeyNotFoundException, which the catch below turns
                // into null.
                return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Numeric counterpart with the same guards. It returns 0 for an inactive subcatchment, an
        /// out-of-range step or a missing key, so callers cannot tell these cases apart from a real
        /// zero.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active)
                return 0d;

            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                return 0d;

            try
            {
                return Output[TimeStep][sParameter];
            }
            catch
            {
                return 0d;
            }
        }

        /// <summary>
        /// Reports itself as both a node and an area but not a link.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public bool IsNode { get { return true; } }

        [Browsable(false), JsonIgnore]
        public bool IsArea { get { return true; } }

        [Browsable(false), JsonIgnore]
        public bool IsLink { get { return false; } }

        /// <summary>
        /// When false, every output and summary text getter returns null or an empty string. The
        /// numeric GetSummaryValue does not check it.
        /// </summary>
        [Category("(ID)"), DisplayName("Active"), ReadOnly(true)]
        public bool Active { get; set; }=true;

        [Category("1: General"), DisplayName("Rain Gage"), TypeConverter(typeof(BaseStringConverter))]
        public string Raingage { get; set; }

        [Category("1: General"), DisplayName("Outlet"), Description("ID of the node or subcatchment that receives runoff from the subcatchment."),
            Editor(typeof(SubcatchOutletEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Outlet { get; set; }

        [Category("1: General"), Description("Area of the subcatchment (ac or ha).")]
        public double Area { get; set; }

        [Category("1: General"), DisplayName("% Imperv"), Description("Percentage of the subcatchment’s area that is impervious.")]
        public double Imperv { get; set; } = 25;

        [Category("1: General"), Description("Characteristic width of the subcatchment (ft or m).")]
        public double Width { get; set; }

        [Category("1: General"), DisplayName("% Slope"), Description("The subcatchment’s slope (percent).")]
        public double Slope { get; set; }

        [Category("1: General"), DisplayName("Curb Length"), Description("Total curb length (any length units) used to describe pollutant buildup. Use 0 if not applicable.")]
        public double CurbLength { get; set; }

        [Category("1: General"), DisplayName("Snow Pack"), Description("Optional ID of a snow pack that characterizes snow accumulation and melting over the subcatchment."),
            TypeConverter(typeof(BaseStringConverter))]
        public string SnowPack { get; set; }

        [Category("2: Subarea"), DisplayName("N-Imperv"), Description("Manning's coefficient (n) for overland flow over the impervious sub-area.")]
        public double Nimp { get; set; } = 0.01;

        [Category("2: Subarea"), DisplayName("N-Perv"), Description("Manning's coefficient (n) for overland flow over the pervious sub-area.")]
        public double Nperv { get; set; } = 0.1;

        [Category("2: Subarea"), DisplayName("Dstore-Imperv"), Description("Depression storage for the impervious sub-area (in or mm).")]
        public double DstoreImp { get; set; } = 0.05;

        [Category("2: Subarea"), DisplayName("Dstore-Perv"), Description("Depression storage for the pervious sub-area (in or mm)")]
        public double DstorePerv { get; set; } = 0.05;

        [Category("2: Subarea"), DisplayName("% Zero-Imperv"), Description("Percent of impervious area with no depression storage.")]
        public double PercentZero { get; set; } = 25;

        [Category("2: Subarea"), DisplayName("Subarea Routing"), Description("IMPERVIOUS if pervious area runoff runs onto impervious area"
            + ", PERVIOUS if impervious runoff runs onto pervious area, or OUTLET if both areas drain to the subcatchment's outlet "
            + "(default = OUTLET)." )]
        public SubareaRoutingType RouteTo { get; set; } = SubareaRoutingType.OUTLET;

        [Category("2: Subarea"), DisplayName("% Routed"), Description("Percent of runoff routed from one type of area to another (default = 100).")]
        public double PercentRouted { get; set; } = 100;

        /// <summary>
        /// Only Infiltration is created by the constructor. Groundwater, LIDUsage, Coverage and
        /// Loading stay null until assigned.
        /// </summary>
        [Category("3: Infiltration")]
        public Infiltration Infiltration { get; set; }

        [Category("4: Groundwater")]
        public Groundwater Groundwater { get; set; }

        [Category("5: LID Usages"),DisplayName("LID Usages")]
        public LIDUsage LIDUsage { get; set; }

        [Category("6: Land Uses"), DisplayName("Land Uses")]
        public Coverage Coverage { get; set; }

        [Category("7: Initial Buildup"), DisplayName("Initial Buildup")]
        public Loading Loading { get; set; }

        [Category("8: Runoff"), DisplayName("Runoff Coefficient"), Description("Runoff coefficient (0-1).")]
        public double RunoffCoef { get; set; } = 1;

        [Category("8: Runoff"), DisplayName("Time of Concentration"), Description("The time it takes for runoff to travel from the most remote point of "
            + "a subcatchment to the outlet (minutes). Used in Rational, Modified Rational, San Diego, Colorado and Santa Barbara runoff models.")]
        public double TC { get; set; } = 20;

        [Category("8: Runoff"), DisplayName("Rainfall Duration"), Description("The duration of rainfall (minutes). Used in Modified Rational runoff model.")]
        public double Duration { get; set; } = 120;

        [Category("8: Runoff"), DisplayName("Rainfall Intensity"), Description("Rainfall intensity (in/hr or mm/hr). Used in Rational, Modified Rational and San Diego runoff models.")]
        public double Intensity { get; set; } = 1;

        [Category("8: Runoff"), DisplayName("Peak Time"), Description("The time it takes for runoff to peak (minutes). Used in SCS and Delmarva runoff models.")]
        public double TimePeak { get; set; } = 30;

        [Category("8: Runoff"), DisplayName("SCS IA Coefficient"), Description("Initial abstraction coefficient. Used in SCS runoff models.")]
        public double IA { get; set; } = 0.2;

        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Rainfall { 
            get
            {
                // FlowUnit 0 gives "in/hr" and FlowUnit 3 gives "mm/hr".
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";
                return GetOutputValue("Rainfall", 2, sUnit);
            }
        }

        [Category("Output"), DisplayName("Snow Depth"), ReadOnly(true), JsonIgnore]
        public virtual string SnowDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in" : "mm";
                return GetOutputValue("Snow Depth", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Evaporation
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/day" : "mm/day";
                return GetOutputValue("Evaporation", 2, sUnit);
            }
        }

        [Category("Output"), DisplayName("Infil. Loss"), ReadOnly(true), JsonIgnore]
        public virtual string Infil
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "in/hr" : "mm/hr";
                return GetOutputValue("Infiltration", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Runoff
        {
            get
            {
                // The lowercase enum name is the default label; a non-null UnitInfos overrides it.
                string unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    unit = UnitInfos[0].Unit;
                return GetOutputValue("Runoff", 2, unit);
            }
        }

        [Category("Output"), DisplayName("GW Flow"), ReadOnly(true), JsonIgnore]
        public virtual string GroundWaterFlow
        {
            get
            {
                string unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    unit = UnitInfos[0].Unit;
                return GetOutputValue("GW Flow", 2, unit);
            }
        }

        [Category("Output"), DisplayName("GW Elevation"), ReadOnly(true), JsonIgnore]
        public virtual string GroundWaterElv
        {
            get
            {
                string unit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("GW Elv", 2, unit);
            }
        }

        [Category("Output"), DisplayName("Soil Moisture"), ReadOnly(true), JsonIgnore]
        public virtual string SoilMoisture
        {
            get
            {
                // Soil moisture has no unit, so with DisplayUnit true the text ends in a single
                // trailing space.
                string unit = "";
                return GetOutputValue("Soil Moisture", 2, unit);
            }
        }


        /// <summary>
        /// Joins every pollutant entry beyond the fixed result count into one line of "name: value"
        /// pairs separated by spaces, each rounded to two decimals. For a step holding the fixed
        /// results plus TSS 12.346 and Lead 0.1, the result is "TSS: 12.35 Lead: 0.1".
        /// </summary>
        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Quality
        {
            get
            {
                if (!Active)
                    return "";

                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                    return "";

                var values = this.Output[TimeStep];
                // With no more entries than the fixed count there are no pollutants to show.
                if (values == null || values.Count <= SWMMModelInfo.SWMM_Subcatch_Output_Count)
                    return "";

                try
                {
                    string value = "";
                    // Keys are taken by position, so this relies on the dictionary listing them in
                    // the order they were added.
                    List<string> K = values.Keys.ToList();
                    for (int i = SWMMModelInfo.SWMM_Subcatch_Output_Count; i < values.Count; i++)
                    {
                        var k = K[i];
                        // The first pair gets no leading space; each later pair is prefixed with
                        // one.
                        if (string.IsNullOrEmpty(value))
                            value = k + ": " + Math.Round(values[k], 2);
                        else
                            value = value + " " + k + ": " + Math.Round(values[k], 2);
                    }
                    return value;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Text form of a summary entry: the raw double plus the unit suffix when DisplayUnit is
        /// true, with no rounding applied. A negative nIndex passes the length check but throws on
        /// access, and the catch returns null.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;

            if (Summary == null || Summary.Length <= nIndex)
                return null;

            try
            {
                return Summary[nIndex] + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the raw summary value, or 0 when Summary is null or too short. It does not check
        /// Active.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex)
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

        [Category("Summary"), DisplayName("Peak Runoff"), ReadOnly(true), JsonIgnore]
        public virtual string MaxRunoff
        {
            get
            {
                // Peak runoff uses the same flow label rule as Runoff and reads Summary[3].
                string unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    unit = UnitInfos[0].Unit;
                return GetSummaryValue(3, 2, unit);
            }
        }

        [Category("Summary"), DisplayName("Total Precipitation"), ReadOnly(true), JsonIgnore]
        public virtual string TotalRainfall
        {
            get
            {
                // Totals are depths, so FlowUnit below 3 gives "in" and otherwise "mm".
                string unit = FlowUnit < 3 ? "in" : "mm";
                return GetSummaryValue(0, 2, unit);
            }
        }

        [Category("Summary"), DisplayName("Total Evaporation"), ReadOnly(true), JsonIgnore]
        public virtual string TotalEvap
        {
            get
            {
                string unit = FlowUnit < 3 ? "in" : "mm";
                return GetSummaryValue(1, 2, unit);
            }
        }

        [Category("Summary"), DisplayName("Total Infiltration"), ReadOnly(true), JsonIgnore]
        public virtual string TotalInfil
        {
            get
            {
                string unit = FlowUnit < 3 ? "in" : "mm";
                return GetSummaryValue(2, 2, unit);
            }
        }

        /// <summary>
        /// FlowUnit 0 starts the object on the inch and foot labels. Infiltration is allocated so
        /// the grid has an object to expand under that category.
        /// </summary>
        public Subcatchment()
        {
            FlowUnit = 0;
            this.Infiltration=new Infiltration();
        }
    }
}
