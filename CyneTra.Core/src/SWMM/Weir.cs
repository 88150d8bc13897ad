/*
 * Models a SWMM weir link: it holds the hydraulic, cross-section and roadway inputs shown in a
 * property grid, and formats simulation results for display. Step results live in Output, a list
 * indexed by TimeStep whose dictionaries map parameter names to values. Run totals live in the
 * Summary array. Both are filled from outside and left out of JSON. The output and summary getters
 * read the current step or summary slot through GetOutputValue and GetSummaryValue, pick a unit
 * label from FlowUnit or UnitInfos, and append it when DisplayUnit is true. Setting Active to
 * false makes GetOutputValue, Quality and the string summary formatter return empty results.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Reports itself as a link through IsLink, with IsNode and IsArea false, running between
    /// FromNodeId and ToNodeId.
    /// </summary>
    public class Weir : IAsset
    {
        #region Base Properties
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Weir ID")]
        public string AssetId { get; set; }
        [Category("(ID)")]
        public string Description { get; set; }
        [Category("(ID)")]
        public string Tag { get; set; }
        [Browsable(false)]
        public int NetworkIndex { get; set; }
        /// <summary>
        /// Results per time step: Output[TimeStep] maps names such as Flow, Depth, Velocity, Volume
        /// and Capacity to values, and Quality reads any entries past
        /// SWMMModelInfo.SWMM_Link_Output_Count.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }
        /// <summary>
        /// Summary values by fixed slot, as read below: 0 max flow, 1 max-flow time, 2 max
        /// velocity, 4 max depth.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        #endregion

        #region Shape Properties
        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }
        #endregion

        #region Context Variables
        /// <summary>
        /// Index into Output for the current step. Unlike Output it has no JsonIgnore, so it is
        /// saved. A negative value makes every output getter return its empty result.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Flow unit code, cast to SWMMFlowUnit for the flow label. The other getters treat codes
        /// below 3 as feet-based and 3 or more as metres.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }
        /// <summary>
        /// Optional unit labels: index 0 overrides the flow unit and index 1 the volume unit. A
        /// non-null array must therefore hold at least two entries before Volume or MaxFlow-style
        /// getters read it, because these reads sit outside any try.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public UnitInfo[] UnitInfos { get; set; } = null;
        /// <summary>
        /// When false, values come back as bare numbers with no unit suffix.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;
        public void SetTimeStep(int nTimeStep)
        {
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
        #endregion

        /// <summary>
        /// Returns the value of sParameter at the current TimeStep as text, plus a space and sUnit
        /// when DisplayUnit is on, so Flow 1.5 with unit cfs gives "1.5 cfs". It returns null when
        /// the weir is inactive, when TimeStep is outside Output, or when the step's dictionary is
        /// null or lacks the key, because that exception is swallowed.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;

            if (TimeStep >= 0 && Output != null && Output.Count > TimeStep)
            {
                try
                {
                    return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? (" " + sUnit) : "");
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Numeric twin of the string overload with the same guards. It returns 0 instead of null,
        /// so callers cannot tell a missing parameter from a true zero.
        /// </summary>
        public double GetOutputValue(string sParameter)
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
        [Browsable(false)]
        [JsonIgnore]
        public bool IsNode { get { return false; } }
        [Browsable(false)]
        [JsonIgnore]
        public bool IsArea { get { return false; } }
        [Browsable(false)]
        [JsonIgnore]
        public bool IsLink { get { return true; } }

        #region 1: Geometry
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("From")]
        [Editor(typeof(UpstreamPicker), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string FromNodeId { get; set; }
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("To")]
        [Editor(typeof(DownstreamPicker), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string ToNodeId { get; set; }

        #endregion
        #region Input

        #region 2: Hydraulic
        [Category("2: Hydraulic")]
        [DisplayName("Type")]
        public WeirType Type { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("Inlet Offset")]
        [Description("Amount that the weir’s opening is offset above the invert of inlet node (ft or m).")]
        public double Offset { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("Flap Gate")]
        [Description("Wether a flap gate prevents reverse flow.")]
        public bool Gated { get; set; } = false;
        [Category("2: Hydraulic")]
        [DisplayName("Discharge Coefficient")]
        [Description("Weir discharge coefficient (for CFS if using US flow units or CMS if using metric flow units).")]
        public double Coefficient { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("End Contractions")]
        [Description("Number of end contractions for a TRANSVERSE or TRAPEZOIDAL weir (default is 0).")]
        public int EndContract { get; set; } = 0;
        [Category("2: Hydraulic")]
        [DisplayName("Discharge Coef. for TRAPEZOIDAL")]        
        [Description("Discharge coefficient for the triangular ends of a TRAPEZOIDAL weir (for CFS if using US flow units or CMS if using metric flow units) (default is the value of Cd).")]
        public double TrapezoidalCoef { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("Can Surcharge")]
        [Description("Wether the weir can surcharge (have an upstream water level higher than the height of the weir’s opening).")]
        public bool CanSur { get; set; } = true;
        #endregion

        #region 3: Cross Section
        [Category("3: Cross Section")]
        [DisplayName("Height")]
        public double Height { get; set; }
        [Category("3: Cross Section")]
        [DisplayName("Length")]
        public double Length { get; set; }
        [Category("3: Cross Section")]
        [DisplayName("Side Slope")]
        public double SideSlope { get; set; }
        #endregion

        #region 4: Roadway
        [Category("4: Roadway")]
        [DisplayName("Road With")]
        [Description("width of road lanes and shoulders for a ROADWAY weir (ft or m).")]
        public double Width { get; set; }
        [Category("4: Roadway")]
        [DisplayName("Road Surface")]
        [Description("Type of road surface for a ROADWAY weir.")]
        public RoadwayType Surf { get; set; }
        #endregion

        #endregion

        #region Output
        #region Output
        /// <summary>
        /// The flow label is the lower-cased SWMMFlowUnit name for FlowUnit, unless UnitInfos
        /// supplies one.
        /// </summary>
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Flow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, sUnit);
            }
        }
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Depth
        {
            get
            {
                // Depth and velocity labels follow FlowUnit alone and never consult UnitInfos.
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Depth", 2, sUnit);
            }
        }
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Velocity
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft/s" : "m/s");
                return GetOutputValue("Velocity", 2, sUnit);
            }
        }
        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Volume
        {
            get
            {
                // Starts from ft3 or m3 by FlowUnit, then takes UnitInfos[1] when the array is
                // present.
                string sUnit = (FlowUnit < 3 ? "ft3" : "m3");
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Capacity
        {
            get
            {
                // Capacity has no unit, so with DisplayUnit on the text ends in a bare space, e.g.
                // "0.75 ".
                string sUnit = "";
                return GetOutputValue("Capacity", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                if (!Active)
                    return "";
                if (TimeStep >= 0 && Output != null && Output.Count > TimeStep)
                {
                    Dictionary<string, float> currDict = Output[TimeStep];

                    // Only keys beyond the first SWMM_Link_Output_Count are quality values. A step
                    // holding no more than that has nothing to show.
                    if (currDict == null || currDict.Count <= SWMMModelInfo.SWMM_Link_Output_Count)
                        return "";

                    try
                    {
                        string quality = "";
                        // Keys are taken in the dictionary's enumeration order. Those from
                        // position SWMM_Link_Output_Count on are joined as space-separated "name:
                        // value" pairs rounded to two places. With a count of 5 and extra keys TSS
                        // 12.346 and Lead 0.2, the result is "TSS: 12.35 Lead: 0.2".
                        List<string> listKeys = currDict.Keys.ToList<string>();
                        for(int i = SWMMModelInfo.SWMM_Link_Output_Count; i < currDict.Count; i ++)
                        {
                            string key = listKeys[i];
                            if (string.IsNullOrEmpty(quality))
                                quality = key + ": " + Math.Round(currDict[key], 2).ToString();
                            else
                                quality = quality + " " + key + ": " + Math.Round(currDict[key], 2).ToString();
                        }
                        return quality;
                    }
                    catch
                    {
                        return "";
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Formats Summary[nIndex] the same way GetOutputValue formats a step value. A negative
        /// index passes the length check but throws inside the try, so it also yields null.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
                return null;

            if (Summary == null || Summary.Length <= nIndex)
                return null;

            try
            {
                return Summary[nIndex].ToString() + (DisplayUnit ? (" " + sUnit) : "");
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Summary
        [Category("Summary"), ReadOnly(true)]
        [DisplayName("Max Flow")]
        [JsonIgnore]
        public virtual string MaxFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(0, 2, sUnit);
            }
        }
        [Category("Summary"), ReadOnly(true)]
        [DisplayName("Max Flow Time")]
        [JsonIgnore]
        public virtual string MaxFlowTime
        {
            get
            {
                // With one argument this call binds to the public double GetSummaryValue rather
                // than the private string overload. C# prefers the candidate that needs no default
                // arguments. Values of 0 or below give null, and others are converted by
                // SWMMModelInfo.GetSWMMTime.
                double dValue = GetSummaryValue(1);
                if (dValue <= 0)
                    return null;
                else
                    return SWMMModelInfo.GetSWMMTime(dValue);
            }
        }
        [Category("Summary"), ReadOnly(true)]
        [DisplayName("Max. Velocity")]
        [JsonIgnore]
        public virtual string MaxVelocity
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft/s" : "m/s");
                return GetSummaryValue(2, 2, sUnit);
            }
        }
        [Category("Summary"), ReadOnly(true)]
        [DisplayName("Max. Water Depth")]
        [JsonIgnore]
        public virtual string MaxDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                // Max depth is read from Summary slot 4; slot 3 is not read by this class.
                return GetSummaryValue(4, 2, sUnit);
            }
        }
        /// <summary>
        /// Raw summary value, or 0 when Summary is missing or too short. Unlike the private string
        /// overload, it does not check Active, so MaxFlowTime still reads while the weir is
        /// inactive.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex)
                return 0;

            try
            {
                return Summary[nIndex];
            }
            catch
            {
                return 0;
            }
        }
        #endregion
        #endregion

        #region ID
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;
        /// <summary>
        /// Starting FlowUnit at 0 selects feet-based labels and the first SWMMFlowUnit name until
        /// SetFlowUnit changes it.
        /// </summary>
        public Weir()
        {
            FlowUnit = 0;
        }

        #endregion

    }
}
