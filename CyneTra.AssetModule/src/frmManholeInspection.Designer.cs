using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using CyneTra.Core.Common;
using DevExpress.XtraEditors;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Survey;
using DevExpress;
using DevExpress.XtraTreeList;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Dialogs;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using DevExpress.Utils;

namespace CyneTra.AssetModule
{
    public partial class frmManholeInspection : System.Windows.Forms.Form
    {
        private void ResolveIDConflicts(List<ManholeInspection> pInspections, List<ManholeCondition> pConditions)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1) return;
            long nMaxInspID = m_pInspectionInfo.Inspections.Max(p => p.InspectionID);

            //AGOL IDs may be greater than server IDs, so need to increase new ID to avoid duplicating
            if (pInspections != null) nMaxInspID += pInspections.Count;

            foreach (var item in pInspections)
            {
                if (m_pInspectionInfo.Inspections.Any(p => p.InspectionID == item.InspectionID))
                {
                    nMaxInspID = nMaxInspID + 1;
                    ServiceModule.ShowMsg("Inspection ID '" + item.InspectionID.ToString() + "' has existed.  It has been changed to '" + nMaxInspID.ToString() + "' to avoid duplication.", MessageCategory.Warning);
                    
                    List<ManholeCondition> mapPlanProps = pConditions.Where(p => p.InspectionID == item.InspectionID).ToList();
                    mapPlanProps.ForEach(p => p.InspectionID = nMaxInspID);

                    item.InspectionID = nMaxInspID;
                   
                }
            }
        }

        private async void btnValidate_Click(object sender, EventArgs e)
        {
            await ValidateInspectionAsync(m_pInspectionInfo.Inspections);
            m_bDirty = true;
            btnSave.Enabled = true;
        }

        private async System.Threading.Tasks.Task ValidateInspectionAsync(List<ManholeInspection> pInspections)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

            string sAssetLayer = pAssetReginfo.GetJunctionLayerMappingInfo().LayerName;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Could not find asset data.", MessageCategory.Error);
                return;
            }
            string sIDField = pAssetReginfo.GetJunctionLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
                return;
            }

            FeatureLayer assetlayer = MapView.Active.Map.FindLayers(sAssetLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not open asset data.", MessageCategory.Error);
                return;
            }

            ArcGIS.Core.Data.TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(assetlayer);

            await QueuedTask.Run(async () =>
            {
                int nAssetIDField = pAssetDefinition.FindField(sIDField);
                if (nAssetIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find asset ID field '" + sIDField + "' in asset layer.", MessageCategory.Warning);
                    return;
                }

                foreach (ManholeInspection item in pInspections)
                {
                    MsgInfo pMsgInfo = new MsgInfo();
                    pMsgInfo.IsValidation = true;
                    pMsgInfo.ValidationCategory = "Inspection";
                    pMsgInfo.Table = "Inspection";
                    pMsgInfo.AssetID = item.InspectionID.ToString();

                    RowCursor pAssetCursor = await LayerWrapper.Search(assetlayer, sIDField + "='" + item.Manhole_Number?.Replace("'", "''") + "'");
                    if (pAssetCursor == null || !pAssetCursor.MoveNext())
                    {
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.Field = "AssetId";
                        pMsgInfo.Description = "Could not locate inspected manhole.";
                        ServiceModule.ShowMsg(pMsgInfo);
                    }
                    else
                    {
                        Row pRow = pAssetCursor.Current;
                        string sPipeId = (string)pRow[nAssetIDField];

                        item.AssetId = sPipeId;
                    }
                }
            });

            gridMaster.RefreshData();
        }

        private void btnHoloView_Click(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null) return;
            ManholeInspection pInspection = gridMaster.GetFocusedRow() as ManholeInspection;
            ServiceModule.DrawInspection(new HoloViewInfo(pInspection, null, true, 0, false));
        }

        private void btnDefectCode_Click(object sender, EventArgs e)
        {
            AssetModule.LuanchDefectCode(null);
        }

        private void btnRehabCost_Click(object sender, EventArgs e)
        {
            AssetModule.LuanchRehabCost();
        }

        private void btnScore_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;
            ServiceModule.ShowMsg("Score and Rehab started.", MessageCategory.Warning);

            var pWorkflow = new ServiceInspection.SewerInspectionWorkflow();
            var result = pWorkflow.RunManhole(m_pInspectionInfo);
            if (result.ScoredInspectionCount > 0)
            {
                gridMaster.RefreshData();

                m_bDirty = true;

                btnSave.Enabled = true;
                ServiceModule.ShowMsg("Score and Rehab completed.", MessageCategory.Warning);
            }
            Cursor.Current = Cursors.Default;
        }

        private bool CalculateConditionScore(List<ManholeInspection> pInspections, List<DefectCode> pDefectCodes, List<Core.Rehab.RehabCost> pRehabCosts, bool bOverwriteScore = true)
        {
            RehabCostOption rehabCostOption = (RehabCostOption)AssetService.GetInstance().AssetRegInfo.DefaultRehabCostMethod;

            double rTotalScore = 0;
            double rMaxScore = 0;
            int nMaxScoreCount = 0;
            double rSecondScore = 0;
            int nSecondScoreCount = 0;

            double rMSTotalScore = 0;
            double rMSMaxScore = 0;
            int nMSMaxScoreCount = 0;
            double rMSSecondScore = 0;
            int nMSSecondScoreCount = 0;

            double rOMTotalScore = 0;
            double rOMMaxScore = 0;
            int nOMMaxScoreCount = 0;
            double rOMSecondScore = 0;
            int nOMSecondScoreCount = 0;
            double rTotalBaseRehabCost = 0;
            double rPointRepairTotalRehabCost = 0;
            double rLiningTotalRehabCost = 0;


            foreach (ManholeInspection item in pInspections)
            {
                int nConditionCount = 0;
                rTotalScore = 0;
                string sQuickScore = "";
                rMaxScore = 0;
                nMaxScoreCount = 0;
                rSecondScore = 0;
                nSecondScoreCount = 0;

                rMSTotalScore = 0;
                rMSMaxScore = 0;
                nMSMaxScoreCount = 0;
                rMSSecondScore = 0;
                nMSSecondScoreCount = 0;
                int nMSCount = 0;

                rOMTotalScore = 0;
                rOMMaxScore = 0;
                nOMMaxScoreCount = 0;
                rOMSecondScore = 0;
                nOMSecondScoreCount = 0;
                int nOMCount = 0;

                rTotalBaseRehabCost = 0;
                rPointRepairTotalRehabCost = 0;
                rLiningTotalRehabCost = 0;

                if (item.Conditions == null) continue;
                foreach (ManholeCondition condition in item.Conditions)
                {
                    string sCode = condition.MACP_Code;
                    if (string.IsNullOrEmpty(sCode)) continue;

                    nConditionCount += 1;

                    if (!pDefectCodes.Any(x => x.Code == sCode))
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Inspection";
                        pMsgInfo.Table = "Condition";
                        pMsgInfo.AssetID = item.InspectionID.ToString();
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.Field = "PACP_Code";
                        pMsgInfo.Description = "Could not find '" + sCode + "' in Defect Code table.";
                        ServiceModule.ShowMsg(pMsgInfo);

                        continue;
                    }

                    double rDefectScore = condition.Grade;
                    condition.DraftRehabMethod = pDefectCodes.Where(x => x.Code == sCode).FirstOrDefault().RehabMethod;

                    // rehab cost
                    condition.Cost = 0;
                    double rHoleVal = item.Cover_Size;
                    if (rHoleVal <= 0) rHoleVal = item.Wall_Diam;
                    if (rHoleVal <= 0) rHoleVal = 8;

                    double rLength = 0;
                    if (!string.IsNullOrWhiteSpace(condition.Continuous))
                    {
                        if (condition.Continuous.Substring(0, 1).ToUpper() == "F")
                        {
                            // part of continuous defect
                            ManholeCondition pStartCondition = GetStartContinuos(condition, item.Conditions);
                            if (pStartCondition != null)
                            {
                                double rContinuousLength = condition.Distance - pStartCondition.Distance;
                                if (rContinuousLength < 0) rContinuousLength = 0;

                                condition.Cost = AssetModule.GetRehabCost(condition.DraftRehabMethod, item.Wall_Material, rHoleVal, rLength, rContinuousLength, rehabCostOption, pRehabCosts);
                            }
                        }
                    }
                    else
                    {
                        condition.Cost = AssetModule.GetRehabCost(condition.DraftRehabMethod, item.Wall_Material == null ? "" : item.Wall_Material, rHoleVal, 0, rLength, rehabCostOption, pRehabCosts);
                    }

                    rTotalBaseRehabCost += condition.Cost;
                    if (condition != null && !string.IsNullOrEmpty(condition.DraftRehabMethod))
                    {
                        if (condition.DraftRehabMethod.ToUpper() == "POINT REPAIR") rPointRepairTotalRehabCost += condition.Cost;
                        else if (condition.DraftRehabMethod.ToUpper() == "LINING") rLiningTotalRehabCost += condition.Cost;
                    }


                    rTotalScore += rDefectScore;

                    if (rDefectScore > rMaxScore)
                    {
                        rSecondScore = rMaxScore;
                        nSecondScoreCount = nMaxScoreCount;

                        rMaxScore = rDefectScore;
                        nMaxScoreCount = 1;
                    }
                    else if (rDefectScore == rMaxScore) nMaxScoreCount += 1;
                    else if (rDefectScore > rSecondScore)
                    {
                        rSecondScore = rDefectScore;
                        nSecondScoreCount = 1;
                    }
                    else if (rDefectScore == rSecondScore) nSecondScoreCount += 1;

                    DefectCodeType nDefectType = pDefectCodes.Where(x => x.Code == sCode).FirstOrDefault().DefectType;
                    if (nDefectType == DefectCodeType.MS)
                    {
                        nMSCount += 1;
                        rMSTotalScore += rDefectScore;

                        if (rDefectScore > rMSMaxScore)
                        {
                            rMSSecondScore = rMSMaxScore;
                            nMSSecondScoreCount = nMSMaxScoreCount;

                            rMSMaxScore = rDefectScore;
                            nMSMaxScoreCount = 1;
                        }
                        else if (rDefectScore == rMSMaxScore) nMSMaxScoreCount += 1;
                        else if (rDefectScore > rMSSecondScore)
                        {
                            rMSSecondScore = rDefectScore;
                            nMSSecondScoreCount = 1;
                        }
                        else if (rDefectScore == rMSSecondScore) nMSSecondScoreCount += 1;
                    }
                    else if (nDefectType == DefectCodeType.OM)
                    {
                        nOMCount += 1;
                        rOMTotalScore += rDefectScore;

                        if (rDefectScore > rOMMaxScore)
                        {
                            rOMSecondScore = rOMMaxScore;
                            nOMSecondScoreCount = nOMMaxScoreCount;

                            rOMMaxScore = rDefectScore;
                            nOMMaxScoreCount = 1;
                        }
                        else if (rDefectScore == rOMMaxScore) nOMMaxScoreCount += 1;
                        else if (rDefectScore > rOMSecondScore)
                        {
                            rOMSecondScore = rDefectScore;
                            nOMSecondScoreCount = 1;
                        }
                        else if (rDefectScore == rOMSecondScore) nOMSecondScoreCount += 1;
                    }
                }

                sQuickScore = GetQuickScore(rMaxScore, nMaxScoreCount, rSecondScore, nSecondScoreCount);
                string sMSQuickScore = GetQuickScore(rMSMaxScore, nMSMaxScoreCount, rMSSecondScore, nMSSecondScoreCount);
                string sOMQuickScore = GetQuickScore(rOMMaxScore, nOMMaxScoreCount, rOMSecondScore, nOMSecondScoreCount);

                item.TotalScore = rTotalScore;
                item.MeanScore = 0;
                if (nConditionCount > 0) item.MeanScore = Math.Round(rTotalScore / nConditionCount, 1);

                item.QuickScore = sQuickScore;
                item.PeakScore = rMaxScore;

                item.StructuralTotalScore = rMSTotalScore;
                item.StructuralMeanScore = 0;
                if (nMSCount > 0) item.StructuralMeanScore = Math.Round(rMSTotalScore / nMSCount, 1);
                item.StructuralQuickScore = sMSQuickScore;
                item.StructuralPeakScore = rMSMaxScore;

                item.OMTotalScore = rOMTotalScore;
                item.OMMeanScore = 0;
                if (nOMCount > 0) item.OMMeanScore = Math.Round(rOMTotalScore / nOMCount, 1);
                item.OMQuickScore = sOMQuickScore;
                item.OMPeakScore = rOMMaxScore;

                item.TotalCost = Math.Round(rTotalBaseRehabCost, 2);
                item.PointRepairCost = Math.Round(rPointRepairTotalRehabCost, 2);
                item.LiningCost = Math.Round(rLiningTotalRehabCost, 2);
            }

            return true;
        }

        private ManholeCondition GetStartContinuos(ManholeCondition pFinishCondition, List<ManholeCondition> conditions)
        {
            if (pFinishCondition == null) return null;
            string sFinishLabel = pFinishCondition.Continuous;
            if (string.IsNullOrEmpty(sFinishLabel)) return null;

            string sStartLabel = sFinishLabel.ToUpper().Replace("F", "S");

            return conditions.FirstOrDefault(p => !string.IsNullOrEmpty(p.Continuous) && p.Continuous.ToUpper() == sStartLabel);
        }

        /// <summary>
        /// Builds one draft rehab result per individual authored condition, then merges results for each
        /// asset so overlapping conditions are combined.
        /// </summary>
        /// <param name="sInspName">Inspection type label stored on each draft rehab row.</param>
        /// <param name="pInspections">Inspections to evaluate, including both point and continuous rows.</param>
        /// <param name="pDefectCodes">Defect code lookup used when a condition does not yet contain a draft rehab method.</param>
        /// <param name="pRehabCosts">Rehab cost lookup used to estimate individual and merged costs.</param>
        /// <param name="rehabCostOption">Cost rule used when the active value at a location can change the rehab treatment.</param>
        /// <returns>Aggregated draft rehab results.</returns>
        public List<DraftRehabResult> BuildDraftRehabResults(string sInspName, List<ManholeInspection> pInspections, List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts, RehabCostOption rehabCostOption)
        {
            var results = new List<DraftRehabResult>();
            if (pInspections == null || pInspections.Count < 1) return results;

            var grouped = pInspections
                .Where(p => p != null && p.Active && !string.IsNullOrWhiteSpace(p.AssetId))
                .GroupBy(p => p.AssetId, StringComparer.OrdinalIgnoreCase);

            foreach (var nGroupInsp in grouped)
            {
                var pManholeInspections = nGroupInsp.ToList();

                var assetResults = new List<DraftRehabResult>();
                foreach (var item in pManholeInspections)
                {
                    assetResults.AddRange(BuildInspectionDraftRehabResults(sInspName, item, pDefectCodes, pRehabCosts, rehabCostOption));
                }

                results.AddRange(MergeDraftRehabResultsForManhole(assetResults, pManholeInspections, pRehabCosts, rehabCostOption));
            }

            return results;
        }

        private List<DraftRehabResult> BuildInspectionDraftRehabResults(string sInspName, ManholeInspection item, List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts, RehabCostOption rehabCostOption)
        {
            var results = new List<DraftRehabResult>();
            if (item == null || !item.Active) return results;
            if (item.Conditions == null || item.Conditions.Count < 1) return results;

            foreach (ManholeCondition pCondition in item.Conditions)
            {
                if (pCondition == null || string.IsNullOrWhiteSpace(pCondition.MACP_Code)) continue;

                // Prefer an explicitly authored draft method. Defect-code metadata is only a
                // fallback for conditions that have not yet been assigned a method.
                if (string.IsNullOrWhiteSpace(pCondition.DraftRehabMethod))
                {
                    DefectCode pDefectCode = pDefectCodes?.FirstOrDefault(p => p != null && string.Equals(p.Code, pCondition.MACP_Code, StringComparison.OrdinalIgnoreCase));
                    if (!string.IsNullOrWhiteSpace(pDefectCode?.RehabMethod))
                    {
                        pCondition.DraftRehabMethod = pDefectCode.RehabMethod;
                    }
                }
                if (string.IsNullOrWhiteSpace(pCondition.DraftRehabMethod) ||
                    (!string.IsNullOrWhiteSpace(pCondition.Continuous) && !pCondition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                double rDiameter = GetManholeDraftRehabDiameter(item);
                double rActiveValue = 0.0;
                RehabCost pCostRec = AssetModule.GetRehabCostRec(pCondition.DraftRehabMethod, item.Wall_Material, rDiameter, rActiveValue, pRehabCosts);
                if (pCostRec == null)
                {
                    continue;
                }

                GetDraftConditionRehabManholeRange(item, pCondition, pCostRec, out double rIndividualDistance, out double rIndividualLength);

                results.Add(new DraftRehabResult
                {
                    AssetID = item.AssetId,
                    InspectionName = sInspName,
                    InspectionID = item.InspectionID,
                    InspectionIDs = item.InspectionID > 0 ? item.InspectionID.ToString() : string.Empty,
                    ConditionIDs = GetIndividualDraftRehabConditionIds(item, pCondition),
                    ComponentIDs = GetIndividualDraftRehabComponentIds(item, pCondition),
                    Distance = rIndividualDistance,
                    Length = rIndividualLength,
                    Code = GetIndividualDraftRehabCode(item, pCondition),
                    DraftRehabMethod = pCondition.DraftRehabMethod,
                    Cost = AssetModule.GetRehabCost(pCostRec, item.Wall_Material, rDiameter, rIndividualLength, rActiveValue, rehabCostOption),
                    isConnection = ManholeCondition.IsConnection(pCondition.MACP_Code) ? 1 : 0
                });
            }

            return results;
        }

        private List<DraftRehabResult> MergeDraftRehabResultsForManhole(
            List<DraftRehabResult> pResults,
            List<ManholeInspection> pManholeInspections,
            List<RehabCost> pRehabCosts,
            RehabCostOption rehabCostOption)
        {
            var merged = new List<DraftRehabResult>();
            if (pResults == null || pResults.Count < 1) return merged;

            foreach (DraftRehabResult pResult in pResults
                .Where(p => p != null && !string.IsNullOrWhiteSpace(p.AssetID) && !string.IsNullOrWhiteSpace(p.DraftRehabMethod))
                .OrderBy(p => p.AssetID)
                .ThenBy(p => p.DraftRehabMethod)
                .ThenBy(p => p.Distance))
            {
                RehabCost pCostRec = GetDraftRehabResultCostRec(pResult, pManholeInspections, pRehabCosts);
                double rCombineDistance = pCostRec?.CombineDistance ?? 0.0;
                DraftRehabResult pExisting = merged.FirstOrDefault(p => CanMergeDraftRehabResults(p, pResult, rCombineDistance));

                if (pExisting == null)
                {
                    merged.Add(CopyDraftRehabResult(pResult));
                    continue;
                }

                MergeDraftRehabResult(pExisting, pResult, pCostRec, pManholeInspections, rehabCostOption);
            }

            foreach (DraftRehabResult pResult in merged)
            {
                ManholeInspection pInspection = ResolveDraftRehabInspection(pResult, pManholeInspections);
                ClampDraftRehabResultToManholeLength(pResult, GetManholeDraftRehabLength(pInspection));

                RehabCost pCostRec = GetDraftRehabResultCostRec(pResult, pManholeInspections, pRehabCosts);
                UpdateMergedDraftRehabCost(pResult, pCostRec, pManholeInspections, rehabCostOption);
            }

            return merged;
        }

        private static void GetDraftConditionRehabManholeRange(ManholeInspection pInspection, ManholeCondition pCondition, RehabCost pCostRec, out double rDistance, out double rLength)
        {
            rDistance = 0.0;
            rLength = 0.0;
            if (pInspection == null || pCondition == null || pCostRec == null) return;

            double rManholeLength = GetManholeDraftRehabLength(pInspection);
            double rStartDistance = pCondition.Distance;
            double rFinishDistance = pCondition.Distance;
            if (!string.IsNullOrWhiteSpace(pCondition.Continuous))
            {
                if (!pCondition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase)) return;
                ManholeCondition pStartCondition = GetStartContinuous(pInspection, pCondition);
                if (pStartCondition == null) return;

                rStartDistance = pStartCondition.Distance;
                rFinishDistance = pCondition.Distance;
            }

            double rConditionStart = ClampDraftRehabDistance(Math.Min(rStartDistance, rFinishDistance) - pCostRec.RehabBuffer, rManholeLength);
            double rConditionFinish = ClampDraftRehabDistance(Math.Max(rStartDistance, rFinishDistance) + pCostRec.RehabBuffer, rManholeLength);

            rDistance = Math.Min(rConditionStart, rConditionFinish);
            rLength = Math.Abs(rConditionFinish - rConditionStart);
        }

        private static double ClampDraftRehabDistance(double rDistance, double rManholeLength)
        {
            if (rDistance < 0) return 0;
            if (rManholeLength > 0 && rDistance > rManholeLength) return rManholeLength;
            return rDistance;
        }

        private static double GetManholeDraftRehabLength(ManholeInspection pInspection)
        {
            if (pInspection == null) return 0;
            if (pInspection.Grade_to_Invert > 0) return pInspection.Grade_to_Invert;
            if (pInspection.Rim_to_Invert > 0) return pInspection.Rim_to_Invert;
            if (pInspection.Wall_Depth > 0) return pInspection.Wall_Depth;
            if (pInspection.Conditions != null && pInspection.Conditions.Count > 0)
            {
                return pInspection.Conditions.Max(p => p?.Distance ?? 0.0);
            }
            return 0;
        }

        private static double GetManholeDraftRehabDiameter(ManholeInspection pInspection)
        {
            if (pInspection == null) return 8.0;
            double rDiameter = pInspection.Cover_Size;
            if (rDiameter <= 0) rDiameter = pInspection.Wall_Diam;
            if (rDiameter <= 0) rDiameter = pInspection.Frame_Clear_Open_Diam;
            if (rDiameter <= 0) rDiameter = 8.0;
            return rDiameter;
        }

        private static ManholeCondition GetStartContinuous(ManholeInspection pInspection, ManholeCondition pFinishCondition)
        {
            if (pInspection?.Conditions == null || pFinishCondition == null) return null;
            string sFinishLabel = pFinishCondition.Continuous;
            if (string.IsNullOrWhiteSpace(sFinishLabel)) return null;

            string sStartLabel = sFinishLabel.Trim().ToUpper().Replace("F", "S");

            return pInspection.Conditions.FirstOrDefault(p =>
                !string.IsNullOrWhiteSpace(p?.Continuous) &&
                p.Continuous.Trim().ToUpper() == sStartLabel);
        }

        private static string GetIndividualDraftRehabConditionIds(ManholeInspection pInspection, ManholeCondition pCondition)
        {
            if (pCondition == null) return string.Empty;

            var pConditionIds = new SortedSet<long>();
            if (!string.IsNullOrWhiteSpace(pCondition.Continuous) &&
                pCondition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                ManholeCondition pStartCondition = GetStartContinuous(pInspection, pCondition);
                if (pStartCondition?.ConditionID > 0) pConditionIds.Add(pStartCondition.ConditionID);
            }

            if (pCondition.ConditionID > 0) pConditionIds.Add(pCondition.ConditionID);
            return string.Join(",", pConditionIds);
        }

        private static string GetIndividualDraftRehabCode(ManholeInspection pInspection, ManholeCondition pCondition)
        {
            if (pCondition == null) return string.Empty;

            var pCodes = new List<string>();
            if (!string.IsNullOrWhiteSpace(pCondition.Continuous) &&
                pCondition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                ManholeCondition pStartCondition = GetStartContinuous(pInspection, pCondition);
                if (!string.IsNullOrWhiteSpace(pStartCondition?.MACP_Code)) pCodes.Add(pStartCondition.MACP_Code);
            }
            if (!string.IsNullOrWhiteSpace(pCondition.MACP_Code)) pCodes.Add(pCondition.MACP_Code);

            return string.Join(",", pCodes.Where(item => !string.IsNullOrWhiteSpace(item)).Distinct(StringComparer.OrdinalIgnoreCase));
        }
    }
}
