/*
 * Imports a sewer model stored as DBF tables in the .IEDB folder beside a chosen .MXD project file
 * into the current project's SWMM model, then saves one model copy per scenario row.
 * ImportArcMapSewerProject drives a fixed sequence: fill the asset info tables, read run options
 * and peaking parameters, then patterns, curves, junctions (splitting off outfalls), storages,
 * conduits and pumps, then node coordinates, link end nodes and vertices, and finally reshape
 * outfalls and storage curves. The order matters because later steps look up objects and
 * info-table entries that earlier steps created. ImportScenario serializes the finished base model
 * to JSON once and, for each scenario row, deserializes a fresh copy, overlays that scenario's
 * manhole, wetwell, pipe and option sets, applies its active-asset lists and saves it. Every
 * method is static; state passes through the SWMMModelInfo held by the model service, the info
 * tables it returns and one shared PeakingParameter.
 */
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.LookAndFeel;
using CyneTra.AquaView.Contracts;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using CyneTra.Application;
using Map = ArcGIS.Desktop.Mapping.Map;
using MessageBox = System.Windows.Forms.MessageBox;
using MouseButton = System.Windows.Input.MouseButton;
using Point = System.Windows.Point;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Holds no state of its own; every member is static and works on objects passed in or taken
    /// from the model and asset services.
    /// </summary>
    public class ArcMapSewerImport
    {
        /// <summary>
        /// Entry point: asks for an .MXD file, checks for its .IEDB folder and the project's
        /// Model.gdb, then either launches creation of the geodatabase or rebuilds the model and
        /// its scenarios. When Model.gdb is missing, the create command runs and the method ends
        /// without reading any table, because the import body lives only in the else branch.
        /// </summary>
        public static void ImportArcMapSewerProject()
        {
            // 1. Select the .MXD file
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.Title = "Please select an ArcMap project";
            openDlg.DefaultExt = ".MXD";
            // The .MXD entry is listed first; the All files entry lets any file through, and the
            // .IEDB folder check below then screens it.
            openDlg.Filter = "ArcMap Project File (*.MXD)|*.MXD|All files (*.*)|*.*";

            if (openDlg.ShowDialog() != DialogResult.OK) return;

            string sMxdFile = openDlg.FileName;
            // Guards against a dialog that returned OK with no file name.
            if (string.IsNullOrEmpty(sMxdFile)) return;

            // 2. Check if the project is a ArcMap Sewer Project
            String sMxdFolder = Path.GetDirectoryName(sMxdFile);
            String sMxdName = Path.GetFileNameWithoutExtension(sMxdFile);
            // The data folder sits beside the project file and uses its name without extension,
            // e.g. Projects\Net.mxd leads to Projects\Net.IEDB.
            string sArcMapSewerFolder = System.IO.Path.Combine(sMxdFolder, sMxdName + ".IEDB");

            // Only the folder's presence is tested here; each DBF file is checked later, and a
            // missing one simply skips its step.
            if (!Directory.Exists(sArcMapSewerFolder))
            {
                // Show error
                ServiceModule.ShowMsg("'" + sMxdFile + "' is not a valid ArcMap Sewer project.", Core.Common.MessageCategory.Prompt);
                // End this
                return;
            }

            // 3. Check if the AquaView GIS project has the Sewer geodatabase
            string sCurrProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            // The path is built by appending a backslash and Model.gdb to the project folder; only
            // the directory's existence is tested.
            bool bHasSGeodatabase = Directory.Exists(sCurrProjectFolder + @"\Model.gdb");

            if (!bHasSGeodatabase)
            {
                string sMsg = @"No digital twin GeoDatabase has been found in this project.  Do you want to create it?";
                var vRlt = MessageBox.Show(sMsg, "Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (vRlt != DialogResult.Yes) return;

                // The command is looked up by its plug-in ID and runs only if it is an ICommand
                // that reports it can execute; otherwise nothing happens and the method ends.
                IPlugInWrapper pAssetNewButton = FrameworkApplication.GetPlugInWrapper("CyneTra_ArcGISProUI_ButtonsAssetCreateNew", true);

                if (pAssetNewButton is ICommand asNew && asNew.CanExecute(null))
                {
                    asNew.Execute(null);
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                // HasAssets is asked with both argument values, so existing data of either kind
                // triggers the overwrite prompt; with no model info the prompt is skipped.
                if (pModelInfo != null && (pModelInfo.HasAssets(true) || pModelInfo.HasAssets(false)))
                {
                    string sMsg = @"Existing digital twin data has been found in this project.  Do you want to overwrite it?";
                    var vRlt = MessageBox.Show(sMsg, "Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (vRlt != DialogResult.Yes) return;
                }
                // Create new SWMMModelInfo
                ModelService.GetInstance().SWMMModelInfo = new SWMMModelInfo();
                // From here on pSModel is whatever the service returns, and every reader below
                // fills it in place; nothing is written to disk until ImportScenario saves each
                // scenario.
                SWMMModelInfo pSModel = ModelService.GetInstance().SWMMModelInfo;

                // Get peaking parameter
                PeakingParameter pPeakParameter = new PeakingParameter();
                var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
                // Info-table use is switched on in the asset registry before the info tables are
                // filled; a missing registry is skipped.
                if (assetRegInfo != null) {
                    assetRegInfo.InforTableEnable = true;
                }

                // Import all infortables from the SWMM project to CyneTra
                ImportInfoTables(sArcMapSewerFolder);
                // Get run options
                ReadRunOptions(pSModel, pPeakParameter, sArcMapSewerFolder, "BASE");
                // ReadRunOptions only creates the options when RUNOPT.DBF has a BASE row, so these
                // two lines guarantee the objects exist either way. The info tables filled just
                // before are needed later: GetOutfalls reads the hydraulic manhole table and
                // GetConduits the pipe table.
                if (pSModel.OptionSimulation == null) pSModel.OptionSimulation = new OptionSimulation();
                if (pSModel.OptionSimulation.OptionGeneral == null) pSModel.OptionSimulation.OptionGeneral = new OptionGeneral();
                // Set after ReadRunOptions and before the scenario snapshot, so every scenario
                // copy keeps elevation offsets: the pipe file's offsets are invert elevations.
                pSModel.OptionSimulation.OptionGeneral.LinkOffsets = LinkOffsets.Elevation;

                // Read patterns
                pSModel.Patterns = GetPatterns(sArcMapSewerFolder);
                // Read curves
                pSModel.Curves = GetCurves(sArcMapSewerFolder);

                // Get InfoTable for junctions
                CyneTra.Core.Info.InfoTable pHydInfoTable = ModelService.GetInstance().GetInfoTable((int)EnumAssetType.MAN_HYD);
                // Reused as the path of each optional table below; a table that is absent leaves
                // its list unset by this method.
                string sFile;

                // 5. Read junctions
                sFile = Path.Combine(sArcMapSewerFolder, "MHHYD.DBF");
                // Junctions must be read before coordinates and link geometry, which look IDs up
                // in the junction dictionary.
                if (File.Exists(sFile))
                {
                    // Peak factors are computed here with the peaking values of the BASE run
                    // options read above.
                    List<Core.SWMM.Junction> pJctList = GetJunctions(sFile, pPeakParameter);
                    // GetOutfalls removes each outfall from pJctList, so Junctions receives the
                    // list without them; an ID stored as TYPE 2 in MANHOLE.DBF ends up only in
                    // Outfalls.
                    List<Core.SWMM.Outfall> pOutfallList = GetOutfalls(pJctList, pHydInfoTable);
                    pSModel.Junctions = pJctList;
                    pSModel.Outfalls = pOutfallList;
                }

                // 6. Read wetwell
                sFile = Path.Combine(sArcMapSewerFolder, "WWELLHYD.DBF");
                if (File.Exists(sFile))
                {
                    // Storages come from the wetwell hydraulic table; their area curves are
                    // converted later by FixStorageCurve.
                    pSModel.Storages = GetStorages(sFile);
                }

                // 7. Read Pipes
                sFile = Path.Combine(sArcMapSewerFolder, "PIPEHYD.DBF");
                if (File.Exists(sFile))
                {
                    // IsUSUnit depends on the flow unit set by ReadRunOptions, so run options must
                    // be read before pipes; the pipe info table supplies the box-pipe flag.
                    pSModel.Conduits = GetConduits(sFile, ModelService.GetInstance().GetInfoTable((int)EnumAssetType.PIPE), pSModel.IsUSUnit());
                }

                // 8. Read pumps
                sFile = Path.Combine(sArcMapSewerFolder, "PUMPHYD.DBF");
                if (File.Exists(sFile))
                {
                    // Pumps come after curves so GetPumpCurveID sees the imported curve IDs when
                    // naming each pump curve.
                    pSModel.Pumps = GetPumps(sFile, pSModel);
                }

                // 9. Read node coordinates
                sFile = Path.Combine(sArcMapSewerFolder, "NODE.DBF");
                if (File.Exists(sFile))
                {
                    // Runs after the outfall split and the storage read, so each node ID is found
                    // in its final list.
                    ReadNodeCoordinates(pSModel, sFile);
                }

                // 10. Read link geometry
                sFile = Path.Combine(sArcMapSewerFolder, "LINK.DBF");
                if (File.Exists(sFile))
                {
                    // Sets link end nodes and lowers manhole bottoms to pipe inverts; it needs
                    // conduits with offsets and junctions with rim elevations already loaded.
                    ReadLinkGeometry(pSModel, sFile);
                }

                // 11. Read vertexes
                sFile = Path.Combine(sArcMapSewerFolder, "VERTEX.DBF");
                if (File.Exists(sFile))
                {
                    // Vertices must follow the link table, because FixOutfallGeometry needs both
                    // ToNodeId and the first vertex of each conduit.
                    ReadLinkCoordinates(pSModel, sFile);
                }

                // 12. Fix outfall geometry
                FixOutfallGeometry(pSModel);

                // 13. Convert storage area curves
                FixStorageCurve(pSModel);

                // 14. Import scenarios
                List<ScenarioInfo> pScenarioList = AssetService.GetInstance().GetScenarioInfos();
                // Receives the finished base model; every scenario starts from a JSON copy of it,
                // so all base fixes above must be complete before this call.
                ImportScenario(pScenarioList, pSModel, pPeakParameter, sArcMapSewerFolder, ModelService.GetInstance().GetInfoTable((int)EnumAssetType.PIPE));
                // Saves the scenario list with the entries ImportScenario added or updated; this
                // runs even when SCENARIO.DBF was absent.
                AssetService.GetInstance().SaveScenarioInfoToDB(pScenarioList);

                // 15. Refresh the scenario list
                if (DocWinData.Instance != null) DocWinData.Instance.UpdateScenarioCombo();
            }
        }

        /// <summary>
        /// Builds patterns from PATTERN.DBF, one row per pattern, and PATNDATA.DBF, one row per
        /// factor. Returns null when either file is missing or unreadable, so a project without
        /// factor data gets no patterns at all. Every pattern gets the PERMONTH type, and factors
        /// are appended in the row order of PATNDATA.DBF, e.g. rows P1 0.8 and P1 1.2 give P1 the
        /// factors 0.8 then 1.2.
        /// </summary>
        private static List<Pattern> GetPatterns(string sPath)
        {
            //  pattern id，descript
            string sFile = System.IO.Path.Combine(sPath, "PATTERN.DBF");
            if (!System.IO.File.Exists(sFile)) return null;

            string sMsg = "";
            DataTable patTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (patTable == null || patTable.Rows == null) return null;

            //  pattern id, Factor
            // Read files
            sFile = System.IO.Path.Combine(sPath, "PATNDATA.DBF");
            if (!System.IO.File.Exists(sFile)) return null;

            DataTable ptnTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (ptnTable == null || ptnTable.Rows == null) return null;

            List<Pattern> patList = new List<Pattern>();

            int iC = patTable.Rows.Count;
            //  add to the pattern dictionary
            Dictionary<string, Pattern> patDict;
            for (int i = 0; i < iC; i++)
            {
                DataRow pRow = patTable.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                Pattern pat = new Pattern();
                pat.AssetId = sID;
                pat.Type = PatternFormat.PERMONTH;
                pat.Description = StringHandling.DBObj2Str(pRow["DESCRIPT"]);

                patList.Add(pat);
            }

            // Get the lookup dictionary
            patDict = patList.ToDictionary(p => p.AssetId);

            //  load values
            //  pattern'mapping based on id
            iC = ptnTable.Rows.Count;
            // ToDictionary above throws on a duplicate pattern ID, so IDs in PATTERN.DBF must be
            // unique; here factor rows whose ID names no pattern are dropped.
            for (int i = 0; i < iC; i++)
            {
                DataRow pRow = ptnTable.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                //  add data point to the pattern：
                if (!patDict.ContainsKey(sID)) continue;

                // Each matching row appends one factor, so a pattern's point count equals the
                // number of its rows in PATNDATA.DBF.
                float fFactor = StringHandling.DBObj2Float(pRow["FACTOR"]);
                Pattern pat = patDict[sID];
                pat.AddPoint(fFactor);
            }

            return patList;
        }

        /// <summary>
        /// Same two-table scheme as GetPatterns: CURVE.DBF defines IDs and descriptions,
        /// CUVDATA.DBF supplies X,Y pairs. Either file missing or unreadable returns null. The
        /// curve type is not set here; pump curves are created separately by GetPumps.
        /// </summary>
        private static List<Curve> GetCurves(string sPath)
        {
            // Read files
            string sFile = System.IO.Path.Combine(sPath, "CURVE.DBF");
            if (!System.IO.File.Exists(sFile)) return null;

            string sMsg = "";
            DataTable curvTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (curvTable == null || curvTable.Rows == null) return null;

            // Read files
            sFile = System.IO.Path.Combine(sPath, "CUVDATA.DBF");
            if (!System.IO.File.Exists(sFile)) return null;

            DataTable cDataTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (cDataTable == null || cDataTable.Rows == null) return null;

            List<Curve> curveList = new List<Curve>();
            int iC = curvTable.Rows.Count;
            for (int i = 0; i < iC; i++)
            {
                DataRow pRow = curvTable.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                Curve curv = new Curve();
                curv.AssetId = sID;
                curv.Description = StringHandling.DBObj2Str(pRow["DESCRIPT"]);
                curveList.Add(curv);
            }

            // Get lookup dictionary
            Dictionary<string, Curve> curveDict = curveList.ToDictionary(p => p.AssetId);

            // Duplicate curve IDs in CURVE.DBF make ToDictionary throw; data rows with unknown IDs
            // are ignored.
            iC = cDataTable.Rows.Count;
            for (int i = 0; i < iC; i++)
            {
                DataRow pRow = cDataTable.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;
                if (!curveDict.ContainsKey(sID)) continue;

                float fX = StringHandling.DBObj2Float(pRow["X"]);
                float fY = StringHandling.DBObj2Float(pRow["Y"]);

                Curve curv = curveDict[sID];
                curv.AddPoint(fX, fY);
            }

            // Sorting runs once per curve, after every point of every curve has been added.
            foreach (Curve curv in curveList)
            {
                curv.SortPoints();
            }

            return curveList;
        }

        /// <summary>
        /// Returns the distinct non-empty IDs of a DBF's ID column. A missing file gives null and
        /// an unreadable table an empty set; ActiveAssets treats both as no list.
        /// </summary>
        private static HashSet<string> GetActiveAsset(string sFile)
        {
            if (!File.Exists(sFile)) return null;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);

            HashSet<string> aSet = new HashSet<string>();
            // Get junctions
            if (pTable != null && pTable.Rows != null)
            {
                int iR = pTable.Rows.Count;
                for (int i = 0; i < iR; i++)
                {
                    DataRow pRow = pTable.Rows[i];

                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    // Repeated IDs are kept once.
                    if (aSet.Contains(sID)) continue;

                    aSet.Add(sID);
                }
            }

            return aSet;
        }

        /// <summary>
        /// Reads a manhole hydraulic table into junctions; returns null for a missing or unreadable
        /// file, otherwise a list that may be empty. Elevation starts equal to the rim elevation;
        /// ReadLinkGeometry later lowers it to the deepest connected pipe invert. Up to ten load
        /// slots per row become dry-weather inflows and set the peaking values, so the table needs
        /// LOADn, PATTERNn and TYPEn columns for n from 1 to 10 or the DataRow indexer throws.
        /// </summary>
        private static List<Core.SWMM.Junction> GetJunctions(string sFile, PeakingParameter pParameter)
        {
            if (!File.Exists(sFile)) return null;

            List<Core.SWMM.Junction> pJunctList = null;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);

            // Get junctions
            if (pTable != null && pTable.Rows != null)
            {
                pJunctList = new List<Core.SWMM.Junction>();

                int iR = pTable.Rows.Count;
                for (int i = 0; i < iR; i++)
                {
                    DataRow pRow = pTable.Rows[i];

                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    Core.SWMM.Junction pJunction = new Core.SWMM.Junction();
                    pJunction.AssetId = sID;

                    double dblValue = StringHandling.DBObj2Dbl(pRow["RIM_ELEV"]);
                    pJunction.Elevation = dblValue;  // Elevation
                    pJunction.RimElv = dblValue;

                    // Get peaking factors
                    for (int i2 = 1; i2 <= 10; i2++)
                    {
                        // A slot with zero load, no pattern and flag 0 is skipped entirely,
                        // including its peaking flag.
                        double dblInflow = StringHandling.DBObj2Dbl(pRow["LOAD" + i2.ToString()]);
                        string sInflowPatternID = StringHandling.DBObj2Str(pRow["PATTERN" + i2.ToString()]);
                        int iFlg = StringHandling.DBObj2Int(pRow["TYPE" + i2.ToString()]);
                        if (dblInflow == 0 && string.IsNullOrEmpty(sInflowPatternID) && iFlg == 0) {
                            continue;
                        }

                        // By operator precedence this reads load > 0, or a pattern ID that is
                        // neither empty nor "0". Example: load 0 with pattern "0" adds no inflow,
                        // while load 2.5 with no pattern adds a DWF with base 2.5 and an empty
                        // pattern.
                        if (dblInflow > 0 || !string.IsNullOrEmpty(sInflowPatternID) && sInflowPatternID != "0") {
                            if (pJunction.Inflows == null) pJunction.Inflows = new Inflow();
                            if (pJunction.Inflows.DWFs == null) pJunction.Inflows.DWFs = new List<DWF>();

                            // Each qualifying slot appends its own DWF, so a row with three loaded
                            // slots yields three DWFs.
                            pJunction.Inflows.DWFs.Add(new DWF() { Base = dblInflow, Pat1 = sInflowPatternID });
                        }

                        // In ArcMapSewer, Flag : 0 means no peakfactors, 1 : Simple Peaking Factor, 2 : Population based
                        if (iFlg == 1)
                        {
                            // Flag 1 copies the simple factor and exponent from the run options.
                            // Every flagged slot overwrites PeakFactor and PeakExponent, so the
                            // last flagged slot in order 1 to 10 decides.
                            pJunction.PeakFactor = pParameter.PF_K;
                            pJunction.PeakExponent = pParameter.PF_P;
                        }
                        else if (iFlg == 2)
                        {
                            double fSrvArea = StringHandling.DBObj2Dbl(pRow["COVERAGE" + i2.ToString()]);
                            pJunction.PeakExponent = 1;
                            
                            // Population-based: PF = D + A / (B + (COVERAGEn × E / 1000)^C) with
                            // exponent 1. Example: coverage 4000, E 1, C 0.5, B 4, A 12, D 1 gives
                            // 4^0.5 = 2, denominator 6 and PF = 1 + 12/6 = 3. A zero denominator
                            // gives PF 1 instead of a division.
                            double dblHelp = pParameter.PF_B + Math.Pow((fSrvArea * pParameter.PF_E) / 1000.0, pParameter.PF_C);
                            if (dblHelp == 0) pJunction.PeakFactor = 1;
                            else pJunction.PeakFactor = pParameter.PF_D + pParameter.PF_A / dblHelp;
                        }
                    }

                    // Every row with an ID becomes a junction here, outfalls included; GetOutfalls
                    // splits them off afterwards.
                    pJunctList.Add(pJunction);
                }
            }

            return pJunctList;
        }
        /// <summary>
        /// Moves junctions whose IDs have an entry in the hydraulic manhole info table into a new
        /// outfall list and removes them from pJctList; ReadMHInfoTables puts MANHOLE.DBF rows with
        /// TYPE 2 into that table. Returns null, leaving pJctList untouched, when the table has no
        /// entries or the junction list is null or empty.
        /// </summary>
        private static List<Core.SWMM.Outfall> GetOutfalls(List<Core.SWMM.Junction> pJctList, CyneTra.Core.Info.InfoTable pInfoTable)
        {
            // Check if no information about Outfalls
            if (!(pInfoTable != null && pInfoTable.ElmInfos != null) || pInfoTable.ElmInfos.Count < 1) return null;
            // Check whether junction list is empty
            if (pJctList == null) return null;
            int iC = pJctList.Count;
            if (iC < 1) return null;
            // Cast to Outfalls
            List<Core.SWMM.Outfall> pOutfalls = new List<Core.SWMM.Outfall>();
            // Attention reverse loading
            for (int i = iC - 1; i >= 0; i--)
            {
                // The loop runs backwards so removing the current item never shifts an index still
                // to be visited; as a result outfalls come out in reverse junction order.
                CyneTra.Core.SWMM.Junction pJunction = pJctList[i];
                string sID = pJunction.AssetId;
                if (string.IsNullOrEmpty(sID)) continue;
                // Check if it is the outfall id
                if (!pInfoTable.ElmInfos.ContainsKey(sID)) continue;

                CyneTra.Core.SWMM.Outfall pOutfall = new CyneTra.Core.SWMM.Outfall();
                pOutfall.AssetId = sID;
                pOutfall.RimElv = pJunction.RimElv;
                pOutfall.Elevation = pJunction.Elevation;
                // Rim elevation, elevation and inflows carry over; the peaking values are not
                // copied to the outfall.
                pOutfall.Inflows = pJunction.Inflows;
                pOutfall.TimeSeries = "";
                pOutfalls.Add(pOutfall);
                // Remove from list of junc
                pJctList.Remove(pJunction);
            }
            return pOutfalls;
        }
        /// <summary>
        /// For each outfall reached by at least two conduits, moves the outfall 10 units outward
        /// and inserts a junction named &lt;outfall&gt;_ATOUTLET at its old position. All conduits
        /// that ended at the outfall are re-pointed to that junction, and one new 10-long conduit
        /// named &lt;first conduit&gt;_ATOUTLET links the junction to the moved outfall, so the
        /// outfall ends with a single incoming link. Outfalls with fewer than two incoming
        /// conduits, or whose first two conduits have no vertices, stay as they are.
        /// </summary>
        private static void FixOutfallGeometry(SWMMModelInfo pModelInfo)
        {
            if (!(pModelInfo != null && pModelInfo.Outfalls != null) || pModelInfo.Conduits == null) return;

            // Fix outfall geometry
            foreach (Core.SWMM.Outfall pOutfall in pModelInfo.Outfalls)
            {
                string sOutfallID = pOutfall.AssetId;
                if (string.IsNullOrEmpty(sOutfallID)) continue;

                // Get pipe
                List<Core.SWMM.Conduit> pCondList = pModelInfo.Conduits.Where(p => p.ToNodeId == sOutfallID).ToList();
                // Where/ToList never yields null, so only the count decides; outfalls with a
                // single incoming conduit are skipped.
                if (pCondList == null || pCondList.Count < 2) continue;

                Core.SWMM.Conduit pCond_0 = pCondList[0];
                if (pCond_0 == null || pCond_0.Points == null || pCond_0.Points.Count < 1) continue;

                // Only the first stored vertex of each of the first two conduits steers the new
                // position; further conduits are re-pointed but not sampled.
                Vertix pPt_Out_0 = new Vertix(pCond_0.Points[0].X, pCond_0.Points[0].Y);


                Core.SWMM.Conduit pCond_1 = pCondList[1];
                if (pCond_1 == null || pCond_1.Points == null || pCond_1.Points.Count < 1) continue;

                Vertix pPt_Out_1 = new Vertix(pCond_1.Points[0].X, pCond_1.Points[0].Y);
                Vertix pPt_Out_Old = new Vertix(pOutfall.X, pOutfall.Y);

                // Get new outfall node
                Vertix pPt_Out_New = GetNewOutfallVertix(pPt_Out_Old, pPt_Out_0, pPt_Out_1);
                if (pPt_Out_New == null) continue;

                pOutfall.X = pPt_Out_New.X;
                pOutfall.Y = pPt_Out_New.Y;

                // Create junction
                Core.SWMM.Junction pNewJunction = new Core.SWMM.Junction();
                // ActiveAssets relies on this suffix to tie the junction's active state to its
                // outfall.
                pNewJunction.AssetId = sOutfallID + "_ATOUTLET";
                pNewJunction.X = pPt_Out_Old.X;
                pNewJunction.Y = pPt_Out_Old.Y;
                pNewJunction.Elevation = pOutfall.Elevation;
                // The junction takes the outfall's elevation and a fixed depth of 10; this runs
                // after ReadLinkGeometry, so that depth is not recalculated from pipe inverts.
                pNewJunction.DepthMax = 10;

                if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<Core.SWMM.Junction>();
                pModelInfo.Junctions.Add(pNewJunction);

                // change pipe
                foreach (Core.SWMM.Conduit pCond in pCondList)
                {
                    // Re-pointing every incoming conduit, not just the two sampled, makes the new
                    // junction the outfall's only upstream node.
                    pCond.ToNodeId = pNewJunction.AssetId;
                }

                Core.SWMM.Conduit pConduit = new Core.SWMM.Conduit();
                // Named after the first sampled conduit. Both offsets take that conduit's outlet
                // offset, which with elevation offsets gives a level link at the old outlet
                // invert.
                pConduit.AssetId = pCond_0.AssetId + "_ATOUTLET";
                pConduit.FromNodeId = pNewJunction.AssetId;
                pConduit.ToNodeId = pOutfall.AssetId;
                // Length 10 matches the 10-unit shift applied in GetNewOutfallVertix.
                pConduit.Length = 10;
                pConduit.DepthMax = pCond_0.DepthMax;
                pConduit.InletOffset = pCond_0.OutletOffset;
                pConduit.OutletOffset = pCond_0.OutletOffset;
                pConduit.Roughness = pCond_0.Roughness;
                pConduit.Points = new List<Vertix>();
                // The link runs from the old outfall position, now the junction, to the new one.
                pConduit.Points.Add(pPt_Out_Old);
                pConduit.Points.Add(pPt_Out_New);

                pModelInfo.Conduits.Add(pConduit);
            }
        }

        /// <summary>
        /// For curves named as Acurve by any storage, divides each point's second value by its
        /// first. Example: a point (2, 10) becomes (2, 5), while a point with |x| ≤ 0.0001 such as
        /// (0, 10) keeps 10, avoiding a division by zero. It runs once on the base model before the
        /// scenario snapshot, so scenario copies carry converted curves, and a curve named only by
        /// a scenario wetwell set is not converted.
        /// </summary>
        private static void FixStorageCurve(SWMMModelInfo pModelInfo)
        {
            if (!(pModelInfo != null && pModelInfo.Curves != null) || pModelInfo.Storages == null) return;

            // Empty names are dropped, and a curve shared by several storages is converted only
            // once because the set holds each name once.
            HashSet<string> curveSet = pModelInfo.Storages.Select(p => p.Acurve).Where(p => !string.IsNullOrEmpty(p)).ToHashSet();
            if (curveSet.Count < 1) return;

            foreach (CyneTra.Editor.SWMM.Curve pCurve in pModelInfo.Curves)
            {
                string sID = pCurve.AssetId;
                if (string.IsNullOrEmpty(sID))
                {
                    continue;
                }

                if (!curveSet.Contains(sID))
                {
                    continue;
                }
                if (pCurve.Values == null || pCurve.Values.Length < 1)
                {
                    continue;
                }

                foreach (float[] fPts in pCurve.Values)
                {
                    // Each entry is read as a pair: index 0 is the divisor, index 1 the value
                    // being divided.
                    float x = fPts[0];
                    float fArea = fPts[1];
                    if (Math.Abs(x) > 0.0001f)
                    {
                        fPts[1] = fArea / x;
                    }
                }
            }
        }
        /// <summary>
        /// Returns a point 10 units from pPt0 along the bisector of the directions from pPt1 and
        /// pPt2 toward pPt0, pointing away from both. Example: pPt0 (0,0), pPt1 (-10,0), pPt2
        /// (0,-10) give directions (1,0) and (0,1), bisector (0.707, 0.707) and result (7.07,
        /// 7.07). When the directions cancel, as with pPt1 (-10,0) and pPt2 (10,0), the first
        /// direction (1,0) is used; when both points sit on pPt0, (0,1). Coordinates pass through
        /// single-precision Vector2.
        /// </summary>
        private static Vertix GetNewOutfallVertix(Vertix pPt0, Vertix pPt1, Vertix pPt2)
        {
            System.Numerics.Vector2 p1 = new System.Numerics.Vector2((float)pPt1.X, (float)pPt1.Y);
            System.Numerics.Vector2 p2 = new System.Numerics.Vector2((float)pPt2.X, (float)pPt2.Y);
            System.Numerics.Vector2 p0 = new System.Numerics.Vector2((float)pPt0.X, (float)pPt0.Y);

            float fDist = 10.0f;

            System.Numerics.Vector2 u1 = p0 - p1;
            System.Numerics.Vector2 u2 = p0 - p2;

            // A zero-length vector is not normalized; a reference point lying on pPt0 contributes
            // no direction.
            System.Numerics.Vector2 d1 = u1.Length() > 0f ? System.Numerics.Vector2.Normalize(u1) : System.Numerics.Vector2.Zero;
            System.Numerics.Vector2 d2 = u2.Length() > 0f ? System.Numerics.Vector2.Normalize(u2) : System.Numerics.Vector2.Zero;

            System.Numerics.Vector2 sum = d1 + d2;
            System.Numerics.Vector2 dir;

            if (sum.Length() > 0f)
            {
                dir = System.Numerics.Vector2.Normalize(sum);
            }
            else
            {
                dir = d1.Length() > 0f ? d1 : new System.Numerics.Vector2(0f, 1f);
            }

            System.Numerics.Vector2 p00 = p0 + dir * fDist;

            return new Vertix(p00.X, p00.Y);
        }

        /// <summary>
        /// Reads the seven peaking values from the first row of a DBF. A missing file, an
        /// unreadable table or zero rows return a PeakingParameter with its default values; rows
        /// after the first are ignored.
        /// </summary>
        private static PeakingParameter GetPeakingParameter(string sFile)
        {
            PeakingParameter pPeakParameter = new PeakingParameter();
            if (!System.IO.File.Exists(sFile)) return pPeakParameter;

            // Get table
            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable != null && pTable.Rows != null)
            {
                int iR = pTable.Rows.Count;
                // Only one record
                if (iR < 1) return pPeakParameter;

                DataRow pRow = pTable.Rows[0];
                pPeakParameter.PF_K = StringHandling.DBObj2Dbl(pRow["PF_K"]);
                pPeakParameter.PF_P = StringHandling.DBObj2Dbl(pRow["PF_P"]);
                pPeakParameter.PF_A = StringHandling.DBObj2Dbl(pRow["PF_A"]);
                pPeakParameter.PF_B = StringHandling.DBObj2Dbl(pRow["PF_B"]);
                pPeakParameter.PF_C = StringHandling.DBObj2Dbl(pRow["PF_C"]);
                pPeakParameter.PF_D = StringHandling.DBObj2Dbl(pRow["PF_D"]);
                pPeakParameter.PF_E = StringHandling.DBObj2Dbl(pRow["PF_E"]);
            }

            return pPeakParameter;
        }

        /// <summary>
        /// Reads a wetwell hydraulic table into storages; returns null for a missing or unreadable
        /// file. Elevation comes from the bottom elevation and DIAMETER fills both L and W. A TYPE
        /// of 0 gives CIRCLE, any other value TABULAR.
        /// </summary>
        private static List<Core.SWMM.Storage> GetStorages(string sFile)
        {
            if (!System.IO.File.Exists(sFile)) return null;

            // Get table
            List<Core.SWMM.Storage> pStrgList = null;
            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable != null && pTable.Rows != null)
            {
                pStrgList = new List<Core.SWMM.Storage>();

                int iR = pTable.Rows.Count;
                for (int i = 0; i < iR; i++)
                {
                    DataRow pRow = pTable.Rows[i];

                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    Core.SWMM.Storage pStrg = new Core.SWMM.Storage();
                    pStrg.AssetId = sID;
                    pStrg.Elevation = StringHandling.DBObj2Dbl(pRow["BTM_ELEV"]);  // Elevation
                    pStrg.DepthMax = StringHandling.DBObj2Dbl(pRow["MAX_LEVEL"]);
                    pStrg.DepthInit = StringHandling.DBObj2Dbl(pRow["INIT_LEVEL"]);  // init water depth
                    pStrg.Acurve = StringHandling.DBObj2Str(pRow["CURVE"]);

                    double dblValue = StringHandling.DBObj2Dbl(pRow["DIAMETER"]);
                    int iStorageType = 0; //  0 circle, 1 square
                    // TYPE is read only when the cell holds a value, so an empty cell keeps 0 and
                    // gives a circle.
                    if (pRow["TYPE"] != null && pRow["TYPE"] != DBNull.Value)
                        iStorageType = StringHandling.DBObj2Int(pRow["TYPE"]);

                    StorageShape pStrgShp = pStrg.StorageShape;
                    pStrgShp.L = dblValue;
                    pStrgShp.W = dblValue;
                    if (iStorageType == 0)
                    {
                        pStrgShp.Shape = StorageType.CIRCLE;
                    }
                    else
                    {
                        pStrgShp.Shape = StorageType.TABULAR;
                    }

                    // read storage shape：
                    pStrg.StorageShape = pStrgShp;


                    pStrgList.Add(pStrg);
                }
            }

            return pStrgList;
        }

        /// <summary>
        /// Reads a pipe hydraulic table into conduits, both for the base pipes and for scenario
        /// pipe sets. FROM_INV and TO_INV become inlet and outlet offsets, which the model treats
        /// as elevations. End nodes and geometry are not in this table; for the base model
        /// ReadLinkGeometry and ReadLinkCoordinates add them. Returns null for a missing or
        /// unreadable file.
        /// </summary>
        private static List<Core.SWMM.Conduit> GetConduits(string sFile, CyneTra.Core.Info.InfoTable pInfoTable, bool bUSUnit)
        {
            if (!System.IO.File.Exists(sFile)) return null;

            List<Core.SWMM.Conduit> pCondList = null;

            string sMsg = "";
            Dictionary<string, CyneTra.Core.Info.ElementInfo> pElmInfos = null;
            if (pInfoTable != null) pElmInfos = pInfoTable.ElmInfos;

            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable != null && pTable.Rows != null)
            {
                pCondList = new List<Core.SWMM.Conduit>();

                int iR = pTable.Rows.Count;
                for (int i = 0; i < iR; i++)
                {
                    DataRow pRow = pTable.Rows[i];

                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    Core.SWMM.Conduit pConduit = new Core.SWMM.Conduit();
                    pConduit.AssetId = sID;
                    pConduit.Length = StringHandling.DBObj2Dbl(pRow["LENGTH"]);
                    pConduit.InletOffset = StringHandling.DBObj2Dbl(pRow["FROM_INV"]);
                    pConduit.OutletOffset = StringHandling.DBObj2Dbl(pRow["TO_INV"]);
                    pConduit.Roughness = StringHandling.DBObj2Dbl(pRow["COEFF"]);

                    // Pipe diameter
                    double dblHelp = StringHandling.DBObj2Dbl(pRow["DIAMETER"]);
                    // DIAMETER is divided by 12 in US units and by 1000 otherwise: 24 gives 2, 300
                    // gives 0.3.
                    pConduit.DepthMax = bUSUnit ? dblHelp / 12 : dblHelp / 1000;

                    // Get roughness for box pipe
                    bool bIsBoxPipe = false;
                    // The box flag is a TYPE value of 1 in this ID's element data in the pipe info
                    // table, which ReadPipeInfoTables copies from PIPE.DBF when TYPE is among the
                    // table's fields. No table or no entry leaves the section as created.
                    if (pElmInfos != null && pElmInfos.ContainsKey(sID) && pElmInfos[sID].ElmInfo != null)
                    {
                        bIsBoxPipe = pElmInfos[sID].ElmInfo.ContainsKey("TYPE") && StringHandling.DBObj2Int(pElmInfos[sID].ElmInfo["TYPE"]) == 1;
                    }
                    if (bIsBoxPipe)
                    {
                        // For a box pipe the COEFF value moves into G2 and the roughness is set to
                        // the fixed value 0.011.
                        pConduit.XSection.Shape = XsectType.RECT_CLOSED;
                        pConduit.XSection.G2 = pConduit.Roughness;
                        pConduit.Roughness = 0.011;
                    }

                    pCondList.Add(pConduit);
                }
            }

            return pCondList;
        }

        /// <summary>
        /// Creates one pump per row and, for each, a pump curve added to the model's curves.
        /// CAPACITY &gt; 0 gives a constant-flow curve with points (0, capacity) and (100,
        /// capacity); otherwise a PV curve from the head and flow columns. End nodes and geometry
        /// come later from the link tables. Returns null for a missing or unreadable file.
        /// </summary>
        private static List<Core.SWMM.Pump> GetPumps(string sFile, SWMMModelInfo pModelInfo)
        {
            if (!File.Exists(sFile)) return null;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null || pTable.Rows == null) return null;

            // The dictionary is built once, so curves added in this loop are not part of the name
            // check; it covers curves present before the call, such as those from CURVE.DBF.
            Dictionary<string, object> dicCurv = pModelInfo.GetCurveDictionary();

            List<Core.SWMM.Pump> pPumpList = new List<Core.SWMM.Pump>();

            int iR = pTable.Rows.Count;
            for (int i = 0; i < iR; i++)
            {
                DataRow pRow = pTable.Rows[i];

                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                //  PumpID = curve EntityName
                string sCurvID = GetPumpCurveID(sID, dicCurv);
                // GetPumpCurveID returns a non-empty ID whenever sID is non-empty, so every pump
                // gets a curve.
                if (!string.IsNullOrEmpty(sCurvID))
                {
                    if (pModelInfo.Curves == null) pModelInfo.Curves = new List<Curve>();

                    Curve pCurve = new CyneTra.Editor.SWMM.Curve();
                    pCurve.AssetId = sCurvID;
                    pCurve.Description = "Pump Curve for Pump " + sID;
                    // Curve category：PUMP
                    pCurve.Type = CurveType.PUMP;

                    float fCapacity = StringHandling.DBObj2Float(pRow["CAPACITY"]);

                    if (fCapacity > 0)
                    {
                        pCurve.PumpType = PumpCurveType.Constant_Flow;

                        pCurve.AddPoint(0, fCapacity);
                        pCurve.AddPoint(100, fCapacity);
                    }
                    else
                    {
                        pCurve.PumpType = PumpCurveType.PV_Curve;
                        float fShutoffHead = StringHandling.DBObj2Float(pRow["SHUT_HEAD"]);  //  AKA Shutoff head
                        float fDesignHead = StringHandling.DBObj2Float(pRow["DSGN_HEAD"]);
                        float fDesignFlow = StringHandling.DBObj2Float(pRow["DSGN_FLOW"]);

                        // With a shutoff head the curve gets three points (SHUT_HEAD, 0),
                        // (DSGN_HEAD, DSGN_FLOW) and (HIGH_HEAD, HIGH_FLOW), e.g. (30, 0), (20,
                        // 50), (10, 80), sorted after adding. Without one, only the design point
                        // is added.
                        if (fShutoffHead > 0)
                        {
                            float fHighHeadHead = StringHandling.DBObj2Float(pRow["HIGH_HEAD"]);
                            float fHighHeadFlow = StringHandling.DBObj2Float(pRow["HIGH_FLOW"]);
                            pCurve.AddPoint(fShutoffHead, 0);
                            pCurve.AddPoint(fDesignHead, fDesignFlow);
                            pCurve.AddPoint(fHighHeadHead, fHighHeadFlow);
                            // It is important to order the points so progressive piece-wise segments can be developed
                            pCurve.SortPoints();
                        }
                        else
                        {
                            pCurve.AddPoint(fDesignHead, fDesignFlow);
                        }
                    }

                    pModelInfo.Curves.Add(pCurve);
                }

                Core.SWMM.Pump pPump = new Core.SWMM.Pump();
                pPump.AssetId = sID;
                pPump.Curve = sCurvID;
                pPumpList.Add(pPump);
            }

            return pPumpList;
        }
        /// <summary>
        /// Keeps the pump ID as the curve ID unless a curve already uses it, then tries
        /// &lt;id&gt;_CUV1, &lt;id&gt;_CUV2 and so on. Example: with curves P1 and P1_CUV1 present,
        /// pump P1 gets P1_CUV2.
        /// </summary>
        private static string GetPumpCurveID(string sPumpID, Dictionary<string, object> pCurveDict)
        {
            // Check item
            if (!pCurveDict.ContainsKey(sPumpID)) return sPumpID;
            // change id 
            int iC = 1;
            string sCurvID = sPumpID + "_CUV" + iC.ToString();
            while (pCurveDict.ContainsKey(sCurvID))
            {
                iC++;
                sCurvID = sPumpID + "_CUV" + iC.ToString();
            }

            return sCurvID;
        }

        /// <summary>
        /// Copies X,Y from NODE.DBF onto junctions, storages and outfalls by ID. Lookup order is
        /// junction, storage, outfall, so an ID found in an earlier dictionary is not set in a
        /// later one, and IDs in none are ignored. It must run after GetOutfalls, because outfall
        /// IDs are no longer junctions by then.
        /// </summary>
        private static void ReadNodeCoordinates(SWMMModelInfo pModelInfo, string sFile)
        {
            if (!File.Exists(sFile)) return;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null) return;

            if (pTable == null || pTable.Rows == null) return;

            Dictionary<string, Core.SWMM.Junction> pJuncDict = pModelInfo.GetJunctionDictionary();
            Dictionary<string, Core.SWMM.Outfall> pOutfallDict = pModelInfo.GetOutfallDictionary();
            Dictionary<string, Core.SWMM.Storage> pStorgDict = pModelInfo.GetStorageDictionary();

            int iR = pTable.Rows.Count;
            for (int i = 0; i < iR; i++)
            {
                DataRow pRow = pTable.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                double dblX = StringHandling.DBObj2Dbl(pRow["X"]);
                double dblY = StringHandling.DBObj2Dbl(pRow["Y"]);

                if (pJuncDict.ContainsKey(sID))
                {
                    pJuncDict[sID].X = dblX;
                    pJuncDict[sID].Y = dblY;
                }
                else if (pStorgDict.ContainsKey(sID))
                {
                    pStorgDict[sID].X = dblX;
                    pStorgDict[sID].Y = dblY;
                }
                else if (pOutfallDict.ContainsKey(sID))
                {
                    pOutfallDict[sID].X = dblX;
                    pOutfallDict[sID].Y = dblY;
                }
            }
        }

        /// <summary>
        /// Sets FROM and To node IDs on conduits and pumps from LINK.DBF, and for conduits lowers
        /// the junction at each end so its bottom reaches that pipe end's invert. rMhOffset adds
        /// extra depth below the invert and defaults to 0. Only junctions are adjusted; storages
        /// and outfalls at pipe ends keep their values.
        /// </summary>
        private static void ReadLinkGeometry(SWMMModelInfo pModelInfo, string sFile, double rMhOffset = 0)
        {
            if (!File.Exists(sFile)) return;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null) return;
            if (pTable == null || pTable.Rows == null) return;

            Dictionary<string, Core.SWMM.Junction> pJuncDict = pModelInfo.GetJunctionDictionary();
            Dictionary<string, Core.SWMM.Conduit> pCondDict = pModelInfo.GetPipeDictionary();
            Dictionary<string, Core.SWMM.Pump> pPumpDict = pModelInfo.GetPumpDictionary();

            int iR = pTable.Rows.Count;
            for (int i = 0; i < iR; i++)
            {
                DataRow pRow = pTable.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                string sFrom = StringHandling.DBObj2Str(pRow["FROM"]);
                string sTo = StringHandling.DBObj2Str(pRow["To"]);

                if (pCondDict.ContainsKey(sID))
                {
                    pCondDict[sID].FromNodeId = sFrom;
                    pCondDict[sID].ToNodeId = sTo;

                    // Lower the manhole bottom to the pipe invert
                    if (pJuncDict.ContainsKey(sFrom))
                    {
                        // Depth is rim minus invert plus offset, clamped at 0. Example: rim 100
                        // and inlet invert 97.5 give depth 2.5 and, if DepthMax was smaller,
                        // elevation 97.5; a later pipe with invert 98 gives 2 and changes nothing.
                        double dblDepth = pJuncDict[sFrom].RimElv - pCondDict[sID].InletOffset + rMhOffset;
                        if (dblDepth < 0) dblDepth = 0;
                        // Applied only when the junction's DepthMax is below that depth; DepthMax
                        // then takes that depth, so the rim stays and the deepest pipe decides.
                        if (pJuncDict[sFrom].DepthMax < dblDepth)
                        {
                            pJuncDict[sFrom].Elevation = pJuncDict[sFrom].RimElv - dblDepth;
                            pJuncDict[sFrom].DepthMax = dblDepth;
                        }
                    }
                    if (pJuncDict.ContainsKey(sTo))
                    {
                        // The same rule at the downstream end, using the outlet offset.
                        double dblDepth = pJuncDict[sTo].RimElv - pCondDict[sID].OutletOffset + rMhOffset;
                        if (dblDepth < 0) dblDepth = 0;
                        if (pJuncDict[sTo].DepthMax < dblDepth)
                        {
                            pJuncDict[sTo].Elevation = pJuncDict[sTo].RimElv - dblDepth;
                            pJuncDict[sTo].DepthMax = dblDepth;
                        }
                    }
                }
                else if (pPumpDict.ContainsKey(sID))
                {
                    // Pumps get end nodes only; no depth adjustment applies to them.
                    pPumpDict[sID].FromNodeId = sFrom;
                    pPumpDict[sID].ToNodeId = sTo;
                }
            }
        }

        /// <summary>
        /// Appends VERTEX.DBF points to conduit and pump geometry by ID; points are added to any
        /// existing list rather than replacing it.
        /// </summary>
        private static void ReadLinkCoordinates(SWMMModelInfo pModelInfo, string sFile)
        {
            if (!File.Exists(sFile)) return;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null) return;
            if (pTable == null || pTable.Rows == null) return;

            DataView pView = pTable.DefaultView;
            // Sorting by ID then SEQ makes each link's vertices arrive in sequence order, so
            // Points[0] is the lowest-SEQ vertex that FixOutfallGeometry samples. The table needs
            // ID and SEQ columns for this sort.
            pView.Sort = "ID ASC, SEQ ASC";

            // Map
            Dictionary<string, Core.SWMM.Conduit> pCondDict = pModelInfo.GetPipeDictionary();
            Dictionary<string, Core.SWMM.Pump> pPumpDict = pModelInfo.GetPumpDictionary();
            foreach (DataRowView pItem in pView)
            {
                DataRow pRow = pItem.Row;
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                double dblX = StringHandling.DBObj2Dbl(pRow["X"]);
                double dblY = StringHandling.DBObj2Dbl(pRow["Y"]);

                if (pCondDict.ContainsKey(sID))
                {
                    if (pCondDict[sID].Points == null) pCondDict[sID].Points = new List<Vertix>();
                    pCondDict[sID].Points.Add(new Vertix(dblX, dblY));
                }
                else if (pPumpDict.ContainsKey(sID))
                {
                    if (pPumpDict[sID].Points == null) pPumpDict[sID].Points = new List<Vertix>();
                    pPumpDict[sID].Points.Add(new Vertix(dblX, dblY));
                }
            }
        }
        /// <summary>
        /// Applies the RUNOPT.DBF row whose ID equals sDatasetID exactly, case included, to the
        /// flow unit and the seven peaking values. If several rows match the last wins; if none
        /// match, neither object is touched. Called with BASE for the base model and with a
        /// scenario's OPTION_SET for scenario copies.
        /// </summary>
        private static void ReadRunOptions(SWMMModelInfo pModelInfo, PeakingParameter pPeakParameter, string sPath, string sDatasetID)
        {
            string sFile = System.IO.Path.Combine(sPath, "RUNOPT.DBF");
            if (!System.IO.File.Exists(sFile)) return;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null) return;
            if (pTable == null || pTable.Rows == null) return;

            int iR = pTable.Rows.Count;
            for (int i = 0; i < iR; i++)
            {
                DataRow pRow = pTable.Rows[i];

                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID) || sID != sDatasetID) continue;

                if (pModelInfo.OptionSimulation == null) pModelInfo.OptionSimulation = new Core.SWMM.OptionSimulation();
                if (pModelInfo.OptionSimulation.OptionGeneral == null) pModelInfo.OptionSimulation.OptionGeneral = new Core.SWMM.OptionGeneral();

                // Flow unit
                int iFlow = StringHandling.DBObj2Int(pRow["FLOW_UNIT"]);
                // CFS is the fallback for any code not listed below, such as 0 or 4; codes 2 and 3
                // both give MGD, and 6, 8 and 9 all give CMS.
                pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = SWMMFlowUnit.CFS;
                if (iFlow == 1)
                    pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = SWMMFlowUnit.GPM;
                else if (iFlow == 2 || iFlow == 3)
                    pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = SWMMFlowUnit.MGD;
                else if (iFlow == 5)
                    pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = SWMMFlowUnit.LPS;
                else if (iFlow == 6)
                    pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = SWMMFlowUnit.CMS;
                else if (iFlow == 7)
                    pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = SWMMFlowUnit.MLD;
                else if (iFlow == 8)
                    pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = SWMMFlowUnit.CMS;
                else if (iFlow == 9)
                    pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = SWMMFlowUnit.CMS;

                // Peaking parameters
                pPeakParameter.PF_K = StringHandling.DBObj2Dbl(pRow["PF_K"]);
                // These overwrite the caller's PeakingParameter, which is why ImportScenario hands
                // in a copy for each scenario.
                pPeakParameter.PF_P = StringHandling.DBObj2Dbl(pRow["PF_P"]);
                pPeakParameter.PF_A = StringHandling.DBObj2Dbl(pRow["PF_A"]);
                pPeakParameter.PF_B = StringHandling.DBObj2Dbl(pRow["PF_B"]);
                pPeakParameter.PF_C = StringHandling.DBObj2Dbl(pRow["PF_C"]);
                pPeakParameter.PF_D = StringHandling.DBObj2Dbl(pRow["PF_D"]);
                pPeakParameter.PF_E = StringHandling.DBObj2Dbl(pRow["PF_E"]);
            }
        }

        // General field, then can be configured
        private static void ImportInfoTables(string sPath) {
            // The four readers are independent of each other; each returns early on a missing file
            // or info table.
            ReadMHInfoTables(sPath);
            ReadWetWellInfoTables(sPath);
            ReadPipeInfoTables(sPath);
            ReadPumpInfoTables(sPath);
        }

        /// <summary>
        /// Extends the sewer and hydraulic manhole info tables with every MANHOLE.DBF column that
        /// has no same-named property, ignoring case, on a new asset object of that type, then
        /// stores each row's values for those fields by ID. Rows with TYPE 2 go to the hydraulic
        /// table, all others to the sewer table; GetOutfalls later treats IDs in the hydraulic
        /// table as outfalls.
        /// </summary>
        private static void ReadMHInfoTables(string sPath)
        {
            // ID,DESCRIPT,RIM_ELEV,BTM_ELEV,WATER_DEPTHINIT_LVL,MAX_LEVEL,TYPE
            string sFile = System.IO.Path.Combine(sPath, "MANHOLE.DBF");
            if (!File.Exists(sFile)) return;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null) return;

            // Create infotable 
            CyneTra.Core.Info.InfoTable pSInfoTable = ModelService.GetInstance().GetInfoTable((int)EnumAssetType.MAN_SEW);
            if (pSInfoTable == null) return;
            CyneTra.Core.Info.InfoTable pHydInfoTable = ModelService.GetInstance().GetInfoTable((int)EnumAssetType.MAN_HYD);
            if (pHydInfoTable == null) return;

            if (pSInfoTable.TableInfo == null) pSInfoTable.TableInfo = new TableInfo();
            if (pHydInfoTable.TableInfo == null) pHydInfoTable.TableInfo = new TableInfo();

            object pObject = ModelWrapper.GetNewAssetObject(false, (int)EnumAssetType.MAN_SEW);
            IEnumerable<PropertyInfo> pProps = null;
            if (pObject != null)
            {
                pProps = pObject.GetType().GetProperties();
            }

            object pObject_Hyd = ModelWrapper.GetNewAssetObject(false, (int)EnumAssetType.MAN_HYD);
            IEnumerable<PropertyInfo> pProps_Hyd = null;
            if (pObject_Hyd != null)
            {
                pProps_Hyd = pObject_Hyd.GetType().GetProperties();
            }

            foreach (DataColumn pColumn in pTable.Columns)
            {
                string sName = pColumn.ColumnName;
                Type type = pColumn.DataType;

                // ID, DESCRIPT and ELEVATION are never added as extra fields.
                if (sName == "ID" || sName == "DESCRIPT" || sName == "ELEVATION") continue;
                // Check if it is in the existing model
                if (!pProps.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    // Each column is checked against each asset type's properties separately, so
                    // it may become a field in one table and not the other.
                    pSInfoTable.TableInfo.AddField(sName, type);
                }

                // Check if it is in existing model
                if (!pProps_Hyd.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    pHydInfoTable.TableInfo.AddField(sName, type);
                }
            }

            // Modify manhole infotable
            if (pSInfoTable.ElmInfos == null) pSInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();
            if (pHydInfoTable.ElmInfos == null) pHydInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();

            int iR = pTable.Rows.Count;
            // The field list comes from the sewer table and serves both branches, so a
            // hydraulic-table row receives values for the sewer table's fields.
            List<Core.Info.FieldInfo> pFieldList = pSInfoTable.TableInfo.Fields;
            for (int i = 0; i < iR; i++)
            {
                DataRow pRow = pTable.Rows[i];

                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                int iType = 0;
                // An empty TYPE cell counts as 0 and sends the row to the sewer table.
                if (pRow["TYPE"] != null && pRow["TYPE"] != DBNull.Value)
                    iType = StringHandling.DBObj2Int(pRow["TYPE"]);

                if (iType == 2)
                {
                    // Entries are created on demand and merged into if present, so values already
                    // stored under the same ID remain unless a field is written again.
                    if (!pHydInfoTable.ElmInfos.ContainsKey(sID)) pHydInfoTable.ElmInfos[sID] = new ElementInfo();
                    if (pHydInfoTable.ElmInfos[sID] == null) pHydInfoTable.ElmInfos[sID] = new ElementInfo();
                    if (pHydInfoTable.ElmInfos[sID].ElmInfo == null) pHydInfoTable.ElmInfos[sID].ElmInfo = new Dictionary<string, object>();

                    foreach (Core.Info.FieldInfo pField in pFieldList)
                    {
                        // Fields already in the table but absent from MANHOLE.DBF are skipped.
                        if (!pTable.Columns.Contains(pField.Name)) continue;
                        // Null and DBNull cells are skipped, leaving any earlier value for that
                        // field.
                        if (pRow[pField.Name] == null || pRow[pField.Name] == DBNull.Value) continue;

                        pHydInfoTable.ElmInfos[sID].ElmInfo[pField.Name] = pRow[pField.Name];
                    }
                }
                else
                {
                    if (!pSInfoTable.ElmInfos.ContainsKey(sID)) pSInfoTable.ElmInfos[sID] = new ElementInfo();
                    if (pSInfoTable.ElmInfos[sID] == null) pSInfoTable.ElmInfos[sID] = new ElementInfo();
                    if (pSInfoTable.ElmInfos[sID].ElmInfo == null) pSInfoTable.ElmInfos[sID].ElmInfo = new Dictionary<string, object>();

                    foreach (Core.Info.FieldInfo pField in pFieldList)
                    {
                        if (!pTable.Columns.Contains(pField.Name)) continue;
                        if (pRow[pField.Name] == null || pRow[pField.Name] == DBNull.Value) continue;

                        pSInfoTable.ElmInfos[sID].ElmInfo[pField.Name] = pRow[pField.Name];
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as the manhole reader for WWELL.DBF and the wetwell info table, without the
        /// TYPE split: every row with an ID gets an entry.
        /// </summary>
        private static void ReadWetWellInfoTables(string sPath)
        {
            // ID,DESCRIPT,RIM_ELEV,BTM_ELEV,INIT_LEVEL,MAX_LEVEL,PUMP_ON,PUMP_OFF,MH_ID
            string sFile = System.IO.Path.Combine(sPath, "WWELL.DBF");
            if (!File.Exists(sFile)) return;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null) return;

            // Create the infotable 
            CyneTra.Core.Info.InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)EnumAssetType.WETWELL);
            if (pInfoTable == null) return;

            if (pInfoTable.TableInfo == null) pInfoTable.TableInfo = new TableInfo();

            object pObject = ModelWrapper.GetNewAssetObject(false, (int)EnumAssetType.WETWELL);
            IEnumerable<PropertyInfo> pProps = null;
            if (pObject != null)
            {
                pProps = pObject.GetType().GetProperties();
            }

            foreach (DataColumn pColumn in pTable.Columns)
            {
                string sName = pColumn.ColumnName;
                Type type = pColumn.DataType;

                if (sName == "ID" || sName == "DESCRIPT" || sName == "ELEVATION") continue;
                // Check if it is in the existing model
                if (!pProps.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    pInfoTable.TableInfo.AddField(sName, type);
                }
            }

            if (pInfoTable.ElmInfos == null) pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();
            int iR = pTable.Rows.Count;
            List<Core.Info.FieldInfo> pFieldList = pInfoTable.TableInfo.Fields;
            for (int i = 0; i < iR; i++)
            {
                DataRow pRow = pTable.Rows[i];

                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                if (!pInfoTable.ElmInfos.ContainsKey(sID)) pInfoTable.ElmInfos[sID] = new ElementInfo();
                if (pInfoTable.ElmInfos[sID] == null) pInfoTable.ElmInfos[sID] = new ElementInfo();
                if (pInfoTable.ElmInfos[sID].ElmInfo == null) pInfoTable.ElmInfos[sID].ElmInfo = new Dictionary<string, object>();

                foreach (Core.Info.FieldInfo pField in pFieldList)
                {
                    if (!pTable.Columns.Contains(pField.Name)) continue;
                    if (pRow[pField.Name] == null || pRow[pField.Name] == DBNull.Value) continue;

                    pInfoTable.ElmInfos[sID].ElmInfo[pField.Name] = pRow[pField.Name];
                }
            }
        }

        /// <summary>
        /// Same scheme for PIPE.DBF and the pipe info table; GetConduits reads a TYPE entry from
        /// this table to detect box pipes, so this must run before conduits are read.
        /// </summary>
        private static void ReadPipeInfoTables(string sPath)
        {
            string sFile = System.IO.Path.Combine(sPath, "PIPE.DBF");
            if (!File.Exists(sFile)) return;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null) return;

            // Create the infotable 
            CyneTra.Core.Info.InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)EnumAssetType.PIPE);
            if (pInfoTable == null) return;

            if (pInfoTable.TableInfo == null) pInfoTable.TableInfo = new TableInfo();

            object pObject = ModelWrapper.GetNewAssetObject(false, (int)EnumAssetType.PIPE);
            IEnumerable<PropertyInfo> pProps = null;
            if (pObject != null)
            {
                pProps = pObject.GetType().GetProperties();
            }

            foreach (DataColumn pColumn in pTable.Columns)
            {
                string sName = pColumn.ColumnName;
                Type type = pColumn.DataType;

                if (sName == "ID" || sName == "DESCRIPT" || sName == "ELEVATION") continue;
                // Check if it is in the existing model
                if (!pProps.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    pInfoTable.TableInfo.AddField(sName, type);
                }
            }

            if (pInfoTable.ElmInfos == null) pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();
            int iR = pTable.Rows.Count;
            List<Core.Info.FieldInfo> pFieldList = pInfoTable.TableInfo.Fields;
            for (int i = 0; i < iR; i++)
            {
                DataRow pRow = pTable.Rows[i];

                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                if (!pInfoTable.ElmInfos.ContainsKey(sID)) pInfoTable.ElmInfos[sID] = new ElementInfo();
                if (pInfoTable.ElmInfos[sID] == null) pInfoTable.ElmInfos[sID] = new ElementInfo();
                if (pInfoTable.ElmInfos[sID].ElmInfo == null) pInfoTable.ElmInfos[sID].ElmInfo = new Dictionary<string, object>();

                foreach (Core.Info.FieldInfo pField in pFieldList)
                {
                    if (!pTable.Columns.Contains(pField.Name)) continue;
                    if (pRow[pField.Name] == null || pRow[pField.Name] == DBNull.Value) continue;

                    pInfoTable.ElmInfos[sID].ElmInfo[pField.Name] = pRow[pField.Name];
                }
            }
        }

        /// <summary>
        /// Same scheme for PUMP.DBF and the pump info table.
        /// </summary>
        private static void ReadPumpInfoTables(string sPath)
        {
            string sFile = System.IO.Path.Combine(sPath, "PUMP.DBF");
            if (!File.Exists(sFile)) return;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null) return;

            // Create infotable 
            CyneTra.Core.Info.InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)EnumAssetType.PUMP);
            if (pInfoTable == null) return;

            if (pInfoTable.TableInfo == null) pInfoTable.TableInfo = new TableInfo();

            object pObject = ModelWrapper.GetNewAssetObject(false, (int)EnumAssetType.PUMP);
            IEnumerable<PropertyInfo> pProps = null;
            if (pObject != null)
            {
                pProps = pObject.GetType().GetProperties();
            }

            foreach (DataColumn pColumn in pTable.Columns)
            {
                string sName = pColumn.ColumnName;
                Type type = pColumn.DataType;

                if (sName == "ID" || sName == "DESCRIPT" || sName == "ELEVATION") continue;
                // Check if it is in the existing model

                if (!pProps.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    pInfoTable.TableInfo.AddField(sName, type);
                }
            }

            if (pInfoTable.ElmInfos == null) pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();
            int iR = pTable.Rows.Count;
            List<Core.Info.FieldInfo> pFieldList = pInfoTable.TableInfo.Fields;
            for (int i = 0; i < iR; i++)
            {
                DataRow pRow = pTable.Rows[i];

                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                if (!pInfoTable.ElmInfos.ContainsKey(sID)) pInfoTable.ElmInfos[sID] = new ElementInfo();
                if (pInfoTable.ElmInfos[sID] == null) pInfoTable.ElmInfos[sID] = new ElementInfo();
                if (pInfoTable.ElmInfos[sID].ElmInfo == null) pInfoTable.ElmInfos[sID].ElmInfo = new Dictionary<string, object>();

                foreach (Core.Info.FieldInfo pField in pFieldList)
                {
                    if (!pTable.Columns.Contains(pField.Name)) continue;
                    // Unlike the other readers, null and DBNull cells are stored as they come
                    // rather than skipped.
                    pInfoTable.ElmInfos[sID].ElmInfo[pField.Name] = pRow[pField.Name];
                }
            }
        }

        /// <summary>
        /// Writes one scenario's model to its run folder and then to the asset service's
        /// alternative-model store. Returns false without writing when no run path is found for the
        /// scenario name; otherwise returns the result of the second save.
        /// </summary>
        private static bool SaveScenario(ScenarioInfo pScenInfo, SWMMModelInfo pModelInfo)
        {
            string sRunPath = AssetService.GetInstance().GetModelRunPath(pScenInfo.Name, true);
            if (string.IsNullOrEmpty(sRunPath)) return false;

            pModelInfo.SaveData(sRunPath);

            return AssetService.GetInstance().SaveAlternativeModelData(pScenInfo, pModelInfo);
        }

        // Read manhole information
        private static void UpdateManholes(SWMMModelInfo pModelInfo, List<Core.SWMM.Junction> pJunctions)
        {
            // RimElv and Inflows, and for junctions the peaking values, are taken from the scenario,
            // for junctions and outfalls with matching IDs. Duplicate IDs in pJunctions make
            // ToDictionary throw.
            if (pModelInfo == null || pJunctions == null) return;

            // pJunctions comes straight from GetJunctions without the outfall split, so outfall
            // IDs are still in it and are matched against Outfalls below.
            Dictionary<string, Core.SWMM.Junction> dictJunc = pJunctions.ToDictionary(p => p.AssetId);

            // junctions
            if (pModelInfo.Junctions != null)
            {
                foreach (Core.SWMM.Junction pJunc in pModelInfo.Junctions)
                {
                    string sID = pJunc.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;

                    if (!dictJunc.ContainsKey(sID)) continue;

                    // Elevation and DepthMax keep the values set from the base pipes, even when
                    // the scenario changes the rim elevation.
                    pJunc.RimElv = dictJunc[sID].RimElv;
                    pJunc.Inflows = dictJunc[sID].Inflows;
                    pJunc.PeakFactor = dictJunc[sID].PeakFactor;
                    pJunc.PeakExponent = dictJunc[sID].PeakExponent;
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                foreach (Core.SWMM.Outfall pOutfall in pModelInfo.Outfalls)
                {
                    string sID = pOutfall.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;

                    if (!dictJunc.ContainsKey(sID)) continue;

                    pOutfall.RimElv = dictJunc[sID].RimElv;
                    pOutfall.Inflows = dictJunc[sID].Inflows;
                }
            }
        }

        // Update the storage information
        private static void UpdateStorages(SWMMModelInfo pModelInfo, List<Core.SWMM.Storage> pStorages)
        {
            if (pModelInfo == null || pStorages == null) return;

            // Duplicate IDs in pStorages make ToDictionary throw. Only storages already in the
            // base model are updated; IDs found only in the scenario file are ignored.
            Dictionary<string, Core.SWMM.Storage> dictNode = pStorages.ToDictionary(p => p.AssetId);

            // storages
            if (pModelInfo.Storages != null)
            {
                foreach (Core.SWMM.Storage pStrg in pModelInfo.Storages)
                {
                    string sID = pStrg.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;

                    if (!dictNode.ContainsKey(sID)) continue;

                    pStrg.Elevation = dictNode[sID].Elevation;
                    pStrg.DepthMax = dictNode[sID].DepthMax;
                    pStrg.DepthInit = dictNode[sID].DepthInit;

                    // Acurve only names a curve; the curves themselves come from the base
                    // snapshot.
                    pStrg.Acurve = dictNode[sID].Acurve;

                    pStrg.L = dictNode[sID].L;
                    pStrg.W = dictNode[sID].W;
                    pStrg.Shape = dictNode[sID].Shape;
                }
            }
        }
        /// <summary>
        /// Overlays length, offsets, roughness, depth and cross-section from a scenario pipe set
        /// onto base conduits with matching IDs. End nodes and Points are left alone, so the base
        /// topology, including conduits re-pointed to _ATOUTLET junctions, is kept. The added
        /// _ATOUTLET conduits appear in no pipe file and keep their base values. Duplicate IDs make
        /// ToDictionary throw.
        /// </summary>
        private static void UpdateConduits(SWMMModelInfo pModelInfo, List<Core.SWMM.Conduit> pConduits)
        {
            if (pModelInfo == null || pConduits == null) return;

            Dictionary<string, Core.SWMM.Conduit> dictNode = pConduits.ToDictionary(p => p.AssetId);

            // conduits
            if (pModelInfo.Conduits != null)
            {
                foreach (Core.SWMM.Conduit pCond in pModelInfo.Conduits)
                {
                    string sID = pCond.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;

                    if (!dictNode.ContainsKey(sID)) continue;

                    pCond.Length = dictNode[sID].Length;
                    pCond.InletOffset = dictNode[sID].InletOffset;
                    pCond.OutletOffset = dictNode[sID].OutletOffset;
                    pCond.Roughness = dictNode[sID].Roughness;
                    pCond.DepthMax = dictNode[sID].DepthMax;
                    pCond.XSection = dictNode[sID].XSection;
                }
            }
        }

        /// <summary>
        /// When either file lists any ID, every node and link is first deactivated and only the
        /// listed IDs are switched back on. A filled node file with an empty link file therefore
        /// leaves every link inactive. When both files are missing or empty, Active flags stay as
        /// copied. The '_ATOUTLET' junction and conduit added on import for an outfall follow that
        /// outfall, as they are in neither file.
        /// </summary>
        private static void ActiveAssets(SWMMModelInfo pModelInfo, string sANodeFile, string sALinkFile)
        {
            HashSet<string> nodeSet = GetActiveAsset(sANodeFile);
            HashSet<string> linkSet = GetActiveAsset(sALinkFile);

            if ((nodeSet == null || nodeSet.Count < 1) && (linkSet == null || linkSet.Count < 1)) return;


            // junctions
            if (pModelInfo.Junctions != null)
            {
                foreach (Core.SWMM.Junction pJunc in pModelInfo.Junctions)
                {
                    pJunc.Active = false;
                    if (nodeSet != null && nodeSet.Contains(pJunc.AssetId)) pJunc.Active = true;
                    // For a junction named like OF1_ATOUTLET, the nine-character suffix is cut to
                    // give OF1, and the junction is active when OF1 is in the node list.
                    if (nodeSet != null && pJunc.AssetId.EndsWith("_ATOUTLET") && nodeSet.Contains(pJunc.AssetId.Substring(0, pJunc.AssetId.Length - "_ATOUTLET".Length))) pJunc.Active = true;
                }
            }
            if (pModelInfo.Outfalls != null)
            {
                foreach (Core.SWMM.Outfall pOutf in pModelInfo.Outfalls)
                {
                    pOutf.Active = false;
                    if (nodeSet != null && nodeSet.Contains(pOutf.AssetId)) pOutf.Active = true;
                }
            }
            if (pModelInfo.Storages != null)
            {
                foreach (Core.SWMM.Storage pStrg in pModelInfo.Storages)
                {
                    pStrg.Active = false;
                    if (nodeSet != null && nodeSet.Contains(pStrg.AssetId)) pStrg.Active = true;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                foreach (Core.SWMM.Pump pPump in pModelInfo.Pumps)
                {
                    pPump.Active = false;
                    if (linkSet != null && linkSet.Contains(pPump.AssetId)) pPump.Active = true;
                }
            }
            if (pModelInfo.Conduits != null)
            {
                foreach (Core.SWMM.Conduit pCond in pModelInfo.Conduits)
                {
                    pCond.Active = false;
                    if (linkSet != null && linkSet.Contains(pCond.AssetId)) pCond.Active = true;
                    // An _ATOUTLET conduit ends at its outfall, so that outfall's ID in the node
                    // list activates it although the link list never names it.
                    if (nodeSet != null && pCond.AssetId.EndsWith("_ATOUTLET") && nodeSet.Contains(pCond.ToNodeId)) pCond.Active = true;
                }
            }
        }

        /// <summary>
        /// Copy the loaded hydraulic model and refresh the information of manholes, wetwells, and pipes
        /// </summary>
        /// <param name="pScenarioList"></param>
        /// <param name="pModelInfo"></param>
        /// <param name="pPeakParameter"></param>
        /// <param name="sPath"></param>
        /// <param name="pPipeInfoTable"></param>
        private static void ImportScenario(List<ScenarioInfo> pScenarioList, SWMMModelInfo pModelInfo, PeakingParameter pPeakParameter, string sPath, CyneTra.Core.Info.InfoTable pPipeInfoTable)
        {
            // Read senarios
            string sFile = System.IO.Path.Combine(sPath, "SCENARIO.DBF");
            // Without SCENARIO.DBF, or with no rows in it, the method returns and the import saves
            // no scenario model.
            if (!System.IO.File.Exists(sFile)) return;

            string sMsg = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMsg);
            if (pTable == null) return;
            if (pTable.Rows == null || pTable.Rows.Count < 1) return;

            string sFile_Project = System.IO.Path.Combine(sPath, "Project.ini");
            // active scenario id
            string sActiveScen = "";
            if (System.IO.File.Exists(sFile_Project))
            {
                // The active scenario ID comes from the Scenario section of Project.ini; BASE
                // becomes Base to match the rename of the BASE row below. Without Project.ini it
                // stays empty, so no row counts as active.
                sActiveScen = IOUtl.GetIniValue(sFile_Project, "Scenario", "Active Scenario ID");
                if (sActiveScen == "BASE") sActiveScen = "Base";
            }

            // One JSON snapshot of the finished base model; each loop pass deserializes a new
            // object graph from it, so one scenario's changes never reach another.
            string sTempModelInfo = Newtonsoft.Json.JsonConvert.SerializeObject(pModelInfo);

            // A scenario's MH_SET, WELL_SET and PIPE_SET name subfolders of these folders, each
            // holding the hydraulic DBF of that type.
            string sMH_Folder = System.IO.Path.Combine(sPath, "Manhole");
            string sWW_Folder = System.IO.Path.Combine(sPath, "Wetwell");
            string sPipe_Folder = System.IO.Path.Combine(sPath, "Pipe");

            int iC = pTable.Rows.Count;
            for (int i = 0; i < iC; i++)
            {
                DataRow pRow = pTable.Rows[i];

                // ID
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                // PARENT
                string sParentID = StringHandling.DBObj2Str(pRow["PARENT"]);
                // Rows other than BASE need a parent and are skipped without one.
                if (sID.ToUpper() != "BASE" && string.IsNullOrEmpty(sParentID)) continue;


                // Description
                string sDesc = StringHandling.DBObj2Str(pRow["DESCRIPT"]);

                // BASE in any case becomes Base with an empty description; a parent of BASE is
                // renamed the same way.
                if (sID.ToUpper() == "BASE")
                {
                    sID = "Base";
                    sDesc = "";
                }
                if (sParentID.ToUpper() == "BASE") sParentID = "Base";

                // Scenario
                ScenarioInfo pScen = pScenarioList.FirstOrDefault(p => p.Name.ToUpper() == sID.ToUpper());
                // Existing scenario entries are matched by name ignoring case and updated; unknown
                // names are appended, so the list can grow.
                if (pScen == null)
                {
                    pScen = new ScenarioInfo();
                    pScenarioList.Add(pScen);
                }
                pScen.Name = sID;
                pScen.Parenent = sParentID;
                pScen.Comment = sDesc;

                // Modelinfo of model
                SWMMModelInfo pModInfo = JsonConvert.DeserializeObject<SWMMModelInfo>(sTempModelInfo);
                if (pModInfo == null) continue;

                //  Copy peaking parameters through JSON
                PeakingParameter pPeakingParameter = JsonConvert.DeserializeObject<PeakingParameter>(JsonConvert.SerializeObject(pPeakParameter));

                // The active scenario is saved as the plain base copy; every other scenario gets
                // its sets applied. The comparison is case-sensitive, e.g. with BASE active in
                // Project.ini the Base row skips this block and each child row applies its sets.
                if (sID != sActiveScen)  //  Active base scenario model, no need to ask for it twice
                {

                    // An empty set name skips that set. OPTION_SET BASE keeps the options already
                    // in the snapshot, and an empty OPTION_SET matches no RUNOPT row, so the
                    // options also stay.
                    string sMH_Set = StringHandling.DBObj2Str(pRow["MH_SET"]);
                    string sWW_Set = StringHandling.DBObj2Str(pRow["WELL_SET"]);
                    string sPipe_Set = StringHandling.DBObj2Str(pRow["PIPE_SET"]);
                    string sOption_Set = StringHandling.DBObj2Str(pRow["OPTION_SET"]);

                    // Options
                    // Hydraulic parameters
                    if (sOption_Set != "BASE") ReadRunOptions(pModInfo, pPeakingParameter, sPath, sOption_Set);

                    // Load manholes
                    string sSetName = "";
                    if (!string.IsNullOrEmpty(sMH_Set) && System.IO.Directory.Exists(sMH_Folder))
                    {
                        sSetName = System.IO.Path.Combine(sMH_Folder, sMH_Set);

                        // e.g. MH_SET S1 reads Manhole\S1\MHHYD.DBF inside the .IEDB folder.
                        string sFile_MH = System.IO.Path.Combine(sSetName, "MHHYD.DBF");
                        if (System.IO.File.Exists(sFile_MH))
                        {
                            // Peak factors are computed with this scenario's parameters, and
                            // UpdateManholes takes them with rim elevation and inflows.
                            List<Core.SWMM.Junction> pJunctions = GetJunctions(sFile_MH, pPeakingParameter);

                            // update manholes
                            UpdateManholes(pModInfo, pJunctions);
                        }
                    }
                    // Load wetwells
                    if (!string.IsNullOrEmpty(sWW_Set) && System.IO.Directory.Exists(sWW_Folder))
                    {
                        sSetName = System.IO.Path.Combine(sWW_Folder, sWW_Set);

                        string sFile_WW = System.IO.Path.Combine(sSetName, "WWELLHYD.DBF");
                        if (System.IO.File.Exists(sFile_WW))
                        {
                            List<Core.SWMM.Storage> pStorages = GetStorages(sFile_WW);

                            UpdateStorages(pModInfo, pStorages);
                        }
                    }

                    // Load pipes
                    if (!string.IsNullOrEmpty(sPipe_Set) && System.IO.Directory.Exists(sPipe_Folder))
                    {
                        sSetName = System.IO.Path.Combine(sPipe_Folder, sPipe_Set);

                        string sFile_PI = System.IO.Path.Combine(sSetName, "PIPEHYD.DBF");
                        if (System.IO.File.Exists(sFile_PI))
                        {
                            // IsUSUnit reflects this scenario's flow unit after its run options
                            // were applied, so diameters use the scenario's units.
                            List<Core.SWMM.Conduit> pConduits = GetConduits(sFile_PI, pPipeInfoTable, pModInfo.IsUSUnit());

                            UpdateConduits(pModInfo, pConduits);
                        }
                    }
                }

                // Read active assets
                string sANode = "", sALink = "";
                // Non-active scenarios read their lists from Scenario\<ID>, the active one from
                // the .IEDB root; after the rename the Base row's folder is Scenario\Base.
                if (sID != sActiveScen)
                {
                    string sPath_Alter = System.IO.Path.Combine(sPath, "Scenario");
                    sPath_Alter = System.IO.Path.Combine(sPath_Alter, sID);
                    sANode = System.IO.Path.Combine(sPath_Alter, "ANODE.DBF");
                    sALink = System.IO.Path.Combine(sPath_Alter, "ALINK.DBF");
                }
                else
                {
                    sANode = System.IO.Path.Combine(sPath, "ANODE.DBF");
                    sALink = System.IO.Path.Combine(sPath, "ALINK.DBF");
                }

                // ActiveAssets changes only this copy; the JSON snapshot used by later rows is
                // unaffected.
                if (!string.IsNullOrEmpty(sANode) && !string.IsNullOrEmpty(sALink))
                {
                    ActiveAssets(pModInfo, sANode, sALink);
                }

                // save

                SaveScenario(pScen, pModInfo);

                // change active scenario
                if (sID == sActiveScen) AssetService.GetInstance().AssetRegInfo.ActiveScenario = sActiveScen;


            }
        }
    }
}
