/*
 * Imports a sewer project kept as DBF tables in the .IEDB folder beside a chosen .MXD file into
 * the current project's SWMM model and its scenarios. ImportArcMapSewerProject drives the import:
 * it checks for the data folder and for Model.gdb, replaces the SWMMModelInfo held by the model
 * service, fills attribute info tables, then reads run options, patterns, curves, nodes, links,
 * pumps and coordinates from fixed file names into that model. The order is required because later
 * readers look up objects that earlier readers created. Two passes then adjust the model: outfalls
 * fed by two or more pipes are split, and storage curves are rescaled. The finished base model is
 * copied once per SCENARIO.DBF row through JSON, overlaid with that scenario's data and
 * active-asset lists, and saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArcGIS.Desktop.Framework;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Holds only static methods and no fields. Data passes between the steps through the
    /// SWMMModelInfo and PeakingParameter objects handed along, and through the service singletons
    /// each method fetches.
    /// </summary>
    public class ArcMapSewerImport
    {
        /// <summary>
        /// Asks for a project file, validates it, and then either starts creation of the digital
        /// twin geodatabase or, when that geodatabase already exists, runs the full import. On the
        /// create path the command runs and the method returns without importing anything, so the
        /// import has to be started again once the geodatabase exists.
        /// </summary>
        public static void ImportArcMapSewerProject()
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Title = "Please select an ArcMap project";
            dlg.DefaultExt = ".MXD";
            dlg.Filter = "ArcMap Project File (*.MXD)|*.MXD|All files (*.*)|*.*";
            // Cancelling the dialog ends the method before any state is touched.
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            string sMXD = dlg.FileName;
            if (string.IsNullOrEmpty(sMXD)) return;

            // The data folder is expected next to the project file with the same base name. For
            // example, C:\A\Net.MXD gives C:\A\Net.IEDB, and every DBF table below is read from
            // that folder.
            string sPath = System.IO.Path.GetDirectoryName(sMXD);
            string sName = System.IO.Path.GetFileNameWithoutExtension(sMXD);
            string sDBPath = System.IO.Path.Combine(sPath, sName + ".IEDB");

            // A missing data folder is reported as an invalid project. Nothing has been changed at
            // this point.
            if (!System.IO.Directory.Exists(sDBPath))
            {
                Application.ServiceModule.ShowMsg("'" + sMXD + "' is not a valid ArcMap Sewer project.", Core.Common.MessageCategory.Error);
                return;
            }

            string sProjPath = Application.ProjectService.GetInstance().GetProjectFolder(true);
            // Whether Model.gdb exists in the project folder decides between the create path and
            // the import path.
            bool bPrj = System.IO.Directory.Exists(sProjPath + "\\Model.gdb");
            if (!bPrj)
            {
                var sMsg = "No digital twin GeoDatabase has been found in this project.  Do you want to create it?";
                var myresult = System.Windows.Forms.MessageBox.Show(sMsg, "Import", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (myresult != System.Windows.Forms.DialogResult.Yes) return;

                // The plugin is looked up by its id. It runs only if it is an ICommand that
                // reports it can execute; otherwise nothing happens.
                var myplugin = FrameworkApplication.GetPlugInWrapper("CyneTra_ArcGISProUI_ButtonsAssetCreateNew", true);
                if (myplugin is System.Windows.Input.ICommand command && command.CanExecute(null))
                    command.Execute(null);
            }
            else
            {
                var modelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                // The overwrite question is asked only when a model exists and holds assets.
                // HasAssets is checked with both flag values, so either kind of asset triggers the
                // question.
                if (modelInfo != null && (modelInfo.HasAssets(true) || modelInfo.HasAssets(false)))
                {
                    var sMsg = "Existing digital twin data has been found in this project.  Do you want to overwrite it?";
                    var myresult = System.Windows.Forms.MessageBox.Show(sMsg, "Import", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                    // Answering No leaves the existing model untouched.
                    if (myresult != System.Windows.Forms.DialogResult.Yes) return;
                }

                // Assigning a new model object drops the previous one. Everything below fills this
                // new instance, which modelInfo2 reads back through the getter.
                Application.ModelService.GetInstance().SWMMModelInfo = new Core.SWMM.SWMMModelInfo();
                var modelInfo2 = Application.ModelService.GetInstance().SWMMModelInfo;
                // The peaking coefficients start at their defaults. ReadRunOptions fills them
                // before GetJunctions uses them, so these two calls must stay in this order.
                var pkPara = new PeakingParameter();

                var regInfo = Application.AssetService.GetInstance().AssetRegInfo;
                if (regInfo != null)
                {
                    // Info-table support is switched on in the asset registry before
                    // ImportInfoTables writes element attributes.
                    regInfo.InforTableEnable = true;
                }

                // The info tables must be filled first. GetOutfalls relies on the OUTFALL table
                // built here from MANHOLE.DBF rows with TYPE 2, and GetConduits reads the PIPE
                // table to find arch pipes.
                ImportInfoTables(sDBPath);

                // Reads the RUNOPT.DBF row whose ID is BASE into the model options and into
                // pkPara.
                ReadRunOptions(modelInfo2, pkPara, sDBPath, "BASE");
                // Guarantees run options exist even when RUNOPT.DBF has no BASE row, so elevation
                // offsets (the pipe file's invert elevations) can always be set.
                if (modelInfo2.OptionSimulation == null) modelInfo2.OptionSimulation = new Core.SWMM.OptionSimulation();
                if (modelInfo2.OptionSimulation.OptionGeneral == null) modelInfo2.OptionSimulation.OptionGeneral = new Core.SWMM.OptionGeneral();
                // ReadLinkGeometry handles these offsets the same way: it subtracts them from
                // junction rim elevations as absolute inverts.
                modelInfo2.OptionSimulation.OptionGeneral.LinkOffsets = Core.SWMM.LinkOffsets.Elevation;

                // GetPatterns and GetCurves each return null when either of their two DBF files is
                // missing or unreadable, which leaves the model with no patterns or curves.
                modelInfo2.Patterns = GetPatterns(sDBPath);
                // Curves must be present before GetPumps runs. GetPumps checks their ids to avoid
                // clashes and appends the pump curves it builds to this same list.
                modelInfo2.Curves = GetCurves(sDBPath);

                // The OUTFALL info table holds the ids of MANHOLE.DBF rows with TYPE 2.
                var infoTab = Application.ModelService.GetInstance().GetInfoTable(ModelObjectType.OUTFALL);
                string sFile = System.IO.Path.Combine(sDBPath, "MHHYD.DBF");
                if (System.IO.File.Exists(sFile))
                {
                    // Every MHHYD row first becomes a junction. GetOutfalls then moves the rows
                    // whose ids are outfalls out of jctList.
                    var jctList = GetJunctions(sFile, pkPara);
                    var outfalls = GetOutfalls(jctList, infoTab);
                    modelInfo2.Junctions = jctList;
                    modelInfo2.Outfalls = outfalls;
                }

                // Wet wells are read as storages. Their coordinates are filled later from
                // NODE.DBF.
                sFile = System.IO.Path.Combine(sDBPath, "WWELLHYD.DBF");
                if (System.IO.File.Exists(sFile))
                {
                    modelInfo2.Storages = GetStorages(sFile);
                }

                sFile = System.IO.Path.Combine(sDBPath, "PIPEHYD.DBF");
                if (System.IO.File.Exists(sFile))
                {
                    // The PIPE info table lets pipes flagged TYPE 1 become arch sections. IsUSUnit
                    // picks between inch-to-foot and millimetre-to-metre scaling of the diameters
                    // in GetConduits.
                    modelInfo2.Conduits = GetConduits(sFile, Application.ModelService.GetInstance().GetInfoTable(ModelObjectType.PIPE), modelInfo2.IsUSUnit());
                }

                sFile = System.IO.Path.Combine(sDBPath, "PUMPHYD.DBF");
                if (System.IO.File.Exists(sFile))
                {
                    // Pumps are read after curves, so generated curve ids avoid existing ones and
                    // the new curves join modelInfo2.Curves.
                    modelInfo2.Pumps = GetPumps(sFile, modelInfo2);
                }

                sFile = System.IO.Path.Combine(sDBPath, "NODE.DBF");
                if (System.IO.File.Exists(sFile))
                {
                    // Coordinates are matched only against junctions, storages and outfalls that
                    // are already loaded, so the node files must be read before this step. Ids
                    // with no match are ignored.
                    ReadNodeCoordinates(modelInfo2, sFile);
                }

                sFile = System.IO.Path.Combine(sDBPath, "LINK.DBF");
                if (System.IO.File.Exists(sFile))
                {
                    // Sets the end nodes of pipes and pumps and deepens junctions down to the pipe
                    // inverts. The offset argument of 0 adds nothing to the computed depths.
                    ReadLinkGeometry(modelInfo2, sFile, 0);
                }

                sFile = System.IO.Path.Combine(sDBPath, "VERTEX.DBF");
                if (System.IO.File.Exists(sFile))
                {
                    // Vertex rows are appended to each link's point list. The outfall fix below
                    // needs both these points and the to-node ids set just above.
                    ReadLinkCoordinates(modelInfo2, sFile);
                }

                // This must run after coordinates and link end nodes exist, and before the
                // scenario copies are made, so that every scenario inherits the added junctions
                // and short pipes.
                FixOutfallGeometry(modelInfo2);
                // Runs once, after storages and curves are both loaded. It changes the curve
                // values in place, and those values are then copied into every scenario.
                FixStorageCurve(modelInfo2);

                // ImportScenario updates existing scenario records by name or appends new ones to
                // this list, and the whole list is then saved.
                var scenList = Application.AssetService.GetInstance().GetScenarioInfos();
                ImportScenario(scenList, modelInfo2, pkPara, sDBPath, Application.ModelService.GetInstance().GetInfoTable(ModelObjectType.PIPE));

                Application.AssetService.GetInstance().SaveScenarioInfoToDB(scenList);

                // The scenario combo box is refreshed only when the document window instance
                // exists.
                if (DocWinData.Instance != null)
                    DocWinData.Instance.UpdateScenarioCombo();
            }
        }

        /// <summary>
        /// Builds INTERVAL patterns from the header rows of PATTERN.DBF and the factor rows of
        /// PATNDATA.DBF, joined on ID. Returns null if either file is missing or unreadable, and an
        /// empty list if there are no headers. Factors are appended in PATNDATA.DBF row order
        /// without sorting, so that order sets each pattern's step sequence. Factor rows whose ID
        /// has no header are dropped.
        /// </summary>
        private static List<Editor.SWMM.Pattern>? GetPatterns(string sPath)
        {
            string sFile = System.IO.Path.Combine(sPath, "PATTERN.DBF");
            if (!System.IO.File.Exists(sFile)) return null;

            string error = "";
            var dataTable1 = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (dataTable1 == null || dataTable1.Rows == null) return null;

            sFile = System.IO.Path.Combine(sPath, "PATNDATA.DBF");
            if (!System.IO.File.Exists(sFile)) return null;
            var dataTable2 = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (dataTable2 == null || dataTable2.Rows == null) return null;

            List<Editor.SWMM.Pattern> patList = new List<Editor.SWMM.Pattern>();
            int count = dataTable1.Rows.Count;
            int i = 0;
            System.Data.DataRow aRow = null;
            string id;
            Editor.SWMM.Pattern aPat = null;

            for (; i < count; i++)
            {
                aRow = dataTable1.Rows[i];
                id = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                // Header rows with a blank ID never become patterns.
                if (string.IsNullOrEmpty(id)) continue;

                aPat = new Editor.SWMM.Pattern
                {
                    AssetId = id,
                    Type = Editor.SWMM.PatternFormat.INTERVAL,
                    Description = Core.Utl.StringHandling.DBObj2Str(aRow["DESCRIPT"]),
                };
                patList.Add(aPat);
            }

            // ToDictionary throws an ArgumentException when two header rows share an ID.
            var patDict = patList.ToDictionary(p => p.AssetId);

            count = dataTable2.Rows.Count;
            i = 0;
            for (; i < count; i++)
            {
                aRow = dataTable2.Rows[i];
                id = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(id)) continue;

                if (!patDict.ContainsKey(id)) continue;

                var val = Core.Utl.StringHandling.DBObj2Float(aRow["FACTOR"]);
                var apat = patDict[id];
                // Each factor row adds one multiplier. For example, rows P1 0.8 and then P1 1.2
                // give pattern P1 the sequence 0.8, 1.2.
                apat.AddPoint(val);
            }

            return patList;
        }

        /// <summary>
        /// Uses the same header and data join as GetPatterns, from CURVE.DBF and CUVDATA.DBF, but
        /// adds X/Y pairs. Returns null if either file is missing or unreadable. No curve type is
        /// set here; GetPumps sets types only for the curves it creates.
        /// </summary>
        private static List<Editor.SWMM.Curve>? GetCurves(string sPath)
        {
            string sFile = System.IO.Path.Combine(sPath, "CURVE.DBF");
            if (!System.IO.File.Exists(sFile)) return null;

            string error = "";
            var curTable = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (curTable == null || curTable.Rows == null) return null;

            sFile = System.IO.Path.Combine(sPath, "CUVDATA.DBF");
            if (!System.IO.File.Exists(sFile)) return null;
            var valTable = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (valTable == null || valTable.Rows == null) return null;

            List<Editor.SWMM.Curve> curList = new List<Editor.SWMM.Curve>();
            int count = curTable.Rows.Count;
            int i = 0;
            System.Data.DataRow aRow = null;
            string id;
            Editor.SWMM.Curve aCur;

            for (; i < count; i++)
            {
                aRow = curTable.Rows[i];
                id = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(id)) continue;

                aCur = new Editor.SWMM.Curve
                {
                    AssetId = id,
                    Description = Core.Utl.StringHandling.DBObj2Str(aRow["DESCRIPT"]),
                };
                curList.Add(aCur);
            }

            // Duplicate IDs in CURVE.DBF make ToDictionary throw an ArgumentException.
            var patDict = curList.ToDictionary(p => p.AssetId);

            count = valTable.Rows.Count;
            i = 0;
            for (; i < count; i++)
            {
                aRow = valTable.Rows[i];
                id = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(id)) continue;

                if (!patDict.ContainsKey(id)) continue;

                var xval = Core.Utl.StringHandling.DBObj2Float(aRow["X"]);
                var yval = Core.Utl.StringHandling.DBObj2Float(aRow["Y"]);
                var aCur2 = patDict[id];
                // Points are appended in data-file order. SortPoints below then orders them, so
                // the row order of CUVDATA.DBF does not decide the final order.
                aCur2.AddPoint(xval, yval);
            }

            foreach (var item in curList)
            {
                item.SortPoints();
            }

            return curList;
        }

        /// <summary>
        /// Collects the distinct non-blank IDs of a DBF file. Returns null only when the file does
        /// not exist; an unreadable file or one with no rows gives an empty set. ActiveAssets
        /// treats an empty set the same as null, because an empty set matches no id.
        /// </summary>
        private static HashSet<string>? GetActiveAsset(string sFile)
        {
            if (!System.IO.File.Exists(sFile)) return null;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            HashSet<string> res = new HashSet<string>();
            if (table != null && table.Rows != null)
            {
                int count = table.Rows.Count;
                int i = 0;
                System.Data.DataRow aRow = null;
                string id;

                for (; i < count; i++)
                {
                    aRow = table.Rows[i];
                    id = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                    if (string.IsNullOrEmpty(id)) continue;

                    if (res.Contains(id)) continue;
                    res.Add(id);
                }
            }
            return res;
        }

        /// <summary>
        /// Read JUNCTION table and return a list of SWMM Junctions.
        /// </summary>
        /// <param name="sFile">File path.</param>
        /// <returns>A list of SWMM junctions.</returns>
        private static List<Core.SWMM.Junction>? GetJunctions(string sFile, PeakingParameter pParameter)
        {
            // Returns null when the file is missing or the DBF cannot be read. Otherwise it
            // returns one junction per row with a non-blank ID, which may be an empty list.
            if (!System.IO.File.Exists(sFile)) return null;

            List<Core.SWMM.Junction> jctList = null;
            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);

            if (table != null && table.Rows != null)
            {
                jctList = new List<Core.SWMM.Junction>();
                int count = table.Rows.Count;
                int i = 0;

                System.Data.DataRow aRow = null;
                string jnctId;

                for (; i < count; i++)
                {
                    aRow = table.Rows[i];
                    jnctId = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                    if (string.IsNullOrEmpty(jnctId)) continue;

                    var aJunction = new Core.SWMM.Junction();
                    aJunction.AssetId = jnctId;

                    // The elevation starts equal to the rim, which means zero depth.
                    // ReadLinkGeometry later lowers it to the deepest connected pipe invert.
                    double rimElv = Core.Utl.StringHandling.DBObj2Dbl(aRow["RIM_ELEV"]);
                    aJunction.Elevation = rimElv;
                    aJunction.RimElv = rimElv;

                    // Each row has ten load slots. The columns LOADn, PATTERNn and TYPEn must
                    // exist for n = 1 to 10, or the DataRow indexer throws. COVERAGEn is read only
                    // when TYPEn is 2.
                    for (var j = 1; j <= 10; j++)
                    {
                        var sLoad = "LOAD" + j.ToString();
                        var sPat = "PATTERN" + j.ToString();
                        var sType = "TYPE" + j.ToString();

                        var load = Core.Utl.StringHandling.DBObj2Dbl(aRow[sLoad]);
                        var pat = Core.Utl.StringHandling.DBObj2Str(aRow[sPat]);
                        var type = Core.Utl.StringHandling.DBObj2Int(aRow[sType]);

                        // A slot with zero load, no pattern and type 0 is empty and is skipped.
                        if (load == 0 && string.IsNullOrEmpty(pat) && type == 0) continue;

                        // A slot with a positive load or any pattern adds one DWF entry. For
                        // example, LOAD3 = 0.5 with PATTERN3 = RES adds base 0.5 with pattern RES.
                        // A negative load with no pattern adds nothing but still applies its
                        // peaking type.
                        if (load > 0 || !string.IsNullOrEmpty(pat))
                        {
                            if (aJunction.Inflows == null) aJunction.Inflows = new Editor.SWMM.Inflow();
                            if (aJunction.Inflows.DWFs == null) aJunction.Inflows.DWFs = new List<Editor.SWMM.DWF>();
                            aJunction.Inflows.DWFs.Add(new Editor.SWMM.DWF { Base = load, Pat1 = pat });
                        }

                        // Type 1 copies the constant K and the exponent P from the run options.
                        // When several slots set a type, the last slot processed decides the
                        // junction's values.
                        if (type == 1)
                        {
                            aJunction.PeakFactor = pParameter.PF_K;
                            aJunction.PeakExponent = pParameter.PF_P;
                        }
                        else if (type == 2)
                        {
                            // Type 2 uses coverage: PeakFactor = PF_D + PF_A / (PF_B + (cov * PF_E
                            // / 1000)^PF_C), with exponent 1. For example, PF_A = 14, PF_B = 4,
                            // PF_C = 0.5, PF_D = 1, PF_E = 1000 and cov = 16 give 1 + 14 / (4 + 4)
                            // = 2.75.
                            var cov = Core.Utl.StringHandling.DBObj2Dbl(aRow["COVERAGE" + j.ToString()]); ;

                            aJunction.PeakExponent = 1;
                            var den = pParameter.PF_B + Math.Pow((cov * pParameter.PF_E / 1000.0) , pParameter.PF_C);
                            // A zero denominator sets the factor to 1 instead of dividing. For
                            // example, PF_B = 0, cov = 0 and PF_C = 0.5 give 0 + 0^0.5 = 0.
                            if (den == 0) aJunction.PeakFactor = 1;
                            else aJunction.PeakFactor = pParameter.PF_D + pParameter.PF_A / den;
                        }
                    }

                    jctList.Add(aJunction);
                }
            }

            return jctList;
        }

        /// <summary>
        /// Moves each junction whose ID is a key of the OUTFALL info table into a new outfall list,
        /// copying its rim, elevation and inflows. The junction is also removed from the list
        /// passed in, so the caller's junction list changes. Returns null, leaving every junction
        /// in place, when the info table is empty or there are no junctions.
        /// </summary>
        private static List<Core.SWMM.Outfall>? GetOutfalls(List<Core.SWMM.Junction> pJctList, Core.Info.InfoTable pInfoTable)
        {
            if (pInfoTable == null || pInfoTable.ElmInfos == null || pInfoTable.ElmInfos.Count < 1) return null;
            if (pJctList == null) return null;

            var count = pJctList.Count;
            if (count < 1) return null;

            List<Core.SWMM.Outfall> outList = new List<Core.SWMM.Outfall>();
            string sID;
            // The loop walks backwards so that Remove does not shift the indexes still to be
            // visited. As a result, outfalls come out in reverse file order.
            int i = count - 1;
            for (; i >= 0; i--)
            {
                var item = pJctList[i];
                sID = item.AssetId;
                if (string.IsNullOrEmpty(sID)) continue;

                if (!pInfoTable.ElmInfos.ContainsKey(sID)) continue;

                var aOut = new Core.SWMM.Outfall();
                aOut.AssetId = sID;                
                aOut.RimElv = item.RimElv;
                aOut.Elevation = item.Elevation;
                aOut.Inflows = item.Inflows;
                aOut.TimeSeries = "";

                outList.Add(aOut);
                pJctList.Remove(item);
            }

            return outList;
        }

        /// <summary>
        /// Handles each outfall that is the to-node of two or more conduits. The outfall moves 10
        /// units from its old spot along the bisector of the first two incoming pipes. A junction
        /// named outfall id + "_ATOUTLET" is placed at the old spot, all incoming conduits are
        /// rerouted to it, and a 10-unit conduit joins it to the moved outfall. Outfalls with fewer
        /// than two incoming conduits, or whose first two conduits have no points, stay unchanged.
        /// </summary>
        private static void FixOutfallGeometry(Core.SWMM.SWMMModelInfo pModelInfo)
        {
            if (pModelInfo == null) return;
            if (pModelInfo.Outfalls == null) return;
            if (pModelInfo.Conduits == null) return;

            foreach (var item in pModelInfo.Outfalls)
            {
                if (string.IsNullOrEmpty(item.AssetId)) continue;

                // Matches on the ToNodeId values set by ReadLinkGeometry. Once an outfall is
                // split, its former incoming pipes end at the new junction.
                var cndList = pModelInfo.Conduits.Where(p => p.ToNodeId == item.AssetId).ToList();
                if (cndList == null || cndList.Count < 2) continue;

                var aCond = cndList[0];
                if (aCond == null || aCond.Points == null || aCond.Points.Count < 1) continue;
                // Uses each conduit's first vertex, which is its lowest SEQ point after the sorted
                // read in ReadLinkCoordinates, to give the direction of approach.
                var v0 = new Core.Common.Vertix(aCond.Points[0].X, aCond.Points[0].Y, 0);

                var bCond = cndList[1];
                if (bCond == null || bCond.Points == null || bCond.Points.Count < 1) continue;
                var v1 = new Core.Common.Vertix(bCond.Points[0].X, bCond.Points[0].Y, 0);

                // v2 is the outfall's original position. It becomes the new junction's location
                // and the first point of the added pipe.
                var v2 = new Core.Common.Vertix(item.X, item.Y, 0);
                var vN = GetNewOutfallVertix(v2, v0, v1);
                if (vN == null) continue;

                // Only the outfall moves to the offset point vN. Its elevation is unchanged.
                item.X = vN.X;
                item.Y = vN.Y;

                //create junction
                var newJMh = new Core.SWMM.Junction();
                newJMh.AssetId = item.AssetId + "_ATOUTLET";
                newJMh.X = v2.X;
                newJMh.Y = v2.Y;
                newJMh.Elevation = item.Elevation;
                // The new junction takes the outfall's elevation and a fixed maximum depth of 10.
                newJMh.DepthMax = 10;

                if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<Core.SWMM.Junction>();
                pModelInfo.Junctions.Add(newJMh);

                //connect pipes
                foreach (var bItem in cndList)
                {
                    // Every incoming conduit is redirected to the new junction, not just the first
                    // two used for the direction.
                    bItem.ToNodeId = newJMh.AssetId;
                }

                //create new pipe
                var newCond = new Core.SWMM.Conduit();
                // The connector's ID comes from the first incoming conduit, and so do its depth
                // and roughness. Both of its offsets are taken from that conduit's outlet offset.
                newCond.AssetId = aCond.AssetId + "_ATOUTLET";
                newCond.FromNodeId = newJMh.AssetId;
                newCond.ToNodeId = item.AssetId;
                // The fixed length of 10 matches the 10-unit offset distance used in
                // GetNewOutfallVertix.
                newCond.Length = 10;
                newCond.DepthMax = aCond.DepthMax;
                newCond.InletOffset = aCond.OutletOffset;
                newCond.OutletOffset = aCond.OutletOffset;
                newCond.Roughness = aCond.Roughness;

                newCond.Points = new List<Core.Common.Vertix>();
                newCond.Points.Add(v2);
                newCond.Points.Add(vN);

                pModelInfo.Conduits.Add(newCond);
            }
        }

        /// <summary>
        /// For each curve named by at least one storage's Acurve, divides every point's second
        /// value by its first, in place. Points whose |x| is 0.0001 or less are skipped. For
        /// example, a point (2, 50) becomes (2, 25). It must run only once per loaded curve set,
        /// because a second call would divide again.
        /// </summary>
        private static void FixStorageCurve(Core.SWMM.SWMMModelInfo pModelInfo)
        {
            if (pModelInfo == null) return;
            if (pModelInfo.Curves == null) return;
            if (pModelInfo.Storages == null) return;

            // The names are gathered into a set, so a curve shared by several storages is still
            // rescaled only once.
            var curNameHs = (from p in pModelInfo.Storages select p.Acurve).Where(p => !string.IsNullOrEmpty(p)).ToHashSet();
            if (curNameHs.Count < 1) return;

            foreach (var aCur in pModelInfo.Curves)
            {
                if (string.IsNullOrEmpty(aCur.AssetId)) continue;
                if (!curNameHs.Contains(aCur.AssetId)) continue;

                if (aCur.Values == null || aCur.Values.Length < 1) continue;
                foreach (var data in aCur.Values)
                {
                    // Each value entry is read as [0] = x and [1] = the value that gets rescaled.
                    var x = data[0];
                    var v = data[1];
                    if (Math.Abs(x) > 0.0001f)
                    {
                        data[1] = v / x;
                    }
                }
            }
        }

        /// <summary>
        /// calculate the new vertix position for the outlet (pPt0) given the two vertixes adjacent to pPt0 (pPt1 and pPt2)
        /// 1) Calculate the directions
        /// dir1 = Normalize(pPt0 - pPt1) and dir2 = Normalize(pPt0 - pPt2).
        /// 2) Calculate the new Vertix
        /// dirSum = Normalize(dir1 + dir2);
        /// newPt = pPt0 + dirSum * distance_to_offest (10 m, for example);
        /// </summary>
        /// <param name="pPt0">Outfall vertix</param>
        /// <param name="pPt1">Conduit vertix</param>
        /// <param name="pPt2">Conduit vertix</param>
        /// <returns></returns>
        private static Core.Common.Vertix? GetNewOutfallVertix(Core.Common.Vertix pPt0, Core.Common.Vertix pPt1, Core.Common.Vertix pPt2)
        {
            // Coordinates are cast to float for System.Numerics. Near 5,000,000 a float resolves
            // only steps of about 0.5, so the returned point carries that precision.
            var v1 = new System.Numerics.Vector2((float)pPt1.X, (float)pPt1.Y);
            var v2 = new System.Numerics.Vector2((float)pPt2.X, (float)pPt2.Y);
            var v0 = new System.Numerics.Vector2((float)pPt0.X, (float)pPt0.Y);

            // The fixed offset distance, which matches the 10-unit connector length set in
            // FixOutfallGeometry.
            var dist = 10.0f;

            var d1 = v0 - v1;
            var d2 = v0 - v2;

            // When a conduit vertex coincides with the outfall, the difference has zero length.
            // The zero vector is used then, instead of the NaN that Normalize would give.
            var dir1 = d1.Length() > 0 ? System.Numerics.Vector2.Normalize(d1) : System.Numerics.Vector2.Zero;
            var dir2 = d2.Length() > 0 ? System.Numerics.Vector2.Normalize(d2) : System.Numerics.Vector2.Zero;

            var dirSum = dir1 + dir2;
            System.Numerics.Vector2 newDir; 
            // For example, an outfall at (0,0) with vertices (-10,0) and (0,-10) gives dir1 (1,0)
            // and dir2 (0,1). Their normalized sum is about (0.707, 0.707), so the new point is
            // about (7.07, 7.07), away from both incoming pipes.
            if(dirSum.Length() > 0)
            {               
                newDir = System.Numerics.Vector2.Normalize(dirSum);
            }
            else
            {
                // Opposite directions cancel, as with vertices (-1,0) and (1,0) around (0,0). Then
                // dir1 is used, and if dir1 is also zero the point moves along +Y.
                newDir = dir1.Length() > 0 ? dir1 : new System.Numerics.Vector2(0, 1);
            }

            var vertC = v0 + newDir * dist;

            return new Core.Common.Vertix(vertC.X, vertC.Y, 0);
        }

        /// <summary>
        /// Reads the seven peaking coefficients from the first row of a DBF. A missing file, an
        /// unreadable table or a table with no rows returns a PeakingParameter with default values.
        /// </summary>
        private static PeakingParameter GetPeakingParameter(string sFile)
        {
            var pResult = new PeakingParameter();
            if (!System.IO.File.Exists(sFile)) return pResult;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);

            if (table != null && table.Rows != null)
            {                
                int count = table.Rows.Count;
                if (count < 1) return pResult;

                var aRow = table.Rows[0];
                pResult.PF_K = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_K"]);
                pResult.PF_P = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_P"]);
                pResult.PF_A = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_A"]);
                pResult.PF_B = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_B"]);
                pResult.PF_C = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_C"]);
                pResult.PF_D = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_D"]);
                pResult.PF_E = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_E"]);
            }

            return pResult;
        }

        /// <summary>
        /// Read wet well table and return a list of SWMM Storages.
        /// </summary>
        /// <param name="sFile">File path.</param>
        /// <returns>A list of SWMM Storages.</returns>
        private static List<Core.SWMM.Storage>? GetStorages(string sFile)
        {
            // Returns null when the file is missing or unreadable. Otherwise it returns one
            // storage per row with a non-blank ID.
            if (!System.IO.File.Exists(sFile)) return null;

            List<Core.SWMM.Storage> stgList = null;
            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);

            if (table != null && table.Rows != null)
            {
                stgList = new List<Core.SWMM.Storage>();
                int count = table.Rows.Count;
                int i = 0;

                System.Data.DataRow aRow = null;
                string stgId;

                for (; i < count; i++)
                {
                    aRow = table.Rows[i];
                    stgId = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                    if (string.IsNullOrEmpty(stgId)) continue;

                    var aStg = new Core.SWMM.Storage();
                    aStg.AssetId = stgId;
                    // The bottom elevation becomes the storage elevation, and MAX_LEVEL and
                    // INIT_LEVEL are stored as depths.
                    aStg.Elevation = Core.Utl.StringHandling.DBObj2Dbl(aRow["BTM_ELEV"]);
                    aStg.DepthMax = Core.Utl.StringHandling.DBObj2Dbl(aRow["MAX_LEVEL"]);
                    aStg.DepthInit = Core.Utl.StringHandling.DBObj2Dbl(aRow["INIT_LEVEL"]);
                    aStg.Acurve = Core.Utl.StringHandling.DBObj2Str(aRow["CURVE"]);

                    var dia = Core.Utl.StringHandling.DBObj2Dbl(aRow["DIAMETER"]);
                    int bType = 0;
                    // A null or DBNull TYPE counts as 0.
                    if (aRow["TYPE"] != null && aRow["TYPE"] != System.DBNull.Value)
                        bType = Core.Utl.StringHandling.DBObj2Int(aRow["TYPE"]);

                    // StorageShape is read, changed and then assigned back. This keeps the change
                    // whether the property returns a copy or a shared object.
                    var shape = aStg.StorageShape;
                    shape.L = dia;
                    shape.W = dia;
                    // Any nonzero TYPE gives FUNCTIONAL. Zero or a missing TYPE gives TABULAR.
                    // DIAMETER fills both L and W in either case.
                    if (bType != 0)
                    {
                        shape.Shape = Editor.SWMM.StorageType.FUNCTIONAL;
                    }
                    else
                    {
                        shape.Shape = Editor.SWMM.StorageType.TABULAR;
                    }
                    aStg.StorageShape = shape;

                    stgList.Add(aStg);
                }
            }

            return stgList;
        }

        /// <summary>
        /// Read PIPE table and return a list of SWMM Conduits.
        /// </summary>
        /// <param name="sFile">File path.</param>
        /// <returns>A list of SWMM Conduits.</returns>
        private static List<Core.SWMM.Conduit>? GetConduits(string sFile, Core.Info.InfoTable pInfoTable, bool bUSUnit)
        {
            // Returns null when the file is missing or unreadable. FROM_INV and TO_INV are stored
            // unchanged as inlet and outlet offsets, which the caller's elevation offset mode
            // reads as absolute inverts.
            if (!System.IO.File.Exists(sFile)) return null;

            List<Core.SWMM.Conduit> cdList = null;
            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);

            // A null info table only turns off the arch lookup.
            Dictionary<string, Core.Info.ElementInfo>? elmDict = null;
            if (pInfoTable != null) elmDict = pInfoTable.ElmInfos;

            if (table != null && table.Rows != null)
            {
                cdList = new List<Core.SWMM.Conduit>();
                int count = table.Rows.Count;
                int i = 0;

                System.Data.DataRow aRow = null;
                string cdId;
                bool useArch;

                for (; i < count; i++)
                {
                    aRow = table.Rows[i];
                    cdId = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                    if (string.IsNullOrEmpty(cdId)) continue;

                    var aCond = new Core.SWMM.Conduit();
                    aCond.AssetId = cdId;
                    aCond.Length = Core.Utl.StringHandling.DBObj2Dbl(aRow["LENGTH"]);
                    aCond.InletOffset = Core.Utl.StringHandling.DBObj2Dbl(aRow["FROM_INV"]);
                    aCond.OutletOffset = Core.Utl.StringHandling.DBObj2Dbl(aRow["TO_INV"]);
                    aCond.Roughness = Core.Utl.StringHandling.DBObj2Dbl(aRow["COEFF"]);

                    double dia = Core.Utl.StringHandling.DBObj2Dbl(aRow["DIAMETER"]);
                    // For example, DIAMETER 24 gives DepthMax 2 with US units, and DIAMETER 600
                    // gives 0.6 otherwise.
                    if (bUSUnit)
                        aCond.DepthMax = dia / 12.0;
                    else
                        aCond.DepthMax = dia / 1000.0; //mm to m

                    useArch = false;
                    // A pipe is an arch only if its PIPE info entry has a TYPE value that converts
                    // to 1.
                    if (elmDict != null && elmDict.ContainsKey(cdId) && elmDict[cdId].ElmInfo != null)
                    {
                        if (elmDict[cdId].ElmInfo.ContainsKey("TYPE") && Core.Utl.StringHandling.DBObj2Int(elmDict[cdId].ElmInfo["TYPE"]) == 1)
                            useArch = true;
                    }

                    if (useArch)
                    {
                        // For arch pipes the COEFF value moves into XSection.G2 and Roughness is
                        // fixed at 0.011. For example, COEFF 0.5 gives G2 0.5 and Roughness 0.011.
                        aCond.XSection.Shape = Editor.SWMM.XsectType.ARCH;
                        aCond.XSection.G2 = aCond.Roughness;
                        aCond.Roughness = 0.011;
                    }

                    cdList.Add(aCond);
                }
            }

            return cdList;
        }

        /// <summary>
        /// Read ALT pump file and return a list of SWMM Pumps.
        /// </summary>
        /// <param name="sFile">File path.</param>
        /// <returns>A list of SWMM Pumps.</returns>
        private static List<Core.SWMM.Pump>? GetPumps(string sFile, Core.SWMM.SWMMModelInfo pModelInfo)
        {
            // Returns null when the file is missing or unreadable. Otherwise it returns one pump
            // per non-blank ID and appends one generated curve per pump to pModelInfo.Curves,
            // creating that list if needed.
            if (!System.IO.File.Exists(sFile)) return null;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);

            if (table == null || table.Rows == null) return null;

            var curDict = pModelInfo.GetCurveDictionary();

            var pumpList = new List<Core.SWMM.Pump>();
            int count = table.Rows.Count;
            int i = 0;

            System.Data.DataRow aRow = null;
            string pmpId;

            for (; i < count; i++)
            {
                aRow = table.Rows[i];
                pmpId = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(pmpId)) continue;

                // GetPumpCurveID returns the pump ID itself or a suffixed form of it. It is
                // therefore never empty for a non-blank pump ID, and every pump here gets a curve.
                var curId2 = GetPumpCurveID(pmpId, curDict);
                if (!string.IsNullOrEmpty(curId2))
                {
                    if (pModelInfo.Curves == null) pModelInfo.Curves = new List<Editor.SWMM.Curve>();
                    var aCur = new Editor.SWMM.Curve
                    {
                        AssetId = curId2,
                        Description = "Pump Curve for Pump " + pmpId,
                    };
                    aCur.Type = Editor.SWMM.CurveType.PUMP;

                    var flow1 = Core.Utl.StringHandling.DBObj2Float(aRow["CAPACITY"]);
                    if (flow1 > 0) //since we do not know head, just say it is 0(it has head > 0), and final pumping rate is constant 
                    {
                        // A positive CAPACITY gives a flat PUMP1 curve with the same flow at 0 and
                        // 100. For example, CAPACITY 3 gives the points (0, 3) and (100, 3).
                        aCur.PumpType = Editor.SWMM.PumpCurveType.PUMP1;
                        aCur.AddPoint(0, flow1);
                        aCur.AddPoint(100, flow1);
                    }
                    else
                    {
                        // With no positive capacity, the curve is PUMP3, built from head and flow
                        // pairs.
                        aCur.PumpType = Editor.SWMM.PumpCurveType.PUMP3;

                        var shtHd = Core.Utl.StringHandling.DBObj2Float(aRow["SHUT_HEAD"]);
                        var dgHd = Core.Utl.StringHandling.DBObj2Float(aRow["DSGN_HEAD"]);
                        var dgFlow = Core.Utl.StringHandling.DBObj2Float(aRow["DSGN_FLOW"]);

                        // With a positive shutoff head, three points are added and then sorted.
                        // For example, SHUT_HEAD 30, DSGN 20/5 and HIGH 10/8 give (30,0), (20,5)
                        // and (10,8) before SortPoints.
                        if (shtHd > 0)
                        {
                            var hghHd = Core.Utl.StringHandling.DBObj2Float(aRow["HIGH_HEAD"]);
                            var hghFlow = Core.Utl.StringHandling.DBObj2Float(aRow["HIGH_FLOW"]);
                            aCur.AddPoint(shtHd, 0);
                            aCur.AddPoint(dgHd, dgFlow);
                            aCur.AddPoint(hghHd, hghFlow);
                            aCur.SortPoints();
                        }
                        else
                        {
                            // Without a shutoff head, the curve holds only the design point.
                            aCur.AddPoint(dgHd, dgFlow);
                        }
                    }

                    pModelInfo.Curves.Add(aCur);
                }

                var aPump = new Core.SWMM.Pump();
                aPump.AssetId = pmpId;
                aPump.Curve = curId2;
                pumpList.Add(aPump);
            }

            return pumpList;
        }

        /// <summary>
        /// Returns the pump ID when no curve uses it. Otherwise it tries _CUV1, _CUV2 and so on
        /// until a key is free. For example, pump P1 with curves P1 and P1_CUV1 already present
        /// gives P1_CUV2.
        /// </summary>
        private static string GetPumpCurveID(string sPumpID, Dictionary<string, object> pCurveDict)
        {
            if (!pCurveDict.ContainsKey(sPumpID)) return sPumpID;

            int index = 1;
            var sCurveID = sPumpID + "_CUV" + index.ToString();
            while (pCurveDict.ContainsKey(sCurveID))
            {
                index++;
                sCurveID = sPumpID + "_CUV" + index.ToString();
            }
            return sCurveID;
        }

        /// <summary>
        /// Sets X and Y from NODE.DBF for junctions, storages and outfalls, matched by ID. An ID
        /// found in more than one dictionary goes to the first match, in the order junction,
        /// storage, outfall. Rows with unknown IDs are ignored.
        /// </summary>
        private static void ReadNodeCoordinates(Core.SWMM.SWMMModelInfo pModelInfo, string sFile)
        {
            if (!System.IO.File.Exists(sFile)) return;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (table == null) return;

            if (table == null || table.Rows == null) return;

            var jcDict = pModelInfo.GetJunctionDictionary(false);
            var ouDict = pModelInfo.GetOutfallDictionary();
            var stDict = pModelInfo.GetStorageDictionary();

            int count = table.Rows.Count;
            int i = 0;
            System.Data.DataRow aRow = null;
            string sID;

            for (; i < count; i++)
            {
                aRow = table.Rows[i];
                sID = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                var x = Core.Utl.StringHandling.DBObj2Dbl(aRow["X"]);
                var y = Core.Utl.StringHandling.DBObj2Dbl(aRow["Y"]);
                if (jcDict.ContainsKey(sID))
                {
                    jcDict[sID].X = x;
                    jcDict[sID].Y = y;
                }
                else if (stDict.ContainsKey(sID))
                {
                    stDict[sID].X = x;
                    stDict[sID].Y = y;
                }
                else if (ouDict.ContainsKey(sID))
                {
                    ouDict[sID].X = x;
                    ouDict[sID].Y = y;
                }
            }
        }

        /// <summary>
        /// Sets the end nodes of conduits and pumps from LINK.DBF. It also deepens each junction so
        /// that it reaches the invert of every conduit attached to it. Storages and outfalls are
        /// not deepened.
        /// </summary>
        private static void ReadLinkGeometry(Core.SWMM.SWMMModelInfo pModelInfo, string sFile, double rMhOffset = 0)
        {
            if (!System.IO.File.Exists(sFile)) return;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (table == null) return;

            if (table == null || table.Rows == null) return;

            var jcDict = pModelInfo.GetJunctionDictionary(false);
            var cdDict = pModelInfo.GetPipeDictionary();
            var pmDict = pModelInfo.GetPumpDictionary();

            int count = table.Rows.Count;
            int i = 0;
            System.Data.DataRow aRow = null;
            string sID;

            for (; i < count; i++)
            {
                aRow = table.Rows[i];
                sID = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                var fromId = Core.Utl.StringHandling.DBObj2Str(aRow["FROM"]);
                var toId = Core.Utl.StringHandling.DBObj2Str(aRow["To"]);

                if (cdDict.ContainsKey(sID))
                {
                    cdDict[sID].FromNodeId = fromId;
                    cdDict[sID].ToNodeId = toId;

                    if (jcDict.ContainsKey(fromId))
                    {
                        // The depth needed at the upstream node is rim minus the inlet invert plus
                        // rMhOffset, clamped at 0. For example, rim 100, FROM_INV 95.5 and offset
                        // 0 give h = 4.5; a junction with DepthMax below 4.5 then gets DepthMax
                        // 4.5 and Elevation 95.5.
                        var h = jcDict[fromId].RimElv - cdDict[sID].InletOffset + rMhOffset;
                        if (h < 0) h = 0;
                        // This only ever deepens a junction. A shallower pipe never raises the
                        // invert, so the lowest pipe at each node sets the final depth.
                        if (jcDict[fromId].DepthMax < h)
                        {
                            jcDict[fromId].Elevation = jcDict[fromId].RimElv - h;
                            jcDict[fromId].DepthMax = h;
                        }
                    }

                    if (jcDict.ContainsKey(toId))
                    {
                        // The same rule is applied at the downstream end using the outlet invert.
                        var h = jcDict[toId].RimElv - cdDict[sID].OutletOffset + rMhOffset;
                        if (h < 0) h = 0;
                        if (jcDict[toId].DepthMax < h)
                        {
                            jcDict[toId].Elevation = jcDict[toId].RimElv - h;
                            jcDict[toId].DepthMax = h;
                        }
                    }
                }
                else if(pmDict.ContainsKey(sID))
                {
                    // Pumps get their end nodes but do not change any junction depth.
                    pmDict[sID].FromNodeId = fromId;
                    pmDict[sID].ToNodeId = toId;
                }
            }
        }

        /// <summary>
        /// Appends VERTEX.DBF points to conduits and pumps. Points are added, not replaced, so it
        /// must run once per model.
        /// </summary>
        private static void ReadLinkCoordinates(Core.SWMM.SWMMModelInfo pModelInfo, string sFile)
        {
            if (!System.IO.File.Exists(sFile)) return;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (table == null) return;

            if (table == null || table.Rows == null) return;

            var view = table.DefaultView;
            // The sorted DataView visits rows by ID and then SEQ, so each link's vertices are
            // added in sequence order whatever the row order in the file. Both columns must exist
            // for the sort.
            view.Sort = "ID ASC, SEQ ASC";

            var cdDict = pModelInfo.GetPipeDictionary();
            var pmDict = pModelInfo.GetPumpDictionary();

            foreach (System.Data.DataRowView drv in view)
            {
                var dr = drv.Row;
                var sID = Core.Utl.StringHandling.DBObj2Str(dr["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                var x = Core.Utl.StringHandling.DBObj2Dbl(dr["X"]);
                var y = Core.Utl.StringHandling.DBObj2Dbl(dr["Y"]);

                if (cdDict.ContainsKey(sID))
                {
                    if (cdDict[sID].Points == null) cdDict[sID].Points = new List<Core.Common.Vertix>();
                    cdDict[sID].Points.Add(new Core.Common.Vertix(x, y, 0));
                }
                else if(pmDict.ContainsKey(sID))
                {
                    if (pmDict[sID].Points == null) pmDict[sID].Points = new List<Core.Common.Vertix>();
                    pmDict[sID].Points.Add(new Core.Common.Vertix(x, y, 0));
                }
            }
        }

        /// <summary>
        /// Applies the RUNOPT.DBF row whose ID equals sDatasetID to the model's flow unit and the
        /// peaking parameters. With no matching row nothing changes; with several matching rows the
        /// last one wins. Flow codes map as follows: 1 to GPM; 2 or 3 to MGD; 5 to LPS; 6, 8 or 9
        /// to CMS; 7 to MLD; any other value, including 0 and 4, to CFS.
        /// </summary>
        private static void ReadRunOptions(Core.SWMM.SWMMModelInfo pModelInfo, PeakingParameter pPeakParameter, string sPath, string sDatasetID)
        {
            var sFile = System.IO.Path.Combine(sPath, "RUNOPT.DBF");
            if (!System.IO.File.Exists(sFile)) return;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (table == null) return;

            if (table == null || table.Rows == null) return;

            int count = table.Rows.Count;
            int i = 0;
            System.Data.DataRow aRow = null;
            string id;

            for (; i < count; i++)
            {
                aRow = table.Rows[i];
                id = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                // The ID comparison is exact and case-sensitive, so callers pass the ID as stored,
                // such as BASE.
                if (string.IsNullOrEmpty(id) || id != sDatasetID) continue;

                if (pModelInfo.OptionSimulation == null) pModelInfo.OptionSimulation = new Core.SWMM.OptionSimulation();
                if (pModelInfo.OptionSimulation.OptionGeneral == null) pModelInfo.OptionSimulation.OptionGeneral = new Core.SWMM.OptionGeneral();

                int flowUnit = Core.Utl.StringHandling.DBObj2Int(aRow["FLOW_UNIT"]);
                pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = Core.SWMM.SWMMFlowUnit.CFS;
                if (flowUnit == 1) pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = Core.SWMM.SWMMFlowUnit.GPM;
                else if (flowUnit == 2 || flowUnit == 3) pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = Core.SWMM.SWMMFlowUnit.MGD;
                else if (flowUnit == 5) pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = Core.SWMM.SWMMFlowUnit.LPS;
                else if (flowUnit == 6) pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = Core.SWMM.SWMMFlowUnit.CMS;
                else if (flowUnit == 7) pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = Core.SWMM.SWMMFlowUnit.MLD;
                else if (flowUnit == 8) pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = Core.SWMM.SWMMFlowUnit.CMS;
                else if (flowUnit == 9) pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = Core.SWMM.SWMMFlowUnit.CMS;

                // All seven coefficients are overwritten in the object passed in. ImportScenario
                // passes a copy so that the base values stay intact.
                pPeakParameter.PF_K = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_K"]);
                pPeakParameter.PF_P = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_P"]);
                pPeakParameter.PF_A = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_A"]);
                pPeakParameter.PF_B = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_B"]);
                pPeakParameter.PF_C = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_C"]);
                pPeakParameter.PF_D = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_D"]);
                pPeakParameter.PF_E = Core.Utl.StringHandling.DBObj2Dbl(aRow["PF_E"]);
            }
        }

        /// <summary>
        /// Fills the attribute info tables for manholes and outfalls, wet wells, pipes and pumps.
        /// Each reader returns quietly if its DBF file is missing.
        /// </summary>
        private static void ImportInfoTables(string sPath)
        {
            ReadMHInfoTables(sPath);
            ReadWetWellInfoTables(sPath);
            ReadPipeInfoTables(sPath);
            ReadPumpInfoTables(sPath);
        }

        /// <summary>
        /// Builds the MANHOLE and OUTFALL info tables from MANHOLE.DBF. Columns that do not match a
        /// property of the asset object become extra fields. A row with TYPE 2 is stored in the
        /// outfall table, and any other row in the manhole table. The OUTFALL keys created here
        /// later decide which junctions GetOutfalls turns into outfalls.
        /// </summary>
        private static void ReadMHInfoTables(string sPath)
        {
            var sFile = System.IO.Path.Combine(sPath, "MANHOLE.DBF");
            if (!System.IO.File.Exists(sFile)) return;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (table == null) return;

            var mhInfoTab = Application.ModelService.GetInstance().GetInfoTable(ModelObjectType.MANHOLE);
            if (mhInfoTab == null) return;
            var outInfoTab = Application.ModelService.GetInstance().GetInfoTable(ModelObjectType.OUTFALL);
            if (outInfoTab == null) return;

            if (mhInfoTab.TableInfo == null) mhInfoTab.TableInfo = new Core.Info.TableInfo();
            if (outInfoTab.TableInfo == null) outInfoTab.TableInfo = new Core.Info.TableInfo();

            var model1 = ModelWrapper.GetNewAssetObject(false, ModelObjectType.MANHOLE);
            System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo>? mh_props = null;
            if (model1 != null)
            {
                mh_props = model1.GetType().GetProperties();
            }
            var model2 = ModelWrapper.GetNewAssetObject(false, ModelObjectType.OUTFALL);
            System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo>? out_props = null;
            if (model2 != null)
            {
                out_props = model2.GetType().GetProperties();
            }


            foreach (System.Data.DataColumn col in table.Columns)
            {
                var sName = col.ColumnName;
                var type = col.DataType;

                // ID, DESCRIPT and ELEVATION never become extra fields.
                if (sName == "ID" || sName == "DESCRIPT" || sName == "ELEVATION") continue;

                // Names are compared in upper case. For example, a column RIM_ELEV is skipped when
                // the asset has a property named Rim_Elev.
                if (!mh_props.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    mhInfoTab.TableInfo.AddField(sName, type);
                }

                if (!out_props.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    outInfoTab.TableInfo.AddField(sName, type);
                }
            }

            if (mhInfoTab.ElmInfos == null) mhInfoTab.ElmInfos = new Dictionary<string, Core.Info.ElementInfo>();
            if (outInfoTab.ElmInfos == null) outInfoTab.ElmInfos = new Dictionary<string, Core.Info.ElementInfo>();

            int count = table.Rows.Count;
            System.Data.DataRow aRow = null;
            string elmId;
            // Both outfall and manhole rows are copied using the manhole table's field list. An
            // outfall therefore gets only the columns that were added as manhole fields.
            var fInfoList = mhInfoTab.TableInfo.Fields;

            int i = 0;
            for (; i < count; i++)
            {
                aRow = table.Rows[i];
                elmId = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(elmId)) continue;

                int tp = 0;
                // A null or DBNull TYPE counts as 0, so such rows go to the manhole table.
                if (aRow["TYPE"] != null && aRow["TYPE"] != System.DBNull.Value)
                    tp = Core.Utl.StringHandling.DBObj2Int(aRow["TYPE"]);

                if (tp == 2) //outfall
                {
                    // An existing entry is reused when the ID repeats, so duplicate rows merge and
                    // later values overwrite earlier ones field by field.
                    if (!outInfoTab.ElmInfos.ContainsKey(elmId))
                        outInfoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                    if (outInfoTab.ElmInfos[elmId] == null)
                        outInfoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                    if (outInfoTab.ElmInfos[elmId].ElmInfo == null)
                        outInfoTab.ElmInfos[elmId].ElmInfo = new Dictionary<string, object>();

                    foreach (var field in fInfoList)
                    {
                        if (!(table.Columns.Contains(field.Name))) continue;
                        // Null and DBNull values are skipped, which keeps any earlier value for
                        // that field.
                        if (aRow[field.Name] == null || aRow[field.Name] == System.DBNull.Value) continue;

                        outInfoTab.ElmInfos[elmId].ElmInfo[field.Name] = aRow[field.Name];
                    }

                }
                else
                {
                    if (!mhInfoTab.ElmInfos.ContainsKey(elmId))
                        mhInfoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                    if (mhInfoTab.ElmInfos[elmId] == null)
                        mhInfoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                    if (mhInfoTab.ElmInfos[elmId].ElmInfo == null)
                        mhInfoTab.ElmInfos[elmId].ElmInfo = new Dictionary<string, object>();

                    foreach (var field in fInfoList)
                    {
                        if (!(table.Columns.Contains(field.Name))) continue;
                        if (aRow[field.Name] == null || aRow[field.Name] == System.DBNull.Value) continue;

                        mhInfoTab.ElmInfos[elmId].ElmInfo[field.Name] = aRow[field.Name];
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same scheme for WWELL.DBF, filling the STORAGE info table with no outfall
        /// split.
        /// </summary>
        private static void ReadWetWellInfoTables(string sPath)
        {
            var sFile = System.IO.Path.Combine(sPath, "WWELL.DBF");
            if (!System.IO.File.Exists(sFile)) return;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (table == null) return;

            var infoTab = Application.ModelService.GetInstance().GetInfoTable(ModelObjectType.STORAGE);
            if (infoTab == null) return;
            if (infoTab.TableInfo == null) infoTab.TableInfo = new Core.Info.TableInfo();

            var model1 = ModelWrapper.GetNewAssetObject(false, ModelObjectType.STORAGE);
            System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo>? props = null;
            if (model1 != null)
            {
                props = model1.GetType().GetProperties();
            }

            foreach (System.Data.DataColumn col in table.Columns)
            {
                var sName = col.ColumnName;
                var type = col.DataType;

                if (sName == "ID" || sName == "DESCRIPT" || sName == "ELEVATION") continue;

                if (!props.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    infoTab.TableInfo.AddField(sName, type);
                }
            }

            if (infoTab.ElmInfos == null) infoTab.ElmInfos = new Dictionary<string, Core.Info.ElementInfo>();

            int count = table.Rows.Count;
            System.Data.DataRow aRow = null;
            string elmId;
            var fInfoList = infoTab.TableInfo.Fields;

            int i = 0;
            for (; i < count; i++)
            {
                aRow = table.Rows[i];
                elmId = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(elmId)) continue;

                if (!infoTab.ElmInfos.ContainsKey(elmId))
                    infoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                if (infoTab.ElmInfos[elmId] == null)
                    infoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                if (infoTab.ElmInfos[elmId].ElmInfo == null)
                    infoTab.ElmInfos[elmId].ElmInfo = new Dictionary<string, object>();

                foreach (var field in fInfoList)
                {
                    if (!(table.Columns.Contains(field.Name))) continue;
                    if (aRow[field.Name] == null || aRow[field.Name] == System.DBNull.Value) continue;

                    infoTab.ElmInfos[elmId].ElmInfo[field.Name] = aRow[field.Name];
                }
            }
        }

        /// <summary>
        /// Follows the same scheme for PIPE.DBF, filling the PIPE info table. The TYPE values
        /// stored here are what GetConduits checks to choose arch sections.
        /// </summary>
        private static void ReadPipeInfoTables(string sPath)
        {
            var sFile = System.IO.Path.Combine(sPath, "PIPE.DBF");
            if (!System.IO.File.Exists(sFile)) return;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (table == null) return;

            var infoTab = Application.ModelService.GetInstance().GetInfoTable(ModelObjectType.PIPE);
            if (infoTab == null) return;
            if (infoTab.TableInfo == null) infoTab.TableInfo = new Core.Info.TableInfo();

            var model1 = ModelWrapper.GetNewAssetObject(false, ModelObjectType.PIPE);
            System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo>? props = null;
            if (model1 != null)
            {
                props = model1.GetType().GetProperties();
            }

            foreach (System.Data.DataColumn col in table.Columns)
            {
                var sName = col.ColumnName;
                var type = col.DataType;

                if (sName == "ID" || sName == "DESCRIPT" || sName == "ELEVATION") continue;

                if (!props.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    infoTab.TableInfo.AddField(sName, type);
                }
            }

            if (infoTab.ElmInfos == null) infoTab.ElmInfos = new Dictionary<string, Core.Info.ElementInfo>();

            int count = table.Rows.Count;
            System.Data.DataRow aRow = null;
            string elmId;
            var fInfoList = infoTab.TableInfo.Fields;

            int i = 0;
            for (; i < count; i++)
            {
                aRow = table.Rows[i];
                elmId = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(elmId)) continue;

                if (!infoTab.ElmInfos.ContainsKey(elmId))
                    infoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                if (infoTab.ElmInfos[elmId] == null)
                    infoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                if (infoTab.ElmInfos[elmId].ElmInfo == null)
                    infoTab.ElmInfos[elmId].ElmInfo = new Dictionary<string, object>();

                foreach (var field in fInfoList)
                {
                    if (!(table.Columns.Contains(field.Name))) continue;
                    if (aRow[field.Name] == null || aRow[field.Name] == System.DBNull.Value) continue;

                    infoTab.ElmInfos[elmId].ElmInfo[field.Name] = aRow[field.Name];
                }
            }
        }

        /// <summary>
        /// Follows the same scheme for PUMP.DBF, filling the PUMP info table.
        /// </summary>
        private static void ReadPumpInfoTables(string sPath)
        {
            var sFile = System.IO.Path.Combine(sPath, "PUMP.DBF");
            if (!System.IO.File.Exists(sFile)) return;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (table == null) return;

            var mhInfoTab = Application.ModelService.GetInstance().GetInfoTable(ModelObjectType.PUMP);
            if (mhInfoTab == null) return;
            if (mhInfoTab.TableInfo == null) mhInfoTab.TableInfo = new Core.Info.TableInfo();

            var model1 = ModelWrapper.GetNewAssetObject(false, ModelObjectType.PUMP);
            System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo>? props = null;
            if (model1 != null)
            {
                props = model1.GetType().GetProperties();
            }

            foreach (System.Data.DataColumn col in table.Columns)
            {
                var sName = col.ColumnName;
                var type = col.DataType;

                if (sName == "ID" || sName == "DESCRIPT" || sName == "ELEVATION") continue;

                if (!props.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    mhInfoTab.TableInfo.AddField(sName, type);
                }
            }

            if (mhInfoTab.ElmInfos == null) mhInfoTab.ElmInfos = new Dictionary<string, Core.Info.ElementInfo>();

            int count = table.Rows.Count;
            System.Data.DataRow aRow = null;
            string elmId;
            var fInfoList = mhInfoTab.TableInfo.Fields;

            int i = 0;
            for (; i < count; i++)
            {
                aRow = table.Rows[i];
                elmId = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(elmId)) continue;

                if (!mhInfoTab.ElmInfos.ContainsKey(elmId))
                    mhInfoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                if (mhInfoTab.ElmInfos[elmId] == null)
                    mhInfoTab.ElmInfos[elmId] = new Core.Info.ElementInfo();

                if (mhInfoTab.ElmInfos[elmId].ElmInfo == null)
                    mhInfoTab.ElmInfos[elmId].ElmInfo = new Dictionary<string, object>();

                foreach (var field in fInfoList)
                {
                    if (!(table.Columns.Contains(field.Name))) continue;

                    // Here every listed column's value is stored, DBNull included, while the other
                    // readers skip null values.
                    mhInfoTab.ElmInfos[elmId].ElmInfo[field.Name] = aRow[field.Name];
                }
            }
        }

        /// <summary>
        /// Writes the model to the scenario's model-run folder, then passes it to the asset
        /// service. Returns false without saving when no folder path comes back; otherwise it
        /// returns the result of SaveAlternativeModelData.
        /// </summary>
        private static bool SaveScenario(Core.Info.ScenarioInfo pScenInfo, Core.SWMM.SWMMModelInfo pModelInfo)
        {
            string sTmpDBPath = Application.AssetService.GetInstance().GetModelRunPath(pScenInfo.Name, true);
            if (string.IsNullOrEmpty(sTmpDBPath)) return false;

            pModelInfo.SaveData(sTmpDBPath);
            return Application.AssetService.GetInstance().SaveAlternativeModelData(pScenInfo, pModelInfo);
        }

        /// <summary>
        /// Update the manholes with updated values, link junctions with matching junction ids
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pJunctions"></param>
        private static void UpdateManholes(Core.SWMM.SWMMModelInfo pModelInfo, List<Core.SWMM.Junction> pJunctions)
        {
            if (pModelInfo == null || pJunctions == null) return;

            // Duplicate IDs in a scenario's MHHYD file make ToDictionary throw. Blank IDs cannot
            // occur, because GetJunctions skips them.
            var updDict = pJunctions.ToDictionary(p => p.AssetId);

            if(pModelInfo.Junctions != null)
            {
                foreach (var item in pModelInfo.Junctions)
                {
                    var sID = item.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;

                    // Only junctions already in the base model are updated. Scenario rows with new
                    // IDs are ignored, so a scenario cannot add nodes.
                    if (updDict.ContainsKey(sID))
                    {
                        //don't update elevation, since pipes have been modified
                        item.RimElv = updDict[sID].RimElv;
                        item.Inflows = updDict[sID].Inflows;
                        // The peaking values come from the scenario's own peaking copy, which its
                        // option set may have changed.
                        item.PeakFactor = updDict[sID].PeakFactor;
                        item.PeakExponent = updDict[sID].PeakExponent;
                    }
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                foreach (var item in pModelInfo.Outfalls)
                {
                    var sID = item.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;

                    // Outfalls were split off from junctions, so they are matched against the same
                    // scenario junction list. Only the rim and inflows carry over.
                    if (updDict.ContainsKey(sID))
                    {
                        //don't update elevation, since pipes have been modified
                        item.RimElv = updDict[sID].RimElv;
                        item.Inflows = updDict[sID].Inflows;
                    }
                }
            }
        }

        /// <summary>
        /// Update the storages with updated values, link storages with matching storage ids
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pStorages"></param>
        private static void UpdateStorages(Core.SWMM.SWMMModelInfo pModelInfo, List<Core.SWMM.Storage> pStorages)
        {
            // Copies scenario wet well values onto base storages with the same ID. Storages not in
            // the scenario file, and scenario IDs not in the base model, are left as they are.
            // Duplicate IDs make ToDictionary throw.
            if (pModelInfo == null || pStorages == null) return;

            var updDict = pStorages.ToDictionary(p => p.AssetId);

            if (pModelInfo.Storages != null)
            {
                foreach (var item in pModelInfo.Storages)
                {
                    var sID = item.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;

                    if (updDict.ContainsKey(sID))
                    {
                        item.Elevation = updDict[sID].Elevation;
                        item.DepthMax = updDict[sID].DepthMax;
                        item.DepthInit = updDict[sID].DepthInit;
                        item.Acurve = updDict[sID].Acurve;
                        item.L = updDict[sID].L;
                        item.W = updDict[sID].W;
                        item.Shape = updDict[sID].Shape;
                    }
                }
            }
        }

        /// <summary>
        /// Update the pipes with updated values, link them with matching pipe ids
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pConduits"></param>
        private static void UpdateConduits(Core.SWMM.SWMMModelInfo pModelInfo, List<Core.SWMM.Conduit> pConduits)
        {
            // Copies hydraulic values from the scenario pipe file onto conduits with the same ID.
            // End nodes, points and junction depths are not recomputed, so junction elevations
            // keep their base-model values. The _ATOUTLET connectors are not in the file and keep
            // their base values.
            if (pModelInfo == null || pConduits == null) return;

            var updDict = pConduits.ToDictionary(p => p.AssetId);

            if (pModelInfo.Conduits != null)
            {
                foreach (var item in pModelInfo.Conduits)
                {
                    var sID = item.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;

                    if (updDict.ContainsKey(sID))
                    {
                        item.Length = updDict[sID].Length;
                        item.InletOffset = updDict[sID].InletOffset;
                        item.OutletOffset = updDict[sID].OutletOffset;
                        item.Roughness = updDict[sID].Roughness;
                        item.DepthMax = updDict[sID].DepthMax;
                        // The XSection object built by GetConduits for the scenario is assigned
                        // whole, so arch settings carry over with it.
                        item.XSection = updDict[sID].XSection;
                    }
                }
            }
        }

        /// <summary>
        /// Sets each node and link active only if its ID is listed in ANODE or ALINK; all others
        /// become inactive. If both lists are missing or empty, nothing changes and every Active
        /// value stays as it was. Objects added by FixOutfallGeometry follow their outfall.
        /// </summary>
        private static void ActiveAssets(Core.SWMM.SWMMModelInfo pModelInfo, string sANodeFile, string sALinkFile)
        {
            var nodeHashs = GetActiveAsset(sANodeFile);
            var linkHashs = GetActiveAsset(sALinkFile);

            if ((nodeHashs == null || nodeHashs.Count < 1) &&
                (linkHashs == null || linkHashs.Count < 1)) return;

            if (pModelInfo.Junctions != null)
            {
                foreach (var item in pModelInfo.Junctions)
                {
                    item.Active = false;
                    if (nodeHashs != null && nodeHashs.Contains(item.AssetId)) item.Active = true;
                    // The suffix is removed to get the outfall ID. For example, junction
                    // OF1_ATOUTLET is active when ANODE.DBF lists OF1.
                    if (nodeHashs != null && item.AssetId.EndsWith("_ATOUTLET") && nodeHashs.Contains(item.AssetId.Substring(0, item.AssetId.Length - "_ATOUTLET".Length))) item.Active = true;
                }
            }
            if (pModelInfo.Outfalls != null)
            {
                foreach (var item in pModelInfo.Outfalls)
                {
                    item.Active = false;
                    if (nodeHashs != null && nodeHashs.Contains(item.AssetId)) item.Active = true;
                }
            }
            if (pModelInfo.Storages != null)
            {
                foreach (var item in pModelInfo.Storages)
                {
                    item.Active = false;
                    if (nodeHashs != null && nodeHashs.Contains(item.AssetId)) item.Active = true;
                }
            }
            if (pModelInfo.Pumps != null)
            {
                foreach (var item in pModelInfo.Pumps)
                {
                    item.Active = false;
                    if (linkHashs != null && linkHashs.Contains(item.AssetId)) item.Active = true;
                }
            }
            if (pModelInfo.Conduits != null)
            {
                foreach (var item in pModelInfo.Conduits)
                {
                    item.Active = false;
                    if (linkHashs != null && linkHashs.Contains(item.AssetId)) item.Active = true;
                    // For example, conduit C7_ATOUTLET ending at OF1 is active when ANODE.DBF
                    // lists OF1, even if ALINK.DBF does not list C7_ATOUTLET.
                    if (nodeHashs != null && item.AssetId.EndsWith("_ATOUTLET") && nodeHashs.Contains(item.ToNodeId)) item.Active = true;
                }
            }
        }

        /// <summary>
        /// Creates or updates one scenario per SCENARIO.DBF row and saves a model for each. Each
        /// row starts from a fresh JSON copy of the finished base model, so edits to one copy leave
        /// pModelInfo and the other rows unchanged. The active scenario named in Project.ini gets
        /// no overlay and reads ANODE/ALINK from the data folder. Any other scenario overlays its
        /// MH_SET, WELL_SET, PIPE_SET and OPTION_SET data and reads its lists from
        /// Scenario\&lt;ID&gt;.
        /// </summary>
        private static void ImportScenario(List<Core.Info.ScenarioInfo> pScenarioList, Core.SWMM.SWMMModelInfo pModelInfo, PeakingParameter pPeakParameter,
            string sPath, Core.Info.InfoTable pPipeInfoTable)
        {
            var sFile = System.IO.Path.Combine(sPath, "SCENARIO.DBF");
            if (!System.IO.File.Exists(sFile)) return;

            string error = "";
            var table = Core.Utl.DBFUtl.ReadDbf(sFile, out error);
            if (table == null) return;
            if (table.Rows == null || table.Rows.Count < 1) return;

            string iniFile = System.IO.Path.Combine(sPath, "Project.ini");
            string sAcSen = "";
            if (System.IO.File.Exists(iniFile))
            {
                // The active ID is read from the Scenario section, and BASE is renamed to Base to
                // match the names used below. Without Project.ini, sAcSen stays empty and no row
                // counts as active.
                sAcSen = Core.Utl.IOUtl.GetIniValue(iniFile, "Scenario", "Active Scenario ID");
                if (sAcSen == "BASE") sAcSen = "Base";
            }

            // Serialized once, before the loop, so every row is deserialized from the same base
            // state.
            var jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(pModelInfo, Newtonsoft.Json.Formatting.None);

            var sHsrPath = System.IO.Path.Combine(sPath, "Manhole");
            var sWwPath = System.IO.Path.Combine(sPath, "Wetwell");
            var sCndPath = System.IO.Path.Combine(sPath, "Pipe");

            int count = table.Rows.Count;
            int i = 0;
            System.Data.DataRow aRow;
            string sID;              

            for (; i < count; i++)
            {
                aRow = table.Rows[i];
                sID = Core.Utl.StringHandling.DBObj2Str(aRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                var pID = Core.Utl.StringHandling.DBObj2Str(aRow["PARENT"]);
                // Rows other than BASE need a PARENT; a row without one is skipped entirely.
                if(sID.ToUpper() != "BASE" && string.IsNullOrEmpty(pID)) continue;

                var cmt = Core.Utl.StringHandling.DBObj2Str(aRow["DESCRIPT"]);

                // BASE in any letter case becomes the scenario Base with an empty comment.
                if (sID.ToUpper() == "BASE")
                {
                    sID = "Base";
                    cmt = "";
                }
                if (pID.ToUpper() == "BASE") pID = "Base";

                // An existing scenario whose name matches, ignoring case, is reused; otherwise a
                // new one is appended to the caller's list.
                var sceInfo = pScenarioList.FirstOrDefault(p => p.Name.ToUpper() == sID.ToUpper());
                if (sceInfo == null)
                {
                    sceInfo = new Core.Info.ScenarioInfo();
                    pScenarioList.Add(sceInfo);
                }
                sceInfo.Name = sID;
                sceInfo.Parenent = pID;
                sceInfo.Comment = cmt;

                var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Core.SWMM.SWMMModelInfo>(jsonStr);
                // If deserialization fails the row is skipped, although its scenario entry has
                // already been added or updated.
                if (model == null) continue;

                // Peaking parameters are copied the same way, so one scenario's option set cannot
                // change the values used by the others.
                var pkCopy = Newtonsoft.Json.JsonConvert.DeserializeObject<PeakingParameter>(Newtonsoft.Json.JsonConvert.SerializeObject(pPeakParameter, Newtonsoft.Json.Formatting.None));

                if (sID != sAcSen)
                {                    
                    var sMhSet = Core.Utl.StringHandling.DBObj2Str(aRow["MH_SET"]);
                    var sWwSet = Core.Utl.StringHandling.DBObj2Str(aRow["WELL_SET"]);
                    var sCndSet = Core.Utl.StringHandling.DBObj2Str(aRow["PIPE_SET"]);
                    var sROSet = Core.Utl.StringHandling.DBObj2Str(aRow["OPTION_SET"]);

                    // An option set other than BASE reloads the flow unit and peaking values into
                    // the copies. This must happen before GetJunctions so that the scenario's
                    // peaking values apply.
                    if (sROSet != "BASE") ReadRunOptions(model, pkCopy, sPath, sROSet);

                    string sob = "";
                    // Each set is read from a subfolder named after it. For example, MH_SET S1
                    // reads Manhole\S1\MHHYD.DBF. A missing folder or file leaves that part at its
                    // base values.
                    if (!string.IsNullOrEmpty(sMhSet) && System.IO.Directory.Exists(sHsrPath))
                    {
                        sob = System.IO.Path.Combine(sHsrPath, sMhSet);
                        var pObjFile = System.IO.Path.Combine(sob, "MHHYD.DBF");
                        if (System.IO.File.Exists(pObjFile))
                        {
                            var jctList = GetJunctions(pObjFile, pkCopy);
                            UpdateManholes(model, jctList);
                        }
                    }

                    if (!string.IsNullOrEmpty(sWwSet) && System.IO.Directory.Exists(sWwPath))
                    {
                        sob = System.IO.Path.Combine(sWwPath, sWwSet);
                        var pObjFile = System.IO.Path.Combine(sob, "WWELLHYD.DBF");
                        if (System.IO.File.Exists(pObjFile))
                        {
                            var stgList = GetStorages(pObjFile);
                            UpdateStorages(model, stgList);
                        }
                    }

                    if (!string.IsNullOrEmpty(sCndSet) && System.IO.Directory.Exists(sCndPath))
                    {
                        sob = System.IO.Path.Combine(sCndPath, sCndSet);
                        var pObjFile = System.IO.Path.Combine(sob, "PIPEHYD.DBF");
                        if (System.IO.File.Exists(pObjFile))
                        {
                            // Uses this copy's IsUSUnit, evaluated after its run options were
                            // read.
                            var cdList = GetConduits(pObjFile, pPipeInfoTable, model.IsUSUnit());
                            UpdateConduits(model, cdList);
                        }
                    }                    
                }

                var sAnNodeFile = "";
                var sAnLinkFile = "";
                if (sID != sAcSen)
                {
                    // A non-active scenario reads its lists from its own folder. For example, ID
                    // S1 gives Scenario\S1\ANODE.DBF; a BASE row, renamed above, uses
                    // Scenario\Base.
                    var sResPath = System.IO.Path.Combine(sPath, "Scenario");
                    sResPath = System.IO.Path.Combine(sResPath, sID);
                    sAnNodeFile = System.IO.Path.Combine(sResPath, "ANODE.DBF");
                    sAnLinkFile = System.IO.Path.Combine(sResPath, "ALINK.DBF");
                }
                else
                {
                    sAnNodeFile = System.IO.Path.Combine(sPath, "ANODE.DBF");
                    sAnLinkFile = System.IO.Path.Combine(sPath, "ALINK.DBF");
                }

                if (!string.IsNullOrEmpty(sAnNodeFile) && !string.IsNullOrEmpty(sAnLinkFile))
                {
                    ActiveAssets(model, sAnNodeFile, sAnLinkFile);
                }

                // Each copy is saved as soon as it is built, so earlier rows are already stored if
                // a later row throws.
                SaveScenario(sceInfo, model);
                // The comparison is exact, so only the row whose final name equals the Project.ini
                // value, such as Base, becomes the registry's active scenario.
                if(sID == sAcSen)
                    Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario = sAcSen;
            }
        }        
    }
}
