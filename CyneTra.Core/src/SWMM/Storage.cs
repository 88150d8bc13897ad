/*
 * Models a storage-unit node of a SWMM network: it holds the editable inputs shown in a property
 * grid and turns simulation results into display strings. Inputs are plain auto-properties, except
 * RimElv and StorageShape, which are computed views over stored fields. Per-step results come from
 * Output, indexed by the shared TimeStep, and run-wide results come from Summary, read at fixed
 * positions. AvgV, MaxV, MaxVT and MaxOut are filled in from outside. Unit labels come from
 * FlowUnit, UnitInfos overrides them where consulted, and DisplayUnit decides whether a label is
 * appended at all.
 */
using System.Collections.Generic;
using CyneTra.Core.Common;
using CyneTra.Editor.SWMM;
using System.Runtime.InteropServices;
using CsvHelper;
using System.Linq;
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using CyneTra.Core.Info;



namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Reports itself through IAsset as a node (IsNode true, IsArea and IsLink false). Computed
    /// output properties carry JsonIgnore, so they are left out of the JSON and rebuilt from
    /// Output, Summary and the unit settings.
    /// </summary>
    public class Storage : IAsset
    {
        /// <summary>
        /// Excluded from JSON and hidden from the grid, so it must be set again after the object is
        /// deserialized.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }
        [Category("(ID)")]
        [DisplayName("Storage ID")]
        [ReadOnly(true)]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        /// <summary>
        /// One dictionary per reported time step, keyed by parameter name such as "Depth", "Head"
        /// or "Total Inflow". Quality treats every entry after the first
        /// SWMMModelInfo.SWMM_Node_Output_Count entries as a named quality value.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Positions read here: 0 avg depth, 1 max depth, 2 max head, 3 max-depth time, 4 max
        /// lateral inflow, 5 max total inflow, 6 max-inflow time, 7 and 8 lateral and total inflow
        /// volume, 9 balance error, 10 hours flooded, 11 max flooding, 12 max-flooding time, 13
        /// flood volume, 14 max ponded depth.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        /// <summary>
        /// Read as a SWMMFlowUnit value. Values below CMS give the ft, ft3 and Mgal labels and the
        /// rest give m, m3 and ML. The lower-cased enum name is the fallback flow-rate label.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        /// <summary>
        /// Other defaults come from property initializers: Active true, TimeStep 0, NetworkIndex
        /// -1, DisplayUnit true, Shape TABULAR and DesignHGL 0.
        /// </summary>
        public Storage()
        {
            FlowUnit = 0;
        }

        public void SetTimeStep(int nTimeStep)
        {
            TimeStep = 0;
        }

        /// <summary>
        /// Changes only the unit labels chosen by the getters; no stored value is converted.
        /// </summary>
        public void SetFlowUnit(int nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }

        /// <summary>
        /// When false, every formatted getter returns the bare number without the space and unit
        /// label.
        /// </summary>
        public void SetDisplayUnit(bool displayUnit)
        {
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Returns null when the asset is inactive, the name is null, TimeStep is outside Output,
        /// the step's dictionary is null or the key is absent. Otherwise it gives the float's
        /// default text plus the optional unit: Depth 1.5 with DisplayUnit true and "ft" yields
        /// "1.5 ft".
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            // Checking both ends of TimeStep before indexing keeps a stale or unset step from
            // throwing; it yields null instead.
            if (!Active || sParameter == null || TimeStep < 0 || Output == null || Output.Count <= TimeStep) return null;

            Dictionary<string, float> dicOutput = Output[TimeStep];
            if (dicOutput != null && dicOutput.TryGetValue(sParameter, out float value))
            {
                return value.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            return null;
        }

        /// <summary>
        /// Same guards as the string overload, but a missing value comes back as 0, so callers such
        /// as ExceedHGL cannot tell an absent value from a real zero.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active || sParameter == null || TimeStep < 0 || Output == null || Output.Count <= TimeStep) return 0;

            Dictionary<string, float> dicOutput = Output[TimeStep];
            if (dicOutput != null && dicOutput.TryGetValue(sParameter, out float value))
            {
                return value;
            }
            return 0;
        }


        [Browsable(false)]
        [JsonIgnore]
        public bool IsNode => true;

        [Browsable(false)]
        [JsonIgnore]
        public bool IsArea => false;

        [Browsable(false)]
        [JsonIgnore]
        public bool IsLink => false;



        #region geometry
        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double X { get; set; }

        [Category("1: Geometry")]
        [ReadOnly(true)]
        public double Y { get; set; }

        #endregion geometry


        #region hydraulic
        /// <summary>
        /// Not stored: it is Elevation + DepthMax, and setting it moves Elevation while keeping
        /// DepthMax. Elevation 100 and DepthMax 8 read as 108, and setting 110 makes Elevation 102.
        /// The setter uses the current DepthMax, so when both change, set DepthMax first.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Rim El.")]
        [Description("Rim elevation of the storage (ft or m).")]
        [JsonIgnore]
        public double RimElv
        {
            get => Elevation + DepthMax;
            set
            {
                Elevation = value - DepthMax;
            }
        }

        /// <summary>
        /// The stored and serialized base level; RimElv, and through it GetMinFreeboard, derive
        /// from it.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Invert El.")]
        [Description("The storage’s invert elevation (ft or m).")]
        public double Elevation { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Max. Depth")]
        [Description("Water depth when the storage node is full (ft or m).")]
        public double DepthMax { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Init. Depth")]
        [Description("Water depth at the start of the simulation (ft or m).")]
        public double DepthInit { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Surcharge")]
        [Description("Maximum additional pressure head above full depth that a closed storage unit can sustain under surcharge conditions (ft or m) (default is 0).")]
        public double DepthSur { get; set; }

        [Category("2: Hydraulic")]
        [DisplayName("Evap. Factor")]
        [Description("Fraction of potential evaporation from the storage unit’s water surface realized (default is 0).")]
        public double EvapFactor { get; set; }

        /// <summary>
        /// Zero means no design head is set, and both ExceedHGL and MaxExceedHGL then return an
        /// empty string.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Design HGL")]
        [Description("Design head of the storage (ft or m) (default is 0).")]
        public double DesignHGL { get; set; } = 0;

        #endregion hydraulic

        #region storage shape

        /// <summary>
        /// The serialized shape kind. It is hidden in the grid and edited through StorageShape,
        /// which copies it in and out.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Shape")]
        [Browsable(false)]
        public StorageType Shape { get; set; } = StorageType.TABULAR;

        /// <summary>
        /// A new StorageShape is built on each read, so changing fields of a read copy leaves this
        /// Storage unchanged until the object is assigned back. The setter copies all eight fields
        /// (Shape, L, W, Z, A0, A1, A2, Acurve) onto this object.
        /// </summary>
        [Category("3: Storage Shape")]
        [DisplayName("Shape")]
        [JsonIgnore]
        public StorageShape StorageShape
        {
            get
            {
                StorageShape shape = new StorageShape();

                shape.Shape = Shape;
                shape.L = L;
                shape.W = W;
                shape.Z = Z;
                shape.A0 = A0;
                shape.A1 = A1;
                shape.A2 = A2;
                shape.Acurve = Acurve;

                return shape;
            }
            set
            {
                Shape = value.Shape;
                L = value.L;
                W = value.W;
                Z = value.Z;
                A0 = value.A0;
                A1 = value.A1;
                A2 = value.A2;
                Acurve = value.Acurve;
            }
        }

        /// <summary>
        /// Used with the TABULAR shape, the default for Shape.
        /// </summary>
        [Category("3: Storage Shape")]
        [DisplayName("Curve ID")]
        [Description("ID of a curve that relates surface area (ft2 or m2) to depth (ft or m) for TABULAR geometry.")]
        public string Acurve { get; set; }


        /// <summary>
        /// A1, A2 and A0 are hidden in the grid and reach the user only through the StorageShape
        /// editor.
        /// </summary>
        [Category("4: Functional Storage")]
        [DisplayName("Coefficient (a1)")]
        [Description("Coefficient of a FUNCTIONAL relation between surface area and depth.")]
        [Browsable(false)]
        public double A1 { get; set; }

        [Category("4: Functional Storage")]
        [DisplayName("Exponent (a2)")]
        [Description("Exponent of a FUNCTIONAL relation between surface area and depth.")]
        [Browsable(false)]
        public double A2 { get; set; }

        [Category("4: Functional Storage")]
        [DisplayName("Constant (a0)")]
        [Description("Constant of a FUNCTIONAL relation between surface area and depth.")]
        [Browsable(false)]
        public double A0 { get; set; }



        /// <summary>
        /// L, W and Z are likewise hidden and edited only through StorageShape.
        /// </summary>
        [Category("5: Storage Dimensions")]
        [DisplayName("L")]
        [Description("Dimensions of the storage unit's shape.")]
        [Browsable(false)]
        public double L { get; set; }

        [Category("5: Storage Dimensions")]
        [DisplayName("W")]
        [Description("Dimensions of the storage unit's shape.")]
        [Browsable(false)]
        public double W { get; set; }

        [Category("5: Storage Dimensions")]
        [DisplayName("Z")]
        [Description("Dimensions of the storage unit's shape.")]
        [Browsable(false)]
        public double Z { get; set; }




        #endregion storage shape

        #region seepage
        /// <summary>
        /// The three seepage inputs are stored and serialized as entered; nothing in this class
        /// converts or checks them.
        /// </summary>
        [Category("4: Seepage (Optional)")]
        [DisplayName("Suction Head")]
        [Description("Suction head (in or mm).")]
        public double SuctionHead { get; set; }

        /// <summary>
        /// Saturated hydraulic conductivity  (in/hr or mm/hr).
        /// </summary>
        [Category("4: Seepage (Optional)")]
        [DisplayName("Conductivity")]
        [Description("Saturated hydraulic conductivity  (in/hr or mm/hr).")]
        public double Conductivity { get; set; }

        /// <summary>
        /// Initial moisture deficit (porosity minus moisture content) (fraction).
        /// </summary>
        [Category("4: Seepage (Optional)")]
        [DisplayName("Initial Deficit")]
        [Description("Initial moisture deficit (porosity minus moisture content) (fraction)")]
        public double InitDeficit { get; set; }

        #endregion seepage

        #region Inflow
        /// <summary>
        /// Stored as given; the class only exposes it to the grid and the JSON.
        /// </summary>
        [Category("5: Inflows")]
        public Inflow Inflows { get; set; }

        [Category("6: Treatment")]
        public Treatment Treatment { get; set; }


        #endregion Inflow


        #region output
        /// <summary>
        /// Depth and Head take their label from FlowUnit alone; UnitInfos is not consulted for
        /// these, unlike Volume.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Depth
        {
            get
            {
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";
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
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";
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
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft3" : "m3";
                // The override is indexed by the SWMMUnitType value cast to int, so UnitInfos must
                // be at least that long.
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.Volume].Unit;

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
                // With FlowUnit cast to its enum name and lower-cased, the label matches the
                // member's spelling.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.FlowRate].Unit;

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
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.FlowRate].Unit;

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
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.FlowRate].Unit;

                return GetOutputValue("Flooding", 2, sUnit);
            }
        }

        /// <summary>
        /// Inactive assets give an empty string here, where the other output getters give null.
        /// </summary>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                if (!Active) return "";
                if (TimeStep >= 0 && Output != null && Output.Count > TimeStep)
                {
                    var dic = Output[TimeStep];
                    // Only dictionaries holding more than the standard node outputs have quality
                    // entries to list.
                    if (dic != null && dic.Count > SWMMModelInfo.SWMM_Node_Output_Count)
                    {
                        try
                        {
                            string quality = "";
                            // Keys are taken in the dictionary's enumeration order, and position i
                            // picks the i-th key.
                            var keys = dic.Keys.ToList();
                            for (int i = SWMMModelInfo.SWMM_Node_Output_Count; i < dic.Count; i++)
                            {
                                var key = keys[i];
                                // Builds "name: value" pairs joined by single spaces, each rounded
                                // to 2 decimals. With entries TSS 3.14159 and TP 0.2 after the
                                // standard ones, the result is "TSS: 3.14 TP: 0.2".
                                if (string.IsNullOrEmpty(quality))
                                    quality = key + ": " + Math.Round(dic[key], 2).ToString();
                                else
                                    quality += " " + key + ": " + Math.Round(dic[key], 2).ToString();
                            }
                            return quality;
                        }
                        catch
                        {
                            return "";
                        }
                    }
                }

                return "";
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
                if (DesignHGL == 0) return "";

                // Compares the numeric Head of the current step. A missing Head reads as 0, so a
                // positive DesignHGL then gives "False".
                return GetOutputValue("Head") > DesignHGL ? "True" : "False";
            }
        }

        #region area nodes
        /// <summary>
        /// RainII and GWII read the "Rainfall I&amp;I" and "GW I&amp;I" keys and give null when a
        /// step's dictionary lacks them.
        /// </summary>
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
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.FlowRate].Unit;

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
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.FlowRate].Unit;

                return GetOutputValue("GW I&I", 2, sUnit);
            }
        }
        #endregion area nodes



        /// <summary>
        /// Rounds Summary[nIndex] to nDecimal places and appends the unit: 3.14159 with 2 places
        /// and "m" gives "3.14 m". A negative index passes the length check but throws on access,
        /// and that exception, like any other, is caught and returned as null.
        /// </summary>
        string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            if (Summary == null || Summary.Length <= nIndex) return null;

            try
            {
                return Math.Round(Summary[nIndex], nDecimal).ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the string overload this does not check Active. It returns 0 for a missing array
        /// or an out-of-range index.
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
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";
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
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";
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
                // A time of zero or below is treated as not recorded and gives null; otherwise
                // SWMMModelInfo.GetSWMMTime formats it.
                double value = GetSummaryValue(3);
                if (value <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(value);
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
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";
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
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";

                // Computed from RimElv and the max head rather than read from Summary. It does not
                // check Active, so it shows a number even for an inactive asset.
                double minFreeboard = GetMinFreeboard();
                minFreeboard = Math.Round(minFreeboard, 2);
                return minFreeboard.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        /// <summary>
        /// Freeboard is RimElv minus max head (Summary[2]), and anything at or below 0.001 becomes
        /// 0. With Elevation 100 and DepthMax 8, a max head of 107.25 gives 0.75 and 108.5 gives 0.
        /// Without a summary, max head reads 0 and freeboard equals RimElv.
        /// </summary>
        public double GetMinFreeboard()
        {
            double maxHead = GetSummaryValue(2);
            double minFreeboard = RimElv - maxHead;
            if (minFreeboard <= 0.001) minFreeboard = 0;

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

                // Uses the run's maximum head from Summary[2] instead of the current step's Head.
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
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.FlowRate].Unit;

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
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.FlowRate].Unit;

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
                double value = GetSummaryValue(6);
                if (value <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(value);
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
                // Run volumes use Mgal or ML as the default labels and 4 decimal places.
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "Mgal" : "ML";
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.TotalVolume].Unit;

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
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "Mgal" : "ML";
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.TotalVolume].Unit;

                return GetSummaryValue(8, 4, sUnit);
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
                // The balance error is shown as a percentage with 4 decimals and no unit
                // conversion.
                string sUnit = "%";
                return GetSummaryValue(9, 4, sUnit);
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
                double value = GetSummaryValue(12);
                if (value <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(value);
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
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "Mgal" : "ML";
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
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft" : "m";

                return GetSummaryValue(14, 3, sUnit);
            }
        }



        /// <summary>
        /// AvgV, MaxV, MaxVT and MaxOut are filled in from outside. Their getters print them
        /// unrounded and regardless of Active.
        /// </summary>
        [Browsable(false)]
        public double AvgV { get; set; }
        [Category("Summary: Volume")]
        [ReadOnly(true)]
        [DisplayName("Avg Volume")]
        [JsonIgnore]
        public virtual string AvgVolume
        {
            get
            {
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft3" : "m3";
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.Volume].Unit;

                return AvgV.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        /// <summary>
        /// AvgFull, EvapLoss, ExfilLoss and MaxFull are plain serialized numbers shown as-is, not
        /// derived from Summary.
        /// </summary>
        [Category("Summary: Volume")]
        [ReadOnly(true)]
        [DisplayName("Avg % Full")]
        public double AvgFull { get; set; }

        [Category("Summary: Volume")]
        [ReadOnly(true)]
        [DisplayName("Evaporation Loss %")]
        public double EvapLoss { get; set; }

        [Category("Summary: Volume")]
        [ReadOnly(true)]
        [DisplayName("Exfiltration Loss %")]
        public double ExfilLoss { get; set; }


        [Browsable(false)]
        public double MaxV { get; set; }
        [Category("Summary: Volume")]
        [ReadOnly(true)]
        [DisplayName("Max Volume")]
        [JsonIgnore]
        public virtual string MaxVolume
        {
            get
            {
                string sUnit = FlowUnit < (int)SWMMFlowUnit.CMS ? "ft3" : "m3";
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.Volume].Unit;
                return MaxV.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        [Category("Summary: Volume")]
        [ReadOnly(true)]
        [DisplayName("Max % Full")]
        public double MaxFull { get; set; }

        [Browsable(false)]
        public double MaxVT { get; set; }
        [Category("Summary: Volume")]
        [ReadOnly(true)]
        [DisplayName("Max Volume Time")]
        [JsonIgnore]
        public virtual string MaxVolTime
        {
            get
            {
                double value = MaxVT;
                // A MaxVT of zero or below counts as no recorded time and gives null.
                if (value <= 0) return null;

                return SWMMModelInfo.GetSWMMTime(value);
            }
        }



        [Browsable(false)]
        public double MaxOut { get; set; }
        [Category("Summary: Volume")]
        [ReadOnly(true)]
        [DisplayName("Max Outflow")]
        [JsonIgnore]
        public virtual string MaxOutflow
        {
            get
            {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[(int)SWMMUnitType.FlowRate].Unit;

                return MaxOut.ToString() + (DisplayUnit ? " " + sUnit : "");
            }
        }

        #endregion summary


        #region global
        /// <summary>
        /// False makes most output and summary getters return null, an empty string or 0 instead of
        /// values.
        /// </summary>
        [Category("(ID)")]
        [DisplayName("Active")]
        [ReadOnly(true)]
        public bool Active { get; set; } = true;

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// The shared index into Output used by every current-step getter. A value below zero or
        /// past the last step makes them return null, empty or 0.
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// When set, it overrides the unit labels for volume, flow rate and total volume. It is not
        /// serialized, so it must be set again after the object is loaded.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;
        /// <summary>
        /// Controls whether formatted values carry a trailing space and unit label; SetDisplayUnit
        /// also changes it.
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;


        #endregion global
    }
}
