/*
 * Builds decision traces for the special pipe queries. For each asset it computes a metric chosen
 * by SQType and compares it with a threshold derived from SQValue. Metrics come from the
 * inspections passed in, from active draft rehab results, or from costs calculated with the cost
 * table and cost option. The metric, operator, threshold and the figures behind them are written
 * into each trace, and some cases add a DetailJson object. Assets with a blank id or without a
 * basic trace are skipped, and a query type not handled here leaves the basic traces as they are.
 */
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule
{
    public partial class AssetModule
    {
        /// <summary>
        /// This method guards on a null asset list rather than on an empty trace dictionary,
        /// because it iterates pAssetInfoList directly.
        /// </summary>
        private static Dictionary<string, RehabDecisionTrace> GetSpecialQueryDecisionTraces(ProcessInfo process, List<Inspection> pInspections, List<RehabAssetInfo> pAssetInfoList, RehabCostOption rehabCostOption, List<RehabCost> pCostTable, double rBuffer)
        {
            var dicTraces = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process?.QueryInfo == null || pAssetInfoList == null)
                return dicTraces;

            var pQueryInfo = process.QueryInfo;
            List<DraftRehabResult> pAllRehabList = null;
            Dictionary<string, double> dicValues = null;

            switch (pQueryInfo.SQType)
            {
                case SpecialQuery.RehabAction:
                    {
                        // RehabAction: the left value is 1 when at least one inspection names the
                        // pipe and 0 otherwise, compared for equality with 1.
                        var setInspectedAsset = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        if (pInspections != null)
                        {
                            foreach (var pInspection in pInspections)
                            {
                                if (!string.IsNullOrWhiteSpace(pInspection.PipeID))
                                    setInspectedAsset.Add(pInspection.PipeID);
                            }
                        }

                        foreach (var pAssetInfo in pAssetInfoList)
                        {
                            if (pAssetInfo == null || string.IsNullOrWhiteSpace(pAssetInfo.AssetID) || !dicTraces.ContainsKey(pAssetInfo.AssetID))
                                continue;

                            var pTrace = dicTraces[pAssetInfo.AssetID];
                            pTrace.LeftValueName = "Has Survey";
                            pTrace.LeftValue = setInspectedAsset.Contains(pAssetInfo.AssetID) ? 1d : 0d;
                            pTrace.LeftValueText = FormatTraceValueText(pTrace.LeftValue);
                            pTrace.Operator = "=";
                            pTrace.RightValueName = "Required";
                            pTrace.RightValue = 1d;
                            pTrace.RightValueText = FormatTraceValueText(pTrace.RightValue);
                        }

                        break;
                    }

                case SpecialQuery.SurveyLength:
                    {
                        dicValues = GetSurveyLength(pInspections);
                        // Survey length per pipe goes to the shared percent-length helper, which
                        // receives an empty field label because this case has no value type.
                        PopulatePercentLengthTrace(dicTraces, pAssetInfoList, dicValues, "Length of survey", "SurveyLength", pQueryInfo.SQValue, "");
                        break;
                    }

                case SpecialQuery.DefectAction:
                    {
                        dicValues = GetDefectCount(pInspections, pQueryInfo.SQValueType);
                        // Defect counts filtered by SQValueType, with that type recorded as the
                        // detail field.
                        PopulateSimpleValueTrace(dicTraces, pAssetInfoList, dicValues, "Number of defect", pQueryInfo.SQValue, new { Field = pQueryInfo.SQValueType });
                        break;
                    }

                case SpecialQuery.DefectLength:
                    {
                        // rBuffer is handed to the defect-length calculation together with the
                        // defect type.
                        dicValues = GetDefectLength(pInspections, pQueryInfo.SQValueType, rBuffer);
                        PopulatePercentLengthTrace(dicTraces, pAssetInfoList, dicValues, "Length of defect", "DefectLength", pQueryInfo.SQValue, pQueryInfo.SQValueType);
                        break;
                    }

                case SpecialQuery.RehabLength:
                    {
                        // Every rehab-based case loads active draft rehab results with the same
                        // argument, 8.
                        pAllRehabList = GetActiveDraftRehabResults(8);
                        dicValues = GetDraftRehabLength(pAllRehabList, pQueryInfo.SQValueType);
                        PopulatePercentLengthTrace(dicTraces, pAssetInfoList, dicValues, "Length of rehab", "RehabLength", pQueryInfo.SQValue, pQueryInfo.SQValueType);
                        break;
                    }

                case SpecialQuery.DefectPercentage:
                    {
                        pAllRehabList = GetActiveDraftRehabResults(8);
                        dicValues = GetDraftRehabCount(pAllRehabList, pQueryInfo.SQValueType);

                        foreach (var pAssetInfo in pAssetInfoList)
                        {
                            if (pAssetInfo == null || string.IsNullOrWhiteSpace(pAssetInfo.AssetID) || !dicTraces.ContainsKey(pAssetInfo.AssetID))
                                continue;

                            var rLength = pAssetInfo.Length;
                            // An asset with no rehab of this type counts as 0, not as missing.
                            var rCount = dicValues.ContainsKey(pAssetInfo.AssetID) ? dicValues[pAssetInfo.AssetID] : 0d;
                            // Count scaled per 100 length units: 3 rehabs on a 250-unit pipe gives
                            // 100 × 3 / 250 = 1.2. A zero or negative length gives null, which
                            // prints as an empty string.
                            var rPercentage = rLength > 0d ? 100d * rCount / rLength : (double?)null;
                            var pTrace = dicTraces[pAssetInfo.AssetID];

                            pTrace.LeftValueName = "Number of rehab per 100 ft";
                            pTrace.LeftValue = rPercentage;
                            pTrace.LeftValueText = FormatTraceValueText(rPercentage);
                            pTrace.Operator = ">=";
                            pTrace.RightValueName = "Threshold";
                            pTrace.RightValue = pQueryInfo.SQValue;
                            pTrace.RightValueText = FormatTraceValueText(pQueryInfo.SQValue);
                            pTrace.DetailJson = JsonConvert.SerializeObject(new
                            {
                                Field = pQueryInfo.SQValueType,
                                Count = rCount,
                                Length = rLength
                            });
                        }

                        break;
                    }

                case SpecialQuery.RehabCount:
                    {
                        pAllRehabList = GetActiveDraftRehabResults(8);
                        dicValues = GetDraftRehabCount(pAllRehabList, pQueryInfo.SQValueType);
                        PopulateSimpleValueTrace(dicTraces, pAssetInfoList, dicValues, "Number of rehab", pQueryInfo.SQValue, new { Field = pQueryInfo.SQValueType });
                        break;
                    }

                case SpecialQuery.RehabCost:
                    {
                        pAllRehabList = GetActiveDraftRehabResults(8);
                        dicValues = GetDraftRehabCost(pAllRehabList, pQueryInfo.SQValueType);

                        foreach (var pAssetInfo in pAssetInfoList)
                        {
                            if (pAssetInfo == null || string.IsNullOrWhiteSpace(pAssetInfo.AssetID) || !dicTraces.ContainsKey(pAssetInfo.AssetID))
                                continue;

                            // Existing draft rehab cost of the chosen type for this asset,
                            // defaulting to 0.
                            var rCost = dicValues.ContainsKey(pAssetInfo.AssetID) ? dicValues[pAssetInfo.AssetID] : 0d;
                            var rReplacementCost = GetReplacementRehabCost(pAssetInfo.Material, pAssetInfo.Diameter, pAssetInfo.Length, pAssetInfo.Depth, rehabCostOption, pCostTable);
                            // Threshold is SQValue percent of the computed replacement cost: with
                            // SQValue 40 and a replacement cost of 10000 the threshold is 4000.
                            var rThreshold = pQueryInfo.SQValue * rReplacementCost / 100d;
                            var pTrace = dicTraces[pAssetInfo.AssetID];

                            pTrace.LeftValueName = "Cost of rehab";
                            pTrace.LeftValue = rCost;
                            pTrace.LeftValueText = FormatTraceValueText(rCost);
                            pTrace.Operator = ">=";
                            // The name uses SQValue's current-culture ToString, while the value
                            // text beside it is formatted invariantly.
                            pTrace.RightValueName = pQueryInfo.SQValue.ToString() + " % of Replacement";
                            pTrace.RightValue = rThreshold;
                            pTrace.RightValueText = FormatTraceValueText(rThreshold);
                            pTrace.DetailJson = JsonConvert.SerializeObject(new
                            {
                                Field = pQueryInfo.SQValueType,
                                Cost = rCost,
                                ReplacementCost = rReplacementCost,
                                Percent = pQueryInfo.SQValue
                            });
                        }

                        break;
                    }

                case SpecialQuery.PointLining:
                    {
                        pAllRehabList = GetActiveDraftRehabResults(8);
                        // PointLining compares existing point repair cost plus a computed
                        // full-lining cost against a percentage of replacement cost.
                        dicValues = GetDraftRehabCost(pAllRehabList, "Point Repair");

                        foreach (var pAssetInfo in pAssetInfoList)
                        {
                            if (pAssetInfo == null || string.IsNullOrWhiteSpace(pAssetInfo.AssetID) || !dicTraces.ContainsKey(pAssetInfo.AssetID))
                                continue;

                            var rPointCost = dicValues.ContainsKey(pAssetInfo.AssetID) ? dicValues[pAssetInfo.AssetID] : 0d;
                            var rLiningCost = GetRehabCost("Lining", pAssetInfo.Material, pAssetInfo.Diameter, pAssetInfo.Length, pAssetInfo.Depth, rehabCostOption, pCostTable);
                            var rReplacementCost = GetReplacementRehabCost(pAssetInfo.Material, pAssetInfo.Diameter, pAssetInfo.Length, pAssetInfo.Depth, rehabCostOption, pCostTable);
                            // For example, a point repair cost of 1200 plus a lining cost of 3800
                            // gives 5000, which is below 60 percent of a 9000 replacement cost
                            // (5400), so the test is not met.
                            var rTotalCost = rPointCost + rLiningCost;
                            var rThreshold = pQueryInfo.SQValue * rReplacementCost / 100d;
                            var pTrace = dicTraces[pAssetInfo.AssetID];

                            pTrace.LeftValueName = "Cost of Point Repair + Full Lining";
                            pTrace.LeftValue = rTotalCost;
                            pTrace.LeftValueText = FormatTraceValueText(rTotalCost);
                            pTrace.Operator = ">=";
                            pTrace.RightValueName = pQueryInfo.SQValue.ToString() + " % of Replacement";
                            pTrace.RightValue = rThreshold;
                            pTrace.RightValueText = FormatTraceValueText(rThreshold);
                            pTrace.DetailJson = JsonConvert.SerializeObject(new
                            {
                                PointCost = rPointCost,
                                LiningCost = rLiningCost,
                                ReplacementCost = rReplacementCost,
                                Percent = pQueryInfo.SQValue
                            });
                        }

                        break;
                    }

                case SpecialQuery.LiningCost:
                    {
                        pAllRehabList = GetActiveDraftRehabResults(8);
                        // LiningCost compares existing draft lining cost with a percentage of the
                        // full lining cost computed from the asset's material, diameter, length
                        // and depth.
                        dicValues = GetDraftRehabCost(pAllRehabList, "Lining");

                        foreach (var pAssetInfo in pAssetInfoList)
                        {
                            if (pAssetInfo == null || string.IsNullOrWhiteSpace(pAssetInfo.AssetID) || !dicTraces.ContainsKey(pAssetInfo.AssetID))
                                continue;

                            var rCost = dicValues.ContainsKey(pAssetInfo.AssetID) ? dicValues[pAssetInfo.AssetID] : 0d;
                            var rLiningCost = GetRehabCost("Lining", pAssetInfo.Material, pAssetInfo.Diameter, pAssetInfo.Length, pAssetInfo.Depth, rehabCostOption, pCostTable);
                            // With SQValue 50 and a full lining cost of 6000 the threshold is
                            // 3000, so a draft lining cost of 3200 meets the test.
                            var rThreshold = pQueryInfo.SQValue * rLiningCost / 100d;
                            var pTrace = dicTraces[pAssetInfo.AssetID];

                            pTrace.LeftValueName = "Cost of Lining";
                            pTrace.LeftValue = rCost;
                            pTrace.LeftValueText = FormatTraceValueText(rCost);
                            pTrace.Operator = ">=";
                            pTrace.RightValueName = pQueryInfo.SQValue.ToString() + " % of Full Lining";
                            pTrace.RightValue = rThreshold;
                            pTrace.RightValueText = FormatTraceValueText(rThreshold);
                            pTrace.DetailJson = JsonConvert.SerializeObject(new
                            {
                                Cost = rCost,
                                FullLiningCost = rLiningCost,
                                Percent = pQueryInfo.SQValue
                            });
                        }

                        break;
                    }
            }

            // Traces for assets not covered by the chosen case keep the content they had from the
            // basic builder.
            return dicTraces;
        }
    }
}
