/*
 * Holds the per-cell state of a 2D mesh and the records for a 2D model's structures, boundaries,
 * point sources and GIS layers. MeshObject carries a cell's numeric values, and GetMeshProperty
 * turns them into a MeshProperty of rounded, unit-suffixed strings for read-only display;
 * MeshProperty.GetMeshObject maps only the ID back. WallLine stores the fields that any structure
 * type needs, and GetObject copies the subset for one type into StructureWall, StructureTransverse
 * or StructureRaodway for editing. The layer classes hold a layer name plus names of fields, and
 * three of them fall back to the layer name when no Name has been set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Ties an infiltration setting to a mesh cell ID. TwoDAreaInfo.GetInfiltrationDictionary
    /// indexes these by ID and skips negative IDs. ExportInfiltrationData writes ID and Infil but
    /// never Label.
    /// </summary>
    public class MeshInfiltration
    {
        public int ID { get; set; }

        public int Label { get; set; }

        public Editor.SWMM.Infiltration Infil { get; set; }
    }

    /// <summary>
    /// Serialized geometry of one mesh cell: both Points and Z go to JSON, unlike MeshObject, whose
    /// Points are JsonIgnore. TwoDAreaInfo.Meshes holds these, and its Cells count comes from them.
    /// </summary>
    public class MeshRecord
    {
        public List<Vertix> Points { get; set; }

        public double Z { get; set; }
    }

    public class MeshObject
    {
        /// <summary>
        /// JsonIgnore keeps this public field and every result property marked the same way out of
        /// JSON, so a serialized MeshObject carries only ID, Z, CentralX and CentralY.
        /// </summary>
        [JsonIgnore]
        public List<Dictionary<string, float>> Outputs;

        public long ID { get; set; }

        public double Z { get; set; }

        [JsonIgnore]
        public List<Vertix> Points { get; set; }

        [JsonIgnore]
        public double MaxDepth { get; set; }

        [JsonIgnore]
        public double Depth { get; set; }

        [JsonIgnore]
        public double Outflow { get; set; }

        [JsonIgnore]
        public double Velocity { get; set; }

        [JsonIgnore]
        public double Infiltration { get; set; }

        [JsonIgnore]
        public double Rainfall { get; set; }

        [JsonIgnore]
        public double Evaporation { get; set; }

        /// <summary>
        /// Browsable(false) only hides this from a property grid; without JsonIgnore it is still
        /// serialized.
        /// </summary>
        [Browsable(false)]
        public double CentralX { get; set; }

        [Browsable(false)]
        public double CentralY { get; set; }

        /// <summary>
        /// Each value is rounded with Math.Round, which by default rounds midpoints to even, and is
        /// then concatenated with a unit suffix, so the number text follows the current culture.
        /// Depth, MaxDepth, Head and Velocity use nOutputPrecision. Outflow, infiltration, rainfall
        /// and evaporation use nFlowPrecision, and all of them get the flow unit. Example in SI
        /// units with precision 2: Depth 1.234 and Z 10 give Depth "1.23 m" and Head "11.23 m".
        /// </summary>
        public MeshProperty GetMeshProperty(bool bUSUnit, int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            string sLengthUnits = bUSUnit ? " ft" : " m";
            string sFlowUnits = bUSUnit ? " cfs" : " cms";
            string sSpeedUnits = bUSUnit ? " ft/s" : " m/s";
            MeshProperty mp = new MeshProperty();
            mp.ID = ID.ToString();
            mp.Depth = Math.Round(Depth, nOutputPrecision) + sLengthUnits;
            mp.MaxDepth = Math.Round(MaxDepth, nOutputPrecision) + sLengthUnits;
            // Head is the water surface elevation: Depth plus the cell's Z. The two are added
            // before rounding, so the displayed head can differ from the displayed depth plus a
            // rounded Z.
            mp.Head = Math.Round(Depth+Z, nOutputPrecision) + sLengthUnits;
            mp.Outflow = Math.Round(Outflow, nFlowPrecision) + sFlowUnits;
            mp.Infiltration = Math.Round(Infiltration, nFlowPrecision) + sFlowUnits;
            mp.Rainfall = Math.Round(Rainfall, nFlowPrecision) + sFlowUnits;
            mp.Evaporation = Math.Round(Evaporation, nFlowPrecision) + sFlowUnits;
            mp.Velocity = Math.Round(Velocity, nOutputPrecision) + sSpeedUnits;
            return mp;
        }
    }

    public class MeshProperty
    {
        [Category("(ID)")]
        [ReadOnly(true)]
        public string ID { get; set; }

        [Category("Output")]
        [ReadOnly(true)]
        public string Depth { get; set; }

        [Category("Output")]
        [ReadOnly(true)]
        public string Head { get; set; }

        [Category("Output")]
        [ReadOnly(true)]
        public string Outflow { get; set; }

        [Category("Output")]
        [ReadOnly(true)]
        public string Velocity { get; set; }

        [Category("Output")]
        [DisplayName("Infiltration Rate")]
        [ReadOnly(true)]
        public string Infiltration { get; set; }

        [Category("Output")]
        [DisplayName("Rainfall Rate")]
        [ReadOnly(true)]
        public string Rainfall { get; set; }

        [Category("Output")]
        [DisplayName("Eveporation Rate")]
        [ReadOnly(true)]
        public string Evaporation { get; set; }

        [Category("Output")]
        [DisplayName("Max. Depth")]
        [ReadOnly(true)]
        public string MaxDepth { get; set; }

        /// <summary>
        /// Only ID is parsed back from its string. Every other MeshObject value stays at its
        /// default.
        /// </summary>
        public MeshObject GetMeshObject()
        {
            MeshObject mo = new MeshObject();
            mo.ID = StringHandling.Str2Int(ID, 0);
            return mo;
        }
    }

    public class MeshResult
    {
        public float D { get; set; }

        public float V { get; set; }

        public float A { get; set; }

        public float O { get; set; }

        public float I { get; set; }

        public float R { get; set; }

        public float E { get; set; } 

        public float MD { get; set; }
    }

    public class OneDNode
    {
        public string AssetId { get; set; }

        public SewerAssetType AssetType { get; set; }

        public int MeshIndex { get; set; }
    }

    /// <summary>
    /// One record holding the fields of all three structure types; ExportWallData uses WallType to
    /// choose which fields go out. WallIndex is not serialized, and
    /// TwoDAreaInfo.GetWallLineDictionary reassigns it on every call.
    /// </summary>
    public class WallLine
    {
        [DisplayName("Structure ID")]
        [ReadOnly(true)]
        public string ID { get; set; }

        public string Description { get; set; }

        [DisplayName("Porosity")]
        public double Porousness { get; set; }

        public double CrestLevel { get; set; }

        [DisplayName("Structure Type")]
        public WallType WallType { get; set; } = WallType.Wall;

        [Browsable(false)]
        [DisplayName("Weir Dischage Coeff.")]
        public double Coeff { get; set; } = 3;

        [Browsable(false)]
        public RoadSurfaceType RoadSurface { get; set; } = RoadSurfaceType.Paved;

        [Browsable(false)]
        public double RoadWidth { get; set; } = 10;

        [Browsable(false)]
        public List<List<Vertix>> Parts { get; set; }

        [Browsable(false)]
        [JsonIgnore]
        public int WallIndex { get; set; }

        /// <summary>
        /// Builds a new edit view for the type passed in, not for this instance's WallType, and
        /// copies only the fields that type shows. Any value other than Wall or Transverse yields a
        /// roadway. Parts and WallIndex are never copied, and edits to the returned object do not
        /// flow back into this WallLine.
        /// </summary>
        public object GetObject(WallType nType)
        {
            if (nType == WallType.Wall)
            {
                StructureWall w = new StructureWall();
                w.ID = ID;
                w.Description = Description;
                w.Porousness = Porousness;
                w.CrestLevel = CrestLevel;
                return w;
            }
            else if (nType == WallType.Transverse)
            {
                StructureTransverse t = new StructureTransverse();
                t.ID = ID;
                t.Description = Description;
                t.Porousness = Porousness;
                t.CrestLevel = CrestLevel;
                t.Coeff = Coeff;
                return t;
            }
            else
            {
                StructureRaodway r = new StructureRaodway();
                r.ID = ID;
                r.Description = Description;
                r.Porousness = Porousness;
                r.CrestLevel = CrestLevel;
                r.Coeff = Coeff;
                r.RoadSurface = RoadSurface;
                r.RoadWidth = RoadWidth;
                return r;
            }
        }
    }

    /// <summary>
    /// StructureWall, StructureTransverse and StructureRaodway are the edit views that
    /// WallLine.GetObject creates, each carrying a narrower set of WallLine's fields.
    /// </summary>
    public class StructureWall
    {
        [DisplayName("Structure ID")]
        [ReadOnly(true)]
        public string ID { get; set; }

        public string Description { get; set; }

        [DisplayName("Porosity")]
        [Description("Porosity factor (0 to 1). A value of 0 represents a completely impermeable structure, while 1 represents a fully permeable structure.")]
        public double Porousness { get; set; }

        [DisplayName("Crest Level")]
        [Description("The elevation of the top of the linear structure (ft or m).")]
        public double CrestLevel { get; set; }
    }

    public class StructureTransverse
    {
        [DisplayName("Structure ID")]
        [ReadOnly(true)]
        public string ID { get; set; }

        public string Description { get; set; }

        [DisplayName("Porosity")]
        [Description("Porosity factor (0 to 1). A value of 0 represents a completely impermeable structure, while 1 represents a fully permeable structure.")]
        public double Porousness { get; set; }

        [DisplayName("Crest Level")]
        [Description("The elevation of the top of the linear structure (ft or m).")]
        public double CrestLevel { get; set; }

        [DisplayName("Weir Dischage Coeff.")]
        [Description("Discharge coefficient used in the weir flow equations.")]
        public double Coeff { get; set; } = 3;


    }

    public class StructureRaodway
    {
        [DisplayName("Structure ID")]
        [ReadOnly(true)]
        public string ID { get; set; }

        public string Description { get; set; }

        [DisplayName("Porosity")]
        [Description("Porosity factor (0 to 1). A value of 0 represents a completely impermeable structure, while 1 represents a fully permeable structure.")]
        public double Porousness { get; set; }

        [DisplayName("Crest Level")]
        [Description("The elevation of the top of the linear structure (ft or m).")]
        public double CrestLevel { get; set; }

        /// <summary>
        /// Coeff is hidden in the grid for roadways, yet GetObject still copies it in and
        /// ExportWallData writes it on roadway lines.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Weir Dischage Coeff.")]
        [Description("Discharge coefficient used in the weir flow equations.")]
        public double Coeff { get; set; } = 3;

        [DisplayName("Road Surface Type")]
        public RoadSurfaceType RoadSurface { get; set; } = RoadSurfaceType.Paved;

        [DisplayName("Road Width")]
        [Description("The width of the roadway weir (ft or m).")]
        public double RoadWidth { get; set; } = 10;
    }


    public class BoundaryLine
    {
        [DisplayName("Boundary ID")]
        [ReadOnly(true)]
        public string ID { get; set; }

        public string Description { get; set; }

        public double Level { get; set; }

        [DisplayName("Infow/Level Timeseries")]
        public string Timeseries { get; set; }

        public string RatingCurve { get; set; }

        public BoundaryType BoundaryType { get; set; } = BoundaryType.Level;
    }

    public class PointSource
    {
        [DisplayName("Source ID")]
        [ReadOnly(true)]
        public string ID { get; set; }

        public string Description { get; set; }

        [DisplayName("X Coordinate")]
        [ReadOnly(true)]
        public double X { get; set; }

        [DisplayName("Y Coordinate")]
        [ReadOnly(true)]
        public double Y { get; set; }

        [DisplayName("Inflow Timeseries")]
        public string Timeseries { get; set; }

        /// <summary>
        /// The default of -1 is not a valid list index, so a source whose MeshIndex was never
        /// assigned cannot be mistaken for cell 0.
        /// </summary>
        [ReadOnly(true)]
        public int MeshIndex { get; set; } = -1;
    }


    public class VoidLayer
    {
        private string m_sName;

        /// <summary>
        /// The getter falls back to Layer when no name is set and stores the result. After that,
        /// changing Layer no longer changes Name. While Layer is null, the fallback is retried on
        /// each read.
        /// </summary>
        public string Name { get { if (String.IsNullOrEmpty(m_sName)) m_sName = Layer; return m_sName; } set { m_sName = value; } }

        public string Description { get; set; }

        public string Layer { get; set; }
    }

    public class MeshAreaLayer
    {
        private string m_sName;

        /// <summary>
        /// The name fallback works the same way as in VoidLayer.
        /// </summary>
        public string Name { get { if (String.IsNullOrEmpty(m_sName)) m_sName = Layer; return m_sName; } set { m_sName = value; } }

        public string Description { get; set; }

        public string Layer { get; set; }

        public double Roughness { get; set; } = 0.1;

        public double ElevationOffset { get; set; } = 0;

        [DisplayName("Init. Water Depth/Level")]
        public double InitDepth { get; set; } = 0;

        [DisplayName("Enforce Mesh Constraints")]
        public bool SpecialMeshing { get; set; } = false;

        /// <summary>
        /// This default of 1000 differs from the 500 default of TwoDAreaInfo.MaxTriangleArea.
        /// </summary>
        public double MaxTriangleArea { get; set; } = 1000;
        
        public bool ApplyInfiltration { get; set; } = false;

        /// <summary>
        /// Each layer gets its own Infiltration instance by default, so layers never share one
        /// unless it is assigned explicitly.
        /// </summary>
        [ReadOnly(true)]
        public Editor.SWMM.Infiltration Infiltration { get; set; } = new Editor.SWMM.Infiltration();
    }

    public class BreakLineLayer
    {
        private string m_sName;

        public string Name { get { if (String.IsNullOrEmpty(m_sName)) m_sName = Layer; return m_sName; } set { m_sName = value; } }

        public string Description { get; set; }

        public string Layer { get; set; }
    }

    /// <summary>
    /// Holds a layer name, a path and the names of ID, porosity and crest level fields. RemoveGIS
    /// starts as true, as it does in the two classes below.
    /// </summary>
    public class WallLayer
    {
        public string Layer { get; set; }
        public string Path { get; set; }
        public string IDField { get; set; }
        public string PorousnessField { get; set; }
        public string CrestLevelField { get; set; }
        public bool RemoveGIS { get; set; } = true;
    }

    public class PointSourceLayer
    {
        public string Layer { get; set; }
        public string IDField { get; set; }
        public string TSField { get; set; }
        public bool RemoveGIS { get; set; } = true;
    }

    public class BoundaryLineLayer
    {
        public string Layer { get; set; }
        public string IDField { get; set; }
        public string LevelField { get; set; }
        public string TSField { get; set; }
        public string RCField { get; set; }
        public bool RemoveGIS { get; set; } = true;
    }
}
