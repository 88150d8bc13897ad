/*
 * Explains special rehabilitation queries per asset in two ways: GetSpecialQueryDecisionTraces
 * fills a RehabDecisionTrace for each asset with a named left value, an operator, a named right
 * value and detail JSON, and GetSpecialQueryYesAssetList returns the IDs of assets that meet the
 * query. Both switch on the query's SQType and build a dictionary of per-asset values keyed by
 * asset ID. The values come from inspections, from draft rehab results fetched with
 * GetActiveDraftRehabResults, or from cost lookups. Each value is then compared with SQValue. The
 * trace path fills every asset that has a trace entry and uses 0 when a value is missing, while
 * the yes-list path skips assets with no value or with a non-positive length. The percent and cost
 * formulas are the same in both paths, so a change to one path's comparison should be made in the
 * other as well.
 */
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using TelraTec;
using TelraTec.Model;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;




using CyneTra.ArcGISNative;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing.Templates;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Builds a trace for each asset that records how the process's special query evaluates it.
        /// The traces returned here only describe the comparison: no case decides pass or fail, and
        /// the caller must read LeftValue, Operator and RightValue to do that. pInspections
        /// supplies survey and defect data, pCostTable and rehabCostOption feed the replacement and
        /// lining cost lookups, and rBuffer is passed through to the defect-length measurement.
        /// </summary>
        private static Dictionary<string, RehabDecisionTrace> GetSpecialQueryDecisionTraces(ProcessInfo process, List<ManholeInspection> pInspections, List<RehabAssetInfo> pAssetInfoList,
            RehabCostOption rehabCostOption, List<RehabCost> pCostTable, double rBuffer)
        {
            // The basic traces are built before the null check, so a caller with no query or no
            // asset list still gets whatever GetBasicDecisionTraces produced. Later steps only
            // fill entries that already exist in this dictionary and never add new ones.
            Dictionary<string, RehabDecisionTrace> traceDict = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process == null || process.QueryInfo == null || pAssetInfoList == null)
            {
                return traceDict;
            }

            QueryInfo query = process.QueryInfo;
            List<DraftRehabResult> draftResults = null;
            Dictionary<string, double> traceValueDict = null;

            // An SQType that no case handles, including No_such_case, leaves the basic traces
            // unchanged.
            switch (query.SQType)
            {
                case SpecialQuery.Has_Survey:
                    // The set ignores case, so inspection asset IDs match asset IDs that differ
                    // only in letter case. Blank IDs are never added.
                    HashSet<string> surveyAssetIdSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    if (pInspections != null)
                    {
                        foreach (ManholeInspection inspection in pInspections)
                        {
                            if (!string.IsNullOrWhiteSpace(inspection.AssetId))
                            {
                                surveyAssetIdSet.Add(inspection.AssetId);
                            }
                        }
                    }

                    // Each asset gets 1.0 when at least one inspection names it and 0.0 otherwise,
                    // shown as an equality against 1.0. Null assets, blank IDs and IDs without a
                    // basic trace are skipped, as in every loop below.
                    foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                    {
                        if (rehabAsset == null || string.IsNullOrWhiteSpace(rehabAsset.AssetID) || !traceDict.ContainsKey(rehabAsset.AssetID))
                        {
                            continue;
                        }

                        RehabDecisionTrace trace = traceDict[rehabAsset.AssetID];
                        trace.LeftValueName = "Has Survey";
                        trace.LeftValue = surveyAssetIdSet.Contains(rehabAsset.AssetID) ? 1.0 : 0.0;
                        trace.LeftValueText = FormatTraceValueText(trace.LeftValue);
                        trace.Operator = "=";
                        trace.RightValueName = "Required";
                        trace.RightValue = 1.0;
                        trace.RightValueText = FormatTraceValueText(trace.RightValue);
                    }
                    break;

                case SpecialQuery.Survey_Length:
                    // Summed survey length per asset becomes a percentage of asset length in
                    // PopulatePercentLengthTrace. An asset with no inspections therefore shows 0%,
                    // not a missing value.
                    traceValueDict = GetSurveyLength(pInspections);
                    PopulatePercentLengthTrace(traceDict, pAssetInfoList, traceValueDict, "Length of survey", "SurveyLength", query.SQValue);
                    break;

                case SpecialQuery.Number_of_defect:
                    // The defect code or type filter in SQValueType is passed to the counter and
                    // also stored in the detail JSON, so the trace records which defects were
                    // counted.
                    traceValueDict = GetDefectCount(pInspections, query.SQValueType);
                    PopulateSimpleValueTrace(traceDict, pAssetInfoList, traceValueDict, "Number of defect", query.SQValue, new { Type = query.SQValueType });
                    break;

                case SpecialQuery.Defect_Length:
                    // rBuffer reaches the defect-length measurement on each inspection and is the
                    // only use of this parameter in the trace path.
                    traceValueDict = GetDefectLength(pInspections, query.SQValueType, rBuffer);
                    PopulatePercentLengthTrace(traceDict, pAssetInfoList, traceValueDict, "Length of defect", "DefectLength", query.SQValue, query.SQValueType);
                    break;

                case SpecialQuery.Rehab_Length:
                    // Rehab length comes from the active draft rehab results and not from
                    // inspections, so these values reflect whatever drafts are active when this
                    // runs.
                    draftResults = GetActiveDraftRehabResults(0);
                    traceValueDict = GetDraftRehabLength(draftResults, query.SQValueType);
                    PopulatePercentLengthTrace(traceDict, pAssetInfoList, traceValueDict, "Length of rehab", "RehabLength", query.SQValue, query.SQValueType);
                    break;

                case SpecialQuery.Rehab_percent:
                    draftResults = GetActiveDraftRehabResults(0);
                    traceValueDict = GetDraftRehabCount(draftResults, query.SQValueType);
                    foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                    {
                        if (rehabAsset == null || string.IsNullOrWhiteSpace(rehabAsset.AssetID) || !traceDict.ContainsKey(rehabAsset.AssetID))
                        {
                            continue;
                        }

                        // The count is divided by asset length and scaled to a rate per 100 length
                        // units. For example, 3 rehabs on a 250-long asset give 100 × 3 / 250 =
                        // 1.2. A zero or negative length gives null instead of dividing by zero.
                        double assetLength = rehabAsset.Length;
                        double rehabCount = traceValueDict.ContainsKey(rehabAsset.AssetID) ? traceValueDict[rehabAsset.AssetID] : 0.0;
                        double? rehabPer100Ft = assetLength > 0.0 ? (100.0 * rehabCount / assetLength) : (double?)null;
                        RehabDecisionTrace trace = traceDict[rehabAsset.AssetID];
                        trace.LeftValueName = "Number of rehab per 100 ft";
                        trace.LeftValue = rehabPer100Ft;
                        trace.LeftValueText = FormatTraceValueText(rehabPer100Ft);
                        trace.Operator = ">=";
                        trace.RightValueName = "Threshold";
                        trace.RightValue = query.SQValue;
                        trace.RightValueText = FormatTraceValueText(query.SQValue);
                        // The detail keeps the raw count and length, so the rate can be rechecked
                        // from the trace alone.
                        trace.DetailJson = Newtonsoft.Json.JsonConvert.SerializeObject(new
                        {
                            RehabType = query.SQValueType,
                            RehabCount = rehabCount,
                            AssetLength = assetLength
                        });
                    }
                    break;

                case SpecialQuery.Number_of_rehab:
                    draftResults = GetActiveDraftRehabResults(0);
                    traceValueDict = GetDraftRehabCount(draftResults, query.SQValueType);
                    PopulateSimpleValueTrace(traceDict, pAssetInfoList, traceValueDict, "Number of rehab", query.SQValue, new { Type = query.SQValueType });
                    break;

                case SpecialQuery.Rehab_cost:
                    draftResults = GetActiveDraftRehabResults(0);
                    traceValueDict = GetDraftRehabCost(draftResults, query.SQValueType);
                    foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                    {
                        if (rehabAsset == null || string.IsNullOrWhiteSpace(rehabAsset.AssetID) || !traceDict.ContainsKey(rehabAsset.AssetID))
                        {
                            continue;
                        }

                        // Assets with no draft cost of the requested rehab type count as 0 here,
                        // while the yes-list path skips them.
                        double rehabCost = traceValueDict.ContainsKey(rehabAsset.AssetID) ? traceValueDict[rehabAsset.AssetID] : 0.0;
                        double replacementCost = GetReplacementRehabCost(rehabAsset.Material, rehabAsset.Diameter, rehabAsset.Length, rehabAsset.Depth, rehabCostOption, pCostTable);
                        // The threshold is SQValue taken as a percentage of replacement cost. For
                        // example, SQValue 60 with a replacement cost of 10,000 gives 6,000, and a
                        // draft rehab cost of 6,500 would satisfy the ">=" shown.
                        double replacementThreshold = query.SQValue * replacementCost / 100.0;
                        RehabDecisionTrace trace = traceDict[rehabAsset.AssetID];
                        trace.LeftValueName = "Cost of rehab";
                        trace.LeftValue = rehabCost;
                        trace.LeftValueText = FormatTraceValueText(rehabCost);
                        trace.Operator = ">=";
                        // The label embeds SQValue using ToString with the current culture, so the
                        // decimal separator follows the machine's settings.
                        trace.RightValueName = query.SQValue.ToString() + " % of Replacement";
                        trace.RightValue = replacementThreshold;
                        trace.RightValueText = FormatTraceValueText(replacementThreshold);
                        trace.DetailJson = Newtonsoft.Json.JsonConvert.SerializeObject(new
                        {
                            RehabType = query.SQValueType,
                            RehabCost = rehabCost,
                            ReplacementCost = replacementCost,
                            PercentOfReplacement = query.SQValue
                        });
                    }
                    break;

                case SpecialQuery.PR_FL_cost:
                    draftResults = GetActiveDraftRehabResults(0);
                    // This case always uses "Point Repair" drafts and ignores SQValueType. The
                    // full lining part is priced from the cost table, not taken from drafts.
                    traceValueDict = GetDraftRehabCost(draftResults, "Point Repair");
                    foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                    {
                        if (rehabAsset == null || string.IsNullOrWhiteSpace(rehabAsset.AssetID) || !traceDict.ContainsKey(rehabAsset.AssetID))
                        {
                            continue;
                        }

                        double pointRepairCost = traceValueDict.ContainsKey(rehabAsset.AssetID) ? traceValueDict[rehabAsset.AssetID] : 0.0;
                        // The left side adds the drafted point-repair cost to the cost-table price
                        // of lining the whole asset. For example, 1,200 + 8,000 = 9,200, compared
                        // with SQValue percent of replacement.
                        double fullLiningCost = GetRehabCost("Lining", rehabAsset.Material, rehabAsset.Diameter, rehabAsset.Length, rehabAsset.Depth, rehabCostOption, pCostTable);
                        double leftValue = pointRepairCost + fullLiningCost;
                        double replacementCost = GetReplacementRehabCost(rehabAsset.Material, rehabAsset.Diameter, rehabAsset.Length, rehabAsset.Depth, rehabCostOption, pCostTable);
                        double replacementThreshold = query.SQValue * replacementCost / 100.0;
                        RehabDecisionTrace trace = traceDict[rehabAsset.AssetID];
                        trace.LeftValueName = "Cost of Point Repair + Full Lining";
                        trace.LeftValue = leftValue;
                        trace.LeftValueText = FormatTraceValueText(leftValue);
                        trace.Operator = ">=";
                        trace.RightValueName = query.SQValue.ToString() + " % of Replacement";
                        trace.RightValue = replacementThreshold;
                        trace.RightValueText = FormatTraceValueText(replacementThreshold);
                        trace.DetailJson = Newtonsoft.Json.JsonConvert.SerializeObject(new
                        {
                            PointRepairCost = pointRepairCost,
                            FullLiningCost = fullLiningCost,
                            ReplacementCost = replacementCost,
                            PercentOfReplacement = query.SQValue
                        });
                    }
                    break;

                case SpecialQuery.FullLining_cost:
                    draftResults = GetActiveDraftRehabResults(0);
                    // Drafted "Lining" cost is compared with a percentage of the cost-table price
                    // of lining the full asset, and not with replacement cost.
                    traceValueDict = GetDraftRehabCost(draftResults, "Lining");
                    foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                    {
                        if (rehabAsset == null || string.IsNullOrWhiteSpace(rehabAsset.AssetID) || !traceDict.ContainsKey(rehabAsset.AssetID))
                        {
                            continue;
                        }

                        double liningCost = traceValueDict.ContainsKey(rehabAsset.AssetID) ? traceValueDict[rehabAsset.AssetID] : 0.0;
                        double fullLiningCost = GetRehabCost("Lining", rehabAsset.Material, rehabAsset.Diameter, rehabAsset.Length, rehabAsset.Depth, rehabCostOption, pCostTable);
                        // For example, SQValue 50 with a full-lining price of 8,000 gives a
                        // threshold of 4,000.
                        double fullLiningThreshold = query.SQValue * fullLiningCost / 100.0;
                        RehabDecisionTrace trace = traceDict[rehabAsset.AssetID];
                        trace.LeftValueName = "Cost of Lining";
                        trace.LeftValue = liningCost;
                        trace.LeftValueText = FormatTraceValueText(liningCost);
                        trace.Operator = ">=";
                        trace.RightValueName = query.SQValue.ToString() + " % of Full Lining";
                        trace.RightValue = fullLiningThreshold;
                        trace.RightValueText = FormatTraceValueText(fullLiningThreshold);
                        trace.DetailJson = Newtonsoft.Json.JsonConvert.SerializeObject(new
                        {
                            LiningCost = liningCost,
                            FullLiningCost = fullLiningCost,
                            PercentOfFullLining = query.SQValue
                        });
                    }
                    break;

                case SpecialQuery.Number_of_component_defect:
                    // Component defects use the same simple ">= Threshold" layout as defect
                    // counts, with the type filter kept in the detail.
                    traceValueDict = GetComponentDefectCount(pInspections, query.SQValueType);
                    PopulateSimpleValueTrace(traceDict, pAssetInfoList, traceValueDict, "Number of component defect", query.SQValue, new { Type = query.SQValueType });
                    break;

                case SpecialQuery.Number_of_component_rehab:
                    draftResults = GetActiveDraftRehabResults(0);
                    // Component rehab counts come from the active draft results, like the other
                    // rehab-based cases.
                    traceValueDict = GetDraftComponentRehabCount(draftResults, query.SQValueType);
                    PopulateSimpleValueTrace(traceDict, pAssetInfoList, traceValueDict, "Number of component rehab", query.SQValue, new { Type = query.SQValueType });
                    break;
            }

            // The same dictionary built by GetBasicDecisionTraces is returned, and its trace
            // objects have been changed in place.
            return traceDict;
        }

        /// <summary>
        /// Fills each asset's trace with a raw value compared to the threshold using "&gt;=". A
        /// null pValueDict or a missing asset key gives 0.0, so an asset with no data shows as
        /// zero. The same pDetail object is serialized into every asset's DetailJson.
        /// </summary>
        private static void PopulateSimpleValueTrace(Dictionary<string, RehabDecisionTrace> pTraceDict, List<RehabAssetInfo> pAssetInfoList, Dictionary<string, double> pValueDict, string sValueName, double rThreshold, object pDetail)
        {
            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
            {
                if (rehabAsset == null || string.IsNullOrWhiteSpace(rehabAsset.AssetID) || !pTraceDict.ContainsKey(rehabAsset.AssetID))
                {
                    continue;
                }

                // This null check lets callers pass no value dictionary and still get zero-valued
                // traces for every asset.
                double traceValue = pValueDict != null && pValueDict.ContainsKey(rehabAsset.AssetID) ? pValueDict[rehabAsset.AssetID] : 0.0;
                RehabDecisionTrace trace = pTraceDict[rehabAsset.AssetID];
                trace.LeftValueName = sValueName;
                trace.LeftValue = traceValue;
                trace.LeftValueText = FormatTraceValueText(traceValue);
                trace.Operator = ">=";
                trace.RightValueName = "Threshold";
                trace.RightValue = rThreshold;
                trace.RightValueText = FormatTraceValueText(rThreshold);
                trace.DetailJson = Newtonsoft.Json.JsonConvert.SerializeObject(pDetail);
            }
        }

        /// <summary>
        /// Fills each asset's trace with a measured length expressed as a percentage of asset
        /// length, compared to a percent threshold using "&gt;=". sPercentName labels the left
        /// value, and sLengthName and sType are recorded only in the detail JSON.
        /// </summary>
        private static void PopulatePercentLengthTrace(Dictionary<string, RehabDecisionTrace> pTraceDict, List<RehabAssetInfo> pAssetInfoList, Dictionary<string, double> pValueDict,
            string sPercentName, string sLengthName, double rThreshold, string sType = "")
        {
            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
            {
                if (rehabAsset == null || string.IsNullOrWhiteSpace(rehabAsset.AssetID) || !pTraceDict.ContainsKey(rehabAsset.AssetID))
                {
                    continue;
                }

                // A missing value dictionary or asset key gives a length of 0.0, so an asset with
                // a positive length shows 0%.
                double traceLength = pValueDict != null && pValueDict.ContainsKey(rehabAsset.AssetID) ? pValueDict[rehabAsset.AssetID] : 0.0;
                double assetLength = rehabAsset.Length;
                // For example, a traced length of 30 on a 200-long asset gives 15%, which meets a
                // threshold of 10. A zero or negative asset length leaves the percentage null.
                double? tracePercent = assetLength > 0.0 ? (100.0 * traceLength / assetLength) : (double?)null;
                RehabDecisionTrace trace = pTraceDict[rehabAsset.AssetID];
                trace.LeftValueName = sPercentName;
                trace.LeftValue = tracePercent;
                trace.LeftValueText = FormatTraceValueText(tracePercent);
                trace.Operator = ">=";
                trace.RightValueName = "Threshold %";
                trace.RightValue = rThreshold;
                trace.RightValueText = FormatTraceValueText(rThreshold);
                // The detail stores the raw length and asset length next to the percentage, so a
                // null percentage can still be explained.
                trace.DetailJson = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    Type = sType,
                    LengthField = sLengthName,
                    Length = traceLength,
                    AssetLength = assetLength
                });
            }
        }

        /// <summary>
        /// Sums the matching defect length of each pipe inspection by PipeID and skips inspections
        /// with a blank PipeID. Several inspections of the same pipe add into one total. The keys
        /// use the default case-sensitive comparer.
        /// </summary>
        private static Dictionary<string, double> GetDefectLength(List<Inspection> pInspections, string sDefectCode, double rBuffer)
        {
            Dictionary<string, double> dict = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection i in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(i.PipeID))
                    {
                        continue;
                    }

                    // The first inspection of a pipe sets its entry and later ones add to it, so
                    // the result is the total over all of the pipe's inspections.
                    if (dict.ContainsKey(i.PipeID))
                    {
                        dict[i.PipeID] += i.GetDefectLength(sDefectCode, rBuffer);
                    }
                    else
                    {
                        dict[i.PipeID] = i.GetDefectLength(sDefectCode, rBuffer);
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Does the same summing for manhole inspections, keyed by AssetId, with sDefectCode and
        /// rBuffer passed to each inspection's own measurement. GetSpecialQueryDecisionTraces calls
        /// this overload because its inspections are ManholeInspection.
        /// </summary>
        private static Dictionary<string, double> GetDefectLength(List<ManholeInspection> pInspections, string sDefectCode, double rBuffer)
        {
            Dictionary<string, double> dict = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection i in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(i.AssetId))
                    {
                        continue;
                    }

                    if (dict.ContainsKey(i.AssetId))
                    {
                        dict[i.AssetId] += i.GetDefectLength(sDefectCode, rBuffer);
                    }
                    else
                    {
                        dict[i.AssetId] = i.GetDefectLength(sDefectCode, rBuffer);
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Sums RehabLength of the pipe inspections by PipeID and skips blank IDs. This overload
        /// reads the inspection's RehabLength property directly and does not pass sRehab or rBuffer
        /// to anything.
        /// </summary>
        private static Dictionary<string, double> GetRehabLength(List<Inspection> pInspections, string sRehab, double rBuffer)
        {
            Dictionary<string, double> dict = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection i in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(i.PipeID))
                    {
                        continue;
                    }

                    if (dict.ContainsKey(i.PipeID))
                    {
                        dict[i.PipeID] += i.RehabLength;
                    }
                    else
                    {
                        dict[i.PipeID] = i.RehabLength;
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Sums each manhole inspection's GetRehabLength(sRehab, rBuffer) by AssetId, so here the
        /// rehab type and buffer do shape the result.
        /// </summary>
        private static Dictionary<string, double> GetRehabLength(List<ManholeInspection> pInspections, string sRehab, double rBuffer)
        {
            Dictionary<string, double> dict = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection i in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(i.AssetId))
                    {
                        continue;
                    }

                    if (dict.ContainsKey(i.AssetId))
                    {
                        dict[i.AssetId] += i.GetRehabLength(sRehab, rBuffer);
                    }
                    else
                    {
                        dict[i.AssetId] = i.GetRehabLength(sRehab, rBuffer);
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Returns the IDs of assets that meet the special query, using the same formulas as the
        /// trace path. Assets with no computed value, with a non-positive length where a percentage
        /// is taken, or (for Rehab_cost) with no positive cost are left out, not counted as zero.
        /// pQueryInfo must be non-null because its SQType is read without a check.
        /// </summary>
        private static List<string> GetSpecialQueryYesAssetList(List<Inspection> pInspections, QueryInfo pQueryInfo, List<RehabAssetInfo> pAssetInfoList,
            RehabCostOption rehabCostOption, List<RehabCost> pCostTable, double rBuffer)
        {
            List<string> yaList = new List<string>();
            // With no inspections the list stays empty for every query type, including the types
            // that only use draft rehab results.
            if (pInspections != null)
            {
                List<DraftRehabResult> draftResults = null;
                // draftResults starts as null and is fetched only inside the cases that need draft
                // rehab data.
                switch (pQueryInfo.SQType)
                {
                    case SpecialQuery.Has_Survey:
                        // Each inspection with a non-blank PipeID adds that ID, so an asset
                        // inspected several times appears once per inspection. pAssetInfoList is
                        // not consulted in this case.
                        foreach (Inspection inspection in pInspections)
                        {
                            if (string.IsNullOrWhiteSpace(inspection.PipeID))
                            {
                                continue;
                            }

                            yaList.Add(inspection.PipeID);
                        }
                        break;

                    case SpecialQuery.Survey_Length:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> surveyLengthDict = GetSurveyLength(pInspections);
                            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                            {
                                // Assets with no summed survey length are dropped here, so a
                                // survey length of zero is never reached by the percentage test.
                                if (!surveyLengthDict.ContainsKey(rehabAsset.AssetID))
                                {
                                    continue;
                                }

                                double assetLength = rehabAsset.Length;
                                if (assetLength <= 0.0)
                                {
                                    continue;
                                }

                                // The same percentage as the trace path: for example, 150 surveyed
                                // on a 200-long asset gives 75%, which passes when SQValue is 75
                                // or less.
                                if (100.0 * (surveyLengthDict[rehabAsset.AssetID] / assetLength) >= pQueryInfo.SQValue)
                                {
                                    yaList.Add(rehabAsset.AssetID);
                                }
                            }
                        }
                        break;

                    case SpecialQuery.Number_of_defect:
                        if (pAssetInfoList != null)
                        {
                            Dictionary<string, double> defectCountDict = GetDefectCount(pInspections, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                            {
                                if (!defectCountDict.ContainsKey(rehabAsset.AssetID))
                                {
                                    continue;
                                }

                                // The defect count is compared directly with SQValue, with no
                                // scaling by length.
                                if (defectCountDict[rehabAsset.AssetID] >= pQueryInfo.SQValue)
                                {
                                    yaList.Add(rehabAsset.AssetID);
                                }
                            }
                        }
                        break;

                    case SpecialQuery.Defect_Length:
                        // Unlike the trace path, this case needs a non-empty defect type, so an
                        // empty SQValueType returns no assets.
                        if (pAssetInfoList != null && !string.IsNullOrEmpty(pQueryInfo.SQValueType))
                        {
                            Dictionary<string, double> defectLengthDict = GetDefectLength(pInspections, pQueryInfo.SQValueType, rBuffer);
                            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                            {
                                if (!defectLengthDict.ContainsKey(rehabAsset.AssetID))
                                {
                                    continue;
                                }

                                double assetLength = rehabAsset.Length;
                                if (assetLength <= 0.0)
                                {
                                    continue;
                                }

                                if (100.0 * (defectLengthDict[rehabAsset.AssetID] / assetLength) >= pQueryInfo.SQValue)
                                {
                                    yaList.Add(rehabAsset.AssetID);
                                }
                            }
                        }
                        break;

                    case SpecialQuery.Rehab_Length:
                        if (pAssetInfoList != null && !string.IsNullOrEmpty(pQueryInfo.SQValueType))
                        {
                            // Draft results here are fetched with argument 8, while the trace path
                            // uses 0. The two paths may therefore read different sets of drafts.
                            draftResults = draftResults ?? GetActiveDraftRehabResults(8);
                            Dictionary<string, double> rehabLengthDict = GetDraftRehabLength(draftResults, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                            {
                                if (!rehabLengthDict.ContainsKey(rehabAsset.AssetID))
                                {
                                    continue;
                                }

                                double assetLength = rehabAsset.Length;
                                if (assetLength <= 0.0)
                                {
                                    continue;
                                }

                                if (100.0 * (rehabLengthDict[rehabAsset.AssetID] / assetLength) >= pQueryInfo.SQValue)
                                {
                                    yaList.Add(rehabAsset.AssetID);
                                }
                            }
                        }
                        break;

                    case SpecialQuery.Rehab_percent:
                        if (pAssetInfoList != null)
                        {
                            draftResults = draftResults ?? GetActiveDraftRehabResults(8);
                            Dictionary<string, double> rehabCountDict = GetDraftRehabCount(draftResults, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                            {
                                if (!rehabCountDict.ContainsKey(rehabAsset.AssetID))
                                {
                                    continue;
                                }

                                double assetLength = rehabAsset.Length;
                                if (assetLength <= 0.0)
                                {
                                    continue;
                                }

                                // Rehab count per 100 length units, the same rate shown in the
                                // trace. For example, 2 rehabs on 100 gives 2.0.
                                if (100.0 * (rehabCountDict[rehabAsset.AssetID] / assetLength) >= pQueryInfo.SQValue)
                                {
                                    yaList.Add(rehabAsset.AssetID);
                                }
                            }
                        }
                        break;

                    case SpecialQuery.Number_of_rehab:
                        if (pAssetInfoList != null)
                        {
                            draftResults = draftResults ?? GetActiveDraftRehabResults(8);
                            Dictionary<string, double> rehabCountDict = GetDraftRehabCount(draftResults, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                            {
                                if (!rehabCountDict.ContainsKey(rehabAsset.AssetID))
                                {
                                    continue;
                                }

                                if (rehabCountDict[rehabAsset.AssetID] >= pQueryInfo.SQValue)
                                {
                                    yaList.Add(rehabAsset.AssetID);
                                }
                            }
                        }
                        break;

                    case SpecialQuery.Rehab_cost:
                        if (pAssetInfoList != null)
                        {
                            draftResults = draftResults ?? GetActiveDraftRehabResults(8);
                            Dictionary<string, double> rehabCostDict = GetDraftRehabCost(draftResults, pQueryInfo.SQValueType);
                            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                            {
                                if (!rehabCostDict.ContainsKey(rehabAsset.AssetID))
                                {
                                    continue;
                                }

                                double rehabCost = rehabCostDict[rehabAsset.AssetID];
                                // An asset whose drafted cost of this type is zero or less is
                                // skipped before the replacement cost lookup runs.
                                if (rehabCost <= 0.0)
                                {
                                    continue;
                                }

                                double replacementCost = GetReplacementRehabCost(rehabAsset.Material, rehabAsset.Diameter, rehabAsset.Length, rehabAsset.Depth, rehabCostOption, pCostTable);
                                // Passes when the drafted cost reaches SQValue percent of
                                // replacement. For example, 6,500 ≥ 60 × 10,000 / 100 = 6,000.
                                if (rehabCost >= pQueryInfo.SQValue * replacementCost / 100.0)
                                {
                                    yaList.Add(rehabAsset.AssetID);
                                }
                            }
                        }
                        break;

                    case SpecialQuery.PR_FL_cost:
                        if (pAssetInfoList != null)
                        {
                            draftResults = draftResults ?? GetActiveDraftRehabResults(8);
                            Dictionary<string, double> pointRepairCostDict = GetDraftRehabCost(draftResults, "Point Repair");
                            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                            {
                                // Only assets with a drafted point repair are considered, so an
                                // asset whose full-lining cost alone would exceed the threshold is
                                // still left out.
                                if (!pointRepairCostDict.ContainsKey(rehabAsset.AssetID))
                                {
                                    continue;
                                }

                                double assetLength = rehabAsset.Length;
                                if (assetLength <= 0.0)
                                {
                                    continue;
                                }

                                double fullLiningCost = GetRehabCost("Lining", rehabAsset.Material, rehabAsset.Diameter, rehabAsset.Length, rehabAsset.Depth, rehabCostOption, pCostTable);
                                double replacementCost = GetReplacementRehabCost(rehabAsset.Material, rehabAsset.Diameter, rehabAsset.Length, rehabAsset.Depth, rehabCostOption, pCostTable);

                                // Drafted point-repair cost plus the cost-table price for full
                                // lining, compared with SQValue percent of replacement, as in the
                                // trace.
                                if (pointRepairCostDict[rehabAsset.AssetID] + fullLiningCost >= pQueryInfo.SQValue * replacementCost / 100.0)
                                {
                                    yaList.Add(rehabAsset.AssetID);
                                }
                            }
                        }
                        break;

                    case SpecialQuery.FullLining_cost:
                        if (pAssetInfoList != null)
                        {
                            draftResults = draftResults ?? GetActiveDraftRehabResults(8);
                            Dictionary<string, double> liningCostDict = GetDraftRehabCost(draftResults, "Lining");
                            foreach (RehabAssetInfo rehabAsset in pAssetInfoList)
                            {
                                if (!liningCostDict.ContainsKey(rehabAsset.AssetID))
                                {
                                    continue;
                                }

                                double assetLength = rehabAsset.Length;
                                if (assetLength <= 0.0)
                                {
                                    continue;
                                }

                                // Full-lining price from the cost table sets the base of the
                                // percentage, and the drafted lining cost is tested against it.
                                double fullLiningCost = GetRehabCost("Lining", rehabAsset.Material, rehabAsset.Diameter, rehabAsset.Length, rehabAsset.Depth, rehabCostOption, pCostTable);

                                if (liningCostDict[rehabAsset.AssetID] >= pQueryInfo.SQValue * fullLiningCost / 100.0)
                                {
                                    yaList.Add(rehabAsset.AssetID);
                                }
                            }
                        }
                        break;

                    // No_such_case adds nothing, the same as any SQType with no case.
                    case SpecialQuery.No_such_case:
                        break;
                }
            }

            // The list keeps the order in which assets or inspections were visited and is not
            // de-duplicated.
            return yaList;
        }
    }
}
