using ArcGIS.Desktop.Framework;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    /// <summary>
    ///     Imports an InfoWater project database. The importer reads InfoWater's
    ///     DBF tables, converts pump and valve nodes into links and creates
    ///     equivalent AquaTwin pipe, pump, valve and junction records.
    /// </summary>
    public partial class ArcMapWaterImport
    {
        /// <summary>
        /// An upstream pipe of a pump whose Length is below this value is absorbed into the pump
        /// link instead of being split. For example, a pipe of length 6 is collapsed and one of
        /// length 12 is split. Valves are always split, whatever the pipe length.
        /// </summary>
        private const Double ShortConnectorLength = 10d;
        private const Double FacilityHalfLength = 2d;

        /// <summary>
        /// Interactive full import. It asks for a project file, finds the matching database folder,
        /// confirms with the user, builds every scenario, makes the active scenario the current
        /// model, then imports selections and queries and shows one summary message. Because the
        /// method is async void, only the try block protects the awaited work.
        /// </summary>
        public static async void ImportArcMapWaterProject()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Please select an InfoWater ArcGIS project";
            dlg.DefaultExt = ".aprx";
            dlg.Filter = "ArcGIS Project File (*.aprx;*.mxd)|*.aprx;*.mxd;*.dwg|All files (*.*)|*.*";
            if (dlg.ShowDialog() != DialogResult.OK || String.IsNullOrWhiteSpace(dlg.FileName)) return;

            String sourcePath = dlg.FileName;
            String projectParent = Path.GetDirectoryName(sourcePath);
            String projectName = Path.GetFileNameWithoutExtension(sourcePath);
            // Only the folder named after the chosen file is read, never the file itself. A
            // sibling folder with the .HNDB suffix is preferred over the .IWDB one when both
            // exist.
            String iwdbDir = Path.Combine(projectParent, projectName + ".IWDB");
            if (Directory.Exists(Path.Combine(projectParent, projectName + ".HNDB")))
            {
                iwdbDir = Path.Combine(projectParent, projectName + ".HNDB");
            }
            if (!Directory.Exists(iwdbDir))
            {
                ServiceModule.ShowMsg("'" + sourcePath + "' is not a valid InfoWater project. The matching .IWDB folder was not found.",
                    MessageCategory.Information);
                return;
            }

            // The target project's Model.gdb must exist before anything is written. When it is
            // missing, the user may launch the create-new command, but the method returns in both
            // cases, so the import has to be started again afterwards.
            String targetFolder = ProjectService.GetInstance().GetProjectFolder(true);
            if (!Directory.Exists(Path.Combine(targetFolder, "Model.gdb")))
            {
                String createMsg = "No digital twin GeoDatabase has been found in this project. Do you want to create it?";
                if (System.Windows.Forms.MessageBox.Show(createMsg, "Import", System.Windows.Forms.MessageBoxButtons.YesNo,
                        System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes) return;
                var plugin = FrameworkApplication.GetPlugInWrapper("CyneTra_ArcGISProUI_ButtonsAssetCreateNew", true);
                if (plugin is System.Windows.Input.ICommand command && command.CanExecute(null)) command.Execute(null);
                return;
            }
            else
            {
                // The overwrite prompt appears only when a model is loaded and reports assets. An
                // empty or missing model is replaced without asking.
                WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
                if (modelInfo != null && modelInfo.TotalAssets() > 0)
                {
                    String overwriteMsg = "Existing digital twin data has been found in this project. Do you want to overwrite it?";
                    if (System.Windows.Forms.MessageBox.Show(overwriteMsg, "Import", System.Windows.Forms.MessageBoxButtons.YesNo,
                            System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes) return;
                }
            }

            try
            {
                // The current model is replaced by an empty one before any import work starts. At
                // the end it is replaced again by the active scenario's model.
                ModelService.GetInstance().ModelInfo = new WaterModelInfo();
                AssetRegInfo registry = AssetService.GetInstance().AssetRegInfo;
                if (registry != null)
                {
                    registry.InforTableEnable = true;
                }
                // Info tables are imported first because the column renames they return are needed
                // later to translate saved queries.
                Dictionary<WaterAssetType, Dictionary<String, String>> infoFieldMappings = ImportInfoTables(iwdbDir);
                // The seed list is updated in place by ImportScenarios, which adds or renames
                // entries, and is then saved as a whole after the selections.
                List<ScenarioInfo> scenarios = ScenarioInfo.GetScenarioSeeds();
                WaterImportResult result = ImportScenarios(iwdbDir, scenarios);
                // The active scenario's model becomes the current model, so the selections
                // imported next are matched against that model's IDs.
                ModelService.GetInstance().ModelInfo = result.Model;
                await ImportProjectSelectionsAndQueries(iwdbDir, result, infoFieldMappings);
                if (registry != null) registry.ActiveScenario = result.ActiveScenarioName;
                AssetService.GetInstance().SaveScenarioInfoToDB(scenarios);
                if (DocWinData.Instance != null) DocWinData.Instance.UpdateScenarioCombo();

                StringBuilder report = new StringBuilder();
                report.Append($"InfoWater import completed. {result.Model.Junctions.Count} junctions, {result.Model.Reservoirs.Count} reservoirs, {result.Model.Tanks.Count} tanks, {result.Model.Pipes.Count} pipes, {result.Model.Pumps.Count} pumps, and {result.Model.Valves.Count} valves were imported across {result.ImportedScenarioCount} scenarios. {result.CollapsedFacilities} facilities ");
                report.Append($"used the short-pipe conversion and {result.SplitFacilities} facilities used inserted junctions.");
                report.Append($" {result.ImportedSelectionCount} saved selections, {result.ImportedQueryCount} saved queries, and {result.ImportedQuerySetCount} query sets were imported.");
                if (result.Warnings.Count > 0)
                {
                    report.Append($" {result.Warnings.Count} warning(s):");
                    report.Append("\n" + String.Join("\n", result.Warnings));
                }
                // The summary reports counts for the active scenario's model only, although every
                // scenario was saved.
                ServiceModule.ShowMsg(report.ToString(), MessageCategory.Information);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("The InfoWater project could not be imported. " + ex.Message,
                    MessageCategory.Information);
            }
        }

        /// <summary>
        /// Imports only the info tables, saved selections, queries and query sets. No network model
        /// is built: the selections are resolved against the loaded twin.
        /// </summary>
        public static async void ImportArcMapWaterQuery()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Please select a DBF ArcGIS project";
            dlg.DefaultExt = ".aprx";
            dlg.Filter = "ArcGIS Project File (*.aprx;*.mxd)|*.aprx;*.mxd;*.dwg|All files (*.*)|*.*";
            if (dlg.ShowDialog() != DialogResult.OK || String.IsNullOrWhiteSpace(dlg.FileName)) return;

            String sourcePath = dlg.FileName;
            String projectParent = Path.GetDirectoryName(sourcePath);
            String projectName = Path.GetFileNameWithoutExtension(sourcePath);
            String iwdbDir = Path.Combine(projectParent, projectName + ".IWDB");
            if (Directory.Exists(Path.Combine(projectParent, projectName + ".HNDB")))
            {
                iwdbDir = Path.Combine(projectParent, projectName + ".HNDB");
            }
            if (!Directory.Exists(iwdbDir))
            {
                ServiceModule.ShowMsg("'" + sourcePath + "' is not a valid DBF project. The matching .IWDB folder was not found.",
                    MessageCategory.Information);
                return;
            }

            // This path needs a loaded model, because all selection members are resolved against
            // it.
            WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
            if (modelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.",
                    MessageCategory.Information);
                return;
            }

            try
            {
                AssetRegInfo registry = AssetService.GetInstance().AssetRegInfo;
                if (registry != null)
                {
                    registry.InforTableEnable = true;
                }
                Dictionary<WaterAssetType, Dictionary<String, String>> infoFieldMappings = ImportInfoTables(iwdbDir);
                // Here the result wraps the loaded model and has an empty ConvertedPipeOwners map.
                // IDs of pipes that were absorbed during an earlier full import therefore count as
                // missing.
                WaterImportResult result = new WaterImportResult { Model = modelInfo };
                await ImportProjectSelectionsAndQueries(iwdbDir, result, infoFieldMappings);

                StringBuilder report = new StringBuilder();
                report.Append($" {result.ImportedSelectionCount} saved selections, {result.ImportedQueryCount} saved queries, and {result.ImportedQuerySetCount} query sets were imported.");
                if (result.Warnings.Count > 0)
                {
                    report.Append($" {result.Warnings.Count} warning(s):");
                    report.Append("\n" + String.Join("\n", result.Warnings));
                }
                ServiceModule.ShowMsg(report.ToString(), MessageCategory.Information);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("The DBF project could not be imported. " + ex.Message,
                    MessageCategory.Information);
            }
        }

        /// <summary>
        /// Shared state for one model build. The readers append facilities and warnings, conversion
        /// updates the counters and the pipe-owner map, and the entry points read it all for the
        /// summary.
        /// </summary>
        internal sealed class WaterImportResult
        {
            /// <summary>
            /// The init-only model is filled in place by every reader during BuildModel; the
            /// query-only path supplies the loaded model instead.
            /// </summary>
            public WaterModelInfo Model { get; init; } = new WaterModelInfo();
            /// <summary>
            /// Every pump and valve read as a node, including any that conversion later skipped
            /// because its ID was already used by another node.
            /// </summary>
            public List<FacilityNode> Facilities { get; } = new List<FacilityNode>();
            public List<String> Warnings { get; } = new List<String>();
            /// <summary>
            /// BuildModel overwrites this with the selection's scenario ID. The entry point then
            /// stores it as the active scenario.
            /// </summary>
            public String ActiveScenarioName { get; set; } = "Base";
            /// <summary>
            /// Maps the ID of a pipe that was absorbed into a pump link to that pump's ID, ignoring
            /// case. AddSelectionMembers uses it to redirect selection members.
            /// </summary>
            public Dictionary<String, String> ConvertedPipeOwners { get; }
                = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Count of facilities that absorbed their upstream pipe. SplitFacilities counts those
            /// that received an inserted junction instead.
            /// </summary>
            public Int32 CollapsedFacilities { get; set; }
            public Int32 SplitFacilities { get; set; }
            public int ImportedScenarioCount { get; set; }
            public int ImportedSelectionCount { get; set; }
            public int ImportedQueryCount { get; set; }
            public int ImportedQuerySetCount { get; set; }
        }

        /// <summary>
        /// Names the data set subfolder used for each table group. An empty name makes ReadSetTable
        /// read the table in the database root, because Path.Combine drops empty segments.
        /// </summary>
        private sealed class ProjectSelection
        {
            public String ScenarioId { get; set; } = "Base";
            public String DemandSet { get; set; } = "";
            public String TankSet { get; set; } = "";
            public String ReservoirSet { get; set; } = "";
            public String PumpSet { get; set; } = "";
            public String ValveSet { get; set; } = "";
            public String PipeSet { get; set; } = "";
            public String ControlSet { get; set; } = "";
            public String LogicSet { get; set; } = "";
            public String RunOptionSet { get; set; } = "";
            public String TimeSet { get; set; } = "";
            public String PatternSet { get; set; } = "";
            public String CurveSet { get; set; } = "";

            /// <summary>
            /// Copies the set columns of one SCENARIO.DBF row. A missing column gives an empty set
            /// name and therefore the root table.
            /// </summary>
            public static ProjectSelection FromScenarioRow(DataRow row, String scenarioId)
            {
                return new ProjectSelection
                {
                    ScenarioId = scenarioId,
                    DemandSet = Text(row, "DMD_SET"),
                    TankSet = Text(row, "TANK_SET"),
                    ReservoirSet = Text(row, "RES_SET"),
                    PipeSet = Text(row, "PIPE_SET"),
                    PumpSet = Text(row, "PUMP_SET"),
                    ValveSet = Text(row, "VALVE_SET"),
                    ControlSet = Text(row, "CTRL_SET"),
                    LogicSet = Text(row, "LOGIC_SET"),
                    RunOptionSet = Text(row, "OPTION_SET"),
                    TimeSet = Text(row, "TIME_SET"),
                    PatternSet = Text(row, "PATN_SET"),
                    CurveSet = Text(row, "CURVE_SET")
                };
            }
        }

        /// <summary>
        /// A pump or valve that the source stores as a node. Exactly one of Pump or Valve is set by
        /// the reader that creates it. Position and elevation become the facility junction, and the
        /// design flow and head are used only to build a missing pump curve.
        /// </summary>
        internal sealed class FacilityNode
        {
            public String Id { get; set; }
            public Double X { get; set; }
            public Double Y { get; set; }
            public Single Elevation { get; set; }
            public Single DesignFlow { get; set; }
            public Single DesignHead { get; set; }
            public Pump Pump { get; set; }
            public Valve Valve { get; set; }
        }

        /// <summary>
        /// Immutable position of a node. Z comes from NODE.DBF for source nodes, or from the
        /// junction elevation for nodes added during conversion.
        /// </summary>
        private sealed class NodeGeometry
        {
            public NodeGeometry(Double x, Double y, Double z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            public Double X { get; }
            public Double Y { get; }
            public Double Z { get; }
        }

        /// <summary>
        /// Maps the source valve type code to ValveType. Codes 0 to 5 map in order to PRV, PSV,
        /// PBV, FCV, TCV and GPV; any other code, including negative values, falls back to TCV.
        /// </summary>
        public static ValveType GetValveType(int nValue)
        {
            switch (nValue)
            {
                case 0:
                    return ValveType.PRV;
                case 1:
                    return ValveType.PSV;
                case 2:
                    return ValveType.PBV;
                case 3:
                    return ValveType.FCV;
                case 4:
                    return ValveType.TCV;
                case 5:
                    return ValveType.GPV;
            }
            return ValveType.TCV;
        }
        /// <summary>
        /// Builds a single model using the scenario ID that Project.ini names as active. All other
        /// set names stay empty, so every table is read from the database root.
        /// </summary>
        internal static WaterImportResult BuildModel(String iwdbDirectory)
        {
            return BuildModel(iwdbDirectory, ReadProjectSelection(iwdbDirectory));
        }

        /// <summary>
        /// Builds one scenario's model. The order of the steps matters: curves must exist before
        /// missing pump curves are numbered, pipes must exist before facilities are attached,
        /// statuses are applied to the facility objects before conversion adds them, and controls
        /// are read after conversion because they look up the pumps and valves it produces.
        /// </summary>
        private static WaterImportResult BuildModel(String iwdbDirectory, ProjectSelection selection)
        {
            // Checked up front so that a missing core table fails before any reading starts. These
            // six tables are read with ReadTable, which throws when a file is absent.
            RequireTable(iwdbDirectory, "NODE.DBF");
            RequireTable(iwdbDirectory, "LINK.DBF");
            RequireTable(iwdbDirectory, "JUNCTION.DBF");
            RequireTable(iwdbDirectory, "DEMAND.DBF");
            RequireTable(iwdbDirectory, "PIPE.DBF");
            RequireTable(iwdbDirectory, "PIPEHYD.DBF");

            WaterImportResult result = new WaterImportResult
            {
                ActiveScenarioName = selection.ScenarioId
            };
            WaterModelInfo model = result.Model;
            // This geometry map is shared by the node readers and by conversion, which adds
            // entries for the junctions it creates.
            Dictionary<String, NodeGeometry> nodeGeometry = ReadNodeGeometry(iwdbDirectory);
            Dictionary<String, List<Vertix>> linkVertices = ReadLinkVertices(iwdbDirectory);
            Dictionary<String, DataRow> linkById = RowsById(ReadTable(iwdbDirectory, "LINK.DBF"));

            ReadPatterns(model, iwdbDirectory, selection.PatternSet);
            ReadCurves(model, iwdbDirectory, selection.CurveSet);
            ReadRunOptions(model, iwdbDirectory, selection.RunOptionSet);
            // ReadTimes receives the result so it can warn when it falls back to a different time
            // set.
            ReadTimes(model, iwdbDirectory, result, selection.TimeSet);
            ReadJunctions(model, iwdbDirectory, nodeGeometry, selection.DemandSet);
            ReadReservoirs(model, iwdbDirectory, nodeGeometry, selection.ReservoirSet);
            ReadTanks(model, iwdbDirectory, nodeGeometry, selection.TankSet);
            ReadPipes(model, iwdbDirectory, linkById, linkVertices, selection.PipeSet);
            ReadPumpNodes(model, iwdbDirectory, nodeGeometry, result, selection.PumpSet);
            ReadValveNodes(iwdbDirectory, nodeGeometry, result, selection.ValveSet);
            // Statuses are set on Pump and Valve objects that are not yet in the model. A pipe's
            // status is lost if conversion later absorbs that pipe.
            ApplyInitialStatus(model, iwdbDirectory, result.Facilities, selection.ControlSet);
            ConvertFacilityNodes(model, nodeGeometry, result);
            ReadSimpleControls(model, iwdbDirectory, result, selection.ControlSet);
            ReadVariableSpeedPumps(model, iwdbDirectory, result, selection.ControlSet);
            ReadLogicControls(model, iwdbDirectory, result, selection.LogicSet);
            // Validation only adds warnings; it never removes anything from the model.
            ValidateModel(model, result);
            return result;
        }

        /// <summary>
        /// Creates one junction per JUNCTION.DBF row that has an ID. Demands come from the selected
        /// demand set and emitter coefficients come from the root EMITTER.DBF table.
        /// </summary>
        private static void ReadJunctions(WaterModelInfo model, String directory,
            Dictionary<String, NodeGeometry> geometry,
            String demandSet)
        {
            DataTable nodes = ReadTable(directory, "JUNCTION.DBF");
            Dictionary<String, DataRow> demands = RowsById(ReadSetTable(directory, "Demand", demandSet, "DEMAND.DBF"));
            Dictionary<String, DataRow> emitters = RowsById(ReadOptionalTable(directory, "EMITTER.DBF"));
            foreach (DataRow row in nodes.Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;
                // A junction that has no NODE.DBF row is placed at 0,0.
                NodeGeometry g = GetNodeGeometry(geometry, id);
                Junction junction = new Junction
                {
                    AssetId = id,
                    Description = Text(row, "DESCRIPT"),
                    Elevation = Number(row, "ELEVATION"),
                    X = g.X,
                    Y = g.Y,
                    Active = true
                };
                DataRow demand;
                // Without a demand row, all demand and pattern fields keep the Junction defaults.
                if (demands.TryGetValue(id, out demand))
                {
                    junction.Demand1 = Number(demand, "DEMAND1");
                    junction.Pattern1 = Text(demand, "PATTERN1");
                    // A first pattern of "0" is stored as empty; the other nine patterns are
                    // copied as they are.
                    if (junction.Pattern1 == "0") junction.Pattern1 = "";
                    junction.Demand2 = Number(demand, "DEMAND2");
                    junction.Pattern2 = Text(demand, "PATTERN2");
                    junction.Demand3 = Number(demand, "DEMAND3");
                    junction.Pattern3 = Text(demand, "PATTERN3");
                    junction.Demand4 = Number(demand, "DEMAND4");
                    junction.Pattern4 = Text(demand, "PATTERN4");
                    junction.Demand5 = Number(demand, "DEMAND5");
                    junction.Pattern5 = Text(demand, "PATTERN5");
                    junction.Demand6 = Number(demand, "DEMAND6");
                    junction.Pattern6 = Text(demand, "PATTERN6");
                    junction.Demand7 = Number(demand, "DEMAND7");
                    junction.Pattern7 = Text(demand, "PATTERN7");
                    junction.Demand8 = Number(demand, "DEMAND8");
                    junction.Pattern8 = Text(demand, "PATTERN8");
                    junction.Demand9 = Number(demand, "DEMAND9");
                    junction.Pattern9 = Text(demand, "PATTERN9");
                    junction.Demand10 = Number(demand, "DEMAND10");
                    junction.Pattern10 = Text(demand, "PATTERN10");
                }
                DataRow emitter;
                if (emitters.TryGetValue(id, out emitter)) junction.EmitFlowCoeff = Number(emitter, "FLOW_COEFF");
                model.Junctions.Add(junction);
            }
        }

        /// <summary>
        /// Reservoir rows are optional. The reservoir's head is stored as its elevation. A missing
        /// hydraulic row gives elevation 0 and no pattern, because the helpers accept a null row.
        /// </summary>
        private static void ReadReservoirs(WaterModelInfo model, String directory,
            Dictionary<String, NodeGeometry> geometry,
            String reservoirSet)
        {
            Dictionary<String, DataRow> hydraulics = RowsById(ReadSetTable(directory, "Reservoir", reservoirSet, "RESHYD.DBF"));
            foreach (DataRow row in ReadOptionalTable(directory, "RES.DBF").Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;
                NodeGeometry g = GetNodeGeometry(geometry, id);
                DataRow h;
                hydraulics.TryGetValue(id, out h);
                model.Reservoirs.Add(new Reservoir
                {
                    AssetId = id,
                    Description = Text(row, "DESCRIPT"),
                    Elevation = Number(h, "HEAD"),
                    HeadPatternId = Text(h, "PATTERN"),
                    X = g.X,
                    Y = g.Y,
                    Active = true
                });
            }
        }

        /// <summary>
        /// Same pattern as reservoirs. Every tank attribute comes from the selected hydraulic set,
        /// so a tank with no hydraulic row gets zeros, an empty curve and false for overflow.
        /// </summary>
        private static void ReadTanks(WaterModelInfo model, String directory,
            Dictionary<String, NodeGeometry> geometry,
            String tankSet)
        {
            Dictionary<String, DataRow> hydraulics = RowsById(ReadSetTable(directory, "Tank", tankSet, "TANKHYD.DBF"));
            foreach (DataRow row in ReadOptionalTable(directory, "TANK.DBF").Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;
                NodeGeometry g = GetNodeGeometry(geometry, id);
                DataRow h;
                hydraulics.TryGetValue(id, out h);
                model.Tanks.Add(new Tank
                {
                    AssetId = id,
                    Description = Text(row, "DESCRIPT"),
                    Elevation = Number(h, "ELEVATION"),
                    MinLevel = Number(h, "MIN_LEVEL"),
                    MaxLevel = Number(h, "MAX_LEVEL"),
                    InitLevel = Number(h, "INIT_LEVEL"),
                    Diameter = Number(h, "DIAMETER"),
                    MinVolume = Number(h, "MIN_VOLUME"),
                    VolumeCurveId = Text(h, "CURVE"),
                    CanOverflow = Boolean(h, "OVERFLOW"),
                    X = g.X,
                    Y = g.Y,
                    Active = true
                });
            }
        }

        /// <summary>
        /// A pipe is created only when both PIPE.DBF and LINK.DBF have a row for its ID; the link
        /// row supplies the end nodes. Any other pipe row is skipped without a warning.
        /// </summary>
        private static void ReadPipes(WaterModelInfo model, String directory,
            Dictionary<String, DataRow> links,
            Dictionary<String, List<Vertix>> vertices,
            String pipeSet)
        {
            Dictionary<String, DataRow> hydraulics = RowsById(ReadSetTable(directory, "Pipe", pipeSet, "PIPEHYD.DBF"));
            foreach (DataRow row in ReadTable(directory, "PIPE.DBF").Rows)
            {
                String id = Text(row, "ID");
                DataRow link;
                if (String.IsNullOrWhiteSpace(id) || !links.TryGetValue(id, out link)) continue;
                DataRow h;
                hydraulics.TryGetValue(id, out h);
                List<Vertix> points;
                model.Pipes.Add(new Pipe
                {
                    AssetId = id,
                    Description = Text(row, "DESCRIPT"),
                    FromNodeId = Text(link, "FROM"),
                    ToNodeId = Text(link, "TO"),
                    Length = Number(h, "LENGTH"),
                    Diameter = Number(h, "DIAMETER"),
                    Roughness = Number(h, "ROUGHNESS"),
                    MinorLoss = Number(h, "MINORLOSS"),
                    Meter = Boolean(h, "TOTALIZER"),
                    CheckValve = Boolean(h, "CHK_VALVE"),
                    InitialStatus = LinkStatus.OPEN,
                    Points = vertices.TryGetValue(id, out points) ? ClonePoints(points) : new List<Vertix>(),
                    Active = true
                });
            }
        }

        /// <summary>
        /// Reads pumps as FacilityNode records that are not yet in the model. Conversion later adds
        /// them as links.
        /// </summary>
        private static void ReadPumpNodes(WaterModelInfo model, String directory,
            Dictionary<String, NodeGeometry> geometry,
            WaterImportResult result,
            String pumpSet)
        {
            Dictionary<String, DataRow> hydraulics = RowsById(ReadSetTable(directory, "Pump", pumpSet, "PUMPHYD.DBF"));
            foreach (DataRow row in ReadOptionalTable(directory, "PUMP.DBF").Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;
                DataRow h;
                hydraulics.TryGetValue(id, out h);
                NodeGeometry g = GetNodeGeometry(geometry, id);
                String curveId = Text(h, "CURVE");
                // A hydraulic type of 1 discards any named curve, which makes the pump NO_CURVE
                // unless AssignMissingPumpCurves gives it a single-point curve.
                int type = Integer(h, "TYPE");
                if (type == 1) curveId = "";
                FacilityNode facility = new FacilityNode
                {
                    Id = id,
                    X = g.X,
                    Y = g.Y,
                    Elevation = Number(h, "ELEVATION"),
                    DesignFlow = Number(h, "DSGN_FLOW"),
                    DesignHead = Number(h, "DSGN_HEAD"),
                    Pump = new Pump
                    {
                        AssetId = id,
                        Description = Text(row, "DESCRIPT"),
                        Power = NullableNumber(h, "HP"),
                        PumpCurveId = curveId,
                        PumpType = String.IsNullOrWhiteSpace(curveId) ? PumpType.NO_CURVE : PumpType.HEAD_CURVE,
                        SpeedSetting = 1f,
                        InitialStatus = LinkStatus.OPEN,
                        Active = true
                    }
                };
                result.Facilities.Add(facility);
            }
            // Runs after all pumps are read, so generated curve IDs are handed out in pump-ID
            // order across every pump.
            AssignMissingPumpCurves(model, result.Facilities);
        }

        /// <summary>
        /// Gives each pump that has no curve, but has a positive design flow and head, a new
        /// one-point pump curve. New IDs are the smallest unused positive integers: with existing
        /// curves "1", "2" and "A", the first new curve is "3", and the next skips any ID already
        /// taken.
        /// </summary>
        private static void AssignMissingPumpCurves(WaterModelInfo model, IEnumerable<FacilityNode> facilities)
        {
            HashSet<String> curveIds = new HashSet<String>(model.Curves.Select(c => c.ID), StringComparer.OrdinalIgnoreCase);
            int nextId = 1;
            foreach (FacilityNode facility in facilities
                         .Where(f => f.Pump != null && String.IsNullOrWhiteSpace(f.Pump.PumpCurveId))
                         .OrderBy(f => f.Id, StringComparer.OrdinalIgnoreCase))
            {
                // A pump with zero or negative design flow or head keeps NO_CURVE.
                if (facility.DesignFlow <= 0f || facility.DesignHead <= 0f) continue;
                while (curveIds.Contains(nextId.ToString())) nextId++;
                String curveId = nextId.ToString();
                nextId++;

                Curve curve = new Curve
                {
                    ID = curveId,
                    Description = "Pump curve for Pump " + facility.Id,
                    Type = WaterCurveType.PUMP
                };
                curve.AddPoint(facility.DesignFlow, facility.DesignHead);
                model.Curves.Add(curve);
                curveIds.Add(curveId);

                facility.Pump.PumpCurveId = curveId;
                facility.Pump.PumpType = PumpType.HEAD_CURVE;
                // Power is cleared so that the pump is defined by its curve alone.
                facility.Pump.Power = null;
            }
        }

        /// <summary>
        /// Valves, like pumps, are held as facilities until conversion. A valve without a hydraulic
        /// row reads type 0 and therefore becomes a PRV with zero settings.
        /// </summary>
        private static void ReadValveNodes(String directory,
            Dictionary<String, NodeGeometry> geometry,
            WaterImportResult result,
            String valveSet)
        {
            Dictionary<String, DataRow> hydraulics = RowsById(ReadSetTable(directory, "Valve", valveSet, "VALVEHYD.DBF"));
            foreach (DataRow row in ReadOptionalTable(directory, "VALVE.DBF").Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;
                DataRow h;
                hydraulics.TryGetValue(id, out h);
                NodeGeometry g = GetNodeGeometry(geometry, id);
                int type = Integer(h, "TYPE");
                String curveId = Text(h, "CURVE");
                FacilityNode facility = new FacilityNode
                {
                    Id = id,
                    X = g.X,
                    Y = g.Y,
                    Elevation = Number(h, "ELEVATION"),
                    Valve = new Valve
                    {
                        AssetId = id,
                        Description = Text(row, "DESCRIPT"),
                        ValveType = GetValveType(type),
                        Diameter = Number(h, "DIAMETER"),
                        InitialSetting = Number(h, "SETTING"),
                        MinorLoss = Number(h, "MINORLOSS"),
                        ValveCurveId = curveId,
                        InitialStatus = ValveStatus.ACTIVE,
                        Active = true
                    }
                };
                result.Facilities.Add(facility);
            }
        }

        /// <summary>
        /// First pass: gives every facility a junction at its own position, unless another node
        /// already uses the ID. Second pass: attaches the pump or valve link on the upstream side
        /// of that junction, so the pipes that left the source node still end at the facility
        /// junction.
        /// </summary>
        private static void ConvertFacilityNodes(WaterModelInfo model,
            Dictionary<String, NodeGeometry> nodeGeometry,
            WaterImportResult result)
        {
            HashSet<String> ids = new HashSet<String>(
                model.Junctions.Select(p => p.AssetId)
                .Concat(model.Reservoirs.Select(p => p.AssetId))
                .Concat(model.Tanks.Select(p => p.AssetId)),
                StringComparer.OrdinalIgnoreCase);
            HashSet<String> facilityNodeIds = new HashSet<String>(StringComparer.OrdinalIgnoreCase);

            foreach (FacilityNode facility in result.Facilities)
            {
                // A facility whose ID clashes with an existing junction, reservoir or tank is left
                // out entirely, and its pump or valve never reaches the model.
                if (ids.Contains(facility.Id))
                {
                    result.Warnings.Add(facility.Id + ": a node with the same ID already exists; the facility was skipped.");
                    continue;
                }
                Junction facilityJunction = new Junction
                {
                    AssetId = facility.Id,
                    Description = "Converted from InfoWater " + (facility.Pump != null ? "pump " : "valve ") + facility.Id,
                    Elevation = facility.Elevation,
                    X = facility.X,
                    Y = facility.Y,
                    Active = true
                };
                model.Junctions.Add(facilityJunction);
                ids.Add(facilityJunction.AssetId);
                facilityNodeIds.Add(facilityJunction.AssetId);
                // The geometry map is updated so that FullPath can locate the new facility
                // junction when it trims pipes.
                nodeGeometry[facilityJunction.AssetId] = new NodeGeometry(facilityJunction.X, facilityJunction.Y, facilityJunction.Elevation);
            }

            HashSet<String> reservoirIds = new HashSet<String>(model.Reservoirs.Select(p => p.AssetId), StringComparer.OrdinalIgnoreCase);
            foreach (FacilityNode facility in result.Facilities.Where(p => facilityNodeIds.Contains(p.Id)))
            {
                // Upstream pipes are the ones that end at the facility. Sorting them by ID makes
                // the choice repeatable when there are several.
                List<Pipe> upstreamPipes = model.Pipes
                    .Where(p => Same(p.ToNodeId, facility.Id))
                    .OrderBy(p => p.AssetId, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                if (upstreamPipes.Count == 0)
                {
                    // Without an upstream pipe, the pump or valve object is not added to the
                    // model, so any control on it is dropped later.
                    result.Warnings.Add(facility.Id + ": no upstream pipe was found; only the facility junction was imported.");
                    continue;
                }
                // A pump prefers a pipe that comes from a reservoir. Otherwise, and always for
                // valves, the first pipe by ID is used.
                Pipe chosen = facility.Pump != null
                    ? upstreamPipes.FirstOrDefault(p => reservoirIds.Contains(p.FromNodeId)) ?? upstreamPipes[0]
                    : upstreamPipes[0];
                // Collapse case, for example a pump with a 6-long upstream pipe from R1: the pump
                // link runs from R1 to the pump junction with the pipe's vertices, and the pipe is
                // removed.
                if (chosen.Length < ShortConnectorLength && facility.Valve == null)
                {
                    AddFacilityLink(model, facility, chosen.FromNodeId, facility.Id,
                        chosen.Points == null ? new List<Vertix>() : ClonePoints(chosen.Points));
                    model.Pipes.Remove(chosen);
                    // Recording the absorbed pipe lets saved selections that name it be redirected
                    // to the pump.
                    result.ConvertedPipeOwners[chosen.AssetId] = facility.Id;
                    result.CollapsedFacilities++;
                }
                else
                {
                    Double trimDistance;
                    // The junction must be placed before the pipe is trimmed, because both steps
                    // compute the path from the pipe's original end nodes.
                    Junction upstreamJunction = CreateUpstreamFacilityJunction(facility, chosen, nodeGeometry, ids, out trimDistance);
                    TrimPipeAtFacility(chosen, facility.Id, upstreamJunction, nodeGeometry, trimDistance);
                    model.Junctions.Add(upstreamJunction);
                    ids.Add(upstreamJunction.AssetId);
                    nodeGeometry[upstreamJunction.AssetId] = new NodeGeometry(upstreamJunction.X, upstreamJunction.Y, upstreamJunction.Elevation);
                    // Split case: the pipe now ends at the inserted junction, and a link with no
                    // vertices runs from there to the facility junction.
                    AddFacilityLink(model, facility, upstreamJunction.AssetId, facility.Id, new List<Vertix>());
                    result.SplitFacilities++;
                }
            }
        }

        /// <summary>
        /// Places the inserted junction on the pipe, measured from the facility end. The distance
        /// is 2 units, or half the pipe when it is shorter: for a 1.5-long path the offset is 0.75.
        /// A zero-length path puts the junction on the facility itself. The elevation is the
        /// facility's, not an interpolated Z.
        /// </summary>
        private static Junction CreateUpstreamFacilityJunction(FacilityNode facility, Pipe pipe,
            Dictionary<String, NodeGeometry> nodeGeometry, HashSet<String> nodeIds, out Double trimDistance)
        {
            List<Vertix> path = FullPath(pipe, nodeGeometry);
            // The path is oriented so that distance is measured from the facility end. For an
            // upstream pipe, whose To node is the facility, this means reversing it.
            if (!Same(pipe.FromNodeId, facility.Id)) path.Reverse();
            Double length = PolylineLength(path);
            trimDistance = length >= 2d ? 2d : (length / 2d);
            Vertix location = length > 0d
                ? PointAtDistance(path, trimDistance)
                : new Vertix(facility.X, facility.Y, facility.Elevation);
            return new Junction
            {
                AssetId = UniqueId(facility.Id + "_UPSTREAM", nodeIds),
                Description = "Inserted upstream of InfoWater " + (facility.Pump != null ? "pump " : "valve ") + facility.Id,
                Elevation = facility.Elevation,
                X = location.X,
                Y = location.Y,
                Active = true
            };
        }

        /// <summary>
        /// Cuts trimDistance off the facility end of the pipe and moves that end to the inserted
        /// junction. The path is sliced from the facility side and, when it was reversed, turned
        /// back, so the pipe keeps its original direction.
        /// </summary>
        private static void TrimPipeAtFacility(Pipe pipe, String facilityId, Junction junction,
            Dictionary<String, NodeGeometry> nodeGeometry, Double trimDistance)
        {
            List<Vertix> path = FullPath(pipe, nodeGeometry);
            Boolean sourceNearFacility = Same(pipe.FromNodeId, facilityId);
            if (!sourceNearFacility) path.Reverse();
            List<Vertix> retained = SliceFromDistance(path, trimDistance);
            if (!sourceNearFacility) retained.Reverse();

            if (sourceNearFacility) pipe.FromNodeId = junction.AssetId; else pipe.ToNodeId = junction.AssetId;
            // The retained path starts with the cut point and ends at the far node. Only the
            // vertices between them are kept as the pipe's points.
            pipe.Points = retained.Skip(1).Take(Math.Max(0, retained.Count - 2)).Select(ClonePoint).ToList();
            // The stored Length attribute, not the geometric length, is reduced, with a floor of
            // 0.01. For example, 25 becomes 23 and 1.5 becomes 0.01.
            pipe.Length = Math.Max(0.01f, pipe.Length - (Single)trimDistance);
        }

        /// <summary>
        /// Sets the end nodes and points on the facility's own Pump or Valve object and adds it to
        /// the model. When Pump is null, the Valve is assumed to be set.
        /// </summary>
        private static void AddFacilityLink(WaterModelInfo model, FacilityNode facility,
            String from, String to, List<Vertix> points)
        {
            if (facility.Pump != null)
            {
                facility.Pump.FromNodeId = from;
                facility.Pump.ToNodeId = to;
                facility.Pump.Points = points;
                model.Pumps.Add(facility.Pump);
            }
            else
            {
                facility.Valve.FromNodeId = from;
                facility.Valve.ToNodeId = to;
                facility.Valve.Points = points;
                model.Valves.Add(facility.Valve);
            }
        }

        /// <summary>
        /// Initial statuses come from the selected control set: LKSTATUS rows for pipes and
        /// NDSTATUS rows for pumps and valves. A status of 0 closes the element.
        /// </summary>
        private static void ApplyInitialStatus(WaterModelInfo model, String directory,
            List<FacilityNode> facilities, String controlSet)
        {
            Dictionary<String, DataRow> pipeStatus = RowsById(ReadSetTable(directory, "Control", controlSet, "LKSTATUS.DBF"));
            Dictionary<String, DataRow> facilityStatus = RowsById(ReadSetTable(directory, "Control", controlSet, "NDSTATUS.DBF"));

            foreach (Pipe pipe in model.Pipes)
            {
                DataRow row;
                if (pipeStatus.TryGetValue(pipe.AssetId, out row))
                    pipe.InitialStatus = Integer(row, "STATUS") == 0 ? LinkStatus.CLOSED : LinkStatus.OPEN;
            }

            foreach (FacilityNode facility in facilities)
            {
                DataRow row;
                if (!facilityStatus.TryGetValue(facility.Id, out row)) continue;
                int status = Integer(row, "STATUS");
                if (facility.Pump != null)
                {
                    facility.Pump.InitialStatus = status == 0 ? LinkStatus.CLOSED : LinkStatus.OPEN;
                    // Status 2 keeps the pump open and also takes SETTING as its speed.
                    if (status == 2) facility.Pump.SpeedSetting = Number(row, "SETTING");
                }
                if (facility.Valve != null)
                {
                    // Valves read 0 as CLOSED, 1 as OPEN and any other value as ACTIVE. Only
                    // status 2 also copies SETTING.
                    facility.Valve.InitialStatus = status == 0
                        ? ValveStatus.CLOSED
                        : (status == 1 ? ValveStatus.OPEN : ValveStatus.ACTIVE);
                    if (status == 2) facility.Valve.InitialSetting = Number(row, "SETTING");
                }
            }
        }

        /// <summary>
        /// Pipe controls are added first and facility controls second, so the Controls list keeps
        /// that grouping. Two further control tables are only counted for a warning.
        /// </summary>
        private static void ReadSimpleControls(WaterModelInfo model, String directory,
            WaterImportResult result, String controlSet)
        {
            AddSimpleControls(model, result, ReadSetTable(directory, "Control", controlSet, "LKCTRL.DBF"), false);
            AddSimpleControls(model, result, ReadSetTable(directory, "Control", controlSet, "NDCTRL.DBF"), true);
            WarnUnsupportedControlTable(directory, controlSet, "RMVALVE.DBF", result);
            WarnUnsupportedControlTable(directory, controlSet, "EMVALVE.DBF", result);
        }

        private static void WarnUnsupportedControlTable(String directory, String controlSet,
            String tableName, WaterImportResult result)
        {
            // The count comes from the selected control set or the root table, and a missing table
            // counts as zero.
            int rowCount = ReadSetTable(directory, "Control", controlSet, tableName).Rows.Count;
            if (rowCount > 0)
                result.Warnings.Add(tableName + ": " + rowCount + " InfoWater control record(s) were skipped because this control type is not supported.");
        }

        /// <summary>
        /// Turns simple-control rows into Control objects. When facilityControls is set, rows may
        /// target only pumps and valves; otherwise only pipes. Disabled rows, rows without an ID
        /// and rows for an unknown link are skipped without a warning.
        /// </summary>
        private static void AddSimpleControls(WaterModelInfo model, WaterImportResult result,
            DataTable table, Boolean facilityControls)
        {
            HashSet<String> availableLinks = new HashSet<String>(
                facilityControls
                    ? (IEnumerable<String>)model.Pumps.Select(p => p.AssetId)
                        .Concat(model.Valves.Select(p => p.AssetId))
                    : model.Pipes.Select(p => p.AssetId),
                StringComparer.OrdinalIgnoreCase);
            HashSet<String> availableNodes = new HashSet<String>(
                model.Junctions.Select(p => p.AssetId)
                    .Concat(model.Tanks.Select(p => p.AssetId))
                    .Concat(model.Reservoirs.Select(p => p.AssetId)),
                StringComparer.OrdinalIgnoreCase);

            // Sorting by link ID and then SEQ keeps each link's controls in source sequence.
            foreach (DataRow row in table.AsEnumerable().OrderBy(r => Text(r, "ID"), StringComparer.OrdinalIgnoreCase).ThenBy(r => Integer(r, "SEQ")))
            {
                String linkId = Text(row, "ID");
                Boolean disabled = Boolean(row, "DISABLED");
                if (disabled || String.IsNullOrWhiteSpace(linkId) || !availableLinks.Contains(linkId)) continue;

                int method = Integer(row, "METHOD");
                CyneTra.Core.Water.Control control = new CyneTra.Core.Water.Control
                {
                    AssetId = linkId,
                    Enable = true,
                    Setting = ControlSetting(row),
                    Comments = ""
                };

                if (method == 0)
                {
                    // The control time is stored in hours and converted to seconds; for example,
                    // 2.5 becomes 9000.
                    control.ControlType = ControlType.TIME;
                    control.Time = (int)Math.Round(NumberDouble(row, "CTRL_TIME") * 3600d);
                }
                else if (method == 1)
                {
                    // Node controls compare a node value against CTRL_VAL. CONTEXT 0 makes the
                    // control LOW_NODE; any other value makes it HIGH_NODE.
                    control.ControlType = Integer(row, "CONTEXT") == 0 ? ControlType.LOW_NODE : ControlType.HIGH_NODE;
                    control.NodeId = Text(row, "CTRL_ID");
                    if (!String.IsNullOrEmpty(control.NodeId)) control.NodeId = control.NodeId.ToUpper();
                    control.NodeSetting = Number(row, "CTRL_VAL");
                    // The node must exist among junctions, tanks and reservoirs, and the lookup
                    // ignores case; otherwise the row is warned about and skipped.
                    if (String.IsNullOrWhiteSpace(control.NodeId) ||
                        !availableNodes.Contains(control.NodeId))
                    {
                        result.Warnings.Add(linkId + ": InfoWater simple control " + Integer(row, "SEQ") +
                                            " references missing node '" + control.NodeId + "' and was skipped.");
                        continue;
                    }
                }
                else if (method == 4)
                {
                    control.ControlType = ControlType.CLOCK_TIME;
                    int clock;
                    // Clock controls are stored as seconds after midnight and must parse into the
                    // range 0 to 86399.
                    if (!TryParseClockTime(Text(row, "CTRL_CLOCK"), Integer(row, "CLOCK_FMT"), out clock))
                    {
                        result.Warnings.Add(linkId + ": InfoWater clock control " + Integer(row, "SEQ") + " has an invalid time and was skipped.");
                        continue;
                    }
                    control.Time = clock;
                }
                else
                {
                    // Any method other than 0, 1 or 4 is skipped with a warning.
                    result.Warnings.Add(linkId + ": InfoWater simple control method " + method +
                                        " is not supported and was skipped.");
                    continue;
                }
                model.Controls.Add(control);
            }
        }

        /// <summary>
        /// STATUS 0 and 1 become settings 0 and 1; any other status uses the numeric SETTING
        /// column.
        /// </summary>
        private static Single ControlSetting(DataRow row)
        {
            switch (Integer(row, "STATUS"))
            {
                case 0:
                    return 0f;
                case 1:
                    return 1f;
                default:
                    return Number(row, "SETTING");
            }
        }

        /// <summary>
        /// Accepts either a TimeSpan such as "6:30" or decimal hours such as "6.5". Format 1 turns
        /// hour 12 into hour 0, and format 2 adds 12 hours when the hour is below 12: "3:30" with
        /// format 2 gives 15:30, or 55800 seconds. Results at or beyond one day, such as "25", are
        /// rejected.
        /// </summary>
        private static Boolean TryParseClockTime(String value, int format, out int seconds)
        {
            seconds = 0;
            TimeSpan time;
            if (value.Contains(":"))
            {
                if (!TimeSpan.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out time)) return false;
            }
            else
            {
                Double hours;
                if (Double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out hours))
                    time = TimeSpan.FromHours(hours);
                else
                    return false;
            }
            if (format == 1 && time.Hours == 12) time -= TimeSpan.FromHours(12);
            if (format == 2 && time.Hours < 12) time += TimeSpan.FromHours(12);
            seconds = (int)time.TotalSeconds;
            return seconds >= 0 && seconds < 86400;
        }

        /// <summary>
        /// Copies variable-speed settings onto pumps that already exist in the model. Rows for
        /// other IDs are skipped.
        /// </summary>
        private static void ReadVariableSpeedPumps(WaterModelInfo model, String directory,
            WaterImportResult result, String controlSet)
        {
            Dictionary<String, Pump> pumps = model.GetPumpDictionary();
            foreach (DataRow row in ReadSetTable(directory, "Control", controlSet, "VSP.DBF").Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrEmpty(id) || !pumps.ContainsKey(id)) continue;
                Pump pump = pumps[id];
                if (pump == null)
                {
                    continue;
                }
                // Both flags are reset first so that one row fully defines the pump's mode.
                pump.FixedFlowPump = false;
                pump.FixedPressurePump = false;
                int control = Integer(row, "CONTROL");
                String targetNode = Text(row, "CTRL_ELM");
                // CONTROL 3 stores a target flow and its pattern, and a warning is always added.
                if (control == 3)
                {
                    pump.FixedFlowPump = true;
                    pump.TargetFlow = Number(row, "CTRL_VALUE");
                    pump.FlowPattern = Text(row, "CTRL_PATN");
                    result.Warnings.Add(id + ": flow-controlled InfoWater VSP data was retained as fixed-flow data; AquaTwin does not currently emit it in [VSPUMPS].");
                }
                else
                {
                    // Only CONTROL values 1 and 2 set the fixed-pressure flag, but the target
                    // node, the value, the speed limits and the parallel count are copied for
                    // every value other than 3.
                    pump.FixedPressurePump = control == 1 || control == 2;
                    pump.TargetNode = targetNode;
                    pump.TargetPressure = Number(row, "CTRL_VALUE");
                    pump.MaxSpeed = Number(row, "MAX_SPEED");
                    pump.MinSpeed = Number(row, "MIN_SPEED");
                    pump.Parallel = Integer(row, "PARALLEL");
                }
            }
        }

        /// <summary>
        /// Rebuilds the rule text from the selected logic set. Clause rows are grouped by rule ID,
        /// ignoring case, and ordered by SEQ. Rules are written in ERULE.DBF row order as "RULE
        /// id", one line per clause, an optional PRIORITY line and a blank line.
        /// </summary>
        private static void ReadLogicControls(WaterModelInfo model, String directory,
            WaterImportResult result, String logicSet)
        {
            DataTable rules = ReadSetTable(directory, "Logic", logicSet, "ERULE.DBF");
            DataTable data = ReadSetTable(directory, "Logic", logicSet, "ERUDATA.DBF");
            var clauses = data.AsEnumerable()
                .GroupBy(r => Text(r, "ID"), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.OrderBy(r => Integer(r, "SEQ")).ToList(), StringComparer.OrdinalIgnoreCase);
            StringBuilder text = new StringBuilder();

            foreach (DataRow rule in rules.Rows)
            {
                String id = Text(rule, "ID");
                List<DataRow> clauseRows;
                // A rule that has no clauses, or that has any disabled clause, is dropped without
                // a warning.
                if (!clauses.TryGetValue(id, out clauseRows) || clauseRows.Count == 0 || clauseRows.Any(r => Boolean(r, "DISABLED")))
                    continue;

                List<String> statements = new List<String>();
                Boolean supported = true;
                foreach (DataRow clause in clauseRows)
                {
                    String statement = BuildLogicStatement(model, clause);
                    if (String.IsNullOrWhiteSpace(statement))
                    {
                        supported = false;
                        break;
                    }
                    statements.Add(statement);
                }
                if (!supported)
                {
                    result.Warnings.Add(id + ": an unsupported InfoWater rule clause was encountered; the complete rule was skipped.");
                    continue;
                }

                text.AppendLine("RULE " + id);
                foreach (String statement in statements) text.AppendLine(statement);
                Double priority = NumberDouble(rule, "PRIORITY");
                if (priority > 0d) text.AppendLine("PRIORITY " + FormatNumber(priority));
                text.AppendLine();
            }
            // The previous rule text is replaced, not appended to.
            model.RuleBasedControls = text.ToString();
        }

        /// <summary>
        /// Translates one clause row into tab-separated rule text. For example, KEYWORD 0, OBJECT 2
        /// for tank T1, VAR_TYPE 3, OPERATOR 2 and VALUE 5.5 give "IF, TANK, T1, LEVEL, &lt;, 5.5"
        /// joined by tabs. An empty string tells the caller that the clause is unsupported.
        /// </summary>
        private static String BuildLogicStatement(WaterModelInfo model, DataRow row)
        {
            String keyword;
            switch (Integer(row, "KEYWORD"))
            {
                case 0: keyword = "IF"; break;
                case 1: keyword = "AND"; break;
                case 2: keyword = "OR"; break;
                case 3: keyword = "THEN"; break;
                case 4: keyword = "ELSE"; break;
                // Codes 1 and 5 both produce AND.
                case 5: keyword = "AND"; break;
                default: keyword = String.Empty; break;
            }
            String objectId = Text(row, "OBJECT_ID");
            String objectType;
            switch (Integer(row, "OBJECT"))
            {
                case 2:
                    // A node object is typed by looking up the model: a tank or reservoir ID wins,
                    // and any other ID, even an unknown one, is written as JUNCTION.
                    objectType = model.Tanks.Any(p => Same(p.AssetId, objectId)) ? "TANK"
                        : (model.Reservoirs.Any(p => Same(p.AssetId, objectId)) ? "RESERVOIR" : "JUNCTION");
                    break;
                case 3: objectType = "PIPE"; break;
                case 4: objectType = "PUMP"; break;
                case 5: objectType = "VALVE"; break;
                default: objectType = String.Empty; break;
            }

            String variable;
            switch (Integer(row, "VAR_TYPE"))
            {
                case 1: variable = "HEAD"; break;
                case 3: variable = "LEVEL"; break;
                case 7: variable = "STATUS"; break;
                case 8: variable = "SETTING"; break;
                default: variable = String.Empty; break;
            }

            String op;
            switch (Integer(row, "OPERATOR"))
            {
                case 2: op = "<"; break;
                case 3: op = ">"; break;
                case 4: op = "<="; break;
                case 5: op = ">="; break;
                case 6: op = "IS"; break;
                default: op = String.Empty; break;
            }

            // Any code outside the mapped values empties the statement, so the caller skips the
            // rule.
            if (String.IsNullOrEmpty(keyword) || String.IsNullOrEmpty(objectType) || String.IsNullOrEmpty(variable) || String.IsNullOrEmpty(op))
                return String.Empty;
            // A STATUS clause writes CLOSED for status 0 and OPEN otherwise; every other variable
            // writes the formatted VALUE.
            String value = variable == "STATUS"
                ? (Integer(row, "STATUS") == 0 ? "CLOSED" : "OPEN")
                : FormatNumber(NumberDouble(row, "VALUE"));
            return keyword + "\t" + objectType + "\t" + objectId + "\t" + variable + "\t" + op + "\t" + value;
        }

        /// <summary>
        /// Invariant culture, up to nine decimals and no trailing zeros: 2.50 gives "2.5" and 3.0
        /// gives "3".
        /// </summary>
        private static String FormatNumber(Double value)
        {
            return value.ToString("0.#########", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Pattern headers are read first, then the factors from PATNDATA are appended to their
        /// pattern in SEQ order. Factor rows whose ID has no header are ignored.
        /// </summary>
        private static void ReadPatterns(WaterModelInfo model, String directory, String patternSet)
        {
            foreach (DataRow row in ReadSetTable(directory, "Pattern", patternSet, "PATTERN.DBF").Rows)
            {
                String id = Text(row, "ID");
                if (!String.IsNullOrWhiteSpace(id)) model.Patterns.Add(new Pattern { ID = id, Description = Text(row, "DESCRIPT") });
            }
            // ToDictionary throws on two pattern IDs that differ only in case, and the caller's
            // catch then ends the import.
            Dictionary<String, Pattern> byId = model.Patterns.ToDictionary(p => p.ID, StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in ReadSetTable(directory, "Pattern", patternSet, "PATNDATA.DBF").AsEnumerable().OrderBy(r => Text(r, "ID")).ThenBy(r => Integer(r, "SEQ")))
            {
                Pattern pattern;
                if (byId.TryGetValue(Text(row, "ID"), out pattern)) pattern.AddPoint(Number(row, "FACTOR"));
            }
        }

        /// <summary>
        /// Reads curve headers and their points from the selected curve set. Points may arrive in
        /// any order, because every curve is sorted once all points are added.
        /// </summary>
        private static void ReadCurves(WaterModelInfo model, String directory, String curveSet)
        {
            foreach (DataRow row in ReadSetTable(directory, "Curve", curveSet, "CURVE.DBF").Rows)
            {
                String id = Text(row, "ID");
                // Source types 101 to 105 become pump curves, type 1 becomes a volume curve and
                // every other type a valve curve.
                if (!String.IsNullOrWhiteSpace(id)) model.Curves.Add(new Curve { ID = id, Description = Text(row, "DESCRIPT"), Type = MapCurveType(Integer(row, "TYPE")) });
            }
            Dictionary<String, Curve> byId = model.Curves.ToDictionary(p => p.ID, StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in ReadSetTable(directory, "Curve", curveSet, "CUVDATA.DBF").Rows)
            {
                Curve curve;
                if (byId.TryGetValue(Text(row, "ID"), out curve)) curve.AddPoint(Number(row, "X"), Number(row, "Y"));
            }

            if (model.Curves != null)
            {
                foreach (Curve curve in model.Curves)
                {
                    curve.SortPoints();
                }
            }
        }

        /// <summary>
        /// Uses the RUNOPT.DBF row whose ID matches the set name. Failing that, it uses the "BASE"
        /// row, then the first row. Without the table, the model keeps its default options.
        /// </summary>
        private static void ReadRunOptions(WaterModelInfo model, String directory, String runOptionSet)
        {
            DataTable options = ReadOptionalTable(directory, "RUNOPT.DBF");
            DataRow row = options.Rows.Cast<DataRow>().FirstOrDefault(r => Same(Text(r, "ID"), runOptionSet));
            if (row == null) row = options.Rows.Cast<DataRow>().FirstOrDefault(r => Same(Text(r, "ID"), "BASE")) ?? options.Rows.Cast<DataRow>().FirstOrDefault();
            if (row == null) return;

            int flowUnit = Integer(row, "FLOW_UNIT");
            // An unknown flow unit code leaves the current unit unchanged. The other options are
            // copied as read, and a missing column gives 0.
            if (Enum.IsDefined(typeof(FlowUnit), flowUnit)) model.OptionHydraulic.FlowUnit = (FlowUnit)flowUnit;
            model.OptionHydraulic.MaxTrials = Integer(row, "TRIAL");
            model.OptionHydraulic.Accuracy = Number(row, "ACCURACY");
            model.OptionHydraulic.DemandMultiplier = Number(row, "DMD_FACTOR");
        }

        /// <summary>
        /// Applies the simulation times from the TIME.DBF row chosen for the set. A blank set name
        /// means "BASE". When the named row is missing, it falls back to the "BASE" row or the
        /// first row and adds a warning naming the row used.
        /// </summary>
        private static void ReadTimes(WaterModelInfo model, String directory, WaterImportResult result, String timeSet)
        {
            DataTable times = ReadOptionalTable(directory, "TIME.DBF");
            if (times.Rows.Count == 0) return;
            String effectiveSet = ValueOrBase(timeSet);
            DataRow row = times.Rows.Cast<DataRow>().FirstOrDefault(r => Same(Text(r, "ID"), effectiveSet));
            if (row == null)
            {
                row = times.Rows.Cast<DataRow>().FirstOrDefault(r => Same(Text(r, "ID"), "BASE")) ?? times.Rows.Cast<DataRow>().FirstOrDefault();
                result.Warnings.Add("Simulation time set '" + effectiveSet + "' was not found; '" + Text(row, "ID") + "' was used instead.");
            }
            OptionTime option = model.OptionTime;
            // A steady-state row sets the total duration to 0.
            option.SetTotalDuration(Boolean(row, "STEADY") ? 0 : TimeSeconds(row, "DUR", "DUR_UNIT"));
            // Time steps are applied only when positive, so a blank or zero step keeps the model's
            // default.
            SetPositiveTime(row, "HYSP", "HYSP_UNIT", option.SetHydraulicTimeStep);
            SetPositiveTime(row, "QASP", "QASP_UNIT", option.SetQualTimeStep);
            SetPositiveTime(row, "PNSP", "PNSP_UNIT", option.SetPatternTimeStep);
            // Start times are applied even when 0.
            option.SetPatternStartTime(TimeSeconds(row, "PNST", "PNST_UNIT"));
            SetPositiveTime(row, "RPSP", "RPSP_UNIT", option.SetReportTimeStep);
            option.SetReportStartTime(TimeSeconds(row, "RPST", "RPST_UNIT"));
            SetPositiveTime(row, "RUSP", "RUSP_UNIT", option.SetRuleTimeStep);
            // The start clock is wrapped to one day; 90000 seconds becomes 3600.
            option.SetStartClockTime(TimeSeconds(row, "RUNST", "RUNST_UNIT") % 86400);
        }

        /// <summary>
        /// Calls the setter only for a positive number of seconds.
        /// </summary>
        private static void SetPositiveTime(DataRow row, String valueColumn, String unitColumn, Action<int> setter)
        {
            int seconds = TimeSeconds(row, valueColumn, unitColumn);
            if (seconds > 0) setter(seconds);
        }

        /// <summary>
        /// Converts a value and its unit code to whole seconds. Unit 4 first tries a TimeSpan
        /// parse. Otherwise the text is parsed as a number, invariant culture first and then
        /// current culture, and multiplied by 1 for unit 0, 60 for unit 1, 86400 for unit 3 and
        /// 3600 for any other code: "1.5" with unit 1 gives 90 and with unit 2 gives 5400. Blank or
        /// unparsable text gives 0.
        /// </summary>
        private static int TimeSeconds(DataRow row, String valueColumn, String unitColumn)
        {
            String raw = Text(row, valueColumn);
            if (String.IsNullOrWhiteSpace(raw)) return 0;
            int unit = Integer(row, unitColumn);
            TimeSpan clock;
            if (unit == 4 && TimeSpan.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture, out clock))
            {
                return ClampSeconds(clock.TotalSeconds);
            }
            double value;
            if (!Double.TryParse(raw, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)
                && !Double.TryParse(raw, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value))
            {
                return 0;
            }
            double multiplier = unit == 0 ? 1d : (unit == 1 ? 60d : (unit == 3 ? 86400d : 3600d));
            return ClampSeconds(value * multiplier);
        }

        /// <summary>
        /// Zero or negative values give 0 and values at or above Int32.MaxValue saturate.
        /// Math.Round uses banker's rounding, so 2.5 seconds becomes 2.
        /// </summary>
        private static int ClampSeconds(double seconds)
        {
            if (seconds <= 0d) return 0;
            if (seconds >= Int32.MaxValue) return Int32.MaxValue;
            return (int)Math.Round(seconds);
        }

        /// <summary>
        /// NODE.DBF is required. For duplicate IDs that differ only in case, the last row wins.
        /// </summary>
        private static Dictionary<String, NodeGeometry> ReadNodeGeometry(String directory)
        {
            Dictionary<String, NodeGeometry> coordinates = new Dictionary<String, NodeGeometry>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in ReadTable(directory, "NODE.DBF").Rows)
            {
                String id = Text(row, "ID");
                if (!String.IsNullOrWhiteSpace(id)) coordinates[id] = new NodeGeometry(NumberDouble(row, "X"), NumberDouble(row, "Y"), NumberDouble(row, "Z"));
            }
            return coordinates;
        }

        /// <summary>
        /// Builds each link's intermediate vertices from the optional VERTEX.DBF, grouped by link
        /// ID ignoring case and ordered by SEQ. Z is carried but ignored by the distance math.
        /// </summary>
        private static Dictionary<String, List<Vertix>> ReadLinkVertices(String directory)
        {
            Dictionary<String, List<Vertix>> vertices = new Dictionary<String, List<Vertix>>(StringComparer.OrdinalIgnoreCase);
            DataTable table = ReadOptionalTable(directory, "VERTEX.DBF");
            foreach (var group in table.AsEnumerable().GroupBy(r => Text(r, "ID"), StringComparer.OrdinalIgnoreCase))
                vertices[group.Key] = group.OrderBy(r => Integer(r, "SEQ")).Select(r => new Vertix(NumberDouble(r, "X"), NumberDouble(r, "Y"), NumberDouble(r, "Z"))).ToList();
            return vertices;
        }

        /// <summary>
        /// Adds a warning for every link with an end node that is not a junction, reservoir or
        /// tank. It also adds one warning per node touched by more than one valve end; for example,
        /// V1 from A to B and V2 from B to C give "Valves V1, V2 share endpoint 'B'".
        /// </summary>
        private static void ValidateModel(WaterModelInfo model, WaterImportResult result)
        {
            HashSet<String> nodeIds = new HashSet<String>(model.Junctions.Select(p => p.AssetId)
                .Concat(model.Reservoirs.Select(p => p.AssetId)).Concat(model.Tanks.Select(p => p.AssetId)),
                StringComparer.OrdinalIgnoreCase);
            foreach (ILink link in ((IEnumerable<ILink>)model.Pipes).Concat(model.Pumps).Concat(model.Valves))
            {
                if (!nodeIds.Contains(link.FromNodeId) || !nodeIds.Contains(link.ToNodeId))
                    result.Warnings.Add(link.AssetId + ": endpoint '" + link.FromNodeId + "' or '" + link.ToNodeId + "' is missing.");
            }
            foreach (var group in model.Valves.SelectMany(p => new[] { new KeyValuePair<String, Valve>(p.FromNodeId, p), new KeyValuePair<String, Valve>(p.ToNodeId, p) })
                     .GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase).Where(p => p.Count() > 1))
            {
                result.Warnings.Add("Valves " + String.Join(", ", group.Select(p => p.Value.AssetId)) + " share endpoint '" + group.Key + "'.");
            }
        }

        /// <summary>
        /// Builds and saves one model per SCENARIO.DBF row and returns the result for the scenario
        /// that Project.ini names as active. When the table is empty or missing, a single model is
        /// built and saved under the root selection's ID.
        /// </summary>
        private static WaterImportResult ImportScenarios(String directory, List<ScenarioInfo> scenarios)
        {
            // Project.ini supplies only the active scenario ID, so the root selection reads every
            // table from the database root.
            ProjectSelection rootSelection = ReadProjectSelection(directory);
            DataTable raw = ReadOptionalTable(directory, "SCENARIO.DBF");
            if (raw.Rows.Count == 0)
            {
                WaterImportResult single = BuildModel(directory, rootSelection);
                ScenarioInfo baseScenario = GetOrCreateScenario(scenarios, rootSelection.ScenarioId, String.Empty, String.Empty);
                SaveScenario(baseScenario, single.Model);
                single.ImportedScenarioCount = 1;
                return single;
            }

            WaterImportResult activeResult = null;
            int imported = 0;
            foreach (DataRow row in raw.Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;
                // The source ID BASE, in any case, is renamed "Base", both as a scenario name and
                // as a parent.
                String scenarioName = Same(id, "BASE") ? "Base" : id;
                String parentId = Text(row, "PARENT");
                if (Same(parentId, "BASE")) parentId = "Base";
                String queryName = "";
                // Only facility type 2 links the scenario to a query set, which the saved scenario
                // then applies.
                if (Integer(row, "FAC_TYPE") == 2) queryName = Text(row, "QUERY_SET");
                // The active scenario uses the root selection and the root tables. Every other
                // scenario uses the set names from its own row.
                ProjectSelection selection = Same(id, rootSelection.ScenarioId)
                    ? rootSelection
                    : ProjectSelection.FromScenarioRow(row, id);
                selection.ScenarioId = scenarioName;
                WaterImportResult model = BuildModel(directory, selection);
                // Active-element lists are read from the database root for the active scenario,
                // and from Scenario/<id> for the others.
                ApplyActiveAssets(model, directory, id, Same(id, rootSelection.ScenarioId));
                ScenarioInfo scenario = GetOrCreateScenario(scenarios, scenarioName, parentId, Text(row, "DESCRIPT"));
                if (!String.IsNullOrEmpty(queryName))
                {
                    scenario.ApplyQuery = true;
                    scenario.QueryID = queryName;
                    scenario.QueryIncludeControlLink = true;
                }
                SaveScenario(scenario, model.Model);
                imported++;
                // The comparison ignores case, so a root ID of "BASE" still matches the row after
                // it was renamed to "Base".
                if (Same(id, rootSelection.ScenarioId)) activeResult = model;
            }
            // When the active scenario has no row of its own, it is built again from the root
            // selection and saved as an extra scenario, which is included in the count.
            if (activeResult == null)
            {
                rootSelection.ScenarioId = Same(rootSelection.ScenarioId, "BASE") ? "Base" : rootSelection.ScenarioId;
                activeResult = BuildModel(directory, rootSelection);
                ScenarioInfo scenario = GetOrCreateScenario(scenarios, rootSelection.ScenarioId, String.Empty, String.Empty);
                SaveScenario(scenario, activeResult.Model);
                imported++;
            }
            activeResult.ImportedScenarioCount = imported;
            return activeResult;
        }

        /// <summary>
        /// Finds a scenario by name, ignoring case, or appends a new one. Name, parent and comment
        /// are overwritten in both cases, and the Base scenario always gets an empty comment.
        /// </summary>
        private static ScenarioInfo GetOrCreateScenario(List<ScenarioInfo> scenarios, String name, String parent, String description)
        {
            ScenarioInfo scenario = scenarios.FirstOrDefault(p => Same(p.Name, name));
            if (scenario == null)
            {
                scenario = new ScenarioInfo();
                scenarios.Add(scenario);
            }
            scenario.Name = name;
            scenario.Parenent = parent;
            scenario.Comment = Same(name, "Base") ? String.Empty : description;
            return scenario;
        }

        /// <summary>
        /// The model is written to the scenario's JSON run file when a path is returned, and it is
        /// saved as alternative data in every case.
        /// </summary>
        private static void SaveScenario(ScenarioInfo scenario, WaterModelInfo model)
        {
            String jsonFile = AssetService.GetInstance().GetModelRunPath(scenario.Name, true);
            if (!String.IsNullOrWhiteSpace(jsonFile)) model.SaveData(jsonFile);
            AssetService.GetInstance().SaveAlternativeModelData(scenario, model);
        }

        /// <summary>
        /// Marks elements inactive when they are absent from the scenario's ANODE and ALINK lists.
        /// Pumps and valves are checked against the node list because the source stores them as
        /// nodes. Controls that refer to an inactive link or node are then removed.
        /// </summary>
        private static void ApplyActiveAssets(WaterImportResult result, String directory,
            String sourceScenarioId, Boolean isActiveScenario)
        {
            String sourceDirectory = isActiveScenario
                ? directory
                : Path.Combine(directory, "Scenario", sourceScenarioId);
            HashSet<String> nodeIds = ReadIdSet(Path.Combine(sourceDirectory, "ANODE.DBF"));
            HashSet<String> linkIds = ReadIdSet(Path.Combine(sourceDirectory, "ALINK.DBF"));
            // When both lists are empty or missing, every element stays active and no controls are
            // removed.
            if (nodeIds.Count == 0 && linkIds.Count == 0) return;

            foreach (Junction junction in result.Model.Junctions)
            {
                junction.Active = nodeIds.Contains(junction.AssetId);
                if (!junction.Active)
                {
                    // Junctions created by conversion are not in the source lists. A name such as
                    // "P1_UPSTREAM" follows facility P1's membership, and a facility junction
                    // whose ID is not listed is active when any listed facility's link touches it.
                    FacilityNode owner = result.Facilities.FirstOrDefault(f =>
                        junction.AssetId.StartsWith(f.Id + "_", StringComparison.OrdinalIgnoreCase));
                    junction.Active = owner != null
                        ? nodeIds.Contains(owner.Id)
                        : result.Facilities.Any(f => nodeIds.Contains(f.Id) && FacilityUsesNode(f, junction.AssetId));
                }
            }
            foreach (Reservoir reservoir in result.Model.Reservoirs) reservoir.Active = nodeIds.Contains(reservoir.AssetId);
            foreach (Tank tank in result.Model.Tanks) tank.Active = nodeIds.Contains(tank.AssetId);
            foreach (Pipe pipe in result.Model.Pipes) pipe.Active = linkIds.Contains(pipe.AssetId);
            foreach (Pump pump in result.Model.Pumps) pump.Active = nodeIds.Contains(pump.AssetId);
            foreach (Valve valve in result.Model.Valves) valve.Active = nodeIds.Contains(valve.AssetId);

            HashSet<String> activeNodes = new HashSet<String>(
                result.Model.Junctions.Where(p => p.Active).Select(p => p.AssetId)
                .Concat(result.Model.Reservoirs.Where(p => p.Active).Select(p => p.AssetId))
                .Concat(result.Model.Tanks.Where(p => p.Active).Select(p => p.AssetId)),
                StringComparer.OrdinalIgnoreCase);
            HashSet<String> activeLinks = new HashSet<String>(
                result.Model.Pipes.Where(p => p.Active).Select(p => p.AssetId)
                .Concat(result.Model.Pumps.Where(p => p.Active).Select(p => p.AssetId))
                .Concat(result.Model.Valves.Where(p => p.Active).Select(p => p.AssetId)),
                StringComparer.OrdinalIgnoreCase);
            // Time controls have no node, so only their link is checked.
            result.Model.Controls.RemoveAll(c => !activeLinks.Contains(c.AssetId) ||
                                                 (!String.IsNullOrWhiteSpace(c.NodeId) && !activeNodes.Contains(c.NodeId)));
        }

        /// <summary>
        /// True when the facility's pump or valve link starts or ends at the node, ignoring case.
        /// For example, the From node of a collapsed pump is the upstream node of the absorbed
        /// pipe.
        /// </summary>
        private static Boolean FacilityUsesNode(FacilityNode facility, String nodeId)
        {
            ILink link = (ILink)facility.Pump ?? facility.Valve;
            return link != null && (Same(link.FromNodeId, nodeId) || Same(link.ToNodeId, nodeId));
        }

        /// <summary>
        /// Returns an empty set when the file is missing. Blank IDs are dropped and case is
        /// ignored.
        /// </summary>
        private static HashSet<String> ReadIdSet(String file)
        {
            HashSet<String> ids = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(file)) return ids;
            foreach (DataRow row in ReadTable(Path.GetDirectoryName(file), Path.GetFileName(file)).Rows)
            {
                String id = Text(row, "ID");
                if (!String.IsNullOrWhiteSpace(id)) ids.Add(id);
            }
            return ids;
        }
        /// <summary>
        /// Imports the extra columns of the six element tables into the matching info tables. Each
        /// returned map gives source column to destination field for its asset type, and an empty
        /// map means nothing was imported.
        /// </summary>
        private static Dictionary<WaterAssetType, Dictionary<String, String>> ImportInfoTables(String directory)
        {
            return new Dictionary<WaterAssetType, Dictionary<String, String>>
            {
                [WaterAssetType.JUNCTION] = ImportInfoTable(directory, "JUNCTION.DBF", WaterAssetType.JUNCTION),
                [WaterAssetType.TANK] = ImportInfoTable(directory, "TANK.DBF", WaterAssetType.TANK),
                [WaterAssetType.RESERVOIR] = ImportInfoTable(directory, "RES.DBF", WaterAssetType.RESERVOIR),
                [WaterAssetType.PUMP] = ImportInfoTable(directory, "PUMP.DBF", WaterAssetType.PUMP),
                [WaterAssetType.VALVE] = ImportInfoTable(directory, "VALVE.DBF", WaterAssetType.VALVE),
                [WaterAssetType.PIPE] = ImportInfoTable(directory, "PIPE.DBF", WaterAssetType.PIPE)
            };
        }

        /// <summary>
        /// Adds each source column except ID, DESCRIPT and ELEVATION as an info field, then copies
        /// every row's values under the element ID. A name that clashes with a property of the
        /// standard asset object gets the first numeric suffix from 2 that is not a source column,
        /// an earlier destination or an existing project field: "Diameter" becomes "Diameter2", or
        /// "Diameter3" when "Diameter2" is taken.
        /// </summary>
        private static Dictionary<String, String> ImportInfoTable(String directory, String tableName, WaterAssetType assetType)
        {
            Dictionary<String, String> fieldMappings = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            DataTable source = ReadOptionalTable(directory, tableName);
            // A missing or empty table returns no mapping, and no info fields are created.
            if (source.Rows.Count == 0) return fieldMappings;

            InfoTable info = ModelService.GetInstance().GetInfoTable((Int32)assetType);
            if (info == null) return fieldMappings;
            if (info.TableInfo == null) info.TableInfo = new TableInfo();
            object standardAsset = ModelWrapper.GetNewAssetObject(true, (Int32)assetType);
            // Field names of the standard asset object, found by reflection. These are the names
            // that force a rename.
            var standardFields = new HashSet<String>(standardAsset?.GetType().GetProperties().Select(p => p.Name) ?? Enumerable.Empty<String>(), StringComparer.OrdinalIgnoreCase);
            // Holds every other source column name, so a generated name never takes the name of a
            // column that is still to come.
            var alreadyAdded = new HashSet<String>(source.Columns.Cast<DataColumn>()
                .Where(p => !Same(p.ColumnName, "ID") && !Same(p.ColumnName, "DESCRIPT") && !Same(p.ColumnName, "ELEVATION"))
                .Select(p => p.ColumnName), StringComparer.OrdinalIgnoreCase);
            var projectFields = new HashSet<String>(info.TableInfo.Fields?.Select(p => p.Name) ?? Enumerable.Empty<String>(), StringComparer.OrdinalIgnoreCase);
            var mappedFields = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn column in source.Columns)
            {
                if (Same(column.ColumnName, "ID") || Same(column.ColumnName, "DESCRIPT") ||
                    Same(column.ColumnName, "ELEVATION")) continue;
                String destinationName = column.ColumnName;
                if (standardFields.Contains(destinationName))
                {
                    int suffix = 2;
                    do
                    {
                        destinationName = column.ColumnName + suffix++;
                    } while (mappedFields.Contains(destinationName) || alreadyAdded.Contains(destinationName) || projectFields.Contains(destinationName));
                }
                else if (mappedFields.Contains(destinationName))
                {
                    int suffix = 2;
                    do
                    {
                        destinationName = column.ColumnName + suffix++;
                    } while (mappedFields.Contains(destinationName) || alreadyAdded.Contains(destinationName) || projectFields.Contains(destinationName));
                }
                mappedFields.Add(destinationName);
                fieldMappings[column.ColumnName] = destinationName;
                // A field that already exists in the project's info table is reused rather than
                // added again.
                if (info.TableInfo.Fields == null || !info.TableInfo.Fields.Any(p => Same(p.Name, destinationName)))
                    info.TableInfo.AddField(destinationName, column.DataType);
                projectFields.Add(destinationName);
            }
            if (info.ElmInfos == null) info.ElmInfos = new Dictionary<string, ElementInfo>();

            foreach (DataRow row in source.Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;
                ElementInfo element;
                // Existing element entries are kept and updated in place. Values of fields this
                // table does not supply are left untouched.
                if (!info.ElmInfos.TryGetValue(id, out element) || element == null)
                {
                    element = new ElementInfo();
                    info.ElmInfos[id] = element;
                }
                if (element.ElmInfo == null) element.ElmInfo = new Dictionary<string, object>();
                foreach (var mapping in fieldMappings)
                {
                    // Null cells are skipped, so they never overwrite an earlier value.
                    if (row[mapping.Key] == DBNull.Value) continue;
                    element.ElmInfo[mapping.Value] = row[mapping.Key];
                }
            }
            return fieldMappings;
        }
        /// <summary>
        /// Query sets are imported last because they accept only query names that the saved-query
        /// step has already stored.
        /// </summary>
        private static async Task ImportProjectSelectionsAndQueries(String directory, WaterImportResult result,
            Dictionary<WaterAssetType, Dictionary<String, String>> infoFieldMappings)
        {
            ImportSavedSelections(directory, result);
            await ImportSavedQueriesAsync(directory, result, infoFieldMappings);
            ImportQuerySets(directory, result);
            if (DocWinData.Instance != null) DocWinData.Instance.RefreshSavedSelectionsAndQueries();
        }

        /// <summary>
        /// Each table SELSET\&lt;name&gt;.DBF of the source project is one saved selection: its ID
        /// column lists node and link IDs. Members are resolved against the result's model (the
        /// imported one, or the loaded twin when only queries are imported), and the selection is
        /// saved under the project's Selection folder, replacing one of the same name.
        /// </summary>
        private static void ImportSavedSelections(String directory, WaterImportResult result)
        {
            String setDirectory = Path.Combine(directory, "SELSET");
            if (!Directory.Exists(setDirectory)) return;
            // IDs are looked up in the final model, after conversion, so pump and valve IDs are
            // links here.
            Dictionary<WaterAssetType, HashSet<String>> assets = FinalAssetIds(result.Model);
            // This order is also the priority: an ID found among junctions is never checked
            // against tanks or the later types.
            WaterAssetType[] allowedTypes = { WaterAssetType.JUNCTION, WaterAssetType.TANK, WaterAssetType.RESERVOIR,
                WaterAssetType.PUMP, WaterAssetType.VALVE, WaterAssetType.PIPE };
            String savedPath = AssetService.GetInstance().GetSavedSelectionPath(true);
            // Only files with a .DBF extension in any case are read, and they are processed in
            // sorted path order.
            foreach (String file in Directory.GetFiles(setDirectory).Where(p => Same(Path.GetExtension(p), ".DBF")).OrderBy(p => p))
            {
                String name = Path.GetFileNameWithoutExtension(file);
                SelectionInfo selection = new SelectionInfo(true) { Name = name };
                int skipped = AddSelectionMembers(selection, ReadTable(setDirectory, Path.GetFileName(file)), assets, allowedTypes, result.ConvertedPipeOwners);
                if (skipped > 0) result.Warnings.Add("Saved selection '" + name + "' omitted " + skipped + " ID(s) not found in the model.");
                // A selection with no resolved members is not saved and not counted.
                if (selection.AssetSelection.All(p => p == null || p.Count == 0)) continue;
                if (selection.SaveData(Path.Combine(savedPath, name + ".json"))) result.ImportedSelectionCount++;
                else result.Warnings.Add("Saved selection '" + name + "' could not be written.");
            }
        }

        /// <summary>
        /// Adds node IDs from a table to the selection. Junctions are checked first. Other IDs are
        /// checked against every asset type whose enum value lies from TANK to PUMP, and the ID is
        /// added to each set that contains it. The return value counts IDs found nowhere.
        /// </summary>
        private static int AddANODESelectionSet(SelectionInfo selection, DataTable table, Dictionary<WaterAssetType, HashSet<String>> assets, IEnumerable<WaterAssetType> allowedTypes, Dictionary<String, String> convertedPipeOwners = null)
        {
            int anodeSkipped = 0;
            HashSet<String> junctions = assets[WaterAssetType.JUNCTION];
            if (junctions == null) junctions = new HashSet<string>();
            foreach (DataRow row in table.Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;
                if (junctions.Contains(id))
                {
                    selection.AddAsset((int)WaterAssetType.JUNCTION, -1L, id);
                    continue;
                }
                Boolean found = false;
                for (WaterAssetType type = WaterAssetType.TANK;
                 type <= WaterAssetType.PUMP;
                 type++)
                {
                    HashSet<String> set = assets[type];
                    if (set == null) continue;
                    if (set.Contains(id))
                    {
                        selection.AddAsset((int)type, -1L, id);
                        found = true;
                    }
                }
                if (!found) anodeSkipped++;
            }
            return anodeSkipped;
        }
        /// <summary>
        /// Adds only IDs that are pipes in the model and counts every other non-blank ID as
        /// skipped.
        /// </summary>
        private static int AddALINKSelectionSet(SelectionInfo selection, DataTable table, Dictionary<WaterAssetType, HashSet<String>> assets, IEnumerable<WaterAssetType> allowedTypes, Dictionary<String, String> convertedPipeOwners = null)
        {
            int linkSkipped = 0;
            HashSet<String> pipes = assets[WaterAssetType.PIPE];
            if (pipes == null) pipes = new HashSet<string>();
            foreach (DataRow row in table.Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;
                if (pipes.Contains(id))
                {
                    selection.AddAsset((int)WaterAssetType.PIPE, -1L, id);
                    continue;
                }
                else
                {
                    linkSkipped++;
                }
            }
            return linkSkipped;
        }
        /// <summary>
        /// Resolves each ID to the first allowed type whose set contains it. An absorbed pipe that
        /// is not found falls back to its owning pump or valve: a member "L7" absorbed into pump
        /// "P1" adds P1 once. Duplicates are dropped, blank IDs are ignored and unresolved IDs are
        /// counted.
        /// </summary>
        private static int AddSelectionMembers(SelectionInfo selection, DataTable table,
    Dictionary<WaterAssetType, HashSet<String>> assets, IEnumerable<WaterAssetType> allowedTypes, Dictionary<String, String> convertedPipeOwners = null)
        {
            int skipped = 0;
            // The lookups index assets by each allowed type, so every allowed type must be a key
            // of the asset map.
            var importedById = allowedTypes.ToDictionary(type => type, _ => new List<(Int64 Id, String Name)>());
            foreach (DataRow row in table.Rows)
            {
                String id = Text(row, "ID");
                if (String.IsNullOrWhiteSpace(id)) continue;

                WaterAssetType? type = allowedTypes.Cast<WaterAssetType?>()
                    .FirstOrDefault(t => t != null && assets[t.Value].Contains(id));
                String assetId = id;
                String ownerId;
                if (type == null && convertedPipeOwners != null &&
                    convertedPipeOwners.TryGetValue(id, out ownerId))
                {
                    if (assets[WaterAssetType.PUMP].Contains(ownerId)) type = WaterAssetType.PUMP;
                    else if (assets[WaterAssetType.VALVE].Contains(ownerId)) type = WaterAssetType.VALVE;
                    if (type != null) assetId = ownerId;
                }
                if (type == null)
                {
                    skipped++;
                    continue;
                }
                if (!importedById.ContainsKey(type.Value)) importedById[type.Value] = new List<(Int64 Id, String Name)>();
                if (!importedById[type.Value].Any(p => Same(p.Name, assetId))) importedById[type.Value].Add((-1L, assetId));
            }

            // Only types with members are written, and each member is given -1 as its numeric ID.
            foreach (var pair in importedById.Where(p => p.Value.Count > 0)) selection.SetAssetSelection((Int32)pair.Key, pair.Value);
            return skipped;
        }

        /// <summary>
        /// ID sets per asset type, ignoring case, taken from the model as it stands after
        /// conversion.
        /// </summary>
        private static Dictionary<WaterAssetType, HashSet<String>> FinalAssetIds(WaterModelInfo model)
        {
            return new Dictionary<WaterAssetType, HashSet<String>>
            {
                [WaterAssetType.JUNCTION] = new HashSet<String>(model.Junctions.Select(p => p.AssetId), StringComparer.OrdinalIgnoreCase),
                [WaterAssetType.TANK] = new HashSet<String>(model.Tanks.Select(p => p.AssetId), StringComparer.OrdinalIgnoreCase),
                [WaterAssetType.RESERVOIR] = new HashSet<String>(model.Reservoirs.Select(p => p.AssetId), StringComparer.OrdinalIgnoreCase),
                [WaterAssetType.PUMP] = new HashSet<String>(model.Pumps.Select(p => p.AssetId), StringComparer.OrdinalIgnoreCase),
                [WaterAssetType.VALVE] = new HashSet<String>(model.Valves.Select(p => p.AssetId), StringComparer.OrdinalIgnoreCase),
                [WaterAssetType.PIPE] = new HashSet<String>(model.Pipes.Select(p => p.AssetId), StringComparer.OrdinalIgnoreCase)
            };
        }

        /// <summary>
        /// Unlike Text, this does not trim. The two halves of a long query are joined as they are,
        /// so a space at the split is kept.
        /// </summary>
        private static String Raw(DataRow row, String column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value
                ? Convert.ToString(row[column], System.Globalization.CultureInfo.InvariantCulture) ?? ""
                : "";
        }

        /// <summary>
        /// Converts each QUERY.DBF row into a builder-mode query by rewriting its expression and
        /// parsing it through the query editor. Queries are matched and replaced by name, ignoring
        /// case, and the whole list is saved once at the end.
        /// </summary>
        private static async Task ImportSavedQueriesAsync(String directory, WaterImportResult result,
            Dictionary<WaterAssetType, Dictionary<String, String>> infoFieldMappings)
        {
            DataTable source = ReadOptionalTable(directory, "QUERY.DBF");
            if (source.Rows.Count == 0) return;

            AssetService service = AssetService.GetInstance();
            // When the existing queries cannot be read, no query is imported, and the query sets
            // that follow find no references.
            List<QueryInfo> queries = service.GetQueryInfos();
            if (queries == null)
            {
                result.Warnings.Add("Existing saved queries could not be read.");
                return;
            }

            Int32 imported = 0;
            foreach (DataRow row in source.Rows)
            {
                String name = Text(row, "ID");
                Int32 assetType = Integer(row, "ELEMENT");
                String sourceExpression = (Raw(row, "QUERY") + Raw(row, "QUERY2")).Trim();
                if (String.IsNullOrWhiteSpace(name) || String.IsNullOrWhiteSpace(sourceExpression)) continue;
                // ELEMENT must be a defined WaterAssetType value; otherwise the row is warned
                // about and skipped.
                if (!Enum.IsDefined(typeof(WaterAssetType), assetType))
                {
                    result.Warnings.Add("Saved query '" + name + "' has unsupported element type " + assetType + ".");
                    continue;
                }
                // Queries over hydraulic or demand fields keep their field names. Other queries
                // use the info-table renames for their asset type.
                Boolean digitalTwin = IsInfoWaterDigitalTwinQuery(sourceExpression);
                Dictionary<String, String> fieldMapping = null;
                if (!digitalTwin) infoFieldMappings?.TryGetValue((WaterAssetType)assetType, out fieldMapping);
                Boolean supported;
                String expression = ConvertInfoWaterQuery(sourceExpression, fieldMapping, out supported);
                if (!supported)
                {
                    result.Warnings.Add("Saved query '" + name + "' has an unsupported expression and was skipped.");
                    continue;
                }

                DataSourceType dataSource = digitalTwin ? DataSourceType.INFO_WATER : DataSourceType.EXTERNAL;
                // A new editor is created and disposed for each row. Parse failures and empty
                // results are warned about and skipped.
                using (QueryEditorControl editor = new QueryEditorControl())
                {
                    QueryEditorContext context = new QueryEditorContext
                    {
                        AssetType = assetType,
                        FieldType = 0,
                        DataSourceType = dataSource
                    };
                    String parseError = await editor.LoadExpressionSqlAsync(expression, context);
                    if (!String.IsNullOrWhiteSpace(parseError))
                    {
                        result.Warnings.Add("Saved query '" + name + "' could not be parsed: " + parseError);
                        continue;
                    }
                    QueryInfo query = editor.BuildQueryInfo();
                    if (query.GetExecutableExpression() == null)
                    {
                        result.Warnings.Add("Saved query '" + name + "' produced no conditions.");
                        continue;
                    }
                    query.Name = name;
                    query.Comment = Text(row, "DESCRIPT");
                    // The query is stored in builder form with its raw expression cleared.
                    query.QueryMode = QueryEditorMode.Builder;
                    query.UseExpression = false;
                    query.Expression = "";
                    query.EnsurePortableValues();
                    query.DataSourceType = dataSource;
                    queries.RemoveAll(p => Same(p.Name, name));
                    queries.Add(query);
                    imported++;
                }
            }
            // With nothing imported, the saved list is left untouched.
            if (imported == 0) return;

            // The count is added only after a successful save.
            if (service.SaveQueryInfoToDB(queries)) result.ImportedQueryCount += imported;
            else result.Warnings.Add("Saved queries could not be written.");
        }

        /// <summary>
        /// True when the expression refers to a DEMAND table or any table whose name ends in HYD
        /// through "-&gt;". "PIPEHYD-&gt;DIAMETER &gt; 12" matches and "PIPE-&gt;ZONE = 'A'" does
        /// not.
        /// </summary>
        private static Boolean IsInfoWaterDigitalTwinQuery(String sourceExpression)
        {
            return Regex.IsMatch(sourceExpression ?? String.Empty,
                @"\b(?:DEMAND|[A-Z][A-Z0-9_]*HYD)->",
                RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Rewrites a source query into SQL-style text one regex pass at a time. With the mapping
        /// DIAMETER to DIAMETER2, `PIPE-&gt;ZONE = "North " .AND. .NOT. PIPE-&gt;DIAMETER&gt;12`
        /// becomes "ZONE = 'North' AND DIAMETER2 &lt;= 12". Text that still contains .T., .F.,
        /// "-&gt;" or "$" after all passes is reported as unsupported.
        /// </summary>
        private static String ConvertInfoWaterQuery(String source, Dictionary<String, String> fieldMapping, out Boolean supported)
        {
            String expression = source;
            // Each mapped field replaces its "TABLE->" form, longest key first. The trailing word
            // boundary keeps a key such as ZONE from matching inside ZONE_ID.
            foreach (var mapping in (fieldMapping ?? new Dictionary<String, String>()).OrderByDescending(p => p.Key.Length))
            {
                expression = Regex.Replace(expression,
                    @"\b[A-Z][A-Z0-9_]*->" + Regex.Escape(mapping.Key) + @"\b",
                    mapping.Value,
                    RegexOptions.IgnoreCase);
            }
            // All remaining table prefixes are removed, leaving bare field names.
            expression = Regex.Replace(expression, @"\b[A-Z][A-Z0-9_]*->", String.Empty, RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\.AND\.", " AND ", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\.OR\.", " OR ", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\.NOT\.", " NOT ", RegexOptions.IgnoreCase);
            // Only whole-word ID and DESCRIPT are renamed, so a field such as NODE_ID is
            // unchanged.
            expression = Regex.Replace(expression, @"\bID\b", "AssetId", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\bDESCRIPT\b", "Description", RegexOptions.IgnoreCase);
            // Double-quoted strings become single-quoted ones with their content trimmed and inner
            // apostrophes doubled. The next pass trims single-quoted literals as well.
            expression = Regex.Replace(expression, @"""([^""]*)""", match => "'" + match.Groups[1].Value.Trim().Replace("'", "''") + "'");
            expression = Regex.Replace(expression, @"'([^']*)'", match => "'" + match.Groups[1].Value.Trim() + "'");
            // A prefix test written as LEFT(field, n) = 'x' becomes field LIKE 'x%'. The length n
            // is not checked against the literal.
            expression = Regex.Replace(expression, @"LEFT\s*\(\s*([A-Za-z_][A-Za-z0-9_]*)\s*,\s*\d+\s*\)\s*=\s*'([^']*)'", match => match.Groups[1].Value + " LIKE '" + match.Groups[2].Value + "%'", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"LEFT\s*\(\s*([A-Za-z_][A-Za-z0-9_]*)\s*,\s*\d+\s*\)\s*<>\s*'([^']*)'", match => match.Groups[1].Value + " NOT LIKE '" + match.Groups[2].Value + "%'", RegexOptions.IgnoreCase);
            // The negated contains test is rewritten before the plain one, which would otherwise
            // consume its literal and field: NOT 'ab' $ NAME becomes NAME NOT LIKE '%ab%'.
            expression = Regex.Replace(expression, @"\bNOT\s*'([^']*)'\s*\$\s*([A-Za-z_][A-Za-z0-9_]*)", match => match.Groups[2].Value + " NOT LIKE '%" + match.Groups[1].Value + "%'", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"'([^']*)'\s*\$\s*([A-Za-z_][A-Za-z0-9_]*)", match => match.Groups[2].Value + " LIKE '%" + match.Groups[1].Value + "%'", RegexOptions.IgnoreCase);
            // A negated comparison over one field and one literal or name has its operator
            // inverted, with the parenthesized form handled first. NOT (D > 12) becomes (D <= 12).
            expression = Regex.Replace(expression, @"\bNOT\s*\(\s*([A-Za-z_][A-Za-z0-9_]*)\s*(=|<>|!=|>=|<=|>|<)\s*('(?:''|[^'])*'|[-+]?\d+(?:\.\d+)?|[A-Za-z_][A-Za-z0-9_]*)\s*\)", match => $"({match.Groups[1].Value} {InvertComparison(match.Groups[2].Value)} {match.Groups[3].Value})", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\bNOT\s+([A-Za-z_][A-Za-z0-9_]*)\s*(=|<>|!=|>=|<=|>|<)\s*('(?:''|[^'])*'|[-+]?\d+(?:\.\d+)?|[A-Za-z_][A-Za-z0-9_]*)", match => $"{match.Groups[1].Value} {InvertComparison(match.Groups[2].Value)} {match.Groups[3].Value}", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\s+", " ").Trim();
            supported = !Regex.IsMatch(expression, @"\.(T|F)\.|->|\$", RegexOptions.IgnoreCase);
            return expression;
        }

        /// <summary>
        /// Returns the logical opposite of a comparison operator, so &gt;= becomes &lt; and !=
        /// becomes =. Unknown operators are returned as they are.
        /// </summary>
        private static String InvertComparison(String comparison)
        {
            switch (comparison)
            {
                case "=": return "<>";
                case "<>":
                case "!=": return "=";
                case ">": return "<=";
                case ">=": return "<";
                case "<": return ">=";
                case "<=": return ">";
                default: return comparison;
            }
        }

        /// <summary>
        /// Creates or replaces each query set from QRYSET.DBF. Its members come from QSETDATA.DBF
        /// and are kept only when a saved query with that name exists. All sets are written in one
        /// save at the end.
        /// </summary>
        private static void ImportQuerySets(String directory, WaterImportResult result)
        {
            DataTable sets = ReadOptionalTable(directory, "QRYSET.DBF");
            DataTable members = ReadOptionalTable(directory, "QSETDATA.DBF");
            if (sets.Rows.Count == 0) return;

            List<QuerySetInfo> querySets = AssetService.GetInstance().GetQuerySetInfos() ?? new List<QuerySetInfo>();
            // Names are read from the service after the query step, so queries imported in this
            // run are included.
            HashSet<String> availableQueries = new HashSet<String>(
                (AssetService.GetInstance().GetQueryInfos() ?? new List<QueryInfo>()).Select(p => p.Name),
                StringComparer.OrdinalIgnoreCase);

            foreach (DataRow set in sets.Rows)
            {
                String name = Text(set, "ID");
                if (String.IsNullOrWhiteSpace(name)) continue;
                List<String> references = members.Rows.Cast<DataRow>()
                    .Where(p => Same(Text(p, "ID"), name))
                    .Select(p => Text(p, "QUERY_ID"))
                    .Where(p => !String.IsNullOrWhiteSpace(p) && availableQueries.Contains(p))
                    .ToList();
                int sourceMemberCount = members.Rows.Cast<DataRow>().Count(p => Same(Text(p, "ID"), name));
                // A set with three members, one of which is missing, gets a warning about one
                // omitted reference and is still saved with two.
                if (references.Count != sourceMemberCount)
                    result.Warnings.Add("Query set '" + name + "' omitted " + (sourceMemberCount - references.Count) + " missing query reference(s).");

                QuerySetInfo querySet = new QuerySetInfo
                {
                    Name = name,
                    Comment = Text(set, "DESCRIPT"),
                    Queries = references
                };
                querySets.RemoveAll(p => Same(p.Name, name));
                querySets.Add(querySet);
                result.ImportedQuerySetCount++;
            }
            if (!AssetService.GetInstance().SaveQuerySetInfoToDB(querySets))
                result.Warnings.Add("Query sets could not be written to the AquaTwin project.");
        }

        /// <summary>
        /// Builds a pipe's full polyline: From node, then copies of its vertices, then To node. An
        /// end node without geometry is placed at 0,0,0.
        /// </summary>
        private static List<Vertix> FullPath(Pipe pipe, Dictionary<String, NodeGeometry> geometry)
        {
            NodeGeometry from = GetNodeGeometry(geometry, pipe.FromNodeId);
            NodeGeometry to = GetNodeGeometry(geometry, pipe.ToNodeId);
            List<Vertix> path = new List<Vertix> { new Vertix(from.X, from.Y, from.Z) };
            if (pipe.Points != null) path.AddRange(pipe.Points.Select(ClonePoint));
            path.Add(new Vertix(to.X, to.Y, to.Z));
            return path;
        }

        /// <summary>
        /// Returns the part of the path beyond distance, starting with the interpolated cut point.
        /// For the path (0,0), (1,0), (5,0) and distance 2, the result is (2,0), (5,0). The
        /// 0.000001 tolerance drops a vertex that lies at the cut point.
        /// </summary>
        private static List<Vertix> SliceFromDistance(List<Vertix> path, Double distance)
        {
            List<Vertix> retained = new List<Vertix> { PointAtDistance(path, distance) };
            Double walked = 0;
            for (int i = 1; i < path.Count; i++)
            {
                Double segment = Distance(path[i - 1], path[i]);
                if (walked + segment > distance + 0.000001) retained.Add(ClonePoint(path[i]));
                walked += segment;
            }
            return retained;
        }

        /// <summary>
        /// Walks the segments and interpolates X, Y and Z inside the segment that reaches the
        /// distance. On (0,0) to (10,0), distance 2 gives (2,0). Zero-length segments are skipped,
        /// and a distance beyond the end returns a copy of the last point.
        /// </summary>
        private static Vertix PointAtDistance(List<Vertix> path, Double distance)
        {
            Double walked = 0;
            for (int i = 1; i < path.Count; i++)
            {
                Vertix a = path[i - 1], b = path[i];
                Double length = Distance(a, b);
                if (length <= 0) continue;
                if (walked + length >= distance)
                {
                    Double t = (distance - walked) / length;
                    return new Vertix(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);
                }
                walked += length;
            }
            return ClonePoint(path.Last());
        }

        /// <summary>
        /// The sum of the planar segment lengths; Z does not add to the length.
        /// </summary>
        private static Double PolylineLength(List<Vertix> path)
        {
            Double length = 0;
            for (int i = 1; i < path.Count; i++) length += Distance(path[i - 1], path[i]);
            return length;
        }
        /// <summary>
        /// Planar distance; Z is ignored.
        /// </summary>
        private static Double Distance(Vertix a, Vertix b)
        {
            return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
        }

        private static Vertix ClonePoint(Vertix p)
        {
            return new Vertix(p.X, p.Y, p.Z);
        }

        private static List<Vertix> ClonePoints(IEnumerable<Vertix> points)
        {
            return points.Select(ClonePoint).ToList();
        }

        /// <summary>
        /// Case-insensitive ordinal equality. Two nulls are equal, and null never equals a non-null
        /// string.
        /// </summary>
        private static Boolean Same(String a, String b)
        {
            return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Appends _1, _2 and so on until the ID is free: "P1_UPSTREAM" becomes "P1_UPSTREAM_1"
        /// when the first is taken. The caller must add the returned ID to the set itself.
        /// </summary>
        private static String UniqueId(String requested, HashSet<String> ids)
        {
            String id = requested;
            Int32 suffix = 1;
            while (ids.Contains(id)) id = requested + "_" + suffix++;
            return id;
        }

        /// <summary>
        /// A blank or unknown ID gives a new position at 0,0,0 rather than failing.
        /// </summary>
        private static NodeGeometry GetNodeGeometry(Dictionary<String, NodeGeometry> geometry, String id)
        {
            NodeGeometry value;
            return !String.IsNullOrWhiteSpace(id) && geometry.TryGetValue(id, out value) ? value : new NodeGeometry(0, 0, 0);
        }

        private static WaterCurveType MapCurveType(int type)
        {
            return type >= 101 && type <= 105 ? WaterCurveType.PUMP : (type == 1 ? WaterCurveType.VOLUME : WaterCurveType.VALVE);
        }
        /// <summary>
        /// Indexes rows by trimmed ID, ignoring case. For duplicate IDs the last row wins, and a
        /// null table or one without an ID column gives an empty map.
        /// </summary>
        private static Dictionary<String, DataRow> RowsById(DataTable table)
        {
            Dictionary<String, DataRow> rows = new Dictionary<String, DataRow>(StringComparer.OrdinalIgnoreCase);
            if (table == null || !table.Columns.Contains("ID")) return rows;
            foreach (DataRow row in table.Rows)
            {
                String id = Text(row, "ID");
                if (!String.IsNullOrWhiteSpace(id)) rows[id] = row;
            }
            return rows;
        }

        /// <summary>
        ///     Reads the active model scenario ID from the project's Project.ini file.
        /// </summary>
        private static ProjectSelection ReadProjectSelection(String directory)
        {
            ProjectSelection result = new ProjectSelection();
            String iniFile = Path.Combine(directory, "Project.ini");
            if (!File.Exists(iniFile)) return result;

            // Only keys inside a [Scenario] section are read. Every other section header switches
            // reading off.
            Boolean inScenarioSection = false;
            foreach (String rawLine in File.ReadLines(iniFile))
            {
                String line = rawLine.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    inScenarioSection = Same(line, "[Scenario]");
                    continue;
                }
                if (!inScenarioSection || line.Length == 0 || line.StartsWith(";", StringComparison.Ordinal)) continue;
                Int32 separator = line.IndexOf('=');
                // A line whose "=" is missing or comes first has no key and is skipped.
                if (separator < 1) continue;
                String key = line.Substring(0, separator).Trim();
                String value = line.Substring(separator + 1).Trim();
                // A blank value becomes "BASE". When the key is absent, the default "Base"
                // remains.
                if (Same(key, "Active Model Scenario ID")) result.ScenarioId = ValueOrBase(value);
            }
            return result;
        }

        /// <summary>
        /// Returns "BASE" for a null or blank value and the value itself otherwise.
        /// </summary>
        private static String ValueOrBase(String value)
        {
            return String.IsNullOrWhiteSpace(value) ? "BASE" : value;
        }

        /// <summary>
        /// Looks for &lt;directory&gt;/&lt;setDirectory&gt;/&lt;setId&gt;/&lt;tableName&gt;, for
        /// example Demand/D2/DEMAND.DBF. When that file is absent it reads the root table, or
        /// returns an empty table when the root table is missing too.
        /// </summary>
        private static DataTable ReadSetTable(String directory, String setDirectory,
            String setId, String tableName, String baseTableName = null)
        {
            String effectiveSetId = setId;
            String file = Path.Combine(directory, setDirectory, effectiveSetId, tableName);
            return File.Exists(file)
                ? ReadTable(Path.GetDirectoryName(file), Path.GetFileName(file))
                : ReadOptionalTable(directory, baseTableName ?? tableName);
        }
        /// <summary>
        /// Throws InvalidDataException when the reader returns no table, using the reader's own
        /// message when it gives one.
        /// </summary>
        private static DataTable ReadTable(String directory, String name)
        {
            String error = String.Empty;
            DataTable table = DBFUtl.ReadDbf(Path.Combine(directory, name), ref error);
            if (table == null) throw new InvalidDataException(String.IsNullOrWhiteSpace(error) ? "Unable to read " + name + "." : error);
            return table;
        }
        /// <summary>
        /// A missing file gives an empty table with no columns, which every helper here reads as
        /// empty, zero or false.
        /// </summary>
        private static DataTable ReadOptionalTable(String directory, String name)
        {
            return File.Exists(Path.Combine(directory, name)) ? ReadTable(directory, name) : new DataTable();
        }

        /// <summary>
        /// Checks only that the file exists; reading it can still fail later.
        /// </summary>
        private static void RequireTable(String directory, String name)
        {
            if (!File.Exists(Path.Combine(directory, name))) throw new InvalidDataException("Required InfoWater table " + name + " was not found.");
        }

        /// <summary>
        /// Trimmed text in the current culture. It is empty for a null row, a missing column or a
        /// null cell.
        /// </summary>
        private static String Text(DataRow row, String column)
        {
            if (row == null || row.Table == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return String.Empty;
            return Convert.ToString(row[column])?.Trim() ?? String.Empty;
        }

        /// <summary>
        /// Narrows NumberDouble to Single, so a missing or unconvertible value gives 0.
        /// </summary>
        private static Single Number(DataRow row, String column)
        {
            return (Single)NumberDouble(row, column);
        }

        /// <summary>
        /// Returns null, not 0, for a missing, null or unconvertible value, so an absent value can
        /// be told apart from a real zero.
        /// </summary>
        private static Single? NullableNumber(DataRow row, String column)
        {
            if (row == null || row.Table == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return null;
            try { return Convert.ToSingle(row[column]); } catch { return null; }
        }

        /// <summary>
        /// Returns 0 for a missing or unconvertible value; failed conversions are caught, not
        /// rethrown.
        /// </summary>
        private static Double NumberDouble(DataRow row, String column)
        {
            if (row == null || row.Table == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return 0;
            try { return Convert.ToDouble(row[column]); } catch { return 0; }
        }

        /// <summary>
        /// Convert.ToInt32 rounds fractional values to the nearest even integer, so 2.5 gives 2 and
        /// 3.5 gives 4. Unconvertible values give 0.
        /// </summary>
        private static int Integer(DataRow row, String column)
        {
            if (row == null || row.Table == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return 0;
            try { return Convert.ToInt32(row[column]); } catch { return 0; }
        }

        /// <summary>
        /// Numeric cells are true when nonzero. Text that Convert cannot read is true only when it
        /// is "Y", in any case, or "1".
        /// </summary>
        private static Boolean Boolean(DataRow row, String column)
        {
            if (row == null || row.Table == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return false;
            try { return Convert.ToBoolean(row[column]); } catch { return Same(Text(row, column), "Y") || Text(row, column) == "1"; }
        }
    }
}
