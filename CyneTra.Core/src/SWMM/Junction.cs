/*
 * Holds one drainage junction's input properties and turns simulation results into display strings
 * for a property grid. Per-step results sit in Output, one dictionary per time step picked by
 * TimeStep. Run totals sit in the flat Summary array, read at fixed positions. Both are read
 * through GetOutputValue and GetSummaryValue. Each has a string overload that adds a unit label
 * when DisplayUnit is set and a numeric overload that returns 0 when no value exists. Unit labels
 * come from FlowUnit unless UnitInfos is assigned, which then overrides them. Rim elevation is not
 * stored; it is always Elevation plus DepthMax.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.SWMM
{
    public class Junction : Common.IAsset
    {
        #region [Private]

        [Browsable(false)]
        [JsonIgnore]
        public Info.ElementInfo ElmInfo { get; set; }

        #endregion

        #region [Implementation of the Interface 'IAsset']

        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Junction ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        /// <summary>
        /// Results for each time step, indexed by TimeStep and keyed by output name ("Depth",
        /// "Head", "Volume", and so on). Pollutant entries follow the standard node outputs. It is
        /// excluded from JSON, so results are not saved with the model.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Run totals read by position: 0 average depth, 1 max depth, 2 max HGL, 3 max depth time,
        /// 4 to 6 inflow peaks and peak time, 7 to 9 volumes and balance error, 10 to 14 flooding,
        /// 15 to 17 surcharge. Index 2 also drives MinFreeboard and MaxExceedHGL.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Stored as an int. It is cast to SWMMFlowUnit for flow labels and compared with 3 for
        /// length and volume labels. The constructor sets it to CFS.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        #endregion

        #region [Implementation methods]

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

        /// <summary>
        /// Returns null, which shows as a blank cell, when the junction is inactive, the parameter
        /// is null, TimeStep is negative or past the end of Output, or the step has no such key.
        /// Otherwise it returns the float's own text, plus a space and sUnit when DisplayUnit is
        /// true.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active || sParameter == null || TimeStep < 0 || Output == null) return null;
            if (Output.Count <= TimeStep) return null;
            Dictionary<string, float> dic = Output[TimeStep];
            float val = 0;
            if (dic == null || !dic.TryGetValue(sParameter, out val)) return null;

            return val.ToString() + (DisplayUnit ? " " + sUnit : "");
        }

        /// <summary>
        /// Numeric twin of the string overload. Every failure case returns 0, so a missing value
        /// cannot be told apart from a real zero. Freeboard and ExceedHGL therefore treat missing
        /// head as 0.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active || sParameter == null || TimeStep < 0 || Output == null) return 0;
            if (Output.Count <= TimeStep) return 0;
            Dictionary<string, float> dic = Output[TimeStep];
            float val = 0;
            if (dic == null || !dic.TryGetValue(sParameter, out val)) return 0;

            return val;
        }
        #endregion

        #region [Property: IsNode/IsArea/IsLink]
        [Browsable(false)]
        [JsonIgnore]
        public bool IsNode => true;

        [Browsable(false)]
        [JsonIgnore]
        public bool IsArea => false;

        [Browsable(false)]
        [JsonIgnore]
        public bool IsLink => false;
        #endregion

        #region [Property:Geometry]

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double X { get; set; }

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double Y { get; set; }
        #endregion

        #region [Property:Hydraulic]

        [Category("2: Hydraulic")]
        [DisplayName("Invert El.")]
        [Description("Elevation of the junction’s invert (ft or m).")]
        [System.ComponentModel.TypeConverter(typeof(Editor.FixedDoubleConverter))]
        public double Elevation { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Rim El.")]
        [Description("Ground elevation of the junction (ft or m).")]
        [ReadOnly(true)]
        [System.ComponentModel.TypeConverter(typeof(Editor.FixedDoubleConverter))]
        [JsonIgnore]
        public double RimElv
        {
            get
            {
                // Derived value, so the setter below has to decide which stored field to change.
                return Elevation + DepthMax;
            }
            set
            {
                // While the invert is unset (0), a typed rim sets the invert: DepthMax 5 and rim
                // 105 give Elevation 100. Once an invert exists, the rim changes depth instead:
                // Elevation 100 and rim 108 give DepthMax 8. Both results are rounded to 3
                // decimals.
                if (Elevation == 0)
                {
                    double newVal = value - DepthMax;
                    Elevation = System.Math.Round(newVal, 3);
                }
                else
                {
                    double newVal = value - Elevation;
                    DepthMax = System.Math.Round(newVal, 3);
                }

            }
        }

        [Category("2: Hydraulic")]
        [DisplayName("Ponded Area")]
        [Description("Area subjected to surface ponding once water depth exceeds Max. Depth (ft2 or m2).")]
        public double PondedArea { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Max. Depth")]
        [Description("Depth from ground to invert elevation (ft or m) (default is 0).")]
        [System.ComponentModel.TypeConverter(typeof(Editor.FixedDoubleConverter))]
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

        #region [Property:Inflows]

        [Category("3: Inflows")]
        public Editor.SWMM.Inflow Inflows { get; set; }

        [Category("3: Inflows")]
        [DisplayName("Peaking Factor")]
        public double PeakFactor { get; set; } = 1;

        [Category("3: Inflows")]
        [DisplayName("Peaking Exponent")]
        public double PeakExponent { get; set; } = 1;
        #endregion

        #region [Property:Treatment]

        [Category("4: Treatment")]
        public Editor.SWMM.Treatment Treatment { get; set; }
        #endregion

        #region [Property: Exchanging 2D]

        [Category("5: 1D - 2D Exchange")]
        [DisplayName("Connected to 2D")]
        [Description("Whether the junction will exchange water with the 2D mesh.")]
        public bool Connected2D { get; set; } = true;

        [Category("5: 1D - 2D Exchange")]
        [DisplayName("Orifice Coefficient")]
        [Description("Coefficient of the connecting orifice. If set to zero, the default orifice Coefficient of the 2D area will be used instead.")]
        public double OrificeCoeff { get; set; } = 0;

        [Category("5: 1D - 2D Exchange")]
        [DisplayName("Orifice Diameter")]
        [Description("Diameter of the connecting orifice (ft or m). If set to zero, the default orifice diameter of the 2D area will be used instead.")]
        public double OrificeDiameter { get; set; } = 0;

        [Category("5: 1D - 2D Exchange")]
        [DisplayName("Rating Curve")]
        [Description("Rating curve ID of the 1D–2D exchange, describing the outflow rate as a function of head difference (ft or m). If left empty, the default orifice coefficient and diameter will be used instead.")]
        [System.ComponentModel.TypeConverter(typeof(Editor.BaseStringConverter))]
        public string RatingCurve { get; set; }
        #endregion

        #region [Property:Output]
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Depth
        {
            get
            {
                // FlowUnit values below 3 label lengths in ft; any other value uses m.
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
                // UnitInfos slot 2 holds the volume label and replaces the ft3/m3 default.
                if (UnitInfos != null) sUnit = UnitInfos[2].Unit;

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
                // The default flow label is the lowercased SWMMFlowUnit name. UnitInfos slot 0
                // overrides it, as in every flow-rate property below.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;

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
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;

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
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;

                return GetOutputValue("Flooding", 2, sUnit);
            }
        }

        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                // Unlike the other outputs, every failure here yields an empty string rather than
                // null.
                if (!Active) return "";
                if (TimeStep < 0 || Output == null) return "";
                if (Output.Count <= TimeStep) return "";
                Dictionary<string, float> dic = Output[TimeStep];
                // Pollutant entries exist only past the first SWMM_Node_Output_Count keys, so a
                // step with no more keys than that has no quality to show.
                if (dic == null || dic.Count <= SWMMModelInfo.SWMM_Node_Output_Count) return "";
                try
                {
                    string strQuality = "";
                    // Keys are taken by position, so this relies on the dictionary enumerating
                    // pollutants after the standard outputs. For example, extra keys TSS 4.567 and
                    // Lead 0.2 give "TSS: 4.57 Lead: 0.2".
                    for (int i = SWMMModelInfo.SWMM_Node_Output_Count; i < dic.Count; i++)
                    {
                        string sKey = dic.Keys.ToList<string>()[i];
                        if (string.IsNullOrEmpty(strQuality))
                            strQuality = sKey + ": " + Math.Round(dic[sKey], 2);
                        else strQuality += " " + sKey + ": " + Math.Round(dic[sKey], 2);
                    }
                    return strQuality;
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
                string sUnit = FlowUnit < 3 ? "ft" : "m";

                // Example: Elevation 100, DepthMax 5, head 103.456 give a freeboard of 1.544,
                // shown as "1.54 ft". With no output, head reads 0 and the freeboard equals the
                // rim.
                double nHead = GetOutputValue("Head");
                double nFreeboard = this.RimElv - nHead;
                // A head above the rim would give a negative freeboard, so it is shown as 0.
                if (nFreeboard < 0) nFreeboard = 0;

                nFreeboard = Math.Round(nFreeboard, 2);
                return nFreeboard.ToString() + (DisplayUnit ? " " + sUnit : "");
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
                // A DesignHGL of 0 means no design head is set, so the check is left blank. When
                // head output is missing it reads as 0, which shows "False".
                if (DesignHGL == 0) return "";
                return GetOutputValue("Head") > DesignHGL ? "True" : "False";
            }
        }
        #endregion

        #region [Property:Output - Soil Storage]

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
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;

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
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;

                return GetOutputValue("GW I&I", 2,sUnit);
            }
        } 
        #endregion

        #region [Property: Summary]

        /// <summary>
        /// Returns null when the junction is inactive, Summary is null, or nIndex is past the end
        /// of the array. Otherwise it returns the raw double text with the unit appended when
        /// DisplayUnit is set.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            if (Summary == null || Summary.Length <= nIndex) return null;
            try
            {
                return Summary[nIndex].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the string overload, this one does not check Active. It returns 0 when the array
        /// is null or too short.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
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

        [Category("Summary: Depth")]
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

        [Category("Summary: Depth")]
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

        [Category("Summary: Depth")]
        [ReadOnly(true)]
        [DisplayName("Max Depth Time")]
        [JsonIgnore]
        public virtual string MaxDepthTime
        {
            get
            {
                // A stored time of 0 or less means no peak was recorded, so the cell stays blank.
                // Otherwise the value is formatted by SWMMModelInfo.GetSWMMTime.
                double nVal = GetSummaryValue(3);
                if (nVal <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(nVal);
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
                string sUnit = FlowUnit < 3 ? "ft" : "m";

                return GetSummaryValue(2, 2, sUnit);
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
                string sUnit = FlowUnit < 3 ? "ft" : "m";

                // Rounded to 2 decimals before display; GetMinFreeboard does the clamping.
                double dDFF = GetMinFreeboard();
                dDFF = Math.Round(dDFF, 2);

                return dDFF.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        /// <summary>
        /// Rim minus Summary[2]. Example: rim 105 and max HGL 104.9995 give 0.0005. That is at or
        /// below the 0.001 tolerance, so it is reported as 0, and so is any negative result.
        /// </summary>
        public double GetMinFreeboard()
        {
            var dMaxH = GetSummaryValue(2); //maxHGL
            double dDFF = this.RimElv - dMaxH;
            if (dDFF <= 0.001) dDFF = 0;
            return dDFF;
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
                // Same blank-when-unset rule as ExceedHGL, but compared against the run's maximum
                // head.
                return GetSummaryValue(2) > DesignHGL ? "True" : "False";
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
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;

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
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;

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
                double nVal = GetSummaryValue(6);
                if (nVal <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(nVal);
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
                // Volume totals default to Mgal or ML and are overridden by UnitInfos slot 4.
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null)
                    sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(7,4, sUnit);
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
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null)
                    sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(8,4, sUnit);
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
                string sUnit = "%";

                // The balance error is labelled "%".
                return GetSummaryValue(9, 4, sUnit);
            }
        }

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
                string sUnit = FlowUnit < 3 ? "ft" : "m";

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
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(17, 2, sUnit);
            }
        }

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
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;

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
                double nVal = GetSummaryValue(12);
                if (nVal <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(nVal);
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
                // Flood volume takes its label from UnitInfos slot 3, not slot 4 as the inflow
                // volumes do.
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null)
                    sUnit = UnitInfos[3].Unit;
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
                string sUnit = FlowUnit < 3 ? "ft" : "m";

                return GetSummaryValue(14, 3, sUnit);
            }
        }

        #endregion

        /// <summary>
        /// When false, every output and string summary reads as null or blank.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Index into Output. Negative or out-of-range values make output properties blank.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// When non-null, its labels replace the defaults. Slots 0, 2, 3 and 4 are read, so the
        /// array needs at least five entries before those properties are shown.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public Info.UnitInfo[] UnitInfos { get; set; } = null;

        /// <summary>
        /// Controls whether a space and unit label are appended to displayed values.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        public Junction()
        {
            FlowUnit = (int)SWMMFlowUnit.CFS;
        }
    }
}
