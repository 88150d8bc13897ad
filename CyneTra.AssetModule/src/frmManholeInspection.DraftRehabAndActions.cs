/*
 * Turns manhole inspection conditions into draft rehab results and also handles the form's grid,
 * saving, asset-update and heat-map actions. The draft rehab helpers copy results and normalise
 * their comma-separated ID and code lists. They merge results whose spans overlap within a combine
 * distance and recompute each merged cost from a cost record resolved through the matching
 * inspection. SaveDraftRehabResultsToJson builds the results and writes them as JSON under the
 * asset data folder. The event handlers share m_pInspectionInfo, the m_bDirty flag, m_bReadOnly
 * and gridMaster. A delete only marks the form dirty, and the data is written to the database only
 * by Save or by a Yes when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using CyneTra.Core.Survey;
using CyneTra.Core.Info;
using CyneTra.Application;

using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;

using System.Reflection;

using ArcGIS.Core.Data;
using CyneTra.ArcGISNative;
using System.IO;

using DevExpress.XtraGrid.Views.Base;

using Newtonsoft.Json;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Rehab;


namespace CyneTra.AssetModule
{
    public partial class frmManholeInspection : Form
    {
        /// <summary>
        /// Collects the component IDs that a single condition covers, as one comma-separated
        /// string. When Continuous starts with "F" (case-insensitive), the component of the
        /// condition returned by GetStartContinuous is added first, then the condition's own
        /// component. For example, a start component "C1" and an own component "c1" give "C1",
        /// because Distinct keeps the first spelling and the original order. A null condition gives
        /// an empty string.
        /// </summary>
        private static string GetIndividualDraftRehabComponentIds(ManholeInspection pInspection, ManholeCondition pCondition)
        {
            if (pCondition == null) return string.Empty;

            List<string> pIds = new();
            if (!string.IsNullOrWhiteSpace(pCondition.Continuous) &&
                pCondition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                var pStart = GetStartContinuous(pInspection, pCondition);
                if (!string.IsNullOrWhiteSpace(pStart?.MH_Component_ID))
                    pIds.Add(pStart.MH_Component_ID);
            }

            if (!string.IsNullOrWhiteSpace(pCondition.MH_Component_ID))
                pIds.Add(pCondition.MH_Component_ID);

            return string.Join(",", pIds.Where(item => !string.IsNullOrWhiteSpace(item))
                .Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds a new result object instead of returning the same instance, so that later merges
        /// change the copy and not the source result. The ID and code lists are normalised on the
        /// way: numbers are sorted and deduplicated, and the record's own InspectionID is added to
        /// InspectionIDs when it is positive.
        /// </summary>
        private static DraftRehabResult CopyDraftRehabResult(DraftRehabResult pResult)
        {
            if (pResult == null) return null;

            return new DraftRehabResult
            {
                AssetID = pResult.AssetID,
                InspectionName = pResult.InspectionName,
                InspectionID = pResult.InspectionID,
                InspectionIDs = NormalizeCsvNumbers(pResult.InspectionIDs, pResult.InspectionID),
                ConditionIDs = NormalizeCsvNumbers(pResult.ConditionIDs, 0),
                ComponentIDs = NormalizeCsvText(pResult.ComponentIDs),
                Distance = pResult.Distance,
                Length = pResult.Length,
                Code = NormalizeCsvText(pResult.Code),
                DraftRehabMethod = pResult.DraftRehabMethod,
                Cost = pResult.Cost,
                isConnection = pResult.isConnection
            };
        }

        /// <summary>
        /// Two results may merge only when they have the same asset and the same rehab method, both
        /// compared case-insensitively. Their spans [Distance, Distance+Length] must also overlap
        /// or lie within rCombineDistance of each other, and a negative length counts as zero. For
        /// example, existing [10,15] and candidate [17,19] with a combine distance of 3 merge,
        /// because 17 &lt;= 18 and 19 &gt;= 7. With a combine distance of 1 they do not merge.
        /// </summary>
        private static bool CanMergeDraftRehabResults(DraftRehabResult pExisting, DraftRehabResult pCandidate,
            double rCombineDistance)
        {
            if (pExisting == null || pCandidate == null) return false;
            if (!string.Equals(pExisting.AssetID, pCandidate.AssetID, StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(pExisting.DraftRehabMethod, pCandidate.DraftRehabMethod, StringComparison.OrdinalIgnoreCase)) return false;

            double rStart1 = pExisting.Distance;
            double rEnd1 = pExisting.Distance + Math.Max(0, pExisting.Length);
            double rStart2 = pCandidate.Distance;
            double rEnd2 = pCandidate.Distance + Math.Max(0, pCandidate.Length);

            return rStart2 <= rEnd1 + rCombineDistance && rEnd2 >= rStart1 - rCombineDistance;
        }

        /// <summary>
        /// Widens pMerged in place to cover both spans and unions their ID, component and code
        /// lists. It then reprices the merged span, so the caller must pass the cost record that
        /// applies to pMerged's method.
        /// </summary>
        private void MergeDraftRehabResult(DraftRehabResult pMerged, DraftRehabResult pCandidate,
            RehabCost pCostRec, List<ManholeInspection> pManholeInspections, RehabCostOption rehabCostOption)
        {
            if (pMerged == null || pCandidate == null) return;

            // For example, [10,15] merged with [17,19] becomes Distance 10 and Length 9, which
            // also covers the gap between the two spans.
            double rMergedStart = Math.Min(pMerged.Distance, pCandidate.Distance);
            double rMergedEnd = Math.Max(pMerged.Distance + Math.Max(0, pMerged.Length),
                pCandidate.Distance + Math.Max(0, pCandidate.Length));

            pMerged.Distance = rMergedStart;
            pMerged.Length = Math.Max(0, rMergedEnd - rMergedStart);
            // The primary InspectionID becomes the smallest positive ID in the merged list,
            // because MergeCsvNumbers returns the IDs sorted in ascending order.
            pMerged.InspectionID = GetFirstCsvNumber(MergeCsvNumbers(pMerged.InspectionIDs, pCandidate.InspectionIDs,
                pCandidate.InspectionID));
            pMerged.InspectionIDs = MergeCsvNumbers(pMerged.InspectionIDs, pCandidate.InspectionIDs, pCandidate.InspectionID);
            pMerged.ConditionIDs = MergeCsvNumbers(pMerged.ConditionIDs, pCandidate.ConditionIDs, 0);
            pMerged.ComponentIDs = MergeCsvText(pMerged.ComponentIDs, pCandidate.ComponentIDs);
            pMerged.Code = MergeCsvText(pMerged.Code, pCandidate.Code);
            // The merged result counts as a connection if either input was one.
            pMerged.isConnection = pMerged.isConnection == 1 || pCandidate.isConnection == 1 ? 1 : 0;
            UpdateMergedDraftRehabCost(pMerged, pCostRec, pManholeInspections, rehabCostOption);
        }

        /// <summary>
        /// Looks up the cost record for the result's rehab method, using the wall material and
        /// diameter of the inspection that ResolveDraftRehabInspection picks for the result. A
        /// result with no method gets no record, and UpdateMergedDraftRehabCost then leaves its
        /// cost as it was.
        /// </summary>
        private RehabCost GetDraftRehabResultCostRec(DraftRehabResult pResult,
            List<ManholeInspection> pManholeInspections, List<RehabCost> pRehabCosts)
        {
            if (pResult == null || string.IsNullOrWhiteSpace(pResult.DraftRehabMethod)) return null;

            var pInspection = ResolveDraftRehabInspection(pResult, pManholeInspections);
            return AssetModule.GetRehabCostRec(pResult.DraftRehabMethod, pInspection?.Wall_Material,
                GetManholeDraftRehabDiameter(pInspection), 0, pRehabCosts);
        }

        /// <summary>
        /// Picks an inspection for the result in this order: first by InspectionID, then by asset
        /// ID (case-insensitive), then the first non-null inspection. A null list gives null. A
        /// null result goes straight to the last fallback.
        /// </summary>
        private static ManholeInspection ResolveDraftRehabInspection(DraftRehabResult pResult,
            List<ManholeInspection> pManholeInspections)
        {
            if (pResult == null)
                return pManholeInspections?.FirstOrDefault(p => p != null);

            return pManholeInspections?.FirstOrDefault(p => p != null && p.InspectionID == pResult.InspectionID) ??
                pManholeInspections?.FirstOrDefault(p => p != null &&
                    string.Equals(p.AssetId, pResult.AssetID, StringComparison.OrdinalIgnoreCase)) ??
                pManholeInspections?.FirstOrDefault(p => p != null);
        }

        private void UpdateMergedDraftRehabCost(DraftRehabResult pResult, RehabCost pCostRec,
            List<ManholeInspection> pManholeInspections, RehabCostOption rehabCostOption)
        {
            if (pResult == null || pCostRec == null) return;

            var pInspection = ResolveDraftRehabInspection(pResult, pManholeInspections);
            // When the cost record has a positive CombineDistance, the cost is asked for with an
            // empty material and a zero diameter. Otherwise the resolved inspection's wall
            // material and diameter are passed. In both cases the merged Length is the quantity
            // that gets priced.
            var sMaterial = pCostRec.CombineDistance > 0 ? string.Empty : pInspection?.Wall_Material;
            double rDiameter = pCostRec.CombineDistance > 0 ? 0 : GetManholeDraftRehabDiameter(pInspection);
            pResult.Cost = AssetModule.GetRehabCost(pCostRec, sMaterial, rDiameter, pResult.Length, 0, rehabCostOption);
        }

        /// <summary>
        /// Keeps a result inside [0, rManholeLength]. For example, with a manhole length of 8,
        /// Distance 6 and Length 5 become Distance 6 and Length 2, and Distance 10 becomes Distance
        /// 8 and Length 0. When the manhole length is zero or less, only negative distances and
        /// lengths are raised to zero.
        /// </summary>
        private static void ClampDraftRehabResultToManholeLength(DraftRehabResult pResult, double rManholeLength)
        {
            if (pResult == null) return;

            double rStart = Math.Max(0, pResult.Distance);
            double rEnd = rStart + Math.Max(0, pResult.Length);
            if (rManholeLength > 0)
            {
                rStart = Math.Min(rStart, rManholeLength);
                rEnd = Math.Min(Math.Max(rStart, rEnd), rManholeLength);
            }

            pResult.Distance = rStart;
            pResult.Length = Math.Max(0, rEnd - rStart);
        }

        private static string NormalizeCsvNumbers(string sValues, long nFallbackValue)
        {
            return MergeCsvNumbers(string.Empty, sValues, nFallbackValue);
        }

        /// <summary>
        /// Unions two comma-separated lists of positive whole numbers plus an optional fallback.
        /// The numbers come back sorted in ascending order and without duplicates. For example, "3,
        /// 1,x,-2" and "1" with fallback 5 give "1,3,5". The fallback is ignored when it is 0 or
        /// less.
        /// </summary>
        private static string MergeCsvNumbers(string sValues1, string sValues2, long nFallbackValue)
        {
            var pValues = new SortedSet<long>();
            AddCsvNumbers(pValues, sValues1);
            AddCsvNumbers(pValues, sValues2);
            if (nFallbackValue > 0) pValues.Add(nFallbackValue);
            return string.Join(",", pValues);
        }

        private static void AddCsvNumbers(SortedSet<long> pValues, string sValues)
        {
            if (pValues == null || string.IsNullOrWhiteSpace(sValues)) return;

            foreach (var sValue in sValues.Split(','))
            {
                // Entries that are blank, non-numeric, zero or negative are dropped without any
                // error.
                if (long.TryParse(sValue.Trim(), out long nValue) && nValue > 0)
                    pValues.Add(nValue);
            }
        }

        /// <summary>
        /// Returns the first positive number in the order it is written, or 0 when there is none.
        /// MergeDraftRehabResult feeds it a sorted list, so there the result is the smallest ID.
        /// </summary>
        private static long GetFirstCsvNumber(string sValues)
        {
            if (string.IsNullOrWhiteSpace(sValues)) return 0;

            foreach (var sValue in sValues.Split(','))
            {
                if (long.TryParse(sValue.Trim(), out long nValue) && nValue > 0)
                    return nValue;
            }

            return 0;
        }

        private static string NormalizeCsvText(string sValues)
        {
            return MergeCsvText(string.Empty, sValues);
        }

        /// <summary>
        /// Unions two comma-separated text lists, trimmed and deduplicated case-insensitively, and
        /// sorted by ordinal case-insensitive order. When spellings differ only in case, the first
        /// one seen is kept. For example, "b,A" and "a" give "A,b".
        /// </summary>
        private static string MergeCsvText(string sValues1, string sValues2)
        {
            var pValues = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            AddCsvText(pValues, sValues1);
            AddCsvText(pValues, sValues2);
            return string.Join(",", pValues);
        }

        private static void AddCsvText(SortedSet<string> pValues, string sValues)
        {
            if (pValues == null || string.IsNullOrWhiteSpace(sValues)) return;

            foreach (var sValue in sValues.Split(','))
            {
                string sTrimmed = sValue.Trim();
                if (!string.IsNullOrWhiteSpace(sTrimmed))
                    pValues.Add(sTrimmed);
            }
        }

        /// <summary>
        /// Builds the draft rehab results for the named inspection set and writes them as compact
        /// JSON, replacing any file already there. It returns false for a blank name or when no
        /// path can be formed. Any exception, including one from the build step, is shown as an
        /// error message and also gives false.
        /// </summary>
        private bool SaveDraftRehabResultsToJson(string sInspName, List<ManholeInspection> pInspections,
            List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sInspName)) return false;

                // The cost method comes from the asset registry settings and is cast straight to
                // RehabCostOption, so its stored number must match a member of that enum.
                var rehabCostOption = (RehabCostOption)AssetService.GetInstance().AssetRegInfo.DefaultRehabCostMethod;
                var pDraftRehabResults = BuildDraftRehabResults(sInspName, pInspections, pDefectCodes, pRehabCosts,
                    rehabCostOption);

                var sJsonFilePath = GetDraftRehabJsonFilePath(sInspName);
                if (string.IsNullOrWhiteSpace(sJsonFilePath)) return false;

                var sJson = JsonConvert.SerializeObject(pDraftRehabResults, Formatting.None);
                File.WriteAllText(sJsonFilePath, sJson);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save manhole draft rehab data. " + ex.Message, 
                    CyneTra.Core.Common.MessageCategory.ERROR);
                return false;
            }
        }

        /// <summary>
        /// Forms the path &lt;asset data path&gt;\DraftRehab\&lt;inspection name&gt;.json and
        /// creates the DraftRehab folder when it is missing. It returns an empty string when the
        /// name or the data path is blank. The inspection name becomes the file name without any
        /// change.
        /// </summary>
        private static string GetDraftRehabJsonFilePath(string sInspName)
        {
            if (string.IsNullOrWhiteSpace(sInspName)) return string.Empty;

            string sPath = AssetService.GetInstance().GetAssetDataPath(0);
            if (string.IsNullOrWhiteSpace(sPath)) return string.Empty;

            string sDraftRehabPath = Path.Combine(sPath, "DraftRehab");
            if (!Directory.Exists(sDraftRehabPath))
                Directory.CreateDirectory(sDraftRehabPath);

            return Path.Combine(sDraftRehabPath, sInspName + ".json");
        }

        /// <summary>
        /// Joins the highest score, its count, the second score and its count into one code. A
        /// count above 9 is written as a single letter starting at 'A' for 10. For example, 5 with
        /// count 12 and 4 with count 3 give "5C43". The letter scheme runs out after 'Z' (count
        /// 35).
        /// </summary>
        private string GetQuickScore(double nHighestScore, int nHighestCount, double n2ndScore, int n2ndCount)
        {
            string sScore = "";

            sScore = nHighestScore.ToString();

            if (nHighestCount > 9)
                sScore += Convert.ToChar(65 + nHighestCount - 10).ToString();
            else
                sScore += nHighestCount.ToString();

            sScore += n2ndScore.ToString();

            if (n2ndCount > 9)
                sScore += Convert.ToChar(65 + n2ndCount - 10).ToString();
            else
                sScore += n2ndCount.ToString();

            return sScore;
        }

        /// <summary>
        /// Selects the focused inspection's manhole on the map by its asset ID and shows an error
        /// when that ID is empty.
        /// </summary>
        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null)
                return;
            ManholeInspection insp = gridMaster.GetFocusedRow() as ManholeInspection;

            if (insp == null)
                return;

            if (string.IsNullOrEmpty(insp.AssetId))
            {
                ServiceModule.ShowMsg("Manhole ID is empty.", CyneTra.Core.Common.MessageCategory.ERROR);
                return;
            }

            var pFeature = await AssetModule.SelectAssetByID(0, insp.AssetId);
        }

        /// <summary>
        /// Validate commits any pending control edit first, so that m_bDirty reflects it. Yes saves
        /// everything and sets m_bOK. No closes without saving. Cancel sets e.Cancel so the form
        /// stays open.
        /// </summary>
        private void frmInspection_FormClosing(object sender, FormClosingEventArgs e)
        {
            Validate();
            if (!m_bDirty)
                return;

            DialogResult msgRes = MessageBox.Show("Do you want to save inspection data to DB?", "Inspection",
                                      MessageBoxButtons.YesNoCancel);
            if (msgRes == DialogResult.Yes)
            {
                AssetService.GetInstance().SaveManholeInspectionInfoToDB(m_pInspectionInfo);
                m_bOK = true;
            }
            else if (msgRes == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Saves the whole inspection set at once, then clears the dirty flag and disables Save
        /// until the next change.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            Validate();
            if (!m_bDirty)
                return;

            AssetService.GetInstance().SaveManholeInspectionInfoToDB(m_pInspectionInfo);
            m_bDirty = false;
            btnSave.Enabled = false;
        }

        /// <summary>
        /// With several rows selected, the rows are removed through the grid. Otherwise only the
        /// focused inspection is removed from m_pInspectionInfo.Inspections and the grid is
        /// refreshed. Both paths only mark the form dirty, and the database is not touched until a
        /// save.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridMaster.SelectedRowsCount > 1)
            {
                DialogResult msgRes = MessageBox.Show("Do you want to delete selected inspections and their defect records?", "Inspection",
                                          MessageBoxButtons.YesNoCancel);
                if (msgRes != DialogResult.Yes)
                    return;

                gridMaster.DeleteSelectedRows();
            }
            else
            {
                if (gridMaster.GetFocusedRow() == null)
                    return;
                ManholeInspection insp = gridMaster.GetFocusedRow() as ManholeInspection;
                if (insp == null)
                    return;

                DialogResult msgRes = MessageBox.Show("Do you want to delete Inspection " + insp.InspectionID.ToString() + " and its defect records?",
                                          "Inspection", MessageBoxButtons.YesNoCancel);
                if (msgRes != DialogResult.Yes)
                    return;

                m_pInspectionInfo.Inspections.Remove(insp);
                gridMaster.RefreshData();
            }

            m_bDirty = true;
            btnSave.Enabled = true;
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            frmInspectionOptions dlg = new frmInspectionOptions();
            // The options dialog is shown only when Init accepts the current registry settings.
            if(dlg.Init(AssetService.GetInstance().AssetRegInfo))
            {
                dlg.ShowDialog(this);
            }
        }

        private void mnuAssetUpdateHistory_Click(object sender, EventArgs e)
        {
            try
            {
                // In read-only mode no revert callback is given to the history dialog. Otherwise
                // the callback reverts the latest update for the chosen ID through the same
                // history store.
                var store = new InspectionAssetUpdateHistory(AssetService.GetInstance().GetAssetDataPath(false));
                using var dialog = new frmInspectionAssetUpdateHistory(store,
                    m_bReadOnly ? null : id => InspectionAssetUpdateWorkflow.RevertLatestAsync(store, id));
                dialog.ShowDialog(this);
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not open update history: " + ex.Message,
                    CyneTra.Core.Common.MessageCategory.ERROR);
            }
        }

        private async void mnuUpdateAssetData_Click(object sender, EventArgs e)
        {
            // Does nothing when there are no inspections or the form is read-only.
            if (!(m_pInspectionInfo?.Inspections != null) ||
                m_pInspectionInfo.Inspections.Count == 0 || m_bReadOnly)
                return;
            // Commits any cell edit still in progress, so that the update dialog sees the current
            // grid values.
            gridMaster.CloseEditor();
            gridMaster.UpdateCurrentRow();
            LayerMappingInfo mapping = CyneTra.Application.AssetService.GetInstance().AssetRegInfo?.GetJunctionLayerMappingInfo();
            FeatureLayer layer = AssetModule.GetJunctionLayer();
            if (!(mapping != null && layer != null) || string.IsNullOrWhiteSpace(mapping.IDField))
            {
                CyneTra.Application.ServiceModule.ShowMsg("A manhole asset layer and its asset ID field must be configured first.",
                    CyneTra.Core.Common.MessageCategory.ERROR);
                return;
            }
            // The menu item stays disabled while the workflow runs, so a second click cannot start
            // another run. The finally block turns it back on after errors and early returns as
            // well.
            mnuUpdateAssetData.Enabled = false;
            try
            {
                var workflow = new InspectionAssetUpdateWorkflow(layer, mapping, m_pInspectionInfo.Name, InspectionAssetSource.Manhole);
                var fields = await workflow.GetFieldsAsync();
                if (fields.Count == 0)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("The manhole asset layer has no writable fields available for inspection updates.",
                        CyneTra.Core.Common.MessageCategory.ERROR);
                    return;
                }
                // The selection combines fully selected rows with the rows of selected cells.
                // Negative handles, which DevExpress uses for group rows, are left out, and each
                // inspection is counted once.
                var handles = gridMaster.GetSelectedRows().Concat(gridMaster.GetSelectedCells().Select(c => c.RowHandle)).Distinct();
                var selected = handles.Where(h => h >= 0).Select(h => gridMaster.GetRow(h)).OfType<ManholeInspection>().Distinct().ToList();
                using var dialog = new frmInspectionAssetUpdate(workflow,
                    m_pInspectionInfo.Inspections, selected, fields, mapping);
                dialog.ShowDialog(this);
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not update manhole asset data: " + ex.Message,
                    CyneTra.Core.Common.MessageCategory.ERROR);
            }
            finally
            {
                mnuUpdateAssetData.Enabled = true;
            }
        }

        /// <summary>
        /// Rebuilds the "Defects" point layer with one point per condition, placed at its manhole's
        /// location, and renders it as a heat map weighted by Score. It returns without a message
        /// when there are no inspections, no ID field, no manhole layer, no project key or no
        /// spatial reference.
        /// </summary>
        private async void btnHeatMap_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo.Inspections == null ||
                m_pInspectionInfo.Inspections.Count < 1)
                return;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;
            string sPipeIDField = pAssetReginfo.GetJunctionLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sPipeIDField))
                return;

            FeatureLayer pAssetLayer = AssetModule.GetJunctionLayer();
            if (pAssetLayer == null)
                return;

            try
            {
                // The defect geodatabase sits next to the project key, which gets a ".gdb" suffix.
                // The points use the manhole layer's spatial reference.
                string sPath = ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sPath))
                    return;

                sPath += ".gdb";

                var manholeSpatialReference = await LayerWrapper.GetSpatialReference(pAssetLayer);
                if (manholeSpatialReference == null)
                    return;
                bool bRet1 = await GISTools.CreateDefectGeodatabase(sPath, manholeSpatialReference, MapView.Active.Map);
                if (!bRet1)
                    return;

                // An existing layer named "Defects" is reused. Otherwise one is created from the
                // PointDefect feature class in that geodatabase.
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Defects");
                if (pLayer == null)
                {
                    pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\PointDefect", "Defects");
                }

                if (pLayer == null)
                    return;

                string colorBrewerSchemesName = "ArcGIS Colors";
                // First throws when the style is not in the project, and indexing the ramp list
                // throws when no ramp matches. The outer catch reports both cases as error
                // messages.
                var style = Project.Current.GetItems<StyleProjectItem>().First(s => s.Name == colorBrewerSchemesName);

                // a color ramp to use to generate a categorical color map
                string colorRampName = "Heat Map 4 - Semitransparent";
                var colorRampList = await QueuedTask.Run(() =>
                {
                    return StyleHelper.SearchColorRamps(style, colorRampName);
                });
                var colorRamp = colorRampList[0];

                await QueuedTask.Run(async () =>
                {
                    var pFeatureClass = pLayer.GetFeatureClass();
                    // An empty QueryFilter matches every row, so each run replaces all earlier
                    // defect points rather than adding to them.
                    pFeatureClass.DeleteRows(new QueryFilter());

                    using (var insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        using (var rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            foreach (ManholeInspection pInsp in m_pInspectionInfo.Inspections)
                            {
                                string sAssetId = pInsp.AssetId;
                                if (string.IsNullOrEmpty(sAssetId))
                                {
                                    ServiceModule.ShowMsg("Manhole ID of Inspection " + pInsp.InspectionID.ToString() + " is empty.",
                            CyneTra.Core.Common.MessageCategory.ERROR);
                                    continue;
                                }

                                var pConditions = pInsp.Conditions;
                                if (pConditions == null || pConditions.Count == 0)
                                    continue;

                                // Single quotes in the asset ID are doubled so that the ID stays a
                                // valid SQL string literal. Only the first matching manhole
                                // feature is used.
                                var pRowCursor = await LayerWrapper.Search(pAssetLayer, sPipeIDField + "='" + sAssetId.Replace("'", "''") + "'");
                                if (pRowCursor == null)
                                    continue;
                                if (!pRowCursor.MoveNext())
                                    continue;
                                var pFeature = pRowCursor.Current as Feature;
                                var pPt = pFeature.GetShape() as MapPoint;

                                foreach (ManholeCondition pCondition in pConditions)
                                {
                                    if (pPt == null)
                                        continue;
                                    // Asset Pt
                                    rowBuffer["Shape"] = pPt;

                                    rowBuffer["AssetID"] = sAssetId;
                                    if (rowBuffer.FindField("InspectionName") >= 0)
                                        rowBuffer["InspectionName"] = m_pInspectionInfo.Name;

                                    // Inspection 속성항목
                                    foreach (PropertyInfo prop in pCondition.GetType().GetProperties())
                                    {
                                        try
                                        {
                                            if (prop.Name == "UID")
                                                continue;
                                            int nFldIndex = rowBuffer.FindField(prop.Name);
                                            if (nFldIndex < 0)
                                                continue;
                                            if (prop.GetValue(pCondition) == null)
                                            {
                                                rowBuffer[prop.Name] = null;
                                            }
                                            else
                                            {
                                                rowBuffer[prop.Name] = prop.GetValue(pCondition);
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    insertCursor.Insert(rowBuffer);
                                }
                            }
                            // Flush writes any inserts still buffered before the renderer is built
                            // from the layer.
                            insertCursor.Flush();
                        }
                    }

                    // Radius and rendering quality are fixed values. WeightField expects a numeric
                    // Score field in the layer, which is filled from the conditions' Score
                    // property when one exists.
                    var heatMapDef = new HeatMapRendererDefinition
                    {
                        Radius = 20,
                        WeightField = "Score",
                        ColorRamp = colorRamp.ColorRamp,
                        RendereringQuality = 8,
                        UpperLabel = "High Score",
                        LowerLabel = "Low Score"
                    };
                    var heatMapRndr = pLayer.CreateRenderer(heatMapDef) as ArcGIS.Core.CIM.CIMHeatMapRenderer;
                    pLayer.SetRenderer(heatMapRndr);
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, CyneTra.Core.Common.MessageCategory.ERROR);
                return;
            }
        }

        private bool ImportT4VaultPage(object entries, List<ManholeInspection> pInspections, List<ManholeCondition> pConditions, 
            long nInspCount, long nConditionCount, out long nMaxInspID, out long nMaxConditionID)
        {
            nMaxInspID = nInspCount;
            nMaxConditionID = nConditionCount;

            return true;
        }
    }
}
