/*
 * Holds one storage node of a stormwater network model: its editable inputs (identity, elevations,
 * depths, area–depth shape, seepage, inflows, treatment) and read-only results shown in a property
 * grid. Results come from outside in two forms: Output is a list of per-time-step maps from result
 * name to value, and Summary is a fixed-position array of whole-run statistics. A few volume
 * statistics are held as plain properties instead. Display properties read results through
 * GetOutputValue and GetSummaryValue, which give null, an empty string or 0 instead of throwing
 * when the node is inactive or data, an index or a key is missing. Unit labels follow FlowUnit
 * unless UnitInfos is set, and DisplayUnit decides whether a label is appended.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.SWMM
{
    public class Storage : IAsset
    {
        public Storage()
        {
            // FlowUnit 0 is below the threshold of 3 that the output properties test, so a new
            // storage reports feet-based labels until SetFlowUnit or a loaded value changes it.
            FlowUnit = 0;
        }

        /// <summary>
        /// Browsable(false) keeps a property out of the property grid and JsonIgnore keeps it out
        /// of saved JSON. ElmInfo, Output, UnitInfos and Summary carry both, so they stay null
        /// after deserializing until assigned again.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        [Category("(ID)"), ReadOnly(true), DisplayName("Storage ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        [Category("(ID)"), ReadOnly(true), DisplayName("Active")]
        public bool Active { get; set; } = true;

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Selects which entry of Output the time-series properties read. Any negative value makes
        /// them report null, an empty string or 0.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// One dictionary per reported time step, keyed by result names such as "Depth" or "Head".
        /// Entries at positions from SWMMModelInfo.SWMM_Node_Output_Count onward are read by
        /// Quality as pollutant values.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// When set, this overrides the built-in unit labels. Element 0 labels flow rates, 2 stored
        /// volume, 3 flood volume and 4 inflow volume, so the array needs at least five entries.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public UnitInfo[] UnitInfos { get; set; } = null;

        /// <summary>
        /// Positional results: 0 average depth, 1 max depth, 2 max head, 3 max depth time, 4 max
        /// lateral inflow, 5 max total inflow, 6 max inflow time, 7 lateral inflow volume, 8 total
        /// inflow volume, 9 balance error, 10 hours flooded, 11 max flooding, 12 max flooding time,
        /// 13 flood volume, 14 max ponded depth.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        [Browsable(false)]
        public int FlowUnit { get; set; }

        /// <summary>
        /// When false, every formatted result is shown as a bare number with no unit label.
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
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Returns the value stored under sParameter for the current TimeStep as text, followed by
        /// a space and sUnit when DisplayUnit is true; for example, Depth 1.5 with "ft" gives "1.5
        /// ft". An inactive node, a null Output or an out-of-range TimeStep gives null. A missing
        /// key throws inside the try and also ends as null.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return null;
            try
            {
                return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same guards as the string overload but returns 0 on every failure, so callers
        /// cannot tell a missing result from a true zero.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active) return 0;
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

        #region Common Properties

        /// <summary>
        /// Fixed classification flags: a storage always reports itself as a node and never as an
        /// area or a link.
        /// </summary>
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

        #region Properties

        [Category("1: Geometry"), ReadOnly(true)]
        public double X { get; set; }

        [Category("1: Geometry"), ReadOnly(true)]
        public double Y { get; set; }

        [Category("2: Hydraulic"), DisplayName("Rim El.")]
        [Description("Rim elevation of the storage (ft or m).")]
        [JsonIgnore]
        public double RimElv
        {
            // Derived from invert plus full depth; for example, Elevation 100 and DepthMax 5 give
            // 105. Setting it to 110 moves Elevation to 105 and keeps DepthMax, so the invert
            // shifts rather than the depth.
            get => Elevation + DepthMax;
            set => Elevation = value - DepthMax;
        }

        [Category("2: Hydraulic"), DisplayName("Invert El.")]
        [Description("The storage’s invert elevation (ft or m).")]
        public double Elevation { get; set; }

        [Category("2: Hydraulic"), DisplayName("Design HGL")]
        [Description("Design head of the storage (ft or m) (default is 0).")]
        public double DesignHGL { get; set; } = 0;

        [Category("2: Hydraulic"), DisplayName("Max. Depth")]
        [Description("Water depth when the storage node is full (ft or m).")]
        public double DepthMax { get; set; }

        [Category("2: Hydraulic"), DisplayName("Init. Depth")]
        [Description("Water depth at the start of the simulation (ft or m).")]
        public double DepthInit { get; set; }

        [Category("2: Hydraulic"), DisplayName("Surcharge")]
        [Description("Maximum additional pressure head above full depth that a closed storage unit can sustain under surcharge conditions (ft or m) (default is 0).")]
        public double DepthSur { get; set; }

        [Category("2: Hydraulic"), DisplayName("Evap. Factor")]
        [Description("Fraction of potential evaporation from the storage unit’s water surface realized (default is 0).")]
        public double EvapFactor { get; set; }

        /// <summary>
        /// Hidden from the grid; the shape type is edited together with its parameters through
        /// StorageShape.
        /// </summary>
        [Category("2: Hydraulic"), DisplayName("Shape")]
        [Browsable(false)]
        public StorageType Shape { get; set; } = StorageType.Tabular;

        [Category("3: Storage Shape"), DisplayName("Shape")]
        [JsonIgnore]
        public StorageShape StorageShape
        {
            // Builds a fresh object on every read from the eight backing properties. Changes made
            // to the returned object take effect only when it is assigned back through the setter.
            get
            {
                StorageShape shape = new StorageShape();
                shape.Shape = this.Shape;
                shape.L = this.L;
                shape.W = this.W;
                shape.Z = this.Z;
                shape.A0 = this.A0;
                shape.A1 = this.A1;
                shape.A2 = this.A2;
                shape.Acurve = this.Acurve;
                return shape;
            }
            set
            {
                // Copies all eight fields back, so one grid edit of the composite updates the
                // shape type and all of its parameters together.
                this.Shape = value.Shape;
                this.L = value.L;
                this.W = value.W;
                this.Z = value.Z;
                this.A0 = value.A0;
                this.A1 = value.A1;
                this.A2 = value.A2;
                this.Acurve = value.Acurve;
            }
        }

        /// <summary>
        /// Acurve, A0–A2 and L, W, Z are hidden and reached only through StorageShape. Per their
        /// descriptions, Acurve serves tabular geometry and A0–A2 functional geometry.
        /// </summary>
        [Category("3: Tabular Storage"), DisplayName("Curve ID")]
        [Description("ID of a curve that relates surface area (ft2 or m2) to depth (ft or m) for TABULAR geometry.")]
        [Browsable(false)]
        public string Acurve { get; set; }

        [Category("4: Functional Storage"), DisplayName("Coefficient (a1)")]
        [Description("Coefficient of a FUNCTIONAL relation between surface area and depth.")]
        [Browsable(false)]
        public double A1 { get; set; }

        [Category("4: Functional Storage"), DisplayName("Exponent (a2)")]
        [Description("Exponent of a FUNCTIONAL relation between surface area and depth.")]
        [Browsable(false)]
        public double A2 { get; set; }

        [Category("4: Functional Storage"), DisplayName("Constant (a0)")]
        [Description("Constant of a FUNCTIONAL relation between surface area and depth.")]
        [Browsable(false)]
        public double A0 { get; set; }

        [Category("5: Storage Dimensions"), DisplayName("L")]
        [Description("Dimensions of the storage unit's shape.")]
        [Browsable(false)]
        public double L { get; set; }

        [Category("5: Storage Dimensions"), DisplayName("W")]
        [Description("Dimensions of the storage unit's shape.")]
        [Browsable(false)]
        public double W { get; set; }

        [Category("5: Storage Dimensions"), DisplayName("Z")]
        [Description("Dimensions of the storage unit's shape.")]
        [Browsable(false)]
        public double Z { get; set; }

        [Category("4: Seepage (Optional)"), DisplayName("Suction Head")]
        [Description("Suction head (in or mm).")]
        public double SuctionHead { get; set; }

        [Category("4: Seepage (Optional)"), DisplayName("Conductivity")]
        [Description("Saturated hydraulic conductivity  (in/hr or mm/hr).")]
        public double Conductivity { get; set; }

        [Category("4: Seepage (Optional)"), DisplayName("Initial Deficit")]
        [Description("Initial moisture deficit (porosity minus moisture content) (fraction)")]
        public double InitDeficit { get; set; }

        [Category("5: Inflows")]
        public Inflow Inflows { get; set; }

        [Category("6: Treatment")]
        public Treatment Treatment { get; set; }

        #endregion

        #region Output

        #region Time Series

        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Depth
        {
            get
            {
                // Depth labels depend only on FlowUnit: values below 3 give "ft" and all others
                // "m". UnitInfos is not consulted here.
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Depth", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Head
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Head", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        [Description("Volume of stored and ponded water.")]
        public virtual string Volume
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft3" : "m3";
                // A set UnitInfos replaces the default label with its volume entry at index 2.
                if (UnitInfos != null) sUnit = UnitInfos[2].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true), DisplayName("Lateral Inflow")]
        [JsonIgnore]
        public virtual string LateralInflow
        {
            get
            {
                // The flow label is the SWMMFlowUnit member name for FlowUnit, lowercased, unless
                // UnitInfos supplies index 0.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Lateral Inflow", 2, sUnit);
            }
        }

        [Category("Output"), ReadOnly(true), DisplayName("Total Inflow")]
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

        [Category("Output"), ReadOnly(true)]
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

        [Category("Output"), ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                // Unlike the other time-series properties, this one reports an empty string rather
                // than null when nothing can be shown.
                if (!Active) return "";
                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return "";
                var values = Output[TimeStep];
                // If the step holds no more keys than the fixed node outputs, there are no extra
                // entries to list.
                if (values == null || values.Count <= SWMMModelInfo.SWMM_Node_Output_Count) return "";
                try
                {
                    string sValue = "";
                    // Pollutants are found by position in the dictionary's key enumeration, so
                    // their entries must come after the fixed node outputs.
                    List<string> sPollus = Enumerable.ToList(values.Keys);
                    for (int index = SWMMModelInfo.SWMM_Node_Output_Count; index < values.Count; index++)
                    {
                        string sPollu = sPollus[index];
                        // Joins entries as "name: value" rounded to 2 places and separated by
                        // spaces; for example, two extra keys P1=12.345 and P2=0.4 give "P1: 12.35
                        // P2: 0.4", with no unit labels.
                        if (string.IsNullOrEmpty(sValue)) sValue = sPollu + ": " + Math.Round(values[sPollu], 2).ToString();
                        else sValue = sValue + " " + sPollu + ": " + Math.Round(values[sPollu], 2).ToString();
                    }
                    return sValue;
                }
                catch
                {
                    return "";
                }
            }
        }

        [Category("Output"), ReadOnly(true), DisplayName("Exceed Design HGL")]
        [Description("If the water head exceeds the maximum head requirement at the current time step.")]
        [JsonIgnore]
        public virtual string ExceedHGL
        {
            get
            {
                // A DesignHGL of 0 disables the check. Otherwise the current head is compared; for
                // example, head 12.3 against 12 gives "True". An inactive node reads head as 0 and
                // gives "False" for any positive design value.
                if (DesignHGL == 0) return "";
                return GetOutputValue("Head") > DesignHGL ? "True" : "False";
            }
        }
        #endregion

        #region SUMMARY

        /// <summary>
        /// Rounds the summary entry to nDecimal places and appends the unit when DisplayUnit is
        /// true; for example, 3.14159 with 2 and "ft" gives "3.14 ft". A negative nIndex passes the
        /// length test, throws on indexing and returns null, as does an inactive node.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            if (Summary == null || Summary.Length <= nIndex) return null;
            try
            {
                return Math.Round(Summary[nIndex], nDecimal) + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Skips the Active check that the string overload makes, and returns 0 when Summary is
        /// null or too short.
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

        #region Depth
        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Average Depth")]
        [JsonIgnore]
        public virtual string AvgDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Max. Depth")]
        [JsonIgnore]
        public virtual string MaxDepth
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(1, 2, sUnit);
            }
        }

        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Max Depth Time")]
        [JsonIgnore]
        public virtual string MaxDepthTime
        {
            get
            {
                // Index 3 holds the time of maximum depth. Zero or negative values are treated as
                // unset and shown as null; other values are formatted by
                // SWMMModelInfo.GetSWMMTime.
                double dV = GetSummaryValue(3);
                if (dV <= 0) return null;
                else return SWMMModelInfo.GetSWMMTime(dV);
            }
        }

        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Max. HGL")]
        [JsonIgnore]
        public virtual string MaxHead
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(2, 2, sUnit);
            }
        }

        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Min. Freeboard")]
        [JsonIgnore]
        public virtual string MinFreeboard
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                // Unlike the other summaries, this always returns text, even for an inactive node,
                // because GetMinFreeboard has no guards.
                double dFB = GetMinFreeboard();
                dFB = Math.Round(dFB, 2);
                return dFB.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        /// <summary>
        /// Freeboard is the rim elevation minus the maximum head at Summary index 2; for example,
        /// rim 105 and max head 103.2 give 1.8. Results at or below 0.001, including any surcharge
        /// above the rim, are clamped to 0. With no summary, the head reads as 0 and the freeboard
        /// equals RimElv.
        /// </summary>
        public double GetMinFreeboard()
        {
            double dHead = GetSummaryValue(2);
            double dFB = RimElv - dHead;
            if (dFB <= 0.001) dFB = 0;
            return dFB;
        }

        [Category("Summary: Depth"), ReadOnly(true), DisplayName("Exceed Design HGL (Max. Head)")]
        [Description("If the maximum water head exceeds the maximum head requirement.")]
        [JsonIgnore]
        public virtual string MaxExceedHGL
        {
            get
            {
                // Same rule as ExceedHGL but against the run's maximum head. With no Summary the
                // head reads as 0, so any positive DesignHGL yields "False".
                if (DesignHGL == 0) return "";
                return GetSummaryValue(2) > DesignHGL ? "True" : "False";
            }
        }
        #endregion

        #region Inflow
        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Max Lateral Flow")]
        [JsonIgnore]
        public virtual string MaxLatInflow
        {
            get
            {
                // Peak lateral inflow comes from Summary index 4 and uses the flow label logic
                // shared with the time-series flows.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(4, 2, sUnit);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Max Inflow")]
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

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Max Inflow Time")]
        [JsonIgnore]
        public virtual string MaxInfolowTime
        {
            get
            {
                // Index 6 holds the time of peak total inflow; non-positive values are shown as
                // null.
                double dV = GetSummaryValue(6);
                if (dV <= 0) return null;
                else return SWMMModelInfo.GetSWMMTime(dV);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Lateral Inflow Vol")]
        [JsonIgnore]
        public virtual string LatInflowVol
        {
            get
            {
                // Inflow volumes use 4 decimals and default to "Mgal" below FlowUnit 3 or "ML"
                // otherwise, with UnitInfos index 4 taking precedence when set.
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null) sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(7, 4, sUnit);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Total Inflow Vol")]
        [JsonIgnore]
        public virtual string TotalInflowVol
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null) sUnit = UnitInfos[4].Unit;
                return GetSummaryValue(8, 4, sUnit);
            }
        }

        [Category("Summary: Inflow"), ReadOnly(true), DisplayName("Flow Balance Err")]
        [JsonIgnore]
        public virtual string BalanceErr
        {
            get
            {
                // The balance error is always labelled "%", whatever FlowUnit is, and is rounded
                // to 4 decimals.
                string sUnit = "%";
                return GetSummaryValue(9, 4, sUnit);
            }
        }
        #endregion

        #region Flooding

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Hours Flooded")]
        [JsonIgnore]
        public virtual string FloodedHr
        {
            get
            {
                string sUnit = "hrs";
                return GetSummaryValue(10, 2, sUnit);
            }
        }

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Max. Flooding")]
        [JsonIgnore]
        public virtual string MaxFlooding
        {
            get
            {
                // Peak flooding uses only the SWMMFlowUnit name for its label; UnitInfos is not
                // consulted here.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                return GetSummaryValue(11, 2, sUnit);
            }
        }

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Max Flooding Time")]
        [JsonIgnore]
        public virtual string MaxFloodingTime
        {
            get
            {
                double dV = GetSummaryValue(12);
                if (dV <= 0) return null;
                else return SWMMModelInfo.GetSWMMTime(dV);
            }
        }

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Total Flood Vol")]
        [JsonIgnore]
        public virtual string TotalFloodVol
        {
            get
            {
                // Flood volume is rounded to 3 decimals and takes its override label from
                // UnitInfos index 3 rather than index 4.
                string sUnit = FlowUnit < 3 ? "Mgal" : "ML";
                if (UnitInfos != null) sUnit = UnitInfos[3].Unit;
                return GetSummaryValue(13, 3, sUnit);
            }
        }

        [Category("Summary: Flooding"), ReadOnly(true), DisplayName("Max Ponded Depth")]
        [JsonIgnore]
        public virtual string MaxPondDepth
        {
            get
            {
                // Ponded depth uses the length label, not a volume one, with 3 decimals.
                string sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetSummaryValue(14, 3, sUnit);
            }
        }
        #endregion

        #region Volume

        /// <summary>
        /// AvgV, MaxV, MaxVT and MaxOut are filled from outside the Summary array and are saved to
        /// JSON. The display strings built from them print the raw value without rounding.
        /// </summary>
        [Browsable(false)]
        public double AvgV { get; set; }

        [Category("Summary: Volume"), ReadOnly(true), DisplayName("Avg Volume")]
        [JsonIgnore]
        public virtual string AvgVolume
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft3" : "m3";
                if (UnitInfos != null) sUnit = UnitInfos[2].Unit;
                return AvgV.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        /// <summary>
        /// AvgFull, EvapLoss, ExfilLoss and MaxFull are shown as plain numbers with no unit label
        /// and no Active check, and are saved to JSON.
        /// </summary>
        [Category("Summary: Volume"), ReadOnly(true), DisplayName("Avg % Full")]
        public double AvgFull { get; set; }

        [Category("Summary: Volume"), ReadOnly(true), DisplayName("Evaporation Loss %")]
        public double EvapLoss { get; set; }

        [Category("Summary: Volume"), ReadOnly(true), DisplayName("Exfiltration Loss %")]
        public double ExfilLoss { get; set; }

        [Browsable(false)]
        public double MaxV { get; set; }

        [Category("Summary: Volume"), ReadOnly(true), DisplayName("Max Volume")]
        [JsonIgnore]
        public virtual string MaxVolume
        {
            get
            {
                string sUnit = FlowUnit < 3 ? "ft3" : "m3";
                if (UnitInfos != null) sUnit = UnitInfos[2].Unit;
                return MaxV.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        [Category("Summary: Volume"), ReadOnly(true), DisplayName("Max % Full")]
        public double MaxFull { get; set; }

        [Browsable(false)]
        public double MaxVT { get; set; }

        [Category("Summary: Volume"), ReadOnly(true), DisplayName("Max Volume Time")]
        [JsonIgnore]
        public virtual string MaxVolTime
        {
            get
            {
                // A MaxVT of zero or less counts as unset and is shown as null.
                double dV = MaxVT;
                if (dV <= 0) return null;
                else return SWMMModelInfo.GetSWMMTime(dV);
            }
        }

        [Browsable(false)]
        public double MaxOut { get; set; }

        [Category("Summary: Volume"), ReadOnly(true), DisplayName("Max Outflow")]
        [JsonIgnore]
        public virtual string MaxOutflow
        {
            get
            {
                // Uses the same flow label as the other flows: the lowercased SWMMFlowUnit name,
                // or UnitInfos index 0 when set.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return MaxOut.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        #endregion
        #endregion

        #endregion
    }
}
