/*
 * Holds the settings and geometry of a 2D surface flow area, plus the small data classes it uses
 * for mesh cells, cell results, walls, boundary lines, point sources and map layers. TwoDAreaInfo
 * shows general, boundary, meshing and 1D-2D exchange settings in a property grid, and keeps its
 * geometry lists hidden from the grid. Its dictionary builders key those lists by ID, and the
 * next-ID helpers search these dictionaries for the first free numbered name.
 * GetWallLineDictionary also numbers the walls as a side effect, and ExportWallData runs it again
 * so the written indexes match the current list. MeshObject turns raw cell values into
 * unit-labelled strings through MeshProperty for display.
 */
using CyneTra.Core.Common;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Settings and geometry of one 2D area. Members marked Browsable(false) hold the area's
    /// geometry and results and stay out of the property grid. Infiltrations is also marked
    /// JsonIgnore, so Json.NET does not save it with the rest of the object.
    /// </summary>
    public class TwoDAreaInfo
    {
        //GENERAL
        [Category("(General)"), DisplayName("Routing"), Description("2D Routing option.")]
        public TwoDRoutingType RoutingType { get; set; } = TwoDRoutingType.Explicit;

        [Category("(General)"), DisplayName("Default Roughness (Manning's n)"), Description("Default Manning's coefficient (n) for 2D area.")]
        public double Roughness { get; set; } = 0.1;

        [Category("(General)"), DisplayName("Default Init. Water Depth"), Description("Default initial water depth (ft or m).")]
        public double InitDepth { get; set; } = 0;

        [Category("(General)"), DisplayName("Default Infiltration"), Description("Default infiltration settings for 2D area.")]
        public Infiltration Infiltration { get; set; } = new Infiltration();

        /// <summary>
        /// Stored as text rather than as a number of seconds; the default has the h:mm:ss shape.
        /// </summary>
        [Category("(General)"), DisplayName("Max. Time Step (sec)"), Description("Maximum 2D time step.")]
        public string MaxTimeStep { get; set; } = "0:00:05";

        //BOUNDARY
        [Category("Boundary")]
        [DisplayName("Boundary Type")]
        [Description("The boundary condition type for the 2D area.")]
        public BoundaryType Type { get; set; }

        [Category("Boundary")]
        [DisplayName("Level")]
        [Description("Fixed water level at the boundary (ft or m). Only apply to level boundary types.")]
        public double Level { get; set; }

        [Category("Boundary")]
        [DisplayName("Time Series")]
        [Description(
            "A time series that specifies the varying water level or inflow at the boundary. " +
            "Applies only to inflow and level boundary types.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string Timeseries { get; set; }

        [Category("Boundary")]
        [DisplayName("Rating Curve")]
        [Description(
            "Rating curve ID for a head–discharge boundary, describing " +
            "outflow rate as a function of head difference (ft or m). " +
            "Applies only to the Level–Rating Curve boundary type.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string RatingCurve { get; set; }

        //MESHING
        [Category("(General)"), DisplayName("Area"), Description("Total area of 2D simulation polygon (ac or ha).")]
        public double Area { get; set; }

        /// <summary>
        /// Derived from Meshes and has no setter. It returns null rather than 0 when Meshes is null
        /// or empty: 0 records gives null, and 1200 records gives 1200.
        /// </summary>
        [Category("(Meshing)"), DisplayName("Number of Elements"), Description("Total number of mesh elements.")]
        public int? Cells
        {
            get
            {
                if (Meshes == null || Meshes.Count < 1)
                    return null;
                return Meshes.Count;
            }
        }

        [Category("(Meshing)"), DisplayName("Max. Triangle Area"), Description("Maximum mesh triangle area (ft2 or m2).")]
        public double MaxTriangleArea { get; set; } = 500;

        [Category("(Meshing)"), DisplayName("Min. Triangle Angle"), Description("Minimun angle of a mesh triangle (degree).")]
        public double MinAngle { get; set; } = 15;

        [Category("(Meshing)"), DisplayName("Min. Effective Mesh Area"), Description("Minimun mesh area to be ignored to increase simulation speed (ft2 or m2).")]
        public double MinMeshArea { get; set; } = 1.0;

        [Category("(Meshing)"), DisplayName("Mesh Tuning Tolerance"), Description("The distance tolerance to snap a vertex with closeby segment (ft or m).")]
        public double TuningTol { get; set; } = 0.0;

        [Category("(Meshing)"), DisplayName("Conforming Delaunay"), Description("Whether to create a Conforming Delaunay triangulation.")]
        public bool ConformingDelaunay { get; set; } = false;

        [Category("1D - 2D Exchange"), DisplayName("Rain Gage"), Description("Rain gage used by the 2D simulation.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string Raingage { get; set; }

        [Category("1D - 2D Exchange"), DisplayName("Orifice Coefficient"), Description("Default coefficient of the connecting orifice.")]
        public double OrificeCoeff { get; set; } = 0.5;

        [Category("1D - 2D Exchange"), DisplayName("Orifice Diameter"), Description("Default diameter of the connecting orifice (ft or m).")]
        public double Diameter { get; set; } = 4.0;

        [Category("1D - 2D Exchange"), DisplayName("Rain on 2D Mesh"), Description("If false, rainfall will be routed to the network using subcatchment's runoff method.")]
        public bool Rain2D { get; set; } = true;

        [Category("Ground Condition"), DisplayName("Ground Elevation"), Description("Specify a ground elevation layer.")]
        [TypeConverter(typeof(DEMStringConverter))]
        public string DEM { get; set; }

        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        [Browsable(false)]
        public virtual List<OneDNode> Nodes { get; set; }

        [Browsable(false)]
        public virtual List<WallLine> WallLines { get; set; }

        [Browsable(false)]
        public virtual List<BoundaryLine> BoundaryLines { get; set; }

        [Browsable(false)]
        public virtual List<PointSource> PointSources { get; set; }

        /// <summary>
        /// Each record is one mesh element with its vertices and one elevation; the count of this
        /// list is what Cells reports.
        /// </summary>
        [Browsable(false)]
        public virtual List<MeshRecord> Meshes { get; set; }

        /// <summary>
        /// Null until a value is assigned.
        /// </summary>
        [Browsable(false)]
        public double? MaxDepth { get; set; }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public List<MeshInfiltration> Infiltrations { get; set; }

        /// <summary>
        /// Builds a new map from mesh ID to infiltration record on every call. A null list gives an
        /// empty map, and negative IDs are skipped. A repeated ID keeps the later record: IDs 3,
        /// -1, 3 give a single key 3 that holds the third item.
        /// </summary>
        public Dictionary<int, MeshInfiltration> GetInfiltrationDictionary()
        {
            Dictionary<int, MeshInfiltration> result = new Dictionary<int, MeshInfiltration>();
            if (Infiltrations != null)
            {
                foreach (MeshInfiltration item in Infiltrations)
                {
                    if (item.ID < 0)
                        continue;
                    result[item.ID] = item;
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern as the infiltration map, but it skips null or empty string IDs, and a later
        /// source with the same ID replaces the earlier one.
        /// </summary>
        public Dictionary<string, PointSource> GetPointSourceDictionary()
        {
            Dictionary<string, PointSource> result = new Dictionary<string, PointSource>();
            if (PointSources != null)
            {
                foreach (PointSource item in PointSources)
                {
                    if (string.IsNullOrEmpty(item.ID))
                        continue;
                    result[item.ID] = item;
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern for boundary lines: empty IDs are skipped and the last line with a given ID
        /// wins.
        /// </summary>
        public Dictionary<string, BoundaryLine> GetBoundaryLineDictionary()
        {
            Dictionary<string, BoundaryLine> result = new Dictionary<string, BoundaryLine>();
            if (BoundaryLines != null)
            {
                foreach (BoundaryLine item in BoundaryLines)
                {
                    if (string.IsNullOrEmpty(item.ID))
                        continue;
                    result[item.ID] = item;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the ID-to-wall map and also renumbers every wall. Each wall first gets WallIndex
        /// 0. Each wall that has an ID then gets the next number from 101, in list order. For walls
        /// "A", "", "B", "A" the indexes are 101, 0, 102, 103, and the map holds A with index 103
        /// and B with index 102. The numbers depend on list order, so reordering or deleting walls
        /// changes them on the next call.
        /// </summary>
        public Dictionary<string, WallLine> GetWallLineDictionary()
        {
            // The counter is incremented before use, so the first numbered wall gets 101.
            // ExportWallData treats an index of 100 or less as unnumbered.
            int nWallIndex = 100;
            Dictionary<string, WallLine> result = new Dictionary<string, WallLine>();
            if (WallLines != null)
            {
                foreach (WallLine item in WallLines)
                {
                    // Reset first so that a wall whose ID was cleared does not keep an index from
                    // an earlier call.
                    item.WallIndex = 0;
                    if (string.IsNullOrEmpty(item.ID))
                        continue;
                    nWallIndex++;
                    item.WallIndex = nWallIndex;
                    result[item.ID] = item;
                }
            }

            return result;
        }

        /// <summary>
        /// Tries Wall1, Wall2 and so on, and returns the first name that is not already a key. Gaps
        /// are reused: with Wall1 and Wall3 present it returns Wall2. The keys are compared
        /// case-sensitively, and the call renumbers every wall's WallIndex as a side effect.
        /// </summary>
        public string GetNextWallLineID()
        {
            Dictionary<string, WallLine> dict = GetWallLineDictionary();
            string sID = "Wall1"; int nVal = 1;
            while (dict.ContainsKey(sID))
            {
                nVal++; sID = "Wall" + nVal.ToString();
            }
            return sID;
        }

        /// <summary>
        /// Same search as GetNextWallLineID, using the prefix Source against the point source map.
        /// </summary>
        public string GetNextPointSourceID()
        {
            Dictionary<string, PointSource> dict = GetPointSourceDictionary();
            string sID = "Source1"; int nVal = 1;
            while (dict.ContainsKey(sID))
            {
                nVal++; sID = "Source" + nVal.ToString();
            }
            return sID;
        }

        /// <summary>
        /// Same search using the prefix Boundary against the boundary line map.
        /// </summary>
        public string GetNextBoundaryLineID()
        {
            Dictionary<string, BoundaryLine> dict = GetBoundaryLineDictionary();
            string sID = "Boundary1"; int nVal = 1;
            while (dict.ContainsKey(sID))
            {
                nVal++; sID = "Boundary" + nVal.ToString();
            }
            return sID;
        }

        /// <summary>
        /// Writes one tab-separated line per record that has a non-null Infil: the ID, P1 to P5,
        /// and the name of the infiltration type. Unlike GetInfiltrationDictionary, records with
        /// negative IDs are still written. A blank line is always appended, so with no records the
        /// file holds only a line break. A write failure returns false and puts the exception
        /// message in sErrMsg; on success sErrMsg is left as it was.
        /// </summary>
        public bool ExportInfiltrationData(string sFile, ref string sErrMsg)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (Infiltrations != null)
            {
                foreach (var item in Infiltrations)
                {
                    Infiltration infil = item.Infil;
                    if (infil == null)
                        continue;
                    // The invariant culture keeps the decimal point as a period, so 1.5 is written
                    // as 1.5 and not 1,5 whatever the machine's locale.
                    string sLine = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", item.ID,
                        infil.P1, infil.P2, infil.P3, infil.P4, infil.P5, infil.InfilType.ToString());
                    sb.AppendLine(sLine);
                }
            }
            sb.AppendLine();

            try
            {
                // Only the extension of the given path is replaced: run.inp becomes run.infil in
                // the same folder.
                File.WriteAllText(Path.ChangeExtension(sFile, ".infil"), sb.ToString());
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Goes through GetWallLineDictionary, so the walls are renumbered right before they are
        /// written. Walls without an ID, and all but the last of any walls sharing an ID, are left
        /// out. Each line gives a wall's index (101 and up), its porousness and its crest level.
        /// The trailing blank line and the error handling follow ExportInfiltrationData.
        /// </summary>
        public bool ExportWallData(string sFile, ref string sErrMsg)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (WallLines != null)
            {
                Dictionary<string, WallLine> dict = GetWallLineDictionary();
                foreach (var item in dict)
                {
                    WallLine wall = item.Value;
                    if (wall == null || wall.WallIndex <= 100)
                        continue;
                    string sLine = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "{0}\t{1}\t{2}", wall.WallIndex, wall.Porousness, wall.CrestLevel);
                    sb.AppendLine(sLine);
                }
            }
            sb.AppendLine();

            try
            {
                // Writes to the same base name with the extension .wall: run.inp becomes run.wall.
                File.WriteAllText(Path.ChangeExtension(sFile, ".wall"), sb.ToString());
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message;
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// One infiltration setting for a mesh element. A negative ID keeps the record out of
    /// GetInfiltrationDictionary but not out of the export file.
    /// </summary>
    public class MeshInfiltration
    {
        public int ID { get; set; }
        public int Label { get; set; }
        public Infiltration Infil { get; set; }
    }

    /// <summary>
    /// One mesh element: its vertex list and a single elevation for the whole element.
    /// </summary>
    public class MeshRecord
    {
        public List<Vertix> Points { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// A mesh cell prepared for display. Only ID and Z are saved by Json.NET; Outputs is a public
    /// field, and it and the result values are marked JsonIgnore.
    /// </summary>
    public class MeshObject
    {
        [Newtonsoft.Json.JsonIgnore]
        public List<Dictionary<string, float>> Outputs;
        public long ID { get; set; }
        public double Z { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public List<Vertix> Points { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public double MaxDepth { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public double Depth { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public double Outflow { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public double Velocity { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public double Infiltration { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public double Rainfall { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public double Evaporation { get; set; }

        /// <summary>
        /// Rounds each value and adds a unit chosen by bUSUnit. Depth, MaxDepth, Head and Velocity
        /// use nOutputPrecision. Outflow, Infiltration, Rainfall and Evaporation use nFlowPrecision
        /// and the flow unit. Math.Round rounds midpoints to even by default, and ToString uses the
        /// current culture and drops trailing zeros: with Depth 1.5, US units and precision 2 the
        /// result is "1.5 ft", not "1.50 ft".
        /// </summary>
        public MeshProperty GetMeshProperty(bool bUSUnit, int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            string sLengthUnit = bUSUnit ? " ft" : " m";
            string sFlowUnit = bUSUnit ? " cfs" : " cms";
            string sVelUnit = bUSUnit ? " ft/s" : " m/s";

            MeshProperty result = new MeshProperty();
            result.ID = ID.ToString();
            result.Depth = Math.Round(Depth, nOutputPrecision).ToString() + sLengthUnit;
            result.MaxDepth = Math.Round(MaxDepth, nOutputPrecision).ToString() + sLengthUnit;
            // Head is the water surface level, the depth plus the cell elevation, rounded after
            // adding. For example Depth 1.2345 and Z 10 give "11.23 ft".
            result.Head = Math.Round(Depth + Z, nOutputPrecision).ToString() + sLengthUnit;
            result.Outflow = Math.Round(Outflow, nFlowPrecision).ToString() + sFlowUnit;
            result.Infiltration = Math.Round(Infiltration, nFlowPrecision).ToString() + sFlowUnit;
            result.Rainfall = Math.Round(Rainfall, nFlowPrecision).ToString() + sFlowUnit;
            result.Evaporation = Math.Round(Evaporation, nFlowPrecision).ToString() + sFlowUnit;
            result.Velocity = Math.Round(Velocity, nOutputPrecision).ToString() + sVelUnit;

            return result;
        }
    }

    /// <summary>
    /// A read-only, string-only view of a cell for the property grid, filled by
    /// MeshObject.GetMeshProperty.
    /// </summary>
    public class MeshProperty
    {
        [ReadOnly(true), Category("(ID)")]
        public string ID { get; set; }

        [ReadOnly(true), Category("Output")]
        public string Depth { get; set; }

        [ReadOnly(true), Category("Output")]
        public string Head { get; set; }

        [ReadOnly(true), Category("Output")]
        public string Outflow { get; set; }

        [ReadOnly(true), Category("Output")]
        public string Velocity { get; set; }

        [ReadOnly(true), Category("Output"), DisplayName("Infiltration Rate")]
        public string Infiltration { get; set; }

        [ReadOnly(true), Category("Output"), DisplayName("Rainfall Rate")]
        public string Rainfall { get; set; }

        [ReadOnly(true), Category("Output"), DisplayName("Eveporation Rate")]
        public string Evaporation { get; set; }

        [ReadOnly(true), Category("Output"), DisplayName("Max. Depth")]
        public string MaxDepth { get; set; }

        /// <summary>
        /// Recovers only the ID, passing 0 as the second argument to Str2Int. The other values are
        /// left at their defaults because the display strings carry units and rounding and cannot
        /// be read back exactly.
        /// </summary>
        public MeshObject GetMeshObject()
        {
            MeshObject result = new MeshObject();
            result.ID = StringHandling.Str2Int(ID, 0);
            return result;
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

    /// <summary>
    /// Links a 1D asset, given by its ID and type, to a mesh element index.
    /// </summary>
    public class OneDNode
    {
        public string AssetId { get; set; }
        public SewerAssetType AssetType { get; set; }
        public int MeshIndex { get; set; }
    }

    /// <summary>
    /// Parts is a list of vertex lists, so one wall can be made of several separate polylines.
    /// WallIndex is hidden from the grid and not saved; GetWallLineDictionary sets it.
    /// </summary>
    public class WallLine
    {
        [DisplayName("Wall ID"), ReadOnly(true)]
        public string ID { get; set; }
        public string Description { get; set; }
        public List<List<Vertix>> Parts { get; set; }
        public double Porousness { get; set; }
        public double CrestLevel { get; set; }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public int WallIndex { get; set; }
    }

    /// <summary>
    /// A new boundary line defaults to the Level type; Level, Timeseries and RatingCurve apply
    /// according to that type.
    /// </summary>
    public class BoundaryLine
    {
        [DisplayName("Boundary ID"), ReadOnly(true)]
        public string ID { get; set; }
        public string Description { get; set; }
        public BoundaryType BoundaryType { get; set; } = BoundaryType.Level;
        public double Level { get; set; }
        [DisplayName("Infow/Level Timeseries")]
        public string Timeseries { get; set; }
        public string RatingCurve { get; set; }

    }

    /// <summary>
    /// MeshIndex starts at -1 until the source is given a mesh element. X, Y and ID are read-only
    /// in the property grid.
    /// </summary>
    public class PointSource
    {
        [DisplayName("Source ID"), ReadOnly(true)]
        public string ID { get; set; }
        public string Description { get; set; }
        [DisplayName("X Coordinate"), ReadOnly(true)]
        public double X { get; set; }
        [DisplayName("Y Coordinate"), ReadOnly(true)]
        public double Y { get; set; }
        [DisplayName("Inflow Timeseries")]
        public string Timeseries { get; set; }
        [ReadOnly(true)]
        public int MeshIndex { get; set; } = -1;
    }

    /// <summary>
    /// Layer on map for dry area (void area) exclusion definition 
    /// </summary>
    public class VoidLayer
    {
        /// <summary>
        /// When no name has been set, this falls back to Layer and stores it in m_sName. With Layer
        /// "Roads" and no name set, reading Name gives "Roads". If Layer later changes to "Parks",
        /// Name still reads "Roads". If Layer is still null when Name is read, nothing sticks and
        /// the fallback is tried again on the next read.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(m_sName))
                    m_sName = Layer;
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }
        string m_sName = null;

        public string Description { get; set; }
        public string Layer { get; set; }
    
        public VoidLayer() { }
    }

    /// <summary>
    /// Layer on map for mesh parameter definition 
    /// </summary>
    public class MeshAreaLayer
    {
        /// <summary>
        /// Same cached fallback to Layer as VoidLayer.Name.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(m_sName))
                    m_sName = Layer;
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }
        string m_sName = null;

        public string Description { get; set; }

        public string Layer { get; set; }

        /// <summary>
        /// These defaults are separate from the area's own: MaxTriangleArea here defaults to 1000
        /// while TwoDAreaInfo uses 500.
        /// </summary>
        public double Roughness { get; set; } = 0.1;

        public double ElevationOffset { get; set; } = 0;
        [DisplayName("Init. Water Depth")]
        public double InitDepth { get; set; } = 0;

        [DisplayName("Enforce Mesh Constraints")]
        public bool SpecialMeshing { get; set; } = false;

        public double MaxTriangleArea { get; set; } = 1000;

        public bool ApplyInfiltration { get; set; } = false;

        /// <summary>
        /// Marked read-only in the grid, so the Infiltration object cannot be replaced there.
        /// </summary>
        [ReadOnly(true)]
        public Infiltration Infiltration { get; set; } = new Infiltration();
    }

    /// <summary>
    /// Layer on map for breakline definition 
    /// </summary>
    public class BreakLineLayer
    {
        /// <summary>
        /// Same cached fallback to Layer as VoidLayer.Name.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(m_sName))
                    m_sName = Layer;
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }
        string m_sName = null;

        public string Description { get; set; }
        public string Layer { get; set; }
    }

    /// <summary>
    /// Names a layer and the attribute fields for each wall's ID, porousness and crest level;
    /// RemoveGIS defaults to true.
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

    /// <summary>
    /// Names a layer and the attribute fields for each point source's ID and time series; RemoveGIS
    /// defaults to true.
    /// </summary>
    public class PointSourceLayer
    {
        public string Layer { get; set; }
        public string IDField { get; set; }
        public string TSField { get; set; }
        public bool RemoveGIS { get; set; } = true;
    }

    /// <summary>
    /// Names a layer and the attribute fields for each boundary line's ID, level, time series and
    /// rating curve; RemoveGIS defaults to true.
    /// </summary>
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
