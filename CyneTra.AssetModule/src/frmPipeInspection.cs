/*
 * Handles the pipe inspection form's commands and the helpers behind them: merging incoming
 * inspections into the loaded set, validation, the 3D pipe view, scoring, and building draft
 * rehabilitation results. The merge helpers compare an incoming list against
 * m_pInspectionInfo.Inspections. RemoveExistingInspections drops records that already exist, and
 * ResolveIDConflicts renumbers records whose IDs clash and carries their conditions along. Pipe
 * lengths are read from the mapped pipe layer on the ArcGIS Pro queued thread. Scoring and draft
 * rehab costing both use those lengths. Successful validation or scoring sets m_bDirty and enables
 * btnSave, so the edits can be saved.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraCharts.Native;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList.Nodes;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : Form
    {
        #region Event Handlers

        /// <summary>
        /// Removes incoming inspections that match a loaded one on upstream and downstream manhole,
        /// direction and exact date ticks, ignoring case. The pipe segment reference is left out of
        /// the match. The list is edited in place, and a message reports how many records were
        /// skipped. Nothing happens when either list is null or empty.
        /// </summary>
        private void RemoveExistingInspections(List<Inspection> pInspections)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;
            if (pInspections == null || pInspections.Count < 1)
                return;

            // Keys are built without the segment reference, so two records on the same manholes,
            // direction and timestamp count as duplicates even if their segment references differ.
            var existingInspectionKeys = new HashSet<string>(
                        m_pInspectionInfo.Inspections
                            .Where(p => p != null)
                            .Select(p => BuildInspectionKey(p, false)),
                        StringComparer.OrdinalIgnoreCase);

            int duplicateCount = 0;
            pInspections.RemoveAll(p =>
            {
                // Null entries are kept rather than removed, because they can never match a key.
                if (p == null || !existingInspectionKeys.Contains(BuildInspectionKey(p, false)))
                {
                    return false;
                }

                duplicateCount++;
                return true;
            });

            if (duplicateCount > 0)
            {
                ServiceModule.ShowMsg($"{duplicateCount} duplicated inspection records have been skipped.", MessageCategory.Information);
            }
        }

        /// <summary>
        /// Gives each incoming inspection whose ID is already loaded a fresh ID and moves the
        /// matching conditions from the separate condition list to that new ID. Incoming
        /// inspections whose IDs are free keep them.
        /// </summary>
        private void ResolveIDConflicts(List<Inspection> pInspections, List<Condition> pConditions)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;
            if (pInspections == null || pInspections.Count < 1)
                return;

            var existingInspectionIds = new HashSet<long>(
                        m_pInspectionInfo.Inspections
                            .Where(p => p != null)
                            .Select(p => p.InspectionID));
            // Groups the separate conditions by their current InspectionID, so a renumbered
            // inspection can find and retag its conditions in one lookup.
            var conditionLookup = BuildConditionLookup(pConditions);

            // New IDs start above the loaded maximum plus the incoming count. For example, with a
            // loaded maximum of 100 and 3 incoming records, the first clashing record gets 104.
            // The while loop then skips any value an incoming record already uses.
            var nMaxInspID = m_pInspectionInfo.Inspections.Max(p=>p.InspectionID);
            nMaxInspID += pInspections.Count;

            int changedCount = 0;
            foreach (var inspection in pInspections)
            {
                if (inspection == null)
                    continue;

                if (existingInspectionIds.Contains(inspection.InspectionID))
                {
                    long originalInspectionID = inspection.InspectionID;
                    nMaxInspID++;
                    // Each step of this loop scans the whole incoming list. It guarantees the new
                    // ID is not used by any incoming record, including ones not yet visited.
                    while (pInspections.Any(p => p != null && p.InspectionID == nMaxInspID))
                        nMaxInspID++;
                    changedCount++;
                    // The lookup entry is rekeyed under the new ID, so the conditions stay
                    // findable by their updated InspectionID.
                    if (conditionLookup.TryGetValue(originalInspectionID, out var conditions))
                    {
                        conditions.ForEach(p => p.InspectionID = nMaxInspID);
                        conditionLookup.Remove(originalInspectionID);
                        conditionLookup[nMaxInspID] = conditions;
                    }
                    inspection.InspectionID = nMaxInspID;
                    // Adding the new ID to the set keeps any later clash check in this loop aware
                    // of IDs already handed out.
                    existingInspectionIds.Add(nMaxInspID);
                }
            }

            if (changedCount > 0)
            {
                ServiceModule.ShowMsg($"{changedCount} duplicated inspection IDs have been changed to avoid duplication.", MessageCategory.Information);
            }
        }

        /// <summary>
        /// Does the same renumbering as the overload above, but for inspections that carry their
        /// conditions in their own Conditions list. Those conditions are retagged directly and need
        /// no lookup. Null Conditions lists are skipped.
        /// </summary>
        private void ResolveIDConflicts(List<Inspection> pInspections)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;
            if (pInspections == null || pInspections.Count < 1)
                return;

            var existingInspectionIds = new HashSet<long>(
                        m_pInspectionInfo.Inspections
                            .Where(p => p != null)
                            .Select(p => p.InspectionID));

            var nMaxInspID = m_pInspectionInfo.Inspections.Max(p => p.InspectionID);
            nMaxInspID += pInspections.Count;

            int changedCount = 0;
            foreach (var inspection in pInspections)
            {
                if (inspection == null)
                    continue;

                if (existingInspectionIds.Contains(inspection.InspectionID))
                {
                    nMaxInspID++;
                    while (pInspections.Any(p => p != null && p.InspectionID == nMaxInspID))
                        nMaxInspID++;
                    changedCount++;
                    inspection.Conditions?.ForEach(p => p.InspectionID = nMaxInspID);
                    inspection.InspectionID = nMaxInspID;
                    existingInspectionIds.Add(nMaxInspID);
                }
            }

            if (changedCount > 0)
            {
                ServiceModule.ShowMsg($"{changedCount} duplicated inspection IDs have been changed to avoid duplication.", MessageCategory.Information);
            }
        }

        /// <summary>
        /// Builds a map from inspection ID to its conditions. Conditions that are null or have a
        /// non-positive inspection or condition ID are left out. A null input gives an empty map,
        /// so callers never test for null.
        /// </summary>
        private static Dictionary<long, List<Condition>> BuildConditionLookup(List<Condition> pConditions)
        {
            return pConditions?
                        .Where(p => p != null && p.InspectionID > 0 && p.ConditionID > 0)
                        .GroupBy(p => p.InspectionID)
                        .ToDictionary(p => p.Key, p => p.ToList())
                    ?? new Dictionary<long, List<Condition>>();
        }

        /// <summary>
        /// Builds a pipe-delimited identity key for an inspection. With
        /// bIncludePipeSegmentReference set, the segment reference is appended as a fifth part. A
        /// null inspection gives an empty string.
        /// </summary>
        private static string BuildInspectionKey(Inspection pInspection, bool bIncludePipeSegmentReference)
        {
            if (pInspection == null)
                return string.Empty;

            if (bIncludePipeSegmentReference)
            {
                return string.Join("|",
                    pInspection.Upstream_MH,
                    pInspection.Downstream_MH,
                    pInspection.Direction,
                    pInspection.Date.Ticks,
                    pInspection.Pipe_Segment_Reference);
            }

            return string.Join("|",
                pInspection.Upstream_MH,
                pInspection.Downstream_MH,
                pInspection.Direction,
                pInspection.Date.Ticks);
        }

        /// <summary>
        /// This async void handler hands off to InvokeValidateCommandAsync, which catches its own
        /// exceptions, so none escape to the message loop.
        /// </summary>
        private async void btnValidate_Click(object sender, EventArgs e)
        {
            await InvokeValidateCommandAsync();
        }

        /// <summary>
        /// m_bValidationInProgress blocks a second run while one is awaiting. The button is
        /// disabled and relabelled meanwhile. The finally block restores the label, re-enables the
        /// button and clears the flag, even after a failure.
        /// </summary>
        private async Task InvokeValidateCommandAsync()
        {
            if (m_bValidationInProgress)
                return;

            m_bValidationInProgress = true;
            string sOriginalButtonText = btnValidate.Text;
            btnValidate.Enabled = false;
            btnValidate.Text = "Validating...";
            UseWaitCursor = true;
            ServiceModule.ShowMsg("Validating " + (m_pInspectionInfo?.Inspections?.Count ?? 0).ToString("N0") + " inspection records...", MessageCategory.Information);
            try
            {
                await ValidateInspectionAsync(m_pInspectionInfo.Inspections);
                // The form is marked dirty and Save is enabled only when validation finished
                // without throwing.
                m_bDirty = true;
                btnSave.Enabled = true;
                m_pLogger.AddLogItem(LogArea.Asset, LogAction.Update, "Pipe Inspection", m_pInspectionInfo.Name, "Validate inspection data.");
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[Inspection Validation] Validation failed: " + ex?.ToString());
                ServiceModule.ShowMsg("Inspection validation failed. " + ex.Message, MessageCategory.Error);
            }
            finally
            {
                UseWaitCursor = false;
                btnValidate.Text = sOriginalButtonText;
                btnValidate.Enabled = true;
                m_bValidationInProgress = false;
            }
        }

        private async Task ValidateInspectionAsync(List<Inspection> pInspections)
        {
            var pValidationService = new PipeInspectionValidationService();
            await pValidationService.ValidateAsync(pInspections, true);

            // Reflect changes to UI.
            this.gridMaster.RefreshData();
        }

        /// <summary>
        /// Does nothing unless the focused grid row is an Inspection. Conditions are sorted before
        /// the view data is built from them.
        /// </summary>
        private async void btnHoloView_Click(object sender, EventArgs e)
        {
            if (this.gridMaster.GetFocusedRow() == null)
                return;
            var pInspection = this.gridMaster.GetFocusedRow() as Inspection;
            if (pInspection == null) return;
            pInspection.SortConditions();

            FaultViewPipe pFaultViewPipe = await CreateHoloViewPipeInfoAsync(pInspection);
            HoloViewInfo pInfo = new HoloViewInfo(pInspection, pFaultViewPipe, true, 0.0, true);
            ServiceModule.DrawInspection(pInfo);
        }

        /// <summary>
        /// Always returns a FaultViewPipe carrying the inspection's PipeID. Its Length stays 0 when
        /// there is no pipe ID, no ID field mapping, no pipe layer, no matching feature, no
        /// positive length, or any exception, since the catch swallows all errors.
        /// </summary>
        public static async Task<FaultViewPipe> CreateHoloViewPipeInfoAsync(Inspection pInspection)
        {
            var pFaultViewPipe = new FaultViewPipe
            {
                PipeID = pInspection?.PipeID ?? string.Empty,
                Length = 0
            };

            if (pInspection == null || string.IsNullOrWhiteSpace(pInspection.PipeID))
            {
                return pFaultViewPipe;
            }

            try
            {
                var pRegInfo = CyneTra.Application.AssetService.GetInstance()
                            .AssetRegInfo;
                var pMappingInfo = pRegInfo?.GetPipeLayerMappingInfo();
                if (pMappingInfo == null || string.IsNullOrWhiteSpace(pMappingInfo.IDField))
                {
                    return pFaultViewPipe;
                }

                var pLayer = AssetModule.GetPipeLayer();
                if (pLayer == null)
                {
                    return pFaultViewPipe;
                }

                // Each single quote is doubled, the SQL escape for a quoted string literal, before
                // the ID is handed to the feature lookup.
                var sPipeID = pInspection.PipeID.Replace("'", "''");
                var pFeature = await LayerWrapper.GetFeatureByID(pLayer, pMappingInfo.IDField, sPipeID);
                if (pFeature == null)
                {
                    return pFaultViewPipe;
                }

                var sLengthField = pMappingInfo.LengthField;
                // Feature attributes and geometry are read inside QueuedTask.Run, because ArcGIS
                // Pro data access must run on its main CIM thread.
                double rLength = await QueuedTask.Run(() =>
                {
                    return GetPipeFeatureLength(pFeature, sLengthField);
                });

                if (rLength > 0)
                {
                    pFaultViewPipe.Length = rLength;
                }
            }
            catch
            {
            }

            return pFaultViewPipe;
        }

        /// <summary>
        /// Tries the mapped length field first, then SHAPE_Length, then SHAPE_LENGTH, then the
        /// polyline's geometric length. The first positive value wins, and 0 means no length was
        /// found. Callers invoke it on the queued thread.
        /// </summary>
        private static double GetPipeFeatureLength(Feature pFeature, string sLengthField)
        {
            if (pFeature == null)
            {
                return 0.0;
            }

            var rLength = GetPipeLengthFromField(pFeature, sLengthField);
            if (rLength > 0)
            {
                return rLength;
            }

            rLength = GetPipeLengthFromField(pFeature, "SHAPE_Length");
            if (rLength > 0)
            {
                return rLength;
            }

            rLength = GetPipeLengthFromField(pFeature, "SHAPE_LENGTH");
            if (rLength > 0)
            {
                return rLength;
            }

            if (pFeature.GetShape() is Polyline pLine && pLine.Length > 0)
            {
                return pLine.Length;
            }

            return 0.0;
        }

        /// <summary>
        /// A blank field name, or any exception while reading or converting the value (for example
        /// a field the feature lacks), gives 0. The caller then moves on to its next fallback.
        /// </summary>
        private static double GetPipeLengthFromField(Feature pFeature, string sLengthField)
        {
            if (pFeature == null || string.IsNullOrWhiteSpace(sLengthField))
            {
                return 0.0;
            }

            try
            {
                var pValue = pFeature[sLengthField];
                return CyneTra.Core.Utl.StringHandling.DBObj2Dbl(pValue);
            }
            catch
            {
                return 0.0;
            }
        }

        private void btnDefectCode_Click(object sender, EventArgs e)
        {
            AssetModule.LuanchDefectCode(null);
        }

        private void btnRehabCost_Click(object sender, EventArgs e)
        {
            AssetModule.LuanchRehabCost();
        }

        /// <summary>
        /// Loads the pipe lengths first and then runs the scoring workflow on the whole inspection
        /// set. The grid refresh, dirty flag, Save button and log entry follow only when at least
        /// one inspection was scored.
        /// </summary>
        private async void btnScore_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            var pAssetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return;
            ServiceModule.ShowMsg("Score and Rehab started.", MessageCategory.Information);

            Dictionary<string, double> pPipeLengthDict = await CreateInspectionPipeLengthDictionaryAsync(m_pInspectionInfo.Inspections);

            var pWorkflow = new SewerInspectionWorkflow();
            var pResult = pWorkflow.RunPipe(m_pInspectionInfo, pPipeLengthDict);
            if (pResult.ScoredInspectionCount > 0) 
            {
                gridMaster.RefreshData();

                m_bDirty = true;
                btnSave.Enabled = true;
                m_pLogger.AddLogItem(LogArea.Asset, LogAction.Edit, "Pipe Inspection", m_pInspectionInfo.Name, $"Assign inspection scores.");
                ServiceModule.ShowMsg("Score and Rehab completed.", MessageCategory.Information);
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Maps each distinct pipe ID referenced by the inspections to its positive length from the
        /// pipe layer, ignoring case. Pipes with no positive length, and IDs with no matching
        /// feature, are absent from the result. Any failure is swallowed, and whatever was
        /// collected so far is returned.
        /// </summary>
        public static async Task<Dictionary<string, double>> CreateInspectionPipeLengthDictionaryAsync(List<Inspection> pInspections)
        {
            var pDict = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            if (pInspections == null || pInspections.Count < 1)
                return pDict;

            try
            {
                        var pPipeIDs = new HashSet<string>(
                            pInspections
                                .Where(p => p != null && !string.IsNullOrWhiteSpace(p.PipeID))
                                .Select(p => p.PipeID)
                                .Distinct(StringComparer.OrdinalIgnoreCase),
                            StringComparer.OrdinalIgnoreCase);
                if (pPipeIDs.Count < 1)
                    return pDict;

                var pRegInfo = CyneTra.Application.AssetService.GetInstance()
                            .AssetRegInfo;
                var pMappingInfo = pRegInfo?.GetPipeLayerMappingInfo();
                if (pMappingInfo == null || string.IsNullOrWhiteSpace(pMappingInfo.IDField))
                    return pDict;

                var pLayer = AssetModule.GetPipeLayer();
                if (pLayer == null)
                    return pDict;

                var sLengthField = pMappingInfo.LengthField;
                var pCursor = await LayerWrapper.Search(pLayer);
                if (pCursor == null)
                    return pDict;

                // The whole layer is read with one cursor on the queued thread. Each feature's ID
                // is checked against the wanted set, and the scan stops early once every wanted
                // pipe has a length.
                await QueuedTask.Run(() =>
                {
                    // If the mapped ID field is not on the layer, the scan is abandoned and an
                    // empty map is returned.
                    int nIDFieldIndex = pCursor.FindField(pMappingInfo.IDField);
                    if (nIDFieldIndex < 0)
                        return;

                    while (pCursor.MoveNext())
                    {
                        if (!(pCursor.Current is Feature pFeature))
                            continue;

                        string sPipeID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pFeature[nIDFieldIndex]);
                        if (string.IsNullOrWhiteSpace(sPipeID) || !pPipeIDs.Contains(sPipeID))
                        {
                            continue;
                        }

                        double rLength = GetPipeFeatureLength(pFeature, sLengthField);
                        if (rLength > 0)
                            pDict[sPipeID] = rLength;

                        // The early exit compares counts, so it fires only when every wanted ID
                        // has a positive length. Otherwise the cursor runs to the end.
                        if (pDict.Count >= pPipeIDs.Count)
                            return;
                    }
                });
            }
            catch
            {
            }

            return pDict;
        }

        /// <summary>
        /// Works on the sequence from CloneInspectionsForDraftRehab rather than the caller's list.
        /// Only active inspections that have a pipe ID are kept, and they are grouped by pipe ID
        /// ignoring case. Each inspection's results are built separately and then merged per pipe
        /// against that pipe's length. Pipes missing from pPipeLengthDict get length 0, which
        /// disables clamping.
        /// </summary>
        public List<DraftRehabResult> BuildDraftRehabResults(string sInspName, List<Inspection> pInspections, List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts, RehabCostOption rehabCostOption, Dictionary<string, double> pPipeLengthDict = null)
        {
            var pResults = new List<DraftRehabResult>();
            if (pInspections == null || pInspections.Count < 1)
                return pResults;

            var pGroups = CloneInspectionsForDraftRehab(pInspections)
                        .Where(p => p != null && p.Active && !string.IsNullOrWhiteSpace(p.PipeID))
                        .GroupBy(p => p.PipeID, StringComparer.OrdinalIgnoreCase);
            foreach (var pGroup in pGroups)
            {
                var pPipeInspections = pGroup.ToList();
                var pPipeResults = new List<DraftRehabResult>();
                double rPipeLength = 0.0;
                if (pPipeLengthDict != null && pPipeLengthDict.ContainsKey(pGroup.Key))
                    rPipeLength = pPipeLengthDict[pGroup.Key];

                foreach (var pInspection in pPipeInspections)
                {
                    pPipeResults.AddRange(BuildInspectionDraftRehabResults(sInspName, pInspection, pDefectCodes, pRehabCosts, rehabCostOption, pPipeLengthDict));
                }

                pResults.AddRange(MergeDraftRehabResultsForPipe(pPipeResults, pPipeInspections, pRehabCosts, rehabCostOption, rPipeLength));
            }

            return pResults;
        }

        /// <summary>
        /// Returns nothing for a null or inactive inspection, one without conditions, or when
        /// CalculateDraftRehabCost reports failure. Otherwise it makes one result per costed
        /// condition that has a draft method, plus one per combined rehab item that has a named
        /// cost record.
        /// </summary>
        private List<DraftRehabResult> BuildInspectionDraftRehabResults(string sInspName, Inspection item, List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts, RehabCostOption rehabCostOption, Dictionary<string, double> pPipeLengthDict = null)
        {
            var pResults = new List<DraftRehabResult>();
            if (item == null || !item.Active)
                return pResults;

            if (item.Conditions == null || item.Conditions.Count < 1)
                return pResults;

            double rPipeLength = 0.0;
            if (!string.IsNullOrWhiteSpace(item.PipeID) && pPipeLengthDict != null && pPipeLengthDict.ContainsKey(item.PipeID))
                rPipeLength = pPipeLengthDict[item.PipeID];

            var pConditionCosts = new List<Condition>();
            var pCombinedRehab = new List<CombinedRehab>();
            if (!CalculateDraftRehabCost(true, item, pDefectCodes, pRehabCosts, rehabCostOption, pConditionCosts, pCombinedRehab, rPipeLength))
                return pResults;

            foreach (var pCondition in pConditionCosts)
            {
                if (pCondition == null || string.IsNullOrEmpty(pCondition.DraftRehabMethod))
                    continue;

                bool bIsConnection = Condition.IsConnection(pCondition.PACP_Code);
                // The diameter for the cost lookup is the width, or the height when the width is
                // not positive, or 8.0 when both are missing. For example, width 0 and height 12
                // gives 12.
                double rDiameter = item.Width > 0 ? item.Width : item.Height;
                if (rDiameter <= 0)
                    rDiameter = 8.0;

                var pRehabRec = AssetModule.GetRehabCostRec(pCondition.DraftRehabMethod, item.Material, rDiameter, 0.0, pRehabCosts);
                GetDraftConditionRehabPipeRange(item, pCondition, pRehabRec, rPipeLength, out double rDistance, out double rLength);

                pResults.Add(new DraftRehabResult
                {
                    AssetID = item.PipeID,
                    InspectionName = sInspName,
                    InspectionID = item.InspectionID,
                    InspectionIDs = item.InspectionID > 0 ? item.InspectionID.ToString() : string.Empty,
                    ConditionIDs = pCondition.ConditionID > 0 ? pCondition.ConditionID.ToString() : string.Empty,
                    Distance = rDistance,
                    Length = rLength,
                    Code = pCondition.PACP_Code,
                    DraftRehabMethod = pCondition.DraftRehabMethod,
                    Cost = pCondition.Cost,
                    isConnection = bIsConnection ? 1 : 0
                });
            }

            // Combined items span X1 to X2 along the pipe and list all their condition IDs and
            // codes. They are never flagged as connections.
            foreach (var pCombinedItem in pCombinedRehab)
            {
                if (pCombinedItem == null || pCombinedItem.CostRec == null || string.IsNullOrEmpty(pCombinedItem.CostRec.Name))
                    continue;

                GetDraftRehabPipeRange(item, pCombinedItem.X1, pCombinedItem.X2, rPipeLength, out double rDistance, out double rLength);
                pResults.Add(new DraftRehabResult
                {
                    AssetID = item.PipeID,
                    InspectionName = sInspName,
                    InspectionID = item.InspectionID,
                    InspectionIDs = item.InspectionID > 0 ? item.InspectionID.ToString() : string.Empty,
                    ConditionIDs = pCombinedItem.ConditionIDs,
                    Distance = rDistance,
                    Length = rLength,
                    Code = pCombinedItem.Codes,
                    DraftRehabMethod = pCombinedItem.CostRec.Name,
                    Cost = pCombinedItem.Cost,
                    isConnection = 0
                });
            }

            return pResults;
        }

        /// <summary>
        /// Sorts the results by asset, then method, then distance. Each result is merged into the
        /// first already-merged result that CanMergeDraftRehabResults accepts within the cost
        /// record's combine distance. Otherwise a copy starts a new entry. Finally every entry is
        /// clamped to the pipe length and its cost is recomputed.
        /// </summary>
        private List<DraftRehabResult> MergeDraftRehabResultsForPipe(List<DraftRehabResult> pResults, List<Inspection> pPipeInspections, List<RehabCost> pRehabCosts, RehabCostOption rehabCostOption, double rPipeLength = 0.0)
        {
            var pMergedResults = new List<DraftRehabResult>();
            if (pResults == null || pResults.Count < 1)
                return pMergedResults;

            foreach (var pResult in pResults
                        .Where(p => p != null && !string.IsNullOrWhiteSpace(p.AssetID) && !string.IsNullOrWhiteSpace(p.DraftRehabMethod))
                        .OrderBy(p => p.AssetID)
                        .ThenBy(p => p.DraftRehabMethod)
                        .ThenBy(p => p.Distance))
            {
                var pCostRec = GetDraftRehabResultCostRec(pResult, pPipeInspections, pRehabCosts);
                // With no cost record the combine distance is 0, so merging then depends on how
                // CanMergeDraftRehabResults treats a zero gap.
                double rCombineDistance = pCostRec?.CombineDistance ?? 0.0;
                var pTargetResult = pMergedResults.FirstOrDefault(p => CanMergeDraftRehabResults(p, pResult, rCombineDistance));
                if (pTargetResult == null)
                {
                    // A copy is stored, so later merges edit only the merged entry and leave the
                    // per-inspection results as they were.
                    pMergedResults.Add(CopyDraftRehabResult(pResult));
                    continue;
                }

                MergeDraftRehabResult(pTargetResult, pResult, pCostRec, pPipeInspections, rehabCostOption);
            }

            // Clamping runs before the cost update, so the recalculated cost uses the trimmed
            // span.
            foreach (var pResult in pMergedResults)
            {
                ClampDraftRehabResultToPipeLength(pResult, rPipeLength);
                var pCostRec = GetDraftRehabResultCostRec(pResult, pPipeInspections, pRehabCosts);
                UpdateMergedDraftRehabCost(pResult, pCostRec, pPipeInspections, rehabCostOption);
            }

            return pMergedResults;
        }

        /// <summary>
        /// Forces the span to be non-negative and, when the pipe length is positive, keeps it
        /// inside the pipe. For example, distance 8 and length 5 on a 10 m pipe gives distance 8
        /// and length 2. Distance -2 and length 5 gives distance 0 and length 5. With pipe length
        /// 0, only negative values are raised to 0.
        /// </summary>
        private static void ClampDraftRehabResultToPipeLength(DraftRehabResult pResult, double rPipeLength)
        {
            if (pResult == null)
                return;

            double rStart = Math.Max(0.0, pResult.Distance);
            double rEnd = rStart + Math.Max(0.0, pResult.Length);
            if (rPipeLength > 0)
            {
                rStart = Math.Min(rStart, rPipeLength);
                // Taking the maximum with rStart first keeps the end from falling before the
                // start, so the length is never negative.
                rEnd = Math.Min(Math.Max(rStart, rEnd), rPipeLength);
            }

            pResult.Distance = rStart;
            pResult.Length = Math.Max(0.0, rEnd - rStart);
        }

        /// <summary>
        /// Returns a new result with the same values, but with the ID and code lists run through
        /// the normalizers. The result's own InspectionID is passed with the inspection ID list,
        /// and 0 is passed with the condition ID list. A null input returns null.
        /// </summary>
        private static DraftRehabResult CopyDraftRehabResult(DraftRehabResult pResult)
        {
            if (pResult == null)
                return null;

            return new DraftRehabResult
            {
                AssetID = pResult.AssetID,
                InspectionName = pResult.InspectionName,
                InspectionID = pResult.InspectionID,
                InspectionIDs = NormalizeCsvNumbers(pResult.InspectionIDs, pResult.InspectionID),
                ConditionIDs = NormalizeCsvNumbers(pResult.ConditionIDs, 0),
                Distance = pResult.Distance,
                Length = pResult.Length,
                Code = NormalizeCsvText(pResult.Code),
                DraftRehabMethod = pResult.DraftRehabMethod,
                Cost = pResult.Cost,
                isConnection = pResult.isConnection
            };
        }
        #endregion

    }
}
