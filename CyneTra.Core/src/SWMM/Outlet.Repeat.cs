/*
 * Models an outlet link of a SWMM network that joins two nodes by ID, for editing in a property
 * grid and for JSON storage. Its rating is given either as a tabular curve ID or as a functional
 * coefficient and exponent, each shown in its own grid category. Results follow the same pattern
 * as Outfall: per-step values come from Output[TimeStep] by name and run statistics come from
 * Summary by position. Unit labels are chosen from FlowUnit or UnitInfos and are appended only
 * when DisplayUnit is true.
 */
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using CyneTra.Core.Info;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Common;

namespace CyneTra.Core.SWMM
{
    public class Outlet : IAsset
    {
        [Browsable(false), JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        [Category("(ID)")]
        [ReadOnly(true), DisplayName("Outlet ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Vertices of the drawn link; unlike Output and Summary they are serialized.
        /// </summary>
        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        [Browsable(false)]
        public int FlowUnit { get; set; }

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

        #region Functions

        /// <summary>
        /// Returns null when the outlet is inactive, when TimeStep lies outside Output, or when the
        /// named value is missing. Otherwise it returns the value in default float formatting plus
        /// a space and the unit if DisplayUnit is true, for example "2.5 ft/s".
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
            {
                return null;
            }
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
            {
                return null;
            }
            try
            {
                return ($"{Output[TimeStep][sParameter]}" + (DisplayUnit ? " " + sUnit : ""));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same guards as the text form, returning 0 where that form returns null.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active)
            {
                return 0.00;
            }
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
            {
                return 0.00;
            }
            try
            {
                return Output[TimeStep][sParameter];
            }
            catch
            {
                return 0.00;
            }
        }

        #endregion

        #region INetwork Properties

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public bool IsNode { get => false; }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public bool IsArea { get => false; }

        /// <summary>
        /// IsLink is the only kind flag that is true, so the outlet counts as a link.
        /// </summary>
        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public bool IsLink { get => true; }

        #endregion

        /// <summary>
        /// The endpoint IDs are read-only in the grid and tie the link to its upstream and
        /// downstream nodes by ID.
        /// </summary>
        [Category("1: Geometry"), ReadOnly(true), DisplayName("From")]
        [Editor(typeof(UpstreamPicker), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string FromNodeId { get; set; }

        [Category("1: Geometry"), ReadOnly(true), DisplayName("To")]
        [Editor(typeof(DownstreamPicker), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string ToNodeId { get; set; }

        [Category("2: Hydraulic"), DisplayName("Inlet Offset")]
        [Description("Amount that the outlet is offset above the invert of its inlet node (ft or m).")]
        public double Offset { get; set; }

        /// <summary>
        /// Chooses how the outflow is rated: Curve belongs to the tabular category, and Coefficient
        /// with Exponent to the functional one.
        /// </summary>
        [Category("2: Hydraulic"), DisplayName("Rating Curve")]
        [Description("ID of a rating curve.")]
        public OutletRatingCurveType RatingCurveType { get; set; }

        [Category("3: Tabular Curve"), DisplayName("Curve ID")]
        public string Curve { get; set; }

        [Category("4: Functional Curve"), DisplayName("Coefficient")]
        public double Coefficient { get; set; }

        [Category("4: Functional Curve"), DisplayName("Exponent")]
        public double Exponent { get; set; }

        [Category("2: Hydraulic"), DisplayName("Flap Gate")]
        [Description("Wether a flap gate prevents reverse flow.")]
        public bool Gated { get; set; } = false;

        [Category("Output")]
        [ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string Flow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string Depth
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                return GetOutputValue("Depth", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string Velocity
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft/s" : "m/s");
                return GetOutputValue("Velocity", 2, sUnit);
            }
        }


        [Category("Output")]
        [ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string Volume
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft3" : "m3");
                // Link volume takes its override from UnitInfos slot 1, whereas Outfall's volume
                // uses slot 2.
                if (UnitInfos != null) sUnit = UnitInfos[1].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true), Newtonsoft.Json.JsonIgnore]
        public virtual string Capacity
        {
            get
            {
                // Capacity has no unit, so with DisplayUnit set the text ends in a single trailing
                // space.
                string sUnit = "";
                return GetOutputValue("Capacity", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true), Newtonsoft.Json.JsonIgnore]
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
                var oDictOutput = Output[TimeStep];
                // Link results occupy the first SWMM_Link_Output_Count keys. Any further keys are
                // listed by enumeration position as "key: value", rounded to two places and
                // separated by spaces.
                if (oDictOutput == null || oDictOutput.Count <= SWMMModelInfo.SWMM_Link_Output_Count)
                {
                    return "";
                }

                try
                {
                    String sQuality = "";
                    List<string> sKeys = oDictOutput.Keys.ToList();
                    for (int i = SWMMModelInfo.SWMM_Link_Output_Count; i < oDictOutput.Count; i++)
                    {
                        var sKey = sKeys[i];
                        if (string.IsNullOrEmpty(sQuality))
                            sQuality = sKey + ": " + Math.Round((double)(oDictOutput[sKey]), 2).ToString();
                        else
                            sQuality = sQuality + " " + sKey + ": " + Math.Round((double)(oDictOutput[sKey]), 2).ToString();
                    }
                    return sQuality;
                }
                catch
                {
                    return "";
                }
            }
        }

        #region Summary

        /// <summary>
        /// Returns null when inactive, when Summary is missing or shorter than nIndex + 1, or when
        /// the read throws.
        /// </summary>
        string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active)
            {
                return null;
            }
            if (Summary == null || Summary.Length <= nIndex)
            {
                return null;
            }
            try
            {
                return ($"{Summary[nIndex]}" + (DisplayUnit ? " " + sUnit : ""));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Ignores Active, so MaxFlowTime can show a time for an inactive outlet; returns 0 when
        /// there is no such entry.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex)
            {
                return 0;
            }
            try
            {
                return (Summary[nIndex]);
            }
            catch
            {
                return 0;
            }
        }

        [Category("Summary")]
        [ReadOnly(true), DisplayName("Max Flow"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxFlow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [Category("Summary")]
        [ReadOnly(true), DisplayName("Max Flow Time"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxFlowTime
        {
            get
            {
                // Position 1 holds the maximum flow time; values of zero or less are shown as null
                // rather than formatted by SWMMModelInfo.GetSWMMTime.
                var dTime = GetSummaryValue(1);
                if (dTime <= 0)
                    return null;
                return SWMMModelInfo.GetSWMMTime(dTime);
            }
        }

        [Category("Summary")]
        [ReadOnly(true), DisplayName("Max. Velocity"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxVelocity
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft/s" : "m/s");
                return GetSummaryValue(2, 2, sUnit);
            }
        }

        [Category("Summary")]
        [ReadOnly(true), DisplayName("Max. Water Depth"), Newtonsoft.Json.JsonIgnore]
        public virtual string MaxDepth
        {
            get
            {
                string sUnit = (FlowUnit < 3 ? "ft" : "m");
                // Maximum depth is read from position 4; no getter here reads position 3.
                return GetSummaryValue(4, 2, sUnit);
            }
        }

        #endregion

        [Category("(ID)")]
        [ReadOnly(true), DisplayName("Active")]
        public bool Active { get; set; } = true;


        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// The step index shared by Flow, Depth, Velocity, Volume, Capacity and Quality.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Read at slot 0 by Flow and MaxFlow and at slot 1 by Volume; a set array shorter than
        /// that makes those getters throw.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;

        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        /// <summary>
        /// Starts with FlowUnit 0, so labels are ft-based until SetFlowUnit runs.
        /// </summary>
        public Outlet()
        {
            FlowUnit = 0;
        }

    }
}
