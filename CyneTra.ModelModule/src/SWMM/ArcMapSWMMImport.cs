using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows.Input;

using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;

using ArcGIS.Desktop.Framework;
using System.Linq;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Imports an InfoSWMM (ArcMap) project into the SWMM model
    /// </summary>
    public partial class ArcMapSWMMImport
    {
        /// <summary>
        /// Entry point of the import command. Every early return below happens before the model is
        /// replaced, so cancelling any dialog leaves the current model and info tables untouched.
        /// </summary>
        public static async void ImportArcMapSWMMProject()
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Title = "Please select an ArcMap project";
            dlg.DefaultExt = ".MXD";
            dlg.Filter = "ArcMap Project File (*.MXD)|*.MXD|All files (*.*)|*.*";
            // Any result other than OK, including closing the dialog, ends the import with nothing
            // changed.
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            string sArcMapFile = dlg.FileName;
            // A blank file name is treated like a cancel.
            if (string.IsNullOrEmpty(sArcMapFile)) return;

            // exact project folder
            string sPath = Path.GetDirectoryName(sArcMapFile);
            string sFileName = Path.GetFileNameWithoutExtension(sArcMapFile);

            // The database folder must sit beside the project file and share its base name, for
            // example C:\Work\Site.MXD gives C:\Work\Site.ISDB; every later table path is built
            // under this folder.
            string sArcMapDBFolder = Path.Combine(sPath, sFileName + ".ISDB");
            if (!Directory.Exists(sArcMapDBFolder))
            {
                ServiceModule.ShowMsg("'" + sArcMapFile + "' is not a valid InfoSWMM project. The matching .ISDB folder was not found.");
                return;
            }

            //Check if geodatabase exists
            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            // The import writes into an existing project geodatabase, so its Model.gdb folder is
            // checked under the project folder returned by ProjectService.
            bool bGeoDBExists = Directory.Exists(sProjectFolder + "\\Model.gdb");

            if (!bGeoDBExists)
            {
                //Confirm database creation
                string sMessage = "No digital twin GeoDatabase has been found in this project.  Do you want to create it?";
                System.Windows.Forms.DialogResult msgResult = System.Windows.Forms.MessageBox.Show(sMessage, "Import", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (msgResult != System.Windows.Forms.DialogResult.Yes)
                    return;

                // The asset-creation command is looked up by its plug-in ID and run only when it
                // reports it can execute. The import itself is not continued afterwards, so the
                // user has to start it again once the database exists.
                IPlugInWrapper wrapper = FrameworkApplication.GetPlugInWrapper("CyneTra_ArcGISProUI_ButtonsAssetCreateNew", true);
                if (wrapper is ICommand cmd && cmd.CanExecute(null))
                    cmd.Execute(null);

                // Returns in both cases, whether or not the creation command ran.
                return;
            }
            else
            {
                SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                // The overwrite prompt appears only when a model exists and HasAssets reports
                // assets for either argument value; an empty or missing model is replaced without
                // asking.
                if (pSWMMModelInfo != null && (pSWMMModelInfo.HasAssets(true) || pSWMMModelInfo.HasAssets(false)))
                {
                    //Confirm overwrite
                    string sMessage = "Existing digital twin data has been found in this project.  Do you want to overwrite it?";
                    System.Windows.Forms.DialogResult msgResult = System.Windows.Forms.MessageBox.Show(sMessage, "Import", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                    if (msgResult != System.Windows.Forms.DialogResult.Yes)
                        return;
                }
            }

            //Clear exist data
            ModelService.GetInstance().SWMMModelInfo = new SWMMModelInfo();
            // The fresh model is stored in ModelService before reading starts, and pModelInfo is
            // that same instance, so every reader below writes straight into the service's model.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo != null)
            {
                // The registry flag is set before the info tables are imported; when AssetService
                // has no registry info the import continues without it.
                pRegInfo.InforTableEnable = true;
            }

            //Import info tables
            ImportInfoTables(sArcMapDBFolder);

            // Only the option row with ID BASE is read here. ReadRunOptions leaves the model
            // unchanged when RUNOPT.DBF or that row is missing, which is why the two lines after
            // it create the option objects that later steps dereference.
            ReadRunOptions(pModelInfo, sArcMapDBFolder, "BASE");
            // Later steps read OptionGeneral.InfilModel (soil infiltration) and write
            // OptionGeneral.LinkOffsets, so both objects must exist even when no run options were
            // read.
            if (pModelInfo.OptionSimulation == null) pModelInfo.OptionSimulation = new OptionSimulation();
            if (pModelInfo.OptionSimulation.OptionGeneral == null) pModelInfo.OptionSimulation.OptionGeneral = new OptionGeneral();
            // Start with elevation offsets; the convention is inferred from the data once the network is read.
            pModelInfo.OptionSimulation.OptionGeneral.LinkOffsets = LinkOffsets.Elevation;

            //Import Patterns
            pModelInfo.Patterns = GetPatterns(sArcMapDBFolder);

            //Import Curves
            pModelInfo.Curves = GetCurves(sArcMapDBFolder);

            //Import TimeSeries
            pModelInfo.TimeSeries = GetTimeSeries(sArcMapDBFolder);

            //Import Transects
            pModelInfo.Transects = GetTransects(sArcMapDBFolder);

            //Import Raingages
            string sFile = Path.Combine(sArcMapDBFolder, "RAINGAGE.DBF");
            // Each element table is optional; when its file is missing the model keeps whatever
            // the fresh SWMMModelInfo holds for that list.
            if (File.Exists(sFile))
            {
                // Rain gages are read after the time series because a gage with a blank interval
                // takes its interval from the first two points of its named series.
                pModelInfo.Raingages = GetRaingages(sFile, pModelInfo.TimeSeries);
            }

            //Import Snow packs
            sFile = Path.Combine(sArcMapDBFolder, "SNOWPACK.DBF");
            if (File.Exists(sFile))
            {
                pModelInfo.SnowPacks = GetSnowpacks(sFile);
            }


            //Import LID controls
            sFile = Path.Combine(sArcMapDBFolder, "LIDCTRL.DBF");
            if (File.Exists(sFile))
            {
                pModelInfo.LIDControls = GetLIDControls(sFile);
            }


            //Import Junctions
            sFile = Path.Combine(sArcMapDBFolder, "JCTHYD.DBF");
            if (File.Exists(sFile))
            {
                // Junctions must be read before InferLinkOffsets runs, since their invert
                // elevations decide how conduit offsets are interpreted.
                pModelInfo.Junctions = GetJunctions(sFile);
            }


            //Import Outfalls
            sFile = Path.Combine(sArcMapDBFolder, "OFALLHYD.DBF");
            if (File.Exists(sFile))
            {
                pModelInfo.Outfalls = GetOutfalls(sFile);
            }


            //Import Dividers
            sFile = Path.Combine(sArcMapDBFolder, "DIVHYD.DBF");
            if (File.Exists(sFile))
            {
                pModelInfo.Dividers = GetDividers(sFile);
            }


            //Import Storages
            sFile = Path.Combine(sArcMapDBFolder, "STORHYD.DBF");
            if (File.Exists(sFile))
            {
                pModelInfo.Storages = GetStorages(sFile);
            }


            //Import Pumps
            sFile = Path.Combine(sArcMapDBFolder, "PUMPHYD.DBF");
            if (File.Exists(sFile))
            {
                // The model is passed along with the file; the scenario import calls the same
                // reader with its own copy of the model.
                pModelInfo.Pumps = GetPumps(sFile, pModelInfo);
            }


            //Import Orifices
            sFile = Path.Combine(sArcMapDBFolder, "ORIFHYD.DBF");
            if (File.Exists(sFile))
            {
                pModelInfo.Orifices = GetOrifices(sFile);
            }


            //Import Weirs
            sFile = Path.Combine(sArcMapDBFolder, "WEIRHYD.DBF");
            if (File.Exists(sFile))
            {
                pModelInfo.Weirs = GetWeirs(sFile);
            }


            //Import Outlets
            sFile = Path.Combine(sArcMapDBFolder, "OLETHYD.DBF");
            if (File.Exists(sFile))
            {
                pModelInfo.Outlets = GetOutlets(sFile);
            }


            //Import Conduits
            sFile = Path.Combine(sArcMapDBFolder, "CONHYD.DBF");
            if (File.Exists(sFile))
            {
                // Conduit offsets are stored as read here; whether they mean depths or elevations
                // is settled later by InferLinkOffsets.
                pModelInfo.Conduits = GetConduits(sFile);
            }


            //Import Subcatchments
            sFile = Path.Combine(sArcMapDBFolder, "SUBHYD.DBF");
            if (File.Exists(sFile))
            {
                // Subcatchments must exist before polygons, infiltration and LID usage are
                // attached, as those readers skip rows whose IDs are not in the model.
                pModelInfo.Subcatchments = GetSubcatchments(sFile);
            }


            //Import node coordinates
            sFile = Path.Combine(sArcMapDBFolder, "NODE.DBF");
            if (File.Exists(sFile))
            {
                // Coordinates are matched by ID against the node lists loaded above, so this step
                // must come after junctions, outfalls, storages and dividers.
                ReadNodeCoordinates(pModelInfo, sFile);
            }


            //Import link geometry
            sFile = Path.Combine(sArcMapDBFolder, "LINK.DBF");
            if (File.Exists(sFile))
            {
                // LINK.DBF fills FromNodeId and ToNodeId on each link type already loaded;
                // InferLinkOffsets relies on these end nodes to compare offsets with junction
                // inverts.
                ReadLinkGeometry(pModelInfo, sFile);
            }


            //Import link coordinates
            sFile = Path.Combine(sArcMapDBFolder, "VERTEX.DBF");
            if (File.Exists(sFile))
            {
                // Vertex rows are appended in ID and sequence order to the Points list of
                // whichever link type owns each ID.
                ReadLinkCoordinates(pModelInfo, sFile);
            }


            //Import subcatchment boundary coordinates
            sFile = Path.Combine(sArcMapDBFolder, "POLYGON.DBF");
            if (File.Exists(sFile))
            {
                // Boundary vertices are appended to the subcatchments loaded above; rows for
                // unknown IDs are skipped.
                ReadSubcatchmentPolygons(pModelInfo, sFile);
            }


            // subcatchment properties
            if (pModelInfo.Subcatchments != null && pModelInfo.Subcatchments.Count > 0)
            {

                //Read Infiltration parameter from soil file
                sFile = Path.Combine(sArcMapDBFolder, "SOIL.DBF");
                if (File.Exists(sFile))
                {
                    // The soil parameters are read according to the infiltration model chosen in
                    // the run options, so ReadRunOptions must have run first; a model with no
                    // options uses the default InfilModel of a new OptionGeneral.
                    Dictionary<string, Infiltration> pSoils = GetSoilInfiltrations(sFile, pModelInfo.OptionSimulation.OptionGeneral.InfilModel);
                    if (pSoils != null)
                    {
                        sFile = Path.Combine(sArcMapDBFolder, "INFILTRA.DBF");
                        // Area-weighted infiltration is only computed when both the soil table and
                        // the per-subcatchment soil split exist.
                        if (File.Exists(sFile)) ReadInfiltrations(pModelInfo, sFile, pSoils);
                    }
                }
            }


            //Read LID usage
            sFile = Path.Combine(sArcMapDBFolder, "SUBLID.DBF");
            if (File.Exists(sFile))
            {
                // LID usage is read even when no subcatchments were loaded; ReadLIDUsages then
                // returns at once.
                ReadLIDUsages(pModelInfo, sFile);
            }


            // Dry-weather and external inflows are merged per node ID and attached to whichever
            // node type holds that ID.
            ReadNodeInflows(pModelInfo, sArcMapDBFolder);

            // Replaces the provisional Elevation setting with the convention voted on from conduit
            // offsets and junction inverts; it must run after junctions, conduits and link
            // topology are all in place.
            pModelInfo.OptionSimulation.OptionGeneral.LinkOffsets = InferLinkOffsets(pModelInfo);


            //Save scenario data
            List<ScenarioInfo> pScenarioList = AssetService.GetInstance().GetScenarioInfos();
            // The scenario list from AssetService is updated in place, with existing scenarios
            // renamed or reused and new ones appended, and then written back as a whole on the
            // next line.
            ImportScenario(pScenarioList, pModelInfo, sArcMapDBFolder);
            // Saving happens after every scenario model has been written by ImportScenario.
            AssetService.GetInstance().SaveScenarioInfoToDB(pScenarioList);

            //Update Ui
            if (DocWinData.Instance != null)
                DocWinData.Instance.UpdateScenarioCombo();

            // Selections and saved queries are project-library items. Imported queries are
            // converted to the portable visual JSON workbench expression representation.
            SWMMProjectItemImportResult itemResult = await ImportProjectSelectionsAndQueries(sArcMapDBFolder, pModelInfo);
            // The library lists are refreshed only after the selection and query import has
            // finished writing its files.
            if (DocWinData.Instance != null)
                DocWinData.Instance.RefreshSavedSelectionsAndQueries();

            string summary =
                $"InfoSWMM project import completed.\n\n" +
                $"Saved selections: {itemResult.SelectionCount}\n" +
                $"Saved queries: {itemResult.QueryCount}\n" +
                $"Query sets: {itemResult.QuerySetCount}";
            // The warnings section is appended only when at least one selection, query or query
            // set produced a warning.
            if (itemResult.Warnings.Count > 0)
                summary += "\n\nWarnings:\n" + string.Join("\n", itemResult.Warnings);
            ServiceModule.ShowMsg(summary);
        }


        // ============================================================================
        // SECTION 1 - SELECTIONS, SAVED QUERIES, AND QUERY SETS
        // ============================================================================

        private sealed class SWMMProjectItemImportResult
        {
            /// <summary>
            /// Counts stay zero unless the matching save call succeeded, so the summary reports
            /// what was actually written.
            /// </summary>
            public int SelectionCount { get; set; }
            public int QueryCount { get; set; }
            public int QuerySetCount { get; set; }
            /// <summary>
            /// Collects one message per skipped or partly imported item; the list is read-only but
            /// its contents are added to by each import step.
            /// </summary>
            public List<string> Warnings { get; } = new List<string>();
        }


        // --- 1.1 Orchestration ---

        private static async Task<SWMMProjectItemImportResult> ImportProjectSelectionsAndQueries(string directory, SWMMModelInfo model)
        {
            // Selections are imported first, then queries, then query sets. The order matters
            // because ImportQuerySets checks member names against the queries saved in the
            // library, so queries imported just before can be referenced.
            SWMMProjectItemImportResult result = new SWMMProjectItemImportResult();
            ImportSavedSelections(directory, model, result);
            // Awaited because each query expression is parsed through the query editor
            // asynchronously.
            await ImportSavedQueriesAsync(directory, result);
            // Query sets reference queries by name only, so they run after queries are saved.
            ImportQuerySets(directory, result);
            return result;
        }


        // --- 1.2 Saved selections ---

        /// <summary>
        /// Each table SELSET\&lt;name&gt;.DBF of the source project is one saved selection: its ID
        /// column lists element IDs, matched against the imported model in GetSWMMAssetIds order.
        /// The selection is saved under the project's Selection folder, replacing one of the same name.
        /// </summary>
        private static void ImportSavedSelections(string directory, SWMMModelInfo model, SWMMProjectItemImportResult result)
        {
            // Selections live in a SELSET subfolder of the database folder; when it is absent
            // nothing is imported and no warning is added.
            string setDirectory = Path.Combine(directory, "SELSET");
            if (!Directory.Exists(setDirectory)) return;
            // Built once from the newly imported model; IDs in a selection file that match no
            // element of these eleven types are counted as unmatched.
            Dictionary<SewerAssetType, HashSet<string>> assetIds = GetSWMMAssetIds(model);
            string savedPath = AssetService.GetInstance().GetSavedSelectionPath(true);
            // Only files with a .DBF extension, compared without case, are taken, and they are
            // processed in path order so the selection list and warnings come out in a stable
            // order.
            foreach (string file in Directory.GetFiles(setDirectory).Where(p => string.Equals(Path.GetExtension(p), ".DBF", StringComparison.OrdinalIgnoreCase)).OrderBy(p => p))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                // A fresh member set is made per file, one case-insensitive set per asset type, so
                // IDs do not leak between selections.
                Dictionary<SewerAssetType, HashSet<string>> members = assetIds.Keys.ToDictionary(p => p, p => new HashSet<string>(StringComparer.OrdinalIgnoreCase));
                // An unreadable or missing table comes back empty from ReadOptionalDbf, which
                // yields no members and zero unmatched IDs.
                int unmatched = AddSelectionMembers(ReadOptionalDbf(setDirectory, Path.GetFileName(file)), assetIds, members, assetIds.Keys);
                if (unmatched > 0) result.Warnings.Add($"Saved selection '{name}' omitted {unmatched} ID(s) not found in the model.");
                // A selection with no matched members is not written, though a warning about its
                // unmatched IDs may already have been added.
                if (members.Values.All(p => p.Count == 0)) continue;
                SelectionInfo selection = new SelectionInfo(false) { Name = name };
                foreach (var pair in members.Where(p => p.Value.Count > 0))
                    selection.SetAssetSelection((int)pair.Key, pair.Value.Select(id => (-1L, id)).ToList());
                // The file is named after the DBF base name, for example SELSET\TRUNK.DBF becomes
                // TRUNK.json in the saved-selection folder; SelectionCount rises only when
                // SaveData reports success.
                if (selection.SaveData(Path.Combine(savedPath, name + ".json"))) result.SelectionCount++;
                else result.Warnings.Add($"Saved selection '{name}' could not be written.");
            }
        }

        /// <summary>
        /// Sorts each row's ID into the first asset type, in searchOrder, whose ID set holds it,
        /// and returns how many non-blank IDs matched no type.
        /// </summary>
        private static int AddSelectionMembers(DataTable table, Dictionary<SewerAssetType, HashSet<string>> assetIds, Dictionary<SewerAssetType, HashSet<string>> members, IEnumerable<SewerAssetType> searchOrder)
        {
            int unmatched = 0;
            foreach (DataRow row in table.Rows)
            {
                string id = DbfText(row, "ID");
                if (string.IsNullOrWhiteSpace(id)) continue;
                // The cast to nullable lets FirstOrDefault return null when no type matches. If
                // the same ID exists as both a junction and a conduit, it goes to whichever of the
                // two comes first in searchOrder.
                SewerAssetType? type = searchOrder.Cast<SewerAssetType?>().FirstOrDefault(p => p.HasValue && assetIds[p.Value].Contains(id));
                // Blank IDs were skipped above and are not counted as unmatched; only non-blank
                // IDs with no match raise the count.
                if (!type.HasValue) unmatched++;
                else members[type.Value].Add(id);
            }
            // Example: rows N1, N1, X9 with N1 a junction and X9 unknown give members
            // Junction={N1} (the set absorbs the repeat) and a return value of 1.
            return unmatched;
        }

        /// <summary>
        /// Maps each supported asset type to the case-insensitive set of IDs present in the model;
        /// a null element list gives an empty set for that type.
        /// </summary>
        private static Dictionary<SewerAssetType, HashSet<string>> GetSWMMAssetIds(SWMMModelInfo model)
        {
            return new Dictionary<SewerAssetType, HashSet<string>>
            {
                { SewerAssetType.Junction, AssetIds(model.Junctions) }, { SewerAssetType.Outfall, AssetIds(model.Outfalls) }, { SewerAssetType.Divider, AssetIds(model.Dividers) },
                { SewerAssetType.Storage, AssetIds(model.Storages) }, { SewerAssetType.Pump, AssetIds(model.Pumps) }, { SewerAssetType.Orifice, AssetIds(model.Orifices) },
                { SewerAssetType.Weir, AssetIds(model.Weirs) }, { SewerAssetType.Outlet, AssetIds(model.Outlets) }, { SewerAssetType.Conduit, AssetIds(model.Conduits) },
                { SewerAssetType.Subcatchment, AssetIds(model.Subcatchments) }, { SewerAssetType.RainGage, AssetIds(model.Raingages) }
            };
        }

        /// <summary>
        /// Reads the AssetId property by reflection from each element's runtime type, so it works
        /// on any element list. A null list gives an empty set, and elements whose property is
        /// missing or blank are left out; the set compares without case.
        /// </summary>
        internal static HashSet<string> AssetIds<T>(IEnumerable<T> assets) =>
            new HashSet<string>((assets ?? Enumerable.Empty<T>())
                .Select(p => Convert.ToString(p.GetType().GetProperty("AssetId")?.GetValue(p), System.Globalization.CultureInfo.InvariantCulture))
                .Where(p => !string.IsNullOrWhiteSpace(p)), StringComparer.OrdinalIgnoreCase);


        // --- 1.3 Saved queries ---

        private static async Task ImportSavedQueriesAsync(string directory, SWMMProjectItemImportResult result)
        {
            // The whole query table is read at once; a missing or unreadable QUERY.DBF yields an
            // empty table and the method returns without touching the library.
            DataTable table = ReadOptionalDbf(directory, "QUERY.DBF");
            // No rows means no library write and QueryCount stays zero.
            if (table.Rows.Count == 0) return;
            AssetService service = AssetService.GetInstance();
            // The existing library is loaded so imported queries can replace same-named ones while
            // all others are kept.
            List<QueryInfo> queries = service.GetQueryInfos() ?? new List<QueryInfo>();
            int imported = 0;
            foreach (DataRow row in table.Rows)
            {
                string name = DbfText(row, "ID");
                // The expression may be split across two columns. They are joined untrimmed so a
                // space at the boundary survives, and only the joined result is trimmed; for
                // example "A > 1 " + "AND B < 2" stays "A > 1 AND B < 2".
                string sourceExpression = (DbfRaw(row, "QUERY") + DbfRaw(row, "QUERY2")).Trim();
                // Rows without a name or an expression are skipped silently, with no warning.
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(sourceExpression)) continue;

                // A missing or empty ELEMENT column gives -1, which the mapping rejects, so such a
                // query is reported as having an unsupported element type.
                int infoSWMMElement = DbfInteger(row, "ELEMENT");
                SewerAssetType assetType;
                if (!TryMapInfoSWMMAssetType(infoSWMMElement, out assetType))
                {
                    result.Warnings.Add($"Saved query '{name}' has unsupported element type {infoSWMMElement}.");
                    continue;
                }

                bool supported;
                // Converts the source query syntax into the bracketed SQL-like form the query
                // editor parses; supported is false when source operators remain after conversion.
                string expression = ConvertInfoSWMMQuery(sourceExpression, out supported);
                if (!supported)
                {
                    result.Warnings.Add($"Saved query '{name}' has an unsupported expression and was skipped.");
                    continue;
                }

                // A query editor control is used only as a parser and builder; one is created and
                // disposed per row.
                using (QueryEditorControl editor = new QueryEditorControl())
                {
                    // An empty or whitespace error string means the expression parsed. The context
                    // fixes the asset type mapped above and the SWMM data source, so field names
                    // are resolved against that element type.
                    string error = await editor.LoadExpressionSqlAsync(expression, new QueryEditorContext { AssetType = (int)assetType, FieldType = 0, DataSourceType = DataSourceType.Swmm });
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        result.Warnings.Add($"Saved query '{name}' could not be parsed: {error}");
                        continue;
                    }

                    // Builds the query from the conditions the editor holds after parsing.
                    QueryInfo query = editor.BuildQueryInfo();
                    // A null executable expression means parsing produced no usable conditions, so
                    // the query is reported and not saved.
                    if (query.GetExecutableExpression() == null)
                    {
                        result.Warnings.Add($"Saved query '{name}' produced no conditions.");
                        continue;
                    }

                    query.Name = name;
                    query.Comment = DbfText(row, "DESCRIPT");
                    // The query is stored in visual mode with the raw expression cleared and
                    // UseExpression off, so it is defined only by the editor-built conditions.
                    query.QueryMode = QueryEditorMode.Visual;
                    query.UseExpression = false;
                    query.Expression = "";
                    query.EnsurePortableValues();

                    query.DataSourceType = DataSourceType.Swmm;
                    // A library query with the same name, compared without case, is removed first
                    // so the imported one replaces it instead of duplicating it.
                    queries.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                    queries.Add(query);
                    imported++;
                }
            }
            // When nothing was imported the library is not rewritten, leaving existing queries
            // exactly as they were.
            if (imported == 0) return;
            // QueryCount is set only on a successful save; on failure one warning covers the whole
            // batch.
            if (service.SaveQueryInfoToDB(queries)) result.QueryCount = imported;
            else result.Warnings.Add("Saved queries could not be written.");
        }

        /// <summary>
        /// Maps the element codes of the source query table to asset types; codes outside 0 to 10
        /// return false.
        /// </summary>
        private static bool TryMapInfoSWMMAssetType(int source, out SewerAssetType target)
        {
            switch (source)
            {
                case 0: target = SewerAssetType.Junction; return true;
                case 1: target = SewerAssetType.Outfall; return true;
                case 2: target = SewerAssetType.Divider; return true;
                case 3: target = SewerAssetType.Storage; return true;
                case 4: target = SewerAssetType.Subcatchment; return true;
                case 5: target = SewerAssetType.Conduit; return true;
                case 6: target = SewerAssetType.Pump; return true;
                case 7: target = SewerAssetType.Orifice; return true;
                case 8: target = SewerAssetType.Weir; return true;
                case 9: target = SewerAssetType.Outlet; return true;
                case 10: target = SewerAssetType.RainGage; return true;
                // The out value on failure is only a placeholder; callers must check the return
                // value.
                default: target = SewerAssetType.Junction; return false;
            }
        }

        /// <summary>
        /// Rewrites a source query into bracketed SQL. Example: JUNCTION-&gt;INV_ELEV &gt; 100
        /// .AND. JUNCTION-&gt;TAG = "A" loses the table prefixes, turns .AND. into AND and the
        /// double quotes into single quotes, and ends as INV_ELEV &gt; 100 AND TAG = 'A' with
        /// supported set to true.
        /// </summary>
        private static string ConvertInfoSWMMQuery(string source, out bool supported)
        {
            // Removes table prefixes of the form NAME-> so only field names remain; null input is
            // treated as an empty string.
            string expression = Regex.Replace(source ?? "", @"\b[A-Z][A-Z0-9_]*->", "", RegexOptions.IgnoreCase);
            // Dotted logical words become spaced SQL operators; the extra spaces are collapsed at
            // the end.
            expression = Regex.Replace(expression, @"\.AND\.", " AND ", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\.OR\.", " OR ", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\.NOT\.", " NOT ", RegexOptions.IgnoreCase);
            // Dotted logical constants become true and false. They are replaced after the
            // operators so that .AND., .OR. and .NOT. are not touched.
            expression = Regex.Replace(expression, @"\.T\.", "true", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\.F\.", "false", RegexOptions.IgnoreCase);
            // Each double-quoted literal becomes a single-quoted one with its inside trimmed and
            // embedded single quotes doubled, for example "O'Neil " becomes 'O''Neil'.
            expression = Regex.Replace(expression, "\\\"([^\\\"]*)\\\"", match => "'" + match.Groups[1].Value.Trim().Replace("'", "''") + "'");
            // Detects a bare field name as the whole expression, optionally in brackets. A name
            // may start with a digit only if a letter or underscore follows somewhere, so 2ND_FLAG
            // matches but 25 does not.
            Match standaloneIdentifier = Regex.Match(expression.Trim(), @"^\[?([A-Za-z_][A-Za-z0-9_]*|[0-9](?=[A-Za-z0-9_]*[A-Za-z_])[A-Za-z0-9_]*)\]?$", RegexOptions.IgnoreCase);
            // A lone field is read as a boolean test, so FLAG or [FLAG] becomes [FLAG] = true.
            if (standaloneIdentifier.Success) expression = "[" + standaloneIdentifier.Groups[1].Value + "] = true";
            else expression = Regex.Replace(expression, @"(?<![\w\]])([0-9](?=[A-Za-z0-9_]*[A-Za-z_])[A-Za-z0-9_]*)(?![\w\[])", "[$1]");
            // Collapses runs of whitespace left by the operator replacements into single spaces.
            expression = Regex.Replace(expression, @"\s+", " ").Trim();
            // The result counts as supported only if it is non-empty and no prefix arrow, dollar
            // sign or dotted word such as .XOR. is left that the steps above did not convert.
            supported = expression.Length > 0 && !Regex.IsMatch(expression, @"->|\$|\.([A-Z]+)\.", RegexOptions.IgnoreCase);
            return expression;
        }


        // --- 1.4 Query sets ---

        private static void ImportQuerySets(string directory, SWMMProjectItemImportResult result)
        {
            // Set headers and their member rows come from two tables; either may be missing, in
            // which case it is read as an empty table.
            DataTable table = ReadOptionalDbf(directory, "QRYSET.DBF");
            DataTable data = ReadOptionalDbf(directory, "QSETDATA.DBF");
            // Only the header table decides whether there is anything to import; member rows
            // without headers are ignored.
            if (table.Rows.Count == 0) return;
            AssetService service = AssetService.GetInstance();
            // Existing sets are loaded so imported ones replace same-named sets and others are
            // kept.
            List<QuerySetInfo> sets = service.GetQuerySetInfos() ?? new List<QuerySetInfo>();
            // The names are read from the library after ImportSavedQueriesAsync has saved, so sets
            // can reference queries imported in this run; the lookup ignores case.
            HashSet<string> available = new HashSet<string>((service.GetQueryInfos() ?? new List<QueryInfo>()).Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            int imported = 0;
            foreach (DataRow row in table.Rows)
            {
                string name = DbfText(row, "ID");
                if (string.IsNullOrWhiteSpace(name)) continue;
                // A set's members are the QSETDATA rows whose ID equals the set name, compared
                // without case.
                List<DataRow> memberRows = data.Rows.Cast<DataRow>().Where(p => string.Equals(DbfText(p, "ID"), name, StringComparison.OrdinalIgnoreCase)).ToList();
                // Keeps only non-blank query names that exist in the library, dropping repeats
                // without case, in their row order.
                List<string> queries = memberRows.Select(p => DbfText(p, "QUERY_ID")).Where(p => !string.IsNullOrWhiteSpace(p) && available.Contains(p)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                // The omitted count is member rows minus kept names. Example: four rows where one
                // repeats a name and one names an unknown query keep two names and report 2
                // omitted.
                if (queries.Count != memberRows.Count) result.Warnings.Add($"Query set '{name}' omitted {memberRows.Count - queries.Count} missing or duplicate query reference(s).");
                // A same-named set already in the library is replaced rather than duplicated.
                sets.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                // A set is added even when none of its queries could be kept, giving an empty
                // query list.
                sets.Add(new QuerySetInfo { Name = name, Comment = DbfText(row, "DESCRIPT"), Queries = queries });
                imported++;
            }
            // With no set headers kept, the library is not rewritten.
            if (imported == 0) return;
            if (service.SaveQuerySetInfoToDB(sets)) result.QuerySetCount = imported; else result.Warnings.Add("Query sets could not be written.");
        }


        // --- 1.5 Shared query and DBF helpers ---

        private static DataTable ReadOptionalDbf(string directory, string fileName)
        {
            // Never returns null: a missing file or a failed read gives an empty table with no
            // columns, so callers can check Rows.Count and column lookups return blank text.
            string path = Path.Combine(directory, fileName);
            if (!File.Exists(path)) return new DataTable();
            string message = "";
            // The read message is discarded; failures show up only as an empty table.
            return DBFUtl.ReadDbf(path, ref message) ?? new DataTable();
        }

        /// <summary>
        /// Returns the column's text in invariant culture, or an empty string when the row is null,
        /// the column is absent or the value is DBNull. It is not trimmed so that split columns can
        /// be joined exactly.
        /// </summary>
        private static string DbfRaw(DataRow row, string column) => row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value ? "" : Convert.ToString(row[column], System.Globalization.CultureInfo.InvariantCulture) ?? "";
        /// <summary>
        /// Trimmed form of DbfRaw, used for IDs and descriptions where padding from fixed-width DBF
        /// fields must not affect matching.
        /// </summary>
        private static string DbfText(DataRow row, string column) => DbfRaw(row, column).Trim();
        /// <summary>
        /// Returns -1 when the row is null, the column is missing or the value is DBNull; other
        /// values are converted with invariant culture.
        /// </summary>
        private static int DbfInteger(DataRow row, string column)
        {
            object value = row != null && row.Table.Columns.Contains(column) ? row[column] : null;
            // The -1 marker falls through to the default branch of TryMapInfoSWMMAssetType, which
            // rejects it.
            return value == null || value == DBNull.Value ? -1 : Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
        }


        // --- 1.6 Link-offset convention inference ---

        /// <summary>
        /// Determines whether link offsets are locally measured from node inverts or absolute elevations.
        /// An offset above 100 counts as an elevation. Otherwise an offset at or above the node invert counts as an elevation, below it as a depth.
        /// </summary>
        private static LinkOffsets InferLinkOffsets(SWMMModelInfo model)
        {
            // Each conduit end casts one vote. Example with junction invert 95.0: offset 95.3 is
            // at or above 94.99 and counts as elevation, offset 2.0 counts as depth, and offset
            // 150 counts as elevation without any node lookup. A tie, including a model without
            // conduits, gives Depth.
            int elevationVotes = 0;
            int depthVotes = 0;
            // Only junctions are looked up, so an offset of 100 or less at an outfall, storage or
            // divider end casts no vote.
            Dictionary<string, Junction> nodes = model.GetJunctionDictionary(false);

            // A null conduit list is treated as empty, giving zero votes each and therefore Depth.
            foreach (Conduit conduit in model.Conduits ?? Enumerable.Empty<Conduit>())
            {
                CountOffset(conduit.FromNodeId, conduit.InletOffset);
                CountOffset(conduit.ToNodeId, conduit.OutletOffset);

                void CountOffset(string nodeId, double offset)
                {
                    // An offset above 100 counts as an elevation without looking at the node.
                    if (offset > 100.0)
                    {
                        elevationVotes++;
                        return;
                    }
                    // An end with no node ID, or one that is not a junction, casts no vote.
                    if (string.IsNullOrEmpty(nodeId) || !nodes.ContainsKey(nodeId)) return;
                    Junction node = nodes[nodeId];
                    if (node == null) return;
                    double nodeElevation = node.Elevation;
                    // The 0.01 tolerance lets an offset equal to the invert, up to rounding, count
                    // as an elevation.
                    if (offset >= nodeElevation - 0.01) elevationVotes++;
                    else depthVotes++;
                }
            }
            // Elevation needs a strict majority; equal counts fall to Depth.
            return elevationVotes > depthVotes ? LinkOffsets.Elevation : LinkOffsets.Depth;
        }

        /// <summary>
        /// Builds patterns from a header table and a factor table. If either file is missing or
        /// unreadable the whole result is null, so the model ends up with no pattern list rather
        /// than patterns without factors.
        /// </summary>
        private static List<Pattern> GetPatterns(string sPath)
        {
            string sFile = Path.Combine(sPath, "PATTERN.DBF");
            // A null return leaves pModelInfo.Patterns null.
            if (!File.Exists(sFile)) return null;
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable == null || pTable.Rows == null) return null;

            sFile = Path.Combine(sPath, "PATNDATA.DBF");
            // The factor table is required as well; without it no headers are returned either.
            if (!File.Exists(sFile)) return null;
            DataTable pTable1 = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable1 == null || pTable1.Rows == null) return null;

            List<Pattern> pPatterns = new List<Pattern>();

            // Header rows with a blank ID are skipped.
            int nRow = pTable.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable.Rows[i];

                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                Pattern pAsset = new Pattern
                {
                    AssetId = sID
                };

                int nType = StringHandling.DBObj2Int(pRow["TYPE"]);
                // TYPE values 0 to 4 are cast straight to PatternFormat, and any other value
                // becomes Hourly.
                pAsset.Type = (nType >= 0 && nType <= 4) ? (PatternFormat)nType : PatternFormat.Hourly;
                pAsset.Description = StringHandling.DBObj2Str(pRow["DESCRIPT"]);

                pPatterns.Add(pAsset);
            }

            // Factor rows are matched to headers through this map; IDs here compare with the
            // default case-sensitive comparer.
            Dictionary<string, Pattern> pDict = pPatterns.ToDictionary(p => p.AssetId);

            nRow = pTable1.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable1.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;
                // Factor rows for IDs without a header are skipped.
                if (!pDict.ContainsKey(sID)) continue;

                float rValue = StringHandling.DBObj2Float(pRow["FACTOR"]);
                Pattern pAsset = pDict[sID];
                // Factors are appended in the factor table's row order, with no sorting, so that
                // order gives the order of multipliers.
                pAsset.AddPoint(rValue);
            }

            return pPatterns;
        }

        /// <summary>
        /// Builds curves from CURVE.DBF headers and CUVDATA.DBF points; like patterns, a missing or
        /// unreadable file of either kind makes the whole result null.
        /// </summary>
        private static List<Curve> GetCurves(string sPath)
        {
            string sFile = Path.Combine(sPath, "CURVE.DBF");
            if (!File.Exists(sFile)) return null;
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable == null || pTable.Rows == null) return null;

            sFile = Path.Combine(sPath, "CUVDATA.DBF");
            if (!File.Exists(sFile)) return null;
            DataTable pTable1 = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable1 == null || pTable1.Rows == null) return null;

            List<Curve> pCurves = new List<Curve>();

            int nRow = pTable.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable.Rows[i];

                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                Curve pAsset = new Curve
                {
                    AssetId = sID,
                    Description = StringHandling.DBObj2Str(pRow["DESCRIPT"])
                };
                // Derive type
                int nType = StringHandling.DBObj2Int(pRow["TYPE"]);
                // TYPE codes: 1 is a storage curve, 101 to 105 are pump curves, 201 is a rating
                // curve and 0 is also a pump curve; any other code leaves the curve's default
                // type.
                if (nType == 1) pAsset.Type = CurveType.Storage;
                else if (nType >= 101 && nType <= 105)
                {
                    pAsset.Type = CurveType.Pump;
                    // The pump sub-type is the offset from 101, so TYPE 103 gives PumpCurveType
                    // value 2.
                    pAsset.PumpType = (PumpCurveType)(nType - 101);
                }
                else if (nType == 201) pAsset.Type = CurveType.RatingCurve;
                else if (nType == 0) pAsset.Type = CurveType.Pump;

                pCurves.Add(pAsset);
            }

            // Point rows are matched to headers by ID with the default case-sensitive comparer;
            // rows for unknown IDs are skipped below.
            Dictionary<string, Curve> pDict = pCurves.ToDictionary(p => p.AssetId);

            nRow = pTable1.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable1.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;
                if (!pDict.ContainsKey(sID)) continue;

                float rX = StringHandling.DBObj2Float(pRow["X"]);
                float rY = StringHandling.DBObj2Float(pRow["Y"]);
                Curve pAsset = pDict[sID];
                pAsset.AddPoint(rX, rY);
            }

            // Points are added in table order, so each curve's SortPoints is called once all its
            // points are present.
            foreach (Curve pAsset in pCurves)
            {
                pAsset.SortPoints();
            }

            return pCurves;
        }

        /// <summary>
        /// Builds time series from TIMESERI.DBF headers and TSDATA.DBF points. A missing header
        /// file returns null, but a missing or unreadable data file still returns the headers.
        /// </summary>
        private static List<TimeSeries> GetTimeSeries(string sPath)
        {
            string sFile = Path.Combine(sPath, "TIMESERI.DBF");
            if (!File.Exists(sFile)) return null;
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<TimeSeries>();
            // IDs compare without case, so Rain1 and RAIN1 are the same series.
            var dict = new Dictionary<string, TimeSeries>(StringComparer.OrdinalIgnoreCase);

            foreach (DataRow pRow in pTable.Rows)
            {
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                // A repeated header ID keeps the first row and skips the rest.
                if (string.IsNullOrEmpty(sID) || dict.ContainsKey(sID)) continue;

                bool bUseFile = StringHandling.DBObj2Bool(pRow["FILE_USE"]);
                string sDir = StringHandling.DBObj2Str(pRow["FILE_DIR"]);
                string sFilename = StringHandling.DBObj2Str(pRow["FILE_NAME"]);
                // The stored path is FILE_NAME alone unless both directory and name are non-blank,
                // in which case they are combined.
                string sFullPath = sFilename;
                if (!string.IsNullOrWhiteSpace(sDir) && !string.IsNullOrWhiteSpace(sFilename))
                    sFullPath = Path.Combine(sDir, sFilename);

                var pAsset = new TimeSeries
                {
                    AssetId = sID,
                    UseFile = bUseFile,
                    File = bUseFile ? sFullPath : null // Store full path if UseFile is true
                };
                // Each series is added to both the list, which keeps the returned order, and the
                // dictionary, which is used to attach points.
                list.Add(pAsset);
                dict.Add(sID, pAsset);
            }

            sFile = Path.Combine(sPath, "TSDATA.DBF");
            // Without a data file the headers are returned with no points.
            if (!File.Exists(sFile)) return list; // Return basic info if no data file exists

            pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return list;

            DataView pView = pTable.DefaultView;
            // Sorting by ID and then SEQ puts each series' points in sequence order regardless of
            // the rows' physical order.
            pView.Sort = "ID ASC, SEQ ASC"; // Ensure strict chronological order

            foreach (DataRowView pRowView in pView)
            {
                DataRow pRow = pRowView.Row;
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                // Auto-create container if data row exists without matching metadata
                if (!dict.TryGetValue(sID, out var pSeries))
                {
                    // A data row whose ID has no header still gets a series, created here with
                    // only its ID and appended to the end of the list.
                    pSeries = new TimeSeries { AssetId = sID };
                    dict.Add(sID, pSeries);
                    list.Add(pSeries);
                }

                string sDate = StringHandling.DBObj2Str(pRow["DATE"]);
                string sTime = StringHandling.DBObj2Str(pRow["TIME"]);
                // VALUE is converted with invariant culture so decimal separators do not depend on
                // the user's locale.
                string sValue = Convert.ToString(pRow["VALUE"], System.Globalization.CultureInfo.InvariantCulture);

                // Points are stored as date, time and value strings; the rain gage reader later
                // parses the date and time of the first two points.
                pSeries.AddPoint(sDate, sTime, sValue);
            }

            return list;
        }

        /// <summary>
        /// Builds transects from TRANSECT.DBF properties and TRANDATA.DBF station and elevation
        /// points; a missing header file returns null and a missing data file returns transects
        /// without points.
        /// </summary>
        private static List<Transect> GetTransects(string sPath)
        {
            string sFile = Path.Combine(sPath, "TRANSECT.DBF");
            if (!File.Exists(sFile)) return null;
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<Transect>();
            // Transect IDs compare without case, and a repeated header ID keeps its first row.
            var dict = new Dictionary<string, Transect>(StringComparer.OrdinalIgnoreCase);

            // 1. Create Transect objects and read their properties
            foreach (DataRow pRow in pTable.Rows)
            {
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID) || dict.ContainsKey(sID)) continue;

                var pAsset = new Transect
                {
                    AssetId = sID,
                    Description = StringHandling.DBObj2Str(pRow["DESCRIPT"]),
                    Nleft = StringHandling.DBObj2Float(pRow["N_LEFT"]),
                    Nright = StringHandling.DBObj2Float(pRow["N_RIGHT"]),
                    Nchannel = StringHandling.DBObj2Float(pRow["N_CHANNEL"]),
                    Xleft = StringHandling.DBObj2Float(pRow["LEFT_STA"]),
                    Xright = StringHandling.DBObj2Float(pRow["RIGHT_STA"]),
                    Wfactor = StringHandling.DBObj2Float(pRow["STA_FACTOR"]),
                    Eoffset = StringHandling.DBObj2Float(pRow["ELEV_OFFST"]),
                    Lfactor = StringHandling.DBObj2Float(pRow["MEANDER"])
                };
                list.Add(pAsset);
                dict.Add(sID, pAsset);
            }

            // 2. Read Station/Elevation Coordinates
            sFile = Path.Combine(sPath, "TRANDATA.DBF");
            // Without the data file the transects are returned with their properties only.
            if (!File.Exists(sFile)) return list;

            pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return list;

            DataView pView = pTable.DefaultView;
            pView.Sort = "ID ASC, SEQ ASC"; // Ensure strict increasing station order

            foreach (DataRowView pRowView in pView)
            {
                DataRow pRow = pRowView.Row;
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                // Unlike time series, data rows for unknown transect IDs are skipped instead of
                // creating a new transect.
                if (!dict.TryGetValue(sID, out Transect pAsset))
                    continue;

                float rStation = StringHandling.DBObj2Float(pRow["STATION"]);
                float rElevation = StringHandling.DBObj2Float(pRow["ELEVATION"]);

                pAsset.AddPoint(rStation, rElevation);
            }

            return list;
        }

        /// <summary>
        /// Reads rain gages and fills a missing recording interval from the named time series. The
        /// series list must already be loaded; the main import passes the model's series and the
        /// scenario import passes the scenario copy's.
        /// </summary>
        private static List<global::CyneTra.Core.SWMM.Raingage> GetRaingages(string sFile, List<TimeSeries> pTimeSeries)
        {
            if (!File.Exists(sFile)) return null;
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<global::CyneTra.Core.SWMM.Raingage>();

            foreach (DataRow pRow in pTable.Rows)
            {
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                var pAsset = new global::CyneTra.Core.SWMM.Raingage
                {
                    // FORMAT and UNIT are used only when they are defined values of their enums,
                    // otherwise Intensity and Inches; DATA_TYPE 0 selects a time series source and
                    // every other value an external one.
                    AssetId = sID,
                    Description = StringHandling.DBObj2Str(pRow["DESCRIPT"]),
                    Tag = StringHandling.DBObj2Str(pRow["TAG"]),
                    X = StringHandling.DBObj2Float(pRow["X"]),
                    Y = StringHandling.DBObj2Float(pRow["Y"]),
                    Form = Enum.IsDefined(typeof(RainFormat), StringHandling.DBObj2Int(pRow["FORMAT"])) ? (RainFormat)StringHandling.DBObj2Int(pRow["FORMAT"]) : RainFormat.Intensity,
                    Interval = StringHandling.DBObj2Str(pRow["INTERVAL"]),
                    SnowCatchFactor = StringHandling.DBObj2Float(pRow["SCF"]),
                    // Note: Field is DATA_TYPE in Raingage.DBF, though code referenced RAIN_TYPE/DATASOURCE in model
                    Datasource = StringHandling.DBObj2Int(pRow["DATA_TYPE"]) == 0 ? RainDatasource.TimeSeries : RainDatasource.External,
                    FileName = StringHandling.DBObj2Str(pRow["FILENAME"]),
                    Station = StringHandling.DBObj2Str(pRow["STATION"]),
                    Units = Enum.IsDefined(typeof(RainUnit), StringHandling.DBObj2Int(pRow["UNIT"])) ? (RainUnit)StringHandling.DBObj2Int(pRow["UNIT"]) : RainUnit.Inches,
                    TimeSeries = StringHandling.DBObj2Str(pRow["TIMESERIES"])
                };

                // Derive the interval from the first two points of the associated time series
                if (string.IsNullOrWhiteSpace(pAsset.Interval) && pTimeSeries != null)
                {
                    // The gage's series is looked up by name without case; a gage without a
                    // matching series keeps its blank interval.
                    var pSeries = pTimeSeries.FirstOrDefault(p => string.Equals(p.AssetId, pAsset.TimeSeries, StringComparison.OrdinalIgnoreCase));
                    // At least two points are needed to get a step.
                    if (pSeries?.Values != null && pSeries.Values.Count >= 2)
                    {
                        string[] v1 = pSeries.Values[0];
                        string[] v2 = pSeries.Values[1];

                        DateTime dt1, dt2;
                        // Each point's date and time strings are joined and parsed with the
                        // current culture; if either point fails to parse the interval stays
                        // blank.
                        if (DateTime.TryParse(v1[0] + " " + v1[1], out dt1) && DateTime.TryParse(v2[0] + " " + v2[1], out dt2))
                        {
                            TimeSpan duration = dt2 - dt1;
                            // Only a positive gap is used, so points out of order or with equal
                            // times leave the interval blank.
                            if (duration.TotalMinutes > 0)
                            {
                                // Hours are truncated to a whole number and the minutes are padded
                                // to two digits. Example: 00:00 and 00:15 give 0:15, a 90 minute
                                // gap gives 1:30, and 26 hours gives 26:00.
                                pAsset.Interval = $"{(int)duration.TotalHours}:{duration.Minutes:00}";
                            }
                        }
                    }
                }

                list.Add(pAsset);
            }

            return list;
        }

        /// <summary>
        /// Reads snow packs whose parameters are stored as flat columns; the PLOW_, IMPV_ and PERV_
        /// prefixes fill the plowable, impervious and pervious groups, and the removal group takes
        /// the remaining columns.
        /// </summary>
        private static List<SnowPack> GetSnowpacks(string sFile)
        {
            if (!File.Exists(sFile)) return null;
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<SnowPack>();

            foreach (DataRow pRow in pTable.Rows)
            {
                // Rows with a blank ID are skipped; repeated IDs each produce their own snow pack.
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                // Map directly to the flattened fields of the InfoSWMM DBF
                var pAsset = new SnowPack
                {
                    AssetId = sID,
                    Plowable = new SPPlowable
                    {
                        Cmin = StringHandling.DBObj2Float(pRow["PLOW_CMIN"]),
                        Cmax = StringHandling.DBObj2Float(pRow["PLOW_CMAX"]),
                        Tbase = StringHandling.DBObj2Float(pRow["PLOW_TBASE"]),
                        FWF = StringHandling.DBObj2Float(pRow["PLOW_FWF"]),
                        SD0 = StringHandling.DBObj2Float(pRow["PLOW_SD0"]),
                        FW0 = StringHandling.DBObj2Float(pRow["PLOW_FW0"]),
                        SNN0 = StringHandling.DBObj2Float(pRow["PLOW_FRACT"])
                    },
                    Impervious = new SPParameter
                    {
                        Cmin = StringHandling.DBObj2Float(pRow["IMPV_CMIN"]),
                        Cmax = StringHandling.DBObj2Float(pRow["IMPV_CMAX"]),
                        Tbase = StringHandling.DBObj2Float(pRow["IMPV_TBASE"]),
                        FWF = StringHandling.DBObj2Float(pRow["IMPV_FWF"]),
                        SD0 = StringHandling.DBObj2Float(pRow["IMPV_SD0"]),
                        FW0 = StringHandling.DBObj2Float(pRow["IMPV_FW0"]),
                        SD100 = StringHandling.DBObj2Float(pRow["IMPV_SD100"])
                    },
                    Pervious = new SPParameter
                    {
                        Cmin = StringHandling.DBObj2Float(pRow["PERV_CMIN"]),
                        Cmax = StringHandling.DBObj2Float(pRow["PERV_CMAX"]),
                        Tbase = StringHandling.DBObj2Float(pRow["PERV_TBASE"]),
                        FWF = StringHandling.DBObj2Float(pRow["PERV_FWF"]),
                        SD0 = StringHandling.DBObj2Float(pRow["PERV_SD0"]),
                        FW0 = StringHandling.DBObj2Float(pRow["PERV_FW0"]),
                        SD100 = StringHandling.DBObj2Float(pRow["PERV_SD100"])
                    },
                    Removal = new SPRemoval
                    {
                        Dplow = StringHandling.DBObj2Float(pRow["PLOW_DEPTH"]),
                        Fout = StringHandling.DBObj2Float(pRow["OUT_FRACT"]),
                        Fimp = StringHandling.DBObj2Float(pRow["IMPV_FRACT"]),
                        Fperv = StringHandling.DBObj2Float(pRow["PERV_FRACT"]),
                        Fimelt = StringHandling.DBObj2Float(pRow["MELT_FRACT"]),
                        Fsub = StringHandling.DBObj2Float(pRow["SUB_FRACT"]),
                        Scatch = StringHandling.DBObj2Str(pRow["TO_SUBCAT"])
                    }
                };

                // Snow packs are kept in table row order.
                list.Add(pAsset);
            }

            return list;
        }


        /// <summary>
        /// Reads LID controls from flat layer columns; the prefixes SF_, SO_, SL_, PV_, UD_ and DM_
        /// fill the surface, soil, storage, pavement, drain and drain-mat layers.
        /// </summary>
        private static List<LIDControl> GetLIDControls(string sFile)
        {
            if (!File.Exists(sFile)) return null;
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<LIDControl>();

            foreach (DataRow pRow in pTable.Rows)
            {
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                // A TYPE that is not a defined LIDType value falls back to BRC.
                int nType = StringHandling.DBObj2Int(pRow["TYPE"]);
                // The pollutant removal list is always created empty because no removal columns
                // are read here.
                var pAsset = new LIDControl
                {
                    AssetId = sID,
                    Type = Enum.IsDefined(typeof(LIDType), nType) ? (LIDType)nType : LIDType.BRC,
                    Surface = new LIDSurface
                    {
                        StorHt = StringHandling.DBObj2Dbl(pRow["SF_STORDEP"]),
                        VegFrac = StringHandling.DBObj2Dbl(pRow["SF_VGCOVER"]),
                        Rough = StringHandling.DBObj2Dbl(pRow["SF_SFROUGH"]),
                        Slope = StringHandling.DBObj2Dbl(pRow["SF_SFSLOPE"]),
                        Xslope = StringHandling.DBObj2Dbl(pRow["SF_SDSLOPE"])
                    },
                    Soil = new LIDSoil
                    {
                        Thick = StringHandling.DBObj2Dbl(pRow["SO_THICK"]),
                        Por = StringHandling.DBObj2Dbl(pRow["SO_POROS"]),
                        FC = StringHandling.DBObj2Dbl(pRow["SO_FLDCAP"]),
                        WP = StringHandling.DBObj2Dbl(pRow["SO_WILTPT"]),
                        Ksat = StringHandling.DBObj2Dbl(pRow["SO_CNDT"]),
                        Kcoeff = StringHandling.DBObj2Dbl(pRow["SO_CNDTSL"]),
                        Suct = StringHandling.DBObj2Dbl(pRow["SO_SUCTHD"])
                    },
                    Storage = new LIDStorage
                    {
                        Height = StringHandling.DBObj2Dbl(pRow["SL_HEIGHT"]),
                        Vratio = StringHandling.DBObj2Dbl(pRow["SL_VRATIO"]),
                        Seepage = StringHandling.DBObj2Dbl(pRow["SL_CNDT"]),
                        Vclog = StringHandling.DBObj2Dbl(pRow["SL_CLOGFA"])
                    },
                    Pavement = new LIDPavement
                    {
                        Thick = StringHandling.DBObj2Dbl(pRow["PV_THICK"]),
                        Vratio = StringHandling.DBObj2Dbl(pRow["PV_VRATIO"]),
                        FracImp = StringHandling.DBObj2Dbl(pRow["PV_IMPSFF"]),
                        Perm = StringHandling.DBObj2Dbl(pRow["PV_PERMEAB"]),
                        Vclog = StringHandling.DBObj2Dbl(pRow["PV_CLOGFA"]),
                        Treg = StringHandling.DBObj2Dbl(pRow["PV_REGEN_T"]),
                        Freg = StringHandling.DBObj2Dbl(pRow["PV_REGEN_D"])
                    },
                    Drain = new LIDDrain
                    {
                        Coeff = StringHandling.DBObj2Dbl(pRow["UD_DRNCOEF"]),
                        Expon = StringHandling.DBObj2Dbl(pRow["UD_DRNEXPN"]),
                        Offset = StringHandling.DBObj2Dbl(pRow["UD_DRNOFFH"]),
                        Delay = StringHandling.DBObj2Dbl(pRow["UD_DRNDLY"]),
                        Hopen = StringHandling.DBObj2Dbl(pRow["UD_H_OPEN"]),
                        Hclose = StringHandling.DBObj2Dbl(pRow["UD_H_CLOSE"]),
                        Qcurve = StringHandling.DBObj2Str(pRow["UD_Q_CURVE"])
                    },
                    DrainMat = new LIDDrainMat
                    {
                        Thick = StringHandling.DBObj2Dbl(pRow["DM_THICK"]),
                        Vratio = StringHandling.DBObj2Dbl(pRow["DM_VRATIO"]),
                        Rough = StringHandling.DBObj2Dbl(pRow["DM_ROUGH"])
                    },
                    PollutRmvs = new List<LIDRemoval>()
                };

                list.Add(pAsset);
            }

            return list;
        }

        /// <summary>
        /// Returns the set of IDs listed in an active-element table: null when the file is missing,
        /// and an empty set when it cannot be read. IDs compare with case, unlike most lookups in
        /// this file.
        /// </summary>
        private static HashSet<string> GetActiveAsset(string sFile)
        {
            // The null result lets ActiveAssets tell a missing file apart from an empty list.
            if (!File.Exists(sFile)) return null;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);

            HashSet<string> idSet = new HashSet<string>();

            if (pTable != null && pTable.Rows != null)
            {
                int nRow = pTable.Rows.Count;
                for (int i = 0; i < nRow; ++i)
                {
                    DataRow pRow = pTable.Rows[i];
                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;
                    // Repeated IDs are skipped; the set would ignore them anyway.
                    if (idSet.Contains(sID)) continue;
                    idSet.Add(sID);
                }
            }

            // ActiveAssets uses this set to mark elements active or inactive.
            return idSet;
        }
        /// <summary>
        /// Get junctions
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static List<Junction> GetJunctions(string sFile)
        {
            // Returns null when the file is missing or cannot be read, otherwise a list that may
            // be empty; scenario sets reuse this reader through UpdateManholes.
            if (!File.Exists(sFile)) return null;

            List<Junction> pAssets = null;

            string message = "";
            // Reading the table happens only after the file was found, so a null table here means
            // a read failure.
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable != null && pTable.Rows != null)
            {
                pAssets = new List<Junction>();

                int nRow = pTable.Rows.Count;
                for (int i = 0; i < nRow; ++i)
                {
                    DataRow pRow = pTable.Rows[i];
                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    Junction pAsset = new Junction();
                    pAsset.AssetId = sID;

                    // The invert is always stored as the junction elevation; only the meaning of
                    // DEPTH_RIM varies.
                    double rInvert = StringHandling.DBObj2Dbl(pRow["INV_ELEV"]);
                    // Example: invert 95.0 with DEPTH_RIM 102.5 is read as a rim elevation, giving
                    // DepthMax 7.5; DEPTH_RIM 6.0 with the same invert is below it and not above
                    // 100, so it is kept as a depth of 6.0.
                    double rRim = StringHandling.DBObj2Dbl(pRow["DEPTH_RIM"]);

                    // A rim at or above the invert, or above 100, is a rim elevation; otherwise it is a depth.
                    if (rRim >= rInvert || rRim > 100.0)
                    {
                        // A rim equal to the invert gives a maximum depth of zero.
                        double rCalculatedDepth = rRim - rInvert;
                        pAsset.Elevation = rInvert;
                        pAsset.DepthMax = rCalculatedDepth;
                    }
                    else
                    {
                        // Here DEPTH_RIM already holds a depth and is stored unchanged.
                        pAsset.Elevation = rInvert;
                        pAsset.DepthMax = rRim;
                    }

                    // Initial, surcharge depth and ponded area are copied straight from their
                    // columns.
                    pAsset.DepthInit = StringHandling.DBObj2Dbl(pRow["INIT_DEPTH"]);
                    pAsset.DepthSur = StringHandling.DBObj2Dbl(pRow["SURG_DEPTH"]);
                    pAsset.PondedArea = StringHandling.DBObj2Dbl(pRow["POND_AREA"]);

                    pAssets.Add(pAsset);
                }
            }

            return pAssets;
        }


        /// <summary>
        /// Get Outfalls
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static List<Outfall> GetOutfalls(string sFile)
        {
            // A missing or unreadable file returns null; the scenario importer treats that as no
            // override.
            if (!File.Exists(sFile)) return null;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            // An unreadable table gives null instead of an empty list.
            if (pTable == null || pTable.Rows == null) return null;

            List<Outfall> pAssets = new List<Outfall>();

            int nRow = pTable.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                Outfall pAsset = new Outfall();
                pAsset.AssetId = sID;
                pAsset.Elevation = StringHandling.DBObj2Dbl(pRow["INV_ELEV"]);
                // TYPE 0 to 4 is cast to OutfallType; any other value leaves the type a new
                // Outfall starts with.
                int rValue = StringHandling.DBObj2Int(pRow["TYPE"]);
                if (rValue >= 0 && rValue <= 4)
                    pAsset.Type = (OutfallType)rValue;

                pAsset.Stage = StringHandling.DBObj2Dbl(pRow["FIXEDSTAGE"]);
                pAsset.TidalCurve = StringHandling.DBObj2Str(pRow["TIDALCURVE"]);
                pAsset.TimeSeries = StringHandling.DBObj2Str(pRow["STAGESERIE"]);
                // FLAP_GATE sets whether the outfall is gated.
                pAsset.Gated = StringHandling.DBObj2Bool(pRow["FLAP_GATE"]);

                pAssets.Add(pAsset);
            }

            return pAssets;
        }

        /// <summary>
        /// Get Dividers
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static List<Divider> GetDividers(string sFile)
        {
            // No File.Exists check here, so callers must confirm the file; both the main import
            // and UpdateScenarioSet do.
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<Divider>();

            foreach (DataRow pRow in pTable.Rows)
            {
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                // TYPE 0 to 3 becomes DividerType; other values fall back to Cutoff.
                int nType = StringHandling.DBObj2Int(pRow["TYPE"]);
                // All divider kinds are read from the same row; fields not used by the chosen type
                // are still copied.
                var pAsset = new Divider
                {
                    AssetId = sID,
                    Type = (nType >= 0 && nType <= 3) ? (DividerType)nType : DividerType.Cutoff,

                    Elevation = StringHandling.DBObj2Dbl(pRow["INV_ELEV"]),
                    DivLink = StringHandling.DBObj2Str(pRow["DIV_LINK"]),
                    DepthMax = StringHandling.DBObj2Dbl(pRow["MAX_DEPTH"]),
                    DepthInit = StringHandling.DBObj2Dbl(pRow["INIT_DEPTH"]),
                    DepthSur = StringHandling.DBObj2Dbl(pRow["SUR_DEPTH"]),
                    PondedArea = StringHandling.DBObj2Dbl(pRow["POND_AREA"]),

                    FlowMin = StringHandling.DBObj2Dbl(pRow["CUTOFF_FLW"]),
                    Curve = StringHandling.DBObj2Str(pRow["FLOW_CURVE"]),

                    Height = StringHandling.DBObj2Dbl(pRow["MAX_HEAD"]),
                    Coefficient = StringHandling.DBObj2Dbl(pRow["CD"])
                };

                list.Add(pAsset);
            }

            return list;
        }

        /// <summary>
        /// Get Orifices
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static List<Orifice> GetOrifices(string sFile)
        {
            // Callers check the file exists first; an unreadable table returns null.
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<Orifice>();

            foreach (DataRow pRow in pTable.Rows)
            {
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                // TYPE 1 means a side orifice and any other value a bottom one; SHAPE_TYPE 1 means
                // circular and any other value rectangular.
                var pAsset = new Orifice
                {
                    AssetId = sID,
                    Type = StringHandling.DBObj2Int(pRow["TYPE"]) == 1 ? OrificeType.Sideway : OrificeType.Bottom,
                    Shape = StringHandling.DBObj2Int(pRow["SHAPE_TYPE"]) == 1 ? OrificeShape.Circular : OrificeShape.Rectangular,

                    Height = StringHandling.DBObj2Dbl(pRow["HEIGHT"]),
                    Width = StringHandling.DBObj2Dbl(pRow["WIDTH"]),
                    Offset = StringHandling.DBObj2Dbl(pRow["CREST_HEIG"]),
                    Coefficient = StringHandling.DBObj2Dbl(pRow["CD"]),
                    Gated = StringHandling.DBObj2Bool(pRow["FLAP_GATE"]),
                    OpenRate = StringHandling.DBObj2Dbl(pRow["TIME_OPEN"])
                };

                list.Add(pAsset);
            }

            return list;
        }

        /// <summary>
        /// Get Weirs
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static List<Weir> GetWeirs(string sFile)
        {
            // Callers check the file exists first; an unreadable table returns null.
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<Weir>();

            foreach (DataRow pRow in pTable.Rows)
            {
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                int nType = StringHandling.DBObj2Int(pRow["TYPE"]);
                // The roadway type decides the road surface: 1 gives ASPHALT and any other value
                // BITUMINOUS.
                int nRwType = StringHandling.DBObj2Int(pRow["RW_TYPE"]); // Fetching Roadway Type
                // TYPE 0 to 4 becomes WeirType, else Transverse; surcharge is allowed only when
                // OPEN_TOP is false.
                var pAsset = new Weir
                {
                    AssetId = sID,
                    Type = (nType >= 0 && nType <= 4) ? (WeirType)nType : WeirType.Transverse,

                    Height = StringHandling.DBObj2Dbl(pRow["HEIGHT"]),
                    Length = StringHandling.DBObj2Dbl(pRow["LENGTH"]),
                    SideSlope = StringHandling.DBObj2Dbl(pRow["SIDE_SLOPE"]),
                    Offset = StringHandling.DBObj2Dbl(pRow["CREST_HEIG"]),
                    Coefficient = StringHandling.DBObj2Dbl(pRow["CD"]),

                    Gated = StringHandling.DBObj2Bool(pRow["FLAP_GATE"]),
                    EndContract = StringHandling.DBObj2Int(pRow["END_CONTR"]),
                    TrapezoidalCoef = StringHandling.DBObj2Dbl(pRow["CD_TRAPEZD"]),
                    CanSur = !StringHandling.DBObj2Bool(pRow["OPEN_TOP"]),

                    Surf = nRwType == 1 ? RoadwayType.ASPHALT : RoadwayType.BITUMINOUS,
                    Width = StringHandling.DBObj2Dbl(pRow["RW_WIDTH"])
                };

                list.Add(pAsset);
            }

            return list;
        }


        /// <summary>
        /// Get Outlets
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static List<Outlet> GetOutlets(string sFile)
        {
            // Callers check the file exists first; an unreadable table returns null.
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<Outlet>();

            foreach (DataRow pRow in pTable.Rows)
            {
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                // The RATE_CURVE column holds the rating curve type, not a curve name; the name
                // comes from FLOW_CURVE.
                int nType = StringHandling.DBObj2Int(pRow["RATE_CURVE"]);
                // Codes 0 to 3 map to OutletRatingCurveType, and other values become NONE.
                var pAsset = new Outlet
                {
                    AssetId = sID,
                    Offset = StringHandling.DBObj2Dbl(pRow["CREST_HEIG"]),
                    RatingCurveType = (nType >= 0 && nType <= 3) ? (OutletRatingCurveType)nType : OutletRatingCurveType.NONE,

                    Curve = StringHandling.DBObj2Str(pRow["FLOW_CURVE"]),
                    Coefficient = StringHandling.DBObj2Dbl(pRow["COEFF"]),
                    Exponent = StringHandling.DBObj2Dbl(pRow["EXPONENT"]),
                    Gated = StringHandling.DBObj2Bool(pRow["FLAP_GATE"])
                };

                list.Add(pAsset);
            }

            return list;
        }

        /// <summary>
        /// Get subcatchments
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static List<Subcatchment> GetSubcatchments(string sFile)
        {
            // Callers check the file exists first; an unreadable table returns null.
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return null;

            var list = new List<Subcatchment>();

            foreach (DataRow pRow in pTable.Rows)
            {
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                // ROUTE_TO 0 to 2 selects the sub-area routing, and any other value routes to the
                // outlet.
                int nRouteTo = StringHandling.DBObj2Int(pRow["ROUTE_TO"]);
                // Infiltration and LID usage are not in this table; they are attached later by
                // ReadInfiltrations and ReadLIDUsages.
                var pAsset = new Subcatchment
                {
                    AssetId = sID,
                    Raingage = StringHandling.DBObj2Str(pRow["RAINGAGE"]),
                    Outlet = StringHandling.DBObj2Str(pRow["OUTLET"]),

                    Area = StringHandling.DBObj2Dbl(pRow["AREA"]),
                    Imperv = StringHandling.DBObj2Dbl(pRow["IMPERV"]),
                    Width = StringHandling.DBObj2Dbl(pRow["WIDTH"]),
                    Slope = StringHandling.DBObj2Dbl(pRow["SLOPE"]),
                    CurbLength = StringHandling.DBObj2Dbl(pRow["CURB_LEN"]),
                    SnowPack = StringHandling.DBObj2Str(pRow["SNOWPACK"]),

                    Nimp = StringHandling.DBObj2Dbl(pRow["IMPERV_N"]),
                    Nperv = StringHandling.DBObj2Dbl(pRow["PERV_N"]),
                    DstoreImp = StringHandling.DBObj2Dbl(pRow["IMPERV_S"]),
                    DstorePerv = StringHandling.DBObj2Dbl(pRow["PERV_S"]),
                    PercentZero = StringHandling.DBObj2Dbl(pRow["PCT_ZERO"]),

                    RouteTo = (nRouteTo >= 0 && nRouteTo <= 2) ? (SubareaRoutingType)nRouteTo : SubareaRoutingType.OUTLET,
                    PercentRouted = StringHandling.DBObj2Dbl(pRow["PCT_ROUTED"]),

                    TC = StringHandling.DBObj2Dbl(pRow["TC"]),
                    RunoffCoef = StringHandling.DBObj2Dbl(pRow["RNFF_COEFF"])
                };

                list.Add(pAsset);
            }

            return list;
        }



        /// <summary>
        /// Get infiltration from soil
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <param name="nInfilType">Horton or Greenampt or others</param>
        /// <returns></returns>
        private static Dictionary<string, Infiltration> GetSoilInfiltrations(string sFile, InfiltrationType nInfilType)
        {
            // Returns null when the soil file is missing, which makes the caller skip infiltration
            // entirely.
            if (!File.Exists(sFile)) return null;

            // Soil IDs are keys with the default case-sensitive comparer, so INFILTRA.DBF must
            // name soils with the same case.
            Dictionary<string, Infiltration> pAssets = new Dictionary<string, Infiltration>();

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable != null && pTable.Rows != null)
            {
                int nRow = pTable.Rows.Count;
                for (int i = 0; i < nRow; ++i)
                {
                    DataRow pRow = pTable.Rows[i];
                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    Infiltration pAsset = new Infiltration();
                    // Each soil gets the model's infiltration type; the columns read depend on it.
                    pAsset.InfilType = nInfilType;
                    // Horton variants fill five parameters, and Green-Ampt and curve-number
                    // variants fill three; a type not listed here leaves P1 to P5 at their
                    // defaults.
                    switch (nInfilType)
                    {
                        case InfiltrationType.Horton:
                        case InfiltrationType.ModifiedHorton:
                            pAsset.P1 = StringHandling.DBObj2Dbl(pRow["MAX_RATE"]);
                            pAsset.P2 = StringHandling.DBObj2Dbl(pRow["MIN_RATE"]);
                            pAsset.P3 = StringHandling.DBObj2Dbl(pRow["DECAY_RATE"]);
                            pAsset.P4 = StringHandling.DBObj2Dbl(pRow["DRYDAY_HRT"]);
                            pAsset.P5 = StringHandling.DBObj2Dbl(pRow["MAX_INFIL"]);
                            break;
                        case InfiltrationType.GreenAmpt:
                        case InfiltrationType.Modified_GreenAmpt:
                            pAsset.P1 = StringHandling.DBObj2Dbl(pRow["SUCTION"]);
                            pAsset.P2 = StringHandling.DBObj2Dbl(pRow["CONDUCT_GA"]);
                            pAsset.P3 = StringHandling.DBObj2Dbl(pRow["INIT_DEFIC"]);
                            break;
                        // Curve number, conductivity and dry days map to P1, P2 and P3.
                        case InfiltrationType.CurveNumber:
                            pAsset.P1 = StringHandling.DBObj2Dbl(pRow["CURVE_NO"]);
                            pAsset.P2 = StringHandling.DBObj2Dbl(pRow["CONDUCT_CN"]);
                            pAsset.P3 = StringHandling.DBObj2Dbl(pRow["DRYDAY_CN"]);
                            break;
                    }

                    // Assigning through the indexer lets a later row with the same soil ID replace
                    // an earlier one instead of throwing.
                    pAssets[sID] = pAsset;
                }
            }

            return pAssets;
        }


        /// <summary>
        /// Read LID usages, not all files includes this file
        /// </summary>
        /// <param name="sFile">Read LID usages, not all files includes this file</param>
        private static void ReadLIDUsages(SWMMModelInfo pModelInfo, string sFile)
        {
            // A missing file leaves every subcatchment's LID usage as it was.
            if (!File.Exists(sFile)) return;
            // Without subcatchments there is nothing to attach usage to.
            if (pModelInfo == null || pModelInfo.Subcatchments == null) return;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable == null || pTable.Rows == null) return;

            // Usage rows are matched to subcatchments through the model's own dictionary.
            Dictionary<string, Subcatchment> dictSubcatchment = pModelInfo.GetSubcatchmentDictionary();

            //Clear LID usage for all subcatchment
            foreach (Subcatchment pAsset in pModelInfo.Subcatchments) pAsset.LIDUsage = null;

            int nRow = pTable.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable.Rows[i];
                string sAssetID = StringHandling.DBObj2Str(pRow["ID"]);
                // Rows with a blank ID, or one not in the dictionary, are skipped.
                if (string.IsNullOrEmpty(sAssetID)) continue;
                if (!dictSubcatchment.ContainsKey(sAssetID)) continue;

                string sLID = StringHandling.DBObj2Str(pRow["LID"]);
                // A row without an LID control name is skipped.
                if (string.IsNullOrEmpty(sLID)) continue;

                Subcatchment pAsset = dictSubcatchment[sAssetID];
                // Usage and its LID list are created on the first matching row, so subcatchments
                // without rows keep the null set by the clearing loop above.
                if (pAsset.LIDUsage == null) pAsset.LIDUsage = new LIDUsage();
                if (pAsset.LIDUsage.LIDs == null) pAsset.LIDUsage.LIDs = new List<LIDItem>();

                // PRINT_RPT decides whether this placement gets a report file name.
                bool bPrint = StringHandling.DBObj2Bool(pRow["PRINT_RPT"]);

                // Each row adds one placement; several rows for one subcatchment give several LID
                // items. The report file, when requested, is named from the subcatchment and
                // control, for example S1 and BC1 give S1_BC1.txt.
                pAsset.LIDUsage.LIDs.Add(new LIDItem
                {
                    LID = sLID,
                    Number = StringHandling.DBObj2Int(pRow["REPLICATE"]),
                    // InfoSWMM writes the total drainage area of the placed LID controls in
                    // UNITAREA. It is not the area of one unit (that is AREA//NUMBER).
                    Area = StringHandling.DBObj2Dbl(pRow["UNITAREA"]),
                    Width = StringHandling.DBObj2Dbl(pRow["TOP_WIDTH"]),
                    InitSat = StringHandling.DBObj2Dbl(pRow["INIT_SATUR"]),
                    FromImp = StringHandling.DBObj2Dbl(pRow["IMPER_AREA"]),
                    FromPerv = StringHandling.DBObj2Dbl(pRow["PERV_AREA"]),
                    ToPerv = StringHandling.DBObj2Bool(pRow["SEND_FLOW"]),
                    RptFile = bPrint ? sAssetID + "_" + sLID + ".txt" : null,
                    DrainTo = StringHandling.DBObj2Str(pRow["UD_OUTLET"])
                });
            }
        }

        /// <summary>
        /// Read infiltration for subcatchments, not all files includes this file
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <param name="pSoils">infiltration read from soil</param>
        private static void ReadInfiltrations(SWMMModelInfo pModelInfo, string sFile, Dictionary<string, Infiltration> pSoils)
        {

            // A missing file leaves subcatchment infiltration as read so far.
            if (!File.Exists(sFile)) return;
            if (pModelInfo == null || pModelInfo.Subcatchments == null) return;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable == null || pTable.Rows == null) return;

            // The same model type is used for every subcatchment, matching how the soil parameters
            // were read.
            InfiltrationType nType = pModelInfo.OptionSimulation.OptionGeneral.InfilModel;

            Dictionary<string, Subcatchment> dictAsset = pModelInfo.GetSubcatchmentDictionary();

            // Set the infiltration type for all subcatchments
            foreach (Subcatchment pAsset in pModelInfo.Subcatchments)
                pAsset.Infiltration.InfilType = nType;

            // Holds the unrounded running sums per subcatchment so rounding does not build up
            // across rows.
            Dictionary<string, Infiltration> dictInfil = new Dictionary<string, Infiltration>();

            int nRow = pTable.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable.Rows[i];
                string sAssetID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sAssetID)) continue;
                if (!dictAsset.ContainsKey(sAssetID)) continue;

                string sSoilID = StringHandling.DBObj2Str(pRow["SOIL"]);
                // PERCENT is a percentage, so 60 becomes 0.6.
                double rPercent = StringHandling.DBObj2Dbl(pRow["PERCENT"]) / 100.0;
                // Zero or negative shares contribute nothing and are skipped.
                if (rPercent <= 0) continue;
                // Rows naming an unknown soil are skipped, and their share is simply missing from
                // the sum.
                if (!pSoils.ContainsKey(sSoilID)) continue;

                // The first valid row of a subcatchment starts its sums at zero.
                if (!dictInfil.ContainsKey(sAssetID))
                {
                    dictInfil[sAssetID] = new Infiltration();
                    dictInfil[sAssetID].P1 = 0;
                    dictInfil[sAssetID].P2 = 0;
                    dictInfil[sAssetID].P3 = 0;
                    dictInfil[sAssetID].P4 = 0;
                    dictInfil[sAssetID].P5 = 0;
                }

                // Each parameter is the share-weighted sum over soils. Example: 60 percent soil A
                // with P1 3.0 and 40 percent soil B with P1 1.0 give 0.6 × 3.0 + 0.4 × 1.0 = 2.2.
                // Shares are used as given, with no rescaling to a total of 100.
                dictInfil[sAssetID].P1 += rPercent * pSoils[sSoilID].P1;
                dictInfil[sAssetID].P2 += rPercent * pSoils[sSoilID].P2;
                dictInfil[sAssetID].P3 += rPercent * pSoils[sSoilID].P3;
                dictInfil[sAssetID].P4 += rPercent * pSoils[sSoilID].P4;
                dictInfil[sAssetID].P5 += rPercent * pSoils[sSoilID].P5;

                // The subcatchment is updated after every row, so after the last row it holds the
                // complete sum.
                Subcatchment pAsset = dictAsset[sAssetID];
                pAsset.Infiltration.InfilType = nType;
                // The stored values are rounded to six decimals while the sums keep full
                // precision.
                pAsset.Infiltration.P1 = Math.Round(dictInfil[sAssetID].P1, 6);
                pAsset.Infiltration.P2 = Math.Round(dictInfil[sAssetID].P2, 6);
                pAsset.Infiltration.P3 = Math.Round(dictInfil[sAssetID].P3, 6);
                pAsset.Infiltration.P4 = Math.Round(dictInfil[sAssetID].P4, 6);
                pAsset.Infiltration.P5 = Math.Round(dictInfil[sAssetID].P5, 6);
            }
        }


        /// <summary>
        /// Get peaking parameters
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static PeakingParameter GetPeakingParameter(string sFile)
        {
            // Returns a new default object when the file is missing, cannot be read or has no
            // rows.
            PeakingParameter pAsset = new PeakingParameter();
            if (!File.Exists(sFile)) return pAsset;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable != null && pTable.Rows != null)
            {
                int nRow = pTable.Rows.Count;
                // An empty table returns the defaults unchanged.
                if (nRow < 1) return pAsset;

                // Only the first row is read; any further rows are ignored.
                DataRow pRow = pTable.Rows[0];
                pAsset.PF_K = StringHandling.DBObj2Dbl(pRow["PF_K"]);
                pAsset.PF_P = StringHandling.DBObj2Dbl(pRow["PF_P"]);
                pAsset.PF_A = StringHandling.DBObj2Dbl(pRow["PF_A"]);
                pAsset.PF_B = StringHandling.DBObj2Dbl(pRow["PF_B"]);
                pAsset.PF_C = StringHandling.DBObj2Dbl(pRow["PF_C"]);
                pAsset.PF_D = StringHandling.DBObj2Dbl(pRow["PF_D"]);
                pAsset.PF_E = StringHandling.DBObj2Dbl(pRow["PF_E"]);
            }

            return pAsset;
        }

        /// <summary>
        /// Get Storages
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static List<Storage> GetStorages(string sFile)
        {
            // Returns null when the file is missing or unreadable; scenario sets reuse this reader
            // through UpdateStorages.
            if (!File.Exists(sFile)) return null;

            List<Storage> pAssets = null;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable != null && pTable.Rows != null)
            {
                int nRow = pTable.Rows.Count;
                pAssets = new List<Storage>();

                for (int i = 0; i < nRow; ++i)
                {
                    DataRow pRow = pTable.Rows[i];
                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    Storage pAsset = new Storage();
                    pAsset.AssetId = sID;

                    pAsset.Elevation = StringHandling.DBObj2Dbl(pRow["INV_ELEV"]);
                    pAsset.DepthMax = StringHandling.DBObj2Dbl(pRow["MAX_DEPTH"]);
                    pAsset.DepthInit = StringHandling.DBObj2Dbl(pRow["INIT_DEPTH"]);
                    // SUR_DEPTH is read only when the column exists, since some tables lack it.
                    if (pTable.Columns.Contains("SUR_DEPTH")) pAsset.DepthSur = StringHandling.DBObj2Dbl(pRow["SUR_DEPTH"]);
                    pAsset.EvapFactor = StringHandling.DBObj2Dbl(pRow["EVAP_FACTR"]);
                    pAsset.Acurve = StringHandling.DBObj2Str(pRow["CURVE"]);
                    // SHAPE_TYPE 0 gives Curve and 1 gives Functional; 2 to 5 are cast straight to
                    // StorageType, and any other value keeps the Curve set just below.
                    int nShape = StringHandling.DBObj2Int(pRow["SHAPE_TYPE"]);
                    // Curve is the default for values outside 0 to 5.
                    pAsset.Shape = StorageType.Curve;
                    if (nShape == 0) pAsset.Shape = StorageType.Curve;
                    else if (nShape == 1) pAsset.Shape = StorageType.Functional;
                    else
                    {
                        // Only codes 2 to 5 reach this cast, as 0 and 1 were handled above.
                        if (nShape >= 0 && nShape <= 5) pAsset.Shape = (StorageType)nShape;
                    }

                    // Functional coefficients: COEFF, EXPONENT and CONSTANT fill A1, A2 and A0.
                    pAsset.A1 = StringHandling.DBObj2Dbl(pRow["COEFF"]);
                    pAsset.A2 = StringHandling.DBObj2Dbl(pRow["EXPONENT"]);
                    pAsset.A0 = StringHandling.DBObj2Dbl(pRow["CONSTANT"]);

                    // Seepage parameters for the storage's Green-Ampt loss are read from the GA_
                    // columns.
                    pAsset.SuctionHead = StringHandling.DBObj2Dbl(pRow["GA_SUCTION"]);
                    pAsset.Conductivity = StringHandling.DBObj2Dbl(pRow["GA_CONDUCT"]);
                    pAsset.InitDeficit = StringHandling.DBObj2Dbl(pRow["GA_INITDEF"]);

                    pAssets.Add(pAsset);
                }
            }

            return pAssets;
        }

        /// <summary>
        /// Get Conduits
        /// </summary>
        /// <param name="sFile">file name include full path</param>
        /// <returns></returns>
        private static List<Conduit> GetConduits(string sFile)
        {
            // Returns null when the file is missing or unreadable; scenario sets reuse this reader
            // through UpdateConduits.
            if (!File.Exists(sFile)) return null;

            List<Conduit> pAssets = null;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable != null && pTable.Rows != null)
            {
                int nRow = pTable.Rows.Count;
                pAssets = new List<Conduit>();

                for (int i = 0; i < nRow; ++i)
                {
                    DataRow pRow = pTable.Rows[i];
                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    Conduit pAsset = new Conduit();
                    pAsset.AssetId = sID;

                    pAsset.Length = StringHandling.DBObj2Dbl(pRow["LENGTH"]);
                    // UP_DATA and DN_DATA are stored as offsets; InferLinkOffsets later decides
                    // whether the model reads them as depths or elevations.
                    pAsset.InletOffset = StringHandling.DBObj2Dbl(pRow["UP_DATA"]);
                    pAsset.OutletOffset = StringHandling.DBObj2Dbl(pRow["DN_DATA"]);

                    pAsset.Roughness = StringHandling.DBObj2Dbl(pRow["MANNING"]);
                    pAsset.FlowInit = StringHandling.DBObj2Dbl(pRow["INIT_FLOW"]);
                    pAsset.FlowMax = StringHandling.DBObj2Dbl(pRow["MAX_FLOW"]);

                    pAsset.EntryLoss = StringHandling.DBObj2Dbl(pRow["ENTRY_LOSS"]);
                    pAsset.ExitLoss = StringHandling.DBObj2Dbl(pRow["EXIT_LOSS"]);
                    pAsset.AvgLoss = StringHandling.DBObj2Dbl(pRow["AVG_LOSS"]);

                    pAsset.Gated = StringHandling.DBObj2Bool(pRow["FLAP_GATE"]);

                    // SPLS_RATE is read only when the column exists.
                    if (pTable.Columns.Contains("SPLS_RATE")) pAsset.Seepage = StringHandling.DBObj2Dbl(pRow["SPLS_RATE"]);

                    // The source shape code is translated by GetXsectType; a force main flag below
                    // can still override it.
                    pAsset.XSection.Shape = GetXsectType(StringHandling.DBObj2Int(pRow["SHAPE_TYPE"]));

                    pAsset.XSection.G1 = StringHandling.DBObj2Dbl(pRow["GEOM1"]);
                    pAsset.XSection.G2 = StringHandling.DBObj2Dbl(pRow["GEOM2"]);
                    pAsset.XSection.G3 = StringHandling.DBObj2Dbl(pRow["GEOM3"]);
                    pAsset.XSection.G4 = StringHandling.DBObj2Dbl(pRow["GEOM4"]);
                    // The barrel count is at least 1, so 0 or a negative value becomes a single
                    // barrel.
                    pAsset.XSection.Barrels = Math.Max(1, StringHandling.DBObj2Int(pRow["BARREL_CNT"]));

                    pAsset.XSection.Tsect = StringHandling.DBObj2Str(pRow["TRANSECT"]);
                    pAsset.XSection.Curve = StringHandling.DBObj2Str(pRow["SHP_CURVE"]);

                    // A force main changes the shape to Force_Main and stores ROUGHNESS in G2,
                    // replacing the GEOM2 value read above.
                    bool bIsForceMain = StringHandling.DBObj2Bool(pRow["FORCE_MAIN"]);
                    if (bIsForceMain)
                    {
                        pAsset.XSection.Shape = global::CyneTra.Editor.SWMM.XsectType.Force_Main;
                        pAsset.XSection.G2 = StringHandling.DBObj2Dbl(pRow["ROUGHNESS"]);
                    }

                    pAssets.Add(pAsset);
                }
            }

            return pAssets;
        }

        /// <summary>
        /// Translates cross-section shape codes. Codes 0 to 20 keep their numbering except 6 and 7,
        /// some higher codes map to specific shapes, and everything else, including negatives,
        /// becomes Circular.
        /// </summary>
        private static global::CyneTra.Editor.SWMM.XsectType GetXsectType(int nInfoSwmmType)
        {
            // Standard cross-section types share their numbering, except the two below
            if (nInfoSwmmType >= 0 && nInfoSwmmType <= 20)
            {
                // Example: code 6 gives Triangular and code 7 gives Power instead of the enum
                // members with those numbers.
                if (nInfoSwmmType == 6) return global::CyneTra.Editor.SWMM.XsectType.Triangular;
                if (nInfoSwmmType == 7) return global::CyneTra.Editor.SWMM.XsectType.Power;

                return (global::CyneTra.Editor.SWMM.XsectType)nInfoSwmmType;
            }

            // InfoSWMM enumerates specialized transects, channels, and notches later in its dictionary
            switch (nInfoSwmmType)
            {
                // Codes 21 and 22 both map to ShapedChannel.
                case 21: return global::CyneTra.Editor.SWMM.XsectType.ShapedChannel;
                case 22: return global::CyneTra.Editor.SWMM.XsectType.ShapedChannel;
                case 23: return global::CyneTra.Editor.SWMM.XsectType.WeirNotch;
                case 24: return global::CyneTra.Editor.SWMM.XsectType.Force_Main;
                case 25: return global::CyneTra.Editor.SWMM.XsectType.Natural;
                case 26: return global::CyneTra.Editor.SWMM.XsectType.CustomTransect;
                case 27: return global::CyneTra.Editor.SWMM.XsectType.River;
                case 28: return global::CyneTra.Editor.SWMM.XsectType.ForceMain;
                // Unknown codes above 28, and negative codes, fall back to Circular.
                default: return global::CyneTra.Editor.SWMM.XsectType.Circular;
            }
        }

        /// <summary>
        /// Returns null when the file is missing or unreadable; pumps are listed in row order.
        /// </summary>
        private static List<Pump> GetPumps(string sFile, SWMMModelInfo pModelInfo)
        {
            if (!File.Exists(sFile)) return null;

            // Read DBF file
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);

            // Check if pTable is null or has no rows
            if (pTable == null || pTable.Rows == null) return null;

            List<Pump> pAssets = new List<Pump>();

            // Read data from DataTable
            int nRow = pTable.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]); // Column names must match DBF file
                if (string.IsNullOrEmpty(sID)) continue;

                // Create new instance of the pump
                Pump pAsset = new Pump();
                pAsset.AssetId = sID;

                // Read pump properties
                pAsset.Curve = StringHandling.DBObj2Str(pRow["CURVE"]);
                // Ideal pumps use the "*" curve.
                if (StringHandling.DBObj2Bool(pRow["IDEAL_PUMP"]))
                    pAsset.Curve = "*";

                // ON_DEPTH and OFF_DEPTH become the startup and shutoff depths.
                pAsset.Startup = StringHandling.DBObj2Dbl(pRow["ON_DEPTH"]);
                pAsset.Shutoff = StringHandling.DBObj2Dbl(pRow["OFF_DEPTH"]);


                pAssets.Add(pAsset);
            }

            return pAssets;
        }

        /// <summary>
        /// Sets X and Y on node elements by ID; rows for IDs that are not nodes are ignored.
        /// </summary>
        private static void ReadNodeCoordinates(SWMMModelInfo pModelInfo, string sFile)
        {
            if (!File.Exists(sFile)) return;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable == null) return;

            if (pTable == null || pTable.Rows == null) return;

            // Divider lookups compare without case; the other three dictionaries come from the
            // model's own helpers.
            Dictionary<string, Junction> pDictJunction = pModelInfo.GetJunctionDictionary(false);
            Dictionary<string, Outfall> pDictOutfall = pModelInfo.GetOutfallDictionary();
            // Each dictionary reflects the lists loaded before this call, so nodes read later
            // would get no coordinates.
            Dictionary<string, Storage> pDictStorage = pModelInfo.GetStorageDictionary();
            // Add Divider dictionary mapping
            Dictionary<string, Divider> pDictDivider = (pModelInfo.Dividers ?? new List<Divider>()).Where(p => !string.IsNullOrEmpty(p.AssetId)).ToDictionary(p => p.AssetId, StringComparer.OrdinalIgnoreCase);

            int nRow = pTable.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable.Rows[i];
                string sAssetID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                double rX = StringHandling.DBObj2Dbl(pRow["X"]);
                double rY = StringHandling.DBObj2Dbl(pRow["Y"]);

                // The checks run in a fixed order: junction, storage, outfall, then divider. An ID
                // present in more than one list is set only on the first of these.
                if (pDictJunction.ContainsKey(sAssetID))
                {
                    pDictJunction[sAssetID].X = rX;
                    pDictJunction[sAssetID].Y = rY;
                }
                else if (pDictStorage.ContainsKey(sAssetID))
                {
                    pDictStorage[sAssetID].X = rX;
                    pDictStorage[sAssetID].Y = rY;
                }
                else if (pDictOutfall.ContainsKey(sAssetID))
                {
                    pDictOutfall[sAssetID].X = rX;
                    pDictOutfall[sAssetID].Y = rY;
                }
                else if (pDictDivider.ContainsKey(sAssetID))
                {
                    pDictDivider[sAssetID].X = rX;
                    pDictDivider[sAssetID].Y = rY;
                }
            }
        }

        /// <summary>
        /// Fills FromNodeId and ToNodeId on links by ID from the FROM and To columns.
        /// </summary>
        private static void ReadLinkGeometry(SWMMModelInfo pModelInfo, string sFile, double rMhOffset = 0)
        {
            if (!File.Exists(sFile)) return;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable == null) return;

            if (pTable == null || pTable.Rows == null) return;

            // The junction dictionary is built but not used in the loop; matching is against link
            // lists only.
            Dictionary<string, Junction> pDictJunction = pModelInfo.GetJunctionDictionary(false);
            Dictionary<string, Conduit> pDictPipe = pModelInfo.GetPipeDictionary();
            Dictionary<string, Pump> pDictPump = pModelInfo.GetPumpDictionary();

            // Include active link types in topology mapping
            Dictionary<string, Orifice> pDictOrifice = GetAssetDictionary(pModelInfo.Orifices);
            // Links are matched in the order conduit, pump, orifice, weir, outlet, so an ID shared
            // by two types only updates the first.
            Dictionary<string, Weir> pDictWeir = GetAssetDictionary(pModelInfo.Weirs);
            Dictionary<string, Outlet> pDictOutlet = GetAssetDictionary(pModelInfo.Outlets);


            int nRow = pTable.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable.Rows[i];
                string sAssetID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                string sFromNodeID = StringHandling.DBObj2Str(pRow["FROM"]);
                // Empty node IDs are stored as they come; InferLinkOffsets treats them as casting
                // no vote.
                string sToNodeID = StringHandling.DBObj2Str(pRow["To"]);

                // A link row whose ID matches no loaded link is ignored.
                if (pDictPipe.ContainsKey(sAssetID))
                {
                    pDictPipe[sAssetID].FromNodeId = sFromNodeID;
                    pDictPipe[sAssetID].ToNodeId = sToNodeID;
                }
                else if (pDictPump.ContainsKey(sAssetID))
                {
                    pDictPump[sAssetID].FromNodeId = sFromNodeID;
                    pDictPump[sAssetID].ToNodeId = sToNodeID;
                }
                else if (pDictOrifice.ContainsKey(sAssetID))
                {
                    pDictOrifice[sAssetID].FromNodeId = sFromNodeID;
                    pDictOrifice[sAssetID].ToNodeId = sToNodeID;
                }
                else if (pDictWeir.ContainsKey(sAssetID))
                {
                    pDictWeir[sAssetID].FromNodeId = sFromNodeID;
                    pDictWeir[sAssetID].ToNodeId = sToNodeID;
                }
                else if (pDictOutlet.ContainsKey(sAssetID))
                {
                    pDictOutlet[sAssetID].FromNodeId = sFromNodeID;
                    pDictOutlet[sAssetID].ToNodeId = sToNodeID;
                }

            }
        }

        /// <summary>
        /// Appends vertices from VERTEX.DBF to each link's Points list, in the same type order as
        /// ReadLinkGeometry.
        /// </summary>
        private static void ReadLinkCoordinates(SWMMModelInfo pModelInfo, string sFile)
        {
            if (!File.Exists(sFile)) return;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable == null) return;

            if (pTable == null || pTable.Rows == null) return;
            DataView pView = pTable.DefaultView;
            // Without this sort, vertices could be appended out of sequence, since they are added
            // in the order the view returns them.
            pView.Sort = "ID ASC, SEQ ASC"; // Ensure points follow their sequence

            // Conduits and pumps use the model's dictionaries; the other link types use
            // case-insensitive dictionaries built here.
            Dictionary<string, Conduit> pDictPipe = pModelInfo.GetPipeDictionary();
            Dictionary<string, Pump> pDictPump = pModelInfo.GetPumpDictionary();

            // Include active link types in mapping
            Dictionary<string, Orifice> pDictOrifice = GetAssetDictionary(pModelInfo.Orifices);
            Dictionary<string, Weir> pDictWeir = GetAssetDictionary(pModelInfo.Weirs);
            Dictionary<string, Outlet> pDictOutlet = GetAssetDictionary(pModelInfo.Outlets);


            foreach (DataRowView pRowView in pView)
            {
                DataRow pRow = pRowView.Row;
                string sAssetID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sAssetID)) continue;

                double rX = StringHandling.DBObj2Dbl(pRow["X"]);
                double rY = StringHandling.DBObj2Dbl(pRow["Y"]);
                // Vertices carry no elevation; Z is set to 0.
                double rZ = 0;

                // Points are appended to any existing list rather than replacing it.
                if (pDictPipe.ContainsKey(sAssetID))
                {
                    // The list is created on the first vertex of a link.
                    if (pDictPipe[sAssetID].Points == null) pDictPipe[sAssetID].Points = new List<Vertix>();
                    pDictPipe[sAssetID].Points.Add(new Vertix(rX, rY, rZ));
                }
                else if (pDictPump.ContainsKey(sAssetID))
                {
                    if (pDictPump[sAssetID].Points == null) pDictPump[sAssetID].Points = new List<Vertix>();
                    pDictPump[sAssetID].Points.Add(new Vertix(rX, rY, rZ));
                }
                else if (pDictOrifice.ContainsKey(sAssetID))
                {
                    if (pDictOrifice[sAssetID].Points == null) pDictOrifice[sAssetID].Points = new List<Vertix>();
                    pDictOrifice[sAssetID].Points.Add(new Vertix(rX, rY, rZ));
                }
                else if (pDictWeir.ContainsKey(sAssetID))
                {
                    if (pDictWeir[sAssetID].Points == null) pDictWeir[sAssetID].Points = new List<Vertix>();
                    pDictWeir[sAssetID].Points.Add(new Vertix(rX, rY, rZ));
                }
                else if (pDictOutlet.ContainsKey(sAssetID))
                {
                    if (pDictOutlet[sAssetID].Points == null) pDictOutlet[sAssetID].Points = new List<Vertix>();
                    pDictOutlet[sAssetID].Points.Add(new Vertix(rX, rY, rZ));
                }
            }
        }

        // Helper method to flatten collections for fast ID lookups
        private static Dictionary<string, T> GetAssetDictionary<T>(IEnumerable<T> pAssets) where T : class, IAsset
        {
            // Builds a case-insensitive ID lookup, skipping null elements and blank IDs; a null
            // list gives an empty dictionary.
            return (pAssets ?? Enumerable.Empty<T>())
                .Where(p => p != null && !string.IsNullOrEmpty(p.AssetId))
                .ToDictionary(p => p.AssetId, StringComparer.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Read subcatchment bounding polylines matching by SubcatchmentAssetID
        /// </summary>
        private static void ReadSubcatchmentPolygons(SWMMModelInfo pModelInfo, string sFile)
        {
            // Returns without change when the file is missing or no subcatchments were loaded.
            if (!File.Exists(sFile) || pModelInfo?.Subcatchments == null) return;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return;

            // Matching ignores case.
            Dictionary<string, Subcatchment> dictAsset = GetAssetDictionary(pModelInfo.Subcatchments);

            DataView pView = pTable.DefaultView;
            // Sorting by ID then SEQ keeps each boundary's vertices in drawing order.
            pView.Sort = "ID ASC, SEQ ASC";

            foreach (DataRowView pRowView in pView)
            {
                DataRow pRow = pRowView.Row;
                string sAssetID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sAssetID) || !dictAsset.ContainsKey(sAssetID)) continue;

                double rX = StringHandling.DBObj2Dbl(pRow["X"]);
                double rY = StringHandling.DBObj2Dbl(pRow["Y"]);

                Subcatchment pAsset = dictAsset[sAssetID];
                if (pAsset.Points == null) pAsset.Points = new List<Vertix>();
                // Boundary vertices are appended with Z set to 0.
                pAsset.Points.Add(new Vertix(rX, rY, 0.0));
            }
        }

        /// <summary>
        /// Read run options from RUNOPT.DBF
        /// </summary>
        /// <param name="pModelInfo">model receiving the options</param>
        /// <param name="sPath">folder holding RUNOPT.DBF</param>
        /// <param name="sDatasetID">ID of the option set to read</param>
        private static void ReadRunOptions(SWMMModelInfo pModelInfo, string sPath, string sDatasetID)
        {
            // Used both for the base options, with ID BASE, and for each scenario's option set,
            // with the scenario's OPTION_SET.
            string sFile = Path.Combine(sPath, "RUNOPT.DBF");
            if (!File.Exists(sFile)) return;

            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable == null || pTable.Rows == null) return;

            // The first row whose ID equals the requested set, compared without case, is used.
            DataRow pRow = pTable.Rows.Cast<DataRow>()
                .FirstOrDefault(p => string.Equals(StringHandling.DBObj2Str(p["ID"]), sDatasetID, System.StringComparison.OrdinalIgnoreCase));
            // With no matching row, nothing is created or changed, which is why the main import
            // ensures the option objects itself.
            if (pRow == null) return;

            // Any missing option group is created so the assignments below have a target.
            if (pModelInfo.OptionSimulation == null) pModelInfo.OptionSimulation = new OptionSimulation();
            OptionSimulation pSimOption = pModelInfo.OptionSimulation;

            if (pSimOption.OptionGeneral == null) pSimOption.OptionGeneral = new OptionGeneral();
            if (pSimOption.OptionDates == null) pSimOption.OptionDates = new OptionDates();
            if (pSimOption.OptionTimeSteps == null) pSimOption.OptionTimeSteps = new OptionTimeSteps();
            if (pSimOption.OptionDynamicWave == null) pSimOption.OptionDynamicWave = new OptionDynamicWave();

            OptionGeneral pGeneral = pSimOption.OptionGeneral;
            OptionDates pDates = pSimOption.OptionDates;
            OptionTimeSteps pTimeSteps = pSimOption.OptionTimeSteps;
            OptionDynamicWave pDynWave = pSimOption.OptionDynamicWave;

            // The flow unit code is cast straight to SWMMFlowUnit.
            pGeneral.FlowUnit = (SWMMFlowUnit)StringHandling.DBObj2Int(pRow["FLOW_UNIT"]);

            // Infiltration model codes 0 to 4 are taken; any other code keeps the existing model.
            int nType = StringHandling.DBObj2Int(pRow["INFILTRAT"]);
            if (nType >= 0 && nType <= 4)
                pGeneral.InfilModel = (InfiltrationType)nType;

            int nRouting = StringHandling.DBObj2Int(pRow["ROUTING"]);
            if (nRouting >= 0 && nRouting <= 3)
                pGeneral.RoutingModel = (RoutingModel)nRouting;

            pGeneral.AllowPonding = StringHandling.DBObj2Bool(pRow["PONDING"]);

            // The runoff model code is translated by GetRunoffModel, which falls back to SWMM5.
            pGeneral.RunoffModel = GetRunoffModel(StringHandling.DBObj2Int(pRow["RUNOFF"]));
            // The source stores skip flags, so each is inverted, for example SKIP_RAIN true gives
            // IncludeRainfall false.
            pGeneral.IncludeRainfall = !StringHandling.DBObj2Bool(pRow["SKIP_RAIN"]);
            pGeneral.IncludeRDII = !StringHandling.DBObj2Bool(pRow["SKIP_RDII"]);
            pGeneral.IncludeDWF = !StringHandling.DBObj2Bool(pRow["SKIP_DWF"]);
            pGeneral.IncludeDirect = !StringHandling.DBObj2Bool(pRow["SKIP_XFLOW"]);
            pGeneral.IncludeRouting = !StringHandling.DBObj2Bool(pRow["NO_ROUTING"]);
            pGeneral.IncludeSnowMelt = !StringHandling.DBObj2Bool(pRow["SKIP_SNOW"]);
            pGeneral.IncludeGroundwater = !StringHandling.DBObj2Bool(pRow["SKIP_GW"]);
            pGeneral.IncludeQuality = !StringHandling.DBObj2Bool(pRow["SKIP_WQ"]);
            // CDU_SLOPE becomes the minimum conduit slope.
            pGeneral.MinSlope = StringHandling.DBObj2Dbl(pRow["CDU_SLOPE"]);

            // Dates and times fall back to the values already in the options when a column is
            // blank or cannot be parsed.
            pDates.StartDay = GetInfoSwmmDate(pRow["START_DATE"], pDates.StartDay);
            pDates.StartTime = GetInfoSwmmText(pRow["START_TIME"], pDates.StartTime);
            pDates.EndDay = GetInfoSwmmDate(pRow["END_DATE"], pDates.EndDay);
            pDates.EndTime = GetInfoSwmmText(pRow["END_TIME"], pDates.EndTime);
            pDates.ReportStartDay = GetInfoSwmmDate(pRow["RP_ST_DATE"], pDates.ReportStartDay);
            pDates.ReportStartTime = GetInfoSwmmText(pRow["RP_ST_TIME"], pDates.ReportStartTime);
            pDates.SweepingStart = GetInfoSwmmText(pRow["SWP_START"], pDates.SweepingStart);
            pDates.SweepingEnd = GetInfoSwmmText(pRow["SWP_END"], pDates.SweepingEnd);
            pDates.DryDays = StringHandling.DBObj2Dbl(pRow["DRY_DAY"]);

            pTimeSteps.WetStep = GetInfoSwmmText(pRow["WET_STEP"], pTimeSteps.WetStep);
            pTimeSteps.DryStep = GetInfoSwmmText(pRow["DRY_STEP"], pTimeSteps.DryStep);
            pTimeSteps.RoutingStep = GetInfoSwmmText(pRow["ROUTE_STEP"], pTimeSteps.RoutingStep);
            pTimeSteps.ReportStep = GetInfoSwmmText(pRow["RP_STEP"], pTimeSteps.ReportStep);
            // RULE_STEP is read only when the column exists.
            if (pTable.Columns.Contains("RULE_STEP")) pTimeSteps.RuleStep = GetInfoSwmmText(pRow["RULE_STEP"], pTimeSteps.RuleStep);
            pTimeSteps.SkipSteadyFlow = StringHandling.DBObj2Bool(pRow["NO_STEADY"]);
            // The tolerances are set only when their columns exist and are non-blank; otherwise
            // the current values stay.
            SetDoubleIfPresent(pRow, "TOL_SSSFW", p => pTimeSteps.SysFlowTol = p);
            SetDoubleIfPresent(pRow, "TOL_SSLFW", p => pTimeSteps.LatFlowTol = p);

            // These enum columns use the defaults given here when missing, DBNull or undefined.
            pDynWave.InertialTerms = GetEnumValue(pRow, "INERT_DAMP", InertialTerm.NoDamping);
            // FLOW_LIMIT codes 0 to 3 map directly; anything else gives Both.
            pDynWave.NormalFlowCriterion = GetNormalFlowCriterion(StringHandling.DBObj2Int(pRow["FLOW_LIMIT"]));
            pDynWave.FMEquation = GetEnumValue(pRow, "FM_METHOD", ForceMainEquation.HazenWilliams);
            pDynWave.SurchargeMethod = GetEnumValue(pRow, "SURCH_TYPE", SurchargeMethod.InferredSlot);
            pDynWave.VariableStepAdjusted = StringHandling.DBObj2Dbl(pRow["VAR_TMSTEP"]);
            pDynWave.LengtheningStep = StringHandling.DBObj2Dbl(pRow["CDU_TMSTEP"]);
            pDynWave.MinSurfArea = StringHandling.DBObj2Dbl(pRow["MIN_SURF_A"]);
            // The trial count and thread count are at least 1.
            pDynWave.MaxTrials = Math.Max(1, StringHandling.DBObj2Int(pRow["PICARD_MAX"]));
            pDynWave.HeadTol = StringHandling.DBObj2Dbl(pRow["PICARD_TOL"]);
            if (pTable.Columns.Contains("MIN_VTSTEP")) pDynWave.VariableMinStep = StringHandling.DBObj2Dbl(pRow["MIN_VTSTEP"]);
            pDynWave.Threads = Math.Max(1, StringHandling.DBObj2Int(pRow["MP_THREAD"]));

            // For the implicit routing model, timestep and dynamic-wave settings are copied into
            // the implicit option group so both groups agree.
            if (pGeneral.RoutingModel == RoutingModel.Implicit)
            {
                OptionImplicit pImplicit = pSimOption.OptionImplicit;
                pImplicit.RoutingStep = pTimeSteps.RoutingStep;
                pImplicit.ReportStep = pTimeSteps.ReportStep;
                pImplicit.VariableStepAdjusted = pDynWave.VariableStepAdjusted;
                pImplicit.LengtheningStep = pDynWave.LengtheningStep;
                pImplicit.MinSurfArea = pDynWave.MinSurfArea;
                pImplicit.MaxTrials = pDynWave.MaxTrials;
                pImplicit.HeadTol = pDynWave.HeadTol;
                pImplicit.VariableMinStep = pDynWave.VariableMinStep;
                pImplicit.Threads = pDynWave.Threads;
                pImplicit.FMEquation = pDynWave.FMEquation;
                pImplicit.DPS = pDynWave.DPS;
                // The free-surface surcharge method maps to Iterative, and every other method to
                // Trapezoidal.
                pImplicit.SurchargeMethod = pDynWave.SurchargeMethod == SurchargeMethod.FreeSurface ? ImplicitSurchargeMethod.Iterative : ImplicitSurchargeMethod.Trapezoidal;
            }
        }

        /// <summary>
        /// Translates runoff model codes; 5, 6, 7 and unknown codes give SWMM5, and 8 gives NONE.
        /// </summary>
        public static RunoffModel GetRunoffModel(int nValue)
        {
            switch (nValue)
            {
                case 0: return RunoffModel.SWMM5;
                case 1: return RunoffModel.MUSIC;
                case 2: return RunoffModel.RETS;
                case 3: return RunoffModel.USDA;
                case 4: return RunoffModel.Rational;
                // Codes 5 to 7 share the SWMM5 result with code 0.
                case 5: return RunoffModel.SWMM5;
                case 6: return RunoffModel.SWMM5;
                case 7: return RunoffModel.SWMM5;
                // Code 8 turns runoff modelling off.
                case 8: return RunoffModel.NONE;
                case 9: return RunoffModel.EPARET;
                case 10: return RunoffModel.PRC;
                default: return RunoffModel.SWMM5;
            }
        }

        /// <summary>
        /// Returns the column as enum T when the column exists, is not DBNull and holds a defined
        /// value, otherwise the given default.
        /// </summary>
        private static T GetEnumValue<T>(DataRow row, string sColumn, T nDefault) where T : struct
        {
            if (!row.Table.Columns.Contains(sColumn) || row[sColumn] == DBNull.Value) return nDefault;
            int nValue = StringHandling.DBObj2Int(row[sColumn]);
            // Enum.IsDefined rejects values between members, so for example 7 in an enum of 0 to 2
            // returns the default.
            return Enum.IsDefined(typeof(T), nValue) ? (T)Enum.ToObject(typeof(T), nValue) : nDefault;
        }

        /// <summary>
        /// Maps normal-flow criterion codes 0 to 3; anything else gives Both.
        /// </summary>
        private static NormalFlowCriterion GetNormalFlowCriterion(int nValue)
        {
            switch (nValue)
            {
                case 0: return NormalFlowCriterion.FroudeNumber;
                case 1: return NormalFlowCriterion.FlowClassification;
                case 2: return NormalFlowCriterion.Both;
                case 3: return NormalFlowCriterion.Neither;
                // Both is the fallback for out-of-range codes.
                default: return NormalFlowCriterion.Both;
            }
        }

        /// <summary>
        /// Parses a date with invariant culture first, then the current culture, and keeps only the
        /// date part.
        /// </summary>
        private static DateTime GetInfoSwmmDate(object pValue, DateTime pDefault)
        {
            string sValue = StringHandling.DBObj2Str(pValue);
            DateTime pResult;
            // Example: 03/15/2020 12:00 parses under invariant culture and returns 15 March 2020
            // at midnight.
            if (DateTime.TryParse(sValue, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces, out pResult)) return pResult.Date;
            // The current culture is tried only when the invariant parse fails, which covers a
            // date such as 15/03/2020 on a day-first system.
            if (DateTime.TryParse(sValue, System.Globalization.CultureInfo.CurrentCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces, out pResult)) return pResult.Date;
            // An unparsable or blank value keeps the option's existing date.
            return pDefault;
        }

        /// <summary>
        /// Returns the column text, or the existing value when the text is blank.
        /// </summary>
        private static string GetInfoSwmmText(object pValue, string sDefault)
        {
            string sValue = StringHandling.DBObj2Str(pValue);
            return string.IsNullOrWhiteSpace(sValue) ? sDefault : sValue;
        }

        /// <summary>
        /// Calls the setter only when the column exists and holds non-blank text, so missing
        /// tolerances leave the current values alone.
        /// </summary>
        private static void SetDoubleIfPresent(DataRow row, string sColumn, Action<double> pSetter)
        {
            if (!row.Table.Columns.Contains(sColumn) || row[sColumn] == DBNull.Value) return;
            string sValue = StringHandling.DBObj2Str(row[sColumn]);
            // A blank string is treated like a missing value.
            if (string.IsNullOrWhiteSpace(sValue)) return;
            pSetter(StringHandling.DBObj2Dbl(row[sColumn]));
        }


        /// <summary>
        /// Merges dry-weather and external inflows per node ID and attaches the combined Inflow
        /// object to the node that owns that ID.
        /// </summary>
        private static void ReadNodeInflows(SWMMModelInfo pModelInfo, string sPath)
        {
            Dictionary<string, Inflow> pInflows = new Dictionary<string, Inflow>(StringComparer.OrdinalIgnoreCase);
            // DWF rows are read first, creating the Inflow entries that external inflows then
            // extend.
            ReadDwf(Path.Combine(sPath, "DWF.DBF"), pInflows);
            // Both readers share the case-insensitive dictionary, so DWF and INFLOW rows for the
            // same node end up in one Inflow.
            ReadExternalInflows(Path.Combine(sPath, "INFLOW.DBF"), pInflows);

            // Each merged entry replaces the node's Inflows property entirely.
            foreach (var item in pInflows)
            {
                // Nodes are searched in the order junction, outfall, storage, divider; an ID found
                // in none of them is dropped.
                Junction node = pModelInfo.Junctions?.FirstOrDefault(p => string.Equals(p.AssetId, item.Key, System.StringComparison.OrdinalIgnoreCase));
                if (node != null) { node.Inflows = item.Value; continue; }
                Outfall outfall = pModelInfo.Outfalls?.FirstOrDefault(p => string.Equals(p.AssetId, item.Key, System.StringComparison.OrdinalIgnoreCase));
                if (outfall != null) { outfall.Inflows = item.Value; continue; }
                Storage storage = pModelInfo.Storages?.FirstOrDefault(p => string.Equals(p.AssetId, item.Key, System.StringComparison.OrdinalIgnoreCase));
                if (storage != null) { storage.Inflows = item.Value; continue; }
                Divider divider = pModelInfo.Dividers?.FirstOrDefault(p => string.Equals(p.AssetId, item.Key, System.StringComparison.OrdinalIgnoreCase));
                if (divider != null) divider.Inflows = item.Value;
            }
        }

        /// <summary>
        /// Adds one DWF per row to the node's entry; several rows for a node, one per ITEM, give
        /// several DWFs.
        /// </summary>
        private static void ReadDwf(string sFile, Dictionary<string, Inflow> pInflows)
        {
            if (!File.Exists(sFile)) return;
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return;
            foreach (DataRow pRow in pTable.Rows)
            {
                string sAssetID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sAssetID)) continue;
                // The entry and its DWF list are created on first use.
                if (!pInflows.ContainsKey(sAssetID)) pInflows[sAssetID] = new Inflow();
                if (pInflows[sAssetID].DWFs == null) pInflows[sAssetID].DWFs = new List<DWF>();
                // VALUE is the baseline, and PATTERN1 to PATTERN4 are the four time patterns.
                pInflows[sAssetID].DWFs.Add(new DWF
                {
                    Pollut = StringHandling.DBObj2Str(pRow["ITEM"]),
                    Base = StringHandling.DBObj2Dbl(pRow["VALUE"]),
                    Pat1 = StringHandling.DBObj2Str(pRow["PATTERN1"]),
                    Pat2 = StringHandling.DBObj2Str(pRow["PATTERN2"]),
                    Pat3 = StringHandling.DBObj2Str(pRow["PATTERN3"]),
                    Pat4 = StringHandling.DBObj2Str(pRow["PATTERN4"])
                });
            }
        }

        /// <summary>
        /// Adds one external inflow per row to the node's entry.
        /// </summary>
        private static void ReadExternalInflows(string sFile, Dictionary<string, Inflow> pInflows)
        {
            if (!File.Exists(sFile)) return;
            string message = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
            if (pTable?.Rows == null) return;
            foreach (DataRow pRow in pTable.Rows)
            {
                string sAssetID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sAssetID)) continue;
                if (!pInflows.ContainsKey(sAssetID)) pInflows[sAssetID] = new Inflow();
                if (pInflows[sAssetID].Inflows == null) pInflows[sAssetID].Inflows = new List<InflowItem>();
                // FORMAT 0 marks a flow inflow and any other value a pollutant inflow.
                pInflows[sAssetID].Inflows.Add(new InflowItem
                {
                    Pollut = StringHandling.DBObj2Str(pRow["ITEM"]),
                    Tseries = StringHandling.DBObj2Str(pRow["FLOWSERIES"]),
                    Base = StringHandling.DBObj2Dbl(pRow["BASELINE"]),
                    Pat = StringHandling.DBObj2Str(pRow["BASE_PATN"]),
                    Sfactor = StringHandling.DBObj2Dbl(pRow["CONVFACTOR"]),
                    Mfactor = StringHandling.DBObj2Dbl(pRow["MULTIPLIER"]),
                    Type = StringHandling.DBObj2Int(pRow["FORMAT"]) == 0 ? InflowPollutType.FLOW : InflowPollutType.POLLUT
                });
            }
        }








        /// <summary>
        /// Import InfoSWMM DBF files directly to the Info Table
        /// </summary>
        private static void ImportInfoTables(string sPath)
        {
            // Loads extra DBF columns into ModelService's info tables for each asset type numbered
            // from 0 up to Subcatchment.
            foreach (SewerAssetType eAssetType in Enum.GetValues(typeof(SewerAssetType)))
            {
                // Enum values outside 0 to Subcatchment are skipped.
                if ((int)eAssetType < 0 || (int)eAssetType > (int)SewerAssetType.Subcatchment) continue;

                // Construct filename from the asset type name (e.g. JUNCTION.DBF)
                string sTableName = eAssetType.ToString().ToUpper();
                // Specific override for subcatchment file name
                if (eAssetType == SewerAssetType.Subcatchment) sTableName = "SUBCATCH";

                // The file name is the upper-case enum name, for example Junction gives
                // JUNCTION.DBF, except Subcatchment, which uses SUBCATCH.DBF.
                string sFile = Path.Combine(sPath, sTableName + ".DBF");

                // A missing file is only written to the debug output, and the loop moves on to the
                // next type.
                if (!File.Exists(sFile))
                {
                    System.Diagnostics.Debug.WriteLine($"Info Table file not found: {sTableName}.DBF");
                    continue; // Skip if file doesn't exist (some tables might be optional or empty in export structure)
                }

                string message = "";
                DataTable pTable = DBFUtl.ReadDbf(sFile, ref message);
                // A read failure is logged together with its message, and the type is skipped.
                if (pTable == null)
                {
                    System.Diagnostics.Debug.WriteLine($"Failed to read Info Table DBF: {sFile}. Msg: {message}");
                    continue;
                }

                // The info table is requested by the numeric asset type.
                InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)eAssetType);
                if (pInfoTable == null) return;

                // The table schema is created when missing so fields can be added.
                if (pInfoTable.TableInfo == null) pInfoTable.TableInfo = new TableInfo();

                // A sample element supplies property names; columns with the same names already
                // belong to the element object and are not copied into the info table.
                object pSampleObject = ModelWrapper.GetNewAssetObject(false, (int)eAssetType);
                IEnumerable<PropertyInfo> props = Enumerable.Empty<PropertyInfo>();
                if (pSampleObject != null)
                {
                    props = pSampleObject.GetType().GetProperties();
                }

                // Schema is columns of DBF
                foreach (DataColumn pCol in pTable.Columns)
                {
                    string sColName = pCol.ColumnName;
                    Type pType = pCol.DataType;

                    // Skip system columns
                    if (sColName == "ID" || sColName == "DESCRIPT" || sColName == "TAG" || sColName == "ELEVATION") continue;

                    // Property names compare without case, so a column INV_ELEV is skipped if the
                    // element has a property named Inv_Elev.
                    if (props.Any(p => p.Name.ToUpper() == sColName.ToUpper())) continue;

                    // Each remaining column is added as a field with its DBF data type.
                    pInfoTable.TableInfo.AddField(sColName, pType, null);
                }

                // Data: Keyed by Element ID
                if (pInfoTable.ElmInfos == null) pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();

                // Rows are keyed by trimmed element ID; rows with a blank ID are skipped.
                int nRow = pTable.Rows.Count;
                // Cache fields for performance
                List<CyneTra.Core.Info.FieldInfo> fields = pInfoTable.TableInfo.Fields;

                // Values are copied only for fields that exist in this DBF.
                for (int i = 0; i < nRow; ++i)
                {
                    DataRow pRow = pTable.Rows[i];
                    string sID = StringHandling.DBObj2Str(pRow["ID"]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    // An existing entry for the ID is reused, so later rows with the same ID
                    // overwrite its values field by field.
                    if (!pInfoTable.ElmInfos.ContainsKey(sID)) pInfoTable.ElmInfos[sID] = new ElementInfo();
                    if (pInfoTable.ElmInfos[sID] == null) pInfoTable.ElmInfos[sID] = new ElementInfo();

                    // ElementInfo.ElmInfo is Dictionary<string, object>
                    if (pInfoTable.ElmInfos[sID].ElmInfo == null) pInfoTable.ElmInfos[sID].ElmInfo = new Dictionary<string, object>();

                    // The loop covers all fields of the table, including any added earlier, and
                    // the column check below skips those not in this file.
                    foreach (CyneTra.Core.Info.FieldInfo pField in fields)
                    {
                        string sColName = pField.Name;
                        // Fields absent from this DBF are skipped.
                        if (!pTable.Columns.Contains(sColName)) continue;

                        object pVal = pRow[sColName];

                        // Null and DBNull values are not stored, so an existing value stays in
                        // place.
                        if (pVal == null || pVal == DBNull.Value) continue;

                        // The raw DBF value is stored without conversion.
                        pInfoTable.ElmInfos[sID].ElmInfo[sColName] = pVal;
                    }
                }
            }
        }

        /// <summary>
        /// Writes a scenario's model to its model-run folder, then records it as alternative model
        /// data in AssetService; returns false when no path is available.
        /// </summary>
        private static bool SaveScenario(ScenarioInfo pScenInfo, SWMMModelInfo pModelInfo)
        {
            // The run path is looked up by scenario name.
            string sPath = AssetService.GetInstance().GetModelRunPath(pScenInfo.Name, true);
            if (string.IsNullOrEmpty(sPath)) return false;

            // The model file is written before the service record is saved.
            pModelInfo.SaveData(sPath);

            // The result is the service's save result.
            return AssetService.GetInstance().SaveAlternativeModelData(pScenInfo, pModelInfo);
        }

        /// <summary>
        /// Update Manholes from export
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pJunctions"></param>
        private static void UpdateManholes(SWMMModelInfo pModelInfo, List<Junction> pJunctions)
        {
            // Copies hydraulic values from a scenario set's junction list onto matching junctions
            // of the scenario copy.
            if (pModelInfo == null || pJunctions == null) return;

            // IDs are matched with the default case-sensitive comparer.
            Dictionary<string, Junction> pDict = pJunctions.ToDictionary(p => p.AssetId);

            // Only junctions that exist in both lists are updated; set rows for unknown IDs are
            // ignored.
            if (pModelInfo.Junctions != null)
            {
                foreach (Junction pAsset in pModelInfo.Junctions)
                {
                    string sID = pAsset.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (!pDict.ContainsKey(sID)) continue;

                    pAsset.Elevation = pDict[sID].Elevation;
                    pAsset.DepthMax = pDict[sID].DepthMax;
                    pAsset.DepthInit = pDict[sID].DepthInit;
                    pAsset.DepthSur = pDict[sID].DepthSur;
                    pAsset.PondedArea = pDict[sID].PondedArea;

                    if (pDict[sID].Inflows != null) pAsset.Inflows = pDict[sID].Inflows;
                }
            }

            // Outfalls are also matched against the junction set by ID; only the rim elevation and
            // inflows are copied to them.
            if (pModelInfo.Outfalls != null)
            {
                foreach (Outfall pAsset in pModelInfo.Outfalls)
                {
                    string sID = pAsset.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (!pDict.ContainsKey(sID)) continue;

                    // RimElv is read from the junction object found under the same ID.
                    pAsset.RimElv = pDict[sID].RimElv;

                    // Inflows are copied only when the set element carries them.
                    if (pDict[sID].Inflows != null) pAsset.Inflows = pDict[sID].Inflows;
                }
            }
        }

        /// <summary>
        /// Update Storage nodes from export
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pStorages"></param>
        private static void UpdateStorages(SWMMModelInfo pModelInfo, List<Storage> pStorages)
        {
            // Copies storage values from a scenario set's storage list onto matching storages of
            // the scenario copy.
            if (pModelInfo == null || pStorages == null) return;

            // IDs are matched with the default case-sensitive comparer.
            Dictionary<string, Storage> pDict = pStorages.ToDictionary(p => p.AssetId);

            if (pModelInfo.Storages != null)
            {
                foreach (Storage pAsset in pModelInfo.Storages)
                {
                    string sID = pAsset.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (!pDict.ContainsKey(sID)) continue;

                    pAsset.Elevation = pDict[sID].Elevation;
                    pAsset.DepthMax = pDict[sID].DepthMax;
                    pAsset.DepthInit = pDict[sID].DepthInit;
                    pAsset.DepthSur = pDict[sID].DepthSur;
                    pAsset.EvapFactor = pDict[sID].EvapFactor;

                    // Curve, coefficients, dimensions and shape are copied as well.
                    pAsset.Acurve = pDict[sID].Acurve;
                    pAsset.A0 = pDict[sID].A0;
                    pAsset.A1 = pDict[sID].A1;
                    pAsset.A2 = pDict[sID].A2;
                    pAsset.L = pDict[sID].L;
                    pAsset.W = pDict[sID].W;
                    pAsset.Shape = pDict[sID].Shape;
                }
            }
        }

        /// <summary>
        /// Update Conduits from export
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="pConduits"></param>
        private static void UpdateConduits(SWMMModelInfo pModelInfo, List<Conduit> pConduits)
        {
            // Copies conduit values from a scenario set's conduit list onto matching conduits of
            // the scenario copy.
            if (pModelInfo == null || pConduits == null) return;

            // IDs are matched with the default case-sensitive comparer.
            Dictionary<string, Conduit> pDict = pConduits.ToDictionary(p => p.AssetId);

            if (pModelInfo.Conduits != null)
            {
                foreach (Conduit pAsset in pModelInfo.Conduits)
                {
                    string sID = pAsset.AssetId;
                    if (string.IsNullOrEmpty(sID)) continue;
                    if (!pDict.ContainsKey(sID)) continue;

                    // Offsets are copied as read, under the link-offset convention inferred for
                    // the base model.
                    pAsset.Length = pDict[sID].Length;
                    pAsset.InletOffset = pDict[sID].InletOffset;
                    pAsset.OutletOffset = pDict[sID].OutletOffset;

                    pAsset.Roughness = pDict[sID].Roughness;
                    pAsset.FlowInit = pDict[sID].FlowInit;
                    pAsset.FlowMax = pDict[sID].FlowMax;

                    pAsset.EntryLoss = pDict[sID].EntryLoss;
                    pAsset.ExitLoss = pDict[sID].ExitLoss;
                    pAsset.AvgLoss = pDict[sID].AvgLoss;

                    pAsset.Gated = pDict[sID].Gated;
                    pAsset.Seepage = pDict[sID].Seepage;

                    // The set's cross-section object is assigned, so the scenario conduit shares
                    // it with the set list.
                    pAsset.XSection = pDict[sID].XSection;
                }
            }
        }

        /// <summary>
        /// Update Active state
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <param name="sANodeFile"></param>
        /// <param name="sALinkFile"></param>
        private static void ActiveAssets(SWMMModelInfo pModelInfo, string sANodeFile, string sALinkFile)
        {
            // Active-element lists: ANODE.DBF covers nodes and subcatchments, and ALINK.DBF covers
            // links.
            HashSet<string> pNodeSet = GetActiveAsset(sANodeFile);
            HashSet<string> pLinkSet = GetActiveAsset(sALinkFile);

            // When both lists are missing or empty, no Active flag changes.
            if ((pNodeSet == null || pNodeSet.Count < 1) &&
                (pLinkSet == null || pLinkSet.Count < 1))
                return;

            // Otherwise every element is first set inactive and then made active only if listed; a
            // missing node file with a filled link file makes all nodes inactive.
            if (pModelInfo.Junctions != null)
            {
                foreach (Junction pAsset in pModelInfo.Junctions)
                {
                    // Example: ANODE lists J1 only, so junction J1 becomes active and J2 inactive.
                    pAsset.Active = false;
                    if (pNodeSet != null && pNodeSet.Contains(pAsset.AssetId))
                        pAsset.Active = true;
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                foreach (Outfall pAsset in pModelInfo.Outfalls)
                {
                    pAsset.Active = false;
                    if (pNodeSet != null && pNodeSet.Contains(pAsset.AssetId))
                        pAsset.Active = true;
                }
            }

            if (pModelInfo.Storages != null)
            {
                foreach (Storage pAsset in pModelInfo.Storages)
                {
                    pAsset.Active = false;
                    if (pNodeSet != null && pNodeSet.Contains(pAsset.AssetId))
                        pAsset.Active = true;
                }
            }

            // Subcatchments are activated from the node list, not the link list.
            if (pModelInfo.Subcatchments != null)
            {
                foreach (Subcatchment pAsset in pModelInfo.Subcatchments)
                {
                    pAsset.Active = false;
                    if (pNodeSet != null && pNodeSet.Contains(pAsset.AssetId))
                        pAsset.Active = true;
                }
            }

            // Pumps and conduits use the link list.
            if (pModelInfo.Pumps != null)
            {
                foreach (Pump pAsset in pModelInfo.Pumps)
                {
                    pAsset.Active = false;
                    if (pLinkSet != null && pLinkSet.Contains(pAsset.AssetId))
                        pAsset.Active = true;
                }
            }

            if (pModelInfo.Conduits != null)
            {
                foreach (Conduit pAsset in pModelInfo.Conduits)
                {
                    pAsset.Active = false;
                    if (pLinkSet != null && pLinkSet.Contains(pAsset.AssetId))
                        pAsset.Active = true;
                }
            }

            // Active state for orifices, weirs and outlets
            SetLinkActive(pModelInfo.Orifices, pLinkSet);
            // Weirs and outlets follow the same rule through SetLinkActive.
            SetLinkActive(pModelInfo.Weirs, pLinkSet);
            SetLinkActive(pModelInfo.Outlets, pLinkSet);

            // Active state for dividers
            if (pModelInfo.Dividers != null)
            {
                // Dividers use the node list.
                foreach (Divider pAsset in pModelInfo.Dividers)
                    pAsset.Active = pNodeSet != null && pNodeSet.Contains(pAsset.AssetId);
            }
        }

        /// <summary>
        /// Set the Active status for link assets based on the provided link set
        /// </summary>
        private static void SetLinkActive<T>(IEnumerable<T> pAssets, HashSet<string> pLinkSet) where T : class, IAsset
        {
            // Sets each link's Active flag to whether its ID is in the list; a null list makes
            // every link inactive.
            if (pAssets == null) return;
            // ID matching follows the case-sensitive set built by GetActiveAsset.
            foreach (T pAsset in pAssets)
                pAsset.Active = pLinkSet != null && pLinkSet.Contains(pAsset.AssetId);
        }

        /// <summary>
        /// Update assets from a scenario set
        /// </summary>
        private static void UpdateScenarioSet<T>(List<T> pTargetAssets, string sSetRoot, string sSetID, string sHydraulicTable, Func<string, List<T>> pReader)
    where T : class, IAsset
        {
            // Returns without change when there is no target list, no set ID or no set root
            // folder.
            if (pTargetAssets == null || string.IsNullOrEmpty(sSetID) || !Directory.Exists(sSetRoot)) return;

            // The set table is looked for at root\setID\table, for example Weir\W2\WEIRHYD.DBF.
            string sFilePath = Path.Combine(sSetRoot, sSetID, sHydraulicTable);
            if (!File.Exists(sFilePath)) return;

            // The reader is one of the element readers above; a null result leaves the target list
            // unchanged.
            List<T> pScenarioAssets = pReader(sFilePath);
            if (pScenarioAssets == null) return;

            // Targets are matched by ID without case.
            Dictionary<string, T> pDict = GetAssetDictionary(pTargetAssets);

            // Identity, activation, geometry, topology, output, inflow, infiltration and LID usage
            // members keep their base values.
            // Every other readable and writable property is copied from the set, including ones
            // the reader leaves at their default values.
            HashSet<string> pIgnoredProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "AssetId", "Active", "X", "Y", "Points", "FromNodeId", "ToNodeId",
        "Description", "Tag", "NetworkIndex", "Output", "Summary",
        "Inflows", "Infiltration", "LIDUsage"
    };

            // The property list comes from the static type T, so public readable and writable
            // properties of T are included unless named in the ignore list.
            IEnumerable<PropertyInfo> pPropertiesToCopy = typeof(T).GetProperties()
                .Where(p => p.CanRead && p.CanWrite && !pIgnoredProperties.Contains(p.Name));

            // Set elements with IDs not in the scenario copy are ignored; no elements are added.
            foreach (T pAsset in pScenarioAssets)
            {
                // Unmatched IDs are skipped.
                if (!pDict.TryGetValue(pAsset.AssetId, out T pTarget)) continue;

                foreach (PropertyInfo pProp in pPropertiesToCopy)
                {
                    // Values are assigned as returned by the getter, so reference-type properties
                    // end up shared between the set list and the target.
                    pProp.SetValue(pTarget, pProp.GetValue(pAsset));
                }
            }
        }


        /// <summary>
        /// Import SWMM scenarios from the InfoSWMM project
        /// </summary>
        /// <param name="pScenarioList"></param>
        /// <param name="pModelInfo"></param>
        /// <param name="sPath"></param>
        private static void ImportScenario(List<ScenarioInfo> pScenarioList, SWMMModelInfo pModelInfo, string sPath)
        {
            // Scenarios come from SCENARIO.DBF; without it, or with no rows, the scenario list is
            // left unchanged.
            string sFile = Path.Combine(sPath, "SCENARIO.DBF");
            if (!File.Exists(sFile)) return;

            string sMessage = "";
            DataTable pTable = DBFUtl.ReadDbf(sFile, ref sMessage);
            if (pTable == null) return;

            // An empty table means there are no scenarios to import.
            if (pTable.Rows == null || pTable.Rows.Count < 1) return;

            // The active scenario ID is read from Project.ini, using the older key as a fallback.
            string sIni = Path.Combine(sPath, "Project.ini");
            string sActiveID = "";
            if (File.Exists(sIni))
            {
                // Without Project.ini, sActiveID stays empty, no row matches it, and every
                // scenario, Base included, goes through the set overrides and reads active lists
                // from its own Scenario folder.
                sActiveID = IOUtl.GetIniValue(sIni, "Scenario", "Active Model Scenario ID");
                if (string.IsNullOrEmpty(sActiveID)) sActiveID = IOUtl.GetIniValue(sIni, "Scenario", "Active Scenario ID");
                // The base scenario is stored as Base, so the active ID is renamed the same way
                // for the comparisons below.
                if (sActiveID == "BASE")
                    sActiveID = "Base";
            }

            // The base model is serialized once before the loop, so each scenario starts from the
            // same base and not from an earlier scenario's changes.
            string sJson = Newtonsoft.Json.JsonConvert.SerializeObject(pModelInfo, Newtonsoft.Json.Formatting.None);

            string sJuntionPath = Path.Combine(sPath, "Junction");
            string sDividerPath = Path.Combine(sPath, "Divider");
            string sOutfallPath = Path.Combine(sPath, "Outfall");
            string sStoragePath = Path.Combine(sPath, "Storage");
            string sConduitPath = Path.Combine(sPath, "Conduit");
            string sPumpPath = Path.Combine(sPath, "Pump");
            string sOrificePath = Path.Combine(sPath, "Orifice");
            string sWeirPath = Path.Combine(sPath, "Weir");
            string sOutletPath = Path.Combine(sPath, "Outlet");
            // Some set folders have two possible names; the first name is used if it exists,
            // otherwise the second.
            string sSubcatPath = Directory.Exists(Path.Combine(sPath, "Subcatchment")) ? Path.Combine(sPath, "Subcatchment") : Path.Combine(sPath, "Subcatch");
            string sTimeSeriesPath = Path.Combine(sPath, "TimeSeries");
            string sRainGagePath = Path.Combine(sPath, "Raingage");
            string sSnowPackPath = Directory.Exists(Path.Combine(sPath, "Snowpack")) ? Path.Combine(sPath, "Snowpack") : Path.Combine(sPath, "SnowPack");
            string sLIDControlPath = Directory.Exists(Path.Combine(sPath, "LIDControl")) ? Path.Combine(sPath, "LIDControl") : Path.Combine(sPath, "LID");
            string sLIDUsagePath = Directory.Exists(Path.Combine(sPath, "SubLID")) ? Path.Combine(sPath, "SubLID") : Path.Combine(sPath, "LIDUsage");
            string sInfilPath = Directory.Exists(Path.Combine(sPath, "Infiltration")) ? Path.Combine(sPath, "Infiltration") : Path.Combine(sPath, "Infiltra");

            // Each row produces one saved scenario model.
            int nRow = pTable.Rows.Count;
            for (int i = 0; i < nRow; ++i)
            {
                DataRow pRow = pTable.Rows[i];
                string sID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;

                string sParentID = StringHandling.DBObj2Str(pRow["PARENT"]);
                // Rows other than BASE with no parent are skipped.
                if ((sID.ToUpper() != "BASE") && (string.IsNullOrEmpty(sParentID))) continue;

                string sComment = StringHandling.DBObj2Str(pRow["DESCRIPT"]);
                // The base scenario is named Base and its description cleared.
                if (sID.ToUpper() == "BASE")
                {
                    sID = "Base";
                    sComment = "";
                }

                // Parent BASE is renamed to Base to match the scenario name.
                if (sParentID.ToUpper() == "BASE") sParentID = "Base";

                // An existing scenario is matched by upper-cased name and reused; otherwise a new
                // one is appended to the list.
                ScenarioInfo pScenInfo = pScenarioList.FirstOrDefault(p => p.Name.ToUpper() == sID.ToUpper());
                if (pScenInfo == null)
                {
                    pScenInfo = new ScenarioInfo();
                    pScenarioList.Add(pScenInfo);
                }

                // Name, parent and comment are overwritten on reused scenarios too.
                pScenInfo.Name = sID;
                pScenInfo.Parenent = sParentID;
                pScenInfo.Comment = sComment;

                // Deep copy the base model for this scenario
                SWMMModelInfo pModelInfoCopy = Newtonsoft.Json.JsonConvert.DeserializeObject<SWMMModelInfo>(sJson);
                // Deserializing gives an independent copy, so changes below do not touch the base
                // model or other scenarios.
                if (pModelInfoCopy == null) continue;

                // The active scenario keeps the base tables as they are; every other scenario
                // applies its set overrides.
                if (sID != sActiveID)
                {
                    string sJunctionSetID = StringHandling.DBObj2Str(pRow["JCT_SET"]);
                    string sDividerSetID = StringHandling.DBObj2Str(pRow["DIV_SET"]);
                    string sOutfalSetID = StringHandling.DBObj2Str(pRow["OFALL_SET"]);
                    string sStorageSetID = StringHandling.DBObj2Str(pRow["STOR_SET"]);
                    string sConduitSetID = StringHandling.DBObj2Str(pRow["CDU_SET"]);
                    string sPumpSetID = StringHandling.DBObj2Str(pRow["PUMP_SET"]);
                    string sOrifSetID = StringHandling.DBObj2Str(pRow["ORI_SET"]);
                    string sWeirSetID = StringHandling.DBObj2Str(pRow["WEIR_SET"]);
                    string sOletSetID = StringHandling.DBObj2Str(pRow["OLET_SET"]);
                    string sSubcatSetID = StringHandling.DBObj2Str(pRow["SUBCAT_SET"]);
                    string sTsSetID = StringHandling.DBObj2Str(pRow["TS_SET"]);
                    string sRgSetID = StringHandling.DBObj2Str(pRow["RGAGE_SET"]);
                    string sSnowSetID = StringHandling.DBObj2Str(pRow["SNOW_SET"]);
                    string sLIDSetID = StringHandling.DBObj2Str(pRow["LID_SET"]);
                    string sSubLIDSetID = StringHandling.DBObj2Str(pRow["SUBLID_SET"]);
                    string sInfilSetID = StringHandling.DBObj2Str(pRow["INFIL_SET"]);
                    string sOptSetID = StringHandling.DBObj2Str(pRow["OPTION_SET"]);

                    // A scenario whose option set is not BASE reads that option row into its copy.
                    // This comes before infiltration below, which reads soil parameters for the
                    // copy's infiltration model.
                    if (sOptSetID != "BASE") ReadRunOptions(pModelInfoCopy, sPath, sOptSetID);

                    string sSetPath = "";

                    // Scenario-set overrides for standard nodes
                    if (!string.IsNullOrEmpty(sJunctionSetID) && Directory.Exists(sJuntionPath))
                    {
                        // The set folder is named by the set ID under the element folder, for
                        // example Junction\J1\JCTHYD.DBF.
                        sSetPath = Path.Combine(sJuntionPath, sJunctionSetID);
                        string sFile1 = Path.Combine(sSetPath, "JCTHYD.DBF");
                        if (File.Exists(sFile1))
                        {
                            List<Junction> pAssetsFromSet = GetJunctions(sFile1);
                            // Junction sets update existing junctions only, through
                            // UpdateManholes.
                            UpdateManholes(pModelInfoCopy, pAssetsFromSet);
                        }
                    }

                    if (!string.IsNullOrEmpty(sStorageSetID) && Directory.Exists(sStoragePath))
                    {
                        sSetPath = Path.Combine(sStoragePath, sStorageSetID);
                        string sFile1 = Path.Combine(sSetPath, "STORHYD.DBF");
                        if (File.Exists(sFile1))
                        {
                            List<Storage> pAssetsFromSet = GetStorages(sFile1);
                            UpdateStorages(pModelInfoCopy, pAssetsFromSet);
                        }
                    }

                    // Scenario-set overrides for the remaining element types
                    UpdateScenarioSet(pModelInfoCopy.Dividers, sDividerPath, sDividerSetID, "DIVHYD.DBF", GetDividers);
                    // The pump reader is wrapped in a lambda so it receives the scenario copy.
                    UpdateScenarioSet(pModelInfoCopy.Outfalls, sOutfallPath, sOutfalSetID, "OFALLHYD.DBF", GetOutfalls);
                    UpdateScenarioSet(pModelInfoCopy.Pumps, sPumpPath, sPumpSetID, "PUMPHYD.DBF", p => GetPumps(p, pModelInfoCopy));
                    UpdateScenarioSet(pModelInfoCopy.Orifices, sOrificePath, sOrifSetID, "ORIFHYD.DBF", GetOrifices);
                    UpdateScenarioSet(pModelInfoCopy.Weirs, sWeirPath, sWeirSetID, "WEIRHYD.DBF", GetWeirs);
                    UpdateScenarioSet(pModelInfoCopy.Outlets, sOutletPath, sOletSetID, "OLETHYD.DBF", GetOutlets);
                    UpdateScenarioSet(pModelInfoCopy.Subcatchments, sSubcatPath, sSubcatSetID, "SUBHYD.DBF", GetSubcatchments);

                    // A time series set replaces the copy's whole series list with the one read
                    // from the set folder.
                    if (!string.IsNullOrEmpty(sTsSetID) && Directory.Exists(sTimeSeriesPath))
                    {
                        string sFullPath = Path.Combine(sTimeSeriesPath, sTsSetID);
                        if (Directory.Exists(sFullPath)) pModelInfoCopy.TimeSeries = GetTimeSeries(sFullPath);
                    }

                    // Rain gages are read after the time series so a blank interval is derived
                    // from the scenario's series.
                    if (!string.IsNullOrEmpty(sRgSetID) && Directory.Exists(sRainGagePath))
                    {
                        string sFile1 = Path.Combine(sRainGagePath, sRgSetID, "RAINGAGE.DBF");
                        // A set's gage list replaces the copy's list.
                        if (File.Exists(sFile1)) pModelInfoCopy.Raingages = GetRaingages(sFile1, pModelInfoCopy.TimeSeries);
                    }

                    if (!string.IsNullOrEmpty(sSnowSetID) && Directory.Exists(sSnowPackPath))
                    {
                        string sFile1 = Path.Combine(sSnowPackPath, sSnowSetID, "SNOWPACK.DBF");
                        if (File.Exists(sFile1)) pModelInfoCopy.SnowPacks = GetSnowpacks(sFile1);
                    }

                    // A set's LID control list replaces the copy's list.
                    if (!string.IsNullOrEmpty(sLIDSetID) && Directory.Exists(sLIDControlPath))
                    {
                        string sFile1 = Path.Combine(sLIDControlPath, sLIDSetID, "LIDCTRL.DBF");
                        if (File.Exists(sFile1)) pModelInfoCopy.LIDControls = GetLIDControls(sFile1);
                    }

                    // ReadLIDUsages clears all usage first, so a set file replaces usage instead
                    // of adding to it.
                    if (!string.IsNullOrEmpty(sSubLIDSetID) && Directory.Exists(sLIDUsagePath))
                    {
                        string sFile1 = Path.Combine(sLIDUsagePath, sSubLIDSetID, "SUBLID.DBF");
                        if (File.Exists(sFile1)) ReadLIDUsages(pModelInfoCopy, sFile1);
                    }

                    // Scenario infiltration reads the soil table from the main database folder and
                    // the split from the set folder.
                    if (!string.IsNullOrEmpty(sInfilSetID) && Directory.Exists(sInfilPath))
                    {
                        string sInfilFile = Path.Combine(sInfilPath, sInfilSetID, "INFILTRA.DBF");
                        string sSoilFile = Path.Combine(sPath, "SOIL.DBF");
                        if (File.Exists(sInfilFile) && File.Exists(sSoilFile))
                        {
                            // Soil parameters use the copy's infiltration model, which may differ
                            // from the base after the option set above.
                            Dictionary<string, Infiltration> pSoils = GetSoilInfiltrations(sSoilFile, pModelInfoCopy.OptionSimulation.OptionGeneral.InfilModel);
                            if (pSoils != null) ReadInfiltrations(pModelInfoCopy, sInfilFile, pSoils);
                        }
                    }

                    // Conduit overrides are applied last.
                    if (!string.IsNullOrEmpty(sConduitSetID) && Directory.Exists(sConduitPath))
                    {
                        sSetPath = Path.Combine(sConduitPath, sConduitSetID);
                        string sFile1 = Path.Combine(sSetPath, "CONHYD.DBF");
                        if (File.Exists(sFile1))
                        {
                            List<Conduit> pAssetsFromSet = GetConduits(sFile1);
                            UpdateConduits(pModelInfoCopy, pAssetsFromSet);
                        }
                    }
                }

                // Add active state from scenario setup
                string sANodeFile = "";
                // The active scenario uses the top-level active files; other scenarios use
                // Scenario\<ID>\ANODE.DBF and ALINK.DBF.
                string sALinkFile = "";
                // Non-active scenarios read their active lists from their own folder.
                if (sID != sActiveID)
                {
                    string sScenarioPath = Path.Combine(sPath, "Scenario");
                    sScenarioPath = Path.Combine(sScenarioPath, sID);
                    sANodeFile = Path.Combine(sScenarioPath, "ANODE.DBF");
                    sALinkFile = Path.Combine(sScenarioPath, "ALINK.DBF");
                }
                else
                {
                    // The active scenario reads the lists from the database folder itself.
                    sANodeFile = Path.Combine(sPath, "ANODE.DBF");
                    sALinkFile = Path.Combine(sPath, "ALINK.DBF");
                }
                if (!string.IsNullOrEmpty(sANodeFile) && !string.IsNullOrEmpty(sALinkFile))
                {
                    // Active flags are applied after all overrides, just before the copy is saved.
                    ActiveAssets(pModelInfoCopy, sANodeFile, sALinkFile);
                }

                // Save Scenario
                SaveScenario(pScenInfo, pModelInfoCopy);

                // The registry's active scenario is set to the one named in Project.ini.
                if (sID == sActiveID)
                    AssetService.GetInstance().AssetRegInfo.ActiveScenario = sID;
            }
        }

    }
}
