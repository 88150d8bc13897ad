/*
 * Turns a saved query definition into the set of asset IDs it selects, and builds class breaks or
 * unique-value classes for a classification item from one field of a layer or table.
 * GetSavedQueryIDSet branches on the query's data source: asset layer, inspections, RUL, risk,
 * digital twin model, external layer, external table or info table. It returns null when nothing
 * usable is found, usually after showing a ServiceModule.ShowMsg message. Queries with
 * field-to-field conditions first try the rendered where clause and, if that throws, scan every
 * row and evaluate the conditions in memory. Nested queries walk the Parent chain and intersect
 * the ID set of each level. The classification path sorts rows by the field, moves a cursor onto
 * the first row, and passes it to CreateDataClassification on the ArcGIS worker thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Common;
using CyneTra.Core.Risk;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Core.Survey;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;
using Unity;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using CyneTra.ArcGISNative;
using CyneTra.Core.Utl;
using DevExpress.XtraEditors;
using ArcGIS.Desktop.KnowledgeGraph;
using ArcGIS.Desktop.Catalog;
using System.Linq.Expressions;
using System.Data;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Results are HashSets, so an asset matched by several records appears once. Null means a
        /// missing input, an empty source, no match or a caught exception; the exception's message
        /// is shown before the final return.
        /// </summary>
        public static async Task<HashSet<string>> GetSavedQueryIDSet(QueryInfo pQueryInfo)
        {
            // A null query or missing asset registry returns null without a message, because there
            // is nothing to name in the message.
            if (pQueryInfo == null) return null;

            // The registry info supplies the layer mapping for asset and spatial-join queries and
            // decides between the water and SWMM models in the digital twin branch.
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;

            try
            {
                // Query by where clause
                if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.Asset)
                {
                    // The where clause is rendered from the query's conditions, so an empty result
                    // means the query has no conditions, and the user is asked to add one.
                    string sFilter = "";
                    sFilter = pQueryInfo.ArcGISWhereClauseRenderer();

                    if (string.IsNullOrEmpty(sFilter))
                    {
                        ServiceModule.ShowMsg(GetEmptyQueryMessage(pQueryInfo), MessageCategory.Information);
                        return null;
                    }

                    // The mapping for the query's asset type gives both the layer name to look up
                    // in the map and the field whose values are returned as IDs; if the layer is
                    // not found, the method returns null with no message.
                    var layerMappingInfo = pAssetReginfo.LayerMappingInfo(pQueryInfo.AssetType);                    
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(layerMappingInfo.LayerName);
                    if (pLayer == null) return null;

                    // A field-to-field condition may not survive as SQL, so this helper can fall
                    // back to evaluating each row in memory.
                    List<string> pIDList = await GetSearchIDListWithFieldOperandFallback(pLayer, layerMappingInfo.IDField, sFilter, pQueryInfo);
                    if (pIDList == null) return null;
                    // This branch does not check the count, so a where clause that matches no
                    // features gives an empty set here, not null.
                    return new HashSet<string>(pIDList);
                }

                // Inspection, risk or RUL
                if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.Inspection)
                {
                    if (pQueryInfo.AssetType == (int)SewerAssetType.Pipe)
                    {
                        List<Inspection> pInspections = AssetService.GetInstance().GetPipeInspectionData(true);

                        if (pInspections == null || pInspections.Count < 1)
                        {
                            ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Information);
                            return null;
                        }

                        HashSet<string> pInspectionAssetIDs;
                        // With ConditionTable set, the asset IDs come from
                        // GetInspectionYesAssetList. Otherwise the inspection records are filtered
                        // by QueryList joined to the asset data, and each remaining record
                        // contributes its PipeID, so several inspections of one pipe collapse into
                        // one ID.
                        if (pQueryInfo.ConditionTable)
                        {
                            List<string> pConditionAssetIDs = GetInspectionYesAssetList(pInspections, pQueryInfo);
                            pInspectionAssetIDs = pConditionAssetIDs == null ? null : new HashSet<string>(pConditionAssetIDs);
                        }
                        else
                        {
                            // The filtered list replaces the full list. A null result from
                            // QueryList becomes a null ID set, which the check below reports as no
                            // match.
                            pInspections = pInspections.QueryList(pQueryInfo, joinAsset: true, joinObservation: false);
                            pInspectionAssetIDs = pInspections == null ? null : new HashSet<string>(pInspections.Select(p => p.PipeID));
                        }

                        if (pInspectionAssetIDs == null || pInspectionAssetIDs.Count < 1)
                        {
                            ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                            return null;
                        }
                        return pInspectionAssetIDs;
                    }
                    else if (pQueryInfo.AssetType == (int)SewerAssetType.Manhole)
                    {
                        List<ManholeInspection> pManholeInspections = AssetService.GetInstance().GetManholeInspectionData(true);

                        if (pManholeInspections == null || pManholeInspections.Count < 1)
                        {
                            ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Information);
                            return null;
                        }

                        HashSet<string> pInspectionAssetIDs;
                        if (pQueryInfo.ConditionTable)
                        {
                            List<string> pConditionAssetIDs = GetInspectionYesAssetList(pManholeInspections, pQueryInfo);
                            pInspectionAssetIDs = pConditionAssetIDs == null ? null : new HashSet<string>(pConditionAssetIDs);
                        }
                        else
                        {
                            // Manhole inspections are filtered with observations joined instead of
                            // asset attributes, and the ID is read from AssetId rather than
                            // PipeID.
                            pManholeInspections = pManholeInspections.QueryList(pQueryInfo, joinAsset: false, joinObservation: true);
                            pInspectionAssetIDs = pManholeInspections == null ? null : new HashSet<string>(pManholeInspections.Select(p => p.AssetId));
                        }

                        if (pInspectionAssetIDs == null || pInspectionAssetIDs.Count < 1)
                        {
                            ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                            return null;
                        }
                        return pInspectionAssetIDs;
                    }
                }
                else if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.RUL)
                {
                    List<RULResult> pFaultViewPipes = AssetService.GetInstance().GetRULResults();
                    if (pFaultViewPipes == null || pFaultViewPipes.Count < 1)
                    {
                        ServiceModule.ShowMsg("RUL data is empty.", MessageCategory.Information);
                        return null;
                    }
                    // RUL results are filtered the same way as manhole inspections, with
                    // observations joined, and are keyed by AssetId.
                    pFaultViewPipes = pFaultViewPipes.QueryList(pQueryInfo, joinAsset: false, joinObservation: true);

                    if (pFaultViewPipes == null || pFaultViewPipes.Count < 1)
                    {
                        ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                        return null;
                    }

                    return new HashSet<string>(pFaultViewPipes.Select(p => p.AssetId));
                }
                else if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.Risk)
                {
                    // Risk results are fetched for the query's asset type before filtering, unlike
                    // the RUL list, which is fetched without one.
                    List<RiskResult> pRiskResults = AssetService.GetInstance().GetRiskResults(pQueryInfo.AssetType);
                    if (pRiskResults == null || pRiskResults.Count < 1)
                    {
                        ServiceModule.ShowMsg("Risk data is empty.", MessageCategory.Information);
                        return null;
                    }
                    pRiskResults = pRiskResults.QueryList(pQueryInfo, joinAsset: false, joinObservation: true);

                    if (pRiskResults == null || pRiskResults.Count < 1)
                    {
                        ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                        return null;
                    }

                    return new HashSet<string>(pRiskResults.Select(p => p.AssetId));
                }
                else if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.DigitalTwin)
                {
                    int nActiveTime = 0;
                    // The active time step is read synchronously on the WPF dispatcher thread and
                    // copied into the local so that it can be compared and restored later.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { nActiveTime = ModelWrapper.GetActiveTimeStep(); });

                    // A negative active step is treated as step 0. For example, an active value of
                    // -1 and a query step of 0 count as equal, so no output switch is made.
                    if (nActiveTime < 0) nActiveTime = 0;

                    bool bResetOutput = false;
                    // When the saved query targets a different time step from the one active in
                    // the model, output is switched to the query's step before evaluation.
                    // bResetOutput records that nActiveTime must be restored further down, when
                    // the digital twin evaluation ends.
                    if (!(pQueryInfo.TimeStep == nActiveTime))
                    {
                        bResetOutput = true;
                        RefreshTimeStepOutput(pQueryInfo.TimeStep, false);
                    }

                    // The try covers both model branches, so the finally block puts the original
                    // step back on every exit: after a result, after an early null return, and
                    // when an exception goes on to the outer catch.
                    try
                    {
                    // IsWater chooses between the water model info and the SWMM model info; the
                    // two branches differ only in the model object and the asset-type enum they
                    // cast to.
                    if (pAssetReginfo.IsWater())
                    {
                        WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                        if (pModelInfo == null)
                        {
                            ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Information);
                            return null;
                        }
                        Dictionary<string, List<string>> pConnectedIDs = null;
                        // A positive FieldType marks a joined query. The connected dictionary maps
                        // each ID of the queried type to the IDs linked to it, optionally limited
                        // by ActiveOnly, and it must be non-empty for the query to continue.
                        if (pQueryInfo.FieldType > 0)
                        {
                            pConnectedIDs = pModelInfo.GetConnectedDictionary((WaterAssetType)pQueryInfo.AssetType, pQueryInfo.FieldType, pQueryInfo.ActiveOnly);

                            if (pConnectedIDs == null || pConnectedIDs.Count < 1)
                            {
                                ServiceModule.ShowMsg(pQueryInfo.Name + ": joined table is empty.", MessageCategory.Information);
                                return null;
                            }
                        }

                        // The query is evaluated against the asset type that GetFieldAssetType
                        // derives from AssetType and FieldType, so for a joined query the matched
                        // IDs are keys of the connected dictionary rather than final results.
                        HashSet<string> pDigitalTwinList = pModelInfo.GetQueryIDList((WaterAssetType)pAssetReginfo.GetFieldAssetType(pQueryInfo.AssetType, pQueryInfo.FieldType), pQueryInfo);
                        if (pDigitalTwinList == null || pDigitalTwinList.Count < 1)
                        {
                            ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                            return null;
                        }

                        // For a joined query the result is the union of the linked IDs of every
                        // match. Example: matches {J1, J2}, where J1 links to [P1, P2] and J2
                        // links to [P2, P3], give {P1, P2, P3}. Matches with no dictionary entry
                        // or a null list add nothing.
                        if (pConnectedIDs != null)
                        {
                            HashSet<string> pResult = new HashSet<string>();
                            foreach (string sFromID in pDigitalTwinList)
                            {
                                if (!pConnectedIDs.ContainsKey(sFromID)) continue;
                                if (pConnectedIDs[sFromID] == null) continue;

                                foreach (string sID in pConnectedIDs[sFromID])
                                {
                                    // Blank linked IDs are skipped, so a result made only of
                                    // blanks ends in the no-match message.
                                    if (string.IsNullOrEmpty(sID) || pResult.Contains(sID)) continue;

                                    pResult.Add(sID);
                                }
                            }

                            if (pResult == null || pResult.Count < 1)
                            {
                                ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                                return null;
                            }

                            return pResult;
                        }
                        else
                        {
                            // Without a join, the IDs matched by the model query are the result as
                            // they stand.
                            return pDigitalTwinList;
                        }
                    }
                    else
                    {
                        // This branch mirrors the water branch, using the SWMM model info and
                        // casting asset types to SewerAssetType.
                        SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                        if (pSWMMModelInfo == null)
                        {
                            ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Information);
                            return null;
                        }
                        Dictionary<string, List<string>> pConnectedIDs = null;
                        if (pQueryInfo.FieldType > 0)
                        {
                            pConnectedIDs = pSWMMModelInfo.GetConnectedDictionary((SewerAssetType)pQueryInfo.AssetType, pQueryInfo.FieldType, pQueryInfo.ActiveOnly);
                            if (pConnectedIDs == null || pConnectedIDs.Count < 1)
                            {
                                ServiceModule.ShowMsg(pQueryInfo.Name + ": joined table is empty.", MessageCategory.Information);
                                return null;
                            }
                        }

                        {
                            // The query type comes from GetFieldAssetType, as in the water branch,
                            // so joined matches are mapped through the connected dictionary below.
                            HashSet<string> pDigitalTwinList = pSWMMModelInfo.GetQueryIDList((SewerAssetType)pAssetReginfo.GetFieldAssetType(pQueryInfo.AssetType, pQueryInfo.FieldType), pQueryInfo);
                            if (pDigitalTwinList == null || pDigitalTwinList.Count < 1)
                            {
                                ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                                return null;
                            }

                            if (pConnectedIDs != null)
                            {
                                HashSet<string> pResult = new HashSet<string>();
                                // Same union as the water branch: each matched ID is looked up in
                                // the dictionary, and its non-blank linked IDs are gathered once
                                // each.
                                foreach (string sFromID in pDigitalTwinList)
                                {
                                    if (!pConnectedIDs.ContainsKey(sFromID)) continue;
                                    if (pConnectedIDs[sFromID] == null) continue;

                                    foreach (string sID in pConnectedIDs[sFromID])
                                    {
                                        if (string.IsNullOrEmpty(sID) || pResult.Contains(sID)) continue;

                                        pResult.Add(sID);
                                    }
                                }

                                if (pResult == null || pResult.Count < 1)
                                {
                                    ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                                    return null;
                                }

                                return pResult;
                            }
                            else
                            {
                                return pDigitalTwinList;
                            }
                        }
                    }
                    }
                    finally
                    {
                        // Output is only switched back if it was switched above, and it goes back
                        // to the clamped active step.
                        if (bResetOutput) RefreshTimeStepOutput(nActiveTime, false);
                    }
                }
                else if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.External)
                {
                    // External queries first need a layer name, then a layer with that name in the
                    // map; each missing piece ends with its own message.
                    if (string.IsNullOrEmpty(pQueryInfo.LayerName))
                    {
                        ServiceModule.ShowMsg("Name of the external layer is empty.", MessageCategory.Information);
                        return null;
                    }

                    FeatureLayer pExternalLayer = LayerWrapper.GetFeatureLayer(pQueryInfo.LayerName);
                    if (pExternalLayer == null)
                    {
                        ServiceModule.ShowMsg("The external layer is empty.", MessageCategory.Information);
                        return null;
                    }

                    // The where clause is rendered once for both modes, but it is checked for
                    // emptiness only in the attribute mode, so a spatial join can run with an
                    // empty clause.
                    string sWhereClause = pQueryInfo.ArcGISWhereClauseRenderer();
                    List<string> pAssetIDList;
                    // Attribute mode reads the query's IDField from the external layer's matching
                    // rows, so the external layer itself must hold the asset IDs.
                    if (!pQueryInfo.SpatialJoin)
                    {
                        if (string.IsNullOrEmpty(sWhereClause))
                        {
                            ServiceModule.ShowMsg("The where clause is empty.", MessageCategory.Information);
                            return null;
                        }

                        if (string.IsNullOrEmpty(pQueryInfo.IDField))
                        {
                            ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Information);
                            return null;
                        }

                        pAssetIDList = await GetFieldValueListWithFieldOperandFallback(pExternalLayer, pQueryInfo.IDField, sWhereClause, pQueryInfo);
                    }
                    else
                    {
                        // Field-to-field conditions are refused in spatial-join mode because this
                        // path has no in-memory fallback.
                        if (HasFieldOperandCondition(pQueryInfo))
                        {
                            ServiceModule.ShowMsg("Field-to-field queries are not supported for spatial join external layer queries.", MessageCategory.Information);
                            return null;
                        }

                        // In spatial-join mode, IDs are read from the mapped asset layer's ID
                        // field. The call also gets the external layer, the relation type, the
                        // search distance and the where clause.
                        var layerMappingInfo = pAssetReginfo.LayerMappingInfo(pQueryInfo.AssetType);
                        FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(layerMappingInfo.LayerName);
                        if (pLayer == null) return null;

                        pAssetIDList = await LayerWrapper.GetFieldValueList(pLayer, layerMappingInfo.IDField, pExternalLayer, pQueryInfo.SpatialRelType, pQueryInfo.SearchDistance, sWhereClause);
                    }
                    // Both modes share one empty check, so an empty list from either path gives
                    // the no-match message.
                    if (pAssetIDList == null || pAssetIDList.Count < 1)
                    {
                        ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                        return null;
                    }

                    return new HashSet<string>(pAssetIDList);
                }
                else if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.ExTable)
                {
                    // The checks run in a fixed order (where clause, ID field, table name, table
                    // lookup), and only the first failure is reported.
                    string sWhereClause = pQueryInfo.ArcGISWhereClauseRenderer();
                    if (string.IsNullOrEmpty(sWhereClause))
                    {
                        ServiceModule.ShowMsg("The where clause is empty.", MessageCategory.Information);
                        return null;
                    }

                    if (string.IsNullOrEmpty(pQueryInfo.IDField))
                    {
                        ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Information);
                        return null;
                    }

                    if (string.IsNullOrEmpty(pQueryInfo.LayerName))
                    {
                        ServiceModule.ShowMsg("Name of the external table is empty.", MessageCategory.Information);
                        return null;
                    }

                    StandaloneTable pExternalTable = LayerWrapper.GetTable(pQueryInfo.LayerName);
                    if (pExternalTable == null)
                    {
                        ServiceModule.ShowMsg("The external table is empty.", MessageCategory.Information);
                        return null;
                    }

                    // This is the StandaloneTable overload of the fallback helper; it works the
                    // same way as the layer version.
                    List<string> pAssetIDList = await GetFieldValueListWithFieldOperandFallback(pExternalTable, pQueryInfo.IDField, sWhereClause, pQueryInfo);
                    if (pAssetIDList == null || pAssetIDList.Count < 1)
                    {
                        ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                        return null;
                    }

                    return new HashSet<string>(pAssetIDList);
                }
                else if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.Table)
                {
                    // The information table is chosen by the query's asset type, and the table
                    // evaluates the query itself through GetQueryIDList.
                    InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(pQueryInfo.AssetType);
                    if (pInfoTable == null)
                    {
                        ServiceModule.ShowMsg("Information table is empty.", MessageCategory.Information);
                        return null;
                    }

                    HashSet<string> pAssetIDList = pInfoTable.GetQueryIDList(pQueryInfo);
                    if (pAssetIDList == null || pAssetIDList.Count < 1)
                    {
                        ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                        return null;
                    }

                    return pAssetIDList;
                }
            }
            catch (Exception ex)
            {
                // The exception is shown as an information message, and control then reaches the
                // final return null.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Information);
            }
            // Reached after a caught exception, for inspection queries on asset types other than
            // pipe or manhole, and for any data source type not handled above.
            return null;
        }

        private static string GetNoMatchingAssetsMessage(QueryInfo pQueryInfo)
        {
            // A null query or a blank name falls back to the word "Query", so the message always
            // has a subject.
            string sName = pQueryInfo != null && !string.IsNullOrWhiteSpace(pQueryInfo.Name) ? pQueryInfo.Name : "Query";
            return sName + ": No matching assets were found.";
        }

        private static string GetEmptyQueryMessage(QueryInfo pQueryInfo)
        {
            // Same naming rule as the no-match message, with a prompt to add a condition instead.
            string sName = pQueryInfo != null && !string.IsNullOrWhiteSpace(pQueryInfo.Name) ? pQueryInfo.Name : "Query";
            return sName + ": Please add at least one query condition.";
        }

        private static bool HasFieldOperandCondition(QueryInfo pQueryInfo)
        {
            // The null-conditional chain gives false for a null query or a null expression list;
            // comparing with true turns a null result into false. QueryInfo.IsFieldOperand is
            // tested on each condition expression.
            return pQueryInfo?.GetConditionExpressions()?.Any(QueryInfo.IsFieldOperand) == true;
        }

        /// <summary>
        /// Without a field-to-field condition, errors from the search are not caught here and reach
        /// the caller's catch. With one, the SQL where clause is still tried first, and only an
        /// exception leads to the slower full-row scan.
        /// </summary>
        private static async Task<List<string>> GetSearchIDListWithFieldOperandFallback(FeatureLayer pLayer, string sIDField, string sWhereClause, QueryInfo pQueryInfo)
        {
            if (!HasFieldOperandCondition(pQueryInfo)) return await LayerWrapper.GetSearchIDList(pLayer, sWhereClause, sIDField);

            try
            {
                return await LayerWrapper.GetSearchIDList(pLayer, sWhereClause, sIDField);
            }
            catch
            {
                // The bare catch accepts any exception type. The fallback ignores the rendered
                // where clause and evaluates the QueryInfo conditions directly.
                return await GetFieldOperandQueryIDList(pLayer, sIDField, pQueryInfo);
            }
        }

        /// <summary>
        /// Same try-then-scan pattern as the search helper, but it reads field values from a
        /// feature layer; callers pass the query's ID field.
        /// </summary>
        private static async Task<List<string>> GetFieldValueListWithFieldOperandFallback(FeatureLayer pLayer, string sIDField, string sWhereClause, QueryInfo pQueryInfo)
        {
            if (!HasFieldOperandCondition(pQueryInfo)) return await LayerWrapper.GetFieldValueList(pLayer, sIDField, sWhereClause);

            try
            {
                return await LayerWrapper.GetFieldValueList(pLayer, sIDField, sWhereClause);
            }
            catch
            {
                return await GetFieldOperandQueryIDList(pLayer, sIDField, pQueryInfo);
            }
        }

        /// <summary>
        /// StandaloneTable overload of the same pattern, used for external tables.
        /// </summary>
        private static async Task<List<string>> GetFieldValueListWithFieldOperandFallback(StandaloneTable pTable, string sIDField, string sWhereClause, QueryInfo pQueryInfo)
        {
            if (!HasFieldOperandCondition(pQueryInfo)) return await LayerWrapper.GetFieldValueList(pTable, sIDField, sWhereClause);

            try
            {
                return await LayerWrapper.GetFieldValueList(pTable, sIDField, sWhereClause);
            }
            catch
            {
                return await GetFieldOperandQueryIDList(pTable, sIDField, pQueryInfo);
            }
        }

        /// <summary>
        /// Null inputs or a blank ID field return null, which callers report as no matching assets.
        /// </summary>
        private static async Task<List<string>> GetFieldOperandQueryIDList(FeatureLayer pLayer, string sIDField, QueryInfo pQueryInfo)
        {
            if (pLayer == null || string.IsNullOrWhiteSpace(sIDField) || pQueryInfo == null) return null;

            // Definition and cursor access run inside QueuedTask.Run, the ArcGIS Pro worker thread
            // used for geodatabase work; LayerWrapper.Search is called with the layer alone, and
            // the in-memory predicate does the filtering.
            return await QueuedTask.Run(async () =>
            {
                TableDefinition pDefinition = await LayerWrapper.GetDefinition(pLayer);
                if (pDefinition == null) return null;

                RowCursor pCursor = await LayerWrapper.Search(pLayer);
                return GetFieldOperandQueryIDList(pDefinition, pCursor, sIDField, pQueryInfo);
            });
        }

        private static async Task<List<string>> GetFieldOperandQueryIDList(StandaloneTable pTable, string sIDField, QueryInfo pQueryInfo)
        {
            if (pTable == null || string.IsNullOrWhiteSpace(sIDField) || pQueryInfo == null) return null;

            // Same as the layer version, reading the standalone table's definition and rows.
            return await QueuedTask.Run(async () =>
            {
                TableDefinition pDefinition = await LayerWrapper.GetDefinition(pTable);
                if (pDefinition == null) return null;

                RowCursor pCursor = await LayerWrapper.Search(pTable);
                return GetFieldOperandQueryIDList(pDefinition, pCursor, sIDField, pQueryInfo);
            });
        }

        /// <summary>
        /// Shared scan used by both fallback overloads once a definition and a cursor are
        /// available.
        /// </summary>
        private static List<string> GetFieldOperandQueryIDList(TableDefinition pDefinition, RowCursor pCursor, string sIDField, QueryInfo pQueryInfo)
        {
            if (pDefinition == null || pCursor == null) return null;

            // An ID field that is not in the definition returns null instead of an empty list.
            int nIDFieldIndex = pDefinition.FindField(sIDField);
            if (nIDFieldIndex < 0) return null;

            // Row values are read by position, pairing each definition field with the row column
            // at the same index.
            IReadOnlyList<ArcGIS.Core.Data.Field> pFields = pDefinition.GetFields();
            List<string> pAssetIDList = new List<string>();
            while (pCursor.MoveNext())
            {
                // Each row is disposed after use, whether or not its ID is kept.
                using (ArcGIS.Core.Data.Row pRow = pCursor.Current)
                {
                    object pIDValue = pRow[nIDFieldIndex];
                    // Null or DBNull IDs become an empty string, so rows without a usable ID are
                    // skipped before any condition is evaluated.
                    string sAssetID = pIDValue == null || pIDValue == DBNull.Value ? "" : pIDValue.ToString();
                    if (string.IsNullOrWhiteSpace(sAssetID)) continue;

                    // Field names are keyed case-insensitively, so a condition written as
                    // "diameter" still finds the field "DIAMETER".
                    Dictionary<string, object> pRecord = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int nField = 0; nField < pFields.Count; nField++)
                    {
                        string sFieldName = pFields[nField]?.Name;
                        if (string.IsNullOrWhiteSpace(sFieldName)) continue;

                        object pValue = pRow[nField];
                        // DBNull is turned into plain null so the predicate sees ordinary nulls;
                        // fields with blank names are left out of the record.
                        pRecord[sFieldName] = pValue == DBNull.Value ? null : pValue;
                    }

                    // The list can hold the same ID more than once if several rows match; callers
                    // collapse duplicates into a HashSet.
                    if (pQueryInfo.InMemoryPredicateEvaluator(pRecord)) pAssetIDList.Add(sAssetID);
                }
            }

            return pAssetIDList;
        }

        /// <summary>
        /// Builds the chain of queries from the topmost ancestor down to this query, stopping early
        /// at sRoot. Example: C has parent B, B has parent A, A has no parent, giving [A, B, C];
        /// with sRoot "B" it gives [B, C].
        /// </summary>
        private static List<QueryInfo> GetQueryParentList(QueryInfo pQueryInfo, string sRoot = "")
        {
            if (pQueryInfo == null) return null;
            // A query with no parent has no chain, and GetNestedQueryIDSet evaluates it alone
            // before reaching this method.
            if (string.IsNullOrEmpty(pQueryInfo.Parent)) return null;

            List<QueryInfo> pQueryInfos = AssetService.GetInstance().GetQueryInfos();
            if (pQueryInfos == null || pQueryInfos.Count < 1) return null;

            List<QueryInfo> pQueryList = new List<QueryInfo>();
            pQueryList.Add(pQueryInfo);

            // If the query is the root itself (case-insensitive), the chain is only that query.
            if (pQueryInfo.Name.ToUpper() == sRoot.ToUpper()) return pQueryList;

            string sParent = pQueryInfo.Parent;
            while (!string.IsNullOrEmpty(sParent))
            {
                QueryInfo pParentQueryInfo = pQueryInfos.FirstOrDefault(p => p.Name != null && p.Name.ToUpper() == sParent.ToUpper());
                // The parent name is cleared before each lookup, so an unknown parent name ends
                // the loop and leaves the chain as it stands.
                sParent = "";

                if (pParentQueryInfo != null)
                {
                    // Each ancestor is inserted at the front, which keeps the list ordered from
                    // the outermost parent down to the starting query.
                    pQueryList.Insert(0, pParentQueryInfo);
                    
                    // The root is included in the chain, but climbing stops there; otherwise the
                    // search continues with that ancestor's own Parent.
                    if (pParentQueryInfo.Name.ToUpper() != sRoot.ToUpper()) 
                        sParent = pParentQueryInfo.Parent;
                }
            }

            return pQueryList;
        }

        /// <summary>
        /// Runs a query together with all its ancestors and keeps only the IDs that every level
        /// selects.
        /// </summary>
        public static async Task<HashSet<string>> GetNestedQueryIDSet(QueryInfo pQueryInfo, string sRoot = "")
        {
            if (pQueryInfo == null) return null;
            // Here a query is treated as the root only on an exact, case-sensitive name match,
            // while GetQueryParentList compares without case.
            if (string.IsNullOrEmpty(pQueryInfo.Parent) || pQueryInfo.Name == sRoot) return await GetSavedQueryIDSet(pQueryInfo);

            List<QueryInfo> pQueryList = GetQueryParentList(pQueryInfo, sRoot);
            if (pQueryList == null || pQueryList.Count < 1) return null;

            // The outermost ancestor is evaluated first; if it matches nothing, the whole nested
            // query returns null, and none of the later levels is run.
            HashSet<string> pResult = await GetSavedQueryIDSet(pQueryList[0]);
            if (pResult == null || pResult.Count < 1) return null;

            // Each later level is evaluated in full, then intersected. Example: A gives {1,2,3}, B
            // gives {2,3,4}, C gives {3,5}, and the result is {3}. A null or empty level stops the
            // loop with null, and that level may have shown its own message.
            for (int i = 1; i < pQueryList.Count; i++)
            {
                HashSet<string> pIDSet = await GetSavedQueryIDSet(pQueryList[i]);
                if (pIDSet == null || pIDSet.Count < 1) return null;

                pResult = pResult.Intersect(pIDSet).ToHashSet();
            }

            return pResult;
        }

        /// <summary>
        /// Recursively find all descendant query names of the given root query by traversing
        /// child queries (Parent -> child names) starting from rootName.
        /// </summary>
        private static void FindQueryDescendants(List<QueryInfo> queryInfos, string rootName, HashSet<string> descendants)
        {
            // The root name is added as well, so the set holds the root and all its descendants;
            // children are found by exact, case-sensitive Parent comparison.
            descendants.Add(rootName);

            var children = queryInfos.Where(q => q.Parent == rootName).Select(q => q.Name).ToList();
            foreach (var childName in children)
            {
                FindQueryDescendants(queryInfos, childName, descendants);
            }
        }
    }
}

// Members of AssetModule that only AssetModule.Classification.Repeat.cs holds (the rest of that file repeats this class).
namespace CyneTra.AssetModule
{
    using global::System;
    using global::System.Collections.Generic;
    using global::ArcGIS.Core.Data;
    using global::ArcGIS.Desktop.Mapping;
    using global::ArcGIS.Desktop.Framework.Threading.Tasks;
    using global::ArcGIS.Desktop.Editing;
    using global::System.Windows.Media;
    using global::System.Linq;
    using global::System.IO;
    using global::ArcGIS.Desktop.Core;
    using global::ArcGIS.Core.Geometry;
    using global::ArcGIS.Desktop.KnowledgeGraph;
    using global::CyneTra.Editor;
    using global::ArcGIS.Desktop.Editing.Attributes;
    using global::ArcGIS.Desktop.Core.Geoprocessing;
    using global::NetTopologySuite.Index.Strtree;
    using global::ArcGIS.Desktop.Editing.Events;
    using global::DevExpress.XtraEditors.DXErrorProvider;
    using global::ArcGIS.Desktop.Mapping.Events;
    using global::CyneTra.Core.Risk;
    using global::System.Threading.Tasks;
    using global::CyneTra.Core.Utl;
    using global::ArcGIS.Core.CIM;
    using global::CyneTra.Core.Common;
    using global::ArcGIS.Desktop.Framework;
    using global::ArcGIS.Desktop.Editing.Templates;
    using global::System.Windows;
    using global::DevExpress.XtraPdfViewer;
    using global::CyneTra.Core.Info;
    using global::CyneTra.Application;
    using static global::CyneTra.Core.Utl.ExtensionMethod;
    using static global::DevExpress.XtraPrinting.ExportSettingsBase;
    using global::System.Transactions;
    using global::DevExpress.XtraPdfViewer.Internal;
    using global::CyneTra.Core.Survey;
    using global::TelraTec.Model;
    using global::UIArmor;
    using global::ArcGIS.Desktop.Catalog;
    using global::Newtonsoft.Json.Linq;
    public partial class AssetModule
    {
        /// <summary>
        /// Expects a cursor already moved onto its first row and ordered by sField, as the
        /// Create*Classification callers arrange. It fills pClassifyInfo in place and returns false
        /// only for a blank field, a null cursor or row, or a field not found on the row.
        /// </summary>
        private static async Task<bool> CreateDataClassification(RowCursor pCursor, COFItemInfo pClassifyInfo, int nClass, string sField, FieldType nFieldType)
        {
            if (string.IsNullOrEmpty(sField)) return false;
            return await QueuedTask.Run(async () =>
            {
                if (pCursor == null) return false;
                Row pRow = pCursor.Current;
                if (pRow == null) return false;
                // Date fields count as numeric and are classified by calendar year; all other
                // non-listed types are classified by unique text values.
                bool isNumarical = (nFieldType == FieldType.Double) || (nFieldType == FieldType.Integer) || (nFieldType == FieldType.Single) || (nFieldType == FieldType.Date);
                int nFldIndex = pRow.FindField(sField);
                if (nFldIndex == -1) return false;
                List<string> list = new List<string>();
                double rMin = 0;
                double rMax = 0;
                string sValue = "";
                double rValue = 0;
                int nScore = 0;
                double rBreak = 0.0;
                bool bInteger = false;
                bool bFirstRecord = true;
                if (isNumarical)
                {
                    // Numeric fields get range classes, so UniqueValue is cleared before the range
                    // is measured.
                    pClassifyInfo.UniqueValue = false;
                    if (nFieldType == FieldType.Date)
                    {
                        // A first row with a date seeds the year range and clears bFirstRecord.
                        // Without one, the range starts at 1900 to 2000 and stays there unless a
                        // later row has a date.
                        if (pRow[nFldIndex] != null)
                        {
                            DateTime rDate = Convert.ToDateTime(pRow[nFldIndex]);
                            rMin = rDate.Year;
                            rMax = rDate.Year;
                            bFirstRecord = false;
                        }
                        else
                        {
                            rMin = 1900;
                            rMax = 2000;
                        }
                        bInteger = true;
                    }
                    else
                    {
                        // For Double, Single and Integer fields the first row's value seeds both
                        // ends of the range; only Integer fields round breaks to whole numbers.
                        rMin = Convert.ToDouble(pRow[nFldIndex]);
                        rMax = Convert.ToDouble(pRow[nFldIndex]);
                        bInteger = nFieldType == FieldType.Integer;
                    }
                }
                else
                {
                    // Text fields start a fresh class list with the first row's value at score 0;
                    // each new distinct value adds a class.
                    pClassifyInfo.UniqueValue = true;
                    sValue = Convert.ToString(pRow[nFldIndex]);
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Score = nScore, Class = sValue, Label = sValue });
                }
                // The cursor was positioned on the first row before this method ran, so MoveNext
                // here starts with the second row.
                while (pCursor.MoveNext())
                {
                    pRow = pCursor.Current;
                    if (isNumarical)
                    {
                        if (nFieldType == FieldType.Date)
                        {
                            // Rows without a date are left out of the range. The first dated row
                            // replaces the seed range, and later rows widen it.
                            rValue = 0;
                            if (pRow[nFldIndex] != null)
                            {
                                DateTime rDate = Convert.ToDateTime(pRow[nFldIndex]);
                                rValue = rDate.Year;
                                if (bFirstRecord)
                                {
                                    rMin = rValue;
                                    rMax = rValue;
                                }
                                else
                                {
                                    if (rValue < rMin) rMin = rValue;
                                    if (rValue > rMax) rMax = rValue;
                                }
                                bFirstRecord = false;
                            }
                        }
                        else
                        {
                            // Numeric values widen the range seeded by the first row.
                            rValue = Convert.ToDouble(pRow[nFldIndex]);
                            if (rValue < rMin) rMin = rValue;
                            if (rValue > rMax) rMax = rValue;
                        }
                    }
                    else
                    {
                        // Because the rows are sorted by the field, equal values are adjacent, and
                        // comparing with the previous value finds each distinct value once.
                        // Example: A, A, B, C gives A score 0, B score 1, C score 2; after the
                        // tenth new value, every later class gets score 10.
                        string sCurrentValue = Convert.ToString(pRow[nFldIndex]);
                        if (sCurrentValue != sValue)
                        {
                            sValue = sCurrentValue;
                            nScore++;
                            if (nScore > 10) nScore = 10;
                            pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Score = nScore, Class = sValue, Label = sValue });
                        }
                    }
                }
                // Breaks are only built when the range is non-empty. Text fields keep rMin and
                // rMax at 0, so their unique-value list survives. A numeric field whose rows all
                // hold one value leaves Classes as it was passed in.
                if (rMax > rMin)
                {
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    // If nClass is zero or less, the loop does not run and Classes ends up as an
                    // empty list.
                    for (int i = 1; i <= nClass; i++)
                    {
                        if (nFieldType == FieldType.Date)
                        {
                            // Date classes score in reverse, so later years get lower scores. With
                            // nClass 4, the date scores are 10, 7, 5, 2; with nClass 4, other
                            // numeric fields score 2, 5, 7, 10 through integer division.
                            nScore = (nClass - i + 1) * 10 / nClass;
                        }
                        else
                            nScore = i * 10 / nClass;
                        if (nScore > 10) nScore = 10;
                        // Breaks are equal intervals. Example: rMin 0, rMax 100, nClass 4 gives
                        // 25, 50, 75 and 100, labelled "<25", "<50", "<75" and "<100".
                        rBreak = rMin + ((i * (rMax - rMin)) / nClass);
                        // Integer and date-year breaks are rounded to whole numbers; other numeric
                        // breaks are rounded to four decimals.
                        if (bInteger)
                            rBreak = Math.Round(rBreak, 0);
                        else
                            rBreak = Math.Round(rBreak, 4);
                        pClassifyInfo.Classes.Add(new ClassInfo() { ID = pClassifyInfo.ID.ToString(), Score = nScore, Breaker = rBreak, Label = "<" + rBreak.ToString() });
                    }
                }
                // The field type is stored as its integer enum value on every successful path,
                // including the unique-value path.
                pClassifyInfo.FieldType = (int)nFieldType;
                return true;
            });
        }

        /// <summary>
        /// Finds the field on the standalone table's definition, gets a cursor sorted by that
        /// field, and moves it onto the first row; an empty table returns false before
        /// classification starts.
        /// </summary>
        private static async Task<bool> CreateTableClassification(StandaloneTable pTable, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sField)) return false;
            return await QueuedTask.Run(async () =>
            {
                Table pFeatClassVal = pTable.GetTable();
                if (pFeatClassVal == null) return false;
                var pFeatureClassDef = pFeatClassVal.GetDefinition();
                if (pFeatureClassDef == null) return false;
                int nFldIndex = pFeatureClassDef.FindField(sField);
                if (nFldIndex == -1) return false;
                var pField = pFeatureClassDef.GetFields()[nFldIndex];
                var pCursor = await LayerWrapper.Sort(pFeatClassVal, sField);
                if (pCursor == null || !pCursor.MoveNext())
                    return false;
                return await CreateDataClassification(pCursor, pClassifyInfo, nClass, sField, pField.FieldType);
            });
        }

        /// <summary>
        /// Same steps as the table version, using the feature layer's feature class and its
        /// definition; the field's type then decides between range and unique-value classes.
        /// </summary>
        private static async Task<bool> CreateLayerClassification(FeatureLayer pLayer, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sField)) return false;
            return await QueuedTask.Run(async () =>
            {
                FeatureClass pFeatClassVal = pLayer.GetFeatureClass();
                if (pFeatClassVal == null) return false;
                var pFeatureClassDef = await LayerWrapper.GetFeatureClassDefinition(pFeatClassVal);
                if (pFeatureClassDef == null) return false;
                int nFldIndex = pFeatureClassDef.FindField(sField);
                if (nFldIndex == -1) return false;
                var pField = pFeatureClassDef.GetFields()[nFldIndex];
                bool isNumarical = (pField.FieldType == FieldType.Double) || (pField.FieldType == FieldType.Integer) || (pField.FieldType == FieldType.Single);
                var pCursor = await LayerWrapper.Sort(pFeatClassVal, sField);
                if (pCursor == null || !pCursor.MoveNext())
                    return false;
                return await CreateDataClassification(pCursor, pClassifyInfo, nClass, sField, pField.FieldType);
            });
        }

        /// <summary>
        /// Classifies a field of the layer returned by GetActiveAssetLayer, and returns false if
        /// there is none.
        /// </summary>
        private static async Task<bool> CreateActiveAssetLayerClassification(COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sField)) return false;
            FeatureLayer? pAssetLayer = GetActiveAssetLayer();
            if (pAssetLayer == null) return false;
            return await CreateLayerClassification(pAssetLayer, pClassifyInfo, nClass, sField);
        }

        /// <summary>
        /// Looks up a map feature layer by name and classifies one of its fields; a blank name, a
        /// blank field or a missing layer returns false.
        /// </summary>
        private static async Task<bool> CreateExternalLayerClassification(string sLayer, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sLayer)) return false;
            if (string.IsNullOrEmpty(sField)) return false;
            FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pLayer == null) return false;
            return await CreateLayerClassification(pLayer, pClassifyInfo, nClass, sField);
        }

        /// <summary>
        /// Looks up a standalone table by name and classifies one of its fields; a blank name, a
        /// blank field or a missing table returns false.
        /// </summary>
        private static async Task<bool> CreateExternalTableClassification(string sTable, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sTable)) return false;
            if (string.IsNullOrEmpty(sField)) return false;
            StandaloneTable? pTable = LayerWrapper.GetTable(sTable);
            if (pTable == null) return false;
            return await CreateTableClassification(pTable, pClassifyInfo, nClass, sField);
        }
    }
}
