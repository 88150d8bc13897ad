/*
 * Builds per-asset decision traces that record which query field was tested, the comparison
 * operator, the threshold and the asset's own value, for hydraulic model results and for pipe and
 * manhole inspections. Each builder starts from the basic traces for the asset list and walks its
 * source records. It keeps a case-insensitive set of asset ids that are still unmatched, so each
 * trace is filled at most once and the walk stops early once every trace is filled. Values come
 * from model output dictionaries, from summary arrays by fixed index, or from record properties
 * found by reflection. The operator and threshold are always written before the left value, and
 * every value is formatted as culture-invariant text.
 */
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.SWMM;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyneTra.AssetModule
{
    public partial class AssetModule
    {
        /// <summary>
        /// Reads results from the water model's pipes, or from the SWMM model's conduits when
        /// bIsWater is false, and returns the basic traces unchanged if the query or that model
        /// collection is missing. The first record that yields a value for Field1 fills the trace.
        /// A record without such a value leaves its asset id unmatched, so a later record with the
        /// same id can still supply it.
        /// </summary>
        private static Dictionary<string, RehabDecisionTrace> GetDigitalTwinDecisionTraces(bool bIsWater, ProcessInfo process, List<RehabAssetInfo> pAssetInfoList)
        {
            var dicTraces = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process?.QueryInfo == null || dicTraces.Count < 1)
                return dicTraces;

            var pQueryInfo = process.QueryInfo;
            // Seeded from the trace keys and shrunk as traces are filled, so a duplicate asset id
            // later in the model is ignored.
            var setUnmatched = new HashSet<string>(dicTraces.Keys, StringComparer.OrdinalIgnoreCase);
            if(bIsWater)
            {
                var pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo?.Pipes == null)
                    return dicTraces;

                foreach (var pPipe in pModelInfo.Pipes)
                {
                    if (setUnmatched.Count < 1)
                        break;

                    if (pPipe == null || string.IsNullOrWhiteSpace(pPipe.AssetId) || !setUnmatched.Contains(pPipe.AssetId))
                        continue;

                    object pTmp;
                    // 5 is the asset type passed for pipes, and in the water summary layout it
                    // matters only for pressure: 5 is not 0, 1 or 2, so MinPressure resolves to
                    // summary index 6 and MaxPressure to 7.
                    if (!TryGetDigitalTwinFieldValue(bIsWater, pPipe, pPipe.Output, 5, pPipe.Summary, pQueryInfo.Field1, out pTmp))
                        continue;

                    PopulateQueryDecisionTraceFromValue(dicTraces[pPipe.AssetId], pTmp, pQueryInfo);
                    setUnmatched.Remove(pPipe.AssetId);
                }
            }
            else
            {
                var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo?.Conduits == null)
                    return dicTraces;

                foreach (var pConduit in pModelInfo.Conduits)
                {
                    if (setUnmatched.Count < 1)
                        break;

                    if (pConduit == null || string.IsNullOrWhiteSpace(pConduit.AssetId) || !setUnmatched.Contains(pConduit.AssetId))
                        continue;

                    object pTmp;
                    // 8 is the asset type passed for conduits; in the SWMM layout it affects only
                    // MaxDepth, through ModelUtl.IsNode.
                    if (!TryGetDigitalTwinFieldValue(bIsWater, pConduit, pConduit.Output, 8, pConduit.Summary, pQueryInfo.Field1, out pTmp))
                        continue;

                    PopulateQueryDecisionTraceFromValue(dicTraces[pConduit.AssetId], pTmp, pQueryInfo);
                    setUnmatched.Remove(pConduit.AssetId);
                }
            }

            return dicTraces;
        }

        /// <summary>
        /// Pipe-inspection overload. Assets in pYesAssetList passed the query, and their trace
        /// shows the first record that satisfies QueryRecoard. For every other asset the trace
        /// shows the first condition, or the inspection itself, so the value that failed is still
        /// visible.
        /// </summary>
        private static Dictionary<string, RehabDecisionTrace> GetInspectionDecisionTraces(ProcessInfo process, List<Inspection> pInspections, List<RehabAssetInfo> pAssetInfoList, List<string> pYesAssetList)
        {
            var dicTraces = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process?.QueryInfo == null || pInspections == null || dicTraces.Count < 1)
                return dicTraces;

            var pQueryInfo = process.QueryInfo;
            var setYesAssetList = new HashSet<string>(pYesAssetList ?? new List<string>(), StringComparer.OrdinalIgnoreCase);

            // A PipeScore condition table returns traces built from score results instead, and the
            // traces built above are discarded.
            if (pQueryInfo.ConditionTable && pQueryInfo.DetailTableType == DetailTableType.PipeScore)
                return GetRecordDecisionTraces<PipeScoreResult>(process, GetActivePipeScoreResults(), pAssetInfoList, p => p.PipeID);

            var setUnmatched = new HashSet<string>(dicTraces.Keys, StringComparer.OrdinalIgnoreCase);
            foreach (var pInspection in pInspections)
            {
                if (setUnmatched.Count < 1)
                    break;

                if (pInspection == null || string.IsNullOrWhiteSpace(pInspection.PipeID) || !setUnmatched.Contains(pInspection.PipeID))
                    continue;

                // When the detail table is Milestone, PopulateConditionLengths runs on each
                // matched inspection before any of its condition records are read.
                if (pQueryInfo.ConditionTable && pQueryInfo.DetailTableType == DetailTableType.Milestone)
                    pInspection.PopulateConditionLengths();

                var pTrace = dicTraces[pInspection.PipeID];
                var bIsYes = setYesAssetList.Contains(pInspection.PipeID);

                if (!bIsYes)
                {
                    // With no conditions the left value is null, so PopulateQueryDecisionTrace
                    // returns without writing anything, yet the id is still removed and the trace
                    // keeps its basic content.
                    var pLeftValue = pQueryInfo.ConditionTable ? (object)pInspection.Conditions?.FirstOrDefault() : pInspection;
                    PopulateQueryDecisionTrace(pTrace, pLeftValue, pQueryInfo);
                    setUnmatched.Remove(pInspection.PipeID);
                    continue;
                }

                object pRecord = pInspection;
                if (pQueryInfo.ConditionTable)
                {
                    // If no condition passes, the asset stays unmatched, so a later inspection of
                    // the same pipe can still fill its trace.
                    pRecord = pInspection.Conditions?.FirstOrDefault(p => pQueryInfo.QueryRecoard(p));
                    if (pRecord == null)
                        continue;
                }
                else if (!pQueryInfo.QueryRecoard(pInspection))
                    continue;

                PopulateQueryDecisionTrace(pTrace, pRecord, pQueryInfo);
                setUnmatched.Remove(pInspection.PipeID);
            }

            return dicTraces;
        }

        /// <summary>
        /// Manhole overload. It follows the pipe version step for step but keys on AssetId,
        /// short-circuits on ManholeScore, and has no Milestone length step.
        /// </summary>
        private static Dictionary<string, RehabDecisionTrace> GetInspectionDecisionTraces(ProcessInfo process, List<ManholeInspection> pInspections, List<RehabAssetInfo> pAssetInfoList, List<string> pYesAssetList)
        {
            var dicTraces = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process?.QueryInfo == null || pInspections == null || dicTraces.Count < 1)
                return dicTraces;

            var pQueryInfo = process.QueryInfo;
            var setYesAssetList = new HashSet<string>(pYesAssetList ?? new List<string>(), StringComparer.OrdinalIgnoreCase);

            if (pQueryInfo.ConditionTable && pQueryInfo.DetailTableType == DetailTableType.ManholeScore)
                return GetRecordDecisionTraces<ManholeScoreResult>(process, GetActiveManholeScoreResults(), pAssetInfoList, p => p.ManholeID);

            var setUnmatched = new HashSet<string>(dicTraces.Keys, StringComparer.OrdinalIgnoreCase);
            foreach (var pInspection in pInspections)
            {
                if (setUnmatched.Count < 1)
                    break;

                if (pInspection == null || string.IsNullOrWhiteSpace(pInspection.AssetId) || !setUnmatched.Contains(pInspection.AssetId))
                    continue;

                var pTrace = dicTraces[pInspection.AssetId];
                var bIsYes = setYesAssetList.Contains(pInspection.AssetId);

                if (!bIsYes)
                {
                    var pLeftValue = pQueryInfo.ConditionTable ? (object)pInspection.Conditions?.FirstOrDefault() : pInspection;
                    PopulateQueryDecisionTrace(pTrace, pLeftValue, pQueryInfo);
                    setUnmatched.Remove(pInspection.AssetId);
                    continue;
                }

                object pRecord = pInspection;
                if (pQueryInfo.ConditionTable)
                {
                    pRecord = pInspection.Conditions?.FirstOrDefault(p => pQueryInfo.QueryRecoard(p));
                    if (pRecord == null)
                        continue;
                }
                else if (!pQueryInfo.QueryRecoard(pInspection))
                    continue;

                PopulateQueryDecisionTrace(pTrace, pRecord, pQueryInfo);
                setUnmatched.Remove(pInspection.AssetId);
            }

            return dicTraces;
        }

        /// <summary>
        /// Used when the value has already been resolved, as in the model path. A null value is
        /// written as an empty string rather than skipped, which HasTraceLeftValue then counts as
        /// present.
        /// </summary>
        private static void PopulateQueryDecisionTraceFromValue(RehabDecisionTrace pTrace, object pLeftValue, QueryInfo pQueryInfo)
        {
            if (pTrace == null || pQueryInfo == null || string.IsNullOrWhiteSpace(pQueryInfo.Field1))
                return;

            PopulateQueryDecisionTraceMetadata(pTrace, pQueryInfo);
            pTrace.LeftValueText = FormatTraceValueText(pLeftValue);
        }

        /// <summary>
        /// Reads Field1 from the record by case-insensitive reflection. If no such property exists,
        /// LeftValueText is left as it was. A second condition, when Field2 is set, goes into
        /// DetailJson as an object with Field, Operator and Value.
        /// </summary>
        private static void PopulateQueryDecisionTrace(RehabDecisionTrace pTrace, object pRecord, QueryInfo pQueryInfo)
        {
            if (pTrace == null || pRecord == null || pQueryInfo == null || string.IsNullOrWhiteSpace(pQueryInfo.Field1))
                return;

            PopulateQueryDecisionTraceMetadata(pTrace, pQueryInfo);

            object pLeftValue;
            if (TryGetPropertyValue(pRecord, pQueryInfo.Field1, out pLeftValue))
                pTrace.LeftValueText = FormatTraceValueText(pLeftValue);


            if (!string.IsNullOrWhiteSpace(pQueryInfo.Field2))
            {
                pTrace.DetailJson = JsonConvert.SerializeObject(new
                {
                    Field = pQueryInfo.Field2,
                    Operator = GetTraceOperationSymbol(pQueryInfo.FieldOperation2),
                    Value = pQueryInfo.CompareValue2
                });
            }
        }

        /// <summary>
        /// Writes Field1 as the left name, the operator symbol, the fixed right name "Threshold"
        /// and CompareValue1 as the right text.
        /// </summary>
        private static void PopulateQueryDecisionTraceMetadata(RehabDecisionTrace pTrace, QueryInfo pQueryInfo)
        {
            if (pTrace == null || pQueryInfo == null || string.IsNullOrWhiteSpace(pQueryInfo.Field1))
                return;

            pTrace.LeftValueName = pQueryInfo.Field1;
            pTrace.Operator = GetTraceOperationSymbol(pQueryInfo.FieldOperation1);
            pTrace.RightValueName = "Threshold";
            pTrace.RightValueText = FormatTraceValueText(pQueryInfo.CompareValue1);
        }

        /// <summary>
        /// True once any left text has been written, including the empty string produced for null
        /// values.
        /// </summary>
        private static bool HasTraceLeftValue(RehabDecisionTrace pTrace)
        {
            return pTrace?.LeftValueText != null;
        }

        /// <summary>
        /// Tries the exact FindField lookup first, then a case-insensitive linear scan over
        /// GetFields, and returns the position in that list, or -1 if no name matches.
        /// </summary>
        private static int FindFieldIgnoreCase(ArcGIS.Core.Data.TableDefinition pDef, string sFieldName)
        {
            int nFieldIndex = pDef.FindField(sFieldName);
            if (nFieldIndex >= 0)
                return nFieldIndex;

            var pFields = pDef.GetFields();
            for (int i = 0; i < pFields.Count; i++)
            {
                if (string.Equals(pFields[i].Name, sFieldName, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Lookup order: the first output dictionary entry, then the summary array at the index
        /// mapped for this field, then a public property of the asset. Output values come back
        /// boxed as float and summary values as double.
        /// </summary>
        private static bool TryGetDigitalTwinFieldValue(
            bool bIsWater,
            object pAsset,
            List<Dictionary<string, float>> pOutput,
            int nAssetType,
            double[] pSummary,
            string sFieldName,
            out object pValue)
        {
            pValue = null;
            if (string.IsNullOrWhiteSpace(sFieldName))
                return false;

            float fValue;
            // Only pOutput[0] is consulted, even when the output holds several entries.
            if (pOutput != null && pOutput.Count > 0 && pOutput[0] != null &&
                pOutput[0].TryGetValue(sFieldName, out fValue))
            {
                pValue = fValue;
                return true;
            }

            int nSummaryIndex = GetDigitalTwinSummaryFieldIndex(bIsWater, nAssetType, sFieldName);
            // An index outside the array falls through to reflection instead of throwing.
            if (nSummaryIndex >= 0 && pSummary != null && pSummary.Length > nSummaryIndex)
            {
                pValue = pSummary[nSummaryIndex];
                return true;
            }

            return TryGetPropertyValue(pAsset, sFieldName, out pValue);
        }

        /// <summary>
        /// Maps a field name to a position in the summary array, using case-sensitive names.
        /// Several names share an index, such as MinFlow and MinDemand at 0, because the array
        /// layout differs by asset type. Unknown names give -1.
        /// </summary>
        private static int GetDigitalTwinSummaryFieldIndex(bool bIsWater, int nAssetType, string sFieldName)
        {
            if (bIsWater)
            {
                switch (sFieldName)
                {
                    case "MinFlow": return 0;
                    case "MaxFlow": return 1;
                    case "MinVelocity": return 2;
                    case "MaxVelocity": return 3;
                    case "MinUnitHeadloss": return 4;
                    case "MaxUnitHeadloss": return 5;
                    // For asset types 0, 1 and 2, pressure sits at 4 and 5; for any other type it
                    // sits at 6 and 7.
                    case "MinPressure": return nAssetType == 0 || nAssetType == 1 || nAssetType == 2 ? 4 : 6;
                    case "MaxPressure": return nAssetType == 0 || nAssetType == 1 || nAssetType == 2 ? 5 : 7;
                    case "MinDemand": return 0;
                    case "MaxDemand": return 1;
                    case "MinHead": return 2;
                    case "MaxHead": return 3;
                    default: return -1;
                }
            }

            // SWMM layout, used whenever bIsWater is false.
            switch (sFieldName)
            {
                case "MaxFlow": return 0;
                case "MaxVelocity": return 2;
                case "MaxCapacity": return 3;
                case "MaxDD": return 5;
                case "RemainCapacity": return 6;
                case "MaxHead": return 2;
                case "AvgDepth": return 0;
                // MaxDepth is at index 1 for nodes and at 4 otherwise.
                case "MaxDepth": return ModelUtl.IsNode(bIsWater, nAssetType) ? 1 : 4;
                case "MaxLatInflow": return 4;
                case "MaxTotalInflow": return 5;
                case "MaxFlooding": return 11;
                case "LatInflowVol": return 7;
                case "BalanceErr": return 9;
                case "FloodedHr": return 10;
                case "TotalFloodVol": return 13;
                case "MaxPondDepth": return 14;
                case "MaxRunoff": return 3;
                case "TotalRainfall": return 0;
                case "TotalEvap": return 1;
                case "TotalInfil": return 2;
                default: return -1;
            }
        }

        /// <summary>
        /// Returns true whenever the property exists, even if its value is null. It returns false
        /// only for a null record, a blank name, or no public instance property matching the name
        /// regardless of case.
        /// </summary>
        private static bool TryGetPropertyValue(object pRecord, string sFieldName, out object pValue)
        {
            pValue = null;
            if (pRecord == null || string.IsNullOrWhiteSpace(sFieldName))
                return false;

            var pProperty = pRecord.GetType().GetProperty(sFieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (pProperty == null)
                return false;

            pValue = pProperty.GetValue(pRecord);
            return true;
        }

        /// <summary>
        /// Any operation not listed yields an empty symbol.
        /// </summary>
        private static string GetTraceOperationSymbol(CompareFieldOperation nOperation)
        {
            switch (nOperation)
            {
                case CompareFieldOperation.Equal: return "=";
                case CompareFieldOperation.Greater: return ">";
                case CompareFieldOperation.EqualOrGreater: return ">=";
                case CompareFieldOperation.Less: return "<";
                case CompareFieldOperation.EqualOrLess: return "<=";
                case CompareFieldOperation.Unequal: return "<>";
                case CompareFieldOperation.Contains: return "contains";
                default: return "";
            }
        }

        /// <summary>
        /// Null and DBNull both become an empty string, and DateTime uses a fixed year-month-day
        /// pattern. Other IFormattable values use the invariant culture, so 1.5 prints as "1.5"
        /// even where the current culture uses a comma.
        /// </summary>
        private static string FormatTraceValueText(object pValue)
        {
            if (pValue == null)
                return "";

            if (pValue == DBNull.Value)
                return "";

            if (pValue is DateTime)
            {
                var dtValue = (DateTime)pValue;
                return dtValue.ToString("yyyy-MM-dd HH:mm:ss");
            }

            var pFormattable = pValue as IFormattable;
            if (pFormattable != null)
                return pFormattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture);

            return Convert.ToString(pValue);
        }
    }
}
