/*
 * Static helpers on the asset module for rehabilitation queries, in three groups. The query
 * helpers test manhole inspections, score results, remaining-useful-life results or loaded digital
 * twin model elements with QueryInfo.QueryRecoard and return the IDs of the records it accepts.
 * The aggregators sum one figure per asset ID from inspections, or from draft rehabilitation
 * results read from a JSON file named after the active inspection info. The decision-trace
 * builders first create one base trace per selected asset, then fill each trace from the first
 * matching row of a map layer or table, or from the first matching in-memory record, and stop once
 * every selected asset has been filled.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Mapping.Indexing;
using DevExpress.XtraEditors;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using DevExpress.XtraCharts;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections;
using NTSGeometry = NetTopologySuite.Geometries.Geometry;
using NTSPoint = NetTopologySuite.Geometries.Point;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        #region Query Matching Helpers

        /// <summary>
        /// Gets manhole asset IDs that satisfy the query, by one of three routes. A condition-table
        /// query with the Replace detail type ignores the inspections and tests the active manhole
        /// score results. A non-condition-table query tests each inspection record. A
        /// condition-table query tests each inspection's connections or conditions. IDs are not
        /// deduplicated, so an asset inspected twice can be listed twice.
        /// </summary>
        static List<string> GetInspectionYesAssetList(List<ManholeInspection> pInspections, QueryInfo pQueryInfo)
        {
            List<string> pAssetID = new List<string>();
            if (pQueryInfo?.ConditionTable == true && pQueryInfo.DetailTableType == DetailTableType.Replace)
            {
                // Replace mode reads the active score results instead of the inspections; a
                // missing or empty result list gives an empty ID list.
                List<ManholeScoreResult> pScoreResults = GetActiveManholeScoreResults();
                if (pScoreResults == null || pScoreResults.Count < 1) return pAssetID;

                foreach (var pScoreResult in pScoreResults)
                {
                    // Score results that are null or have no manhole ID cannot be reported, so
                    // they are skipped before the query runs.
                    if (pScoreResult == null || string.IsNullOrWhiteSpace(pScoreResult.ManholeID)) continue;
                    if (pQueryInfo.QueryRecoard(pScoreResult))
                        pAssetID.Add(pScoreResult.ManholeID);
                }

                return pAssetID;
            }

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    // Inspections without an asset ID are skipped in every mode, since there is no
                    // ID to return.
                    if (string.IsNullOrWhiteSpace(item.AssetId)) continue;
                    if (!pQueryInfo.ConditionTable)
                    {
                        // A DefectCode "Exists" query is handled here rather than by QueryRecoard:
                        // it asks whether any condition carries one of the listed codes. For
                        // example, evaluation values normalizing to "A1" and "B2" accept an
                        // inspection with a condition coded "b2", because the comparison ignores
                        // case.
                        if (pQueryInfo.Field1 == "DefectCode" && pQueryInfo.FieldOperation1==CompareFieldOperation.Exists)
                        {
                            // An inspection with no conditions, or a query with no compare value,
                            // cannot satisfy the Exists test.
                            if (item.Conditions == null || item.Conditions.Count < 1 || pQueryInfo.CompareValue1 == null) continue;
                            var pCodes = QueryInfo.NormalizePortableValues(pQueryInfo.GetEvaluationValue1());
                            // If normalization leaves no codes, no condition can match, so the
                            // inspection is skipped.
                            if (pCodes.Count < 1) continue;
                            if (item.Conditions.Any(p => pCodes.Contains(p.MACP_Code, StringComparer.OrdinalIgnoreCase)))
                            {
                                pAssetID.Add(item.AssetId);
                            }
                        }
                        else
                        {
                            if (pQueryInfo.QueryRecoard(item))
                            {
                                pAssetID.Add(item.AssetId);
                            }
                        }
                    }
                    else
                    {
                        // Connection-detail queries are tested against connection records; every
                        // other detail type is tested against condition records.
                        if (pQueryInfo.DetailTableType == DetailTableType.Connection)
                        {
                            if (item.Connections == null || item.Connections.Count < 1) continue;
                            foreach (var pConnection in item.Connections)
                            {
                                if (pQueryInfo.QueryRecoard(pConnection))
                                {
                                    pAssetID.Add(item.AssetId);
                                    // The break stops at the first accepted connection, so one
                                    // inspection adds its ID once even when several connections
                                    // match.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (item.Conditions == null || item.Conditions.Count < 1) continue;
                            foreach (var condition in item.Conditions)
                            {
                                if (pQueryInfo.QueryRecoard(condition))
                                {
                                    pAssetID.Add(item.AssetId);
                                    // As with connections, the first accepted condition is enough,
                                    // and the remaining conditions of this inspection are not
                                    // tested.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return pAssetID;
        }

        /// <summary>
        /// Returns the asset ID of each remaining-useful-life result that the query accepts.
        /// Results with an empty ID are skipped, a null list gives an empty list, and repeated IDs
        /// are kept.
        /// </summary>
        static List<string> GetRULYesAssetList(List<RULResult> pRULResults, QueryInfo pQueryInfo)
        {
            List<string> pAssetID = new List<string>();

            if (pRULResults != null)
            {
                foreach (RULResult rULResult in pRULResults)
                {
                    if (!String.IsNullOrEmpty(rULResult.AssetId))
                    {
                        if (pQueryInfo.QueryRecoard(rULResult))
                        {
                            pAssetID.Add(rULResult.AssetId);
                        }
                    }
                }
            }

            return pAssetID;
        }

        /// <summary>
        /// Collect asset IDs from the active loaded water or sewer digital twin model that match rehabilitation query criteria.
        /// </summary>
        /// <param name="bIsWater">True for water digital twin model, false for sewer (SWMM) digital twin model.</param>
        /// <param name="pQueryInfo">Rehabilitation method query info to apply to the model elements and their output.</param>
        /// <returns>Asset IDs that satisfy the query from the loaded digital twin model.</returns>
        static List<string> GetDigitalTwinYesAssetList(bool bIsWater, QueryInfo pQueryInfo)
        {
            List<string> pAssetID = new();

            // The flag chooses the model: water pipes from the water model info, or conduits from
            // the SWMM model info. Either way, a model that is not loaded gives an empty list.
            if (bIsWater)
            {
                WaterModelInfo pModel = ModelService.GetInstance().ModelInfo;
                if (pModel == null) return pAssetID;
                List<CyneTra.Core.Water.Pipe> pPipes = pModel.Pipes;
                foreach (var pPipe in pPipes)
                {
                    if (!String.IsNullOrEmpty(pPipe.AssetId))
                    {
                        // The element, its output and its summary are all handed to the query. The
                        // literal passed here is 5 for water pipes, while the SWMM branch passes
                        // 8.
                        if (pQueryInfo.QueryRecoard(bIsWater, pPipe, pPipe.Output, 5, pPipe.Summary))
                        {
                            pAssetID.Add(pPipe.AssetId);
                        }
                    }
                }
            }
            else
            {
                // Sewer route: the same per-element test over the SWMM model's conduits, skipping
                // conduits with no asset ID.
                SWMMModelInfo pModel = ModelService.GetInstance().SWMMModelInfo;
                if (pModel == null) return pAssetID;
                List<Conduit> pConduits = pModel.Conduits;
                foreach (var pConduit in pConduits)
                {
                    if (!String.IsNullOrEmpty(pConduit.AssetId))
                    {
                        if (pQueryInfo.QueryRecoard(bIsWater, pConduit, pConduit.Output, 8, pConduit.Summary))
                        {
                            pAssetID.Add(pConduit.AssetId);
                        }
                    }
                }
            }

            return pAssetID;
        }

        #endregion Query Matching Helpers

        #region Digital Twin Asset Field Helpers

        /// <summary>
        /// Sums Length_Surveyed per pipe ID over all inspections. For example, two inspections of
        /// pipe "P1" with 40 and 25 give P1 → 65. Keys use the default comparer, so "p1" and "P1"
        /// are kept as separate entries, unlike the draft-rehab dictionaries below.
        /// </summary>
        static Dictionary<string, double> GetSurveyLength(List<Inspection> pInspections)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.PipeID)) continue;
                    if (pDict.ContainsKey(item.PipeID))
                        pDict[item.PipeID] += item.Length_Surveyed;
                    else
                        pDict[item.PipeID] = item.Length_Surveyed;
                }
            }

            return pDict;
        }

        /// <summary>
        /// The manhole overload sums Rim_to_Invert per asset ID. A manhole inspected twice at a
        /// depth of 3 therefore reports 6.
        /// </summary>
        static Dictionary<string, double> GetSurveyLength(List<ManholeInspection> pInspections)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.AssetId)) continue;
                    if (pDict.ContainsKey(item.AssetId))
                        pDict[item.AssetId] += item.Rim_to_Invert;
                    else
                        pDict[item.AssetId] = item.Rim_to_Invert;
                }
            }

            return pDict;
        }

        /// <summary>
        /// Adds each pipe inspection's GetDefectCount for the given code under its pipe ID, so a
        /// pipe's total covers all of its inspections.
        /// </summary>
        static Dictionary<string, double> GetDefectCount(List<Inspection> pInspections, string sDefectCode)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.PipeID)) continue;
                    if (pDict.ContainsKey(item.PipeID))
                        pDict[item.PipeID] += item.GetDefectCount(sDefectCode);
                    else
                        pDict[item.PipeID] = item.GetDefectCount(sDefectCode);
                }
            }

            return pDict;
        }

        /// <summary>
        /// Manhole counterpart of the defect count: sums GetDefectCount for the code per manhole
        /// asset ID.
        /// </summary>
        static Dictionary<string, double> GetDefectCount(List<ManholeInspection> pInspections, string sDefectCode)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.AssetId)) continue;
                    if (pDict.ContainsKey(item.AssetId))
                        pDict[item.AssetId] += item.GetDefectCount(sDefectCode);
                    else
                        pDict[item.AssetId] = item.GetDefectCount(sDefectCode);
                }
            }

            return pDict;
        }

        /// <summary>
        /// Sums each manhole inspection's defect count for one component code under its asset ID.
        /// </summary>
        static Dictionary<string, double> GetComponentDefectCount(List<ManholeInspection> pInspections, string sComponentCode)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.AssetId)) continue;
                    if (pDict.ContainsKey(item.AssetId))
                        pDict[item.AssetId] += item.GetComponentDefectCount(sComponentCode);
                    else
                        pDict[item.AssetId] = item.GetComponentDefectCount(sComponentCode);
                }
            }

            return pDict;
        }

        /// <summary>
        /// Sums each manhole inspection's rehab count for one component code under its asset ID.
        /// </summary>
        static Dictionary<string, double> GetComponentRehabCount(List<ManholeInspection> pInspections, string sComponentCode)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.AssetId)) continue;
                    if (pDict.ContainsKey(item.AssetId))
                        pDict[item.AssetId] += item.GetComponentRehabCount(sComponentCode);
                    else
                        pDict[item.AssetId] = item.GetComponentRehabCount(sComponentCode);
                }
            }

            return pDict;
        }
        
        /// <summary>
        /// Pipe rehab count per pipe ID. A blank method name sums each inspection's RehabCount
        /// total. A non-blank name sums only that method's count from GetRehabCount.
        /// </summary>
        static Dictionary<string, double> GetRehabCount(List<Inspection> pInspections, string sRehab)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.PipeID)) continue;
                    // The blank-method test is repeated for every inspection, but it gives the
                    // same answer each time, so all entries come from the same branch.
                    if (String.IsNullOrWhiteSpace(sRehab))
                    {
                        if (pDict.ContainsKey(item.PipeID))
                            pDict[item.PipeID] += item.RehabCount;
                        else
                            pDict[item.PipeID] = item.RehabCount;
                    }
                    else
                    {
                        if (pDict.ContainsKey(item.PipeID))
                            pDict[item.PipeID] += item.GetRehabCount(sRehab);
                        else
                            pDict[item.PipeID] = item.GetRehabCount(sRehab);
                    }
                }
            }

            return pDict;
        }
        
        /// <summary>
        /// Sums each pipe inspection's cost for the given rehab method under its pipe ID.
        /// </summary>
        static Dictionary<string, double> GetRehabCost(List<Inspection> pInspections, string sRehab)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.PipeID)) continue;
                    if (pDict.ContainsKey(item.PipeID))
                        pDict[item.PipeID] += item.GetRehabCost(sRehab);
                    else
                        pDict[item.PipeID] = item.GetRehabCost(sRehab);
                }
            }

            return pDict;
        }
        
        /// <summary>
        /// Sums each manhole inspection's cost for the given rehab method under its asset ID.
        /// </summary>
        static Dictionary<string, double> GetRehabCost(List<ManholeInspection> pInspections, string sRehab)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.AssetId)) continue;
                    if (pDict.ContainsKey(item.AssetId))
                        pDict[item.AssetId] += item.GetRehabCost(sRehab);
                    else
                        pDict[item.AssetId] = item.GetRehabCost(sRehab);
                }
            }

            return pDict;
        }
        
        /// <summary>
        /// Unlike the pipe overload, a blank method name has no special branch here and is passed
        /// as-is to each inspection's GetRehabCount.
        /// </summary>
        static Dictionary<string, double> GetRehabCount(List<ManholeInspection> pInspections, string sRehab)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.AssetId)) continue;
                    if (pDict.ContainsKey(item.AssetId))
                        pDict[item.AssetId] += item.GetRehabCount(sRehab);
                    else
                        pDict[item.AssetId] = item.GetRehabCount(sRehab);
                }
            }

            return pDict;
        }
        
        /// <summary>
        /// Sums PointRepairCost per pipe ID across inspections.
        /// </summary>
        static Dictionary<string, double> GetPointRepairCost(List<Inspection> pInspections)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.PipeID)) continue;
                    if (pDict.ContainsKey(item.PipeID))
                        pDict[item.PipeID] += item.PointRepairCost;
                    else
                        pDict[item.PipeID] = item.PointRepairCost;
                }
            }

            return pDict;
        }
        
        /// <summary>
        /// Sums PointRepairCost per manhole asset ID across inspections.
        /// </summary>
        static Dictionary<string, double> GetPointRepairCost(List<ManholeInspection> pInspections)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.AssetId)) continue;
                    if (pDict.ContainsKey(item.AssetId))
                        pDict[item.AssetId] += item.PointRepairCost;
                    else
                        pDict[item.AssetId] = item.PointRepairCost;
                }
            }

            return pDict;
        }

        /// <summary>
        /// Sums LiningCost per pipe ID across inspections.
        /// </summary>
        static Dictionary<string, double> GetLiningCost(List<Inspection> pInspections)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.PipeID)) continue;
                    if (pDict.ContainsKey(item.PipeID))
                        pDict[item.PipeID] += item.LiningCost;
                    else
                        pDict[item.PipeID] = item.LiningCost;
                }
            }

            return pDict;
        }
        
        /// <summary>
        /// Sums LiningCost per manhole asset ID across inspections.
        /// </summary>
        static Dictionary<string, double> GetLiningCost(List<ManholeInspection> pInspections)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();

            if (pInspections != null)
            {
                foreach (var item in pInspections)
                {
                    if (String.IsNullOrWhiteSpace(item.AssetId)) continue;
                    if (pDict.ContainsKey(item.AssetId))
                        pDict[item.AssetId] += item.LiningCost;
                    else
                        pDict[item.AssetId] = item.LiningCost;
                }
            }

            return pDict;
        }

        /// <summary>
        /// Builds the draft-rehab JSON path as the asset data path, then a "DraftRehab" folder,
        /// then the active inspection info's name with ".json". For example, data path "Data" and
        /// name "Survey" give "Data\DraftRehab\Survey.json". The manhole type uses the manhole
        /// inspection info; any other type uses the pipe inspection info.
        /// </summary>
        static string GetActiveDraftRehabJsonFilePath(int nAssetType = 8)
        {
            string sModelName = string.Empty;
            if (nAssetType == AssetType.Manhole)
            {
                ManholeInspectionInfo pInspectionInfo = AssetService.GetInstance().GetManholeInspectionInfo();
                sModelName = pInspectionInfo?.Name;
            }
            else
            {
                PipeInspectionInfo pInspectionInfo = AssetService.GetInstance().GetPipeInspectionInfo();
                sModelName = pInspectionInfo?.Name;
            }
            // Without a loaded inspection info name there is no file to name, so an empty path is
            // returned. The same happens when the asset data path is empty.
            if (string.IsNullOrWhiteSpace(sModelName)) return string.Empty;

            string sPath = AssetService.GetInstance().GetAssetDataPath(nAssetType, false);
            if (string.IsNullOrEmpty(sPath)) return string.Empty;
            return Path.Combine(sPath, "DraftRehab", sModelName + ".json");
        }

        /// <summary>
        /// Loads the active draft rehabilitation results for the asset type. It returns an empty
        /// list when the path is empty, the file does not exist, the JSON deserializes to null, or
        /// reading or parsing throws. Callers therefore cannot tell a missing file from a corrupt
        /// one.
        /// </summary>
        static List<DraftRehabResult> GetActiveDraftRehabResults(int nAssetType = 8)
        {
            try
            {
                string sFilePath = GetActiveDraftRehabJsonFilePath(nAssetType);
                if (string.IsNullOrWhiteSpace(sFilePath) || !File.Exists(sFilePath))
                    return new List<DraftRehabResult>();

                string sJson = File.ReadAllText(sFilePath);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<DraftRehabResult>>(sJson)
                    ?? new List<DraftRehabResult>();
            }
            catch
            {
                return new List<DraftRehabResult>();
            }
        }

        /// <summary>
        /// A result with no draft method never matches. A blank filter matches any result that has
        /// a method. Otherwise the filter and the result's method are compared with
        /// StringHandling.ContainString, filter first.
        /// </summary>
        static bool DraftRehabMethodMatches(DraftRehabResult pResult, string sRehab)
        {
            if (pResult == null || string.IsNullOrWhiteSpace(pResult.DraftRehabMethod)) return false;
            if (string.IsNullOrWhiteSpace(sRehab)) return true;

            return StringHandling.ContainString(sRehab, pResult.DraftRehabMethod);
        }

        /// <summary>
        /// Sums draft rehab Length per asset ID for results whose method matches. Keys ignore case,
        /// so results for "mh1" and "MH1" add into one entry.
        /// </summary>
        static Dictionary<string, double> GetDraftRehabLength(List<DraftRehabResult> pDraftRehabs, string sRehab)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            if (pDraftRehabs == null) return pDict;

            foreach (var pResult in pDraftRehabs)
            {
                if (pResult == null || string.IsNullOrWhiteSpace(pResult.AssetID)) continue;
                if (!DraftRehabMethodMatches(pResult, sRehab)) continue;

                if (pDict.ContainsKey(pResult.AssetID))
                    pDict[pResult.AssetID] += pResult.Length;
                else
                    pDict[pResult.AssetID] = pResult.Length;
            }

            return pDict;
        }

        /// <summary>
        /// Counts matching draft rehab results per asset ID. For example, three matching results
        /// for one asset give 3, whatever their lengths or costs.
        /// </summary>
        static Dictionary<string, double> GetDraftRehabCount(List<DraftRehabResult> pDraftRehabs, string sRehab)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            if (pDraftRehabs == null) return pDict;

            foreach (var pResult in pDraftRehabs)
            {
                if (pResult == null || string.IsNullOrWhiteSpace(pResult.AssetID)) continue;
                if (!DraftRehabMethodMatches(pResult, sRehab)) continue;

                if (pDict.ContainsKey(pResult.AssetID))
                    pDict[pResult.AssetID] += 1;
                else
                    pDict[pResult.AssetID] = 1;
            }

            return pDict;
        }

        /// <summary>
        /// Sums the Cost of matching draft rehab results per asset ID, with case-insensitive keys.
        /// </summary>
        static Dictionary<string, double> GetDraftRehabCost(List<DraftRehabResult> pDraftRehabs, string sRehab)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            if (pDraftRehabs == null) return pDict;

            foreach (var pResult in pDraftRehabs)
            {
                if (pResult == null || string.IsNullOrWhiteSpace(pResult.AssetID)) continue;
                if (!DraftRehabMethodMatches(pResult, sRehab)) continue;

                if (pDict.ContainsKey(pResult.AssetID))
                    pDict[pResult.AssetID] += pResult.Cost;
                else
                    pDict[pResult.AssetID] = pResult.Cost;
            }

            return pDict;
        }

        /// <summary>
        /// Creates one base trace per selected asset, with the query's metadata added. Keys ignore
        /// case, and a repeated ID keeps the trace created last. A null process or list gives an
        /// empty dictionary. Every trace builder below starts from this result.
        /// </summary>
        static Dictionary<string, RehabDecisionTrace> GetBasicDecisionTraces(ProcessInfo process, List<RehabAssetInfo> pAssetInfoList)
        {
            Dictionary<string, RehabDecisionTrace> pDict = new Dictionary<string, RehabDecisionTrace>(StringComparer.OrdinalIgnoreCase);
            if (process == null || pAssetInfoList == null) return pDict;

            foreach (var pAssetInfo in pAssetInfoList)
            {
                if (pAssetInfo == null || string.IsNullOrWhiteSpace(pAssetInfo.AssetID)) continue;
                var trace = CreateBaseDecisionTrace(process, pAssetInfo.AssetID);
                PopulateQueryDecisionTraceMetadata(trace, process.QueryInfo);
                pDict[pAssetInfo.AssetID] = trace;
            }

            return pDict;
        }

        /// <summary>
        /// A null result never matches, and a blank component filter matches any other result.
        /// Otherwise the result matches when one of its comma-separated component IDs passes
        /// ContainString against the filter.
        /// </summary>
        static bool DraftRehabComponentMatches(DraftRehabResult pResult, string sComponent)
        {
            if (pResult == null) return false;
            if (string.IsNullOrWhiteSpace(sComponent)) return true;
            if (string.IsNullOrWhiteSpace(pResult.ComponentIDs)) return false;

            // For example, "C1, C2" splits into "C1" and " C2", and each part is trimmed before
            // the test. StringSplitOptions.None keeps empty parts, such as the one between ",,".
            string[] components = pResult.ComponentIDs.Split(',', StringSplitOptions.None);
            foreach (var component in components)
            {
                if (StringHandling.ContainString(sComponent, component?.Trim()))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Counts draft results per asset that both have some draft method (the empty method filter
        /// accepts any non-blank method) and match the component filter.
        /// </summary>
        static Dictionary<string, double> GetDraftComponentRehabCount(List<DraftRehabResult> pDraftRehabs, string sComponent)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            if (pDraftRehabs == null) return pDict;

            foreach (var pResult in pDraftRehabs)
            {
                if (pResult == null || string.IsNullOrWhiteSpace(pResult.AssetID)) continue;
                if (!DraftRehabMethodMatches(pResult, string.Empty)) continue;
                if (!DraftRehabComponentMatches(pResult, sComponent)) continue;

                if (pDict.ContainsKey(pResult.AssetID))
                    pDict[pResult.AssetID] += 1;
                else
                    pDict[pResult.AssetID] = 1;
            }

            return pDict;
        }

        /// <summary>
        /// Fills traces from a feature layer by reading the query's Field1 value in rows whose ID
        /// is one of the selected assets. Each asset takes the value from the first row found with
        /// its ID, and later rows are ignored. When the query, the layer, the ID field or the query
        /// field is missing, the base traces are returned unchanged.
        /// </summary>
        static async Task<Dictionary<string, RehabDecisionTrace>> GetFeatureLayerDecisionTraces(
            ProcessInfo process, FeatureLayer assetlayer, int nAssetIDField, List<RehabAssetInfo> pAssetInfoList)
        {
            Dictionary<string, RehabDecisionTrace> pTraceDict = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process?.QueryInfo == null || assetlayer == null || nAssetIDField < 0 || pTraceDict.Count < 1)
                return pTraceDict;

            QueryInfo pQueryInfo = process.QueryInfo;
            if (string.IsNullOrWhiteSpace(pQueryInfo.Field1)) return pTraceDict;

            await QueuedTask.Run(async () =>
            {
                var pDef = await LayerWrapper.GetFeatureClassDefinition(assetlayer);
                // The query field is found ignoring case. If the layer lacks it, the traces keep
                // only their base and metadata content.
                int nField = FindFieldIgnoreCase(pDef, pQueryInfo.Field1);
                if (nField < 0) return;

                // The empty where clause searches the whole layer, so the early exit below is what
                // limits the scan.
                var pAssetCursor = await LayerWrapper.Search(assetlayer, "");
                if (pAssetCursor == null) return;

                // Pending IDs compare ignoring case, like the trace keys. Once every selected
                // asset has been filled, the loop stops reading rows.
                HashSet<string> pPendingAssets = new HashSet<string>(pTraceDict.Keys, StringComparer.OrdinalIgnoreCase);
                while (pAssetCursor.MoveNext())
                {
                    if (pPendingAssets.Count < 1) break;

                    var pRow = pAssetCursor.Current;
                    // The row's ID value, whatever its field type, is converted to text before the
                    // case-insensitive lookup.
                    string sID = Convert.ToString(pRow[nAssetIDField]);
                    if (string.IsNullOrWhiteSpace(sID) || !pPendingAssets.Contains(sID)) continue;

                    PopulateQueryDecisionTraceFromValue(pTraceDict[sID], pRow[nField], pQueryInfo);
                    pPendingAssets.Remove(sID);
                }
            });

            return pTraceDict;
        }

        /// <summary>
        /// Standalone-table version of the feature-layer fill. It uses the same rules: one value
        /// per selected asset from its first row, and an early stop once all assets are filled.
        /// </summary>
        static async Task<Dictionary<string, RehabDecisionTrace>> GetStandaloneTableDecisionTraces(
            ProcessInfo process, StandaloneTable table, int nAssetIDField, List<RehabAssetInfo> pAssetInfoList)
        {
            Dictionary<string, RehabDecisionTrace> pTraceDict = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process?.QueryInfo == null || table == null || nAssetIDField < 0 || pTraceDict.Count < 1)
                return pTraceDict;

            QueryInfo pQueryInfo = process.QueryInfo;
            if (string.IsNullOrWhiteSpace(pQueryInfo.Field1)) return pTraceDict;

            await QueuedTask.Run(async () =>
            {
                // The definition of the table is used to find the query field without regard to
                // case; without that field the base traces are returned.
                var pDef = await LayerWrapper.GetDefinition(table);
                int nField = FindFieldIgnoreCase(pDef, pQueryInfo.Field1);
                if (nField < 0) return;

                // The whole table is searched with an empty where clause; a null cursor leaves the
                // traces unfilled.
                var pCursor = await LayerWrapper.Search(table, "");
                if (pCursor == null) return;

                HashSet<string> pPendingAssets = new HashSet<string>(pTraceDict.Keys, StringComparer.OrdinalIgnoreCase);
                while (pCursor.MoveNext())
                {
                    if (pPendingAssets.Count < 1) break;

                    var pRow = pCursor.Current;
                    // The ID column is read as text so it can be looked up in the case-insensitive
                    // pending set.
                    string sID = Convert.ToString(pRow[nAssetIDField]);
                    if (string.IsNullOrWhiteSpace(sID) || !pPendingAssets.Contains(sID)) continue;

                    PopulateQueryDecisionTraceFromValue(pTraceDict[sID], pRow[nField], pQueryInfo);
                    pPendingAssets.Remove(sID);
                }
            });

            return pTraceDict;
        }

        /// <summary>
        /// Fill external-layer rehabilitation decision traces by reading the query field of the
        /// selected assets from the external feature layer.
        /// </summary>
        static async Task<Dictionary<string, RehabDecisionTrace>> GetExternalLayerDecisionTraces(
            ProcessInfo process, List<RehabAssetInfo> pAssetInfoList)
        {
            // Every path returns at least the base traces. Without a query or without selected
            // assets, nothing more is added.
            Dictionary<string, RehabDecisionTrace> pTraceDict = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process?.QueryInfo == null || pTraceDict.Count < 1) return pTraceDict;

            QueryInfo pQueryInfo = process.QueryInfo;
            if (string.IsNullOrWhiteSpace(pQueryInfo.Field1)) return pTraceDict;

            // For a DigitalTwinScore query no layer is read. Every trace is filled with the
            // constant value 10000.
            if (string.Equals(pQueryInfo.Field1, "DigitalTwinScore", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var item in pTraceDict)
                {
                    PopulateQueryDecisionTraceFromValue(item.Value, 10000, pQueryInfo);
                }

                return pTraceDict;
            }

            // The external layer is the map's feature layer named by the query (group layers
            // included), its assets keyed by the query's ID field.
            FeatureLayer extlayer = MapView.Active?.Map?.FindLayers(pQueryInfo.LayerName ?? "", true).OfType<FeatureLayer>().FirstOrDefault();
            // The layer is found by the query's layer name, or by an empty name when that is null.
            // Without a matching feature layer or an ID field name, only the base traces are
            // returned.
            if (extlayer == null || string.IsNullOrEmpty(pQueryInfo.IDField)) return pTraceDict;
            // If the ID field is not found and the returned index is negative, the feature-layer
            // fill returns the base traces unchanged.
            int nIDFld = await LayerWrapper.FindFieldAsync(extlayer, pQueryInfo.IDField);
            return await GetFeatureLayerDecisionTraces(process, extlayer, nIDFld, pAssetInfoList);
        }

        /// <summary>
        /// Fill external-table rehabilitation decision traces by reading the query field of the
        /// selected assets from the external standalone table.
        /// </summary>
        static async Task<Dictionary<string, RehabDecisionTrace>> GetExternalTableDecisionTraces(
            ProcessInfo process, List<RehabAssetInfo> pAssetInfoList)
        {
            // Table counterpart of the external-layer fill. It has no DigitalTwinScore shortcut,
            // so every query field is read from the table.
            Dictionary<string, RehabDecisionTrace> pTraceDict = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process?.QueryInfo == null || pTraceDict.Count < 1) return pTraceDict;

            QueryInfo pQueryInfo = process.QueryInfo;
            if (string.IsNullOrWhiteSpace(pQueryInfo.Field1)) return pTraceDict;

            // The external table is the map's standalone table named by the query, its assets keyed
            // by the query's ID field.
            StandaloneTable table = MapView.Active?.Map?.FindStandaloneTables(pQueryInfo.LayerName ?? "").FirstOrDefault();
            // Without a standalone table of that name, or without an ID field name, the base
            // traces are returned unchanged.
            if (table == null || string.IsNullOrEmpty(pQueryInfo.IDField)) return pTraceDict;
            int nIDFld = await LayerWrapper.FindFieldAsync(table, pQueryInfo.IDField);
            return await GetStandaloneTableDecisionTraces(process, table, nIDFld, pAssetInfoList);
        }

        /// <summary>
        /// Fills traces from in-memory records. The caller's selector gives each record's asset ID,
        /// and the first record found for each selected asset is passed whole to
        /// PopulateQueryDecisionTrace, rather than a single field value. Null records are skipped,
        /// and a null selector or record list leaves the base traces.
        /// </summary>
        static Dictionary<string, RehabDecisionTrace> GetRecordDecisionTraces<T>(
            ProcessInfo process, IEnumerable<T> pRecords, List<RehabAssetInfo> pAssetInfoList, Func<T, string> pGetAssetId)
        {
            Dictionary<string, RehabDecisionTrace> pTraceDict = GetBasicDecisionTraces(process, pAssetInfoList);
            if (process?.QueryInfo == null || pRecords == null || pGetAssetId == null || pTraceDict.Count < 1)
                return pTraceDict;

            HashSet<string> pPendingAssets = new HashSet<string>(pTraceDict.Keys, StringComparer.OrdinalIgnoreCase);
            foreach (var pRecord in pRecords)
            {
                if (pPendingAssets.Count < 1) break;
                if (pRecord == null) continue;

                // An ID the selector returns blank, or one that is not selected or already filled,
                // skips the record.
                string sID = pGetAssetId(pRecord);
                if (string.IsNullOrWhiteSpace(sID) || !pPendingAssets.Contains(sID)) continue;

                PopulateQueryDecisionTrace(pTraceDict[sID], pRecord, process.QueryInfo);
                // Removing the ID means later records for the same asset are ignored. When the set
                // is empty, the loop ends without reading the rest of the records.
                pPendingAssets.Remove(sID);
            }

            return pTraceDict;
        }

        #endregion Digital Twin Asset Field Helpers
    }
}
