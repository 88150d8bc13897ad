/*
 * Holds the settings and geometry of one 2D simulation area. Property-grid attributes group the
 * editable options, while the lists of cells, 1D nodes, structures, boundaries and point sources
 * are hidden from the grid. The Get*Dictionary methods index those lists by ID, skipping unnamed
 * or negative entries and letting a later duplicate replace an earlier one. The GetNext*ID methods
 * search those dictionaries for the first free default name. GetWallLineDictionary also renumbers
 * every wall's WallIndex, and ExportWallData calls it first for that reason. Both export methods
 * write tab-separated text beside a given path and report failure through sErrMsg and a false
 * return.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// 2D area information
    /// </summary>
    public class TwoDAreaInfo
    {
        // --------------- Boundary ---------------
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
        [Description("A time series that specifies the varying water level or inflow at the boundary. Applies only to inflow and level boundary types.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string Timeseries { get; set; }

        [Category("Boundary")]
        [DisplayName("Rating Curve")]
        [Description("Rating curve ID for a head–discharge boundary, describing outflow rate as a function of head difference (ft or m). Applies only to the Level–Rating Curve boundary type.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string RatingCurve { get; set; }

        [Category("(General)")]
        [DisplayName("Area")]
        [Description("Total area of 2D simulation polygon (ac or ha).")]
        public double Area { get; set; }

        /// <summary>
        /// Computed from Meshes and has no setter. It returns null rather than 0 when Meshes is
        /// missing or empty.
        /// </summary>
        [Category("(Meshing)")]
        [DisplayName("Number of Elements")]
        [Description("Total number of mesh elements.")]
        public int? Cells { get {if(Meshes == null || Meshes.Count < 1) return null; else return Meshes.Count; } }
        
        // --------------- 1D - 2D Exchange ---------------
        [Category("1D - 2D Exchange")]
        [DisplayName("Rain Gage")]
        [Description("Rain gage used by the 2D simulation.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string Raingage { get; set; }

        // --------------- Ground Condition ---------------
        [Category("Ground Condition")]
        [DisplayName("Ground Elevation")]
        [Description("Specify a ground elevation layer.")]
        [TypeConverter(typeof(DEMStringConverter))]
        public string DEM { set; get; }
        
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

        [Browsable(false)]
        public virtual List<MeshRecord> Meshes { get; set; }

        [Browsable(false)]
        public double? MaxDepth { get; set; }

        /// <summary>
        /// Not serialized with the area. ExportInfiltrationData writes it to its own .infil file.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<MeshInfiltration> Infiltrations { get; set; }

        /// <summary>
        /// Returns an empty dictionary when Infiltrations is null. The indexer assignment, unlike
        /// Add, does not throw on a repeated ID; the last entry with that ID wins. Negative IDs are
        /// dropped, while ID zero is kept.
        /// </summary>
        public Dictionary<int,MeshInfiltration> GetInfiltrationDictionary()
        {
            Dictionary<int, MeshInfiltration> mDict = new Dictionary<int, MeshInfiltration>();
            if (Infiltrations != null)
            {
                foreach (MeshInfiltration mesh in Infiltrations)
                {
                    if (mesh.ID < 0) continue;
                    mDict[mesh.ID] = mesh;
                }
            }
            return mDict;
        }

        /// <summary>
        /// Same pattern keyed by string: null or empty IDs are skipped and a later duplicate
        /// replaces an earlier one. Keys use the default ordinal, case-sensitive string comparer.
        /// </summary>
        public Dictionary<string, PointSource> GetPointSourceDictionary()
        {
            Dictionary<string, PointSource> mDict = new Dictionary<string, PointSource>();
            if (PointSources != null)
            {
                foreach (PointSource mesh in PointSources)
                {
                    if (String.IsNullOrEmpty(mesh.ID)) continue;
                    mDict[mesh.ID] = mesh;
                }
            }
            return mDict;
        }

        /// <summary>
        /// Same rules as GetPointSourceDictionary, applied to BoundaryLines.
        /// </summary>
        public Dictionary<string, BoundaryLine> GetBoundaryLineDictionary()
        {
            Dictionary<string, BoundaryLine> mDict = new Dictionary<string, BoundaryLine>();
            if (BoundaryLines != null)
            {
                foreach (BoundaryLine mesh in BoundaryLines)
                {
                    if (String.IsNullOrEmpty(mesh.ID)) continue;
                    mDict[mesh.ID] = mesh;
                }
            }
            return mDict;
        }

        public Dictionary<string, WallLine> GetWallLineDictionary()
        {
            // Numbering starts after 100, so the first named wall gets 101. ExportWallData treats
            // a WallIndex of 100 or less as unnumbered.
            int nStart = 100;
            Dictionary<string, WallLine> mDict = new Dictionary<string, WallLine>();
            if (WallLines != null)
            {
                foreach (WallLine mesh in WallLines)
                {
                    // Reset before the ID check so that an unnamed wall never keeps an index from
                    // an earlier call.
                    mesh.WallIndex = 0;
                    if (String.IsNullOrEmpty(mesh.ID)) continue;
                    // The counter advances for every named wall, including duplicates. For walls
                    // A, unnamed, B, A the indexes are 101, 0, 102, 103. The dictionary then maps
                    // A to the second A (103) and B to 102, while the first A keeps 101 but is
                    // left out.
                    nStart++;
                    mesh.WallIndex = nStart;
                    mDict[mesh.ID] = mesh;
                }
            }
            return mDict;
        }

        /// <summary>
        /// Tries Structure1, Structure2 and so on, and returns the first name that is not a key;
        /// with Structure1 and Structure3 taken it returns Structure2. Because it builds the wall
        /// dictionary, it also renumbers every WallIndex as a side effect.
        /// </summary>
        public string GetNextWallLineID()
        {
            Dictionary<string, WallLine> mDict = GetWallLineDictionary();

            string sReturn = "Structure1";
            int nIdx = 1;
            while (mDict.ContainsKey(sReturn))
            {
                nIdx++;
                sReturn = $"Structure{nIdx}";
            }
            return sReturn;
        }

        /// <summary>
        /// Same search over point source IDs using the Source prefix. Matching is case-sensitive,
        /// so an existing "source1" does not block "Source1".
        /// </summary>
        public string GetNextPointSourceID()
        {
            Dictionary<string, PointSource> mDict = GetPointSourceDictionary();

            string sReturn = "Source1";
            int nIdx = 1;
            while (mDict.ContainsKey(sReturn))
            {
                nIdx++;
                sReturn = $"Source{nIdx}";
            }
            return sReturn;
        }

        /// <summary>
        /// Same search over boundary line IDs using the Boundary prefix.
        /// </summary>
        public string GetNextBoundaryLineID()
        {
            Dictionary<string, BoundaryLine> mDict = GetBoundaryLineDictionary();

            string sReturn = "Boundary1";
            int nIdx = 1;
            while (mDict.ContainsKey(sReturn))
            {
                nIdx++;
                sReturn = $"Boundary{nIdx}";
            }
            return sReturn;
        }

        /// <summary>
        /// .infil
        /// </summary>
        public bool ExportInfiltrationData(string sFile, ref string sErrMsg)
        {
            // Reads Infiltrations directly rather than through GetInfiltrationDictionary, so
            // negative and repeated IDs are written as they stand. Only entries whose Infil is
            // null are skipped.
            StringBuilder sb = new StringBuilder();
            string sLine = "";
            if (Infiltrations != null)
            {
                foreach (MeshInfiltration mesh in Infiltrations)
                {
                    Infiltration infil = mesh.Infil;
                    if (infil == null) continue;
                    // Each line holds the cell ID, P1 to P5 and the infiltration type name,
                    // separated by tabs. InvariantCulture keeps "." as the decimal separator on
                    // any system locale.
                    sLine = string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",
                                          mesh.ID, infil.P1, infil.P2, infil.P3, infil.P4, infil.P5, infil.InfilType.ToString());
                    sb.AppendLine(sLine);
                }
            }
            // A trailing blank line is always added, so a file is still written when Infiltrations
            // is null or empty.
            sb.AppendLine();

            try
            {
                // ChangeExtension swaps the extension of the given path, so model.inp becomes
                // model.infil in the same folder. Any exception from the write is caught, its
                // message goes to sErrMsg, and the method returns false.
                File.WriteAllText(Path.ChangeExtension(sFile, ".infil"), sb.ToString());
            }
            catch (Exception e) { sErrMsg = e.Message; return false; }
            return true;
        }

        /// <summary>
        /// .wall
        /// </summary>
        public bool ExportWallData(string sFile, ref string sErrMsg)
        {
            StringBuilder sb = new StringBuilder();
            string sLine = "";
            if (WallLines != null)
            {
                // Walls are read through the dictionary, which assigns fresh WallIndex values and
                // drops unnamed walls and earlier duplicates before anything is written.
                Dictionary<string, WallLine> mDict = GetWallLineDictionary();
                foreach (KeyValuePair<string, WallLine> item in mDict)
                {
                    WallLine wall = item.Value;
                    if (wall == null || wall.WallIndex <= 100) continue;
                    sLine = "";
                    // The verbatim format strings contain literal tab characters between
                    // placeholders. Wall lines have three columns: index, porosity and crest
                    // level. Transverse and roadway lines have seven, adding Coeff, a keyword and
                    // two more columns: a fixed "*" and 0 for transverse, or the upper-cased
                    // surface name and road width for roadway. Example: a plain wall with index
                    // 101, porosity 0.5 and crest 12.3 writes 101, 0.5 and 12.3 separated by tabs.
                    if (wall.WallType == WallType.Wall)
                        sLine = string.Format(CultureInfo.InvariantCulture, @"{0}	{1}	{2}",
                                                                            wall.WallIndex,
                                                                            wall.Porousness,
                                                                            wall.CrestLevel);
                    else if (wall.WallType == WallType.Transverse)
                        sLine = string.Format(CultureInfo.InvariantCulture, @"{0}	{1}	{2}	{3}	{4}	{5}	{6}",
                                                                            wall.WallIndex,
                                                                            wall.Porousness,
                                                                            wall.CrestLevel,
                                                                            wall.Coeff,
                                                                            "TRANSVERSE","*",0);
                    else if (wall.WallType == WallType.Roadway)
                        sLine = string.Format(CultureInfo.InvariantCulture, @"{0}	{1}	{2}	{3}	{4}	{5}	{6}",
                                                                            wall.WallIndex,
                                                                            wall.Porousness,
                                                                            wall.CrestLevel,
                                                                            wall.Coeff,
                                                                            "ROADWAY", wall.RoadSurface.ToString().ToUpper(),
                                                                            wall.RoadWidth);
                    // If a WallType matches none of the three branches, sLine stays empty and a
                    // blank line is written for that wall.
                    sb.AppendLine(sLine);
                }
            }
            sb.AppendLine();

            try
            {
                // As in ExportInfiltrationData, a trailing blank line is added, the extension is
                // swapped to .wall, and any exception is reported through sErrMsg and a false
                // return.
                File.WriteAllText(Path.ChangeExtension(sFile, ".wall"), sb.ToString());
            }
            catch (Exception e) { sErrMsg = e.Message; return false; }
            return true;
        }

        // --------------- General ---------------
        [Category("(General)")]
        [DisplayName("Routing")]
        [Description("2D Routing option.")]
        public TwoDRoutingType RoutingType { get; set; } = TwoDRoutingType.Explicit;

        /// <summary>
        /// This default n of 0.1 matches the default Roughness of MeshAreaLayer.
        /// </summary>
        [Category("(General)")]
        [DisplayName("Default Roughness (Manning's n)")]
        [Description("Default Manning's coefficient (n) for 2D area.")]
        public double Roughness { get; set; } = 0.1;

        /// <summary>
        /// Each area gets its own default Infiltration instance, kept separate from the per-cell
        /// entries in Infiltrations.
        /// </summary>
        [Category("(General)")]
        [DisplayName("Default Infiltration")]
        [Description("Default infiltration settings for 2D area.")]
        public Infiltration Infiltration { get; set; } = new Infiltration();

        [Category("(General)")]
        [DisplayName("Max. Time Step (sec)")]
        [Description("Maximum 2D time step.")]
        public string MaxTimeStep { get; set; } = "0:00:05";

        [Category("(General)")]
        [DisplayName("Report Mass Balance")]
        [Description("Specifies whether to report mass balance results.")]
        public bool MassBalance { get; set; } = false;

        // --------------- Initial Condition ---------------
        [Category("(Initial Condition)")]
        [DisplayName("Default Init. Water Depth/Level")]
        [Description("Default initial water depth or level (ft or m).")]
        public double InitDepth { get; set; } = 0;

        [Category("(Initial Condition)")]
        [DisplayName("Initial Condition")]
        [Description("Whether the initial water level is defined as water depth or water surface elevation (head or level).")]
        public TwoDInitCondition InitCondition { get; set; } = TwoDInitCondition.Depth;

        // --------------- Mesh Params ---------------
        [Category("(Meshing)")]
        [DisplayName("Max. Triangle Area")]
        [Description("Maximum mesh triangle area (ft2 or m2).")]
        public double MaxTriangleArea { get; set; } = 500;

        [Category("(Meshing)")]
        [DisplayName("Min. Triangle Angle")]
        [Description("Minimun angle of a mesh triangle (degree).")]
        public double MinAngle { get; set; } = 15;

        [Category("(Meshing)")]
        [DisplayName("Min. Effective Mesh Area")]
        [Description("Minimun mesh area to be ignored to increase simulation speed (ft2 or m2).")]
        public double MinMeshArea { get; set; } = 1;

        [Category("(Meshing)")]
        [DisplayName("Mesh Tuning Tolerance")]
        [Description("The distance tolerance to snap a vertex with closeby segment (ft or m).")]
        public double TuningTol { get; set; } = 0;

        [Category("(Meshing)")]
        [DisplayName("Conforming Delaunay")]
        [Description("Whether to create a Conforming Delaunay triangulation.")]
        public bool ConformingDelaunay { get; set; } = false;

        // --------------- 1D - 2D Exchange ---------------
        [Category("1D - 2D Exchange")]
        [DisplayName("Orifice Coefficient")]
        [Description("Default coefficient of the connecting orifice.")]
        public double OrificeCoeff { get; set; } = 0.5;

        [Category("1D - 2D Exchange")]
        [DisplayName("Orifice Diameter")]
        [Description("Default diameter of the connecting orifice (ft or m).")]
        public double Diameter { get; set; } = 4;

        [Category("1D - 2D Exchange")]
        [DisplayName("Rain on 2D Mesh")]
        [Description("If false, rainfall will be routed to the network using subcatchment's runoff method.")]
        public bool Rain2D { get; set; } = true;
    }
}
