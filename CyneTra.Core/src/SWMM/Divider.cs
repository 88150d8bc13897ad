/*
 * Holds the editable settings and the simulation results for a flow divider node, and turns stored
 * result numbers into display strings for a property grid. Hydraulic inputs such as invert
 * elevation, maximum depth and the divider-type parameters are set by the editor or by JSON
 * deserialization. Results arrive as two collections that are never serialized: Output holds one
 * name-to-value dictionary per time step, and Summary is a flat array read by fixed positions.
 * TimeStep picks the row of Output that the Output properties read. FlowUnit, UnitInfos and
 * DisplayUnit decide the unit text added to each value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using CyneTra.Core.Info;
using CyneTra.Editor;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Acts as a node asset: IsNode is true, and IsArea and IsLink are false.
    /// </summary>
    public class Divider : CyneTra.Core.Common.IAsset
    {  

        #region FIELDS 
        /// <summary>
        /// Backing value for Elevation. RimElv writes it directly when the invert is zero, which
        /// skips the DepthMax adjustment that the Elevation setter makes.
        /// </summary>
        private double elevation;
        #endregion

        /// <summary>
        /// FlowUnit starts at 0, which falls in the below-3 range that the output properties label
        /// with ft, ft3 and Mgal.
        /// </summary>
        public Divider()
        {
            FlowUnit = 0;
        }

        #region PROPERTIES

        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Row index into Output. GetOutputValue returns null or 0 when it is negative or past the
        /// last row.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// When set, its Unit strings replace the built-in unit labels for flow and volume values.
        /// It is indexed by SWMMDataIndex values or by fixed positions 3 and 4, so it must be long
        /// enough for those.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;
        /// <summary>
        /// When false, values come back as bare numbers with no trailing unit.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Divider ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        /// <summary>
        /// One dictionary per time step, keyed by result name such as "Depth" or "Total Inflow".
        /// Quality treats any keys after the first SWMMModelInfo.SWMM_Node_Output_Count entries as
        /// extra per-step values.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Position-based summary results: 0 to 2 are depths and head, 3, 6 and 12 are times, 4 to
        /// 9 are inflow figures, 10 to 14 are flooding figures, and 15 to 17 are surcharge figures.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Values below 3 pick ft, ft3 and Mgal labels, and other values pick m, m3 and ML. Flow
        /// labels come from the lower-cased SWMMFlowUnit enum name.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        #endregion

        #region METHODS

        public void SetTimeStep(int nTimeStep)
        {
            this.TimeStep = 0;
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
        /// Get a value of the node 
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            // An inactive divider shows no results at all, so the grid cell is empty rather than
            // showing a stale value.
            if (Active == false) return null;

            // Bounds are checked up front so that the indexer below only fails on a missing key.
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return null;
            try
            {
                // The value is formatted with float.ToString, and the unit is joined with a space,
                // so 1.5 with "ft" becomes "1.5 ft".
                return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                // A result name that is missing from this step's dictionary throws
                // KeyNotFoundException, which ends here as null.
                return null;
            }
        }
        /// <summary>
        /// Get a value of the node 
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            // The numeric overload uses 0 for every failure case: inactive, no data, out-of-range
            // step or missing key. Callers cannot tell a real zero from missing data.
            if (Active == false) return 0;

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
        #endregion

        #region ASSET

        #region IAsset

        /// <summary>
        /// These flags are fixed by the type and are not saved to JSON.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public bool IsNode { get { return true; } }
        [JsonIgnore]
        [Browsable(false)]
        public bool IsArea { get { return false; } }
        [JsonIgnore]
        [Browsable(false)]
        public bool IsLink { get { return false; } }

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double X { get; set; }

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double Y { get; set; }

        #endregion

        #region HYDROLOGIC

        /// <summary>
        /// Derived as invert plus maximum depth, so it is never stored in JSON. Elevation and
        /// DepthMax carry the data.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Rim El.")]
        [Description("Ground elevation of the divider (ft or m).")]
        [JsonIgnore]
        public double RimElv
        {
            get
            {
                // For example, Elevation 100 and DepthMax 5.25 give a rim of 105.25.
                double newValue = (Elevation + DepthMax);
                newValue = Math.Round(newValue, 3);
                return newValue;
            }
            set
            {
                // With a zero invert, a new rim moves the invert and keeps the depth. For example,
                // DepthMax 5 and rim 20 set the elevation to 15.
                if (Elevation == 0)
                {
                    double val = value - DepthMax;

                    // Writes the field, not the property, so DepthMax is not shifted a second time
                    // by the Elevation setter.
                    elevation = Math.Round(val, 3);
                }
                else
                {
                    // With a nonzero invert, the invert stays put and the depth absorbs the
                    // change. For example, Elevation 100 and rim 110 give DepthMax 10.
                    double val = value - Elevation;

                    DepthMax = Math.Round(val, 3);
                }
            }
        }
        /// <summary>
        /// The setter keeps the rim elevation fixed by moving DepthMax opposite to the invert
        /// change. Code that assigns both values should set Elevation first. Otherwise DepthMax
        /// ends up shifted: setting DepthMax to 5 and then Elevation from 0 to 100 leaves DepthMax
        /// at -95.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Invert El.")]
        [Description("The divider’s invert elevation (ft or m).")]
        public double Elevation
        {
            get
            {
                // The getter rounds to three places, while the field keeps full precision.
                return Math.Round(elevation, 3);
            }
            set
            {
                // The change is measured against the unrounded field, not the rounded getter
                // value.
                double diff = value - elevation;

                // For example, Elevation 100 and DepthMax 5 (rim 105) changed to Elevation 102
                // give diff 2 and DepthMax 3, so the rim stays at 105.
                DepthMax = DepthMax - diff;
                DepthMax = Math.Round(DepthMax, 3);
                elevation = value;
            }
        }

        [Category("2: Hydraulic")]
        [DisplayName("Diverted Link")]
        [Description("ID of the link to which flow is diverted.")]
        public string DivLink { get; set; }
        /// <summary>
        /// RimElv and the Elevation setter both read and write this value, so changing it directly
        /// moves the rim and keeps the invert.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Max. Depth")]
        [Description("Depth from the ground to the node’s invert elevation (ft or m) (default is 0).")]
        public double DepthMax { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("Init. Depth")]
        [Description("Water depth at the start of the simulation (ft or m) (default is 0).")]
        public double DepthInit { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("Surcharge")]
        [Description("Maximum additional pressure head above the ground elevation that the node can sustain under surcharge conditions (ft or m) (default is 0).")]
        public double DepthSur { get; set; }
        [Category("2: Hydraulic")]
        [DisplayName("Ponded Area")]
        [Description("Area subjected to surface ponding once water depth exceeds Max. Depth + Init. Depth  (ft2 or m2) (default is 0).")]
        public double PondedArea { get; set; }

        /// <summary>
        /// Chooses which group of settings below applies: FlowMin for CUTOFF and WEIR, Curve for
        /// TABULAR, and Height and Coefficient for WEIR. New dividers start as CUTOFF.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Type")]
        public DividerType Type { get; set; } = DividerType.CUTOFF;

        /// <summary>
        /// flow at which diversion begins for either a cutoff or weir
        /// </summary>
        [Category("3: Cutoff/Weir Divider")]
        [DisplayName("Min. Flow")]
        [Description("Flow at which diversion begins for either a CUTOFF or WEIR divider (flow units).")]
        public double FlowMin { get; set; }
        /// <summary>
        /// name of curve that relates diverted to actual flow for tabular diverters
        /// </summary>
        [Category("4: Tabular Divider")]
        [DisplayName("Curve ID")]
        [Description("ID of a curve for a TABULAR divider that relates diverted flow to total flow.")]
        [TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
        public string Curve { get; set; }
        /// <summary>
        /// weir crest height
        /// </summary>
        [Category("5: Weir Divider")]
        [DisplayName("Height")]
        [Description("Height of a WEIR divider (ft or m).")]
        public double Height { get; set; }
        /// <summary>
        /// discharge coeff. for flow over weir
        /// </summary>
        [Category("5: Weir Divider")]
        [DisplayName("Coefficient")]
        [Description("Discharge coefficient for a WEIR divider.")]
        public double Coefficient { get; set; }

        [Category("4: Inflows")]
        public CyneTra.Editor.SWMM.Inflow Inflows { get; set; }

        [Category("5: Treatment")]
        public CyneTra.Editor.SWMM.Treatment Treatment { get; set; }

        #endregion

        #region OUTPUT

        /// <summary>
        /// Each Output property reads the value for TimeStep by its result name and adds a length,
        /// volume or flow label.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Depth
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetOutputValue("Depth", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Head
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetOutputValue("Head", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [Description("Volume of stored and ponded water.")]
        [JsonIgnore]
        public virtual string Volume
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft3" : "m3");
                // UnitInfos takes priority over the FlowUnit-based guess whenever it has been
                // supplied.
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMDataIndex.VOLUME].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("Lateral Inflow")]
        [JsonIgnore]
        public virtual string LateralInflow
        {
            get
            {
                // The flow label is the enum member name in lower case. The cast does not check
                // the range, so an undefined FlowUnit yields its number as text.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMDataIndex.FLOW].Unit;
                return GetOutputValue("Lateral Inflow", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("Total Inflow")]
        [JsonIgnore]
        public virtual string TotalInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMDataIndex.FLOW].Unit;
                return GetOutputValue("Total Inflow", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Flooding
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMDataIndex.FLOW].Unit;
                return GetOutputValue("Flooding", 2, sUnit);
            }
        }

        /// <summary>
        /// Joins the extra per-step values into one line, such as "A: 1.23 B: 4.5". It returns an
        /// empty string rather than null when there is nothing to show.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                if (Active == false) return "";

                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return "";

                var times = Output[TimeStep];

                // Only dictionaries with more entries than the fixed node-result count have extra
                // values to list.
                if (times == null || times.Count <= SWMMModelInfo.SWMM_Node_Output_Count) return "";

                try
                {
                    string sReturn = "";
                    // Keys are copied into a list so they can be reached by position in the
                    // dictionary's enumeration order.
                    var lst = times.Keys.ToList();
                    // For example, a count of 6 and 8 entries list the keys at positions 6 and 7,
                    // each rounded to two decimals.
                    for (int i = SWMMModelInfo.SWMM_Node_Output_Count; i < times.Count; i++)
                    {
                        string key = lst[i];
                        // The first item gets no leading space, and each later item is added after
                        // a single space.
                        if (string.IsNullOrEmpty(sReturn))
                            sReturn = key + ": " + Math.Round(times[key], 2);
                        else
                            sReturn += " " + key + ": " + Math.Round(times[key], 2);
                    }
                    return sReturn;
                }
                catch
                {
                    return "";
                }
            }
        }



        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("Rainfall I&I")]
        [Description("Only available for soil storage method.")]
        [JsonIgnore]
        public virtual string RainII
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMDataIndex.FLOW].Unit;
                return GetOutputValue("Rainfall I&I", 2, sUnit);
            }
        }

        [Category("Output - Soil Storage")]
        [ReadOnly(true)]
        [DisplayName("GW I&I")]
        [Description("Only available for soil storage method.")]
        [JsonIgnore]
        public virtual string GWII
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMDataIndex.FLOW].Unit;
                return GetOutputValue("GW I&I", 2, sUnit);
            }
        }
        /// <summary>
        /// Formats one Summary slot for display. It returns null when the divider is inactive or
        /// the index is past the array end.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (Active == false) return null;

            if (Summary == null || Summary.Length <= nIndex) return null;
            try
            {
                // The raw double is formatted without rounding, and the unit is joined with a
                // space when DisplayUnit is on.
                return Summary[nIndex].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Get a value of the node 
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            // Unlike the string overload, this overload does not check Active, so time lookups
            // still work for an inactive divider. A negative index passes this check and throws,
            // which the catch turns into 0.
            if (Summary == null || Summary.Length <= nIndex) return 0;
            try
            {
                return Summary[nIndex];
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Summary properties map fixed Summary positions to grid fields. AvgDepth reads position
        /// 0, MaxDepth position 1 and MaxHead position 2.
        /// </summary>
        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Average Depth")]
        [JsonIgnore]
        public virtual string AvgDepth
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Max. Depth")]
        [JsonIgnore]
        public virtual string MaxDepth
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetSummaryValue(1, 2, sUnit);
            }
        }
        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Max Depth Time")]
        [JsonIgnore]
        public virtual string MaxDepthTime
        {
            get
            {
                // Position 3 holds the time of the maximum depth as a number that
                // SWMMModelInfo.GetSWMMTime turns into text.
                var val = GetSummaryValue(3);
                // A zero or negative time, including the 0 returned for missing data, is shown as
                // an empty cell instead of a converted time.
                if (val <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(val);
            }
        }
        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Max. HGL")]
        [JsonIgnore]
        public virtual string MaxHead
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetSummaryValue(2, 2, sUnit);
            }
        }

        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Max Lateral Flow")]
        [JsonIgnore]
        public virtual string MaxLatInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMDataIndex.FLOW].Unit;
                return GetSummaryValue(4, 2, sUnit);
            }
        }

        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Max Inflow")]
        [JsonIgnore]
        public virtual string MaxTotalInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMDataIndex.FLOW].Unit;
                return GetSummaryValue(5, 2, sUnit);
            }
        }

        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Max Inflow Time")]
        [JsonIgnore]
        public virtual string MaxInfolowTime
        {
            get
            {
                var val = GetSummaryValue(6);
                if (val <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(val);
            }
        }

        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Lateral Inflow Vol")]
        [JsonIgnore]
        public virtual string LatInflowVol
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "Mgal" : "ML");
                // Volume totals use UnitInfos position 4 for their label, and flood volume uses
                // position 3.
                if (UnitInfos != null) sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(7, 4, sUnit);
            }
        }
        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Total Inflow Vol")]
        [JsonIgnore]
        public virtual string TotalInflowVol
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "Mgal" : "ML");
                if (UnitInfos != null) sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(8, 4, sUnit);
            }
        }

        /// <summary>
        /// Positions 7 to 9 are shown with four decimals in the label argument, and the balance
        /// error is labeled in percent.
        /// </summary>
        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Flow Balance Err")]
        [JsonIgnore]
        public virtual string BalanceErr
        {
            get
            {
                string sUnit = "%";
                return GetSummaryValue(9, 4, sUnit);
            }
        }
        /// <summary>
        /// The surcharge figures sit at positions 15 to 17, after the flooding block at positions
        /// 10 to 14.
        /// </summary>
        [Category("Summary: Surcharge")]
        [ReadOnly(true)]
        [DisplayName("Hours Surcharged")]
        [JsonIgnore]
        public virtual string SurchargedHr
        {
            get
            {
                string sUnit = "hrs";
                return GetSummaryValue(15, 2, sUnit);
            }
        }
        [Category("Summary: Surcharge")]
        [ReadOnly(true)]
        [DisplayName("Max. Height Above Crown")]
        [JsonIgnore]
        public virtual string MaxHeightAboveCrown
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetSummaryValue(16, 2, sUnit);
            }
        }
        [Category("Summary: Surcharge")]
        [ReadOnly(true)]
        [DisplayName("Min. Depth Below Rim")]
        [JsonIgnore]
        public virtual string MinDepthBelowRim
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetSummaryValue(17, 2, sUnit);
            }
        }


        /// <summary>
        /// Hours flooded is read from position 10, and the peak flooding rate is read from position
        /// 11 with a flow-unit label.
        /// </summary>
        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Hours Flooded")]
        [JsonIgnore]
        public virtual string FloodedHr
        {
            get
            {
                string sUnit = "hrs";
                return GetSummaryValue(10, 2, sUnit);
            }
        }

        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Max. Flooding")]
        [JsonIgnore]
        public virtual string MaxFlooding
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMDataIndex.FLOW].Unit;
                return GetSummaryValue(11, 2, sUnit);
            }
        }
        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Max Flooding Time")]
        [JsonIgnore]
        public virtual string MaxFloodingTime
        {
            get
            {
                var val = GetSummaryValue(12);
                if (val <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(val);
            }
        }

        /// <summary>
        /// Flood volume at position 13 and ponded depth at position 14 are passed three decimals
        /// instead of two.
        /// </summary>
        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Total Flood Vol")]
        [JsonIgnore]
        public virtual string TotalFloodVol
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "Mgal" : "ML");
                if (UnitInfos != null) sUnit = UnitInfos[3].Unit;
                return GetSummaryValue(13, 3, sUnit);
            }
        }

        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Max Ponded Depth")]
        [JsonIgnore]
        public virtual string MaxPondDepth
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetSummaryValue(14, 3, sUnit);
            }
        }
        #endregion

        #endregion
    }
}
