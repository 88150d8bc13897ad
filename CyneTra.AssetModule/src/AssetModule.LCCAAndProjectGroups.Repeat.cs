/*
 * Aggregates pipe and manhole inspection values per asset ID, tests assets against a chosen
 * special-query threshold, validates a process decision tree, and runs a life-cycle cost analysis
 * (LCCA) for pipe assets. The aggregation helpers feed GetSpecialQueryYesAssetList. That method
 * turns each sum into a percentage of asset length or of a cost from GetRehabCost and keeps the
 * IDs that reach the query value. On the LCCA side, LuanchLCCA opens the dialog, and RunLCCAAsync
 * builds a 100-year cost table per pipe from GetAssetRisk, GetRehabCost and GetCostRatio. The LCCA
 * methods read the shared AssetRegInfo from the AssetService singleton and return early when it is
 * null.
 */
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetInvest;
using CyneTra.AssetModule.Dialog;
using CyneTra.Application;
using CyneTra.Calculator;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using TelraTec.Model;
using CyneTra.Editor;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Sums PointRepairCost per manhole AssetId over all inspections. Two inspections of "M1"
        /// costing 100 and 250 give M1 = 350. A null list gives an empty dictionary, not null, so
        /// callers can use ContainsKey without a null check.
        /// </summary>
        private static Dictionary<string, double> GetPointRepairCost(List<ManholeInspection> pInspections)
        {
            Dictionary<string, double> rPointCost = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    // Inspections with a null, empty or whitespace ID cannot be matched to an
                    // asset, so they are left out of the totals.
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    // The first inspection of an asset sets its entry and later ones add to it.
                    // This is what makes repeated inspections of one asset accumulate.
                    if (rPointCost.ContainsKey(pInspection.AssetId))                       
                        rPointCost[pInspection.AssetId] += pInspection.PointRepairCost;
                    else
                        rPointCost[pInspection.AssetId] = pInspection.PointRepairCost;
                }
            }
            return rPointCost;
        }
        /// <summary>
        /// Pipe version of the lining total, keyed by PipeID and summing each inspection's
        /// LiningCost. It follows the same rules as the point repair sum: blank IDs are skipped and
        /// a null list gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, double> GetLiningCost(List<Inspection> pInspections)
        {
            Dictionary<string, double> rPointCost = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;
                    if (rPointCost.ContainsKey(pInspection.PipeID))
                        rPointCost[pInspection.PipeID] += pInspection.LiningCost;
                    else
                        rPointCost[pInspection.PipeID] = pInspection.LiningCost;
                }
            }
            return rPointCost;
        }
        /// <summary>
        /// Manhole overload of the lining total, keyed by AssetId. The special-query code picks
        /// between the two overloads by the inspection list type it holds.
        /// </summary>
        private static Dictionary<string, double> GetLiningCost(List<ManholeInspection> pInspections)
        {
            Dictionary<string, double> rPointCost = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    if (rPointCost.ContainsKey(pInspection.AssetId))
                        rPointCost[pInspection.AssetId] += pInspection.LiningCost;
                    else
                        rPointCost[pInspection.AssetId] = pInspection.LiningCost;
                }
            }
            return rPointCost;
        }
        /// <summary>
        /// Sums, per PipeID, the length each inspection reports for the given defect code, with
        /// rBuffer passed through to Inspection.GetDefectLength. Lengths from several inspections
        /// of one pipe are added together, so overlapping surveys count twice.
        /// </summary>
        private static Dictionary<string, double> GetDefectLength(List<Inspection> pInspections, string sDefectCode, double rBuffer)
        {
            Dictionary<string, double> rPointCost = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;
                    if (rPointCost.ContainsKey(pInspection.PipeID))
                        rPointCost[pInspection.PipeID] += pInspection.GetDefectLength(sDefectCode, rBuffer);
                    else
                        rPointCost[pInspection.PipeID] = pInspection.GetDefectLength(sDefectCode, rBuffer);
                }
            }
            return rPointCost;
        }
        /// <summary>
        /// Manhole counterpart of the defect-length sum, keyed by AssetId and delegating to
        /// ManholeInspection.GetDefectLength for each inspection.
        /// </summary>
        private static Dictionary<string, double> GetDefectLength(List<ManholeInspection> pInspections, string sDefectCode, double rBuffer)
        {
            Dictionary<string, double> rPointCost = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    if (rPointCost.ContainsKey(pInspection.AssetId))
                        rPointCost[pInspection.AssetId] += pInspection.GetDefectLength(sDefectCode, rBuffer);
                    else
                        rPointCost[pInspection.AssetId] = pInspection.GetDefectLength(sDefectCode, rBuffer);
                }
            }
            return rPointCost;
        }
        /// <summary>
        /// Sums each pipe inspection's RehabLength property per PipeID.
        /// </summary>
        private static Dictionary<string, double> GetRehabLength(List<Inspection> pInspections, string sRehab, double rBuffer)
        {
            Dictionary<string, double> rPointCost = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;
                    if (rPointCost.ContainsKey(pInspection.PipeID))
                        rPointCost[pInspection.PipeID] += pInspection.RehabLength;
                    else
                        rPointCost[pInspection.PipeID] = pInspection.RehabLength;
                }
            }
            return rPointCost;
        }
        /// <summary>
        /// Manhole version. Unlike the pipe version, it asks each inspection for its rehab length
        /// by calling GetRehabLength with the rehab type and buffer.
        /// </summary>
        private static Dictionary<string, double> GetRehabLength(List<ManholeInspection> pInspections, string sRehab, double rBuffer)
        {
            Dictionary<string, double> rPointCost = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    if (rPointCost.ContainsKey(pInspection.AssetId))
                        rPointCost[pInspection.AssetId] += pInspection.GetRehabLength(sRehab, rBuffer);
                    else
                        rPointCost[pInspection.AssetId] = pInspection.GetRehabLength(sRehab, rBuffer);
                }
            }
            return rPointCost;
        }

        /// <summary>
        /// Returns the IDs of pipes whose aggregated inspection data meets pQueryInfo.SQValue for
        /// the query type in SQType. pQueryInfo is dereferenced without a check, so it must not be
        /// null. For every case except InspectedPipeExit, IDs come out in pAssetInfoList order.
        /// Those cases also need pAssetInfoList, and with a null list they add nothing.
        /// </summary>
        private static List<string> GetSpecialQueryYesAssetList(List<Inspection> pInspections, QueryInfo pQueryInfo, List<RehabAssetInfo> pAssetInfoList, RehabCostOption rehabCostOption, List<RehabCost> pCostTable, double rBuffer)
        {
            List<string> pYesPipeIDList = new List<string>();
            // A null inspection list yields an empty result for every query type.
            if (pInspections != null)
            {
                // Query types without a case here, and None, leave the list empty. That includes
                // the two component queries that only the manhole overload handles.
                switch (pQueryInfo.SQType)
                {
                    // Adds every inspected pipe ID in inspection order. A pipe inspected several
                    // times appears once per inspection.
                    case SpecialQuery.InspectedPipeExit:
                        foreach (Inspection pInspection in pInspections)
                        {
                            if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;
                            pYesPipeIDList.Add(pInspection.PipeID);
                        }
                        break;
                    case SpecialQuery.InspectionLength:
                        if (pAssetInfoList != null)
                        {
                            // Sums surveyed length per pipe and keeps pipes where that sum reaches
                            // SQValue percent of the asset length.
                            Dictionary<string, double> rSurveys = GetSurveyLength(pInspections);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                // Skipping non-positive lengths avoids dividing by zero in the
                                // percentage below. The same guard recurs in the other
                                // length-based cases.
                                if (rLength <= 0) continue;
                                // Example: 45 m surveyed on a 60 m pipe gives 100 × 45 / 60 = 75,
                                // which passes an SQValue of 70.
                                if (100 * (rSurveys[pAsset.AssetID] / rLength) >= pQueryInfo.SQValue)
                                    pYesPipeIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.NoOfDefect:
                        if (pAssetInfoList != null)
                        {
                            // Compares the raw defect count for the code in SQValueType directly
                            // against SQValue, with no scaling by length.
                            Dictionary<string, double> rSurveys = GetDefectCount(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                if (rSurveys[pAsset.AssetID] >= pQueryInfo.SQValue)
                                    pYesPipeIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.DefectLength:
                        // A defect code is required here. With an empty SQValueType the case adds
                        // nothing.
                        if (pAssetInfoList != null && !string.IsNullOrEmpty(pQueryInfo.SQValueType))
                        {
                            Dictionary<string, double> rSurveys = GetDefectLength(pInspections, pQueryInfo.SQValueType, rBuffer);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                // Defect length is expressed as a percentage of pipe length.
                                // Example: 12 m of defect on a 40 m pipe gives 30, which passes an
                                // SQValue of 25.
                                if (100 * (rSurveys[pAsset.AssetID] / rLength) >= pQueryInfo.SQValue)
                                    pYesPipeIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.LiningLength:
                        if (pAssetInfoList != null && !string.IsNullOrEmpty(pQueryInfo.SQValueType))
                        {
                            // Same percentage test as DefectLength, but it uses the summed rehab
                            // lengths and also requires a non-empty SQValueType.
                            Dictionary<string, double> rSurveys = GetRehabLength(pInspections, pQueryInfo.SQValueType, rBuffer);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                if (100 * (rSurveys[pAsset.AssetID] / rLength) >= pQueryInfo.SQValue)
                                    pYesPipeIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.NoOfLining:
                        if (pAssetInfoList != null)
                        {
                            // The rehab count is divided by asset length and multiplied by 100
                            // before it is compared. For example, 3 on a 150 m pipe gives 2.
                            Dictionary<string, double> rSurveys = GetRehabCount(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                if (100 * (rSurveys[pAsset.AssetID] / rLength) >= pQueryInfo.SQValue)
                                    pYesPipeIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.NoOfRehab:
                        if (pAssetInfoList != null)
                        {
                            // Plain count comparison, like NoOfDefect but using the rehab counts.
                            Dictionary<string, double> rSurveys = GetRehabCount(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                if (rSurveys[pAsset.AssetID] >= pQueryInfo.SQValue)
                                    pYesPipeIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.CostOfRehabWork:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetRehabCost(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rCost = rSurveys[pAsset.AssetID];
                                // Pipes with no positive rehab cost are skipped before any
                                // replacement cost is looked up.
                                if (rCost <= 0) continue;
                                double rReplaceCost = GetRehabCost("Replace", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);
                                // SQValue is a percentage of the replacement cost. Example: a
                                // rehab cost of 30,000 against a replacement cost of 100,000 with
                                // SQValue 25 gives a threshold of 25,000, so the pipe is included.
                                if (rCost >= pQueryInfo.SQValue * rReplaceCost/100)
                                    pYesPipeIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.CostOfPointRepair:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetPointRepairCost(pInspections);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                // Both the lining and replacement costs for the full pipe come
                                // from the cost table using the asset's material, diameter, length
                                // and depth.
                                double rLiningCost = GetRehabCost("Lining", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);
                                double rReplaceCost = GetRehabCost("Replace", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);
                                // The summed point repairs plus a full lining are tested against
                                // SQValue percent of replacement. Example: 5,000 + 20,000 ≥ 25 ×
                                // 100,000 / 100 passes.
                                if (rSurveys[pAsset.AssetID] + rLiningCost >= pQueryInfo.SQValue * rReplaceCost / 100)
                                    pYesPipeIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.CostOfLining:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetLiningCost(pInspections);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                // Here the threshold comes from the computed lining cost rather
                                // than the replacement cost. The length check above only guards
                                // assets with non-positive length.
                                double rLiningCost = GetRehabCost("Lining", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);
                                if (rSurveys[pAsset.AssetID] >= pQueryInfo.SQValue * rLiningCost/100)
                                    pYesPipeIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    // None is an explicit no-op, so the result stays empty.
                    case SpecialQuery.None:
                        break;
                }
            }
            return pYesPipeIDList;
        }

        /// <summary>
        /// Manhole version of the special-query filter, keyed by AssetId. Its cases use the same
        /// formulas as the pipe version and call the manhole overloads of the aggregation helpers.
        /// It also supports the two component-count queries at the end of the switch.
        /// </summary>
        private static List<string> GetSpecialQueryYesAssetList(List<ManholeInspection> pInspections, QueryInfo pQueryInfo, List<RehabAssetInfo> pAssetInfoList, RehabCostOption rehabCostOption, List<RehabCost> pCostTable, double rBuffer)
        {
            List<string> pYesIDList = new List<string>();
            if (pInspections != null)
            {
                switch (pQueryInfo.SQType)
                {
                    // As in the pipe version, a manhole appears once per inspection that has a
                    // non-blank AssetId.
                    case SpecialQuery.InspectedPipeExit:
                        foreach (ManholeInspection pInspection in pInspections) 
                        {
                            if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                            pYesIDList.Add(pInspection.AssetId);
                        }
                        break;
                    case SpecialQuery.InspectionLength:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetSurveyLength(pInspections);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                if (100 * (rSurveys[pAsset.AssetID] / rLength) >= pQueryInfo.SQValue)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.NoOfDefect:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetDefectCount(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                if (rSurveys[pAsset.AssetID] >= pQueryInfo.SQValue)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.DefectLength:
                        if (pAssetInfoList != null && !string.IsNullOrEmpty(pQueryInfo.SQValueType))
                        {
                            Dictionary<string, double> rSurveys = GetDefectLength(pInspections, pQueryInfo.SQValueType, rBuffer);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                if (100 * (rSurveys[pAsset.AssetID] / rLength) >= pQueryInfo.SQValue)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.LiningLength:
                        if (pAssetInfoList != null && !string.IsNullOrEmpty(pQueryInfo.SQValueType))
                        {
                            Dictionary<string, double> rSurveys = GetRehabLength(pInspections, pQueryInfo.SQValueType, rBuffer);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                if (100 * (rSurveys[pAsset.AssetID] / rLength) >= pQueryInfo.SQValue)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.NoOfLining:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetRehabCount(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                if (100 * (rSurveys[pAsset.AssetID] / rLength) >= pQueryInfo.SQValue)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.NoOfRehab:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetRehabCount(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                if (rSurveys[pAsset.AssetID] >= pQueryInfo.SQValue)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.CostOfRehabWork:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetRehabCost(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rCost = rSurveys[pAsset.AssetID];
                                if (rCost <= 0) continue;
                                double rReplaceCost = GetRehabCost("Replace", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);
                                if (rCost >= pQueryInfo.SQValue * rReplaceCost /100)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.CostOfPointRepair:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetPointRepairCost(pInspections);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                double rLiningCost = GetRehabCost("Lining", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);
                                double rReplaceCost = GetRehabCost("Replace", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);
                                if (rSurveys[pAsset.AssetID] + rLiningCost >= pQueryInfo.SQValue * rReplaceCost / 100)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.CostOfLining:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetLiningCost(pInspections);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                double rLength = pAsset.Length;
                                if (rLength <= 0) continue;
                                double rLiningCost = GetRehabCost("Lining", pAsset.Material, pAsset.Diameter, pAsset.Length, pAsset.Depth, rehabCostOption, pCostTable);
                                if (rSurveys[pAsset.AssetID] >= pQueryInfo.SQValue * rLiningCost / 100)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    // Counts questionable component defects of the type in SQValueType for each
                    // manhole and keeps those whose count reaches SQValue.
                    case SpecialQuery.NoOfQuestionableDefectComponent:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetComponentDefectCount(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                if (rSurveys[pAsset.AssetID] >= pQueryInfo.SQValue)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    // Counts component rehabs of the type in SQValueType for each manhole, with
                    // the same plain count comparison.
                    case SpecialQuery.NoOfComponent:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> rSurveys = GetComponentRehabCount(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo pAsset in pAssetInfoList)
                            {
                                if (!rSurveys.ContainsKey(pAsset.AssetID)) continue;
                                if (rSurveys[pAsset.AssetID] >= pQueryInfo.SQValue)
                                    pYesIDList.Add(pAsset.AssetID);
                            }
                        }
                        break;
                    case SpecialQuery.None:
                        break;
                }
            }
            return pYesIDList;
        }
        /// <summary>
        /// Recursively checks a process tree held as a flat list linked by ParendID. An action node
        /// must have no children and any other node must have exactly two. Checking stops at the
        /// first bad node, which is reported in a message box together with a false result. An
        /// empty children list returns true.
        /// </summary>
        private static bool IsValidBranch(List<ProcessInfo> pList, List<ProcessInfo> children)
        {
            foreach (var child in children)
            {
                string sID = child.ID;
                bool isAction = child.IsAction;

                // Children are found by scanning the whole list for nodes whose ParendID equals
                // this node's ID. This happens once per visited node.
                List<ProcessInfo> pChildren = pList
                    .Where(s => s.ParendID == sID)
                    .ToList();

                int nCount = pChildren.Count();
                string sMsg = sID + " (" + child.Description + ")";
                // Action nodes are leaves. Any child makes the tree invalid.
                if (isAction)
                {
                    if (nCount > 0)
                    {
                        MessageBox.Show(sMsg + " is an action and should not have any branches.");
                        return false;
                    }
                }
                else
                {
                    // A non-action node is a two-way branch, so one child or three children fail
                    // equally.
                    if (nCount > 2)
                    {
                        MessageBox.Show(sMsg + " has more than two branches.");
                        return false;
                    }
                    else if (nCount < 2)
                    {
                        MessageBox.Show(sMsg + " has less than two branches.");
                        return false;
                    }
                }
                // Descends into this node's children before moving to its next sibling, so the
                // walk is depth-first. A false result anywhere propagates straight up.
                if (!IsValidBranch(pList, pChildren)) return false;
            }
            return true;
        }
        /// <summary>
        /// Entry point for the LCCA dialog. It does nothing if no asset register is loaded and
        /// shows a warning unless the active asset type is the pipe type.
        /// </summary>
        public static void LuanchLCCA()
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;
            if (pAssetReginfo.GetActiveAssetType() != pAssetReginfo.GetPipeAssetType())
            {
                ServiceModule.ShowMsg("LCCA is available for pipe assets only.", MessageCategory.Warning);
                return;
            }
            frmAssetRehabLCCA form = new frmAssetRehabLCCA();
            // The dialog is shown only when Init accepts the stored LCCAInfo.
            if (form.Init(pAssetReginfo.LCCAInfo)) 
                form.ShowDialog();
        }

        /// <summary>
        /// Builds one LCCARehabPlan per asset on the active layer. For each asset it tabulates 100
        /// yearly costs and takes the age with the lowest total ownership cost as its replacement
        /// age. It returns null when the register is missing, the layer is unavailable, the asset
        /// ID field is not found, or the layer has no assets. Only the layer and empty-layer cases
        /// show a message.
        /// </summary>
        public static async Task<List<LCCARehabPlan>> RunLCCAAsync(LCCAInfo pLCCAInfo)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;
            FeatureLayer assetlayer = GetActiveAssetLayer();
            if (assetlayer == null) { MessageBox.Show("Could not open asset data."); return null; }
            // A negative index means the configured pipe ID field is not on the layer, and the
            // method stops without any message.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(assetlayer, pAssetReginfo.GetPipeAssetIDField());
            if (nAssetIDField < 0) return null;
            List<RehabAssetInfo> rehabAssetInfoList = await GetRehabAssetInfoList(assetlayer, nAssetIDField);
            if (rehabAssetInfoList.Count < 1) { MessageBox.Show("The asset layer is empty."); return null; }

            List<ModelResult> pMLList = null;
            List<RiskResult> pRiskList = null;
            // Risk source 0 uses ML prediction scores and any other value uses the LOF risk
            // results. Only the selected list is loaded, and the other stays null.
            if (pLCCAInfo.LCCARiskDataSource == 0)
            {
                pMLList = AssetService.GetInstance().GetMLPredictionData();
                if (pMLList == null)
                    ServiceModule.ShowMsg("ML/AI results do not exist.  The risk cost will be determined by risk cost curve.", MessageCategory.Warning);
            }
            else
            {
                pRiskList = AssetService.GetInstance().GetRiskResults();
                if (pRiskList == null)
                    ServiceModule.ShowMsg("LOF results do not exist.  The risk cost will be determined by risk cost curve.", MessageCategory.Warning);
            }
            bool bIsWater = pAssetReginfo.IsWater();
            List<RehabCost> pCostList = AssetService.GetInstance().GetRehabCosts(pAssetReginfo.GetActiveAssetType());
            // The risk cost is scaled from the cost of the Replace action, named through the
            // LCCARiskRehabOption enum.
            string ristRehabAction = LCCARiskRehabOption.Replace.ToString();
            RehabCostOption rehabOption = (RehabCostOption)pAssetReginfo.DefaultRehabCostMethod;// should be the default option selected in the RehabCostOption
            List<LCCARehabPlan> pRehabList = new List<LCCARehabPlan>();
            foreach (RehabAssetInfo pAssetInfo in rehabAssetInfoList)
            {               
                // The category string and numeric AssetType are both chosen from IsWater. The
                // remaining fields are copied from the layer record.
                LCCARehabPlan pRehab = new LCCARehabPlan
                {
                    AssetId = pAssetInfo.AssetID,
                    AssetCategory = bIsWater ? "Water" : "Sewer",
                    AssetType = bIsWater ? 5 : 8,
                    Material = pAssetInfo.Material,
                    Diameter = pAssetInfo.Diameter,
                    InstallYear = pAssetInfo.InstallYear,
                    Length = pAssetInfo.Length,
                    Depth = pAssetInfo.Depth
                };
                // Missing risk data gives a factor of 1.0 in GetAssetRisk, so the risk cost then
                // equals the full Replace cost.
                double rRisk = GetAssetRisk(pRehab.AssetId, pLCCAInfo.LCCARiskDataSource, pMLList, pRiskList);
                // The replacement, operation and maintenance costs below are fixed per asset. Only
                // the yearly ratios vary with age.
                double rReplaceCost = GetRehabCost("Replace", pRehab.Material, pRehab.Diameter, pRehab.Length, pRehab.Depth, rehabOption, pCostList);
                double rRiskCost = rRisk * GetRehabCost(ristRehabAction, pRehab.Material, pRehab.Diameter, pRehab.Length, pRehab.Depth, rehabOption, pCostList);
                double rOperationCost = GetRehabCost("Operation", pRehab.Material, pRehab.Diameter, pRehab.Length, pRehab.Depth, rehabOption, pCostList);
                double rMaintenanceCost = GetRehabCost("Maintenance", pRehab.Material, pRehab.Diameter, pRehab.Length, pRehab.Depth, rehabOption, pCostList);
                
                List<LCCAAssetCost> pAssetCostList = new List<LCCAAssetCost>();
                // Ages run from 1 to 100 inclusive, so each plan holds exactly 100 cost rows.
                for (int i = 1; i < 101; i++)
                {
                    double rRiskRatio = GetCostRatio(pLCCAInfo.Risk, i);
                    double rOperationRatio = GetCostRatio(pLCCAInfo.Operation, i);
                    double rMaintenanceRatio = GetCostRatio(pLCCAInfo.Maintenance, i);
                    // Discounts the replacement cost by the interest rate over i + 1 years. At a
                    // rate of 0.05, age 1 gives 1.05^-2 ≈ 0.907 and age 10 gives 1.05^-11 ≈ 0.585.
                    double rReplaceCostRatio = Math.Pow(1.0 / (1.0 + pLCCAInfo.InterestRate), i + 1);
                    // MarginalCost is the sum of risk, operational and maintenance costs, and
                    // TotalOwnershipCost adds the discounted capital cost. Each is rounded on its
                    // own, so the total can differ by a cent from CapitalCost plus MarginalCost.
                    pAssetCostList.Add(new LCCAAssetCost()
                    {
                        AssetID = pRehab.AssetId,
                        Age = i,
                        Year = pRehab.InstallYear + i,
                        RiskCost = Math.Round(rRiskCost * rRiskRatio, 2),
                        OperationalCost = Math.Round(rOperationCost * rOperationRatio, 2),
                        MaintenanceCost = Math.Round(rMaintenanceCost * rMaintenanceRatio, 2),
                        CapitalCost = Math.Round(rReplaceCost * rReplaceCostRatio, 2),
                        MarginalCost = Math.Round((rRiskCost * rRiskRatio + rOperationCost * rOperationRatio + rMaintenanceCost * rMaintenanceRatio) , 2),
                        TotalOwnershipCost = Math.Round((rReplaceCost * rReplaceCostRatio + rRiskCost * rRiskRatio + rOperationCost * rOperationRatio + rMaintenanceCost * rMaintenanceRatio), 2),
                    });
                }
                // OrderBy is stable and the rows are in age order, so a tie in total cost picks
                // the youngest age.
                LCCAAssetCost pCost = pAssetCostList.OrderBy(p => p.TotalOwnershipCost).First();
                pRehab.LifeCycleCost = pAssetCostList;
                // The replacement year is the install year plus the chosen age. For example, a
                // pipe installed in 1980 with a cheapest age of 45 gets 2025.
                pRehab.ReplaceYear = pRehab.InstallYear + pCost.Age;
                pRehab.ReplaceAge = pCost.Age;
                pRehab.MinOwnershipCost = pCost.TotalOwnershipCost;
                pRehabList.Add(pRehab);
            }
            return pRehabList;
        }
        /// <summary>
        /// Looks up the risk multiplier for one asset. It returns 1.0 when the chosen list is null
        /// or empty or has no entry for the ID. When the ID appears more than once, the first match
        /// is used.
        /// </summary>
        private static double GetAssetRisk(string sAssetID, int nLCCARiskDataSource, List<ModelResult> pMLList, List<RiskResult> pRiskList)
        {
            if (nLCCARiskDataSource == 0)
            {
                if (pMLList == null || pMLList.Count < 1) return 1.0;
                // Asset IDs are matched by exact string equality.
                ModelResult pModelResult = pMLList.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pModelResult == null) return 1.0;
                return pModelResult.Score; 
            }
            else
            {
                if (pRiskList == null || pRiskList.Count < 1) return 1.0;
                RiskResult pRisk = pRiskList.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pRisk == null) return 1.0;
                // The LOF value is converted to double so that both sources return the same type.
                return (double)pRisk.LOF;
            }
        }
        /// <summary>
        /// Computes a cost ratio for a given year from a curve's Beta, Eta and Gamma using Beta /
        /// Eta × ((year − Gamma) / Eta)^(Beta − 1), the form of a three-parameter Weibull hazard
        /// rate. Example: Beta 2, Eta 50, Gamma 0, year 10 gives 0.04 × 0.2 = 0.008.
        /// </summary>
        private static double GetCostRatio(LCCACostCurve pCurve, int nYear)
        {
            double rRatio = 0;
            // An Eta of zero would divide by zero, so the ratio is 0 and that cost component
            // disappears from every year.
            if (pCurve.Eta == 0) return rRatio;
            rRatio = pCurve.Beta / pCurve.Eta * Math.Pow((nYear - pCurve.Gamma) / pCurve.Eta, pCurve.Beta - 1);
            return rRatio;
        }                
    }
}
