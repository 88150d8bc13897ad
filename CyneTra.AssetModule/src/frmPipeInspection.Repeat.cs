/*
 * Part of the pipe inspection form that checks and prices imported inspections: it renumbers
 * clashing inspection IDs, validates inspections against the GIS pipe layer, prices draft repairs
 * and scores conditions. Validation reads the pipe layer mapping, matches each inspection to a
 * pipe feature inside QueuedTask.Run and writes PipeID back onto the inspection. Scoring first
 * runs CalculateDraftRehabCost for each inspection, which merges nearby repairs through
 * IsRehabCombined and prices the merged spans with GetCombinedRehabCost and
 * GetCombinedRehabLength. It then rolls condition scores into totals, means, peaks and quick-score
 * text from GetQuickScore. The button handlers mark the form dirty and enable Save after
 * validation or a successful scoring run.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Common;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using CyneTra.AssetModule.Class;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using CyneTra.Core.Util;
using CyneTra.Model;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Core;
using CyneTra.Core.DbSchema.Asset;
using DevExpress.Diagram.Core.Layout;
using DevExpress.XtraGrid.Blending;
using DevExpress.XtraGrid.Views.Base;
using System.Reflection.Emit;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Condition = CyneTra.Core.Survey.Condition;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : System.Windows.Forms.Form
    {
        /// <summary>
        /// Renumbers imported inspections whose ID already exists, along with their conditions in
        /// pConditions. New IDs start past the current maximum plus the import count, so every new
        /// ID is above every existing one. Nothing happens when there are no existing inspections.
        /// </summary>
        private void ResolveIDConflicts(List<Inspection> pInspections, List<Condition> pConditions)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;

            // The base is the existing maximum plus the import count. Example: existing maximum
            // 100 with 5 imports gives a base of 105, so the first renumbered inspection gets 106.
            long nMaxInspID = m_pInspectionInfo.Inspections.Max(p => p.InspectionID);
            if(pInspections != null)
                nMaxInspID += pInspections.Count;

            // Imports are handled in list order. Each clash takes the next free number above the
            // base, and imports whose IDs are free keep them.
            foreach (Inspection insp in pInspections)
            {
                if (m_pInspectionInfo.Inspections.Any(p => p.InspectionID == insp.InspectionID))
                {
                    nMaxInspID++;
                    // Skips numbers already held by another imported inspection, including ones
                    // renumbered earlier in this loop. Example: base 105 with an import already
                    // holding 106 gives the clash 107.
                    while (pInspections.Any(p => p.InspectionID == nMaxInspID))
                        nMaxInspID++;
                    ServiceModule.ShowMsg("Inspection ID '" + insp.InspectionID.ToString() + "' has existed.  It has been changed to '" +
                        nMaxInspID.ToString() + "' to avoid duplication.", MessageCategory.OperationMessage);

                    // Conditions are moved before the inspection's own ID changes, because the
                    // match uses the old ID.
                    List<Condition> aConditions = pConditions.Where(p => p.InspectionID == insp.InspectionID).ToList();
                    // Conditions of other imports that share the same old ID are also matched
                    // here, because the match is on the ID alone.
                    aConditions.ForEach(p => p.InspectionID = nMaxInspID);

                    insp.InspectionID = nMaxInspID;
                }
            }            
        }

        /// <summary>
        /// Same as above, but the conditions moved are the ones held on each inspection.
        /// </summary>
        private void ResolveIDConflicts(List<Inspection> pInspections)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;

            // Same base as the other overload: the existing maximum plus the number of imports.
            long nMaxInspID = m_pInspectionInfo.Inspections.Max(p => p.InspectionID);
            if (pInspections != null)
                nMaxInspID += pInspections.Count;

            foreach (Inspection insp in pInspections)
            {
                if (m_pInspectionInfo.Inspections.Any(p => p.InspectionID == insp.InspectionID))
                {
                    nMaxInspID++;
                    while (pInspections.Any(p => p.InspectionID == nMaxInspID))
                        nMaxInspID++;
                    ServiceModule.ShowMsg("Inspection ID '" + insp.InspectionID.ToString() + "' has existed.  It has been changed to '" +
                        nMaxInspID.ToString() + "' to avoid duplication.", MessageCategory.OperationMessage);

                    // The inspection's own Conditions list is changed in place, so its conditions
                    // point at the new ID without a search through a separate list.
                    List<Condition> aConditions = insp.Conditions;
                    aConditions.ForEach(p => p.InspectionID = nMaxInspID);

                    insp.InspectionID = nMaxInspID;
                }
            }            
        }

        private async void btnValidate_Click(object sender, EventArgs e)
        {
                // Validation runs over all inspections held by the form, not only selected rows.
                await ValidateInspectionAsync(m_pInspectionInfo.Inspections);

            // These steps also run when validation stopped early on a missing setting, so Save is
            // enabled either way.
            m_bDirty = true;
            btnSave.Enabled = true;
            m_pLogger.AddLogItem(LogArea.Survey, LogAction.Validate, "Pipe Inspection", m_pInspectionInfo.Name, "Validate inspection data.");
        }

        /// <summary>
        /// Checks each inspection's manholes, and finds its pipe either by upstream and downstream
        /// node IDs or by pipe ID. It then flags survey lengths and condition distances more than
        /// 10 longer than the GIS pipe.
        /// </summary>
        private async Task ValidateInspectionAsync(List<Inspection> pInspections)
        {
            // Each mapping setting is checked in turn, and the first missing one ends validation
            // with an alert before any layer is opened.
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            string sAssetLayer = pAssetReginfo.GetPipeLayerMappingInfo().LayerName;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Could not find asset data.", MessageCategory.Alert);
                return;
            }

            string sIDField = pAssetReginfo.GetPipeLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Alert);
                return;
            }

            string sFromField = pAssetReginfo.GetPipeLayerMappingInfo().FromIDField;
            if (string.IsNullOrEmpty(sFromField))
            {
                ServiceModule.ShowMsg("Could not find from node ID field.", MessageCategory.Alert);
                return;
            }

            string sToField = pAssetReginfo.GetPipeLayerMappingInfo().ToIDField;
            if (string.IsNullOrEmpty(sToField))
            {
                ServiceModule.ShowMsg("Could not find to node ID field.", MessageCategory.Alert);
                return;
            }

            // Looks the mapped layer name up in the active map, searching inside group layers as
            // well, and uses the first feature layer found.
            FeatureLayer assetlayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not open asset data.", MessageCategory.Alert);
                return;
            }

            // The layer definition is fetched before QueuedTask.Run so the field indexes can be
            // looked up inside it.
            var pAssetDefinition = await LayerWrapper.GetDefinition(assetlayer);

            // Field lookups and feature searches run through QueuedTask.Run. A missing field ends
            // the run with an operation message, and the grid refresh after it still happens.
            await QueuedTask.Run(async () =>
            {
                int nAssetIDField = pAssetDefinition.FindField(sIDField);
                if (nAssetIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find asset ID field '" + sIDField + "' in asset layer.", MessageCategory.OperationMessage);
                    return;
                }

                int nFromIDField = pAssetDefinition.FindField(sFromField);
                if (nFromIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find upstream node ID field '" + sFromField + "' in asset layer.", MessageCategory.OperationMessage);
                    return;
                }

                int nToIDField = pAssetDefinition.FindField(sToField);
                if (nToIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find downstream node ID field '" + sToField + "' in asset layer.", MessageCategory.OperationMessage);
                    return;
                }

                foreach (Inspection insp in pInspections)
                {
                    bool bValid = true;
                    // One MsgInfo is filled per inspection; its WarningLevel, Field and
                    // Description are overwritten before each ShowMsg call, so each message
                    // carries the latest text.
                    MsgInfo pMsgInfo = new MsgInfo();
                    pMsgInfo.IsValidation = true;
                    pMsgInfo.ValidationCategory = "Inspection";
                    pMsgInfo.Table = "Inspection";
                    pMsgInfo.AssetID = insp.InspectionID.ToString();

                    // Both manholes are required in either matching mode; each empty one is
                    // reported, and only then is the inspection skipped.
                    if (string.IsNullOrEmpty(insp.Upstream_MH))
                    {
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.Field = "Upstream_MH";
                        pMsgInfo.Description = "Upstream manhole is empty.";
                        ServiceModule.ShowMsg(pMsgInfo);
                        bValid = false;
                    }
                    if (string.IsNullOrEmpty(insp.Downstream_MH))
                    {
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.Field = "Downstream_MH";
                        pMsgInfo.Description = "Downstream_MH manhole is empty.";
                        ServiceModule.ShowMsg(pMsgInfo);
                        bValid = false;
                    }
                    if (!bValid)
                        continue;

                    string sPipeId = "";
                    RowCursor pAssetCursor = null;
                    // UpMH_DownMH matches the pipe on both node fields; any other option looks it
                    // up by Pipe_Segment_Reference on the pipe ID field.
                    if (insp.PipeIDOption == PipeIDOption.UpMH_DownMH)
                    {
                        // Single quotes are doubled so manhole IDs that contain quotes still form
                        // a valid where clause.
                        pAssetCursor = await LayerWrapper.Search(assetlayer, sFromField + "='" + insp.Upstream_MH.Replace("'", "''") + "' and " + sToField + "='" + insp.Downstream_MH.Replace("'", "''") + "'", "");
                        // Only the first matching feature is used, and MoveNext leaves the cursor
                        // on it for the length checks below.
                        if (pAssetCursor == null || !pAssetCursor.MoveNext())
                        {
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.Field = "PipeID";
                            if (string.IsNullOrEmpty(insp.Pipe_Segment_Reference))
                            {
                                pMsgInfo.Description = "Could not locate inspected pipe.";
                            }
                            else {
                                // The fallback PipeID is set here, but bValid stays false, so no
                                // length checks run.
                                pMsgInfo.Description = "Could not locate inspected pipe based on upstream/downstream manhole. Pipe Pipe_Segment_Reference has been assumed.";
                                insp.PipeID = insp.Pipe_Segment_Reference;
                            }
                            ServiceModule.ShowMsg(pMsgInfo);
                            bValid = false;
                        }
                   }
                    else
                    {
                        // In this mode sPipeId is filled here, so the feature's own ID field is
                        // not read later.
                        sPipeId = insp.Pipe_Segment_Reference;
                        if (string.IsNullOrEmpty(sPipeId))
                        {
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.Field = "PipeID";
                            pMsgInfo.Description = "Could not locate inspected pipe.";
                            ServiceModule.ShowMsg(pMsgInfo);
                            bValid = false;
                        }
                        else
                        {
                            // PipeID is written before the search, so it stays set even when the
                            // pipe is not found in GIS.
                            insp.PipeID = sPipeId;
                            pAssetCursor = await LayerWrapper.Search(assetlayer, sIDField + "='" + sPipeId.Replace("'", "''") + "'", "");
                            if (pAssetCursor == null || !pAssetCursor.MoveNext())
                            {
                                pMsgInfo.WarningLevel = "1";
                                pMsgInfo.Field = "PipeID";
                                pMsgInfo.Description = "Could not locate pipe in GIS.";
                                ServiceModule.ShowMsg(pMsgInfo);
                                bValid = false;
                            }
                        }
                    }

                    if (bValid)
                    {
                        // The cursor is already on the matched feature from the MoveNext call in
                        // whichever branch found it.
                        Feature pFeature = (Feature)pAssetCursor.Current;
                        // In manhole mode sPipeId is still empty at this point, so the pipe ID is
                        // read from the matched feature.
                        if (string.IsNullOrEmpty(sPipeId))
                            sPipeId = (string)pFeature[nAssetIDField];

                        // In manhole mode this replaces any earlier PipeID with the ID of the
                        // matched feature.
                        insp.PipeID = sPipeId;

                        // Length and distance checks run only when a positive survey length is
                        // recorded; otherwise no condition distances are checked.
                        double rSurveyLength = insp.Length_Surveyed;
                        if (rSurveyLength > 0)
                        {
                            // Both checks allow 10 length units of slack: for a pipe of 100, a
                            // survey length of 110.5 is flagged and 110 is not.
                            double rPipeLength = GISTools.GetPipeLength(pFeature.GetShape(), true);
                            if (rSurveyLength > rPipeLength + 10)
                            {
                                pMsgInfo.WarningLevel = "1";
                                pMsgInfo.Field = "Length_Surveyed";
                                pMsgInfo.Description = "Survey length is greater than the actual pipe length.";
                                ServiceModule.ShowMsg(pMsgInfo);
                            }

                            if (insp.Conditions != null)
                            {
                                // Each condition is compared with the pipe length on its own, so
                                // several conditions can each produce a warning.
                                foreach (Condition pCondition in insp.Conditions)
                                {
                                    if(pCondition.Distance > rPipeLength + 10)
                                    {
                                        // The base message is copied through JSON so each
                                        // condition warning is its own object and does not change
                                        // pMsgInfo.
                                        MsgInfo pMsg = JsonConvert.DeserializeObject<MsgInfo>(JsonConvert.SerializeObject(pMsgInfo));
                                        pMsg.WarningLevel = "1";
                                        pMsg.Field = "Distance";
                                        pMsg.Description = "The distance of Condition " + pCondition.ConditionID.ToString() + " is greater than the actual pipe length.";
                                        ServiceModule.ShowMsg(pMsg);
                                    }                                    
                                }
                            }

                        }
                    }
                    pAssetCursor = null;
                }

            }, System.Threading.Tasks.TaskCreationOptions.None);

            // Refreshes the master grid so the PipeID values set above appear.
            gridMaster.RefreshData();
        }

        private void btnHoloView_Click(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null)
                return;

            Inspection pInspInfo = gridMaster.GetFocusedRow() as Inspection;
            if (pInspInfo == null)
                return;

            // Conditions are sorted before the inspection is drawn in the holo view.
            pInspInfo.SortConditions();

            HoloViewInfo pHoloViewInfo = new HoloViewInfo(pInspInfo, null, true);
            ServiceModule.DrawInspection(pHoloViewInfo); 
        }

        private void btnDefectCode_Click(object sender, EventArgs e)
        {
            CyneTra.AssetModule.AssetModule.LuanchDefectCode();
        }

        private void btnRehabCost_Click(object sender, EventArgs e)
        {
            AssetModule.LuanchRehabCost();
        }

        private void btnScore_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            // Scoring stops without a message when there is no asset registry or no repair cost
            // records for the active asset type.
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return;
            List<RehabCost> aRehabCosts = AssetService.GetInstance().GetRehabCosts(pAssetRegInfo.GetActiveAssetType());
            if (aRehabCosts == null || aRehabCosts.Count < 1)
                return;

            // Defect codes are read for SewerActiveAssetType, while repair costs are read for
            // GetActiveAssetType().
            List<DefectCode> aDefectCodes = AssetService.GetInstance().GetDefectCodes(pAssetRegInfo.SewerActiveAssetType);
            // OverwriteExistingScore decides whether stored non-zero scores are kept. The form is
            // marked dirty and logged only when scoring returns true.
            if (CalculateConditionScore(m_pInspectionInfo.Inspections, aDefectCodes, aRehabCosts, pAssetRegInfo.OverwriteExistingScore) == true)
            {
                gridMaster.RefreshData();
                m_bDirty = true;
                btnSave.Enabled = true;
                m_pLogger.AddLogItem(LogArea.Survey, LogAction.Save, "Pipe Inspection", m_pInspectionInfo.Name, "Assign inspection scores.");

            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Tries to fold a new repair span into an existing one with the same cost record name. A
        /// match is an overlap, or any two endpoints closer than the cost record's CombineDistance.
        /// On a match the existing span is widened to cover both and the new one is not added.
        /// Example: existing 10..14 and new 16..18 with CombineDistance 3 widen the existing span
        /// to 10..18.
        /// </summary>
        private bool IsRehabCombined(CombinedRehab pCombinedRehab, List<CombinedRehab> pCombineRehabList)
        {
            // With an empty list there is nothing to merge into, so the caller adds the span as
            // new.
            if (pCombineRehabList == null || pCombineRehabList.Count < 1)
                return false;

            foreach(CombinedRehab pRehab in pCombineRehabList)
            {
                // Spans without a cost record never take part in merging, and only spans whose
                // cost records share a Name can merge.
                if (pRehab.CostRec == null)
                    continue;

                if (pCombinedRehab.CostRec.Name != pRehab.CostRec.Name)
                    continue;

                // The four checks together cover any overlap, whether either span contains an
                // endpoint of the other.
                bool bContained = pCombinedRehab.X1 >= pRehab.X1 && pCombinedRehab.X1 <= pRehab.X2;
                if(!bContained) bContained = pCombinedRehab.X2 >= pRehab.X1 && pCombinedRehab.X2 <= pRehab.X2;
                if (!bContained) bContained = pRehab.X1 >= pCombinedRehab.X1 && pRehab.X1 <= pCombinedRehab.X2;
                if (!bContained) bContained = pRehab.X2 >= pCombinedRehab.X1 && pRehab.X2 <= pCombinedRehab.X2;

                // The threshold is read from the new span's cost record.
                double rCombineDistance = pCombinedRehab.CostRec.CombineDistance;
                // The four distances cover every endpoint pair. Example: existing 10..14 and new
                // 16..18 give r1 6, r2 2, r3 8 and r4 4, so with CombineDistance 3 only r2 counts.
                double r1 = Math.Abs(pCombinedRehab.X1 - pRehab.X1);
                double r2 = Math.Abs(pCombinedRehab.X1 - pRehab.X2);
                double r3 = Math.Abs(pCombinedRehab.X2 - pRehab.X1);
                double r4 = Math.Abs(pCombinedRehab.X2 - pRehab.X2);

                // The distance tests use strict less-than, so a gap exactly equal to
                // CombineDistance keeps the spans apart.
                if (bContained || r1 < rCombineDistance || r2 < rCombineDistance || r3 < rCombineDistance || r4 < rCombineDistance)
                {
                    // The existing span is widened in place to the union of both spans, and the
                    // new span object is dropped.
                    if (pRehab.X1 > pCombinedRehab.X1)
                        pRehab.X1 = pCombinedRehab.X1;
                    if (pRehab.X2 < pCombinedRehab.X2)
                        pRehab.X2 = pCombinedRehab.X2;

                    // The grown span is merged again with any other span it now reaches.
                    int nIndex = pCombineRehabList.IndexOf(pRehab);
                    // The grown span is taken out of the list first so it cannot match itself in
                    // the recursive call. If it merges into another span it stays out; otherwise
                    // it goes back at its old index, keeping list order.
                    pCombineRehabList.RemoveAt(nIndex);
                    if (!IsRehabCombined(pRehab, pCombineRehabList))
                        pCombineRehabList.Insert(nIndex, pRehab);
                    // Returning at once keeps the foreach from going on over the list it just
                    // changed. True tells the caller the new span was absorbed and must not be
                    // added.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Prices each merged span once by its length, X2 - X1, and stores the result on the span.
        /// The point repair and lining subtotals are added to through the ref arguments, not reset.
        /// </summary>
        private double GetCombinedRehabCost(List<CombinedRehab> pCombineRehabList, RehabCostOption nRehabOption, ref double rPointRepairCost, ref double rLiningCost)
        {
            // With no merged spans the cost is 0, and the ref subtotals are left as they were.
            if (pCombineRehabList == null || pCombineRehabList.Count < 1)
                return 0;

            double rCost = 0;
            foreach (CombinedRehab pRehab in pCombineRehabList)
            {
                if (pRehab.CostRec == null)
                    continue;

                // Material and diameter are passed as empty and 0 here, unlike the per-condition
                // pricing, which passes the inspection's material and diameter.
                double rPointCost = AssetModule.GetRehabCost(pRehab.CostRec, "", 0, pRehab.X2 - pRehab.X1, 0, nRehabOption);
                rCost += rPointCost;
                if (!string.IsNullOrEmpty(pRehab.CostRec.Name))
                {
                    // Names are compared without regard to case through ToUpper; spans with any
                    // other name count only toward the returned total.
                    if (pRehab.CostRec.Name.ToUpper() == "POINT REPAIR")
                        rPointRepairCost = rPointRepairCost + rPointCost;
                    else if (pRehab.CostRec.Name.ToUpper() == "LINING")
                        rLiningCost = rLiningCost + rPointCost;
                }

                // The price is stored on the span so callers can read each merged repair's own
                // cost.
                pRehab.Cost = rPointCost;
            }

            return rCost;
        }

        private double GetCombinedRehabLength(List<CombinedRehab> pCombineRehabList)
        {
            if (pCombineRehabList == null || pCombineRehabList.Count < 1)
                return 0;

            double rTotalLength = 0;
            foreach (CombinedRehab pRehab in pCombineRehabList)
            {
                // Abs keeps each length positive. Spans without a cost record are still counted
                // here, although GetCombinedRehabCost skips them.
                double rLength = Math.Abs(pRehab.X2 - pRehab.X1);
                rTotalLength += rLength;
            }

            return rTotalLength;
        }

        /// <summary>
        /// Prices the draft repair for each coded condition. Conditions whose cost record has a
        /// CombineDistance are gathered into merged spans and priced once at the end. All others
        /// are priced on their own and also added to pRehabCoditionList. Totals are written to the
        /// inspection only when bPopulateCost is set.
        /// </summary>
        public bool CalculateDraftRehabCost(bool bPopulateCost, Inspection pInspection, List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts,
            RehabCostOption rehabCostOption, List<Condition> pRehabCoditionList, List<CombinedRehab> pCombineRehabList)
        {
            double rTotalCost = 0;
            double rPointRepairCost = 0;
            double rLiningCost = 0;
            int nRehabCount = 0;
            double rRehabLength = 0;

            // Returns false only when the inspection has no conditions list; otherwise it returns
            // true, even if nothing was priced.
            List<Condition> conditions = pInspection.Conditions;
            if (conditions == null)
                return false;

            // Diameter falls back from Width to Height, then to 8 when neither is positive.
            double rDiameter = pInspection.Width;
            if (rDiameter <= 0) rDiameter = pInspection.Height;
            if (rDiameter <= 0)
                rDiameter = 8;

            // rAddLength stays 0 for every pricing call in this method.
            double rAddLength = 0;

            foreach (Condition condition in conditions)
            {
                string sCode = condition.PACP_Code;
                if (string.IsNullOrEmpty(sCode))
                    continue;

                // Conditions whose code is not in the defect table are skipped here without a
                // message; CalculateConditionScore reports them.
                DefectCode pDefect = pDefectCodes.FirstOrDefault(x => x.Code == sCode);
                if(pDefect == null)
                {
                    continue;
                }

                // When populating, DraftRehabMethod is set from the defect code before pricing,
                // because the cost record lookup below is keyed by it. Without populating, the
                // condition's existing method is used.
                if(bPopulateCost)
                {
                    condition.DraftRehabMethod = pDefect.RehabMethod;
                    condition.Cost = 0;
                }

                double rValue = 0;
                RehabCost pRehabCost = null;

                // Checked once and used twice: to keep the repair out of merging, and to send its
                // cost to the direct totals below.
                bool bConnection = Condition.IsConnection(sCode);
                // For continuous defects only the finish record is priced, as any label not
                // starting with "F" is skipped. Its length runs from the matching start record and
                // is clamped at 0 if the distances are out of order.
                if (!string.IsNullOrWhiteSpace(condition.Continuous))
                {
                    if (condition.Continuous.Substring(0, 1).ToUpper() != "F")
                        continue;

                    // Without a start record nothing is priced. rValue stays 0, and the condition
                    // still reaches the direct-total step below with that 0.
                    Condition pStartCond = pInspection.GetStartContinuos(condition);
                    if (pStartCond != null)
                    {
                        double rLength = condition.Distance - pStartCond.Distance;
                        if (rLength < 0)
                            rLength = 0;

                        // The cost record is chosen with the unbuffered length; the buffer is
                        // added only after a record is found.
                        pRehabCost = AssetModule.GetRehabCostRec(condition.DraftRehabMethod, pInspection.Material,
                            rDiameter, rLength, rAddLength, rehabCostOption, pRehabCosts);
                        if (pRehabCost == null)
                        {
                            rValue = 0;
                        }
                        else
                        {
                            // The buffer is applied at both ends, so a 6 long run with buffer 1 is
                            // priced as 8.
                            if (pRehabCost.RehabBuffer > 0)
                            {
                                rLength = rLength + 2 * pRehabCost.RehabBuffer;
                            }

                            rValue = AssetModule.GetRehabCost(pRehabCost, pInspection.Material, rDiameter, rLength, rAddLength, rehabCostOption);
                            // A merged repair's rValue becomes only the condition's own Cost; the
                            // span is priced again in GetCombinedRehabCost and that price goes
                            // into the totals.
                            if (pRehabCost.CombineDistance > 0 && !bConnection)
                            {
                                CombinedRehab pCombinedRehab = new CombinedRehab();
                                pCombinedRehab.CostRec = pRehabCost;
                                // The span runs from start to finish, widened by the buffer at
                                // each end, so it matches the buffered length priced above.
                                pCombinedRehab.X1 = pStartCond.Distance - pRehabCost.RehabBuffer;
                                pCombinedRehab.X2 = condition.Distance + pRehabCost.RehabBuffer;

                                if (!IsRehabCombined(pCombinedRehab, pCombineRehabList))
                                    pCombineRehabList.Add(pCombinedRehab);
                            }
                            else
                            {
                                // Direct repairs add their count and length at once; merged spans
                                // are counted after the loop.
                                nRehabCount++;
                                rRehabLength = rRehabLength + rLength;
                            }
                        }

                        if (bPopulateCost)
                            condition.Cost = rValue;
                    }
                }
                else
                {
                    // A point defect has no length of its own, so its repair length is just the
                    // buffer at both ends.
                    pRehabCost = AssetModule.GetRehabCostRec(condition.DraftRehabMethod, pInspection.Material, rDiameter, 0, rAddLength, rehabCostOption, pRehabCosts);
                    if (pRehabCost != null)
                    {
                        // Example: buffer 1.5 gives a priced length of 3, centred on the
                        // condition's distance.
                        double rLength = pRehabCost.RehabBuffer * 2;

                        rValue = AssetModule.GetRehabCost(pRehabCost, pInspection.Material, rDiameter, rLength, rAddLength, rehabCostOption);
                        // Connections are never merged and always count as separate repairs.
                        if (pRehabCost.CombineDistance > 0 && !bConnection)
                        {
                            CombinedRehab pCombinedRehab = new CombinedRehab();
                            pCombinedRehab.CostRec = pRehabCost;
                            pCombinedRehab.X1 = condition.Distance - pRehabCost.RehabBuffer;
                            pCombinedRehab.X2 = condition.Distance + pRehabCost.RehabBuffer;

                            if (!IsRehabCombined(pCombinedRehab, pCombineRehabList))
                                pCombineRehabList.Add(pCombinedRehab);
                        }
                        else
                        {
                            nRehabCount++;
                            rRehabLength = rRehabLength + rLength;
                        }
                    }

                    if (bPopulateCost)
                        condition.Cost = rValue;
                }

                // Merged repairs are left out here because GetCombinedRehabCost adds their cost
                // after the loop.
                if(pRehabCost == null || pRehabCost.CombineDistance <=0 || bConnection)
                {
                    // Conditions with no cost record fall through to here too, adding 0 to the
                    // total.
                    rTotalCost = rTotalCost + rValue;
                    // Only conditions that have a draft method are added to pRehabCoditionList.
                    // The point repair and lining subtotals match the method name without regard
                    // to case.
                    if (condition != null && !string.IsNullOrEmpty(condition.DraftRehabMethod))
                    {
                        if (condition.DraftRehabMethod.ToUpper() == "POINT REPAIR")
                            rPointRepairCost = rPointRepairCost + rValue;
                        else if (condition.DraftRehabMethod.ToUpper() == "LINING")
                            rLiningCost = rLiningCost + rValue;

                        pRehabCoditionList.Add(condition);
                    }
                }
            }

            // Merged span costs are added to the total and to the subtotals whether or not
            // bPopulateCost is set.
            rTotalCost = rTotalCost + GetCombinedRehabCost(pCombineRehabList, rehabCostOption, ref rPointRepairCost, ref rLiningCost);
            if (bPopulateCost)
            {
                // Merged spans add their length and count to the totals only when the totals are
                // being written back.
                rRehabLength = rRehabLength + GetCombinedRehabLength(pCombineRehabList);
                if (pCombineRehabList != null)
                    nRehabCount = nRehabCount + pCombineRehabList.Count;

                pInspection.RehabCount = nRehabCount;
                // Length is rounded to 1 decimal and the money values to 2, only when they are
                // written back.
                pInspection.RehabLength = Math.Round(rRehabLength, 1);
                pInspection.TotalCost = Math.Round(rTotalCost, 2);
                pInspection.PointRepairCost = Math.Round(rPointRepairCost, 2);
                pInspection.LiningCost = Math.Round(rLiningCost, 2);
            }

            return true;
        }

        /// <summary>
        /// Scores every coded condition and rolls the scores up per inspection into total, mean,
        /// peak and quick score. This is done overall, and again separately for structural and
        /// O&amp;M defects. The draft repair cost is worked out first, and the loop below then sets
        /// DraftRehabMethod again for scored conditions.
        /// </summary>
        private bool CalculateConditionScore(List<Inspection> pInspections, List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts, bool bOverwriteScore = true)
        {
            // The repair cost option is read once from the registry default and cast to the enum
            // for every inspection.
            RehabCostOption rehabCostOption = (RehabCostOption)AssetService.GetInstance().AssetRegInfo.DefaultRehabCostMethod;

            foreach (Inspection insp in pInspections)
            {
                int nCount = 0;
                double nTotalScore = 0;
                string sHighestScoreWithCount = "";
                double rHighestScore = 0;
                int nHighestCount = 0;
                double rSecondScore = 0;
                int nSecondCount = 0;

                int nStructuralCount = 0;
                double rStructuralTotalScore = 0;
                string sStructuralScoreWithCount = "";
                double rStructuralScore = 0;
                int nStructuralScoreCount = 0;
                double rStructuralScore2 = 0;
                int nStructuralScoreCount2 = 0;

                int nOMCount = 0;
                double rOMTotalScore = 0;
                string sOMScoreWithCount = "";
                double rOMScore = 0;
                int nOMScoreCount = 0;
                double rOMScore2 = 0;
                int nOMScoreCount2 = 0;

                List<Condition> conditions = insp.Conditions;
                // Inspections without a conditions list keep their previous scores and costs.
                if (conditions == null)
                    continue;

                List<Condition> aDraftRehabCondition = new List<Condition>();
                List<CombinedRehab> aCombineRehab = new List<CombinedRehab>();
                // The draft cost pass runs first with populate on. It writes the per-condition
                // costs and the inspection's repair totals before any score is set.
                this.CalculateDraftRehabCost(true, insp, pDefectCodes, pRehabCosts, rehabCostOption, aDraftRehabCondition, aCombineRehab);

                foreach (Condition condition in conditions)
                {
                    string sCode = condition.PACP_Code;
                    if (string.IsNullOrEmpty(sCode))
                        continue;

                    // Every coded condition adds to the mean's divisor, even one whose code is not
                    // in the table and so adds no score.
                    nCount++;
                    if (!pDefectCodes.Any(x => x.Code == sCode))
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Inspection";
                        pMsgInfo.Table = "Condition";
                        pMsgInfo.AssetID = insp.InspectionID.ToString();
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.Field = "Code";
                        pMsgInfo.Description = "Could not find '" + sCode + "' in Defect Code table.";
                        ServiceModule.ShowMsg(pMsgInfo);
                        continue;
                    }

                    DefectCode pDefect = pDefectCodes.FirstOrDefault(x => x.Code == sCode);
                    if (pDefect == null)
                    {
                        continue;
                    }

                    // The defect's GetScore uses the condition's Value_Percent together with this
                    // clock size.
                    double rClockSize = condition.GetClockSize();

                    double rScore = 0;
                    // When overwriting is off, a stored non-zero score is kept. A zero score is
                    // always recalculated.
                    if (!bOverwriteScore && condition.Score != 0)
                        rScore = condition.Score;
                    else
                    {
                        rScore = pDefect.GetScore(condition.Value_Percent, rClockSize);
                    }

                    condition.Score = rScore;
                    //// Estimate draft rehab method:
                    condition.DraftRehabMethod = pDefect.RehabMethod;

                    nTotalScore = nTotalScore + rScore;

                    //// Calculate the total score, highest score, and 2nd highest score.
                    //// Update the Quick score.
                    if (rScore > rHighestScore)
                    {
                        // A new peak moves the old peak and its count down to second place.
                        // Example: scores 3, 5, 5, 4 end with peak 5 seen twice and second 4 seen
                        // once.
                        rSecondScore = rHighestScore;
                        nSecondCount = nHighestCount;
                        rHighestScore = rScore;
                        nHighestCount = 1;
                    }
                    else if (rScore == rHighestScore)
                    {
                        // A score of 0 while the peak is still 0 adds to the peak count, so an
                        // inspection whose scores are all zero gets peak 0 with the number of
                        // zeros as its count.
                        nHighestCount++;
                    }
                    else if (rScore > rSecondScore)
                    {
                        rSecondScore = rScore;
                        nSecondCount = 1;
                    }
                    else if (rScore == rSecondScore)
                    {
                        nSecondCount++;
                    }

                    //// Only populate structral score if the desfect type is specified.
                    //// We count the structural score even if it is zero.:
                    if (pDefect.DefectType == DefectCodeType.Structural)
                    {
                        // Structural and O&M keep the same top-two tracking over their own
                        // conditions only; defects of any other type feed only the overall
                        // figures.
                        nStructuralCount++;
                        rStructuralTotalScore = rStructuralTotalScore + rScore;

                        if (rScore > rStructuralScore)
                        {
                            rStructuralScore2 = rStructuralScore;
                            nStructuralScoreCount2 = nStructuralScoreCount;
                            rStructuralScore = rScore;
                            nStructuralScoreCount = 1;
                        }
                        else if (rScore == rStructuralScore)
                        {
                            nStructuralScoreCount++;
                        }
                        else if (rScore > rStructuralScore2)
                        {
                            rStructuralScore2 = rScore;
                            nStructuralScoreCount2 = 1;
                        }
                        else if (rScore == rStructuralScore2)
                        {
                            nStructuralScoreCount2++;
                        }

                    }
                    else if (pDefect.DefectType == DefectCodeType.OM)
                    {
                        nOMCount++;
                        rOMTotalScore = rOMTotalScore + rScore;

                        if (rScore > rOMScore)
                        {
                            rOMScore2 = rOMScore;
                            nOMScoreCount2 = nOMScoreCount;
                            rOMScore = rScore;
                            nOMScoreCount = 1;
                        }
                        else if (rScore == rOMScore)
                        {
                            nOMScoreCount++;
                        }
                        else if (rScore > rOMScore2)
                        {
                            rOMScore2 = rScore;
                            nOMScoreCount2 = 1;
                        }
                        else if (rScore == rOMScore2)
                        {
                            nOMScoreCount2++;
                        }

                    }

                }

                //// Populate result:
                sHighestScoreWithCount = GetQuickScore(rHighestScore, nHighestCount, rSecondScore, nSecondCount);
                // Each group gets its own quick score; a group with no conditions produces "0000".
                sStructuralScoreWithCount = GetQuickScore(rStructuralScore, nStructuralScoreCount, rStructuralScore2, nStructuralScoreCount2);
                sOMScoreWithCount = GetQuickScore(rOMScore, nOMScoreCount, rOMScore2, nOMScoreCount2);

                insp.TotalScore = nTotalScore;
                // The means are reset to 0 before dividing, so an inspection with no coded
                // conditions never keeps an old mean. Example: scores 3 and 5 plus one unknown
                // code give 8 / 3 = 2.7.
                insp.MeanScore = 0;
                if (nCount > 0)
                    insp.MeanScore = Math.Round(nTotalScore / nCount, 1);

                insp.QuickScore = sHighestScoreWithCount.ToString();
                // PeakScore is the highest condition score, or 0 when nothing was scored.
                insp.PeakScore = rHighestScore;

                insp.StructuralTotalScore = rStructuralTotalScore;
                insp.StructuralMeanScore = 0;
                if (nStructuralCount > 0)
                    insp.StructuralMeanScore = Math.Round(rStructuralTotalScore / nStructuralCount, 1);
                insp.StructuralQuickScore = sStructuralScoreWithCount;
                insp.StructuralPeakScore = rStructuralScore;

                insp.OMTotalScore = rOMTotalScore;
                insp.OMMeanScore = 0;
                if (nOMCount > 0)
                    insp.OMMeanScore = Math.Round(rOMTotalScore / nOMCount, 1);
                insp.OMQuickScore = sOMScoreWithCount;
                insp.OMPeakScore = rOMScore;
            }
            return true;
        }

        /// <summary>
        /// Finds the start record of a continuous defect by turning every "F" in the finish label
        /// into "S". For example, "F01" becomes "S01".
        /// </summary>
        private Condition GetStartContinuos(Condition pFinishCondition, List<Condition> conditions)
        {
            if (pFinishCondition == null)
                return null;

            string sContinous = pFinishCondition.Continuous;
            if (string.IsNullOrEmpty(sContinous))
                return null;

            // Every F is replaced, not only the first, and the match ignores case. Example: "f1"
            // becomes "S1" and matches a start labelled "s1". Returns null when no start exists.
            string sStartLabel = sContinous.ToUpper().Replace("F", "S");
            return conditions.FirstOrDefault(p => !string.IsNullOrEmpty(p.Continuous) && p.Continuous.ToUpper() == sStartLabel);
        }
 
        /// <summary>
        /// Builds the quick-score text: peak score, its count, second score, its count. Counts
        /// above 9 become letters, so 10 is 'A' and 11 is 'B'. Example: peak 5 seen 12 times and
        /// second 4 seen 3 times gives "5C43".
        /// </summary>
        private string GetQuickScore(double nHighestScore, int nHighestCount, double n2ndScore, int n2ndCount)
        {
            string sQuickScore = "";

            // Scores use default double formatting and the parts have no separator, so a score of
            // 2.5 puts "2.5" into the text.
            sQuickScore = nHighestScore.ToString();
            if (nHighestCount > 9)
                sQuickScore = sQuickScore + Convert.ToChar(65 + nHighestCount - 10);
            else
                sQuickScore = sQuickScore + nHighestCount;

            // The second score and its count are always added. Example: peak 4 seen once with
            // nothing else gives "4100".
            sQuickScore = sQuickScore + n2ndScore;
            if (n2ndCount > 9)
                sQuickScore = sQuickScore + Convert.ToChar(65 + n2ndCount - 10);
            else
                sQuickScore = sQuickScore + n2ndCount;

            return sQuickScore;
        }

        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null)
                return;

            Inspection insp = gridMaster.GetFocusedRow() as Inspection;
            if (insp == null)
                return;

            if (string.IsNullOrEmpty(insp.PipeID))
            {
                ServiceModule.ShowMsg("Pipe ID is empty.", MessageCategory.OperationMessage);
                return;
            }

            // Looks the pipe up by the inspection's PipeID, which validation fills in. When a
            // feature is found, its data is read into the document window for this inspection.
            Feature pFeature = await AssetModule.SelectPipeByID(insp.PipeID);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(pFeature, insp);
            }
        }
    }
}
