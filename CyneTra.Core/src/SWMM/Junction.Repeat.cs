/*
 * Holds one drainage junction's editable properties for a property grid and JSON, plus read-only
 * text views of simulation results. Per-step results live in Output, a list indexed by TimeStep
 * whose dictionaries map result names to values, and per-junction statistics live in the Summary
 * array, read by fixed index. The display getters format these values with a unit suffix. The unit
 * comes from FlowUnit (values below 3 give US units) or, when UnitInfos is set, from that array.
 * Invert elevation, Max. Depth and rim elevation are coupled: the rim is never stored and is
 * always computed as invert plus depth.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using CyneTra.Editor.SWMM;
using CyneTra.Core.WorkSpace;
using CyneTra.Editor;
using CyneTra.Editor.Finder;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Implements IAsset as a node: IsNode returns true, and IsArea and IsLink return false.
    /// </summary>
    public class Junction : CyneTra.Core.Common.IAsset
    {
        /// <summary>
        /// Invert elevation. Changing it adjusts Max. Depth so that the rim elevation stays the same.
        /// </summary>
        private double elevation = 0;

        #region SWMM Attributes
        /// <summary>
        /// Element information.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        /// <summary>
        /// The parenthesised category name sorts ahead of the numbered categories in an
        /// alphabetically sorted property grid.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Junction ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Kept as an int and cast to SWMMFlowUnit for unit names; every length and volume getter
        /// treats values below 3 as US units (ft, ft3, Mgal).
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        public Junction()
        {
            FlowUnit = 0;
        }

        public void SetTimeStep(int nTimeStep)
        {
            this.TimeStep = 0;
        }

        public void SetFlowUnit(int nFlowUnit)
        {
            this.FlowUnit = nFlowUnit;
        }

        public void SetDisplayUnit(bool displayUnit)
        {
            this.DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Returns the stored value as text, followed by sUnit when DisplayUnit is true. A missing
        /// key makes the dictionary lookup throw; the exception is caught and the result is null.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            // The empty else-if branch lets execution fall through to the lookup only when
            // TimeStep indexes an existing entry; every other case returns null.
            if (this.Active == false)
                return null;
            else if (this.TimeStep >= 0 && this.Output != null && this.Output.Count > this.TimeStep) ;
            else
                return null;

            try
            {
                return this.Output[this.TimeStep][sParameter].ToString() + (this.DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Numeric counterpart used by Freeboard and ExceedHGL. Every failure path yields 0.0, so
        /// callers cannot tell a missing value from a real zero.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (this.Active == false)
                return 0.0;
            else if (this.TimeStep >= 0 && this.Output != null && this.Output.Count > this.TimeStep) ;
            else
                return 0.0;

            try
            {
                return this.Output[this.TimeStep][sParameter];
            }
            catch
            {
                return 0.0;
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsNode { get { return true; } }
        [Browsable(false)]
        [JsonIgnore]
        public bool IsArea { get { return false; } }
        [Browsable(false)]
        [JsonIgnore]
        public bool IsLink { get { return false; } }



        #region Geometry
        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double X { get; set; }

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double Y { get; set; }
        #endregion

        #region Hydraulic
        [Category("2: Hydraulic")]
        [DisplayName("Invert El.")]
        [Description("Elevation of the junction’s invert (ft or m).")]
        public double Elevation
        {
            // Rounded to three decimals on read; the field keeps the unrounded value.
            get => Math.Round(elevation, 3);
            set
            {
                // Example: invert 10 and depth 5 give rim 15. Setting the invert to 12 gives
                // change 2 and depth 3, so the rim is still 15.
                var change = value - elevation;
                DepthMax -= change;
                DepthMax = Math.Round(DepthMax, 3);
                // The field is assigned after DepthMax so that the change is measured against the
                // old invert.
                elevation = value;
            }
        }

        [Category("2: Hydraulic")]
        [DisplayName("Rim El.")]
        [Description("Ground elevation of the junction (ft or m).")]
        [ReadOnly(true)]
        [JsonIgnore]
        public double RimElv
        {
            get
            {
                // Computed on each read and excluded from JSON, so after loading it is rebuilt
                // from the invert and the depth.
                var value = Elevation + DepthMax;
                value = Math.Round(value, 3);
                return value;
            }
            set
            {
                // While the invert is still 0, a new rim moves the invert and keeps the depth.
                // Once the invert is non-zero, the invert stays fixed and the depth absorbs the
                // change.
                if (Elevation == 0)
                {
                    // Example: depth 4, rim set to 20 gives invert 16. The field is set directly,
                    // bypassing the Elevation setter, so Max. Depth is kept and the resulting rim
                    // is the value just assigned.
                    var value1 = value - DepthMax;
                    elevation = Math.Round(value1, 3);
                }
                else
                {
                    // Example: invert 16 with the rim set to 22 gives depth 6.
                    var value1 = value - Elevation;
                    DepthMax = Math.Round(value1, 3);
                }
                
            }
        }

        [Category("2: Hydraulic")]
        [DisplayName("Max. Depth")]
        [Description("Depth from ground to invert elevation (ft or m) (default is 0).")]
        public double DepthMax { get; set; } = 0;

        [Category("2: Hydraulic")]
        [DisplayName("Init. Depth")]
        [Description("Water depth at the start of the simulation (ft or m) (default is 0).")]
        public double DepthInit { get; set; } = 0;

        [Category("2: Hydraulic")]
        [DisplayName("Surcharge")]
        [Description("Maximum additional pressure head above the ground elevation that the junction can sustain under surcharge conditions (ft or m) (default is 0).")]
        public double DepthSur { get; set; } = 0;

        [Category("2: Hydraulic")]
        [DisplayName("Ponded Area")]
        [Description("Area subjected to surface ponding once water depth exceeds Max. Depth (ft2 or m2).")]
        public double PondedArea { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Design HGL")]
        [Description("Design head of the manhole (ft or m) (default is 0).")]
        public double DesignHGL { get; set; } = 0;

        [Category("2: Hydraulic")]
        [DisplayName("Compensated Storage")]
        [Description("Compensated storage volume from service laterals (ft3 or m3) (default is 0).")]
        public double Storage { get; set; } = 0;

        [Category("2: Hydraulic")]
        [DisplayName("Break Node")]
        [Description("Node with zero surface area. Break node is only supported with Implicit FSGI routing method.")]
        public bool BreakNode { get; set; } = false;
        #endregion

        #region Inflows
        [Category("3: Inflows")]
        public Inflow Inflows { get; set; }
        [Category("3: Inflows")]
        [DisplayName("Peaking Factor")]
        public double PeakFactor { get; set; } = 1;
        [Category("3: Inflows")]
        [DisplayName("Peaking Exponent")]
        public double PeakExponent { get; set; } = 1;
        #endregion

        #region Treatment
        [Category("4: Treatment")]
        public Treatment Treatment { get; set; }
        #endregion

        #region 1D - 2D Exchange
        [Category("5: 1D - 2D Exchange")]
        [DisplayName("Orifice Coefficient")]
        [Description("Coefficient of the connecting orifice. If set to zero, the default orifice Coefficient of the 2D area will be used instead.")]
        public double OrificeCoeff { get; set; }

        [Category("5: 1D - 2D Exchange")]
        [DisplayName("Orifice Diameter")]
        [Description("Diameter of the connecting orifice (ft or m). If set to zero, the default orifice diameter of the 2D area will be used instead.")]
        public double OrificeDiameter { get; set; }

        [Category("5: 1D - 2D Exchange")]
        [DisplayName("Rating Curve")]
        [Description("Rating curve ID of the 1D–2D exchange, describing the outflow rate as a function of head difference (ft or m). If left empty, the default orifice coefficient and diameter will be used instead.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string RatingCurve { get; set; }

        [Category("5: 1D - 2D Exchange")]
        [DisplayName("Connected to 2D")]
        [Description("Whether the junction will exchange water with the 2D mesh.")]
        public bool Connected2D { get; set; } = true;
        #endregion

        #region Output
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Depth
        {
            get
            {
                // Lengths take their unit from FlowUnit only; UnitInfos is not consulted for
                // depth, head or freeboard.
                var unit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Depth", 2, unit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Head
        {
            get
            {
                var unit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Head", 2, unit);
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
                var unit = FlowUnit < 3 ? "ft3" : "m3";
                // A non-null UnitInfos overrides the default unit. Index 2 is volume, 0 is flow
                // rate, 3 is flood volume and 4 is inflow volume, so the array needs at least five
                // entries for every getter to work.
                if (this.UnitInfos != null) unit = this.UnitInfos[2].Unit;
                return GetOutputValue("Volume", 2, unit);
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
                // The default flow unit is the lower-cased name of the SWMMFlowUnit value cast
                // from FlowUnit.
                var unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (this.UnitInfos != null) unit = this.UnitInfos[0].Unit;
                return GetOutputValue("Lateral Inflow", 2, unit);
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
                var unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (this.UnitInfos != null) unit = this.UnitInfos[0].Unit;
                return GetOutputValue("Total Inflow", 2, unit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Flooding
        {
            get
            {
                var unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (this.UnitInfos != null) unit = this.UnitInfos[0].Unit;
                return GetOutputValue("Flooding", 2, unit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                // Builds name: value pairs, rounded to two places and joined by single spaces, for
                // example "A: 1.25 B: 0.4". It returns an empty string, rather than null, on each
                // failure path.
                if (this.Active == false)
                    return "";
                else if (this.TimeStep >= 0 && this.Output != null && this.Output.Count > this.TimeStep) ;
                else
                    return "";

                var output = this.Output[this.TimeStep];
                // If the step has no entries past the standard node results, there are no extra
                // results to list.
                if (output == null || output.Count <= SWMMModelInfo.SWMM_Node_Output_Count)
                    return "";

                try
                {
                    var sQuality = "";
                    // Keys are taken by position in the dictionary's enumeration order, so the
                    // standard node results are expected to occupy the first entries.
                    var keys = output.Keys.ToList();
                    for (var i = SWMMModelInfo.SWMM_Node_Output_Count; i < output.Count; i++)
                    {
                        var key = keys[i];
                        if (string.IsNullOrEmpty(sQuality))
                            sQuality = key + ": " + Math.Round(output[key], 2).ToString();
                        else
                            sQuality = sQuality + " " + key + ": " + Math.Round(output[key], 2).ToString();
                    }
                    return sQuality;
                }
                catch
                {
                    return "";
                }
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Freeboard
        {
            get
            {
                // Freeboard is the rim minus the current head, clamped at 0. Example: rim 15 and
                // head 13.456 give 1.54; head 16.2 gives 0. A missing head reads as 0.0, which
                // yields the full rim elevation.
                var unit = FlowUnit < 3 ? "ft" : "m";
                var head = this.GetOutputValue("Head");
                var freeboard = this.RimElv - head;

                if (freeboard < 0) freeboard = 0;

                freeboard = Math.Round(freeboard, 2);
                return freeboard.ToString() + (this.DisplayUnit ? " " + unit : "");
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [DisplayName("Exceed Design HGL")]
        [Description("If the water head exceeds the maximum head requirement at the current time step.")]
        [JsonIgnore]
        public virtual string ExceedHGL
        {
            get
            {
                // A DesignHGL of 0 yields an empty string instead of a True/False comparison.
                if (DesignHGL == 0) return "";
                var head = this.GetOutputValue("Head");
                return head > DesignHGL ? "True" : "False";
            }
        }

        /// <summary>
        /// Returns null when the junction is inactive or nIndex is past the end. A negative index
        /// passes the length check but throws on access; the exception is caught and the result is
        /// null.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (this.Active == false)
                return null;
            else if (this.Summary != null && this.Summary.Length > nIndex) ;
            else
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

        /// <summary>
        /// Unlike the text overload, this does not check Active, so summary numbers stay readable
        /// for inactive junctions. It returns 0.0 when the value is missing.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (this.Summary != null && this.Summary.Length > nIndex) ;
            else
                return 0.0;

            try
            {
                return this.Summary[nIndex];
            }
            catch
            {
                return 0.0;
            }
        }

        #region Summary
        #region Summary: Depth
        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Average Depth")]
        [JsonIgnore]
        public virtual string AvgDepth
        {
            get
            {
                var unit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(0, 2, unit);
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
                var unit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(1, 2, unit);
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
                // A time of 0 or less is treated as absent and shown blank; positive values are
                // converted by SWMMModelInfo.GetSWMMTime.
                var time = GetSummaryValue(3);
                if (time <= 0)
                    return null;

                return SWMMModelInfo.GetSWMMTime(time);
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
                var unit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(2, 2, unit);
            }
        }

        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Min. Freeboard")]
        [JsonIgnore]
        public virtual string MinFreeboard
        {
            get
            {
                var unit = FlowUnit < 3 ? "ft" : "m";
                var minFreeboard = GetMinFreeboard();

                minFreeboard = Math.Round(minFreeboard, 2);
                return minFreeboard.ToString() + (this.DisplayUnit ? " " + unit : "");
            }
        }

        /// <summary>
        /// Uses the maximum head, because the lowest freeboard occurs at the highest head. Example:
        /// rim 15 and maximum head 14.9995 give 0.0005, which the 0.001 tolerance snaps to 0.
        /// </summary>
        public double GetMinFreeboard()
        {
            var minHead = GetSummaryValue(2);//This is the maximum HGL level.
            var minFreeboard = this.RimElv - minHead;
            if (minFreeboard <= 0.001)
                minFreeboard = 0;
            return minFreeboard;
        }

        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Exceed Design HGL (Max. Head)")]
        [Description("If the maximum water head exceeds the maximum head requirement.")]
        [JsonIgnore]
        public virtual string MaxExceedHGL
        {
            get
            {
                if (DesignHGL == 0) return "";
                var maxHead = GetSummaryValue(2);//Maximum Hydraulic Grade Line (Max Head)
                return maxHead > DesignHGL ? "True" : "False";
            }
        }
        #endregion

        #region Summary: Inflow
        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Max Lateral Flow")]
        [JsonIgnore]
        public virtual string MaxLatInflow
        {
            get
            {
                var unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (this.UnitInfos != null) unit = this.UnitInfos[0].Unit;
                return GetSummaryValue(4, 2, unit);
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
                var unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (this.UnitInfos != null) unit = this.UnitInfos[0].Unit;
                return GetSummaryValue(5, 2, unit);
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
                var time = GetSummaryValue(6);
                if (time <= 0)
                    return null;

                return SWMMModelInfo.GetSWMMTime(time);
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
                // Volumes are shown with four decimals. The default unit is Mgal for US flow units
                // and ML otherwise, unless UnitInfos[4] overrides it.
                var unit = FlowUnit < 3 ? "Mgal" : "ML";
                if (this.UnitInfos != null) unit = this.UnitInfos[4].Unit;
                return GetSummaryValue(7, 4, unit);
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
                var unit = FlowUnit < 3 ? "Mgal" : "ML";
                if (this.UnitInfos != null) unit = this.UnitInfos[4].Unit;
                return GetSummaryValue(8, 4, unit);
            }
        }

        [Category("Summary: Inflow")]
        [ReadOnly(true)]
        [DisplayName("Flow Balance Err")]
        [JsonIgnore]
        public virtual string BalanceErr
        {
            get
            {
                var unit = "%";
                return GetSummaryValue(9, 4, unit);
            }
        }
        #endregion

        #region Summary: Surcharge
        [Category("Summary: Surcharge")]
        [ReadOnly(true)]
        [DisplayName("Hours Surcharged")]
        [JsonIgnore]
        public virtual string SurchargedHr
        {
            get
            {
                var unit = "hrs";
                // Surcharge statistics sit at Summary indices 15 to 17, after the flooding ones at
                // 10 to 14 used below.
                return GetSummaryValue(15, 2, unit);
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
                var unit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(16, 2, unit);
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
                var unit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(17, 2, unit);
            }
        }
        #endregion

        #region Summary: Flooding
        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Hours Flooded")]
        [JsonIgnore]
        public virtual string FloodedHr
        {
            get
            {
                var unit = "hrs";
                return GetSummaryValue(10, 2, unit);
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
                var unit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (this.UnitInfos != null) unit = this.UnitInfos[0].Unit;
                return GetSummaryValue(11, 2, unit);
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
                var time = GetSummaryValue(12);
                if (time <= 0)
                    return null;

                return SWMMModelInfo.GetSWMMTime(time);
            }
        }
        

        [Category("Summary: Flooding")]
        [ReadOnly(true)]
        [DisplayName("Total Flood Vol")]
        [JsonIgnore]
        public virtual string TotalFloodVol
        {
            get
            {
                var unit = FlowUnit < 3 ? "Mgal" : "ML";
                if (this.UnitInfos != null) unit = this.UnitInfos[3].Unit;
                // Flood volume uses three decimals and takes its unit from UnitInfos[3], unlike
                // the inflow volumes, which use index 4.
                return GetSummaryValue(13, 3, unit);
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
                var unit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(14, 3, unit);
            }
        }
        #endregion
        #endregion


        #endregion
        #endregion SWMM Attributes

        #region Other Attributes
        /// <summary>
        /// When false, the per-step getters and the text summary getters return null or empty text,
        /// and the numeric output lookup returns 0.0.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;//junction index in the network

        #region Output
        /// <summary>
        /// Shared index into Output for every per-step getter. A negative value, or one past the
        /// last entry, makes them return null, 0.0 or empty text.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        /// <summary>
        /// When false, formatted values are returned without a unit suffix.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;
        #endregion
        #endregion Other Attributes
    }
}
