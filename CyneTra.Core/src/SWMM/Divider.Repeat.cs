/*
 * Models a flow divider node in a SWMM network editor. It holds the input attributes that are
 * shown in a property grid and saved as JSON, and it turns simulation results into display
 * strings. Results are assigned from outside in two forms: Output holds one name-to-value
 * dictionary per time step, and Summary is a flat array with fixed positions. Every output and
 * summary getter reads them through the GetOutputValue and GetSummaryValue helpers, which also use
 * Active, TimeStep, DisplayUnit, FlowUnit and UnitInfos, so these must be set before the getters
 * are read. The setters of Elevation, DepthMax and the derived RimElv keep those three values
 * consistent with one another.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.ComponentModel;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Runtime-only members carry JsonIgnore and Browsable(false). Input attributes are serialized
    /// and grouped by Category for the grid, while the Output and Summary getters are read-only and
    /// left out of JSON.
    /// </summary>
    public class Divider : IAsset
    {
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Divider ID")]
        public string AssetId { get; set; }
        
        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }
       
        /// <summary>
        /// One dictionary per time step, indexed by TimeStep and keyed by parameter names such as
        /// "Depth" or "Total Inflow". Entries beyond SWMMModelInfo.SWMM_Node_Output_Count are read
        /// by Quality as extra quantities, in key order.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        #region Summary

        /// <summary>
        /// Positions read by the getters below are: 0 average depth, 1 max depth, 2 max HGL, 3 max
        /// depth time, 4 and 5 max lateral and total inflow, 6 their time, 7 and 8 inflow volumes,
        /// 9 balance error, 10 to 14 flooding, and 15 to 17 surcharge. A position past the array
        /// length reads as null or 0.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        #endregion

        /// <summary>
        /// Every getter that picks a default unit reads this. Values below 3 give ft, ft3 and Mgal
        /// labels, and all others give m, m3 and ML. The flow getters instead print the lower-cased
        /// SWMMFlowUnit name of the value.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        public void SetTimeStep(int nTimeStep)
        {
            TimeStep = 0;
        }

        /// <summary>
        /// Only changes the labels; stored Output and Summary values are not converted.
        /// </summary>
        public void SetFlowUnit(int nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }

        public void SetDisplayUnit(bool displayUnit)
        {
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Formats the value of sParameter at the current TimeStep and appends a space and sUnit
        /// when DisplayUnit is true. It returns null when the divider is inactive, the step is out
        /// of range, or the key is missing.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
            {
                return null;
            }

            // Guards both ends of the index: a negative TimeStep, or one at or past Output.Count,
            // returns before indexing.
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
            {
                return null;
            }
            else
            {
                try
                {
                    // A missing key throws from the dictionary indexer, and so does a null
                    // dictionary stored for this step; both are caught below.
                    return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : "");
                }
                catch
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// Numeric twin of the method above, returning 0 instead of null in every failure case, so
        /// a real zero and a missing value look the same. A call with only the parameter name binds
        /// here, since C# prefers the overload that needs no omitted optional arguments.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active)
            {
                return 0;
            }

            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
            {
                return 0;
            }
            else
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
        }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsNode
        {
            get
            {
                return true;
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsArea
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The divider reports itself as a node, not a link or an area, as its node-style outputs
        /// suit.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public bool IsLink
        {
            get
            {
                return false;
            }
        }

        #region ID

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double X { get; set; }

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double Y { get; set; }

        #endregion

        #region Hydraulic

        /// <summary>
        /// Not stored: it is derived from Elevation plus DepthMax and ignored by JSON, so only the
        /// invert and the depth are saved and the rim follows from them.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Rim El.")]
        [Description("Ground elevation of the divider (ft or m).")]
        [JsonIgnore]
        public double RimElv
        {
            get
            {
                double dbValue = Elevation + DepthMax; //Height + Invert Elevation
                dbValue = Math.Round(dbValue, 3);
                return dbValue;
            }
            set
            {
                // A zero invert is set directly on the field, so DepthMax is kept.
                // Otherwise only DepthMax changes: rim 15 over invert 10 gives depth 5.
                if (Elevation == 0)
                {
                    // Example: with DepthMax 4, a rim of 12 gives an invert of 8, and the rim then
                    // reads back as 12.
                    elevation = Math.Round(value - DepthMax, 3);//ground - Height
                }
                else
                {
                    DepthMax = Math.Round(value - Elevation, 3);//ground - invert
                }
            }
        }

        /// <summary>
        /// Backing field kept unrounded; the Elevation getter rounds it to three decimals on each
        /// read.
        /// </summary>
        private double elevation = 0.0;

        /// <summary>
        /// Moving the invert keeps the rim fixed by shifting DepthMax by the opposite amount.
        /// Invert 10 with DepthMax 5 (rim 15) set to 12 gives dif 2 and DepthMax 3, and the rim
        /// stays 15. An invert set above the rim leaves DepthMax negative; setting 20 there gives
        /// -5.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Invert El.")]
        [Description("The divider’s invert elevation (ft or m).")]
        public double Elevation
        {
            get
            {
                return Math.Round(elevation, 3);
            }
            set
            {
                // dif uses the raw field rather than the rounded getter, so the shift is taken
                // from the exact stored value before DepthMax is rounded.
                double dif = value - elevation;
                DepthMax = DepthMax - dif;
                DepthMax = Math.Round(DepthMax, 3);
                elevation = value;
            }
        }


        /// <summary>
        /// Holds a link ID as plain text; nothing in this type looks the link up.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Diverted Link")]
        [Description("ID of the link to which flow is diverted.")]
        public string DivLink { get; set; }

        /// <summary>
        /// A plain auto-property, but the Elevation and RimElv setters rewrite it, so the order of
        /// assignment matters. DepthMax assigned after Elevation keeps the given value. Elevation
        /// assigned after DepthMax subtracts the invert change from it: DepthMax 5, then an invert
        /// moved from 0 to 10, yields -5.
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

        #endregion

        #region Cutoff/Weir Divider

        [Category("3: Cutoff/Weir Divider")]
        [DisplayName("Min. Flow")]
        [Description("Flow at which diversion begins for either a CUTOFF or WEIR divider (flow units).")]
        public double FlowMin { get; set; }

        #endregion

        #region Tabular Divider

        [Category("4: Tabular Divider")]
        [DisplayName("Curve ID")]
        [Description("ID of a curve for a TABULAR divider that relates diverted flow to total flow.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string Curve { get; set; }

        #endregion

        #region Weir Divider

        [Category("5: Weir Divider")]
        [DisplayName("Height")]
        [Description("Height of a WEIR divider (ft or m).")]
        public double Height { get; set; }

        [Category("5: Weir Divider")]
        [DisplayName("Coefficient")]
        [Description("Discharge coefficient for a WEIR divider.")]
        public double Coefficient { get; set; }

        #endregion

        #region Inflows

        /// <summary>
        /// Inflows and Treatment are not set by the constructor, so they stay null until assigned.
        /// </summary>
        [Category("4: Inflows")]
        public CyneTra.Editor.SWMM.Inflow Inflows { get; set; }

        #endregion

        #region Treatment

        [Category("5: Treatment")]
        public CyneTra.Editor.SWMM.Treatment Treatment { get; set; }

        #endregion //Treatment

        #region Output and Summary

        #region Node

        /// <summary>
        /// Each output getter rebuilds its unit label from FlowUnit and reads the current
        /// TimeStep's entry by name on every access, so the shown value follows TimeStep without
        /// caching.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Depth
        {
            get
            {
                // Depth and Head have no UnitInfos override, unlike the flow and volume getters.
                string sUnit = FlowUnit < 3 ? "ft" : "m";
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
                string sUnit = FlowUnit < 3 ? "ft" : "m";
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
                string sUnit = FlowUnit < 3 ? "ft3" : "m3";
                // A non-null UnitInfos overrides the default label by position: 0 for flows, 2 for
                // volume, 3 for flood volume and 4 for inflow volumes. The array therefore needs
                // at least five entries for all getters to read it.
                if (UnitInfos != null)
                    sUnit = UnitInfos[2].Unit;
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
                // Enum ToString of a FlowUnit value with no named member gives its number, which
                // then becomes the label.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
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
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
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
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flooding", 2, sUnit);
            }
        }

        /// <summary>
        /// Returns an empty string rather than null on every failure. It lists only the entries
        /// past the fixed node outputs, each rounded to two decimals and joined by spaces: extra
        /// keys A = 1.234 and B = 5.678 give "A: 1.23 B: 5.68".
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {

                if (!Active)
                {
                    return "";
                }

                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                {
                    return "";
                }
                else
                {
                    Dictionary<string, float> dicOutput = Output[TimeStep];
                    // A dictionary with no more than SWMM_Node_Output_Count entries has no extra
                    // quantities, so the loop is skipped.
                    if (dicOutput == null || dicOutput.Count <= SWMMModelInfo.SWMM_Node_Output_Count)
                    {
                        return "";
                    }

                    try
                    {
                        string sValue = "";
                        // Key positions follow the dictionary's enumeration order, and the loop
                        // assumes the fixed node outputs come first.
                        List<string> pNames = dicOutput.Keys.ToList();
                        for (int i = SWMMModelInfo.SWMM_Node_Output_Count; i < dicOutput.Count; i++)
                        {
                            string pName = pNames[i];
                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = pName + ": " + Math.Round(dicOutput[pName], 2).ToString();
                            }
                            else
                            {
                                sValue = sValue + " " + pName + ": " + Math.Round(dicOutput[pName], 2).ToString();
                            }
                        }
                        return sValue;
                    }
                    catch
                    {
                        return "";
                    }

                }
            }
        }


        /// <summary>
        /// Formats Summary[nIndex] using the double's default text, with the unit appended when
        /// DisplayUnit is true. A negative index passes the length check but throws on access, and
        /// the catch turns that into null.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
            {
                return null;
            }

            if (Summary == null || Summary.Length <= nIndex)
            {
                return null;
            }
            else
            {
                try
                {
                    return Summary[nIndex] + (DisplayUnit ? " " + sUnit : "");
                }
                catch
                {
                    return null;
                }

            }
        }


        /// <summary>
        /// Unlike the string version, this does not check Active, and it returns 0 for a missing
        /// position. The time getters call it with a single argument, which binds here rather than
        /// to the private overload.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex)
            {
                return 0;
            }
            else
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
        }


        [Category("Summary: Depth")]//depth
        [ReadOnly(true)]
        [DisplayName("Average Depth")]
        [JsonIgnore]
        public virtual string AvgDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(0, 2, sUnit);
            }
        }


        [Category("Summary: Depth")]//depth
        [ReadOnly(true)]
        [DisplayName("Max. Depth")]
        [JsonIgnore]
        public virtual string MaxDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(1, 2, sUnit);
            }
        }

        [Category("Summary: Depth")]//depth
        [ReadOnly(true)]
        [DisplayName("Max Depth Time")]
        [JsonIgnore]
        public virtual string MaxDepthTime
        {
            get
            {
                // A time of 0 or less counts as no event and shows as null instead of being passed
                // to GetSWMMTime.
                double dbTime = GetSummaryValue(3);
                if (dbTime <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(dbTime);
            }
        }
        [Category("Summary: Depth")]//depth
        [ReadOnly(true)]
        [DisplayName("Max. HGL")]
        [JsonIgnore]
        public virtual string MaxHead
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(2, 2, sUnit);
            }
        }

        [Category("Summary: Inflow")]//inflow
        [ReadOnly(true)]
        [DisplayName("Max Lateral Flow")]
        [JsonIgnore]
        public virtual string MaxLatInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(4, 2, sUnit);
            }
        }

        [Category("Summary: Inflow")]//inflow
        [ReadOnly(true)]
        [DisplayName("Max Inflow")]
        [JsonIgnore]
        public virtual string MaxTotalInflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(5, 2, sUnit);
            }
        }
        [Category("Summary: Inflow")]//inflow
        [ReadOnly(true)]
        [DisplayName("Max Inflow Time")]
        [JsonIgnore]
        public virtual string MaxInfolowTime
        {
            get
            {
                double dbTime = GetSummaryValue(6);
                if (dbTime <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(dbTime);
            }
        }

        [Category("Summary: Inflow")]//inflow
        [ReadOnly(true)]
        [DisplayName("Lateral Inflow Vol")]
        [JsonIgnore]
        public virtual string LatInflowVol
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null)
                    sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(7, 4, sUnit);
            }
        }

        [Category("Summary: Inflow")]//inflow
        [ReadOnly(true)]
        [DisplayName("Total Inflow Vol")]
        [JsonIgnore]
        public virtual string TotalInflowVol
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null)
                    sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(8, 4, sUnit);
            }
        }

        /// <summary>
        /// The balance error always carries "%", whatever FlowUnit or UnitInfos hold.
        /// </summary>
        [Category("Summary: Inflow")]//inflow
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
        /// Surcharge values sit at positions 15 to 17, after the flooding block at 10 to 14, even
        /// though their getters come first here.
        /// </summary>
        [Category("Summary: Surcharge")]//surcharge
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


        [Category("Summary: Surcharge")]//surcharge
        [ReadOnly(true)]
        [DisplayName("Max. Height Above Crown")]
        [JsonIgnore]
        public virtual string MaxHeightAboveCrown
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(16, 2, sUnit);
            }
        }

        [Category("Summary: Surcharge")]//surcharge
        [ReadOnly(true)]
        [DisplayName("Min. Depth Below Rim")]
        [JsonIgnore]
        public virtual string MinDepthBelowRim
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(17, 2, sUnit);
            }
        }

        [Category("Summary: Flooding")]//flooding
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

        [Category("Summary: Flooding")]//flooding
        [ReadOnly(true)]
        [DisplayName("Max. Flooding")]
        [JsonIgnore]
        public virtual string MaxFlooding
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(11, 2, sUnit);
            }
        }

        [Category("Summary: Flooding")]//flooding
        [ReadOnly(true)]
        [DisplayName("Max Flooding Time")]
        [JsonIgnore]
        public virtual string MaxFloodingTime
        {
            get
            {
                double dbTime = GetSummaryValue(12);
                if (dbTime <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(dbTime);
            }
        }

        [Category("Summary: Flooding")]//flooding
        [ReadOnly(true)]
        [DisplayName("Total Flood Vol")]
        [JsonIgnore]
        public virtual string TotalFloodVol
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null)
                    sUnit = UnitInfos[3].Unit;
                return GetSummaryValue(13, 3, sUnit);
            }
        }

        [Category("Summary: Flooding")]//flooding
        [ReadOnly(true)]
        [DisplayName("Max Ponded Depth")]
        [JsonIgnore]
        public virtual string MaxPondDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(14, 3, sUnit);
            }
        }


        #endregion //Output and Summary


        #endregion
        #region States

        /// <summary>
        /// When false, every string output and summary getter returns null, and Quality returns an
        /// empty string. GetSummaryValue(int), and with it the three time getters, still read
        /// Summary.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// Starts at -1 and, having no JsonIgnore, is saved with the divider.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Index into Output used by every output getter. It starts at 0 and is serialized with the
        /// divider.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Null by default, in which case the getters fall back to labels chosen from FlowUnit.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public UnitInfo[] UnitInfos { get; set; } = null;

        /// <summary>
        /// Controls only the unit suffix. It is true by default, so values read like "1.5 ft".
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        #endregion
        /// <summary>
        /// 分流器类型
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Type")]
        public DividerType Type { get; set; } = DividerType.CUTOFF;
       
        /// <summary>
        /// FlowUnit 0 is below 3, so a new divider labels depths in ft and volumes in ft3 or Mgal
        /// until SetFlowUnit changes it.
        /// </summary>
        public Divider()
        {
            FlowUnit = 0;
           
        }

    }
}
