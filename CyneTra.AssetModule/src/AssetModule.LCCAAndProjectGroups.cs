/*
 * Answers threshold queries that pick asset IDs from inspections and draft rehab results, checks
 * that a tree of process steps branches correctly, and runs a 100-year life-cycle cost analysis
 * for pipe assets. It also totals risk results by level and opens the project grouping and project
 * report dialogs. LuanchLCCA opens the LCCA form only when the active asset type is the pipe type,
 * and RunLCCAAsync then reads every asset on the active layer. For each asset it builds yearly
 * costs from time-zero costs and picks the age with the lowest total. The project report path
 * loads stored project data on a background worker behind a progress dialog, shows the report, and
 * then writes the data back. Most methods read shared settings from the AssetService singleton and
 * its AssetRegInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;
using Column = DevExpress.XtraGrid.Columns.GridColumn;
using MapView = ArcGIS.Desktop.Mapping.MapView;
using System.Runtime.CompilerServices;
using ArcGIS.Desktop.Layouts;
using gmaps = ArcGIS.Desktop.Mapping;
using mapping = ArcGIS.Desktop.Core;
using DevExpress.XtraGrid.Views.Grid;
using System.Text.Json;
using TelraTec.Model;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : Prism.Modularity.IModule
    {
        /// <summary>
        /// Returns the asset IDs that pass the special query in pQueryInfo. Each case except
        /// SurveyedYes builds a map from asset ID to a value (a count, a length or a cost) with a
        /// helper. It then keeps each listed asset whose value, or whose percentage of length or
        /// cost, is at least SQValue. Assets missing from the map are skipped. Null inspections
        /// give an empty list, as do a null asset list, an unhandled query type and NoValidation.
        /// </summary>
        private static List<string> GetSpecialQueryYesAssetList(List<ManholeInspection> pInspections, QueryInfo pQueryInfo, List<RehabAssetInfo> pAssetInfoList, RehabCostOption rehabCostOption, List<RehabCost> pCostTable, double rBuffer)
        {
            List<string> ssPipeAssetIDs = new List<string>();
            if (pInspections != null)
            {
                // Only the draft cases below load draft rehab results, so the inspection-based
                // queries never fetch them.
                List<DraftRehabResult> pDraftRehabs = null;
                switch (pQueryInfo.SQType)
                {
                    // No threshold applies here and the asset list is not used. An asset inspected
                    // more than once is added once per inspection, so IDs can repeat.
                    case SpecialQuery.SurveyedYes:
                        //get list from condition assessment yes inspection list
                        foreach (ManholeInspection pInspection in pInspections)
                        {
                            if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;

                            ssPipeAssetIDs.Add(pInspection.AssetId);
                        }
                        break;
                    // Surveyed length is taken as a percentage of the asset length. For example,
                    // 150 surveyed on a 200-long asset is 75, which passes an SQValue of 70.
                    // Assets with zero or negative length are skipped before the division.
                    case SpecialQuery.SurveyedLengthPercent:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> mapSurveyedLengths = GetSurveyLength(pInspections);

                            //match the assetid
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapSurveyedLengths.ContainsKey(pAsset.AssetID)) continue;
                                double dAssetLength = pAsset.Length;
                                if (dAssetLength <= 0) continue;
                                //calculate percentage
                                if (100 * (mapSurveyedLengths[pAsset.AssetID] / dAssetLength) >= pQueryInfo.SQValue) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    // The defect count for each asset is compared directly with SQValue, with no
                    // scaling by length; SQValueType is handed on to the counting helper.
                    case SpecialQuery.DefectCount:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> mapDefectCounts = GetDefectCount(pInspections, pQueryInfo.SQValueType);

                            //match the assetid
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapDefectCounts.ContainsKey(pAsset.AssetID)) continue;
                                if (mapDefectCounts[pAsset.AssetID] >= pQueryInfo.SQValue) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // This case needs a non-empty SQValueType and passes rBuffer to the defect
                    // length helper. Defect length is then treated as a percentage of asset
                    // length, as in the surveyed length case.
                    case SpecialQuery.DefectLengthPercent:
                        if (pAssetInfoList != null && !string.IsNullOrEmpty(pQueryInfo.SQValueType))
                        {
                            Dictionary<string, double> mapDefectLengths = GetDefectLength(pInspections, pQueryInfo.SQValueType, rBuffer);

                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapDefectLengths.ContainsKey(pAsset.AssetID)) continue;

                                double dAssetLength = pAsset.Length;
                                if (dAssetLength <= 0) continue;

                                if (100 * (mapDefectLengths[pAsset.AssetID] / dAssetLength) >= pQueryInfo.SQValue) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // This case needs a non-empty SQValueType. Draft rehab length of that type is
                    // taken as a percentage of asset length.
                    case SpecialQuery.DraftLengthPercent:
                        if (pAssetInfoList != null && !string.IsNullOrEmpty(pQueryInfo.SQValueType))
                        {
                            pDraftRehabs = pDraftRehabs ?? GetActiveDraftRehabResults(0); //no filter for draft type
                            Dictionary<string, double> mapRehabs = GetDraftRehabLength(pDraftRehabs, pQueryInfo.SQValueType);

                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapRehabs.ContainsKey(pAsset.AssetID)) continue;

                                double dAssetLength = pAsset.Length;
                                if (dAssetLength <= 0) continue;

                                if (100 * (mapRehabs[pAsset.AssetID] / dAssetLength) >= pQueryInfo.SQValue) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // This case uses the same length percentage test, but unlike
                    // DraftLengthPercent it does not require SQValueType to be set before passing
                    // it on.
                    case SpecialQuery.DraftLengthPercentAll:
                        if (pAssetInfoList != null)
                        {
                            pDraftRehabs = pDraftRehabs ?? GetActiveDraftRehabResults(0); //no filter for draft type
                            Dictionary<string, double> mapTotalRehabs = GetDraftRehabLength(pDraftRehabs, pQueryInfo.SQValueType);

                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapTotalRehabs.ContainsKey(pAsset.AssetID)) continue;

                                double dAssetLength = pAsset.Length;
                                if (dAssetLength <= 0) continue;

                                if (100 * (mapTotalRehabs[pAsset.AssetID] / dAssetLength) >= pQueryInfo.SQValue) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // The number of draft rehabs per asset is compared directly with SQValue.
                    case SpecialQuery.DraftTimes:
                        if (pAssetInfoList != null)
                        {
                            pDraftRehabs = pDraftRehabs ?? GetActiveDraftRehabResults(0); //no filter for draft type
                            Dictionary<string, double> mapRehabs = GetDraftRehabCount(pDraftRehabs, pQueryInfo.SQValueType);

                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapRehabs.ContainsKey(pAsset.AssetID)) continue;
                                if (mapRehabs[pAsset.AssetID] >= pQueryInfo.SQValue) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // Draft rehab cost is compared with SQValue percent of the asset's replacement
                    // cost. For example, with a replacement cost of 10000 and an SQValue of 60 the
                    // bar is 6000, so a draft cost of 6500 passes. Assets whose draft cost is zero
                    // or less are skipped.
                    case SpecialQuery.DraftCostPercentAll:
                        if (pAssetInfoList != null)
                        {
                            pDraftRehabs = pDraftRehabs ?? GetActiveDraftRehabResults(0); //no filter for draft type
                            Dictionary<string, double> mapTotalRehabs = GetDraftRehabCost(pDraftRehabs, pQueryInfo.SQValueType);

                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapTotalRehabs.ContainsKey(pAsset.AssetID)) continue;

                                double dAssetRehabCost = mapTotalRehabs[pAsset.AssetID];
                                if (dAssetRehabCost <= 0) continue;
                                double webRehabCost = GetReplacementRehabCost(pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);
                                if (dAssetRehabCost >= pQueryInfo.SQValue * webRehabCost / 100) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // Only assets that have a "Point Repair" draft are considered. Their point
                    // repair cost plus a full lining cost from the cost table must reach SQValue
                    // percent of the replacement cost.
                    case SpecialQuery.DraftCostPercentAllLine:
                        if (pAssetInfoList != null)
                        {
                            pDraftRehabs = pDraftRehabs ?? GetActiveDraftRehabResults(0); //no filters for draft types

                            //spot repair
                            Dictionary<string, double> mapSpotTotalRehabs = GetDraftRehabCost(pDraftRehabs, "Point Repair");

                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapSpotTotalRehabs.ContainsKey(pAsset.AssetID)) continue;

                                double dAssetLength = pAsset.Length;
                                if (dAssetLength <= 0) continue;

                                // The lining cost is priced from the table for the whole asset
                                // length, not read from the drafts.
                                double dAssetLiningCost = GetRehabCost("Lining", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);

                                double webRehabCost = GetReplacementRehabCost(pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);

                                if ((mapSpotTotalRehabs[pAsset.AssetID] + dAssetLiningCost) >= pQueryInfo.SQValue * webRehabCost / 100) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // The lining cost already in the drafts is compared with SQValue percent of
                    // the lining cost priced from the cost table for the full asset.
                    case SpecialQuery.DraftCostPercent:
                        if (pAssetInfoList != null)
                        {
                            pDraftRehabs = pDraftRehabs ?? GetActiveDraftRehabResults(0); //no filter for draft type
                            Dictionary<string, double> mapLiningRehabs = GetDraftRehabCost(pDraftRehabs, "Lining");

                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapLiningRehabs.ContainsKey(pAsset.AssetID)) continue;

                                double dAssetLength = pAsset.Length;
                                if (dAssetLength <= 0) continue;

                                double dAssetLiningCost = GetRehabCost("Lining", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);

                                if (mapLiningRehabs[pAsset.AssetID] >= pQueryInfo.SQValue * dAssetLiningCost / 100) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // This is the component-level version of the defect count test, compared
                    // directly with SQValue.
                    case SpecialQuery.DefectCountComponent:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> mapComponentDefectCounts = GetComponentDefectCount(pInspections, pQueryInfo.SQValueType);

                            //match the assetid
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapComponentDefectCounts.ContainsKey(pAsset.AssetID)) continue;
                                if (mapComponentDefectCounts[pAsset.AssetID] >= pQueryInfo.SQValue) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // This is the component-level version of the draft count test, compared
                    // directly with SQValue.
                    case SpecialQuery.DraftTimesComponent:
                        if (pAssetInfoList != null)
                        {
                            pDraftRehabs = pDraftRehabs ?? GetActiveDraftRehabResults(0); //no filter for draft type
                            Dictionary<string, double> mapComponentRehabs = GetDraftComponentRehabCount(pDraftRehabs, pQueryInfo.SQValueType);

                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!mapComponentRehabs.ContainsKey(pAsset.AssetID)) continue;
                                if (mapComponentRehabs[pAsset.AssetID] >= pQueryInfo.SQValue) ssPipeAssetIDs.Add(pAsset.AssetID);
                            }
                        }
                        break;

                    // No asset is selected, so the caller gets an empty list.
                    case SpecialQuery.NoValidation:
                        break;
                }
            }

            return ssPipeAssetIDs;
        }

        /// <summary>
        /// Walks the tree depth first from the given nodes. An action node must have no children,
        /// and every other node must have exactly two. The first node that breaks a rule shows a
        /// message and makes the whole check return false. An empty children list returns true, and
        /// isChild, when given, replaces the ParendID match.
        /// </summary>
        private static bool IsValidBranch(List<ProcessInfo> pList, List<ProcessInfo> children, Func<ProcessInfo, string, bool> isChild = null)
        {
            foreach (ProcessInfo item in children)
            {
                string pID = item.ID;
                bool bAction = item.IsAction;
                // Children are found by matching ParendID against this node's ID (or by the
                // given link test), scanning the full list for every node.
                var pChildren = pList.Where(s => isChild?.Invoke(s, pID) ?? s.ParendID == pID).ToList();
                int nChildren = pChildren.Count();
                // Used only in the messages, so the user can find the bad node by its ID and
                // description.
                string sTitle = $"{pID} ({item.Description})";

                if (bAction)
                {
                    if (nChildren > 0)
                    {
                        MessageBox.Show($"{sTitle} is an action and should not have any branches.");
                        return false;
                    }
                }
                else
                {
                    if (nChildren > 2)
                    {
                        MessageBox.Show($"{sTitle} has more than two branches.");
                        return false;
                    }

                    if (nChildren < 2)
                    {
                        MessageBox.Show($"{sTitle} has less than two branches.");
                        return false;
                    }
                }

                // Recursion passes the same link test down so every level uses one rule for
                // finding children.
                if (!IsValidBranch(pList, pChildren, isChild))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing if no asset registry is loaded. The dialog is shown only when its Init
        /// accepts the stored LCCA settings.
        /// </summary>
        public static void LuanchLCCA()
        {
            var pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            if (pAssetReginfo.GetActiveAssetType() != pAssetReginfo.GetPipeAssetType())
            {
                ServiceModule.ShowMsg("LCCA is available for pipe assets only.", MessageCategory.Alert);
                return;
            }

            frmAssetRehabLCCA pForm = new frmAssetRehabLCCA();
            if (pForm.Init(pAssetReginfo.LCCAInfo))
                pForm.ShowDialog();
        }

        /// <summary>
        /// Run LCCA
        /// </summary>
        /// <returns></returns>
        public async static Task<List<LCCARehabPlan>> RunLCCAAsync(LCCAInfo pLCCAInfo)
        {
            // Returns null when there is no registry, no active layer, no pipe ID field or no
            // assets. Otherwise it returns one plan per asset, in the order the layer supplied
            // them.
            var pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;

            FeatureLayer assetlayer = GetActiveAssetLayer();
            if (assetlayer == null)
            {
                MessageBox.Show("Could not open asset data.");
                return null;
            }

            // A negative index means the ID field was not found, and the run stops without a
            // message.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(assetlayer, pAssetReginfo.GetPipeAssetIDField());
            if (nAssetIDField < 0) return null; //cannot find field             

            List<RehabAssetInfo> pAssetInfoList = await GetRehabAssetInfoList(assetlayer, nAssetIDField, "", false, false);
            if (pAssetInfoList.Count < 1)
            {
                MessageBox.Show("The asset layer is empty.");
                return null;
            }

            //get ml or lof results
            List<ModelResult> pMLList = null;
            List<RiskResult> pRiskList = null;
            // The risk source picks either ML scores or LOF results. A missing source only warns,
            // and GetAssetRisk then falls back to 1 for every asset.
            if (pLCCAInfo.LCCARiskDataSource == (int)LCCARiskDataSourceType.ML)
            {
                pMLList = AssetService.GetInstance().GetMLPredictionData(true);
                if (pMLList == null) ServiceModule.ShowMsg("ML/AI results do not exist.  The risk cost will be determined by risk cost curve.", MessageCategory.Alert);
            }
            else
            {
                pRiskList = AssetService.GetInstance().GetRiskResults();
                if (pRiskList == null) ServiceModule.ShowMsg("LOF results do not exist.  The risk cost will be determined by risk cost curve.", MessageCategory.Alert);
            }

            bool bIsWater = pAssetReginfo.IsWater();

            //get rehab costs
            List<RehabCost> pCostTable = AssetService.GetInstance().GetRehabCosts(pAssetReginfo.GetActiveAssetType());
            // The risk cost at time zero is the cost of the action named after the Rehab option,
            // scaled by the asset's risk value.
            string ristRehabAction = LCCARiskRehabOption.Rehab.ToString();
            RehabCostOption rehabOption = (RehabCostOption)pAssetReginfo.DefaultRehabCostMethod;
            List<LCCARehabPlan> pRehabList = new List<LCCARehabPlan>();
            foreach (RehabAssetInfo item in pAssetInfoList)
            {
                LCCARehabPlan pRehab = new LCCARehabPlan();
                pRehab.AssetId = item.AssetID;
                // Water or sewer follows the registry, and the asset type is the pipe value of the
                // matching enum.
                pRehab.AssetCategory = bIsWater ? "Water" : "Sewer";
                pRehab.AssetType = bIsWater ? (int)WaterAssetType.Pipe : (int)SewerAssetType.Pipe;
                pRehab.Material = item.Material;
                pRehab.Diameter = item.Diameter;
                pRehab.InstallYear = item.InstallYear;
                pRehab.Length = item.Length;
                pRehab.Depth = item.Depth;

                //risk
                double rRisk = GetAssetRisk(pRehab.AssetId, pLCCAInfo.LCCARiskDataSource, pMLList, pRiskList);

                //calculate replace cost at time 0
                double rReplaceCost = GetReplacementRehabCost(pRehab.Material, pRehab.Diameter, pRehab.Length, pRehab.Depth, rehabOption, pCostTable);

                //calculate risk cost at time 0
                double rRiskCost = rRisk * GetRehabCost(ristRehabAction, pRehab.Material, pRehab.Diameter, pRehab.Length, pRehab.Depth, rehabOption, pCostTable);

                //calculate operation cost at time 0
                double rOperationCost = GetRehabCost("Operation", pRehab.Material, pRehab.Diameter, pRehab.Length, pRehab.Depth, rehabOption, pCostTable);

                //calculate maintenance cost at time 0
                double rMaintenanceCost = GetRehabCost("Maintenance", pRehab.Material, pRehab.Diameter, pRehab.Length, pRehab.Depth, rehabOption, pCostTable);

                List<LCCAAssetCost> pLifeCycleCost = new List<LCCAAssetCost>();
                // Ages 1 to 100 inclusive, so every plan has exactly 100 yearly entries.
                for (int i = 1; i < 101; i++)
                {
                    //get factors
                    double rRiskRatio = GetCostRatio(pLCCAInfo.Risk, i);
                    double rOperationRatio = GetCostRatio(pLCCAInfo.Operation, i);
                    double rMaintenanceRatio = GetCostRatio(pLCCAInfo.Maintenance, i);

                    // Discounts the replacement cost by i + 1 periods. With a rate of 0.05 at age
                    // 1, (1 / 1.05)^2 is about 0.907.
                    double rReplaceCostRatio = Math.Pow(1 / (1 + pLCCAInfo.InterestRate), (i + 1));

                    // Marginal cost is risk plus operation plus maintenance for that year. Total
                    // ownership adds the discounted capital cost to it, and each figure is rounded
                    // to 2 places.
                    pLifeCycleCost.Add(new LCCAAssetCost()
                    {
                        AssetID = pRehab.AssetId,
                        Age = i,
                        Year = pRehab.InstallYear + i,
                        RiskCost = Math.Round(rRiskCost * rRiskRatio, 2),
                        OperationalCost = Math.Round(rOperationCost * rOperationRatio, 2),
                        MaintenanceCost = Math.Round(rMaintenanceCost * rMaintenanceRatio, 2),
                        CapitalCost = Math.Round(rReplaceCost * rReplaceCostRatio, 2),
                        MarginalCost = Math.Round(rRiskCost * rRiskRatio + rOperationCost * rOperationRatio + rMaintenanceCost * rMaintenanceRatio, 2),
                        TotalOwnershipCost = Math.Round(rReplaceCost * rReplaceCostRatio + rRiskCost * rRiskRatio + rOperationCost * rOperationRatio + rMaintenanceCost * rMaintenanceRatio, 2)
                    });
                }

                // Picks the age with the lowest total ownership cost. OrderBy is stable, so ties
                // keep the earliest age, and the list is never empty here.
                LCCAAssetCost pCost = pLifeCycleCost.OrderBy(p => p.TotalOwnershipCost).First();
                pRehab.LifeCycleCost = pLifeCycleCost;
                // The replacement year is the install year plus that age; for example, 1980 plus
                // 42 gives 2022.
                pRehab.ReplaceYear = pRehab.InstallYear + pCost.Age;
                pRehab.ReplaceAge = pCost.Age;

                pRehab.MinOwnershipCost = pCost.TotalOwnershipCost;
                pRehabList.Add(pRehab);
            }

            return pRehabList;
        }

        /// <summary>
        /// Finds the first result whose AssetId matches and returns its ML score or LOF value. An
        /// empty or null list, or no match, returns 1.
        /// </summary>
        private static double GetAssetRisk(string sAssetID, int nLCCARiskDataSource, List<ModelResult> pMLList, List<RiskResult> pRiskList)
        {
            if (nLCCARiskDataSource == (int)LCCARiskDataSourceType.ML)
            {
                if (pMLList == null || pMLList.Count < 1) return 1;//min val

                ModelResult pResult = pMLList.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pResult == null) return 1; //min val
                return pResult.Score;
            }
            else
            {
                if (pRiskList == null || pRiskList.Count < 1) return 1; //min val

                RiskResult pResult = pRiskList.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pResult == null) return 1; //min val
                return pResult.LOF;
            }
        }

        /// <summary>
        /// Gives the multiplier that RunLCCAAsync applies to a time-zero cost for one age, on the
        /// risk, operation and maintenance curves.
        /// </summary>
        private static double GetCostRatio(LCCACostCurve pCurve, int nYear)
        {
            double rRatio = 0;
            // A zero Eta would divide by zero, and the hazard starts after the location Gamma, so
            // the curve then adds no cost for that year.
            if (pCurve.Eta == 0 || nYear <= pCurve.Gamma) return rRatio;

            // Three-parameter Weibull hazard rate. With Beta 2, Eta 50, Gamma 0 and year 10 it
            // gives (2 / 50) * (10 / 50) = 0.008.
            rRatio = (pCurve.Beta / pCurve.Eta) * Math.Pow((nYear - pCurve.Gamma) / pCurve.Eta, pCurve.Beta - 1);
            return rRatio;
        }

        /// <summary>
        /// Group Pipes by Risk
        /// </summary>
        /// <param name="pRiskResults"></param>
        /// <returns></returns>
        public static List<RiskSummary> GetRiskSummaryArray(List<RiskResult> pRiskResults)
        {
            // Null or empty input returns null rather than an empty list.
            if (pRiskResults == null || pRiskResults.Count < 1) return null;

            // Summed lengths are divided by the per-mile factor, or the per-kilometre factor for
            // metric registries, so each summary reports miles or kilometres.
            double rUnitConversion = CyneTraConstant.FEET_IN_MILE;
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo.DefaultAssetUnitType == AssetUnitType.MetricUnit) //metric
            {
                rUnitConversion = CyneTraConstant.METERS_IN_KM;
            }

            // Groups appear in the order each risk level is first met, and each group gives its
            // level text, converted total length and pipe count.
            List<RiskSummary> pResult = pRiskResults.GroupBy(line => line.RiskLevel)
                .Select(g => new RiskSummary
                {
                    RiskLevel = g.FirstOrDefault().RiskLevel.ToString(),
                    Length = g.Sum(pc => pc.Length) / rUnitConversion,
                    Count = g.Count()
                }).ToList();
            return pResult;
        }

        /// <summary>
        /// Launch asset project grouping dlg
        /// </summary>
        public static void GroupProject()
        {
            //get asset type
            int nAssetType = AssetService.GetInstance().AssetRegInfo.GetPipeAssetType();
            // Opens the grouping dialog for the active project management analysis of the pipe
            // asset type.
            string sActiveAssetName = AssetService.GetInstance().GetActiveAssetAnalysisName(nAssetType, AssetNameType.PROJECTMGMT);

            GroupProject(sActiveAssetName);
        }

        /// <summary>
        /// Launch asset project grouping dlg
        /// </summary>
        public static void GroupProject(string sName)
        {
            //get asset type
            int nAssetType = AssetService.GetInstance().AssetRegInfo.GetPipeAssetType();

            //get project info
            ProjectManagementInfo pProjectMtgInfo = AssetService.GetInstance().GetProjectManagementInfo(nAssetType, sName);
            // With nothing stored under this name, a new default is built with seed groupings and
            // no projects. It is named "ProjectManagement1" when no name is given, and it is not
            // saved here.
            if (pProjectMtgInfo == null)
            {
                pProjectMtgInfo = new ProjectManagementInfo();
                pProjectMtgInfo.Name = string.IsNullOrEmpty(sName) ? "ProjectManagement1" : sName;
                pProjectMtgInfo.Groupings = ProjectGrouping.GetProjectGroupingSeeds();
                pProjectMtgInfo.Projects = new List<ProjectContainer>();
            }

            frmAssetProjectGrouping pForm = new frmAssetProjectGrouping();
            if (pForm.Init(pProjectMtgInfo))
            {
                pForm.ShowDialog();
            }
        }

        public static void LuanchProjectGroupReport()
        {
            //get asset type
            int nAssetType = AssetService.GetInstance().AssetRegInfo.GetPipeAssetType();
            // Reports on the active project management analysis of the pipe asset type.
            string sActiveAssetName = AssetService.GetInstance().GetActiveAssetAnalysisName(nAssetType, AssetNameType.PROJECTMGMT);

            LuanchProjectGroupReport(sActiveAssetName);
        }

        /// <summary>
        /// Luanch group report by name
        /// </summary>
        /// <param name="sName"></param>
        public static void LuanchProjectGroupReport(string sName)
        {
            if (AssetService.GetInstance() == null) return;
            int nAssetType = AssetService.GetInstance().AssetRegInfo.GetPipeAssetType();
            // A null result means the progress dialog did not start, and the method returns
            // quietly.
            ProjectReportLoadResult pLoadResult = LoadProjectGroupReportWithProgress(nAssetType, sName);
            if (pLoadResult == null) return;
            if (!string.IsNullOrEmpty(pLoadResult.ErrorMessage))
            {
                ServiceModule.ShowMsg(pLoadResult.ErrorMessage, MessageCategory.Alert);
                return;
            }

            ProjectManagementInfo pProject = pLoadResult.ProjectInfo;
            List<ProjectContainer> pProjects = pProject?.Projects;
            // The projects list can only be non-null when pProject is non-null, so pProject is
            // known to exist past this check.
            if (pProjects == null || pProjects.Count == 0)
            {
                ServiceModule.ShowMsg("Project group data is empty.", MessageCategory.Alert);
                return;
            }

            // The report dialog is modal, so the save below runs only after it closes.
            LuanchProjectGroupReport(pProjects, pProject?.Name);

            //save to db
            if (pProject != null)
            {
                pProject.Projects = pProjects;
                // Writes the project management info back under the pipe asset type.
                AssetService.GetInstance().SaveProjectManagementInfoToDB(nAssetType, pProject);
            }
        }

        /// <summary>
        /// Reads the stored project info on the progress form's background worker while the dialog
        /// stays modal. Any exception is caught in the worker and, after the dialog closes, comes
        /// back as a result holding only ErrorMessage. Returns null when the progress form's Init
        /// fails.
        /// </summary>
        private static ProjectReportLoadResult LoadProjectGroupReportWithProgress(int nAssetType, string sName)
        {
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Project Report Status")
            {
                Message = "Loading project report...",
                Status = "Reading project data",
                Cancelable = false,
                ShowPercentage = false
            };

            frmCreateProgressStatus pForm = new frmCreateProgressStatus();
            ProjectReportLoadResult pLoadResult = null;
            Exception pLoadException = null;
            // The handler sets the captured pLoadResult and pLoadException, which are read only
            // after ShowDialog returns.
            pForm.BackgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                var pWorker = sender as BackgroundWorker;
                // Hands the worker and its event arguments to the shared progress info so status
                // changes reach the dialog.
                pProgressInfo.Worker = pWorker;
                pProgressInfo.WorkEventArgs = e;
                pWorker?.ReportProgress(10);

                try
                {
                    ProjectManagementInfo pProjectInfo = AssetService.GetInstance().GetProjectManagementInfo(nAssetType, sName);
                    // A name with nothing stored still gives a result, with a null ProjectInfo,
                    // which the caller reports as empty data.
                    pLoadResult = new ProjectReportLoadResult()
                    {
                        ProjectInfo = pProjectInfo
                    };
                }
                catch (Exception ex)
                {
                    pLoadException = ex;
                }

                pProgressInfo.Status = "Opening report";
                pWorker?.ReportProgress(95);
            };

            bool bShowProgress = pForm.Init(pProgressInfo, true);
            if (!bShowProgress) return null;
            pForm.ShowDialog();
            if (pLoadException != null)
            {
                return new ProjectReportLoadResult()
                {
                    ErrorMessage = pLoadException.Message
                };
            }

            return pLoadResult;
        }

        /// <summary>
        /// The report is shown only if its Init accepts the project list and name; the name
        /// defaults to empty.
        /// </summary>
        public static void LuanchProjectGroupReport(List<ProjectContainer> pProjects, string sReportName = "")
        {
            Report.frmProjectGroupReport pForm = new Report.frmProjectGroupReport();
            if (pForm.Init(pProjects, sReportName))
            {
                pForm.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a filter that joins one clause per ID with " or ". sIDField is placed directly
        /// before the quoted value, so it must already hold the comparison, and single quotes in an
        /// ID are doubled. For example, "ID = " with IDs A and O'B gives ID = 'A' or ID = 'O''B'.
        /// An empty list gives an empty string, and a null ID becomes ''.
        /// </summary>
        private static string GetIDsSelectionFilter(string sIDField, List<string> sIDs)
        {
            string strFilter = "";
            foreach (var sID in sIDs)
            {
                string sSafeID = sID?.Replace("'", "''");
                if (strFilter.Length < 1)
                {
                    strFilter = sIDField + "'" + sSafeID + "'";
                }
                else
                {
                    strFilter = strFilter + " or " + sIDField + "'" + sSafeID + "'";
                }
            }
            return strFilter;
        }
    }
}
