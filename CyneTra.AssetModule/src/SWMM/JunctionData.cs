/*
 * Turns a core SWMM junction into a flat object for a property grid, where category, display-name
 * and read-only attributes group and label each value. GetJunctionData copies the scalar fields,
 * then the first inflow entry, the first dry-weather-flow entry and the RDII record into plain
 * properties. GetJunctionDatas maps a whole list by calling GetJunctionData once per item. Rim
 * elevation is not stored: it is computed from invert elevation and max depth, and setting it
 * changes one of those two.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static CyneTra.Core.SWMM.Junction;
using System.Linq;
using Newtonsoft.Json;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Holds copies of values read from a source junction; nothing in this class writes edits back
    /// to that source.
    /// </summary>
    public class JunctionData : CyneTra.Core.SWMM.Junction
    {
        [Category("(ID)"), DisplayName("Junction ID"), ReadOnly(true)]
        public string AssetId { get; set; }

        [Category("(ID)"), DisplayName("Active"), ReadOnly(true)]
        public bool Active { get; set; } = true;

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("1: Geometry"),  ReadOnly(true)]
        public double X { get; set; }
        [Category("1: Geometry"),  ReadOnly(true)]
        public double Y { get; set; }

        /// <summary>
        /// Keeps the value unrounded; only the Elevation getter rounds, so a stored 12.34567 reads
        /// back as 12.346.
        /// </summary>
        private double elevation;

        [Category("2: Hydraulic"), DisplayName("Invert El."), Description("Elevation of the junction’s invert (ft or m).")]
        public double Elevation { get { return Math.Round(elevation,3); } set { elevation = value; } }

        /// <summary>
        /// Computed and not serialized, so its JSON form is rebuilt from Elevation and DepthMax.
        /// </summary>
        [Category("2: Hydraulic"), DisplayName("Rim El."), Description("Ground elevation of the junction (ft or m).")]
        [JsonIgnore]
        public double RimElv
        {
            // For example, Elevation 100.1234 reads as 100.123, and with DepthMax 5.5 the rim is
            // 105.623.
            get { double value = Elevation + DepthMax; value = Math.Round(value,3); return value; }
            // A zero invert is treated as unset: rim 105 with DepthMax 5 sets Elevation to 100.
            // Otherwise the invert is kept and the depth changes: Elevation 100 with rim 108 sets
            // DepthMax to 8. The check uses the rounded getter, so any stored invert that rounds
            // to 0.000 counts as zero.
            set { if (Elevation == 0) Elevation = Math.Round(value - DepthMax, 3); else DepthMax = Math.Round(value - Elevation,3); }
        }

        [Category("2: Hydraulic"), DisplayName("Max. Depth"), Description("Depth from ground to invert elevation (ft or m) (default is 0).")]
        public double DepthMax { get; set; } = 0;
        [Category("2: Hydraulic"), DisplayName("Init. Depth"), Description("Water depth at the start of the simulation (ft or m) (default is 0).")]
        public double DepthInit { get; set; } = 0;
        [Category("2: Hydraulic"), DisplayName("Surcharge"), Description("Maximum additional pressure head above the ground elevation that the junction can sustain under surcharge conditions (ft or m) (default is 0).")]
        public double DepthSur { get; set; } = 0;
        [Category("2: Hydraulic"), DisplayName("Ponded Area"), Description("Area subjected to surface ponding once water depth exceeds Max. Depth (ft2 or m2).")]
        public double PondedArea { get; set; } = 0;
        [Category("2: Hydraulic"), DisplayName("Connected to 2D"), Description("Whether the junction will exchange water with the 2D mesh.")]
        public bool Connected2D { get; set; } = true;
        [Category("2: Hydraulic"), DisplayName("Design HGL"), Description("Design head of the manhole (ft or m) (default is 0).")]
        public double DesignHGL { get; set; } = 0;
        [Category("2: Hydraulic"), DisplayName("Compensated Storage"), Description("Compensated storage volume from service laterals (ft3 or m3) (default is 0).")]
        public double Storage { get; set; } = 0;

        [Category("3: Inflows"), DisplayName("Peaking Factor")]
        public double PeakFactor { get; set; } = 1;
        [Category("3: Inflows"), DisplayName("Peaking Exponent")]
        public double PeakExponent { get; set; } = 1;

        /// <summary>
        /// This group mirrors only the first entry of the source's Inflows list; the values stay
        /// null, or cfs for Type, when no entry exists.
        /// </summary>
        [DisplayName("Constituent")]
        public string Pollut { get; set; } = null;
        [DisplayName("Time Series")]
        public string Tseries { get; set; } = null;
        [DisplayName("Scale Factor")]
        public double? Sfactor { get; set; }
        [DisplayName("Baseline")]
        public double? Base { get; set; }
        [DisplayName("Baseline Pattern")]
        public string Pat { get; set; } = null;
        [DisplayName("Pollutant Type")]
        public CyneTra.Editor.SWMM.InflowPollutType Type { get; set; } = CyneTra.Editor.SWMM.InflowPollutType.cfs;
        [DisplayName("Pollutant Units Factor")]
        public double? Mfactor { get; set; }

        /// <summary>
        /// This group mirrors only the first dry-weather-flow entry of the source.
        /// </summary>
        [DisplayName("DWF Constituent")]
        public string DWFPollut { get; set; } = null;
        [DisplayName("Average")]
        public double? DWFBase { get; set; }
        [DisplayName("Pattern 1")]
        public string Pat1 { get; set; } = null;
        [DisplayName("Pattern 2")]
        public string Pat2 { get; set; } = null;
        [DisplayName("Pattern 3")]
        public string Pat3 { get; set; } = null;
        [DisplayName("Pattern 4")]
        public string Pat4 { get; set; } = null;

        /// <summary>
        /// This value and SewerArea come from the source's RDII record, if it has one.
        /// </summary>
        public string UHgroup { get; set; } = null;
        [DisplayName("Sewershed Area")]
        public double? SewerArea { get; set; }

        public static JunctionData GetJunctionData(CyneTra.Core.SWMM.Junction pJunction)
        {
            // A null junction gives null, not an empty object.
            if (pJunction == null) return null;

            // The scalar fields are copied first; the inflow-related fields are filled only below,
            // and only when the source has that data.
            var junction = new JunctionData()
            {
                AssetId = pJunction.AssetId,
                Active = pJunction.Active,
                Description = pJunction.Description,
                
                X = pJunction.X,
                Y = pJunction.Y,
                Elevation = pJunction.Elevation,

                DepthMax = pJunction.DepthMax,
                DepthInit = pJunction.DepthInit,
                DepthSur = pJunction.DepthSur,
                PondedArea = pJunction.PondedArea,
                Connected2D = pJunction.Connected2D,
                DesignHGL = pJunction.DesignHGL,
                Storage = pJunction.Storage,
                PeakFactor = pJunction.PeakFactor,
                PeakExponent = pJunction.PeakExponent,

            };

            // With no Inflows object, the inflow, DWF and RDII properties keep their defaults.
            if (pJunction.Inflows == null) return junction;

            // Only index 0 is read, so a junction with several inflows shows just its first one
            // here.
            if (pJunction.Inflows.Inflows != null&&pJunction.Inflows.Inflows.Count>0)
            {
                junction.Pollut = pJunction.Inflows.Inflows[0].Pollut;
                junction.Tseries=pJunction.Inflows.Inflows[0].Tseries;
                junction.Sfactor = pJunction.Inflows.Inflows[0].Sfactor;
                junction.Base = pJunction.Inflows.Inflows[0].Base;
                junction.Pat=pJunction.Inflows.Inflows[0].Pat;
                junction.Type=pJunction.Inflows.Inflows[0].Type;
                junction.Mfactor=pJunction.Inflows.Inflows[0].Mfactor;
            }

            // As with inflows, any DWF entries after the first are ignored.
            if (pJunction.Inflows.DWFs != null&&pJunction.Inflows.DWFs.Count>0)
            {
                junction.DWFPollut = pJunction.Inflows.DWFs[0].Pollut;
                junction.DWFBase = pJunction.Inflows.DWFs[0].Base;
                junction.Pat1 = pJunction.Inflows.DWFs[0].Pat1;
                junction.Pat2 = pJunction.Inflows.DWFs[0].Pat2;
                junction.Pat3 = pJunction.Inflows.DWFs[0].Pat3;
                junction.Pat4 = pJunction.Inflows.DWFs[0].Pat4;
            }

            // RDII is a single record rather than a list, so it only needs a null check.
            if (pJunction.Inflows.RDII != null)
            {
                junction.UHgroup = pJunction.Inflows.RDII.UHgroup;
                junction.SewerArea = pJunction.Inflows.RDII.SewerArea;
            }

            return junction;
        }

        public static List<JunctionData> GetJunctionDatas(List<CyneTra.Core.SWMM.Junction> pJunctions)
        {
            // A null list gives null, while an empty list gives an empty list.
            if (pJunctions == null ) return null;
            var junctionDatas = new List<JunctionData>();  
            foreach(var junction in pJunctions)
            {
                // Order and count are kept, and a null element in the input becomes a null entry
                // in the output, because GetJunctionData returns null for it.
                junctionDatas.Add(GetJunctionData(junction));
            }
            return junctionDatas;
        }

    }
}
