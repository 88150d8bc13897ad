using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Views;
using CyneTra.Core;
using CyneTra.Core.BasicTasks;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.BaseSewerWater;
using CyneTra.Core.Common;
using CyneTra.Core.Risk;
using CyneTra.Core.System;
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
using CyneTra.AssetModule.ViewModels;
using CyneTra.Calculator;
using CyneTra.Core.Utl;
using CyneTra.Pages;
using DevExpress.XtraEditors;
using CyneTra.AssetModule.Common;
using CyneTra.Core.Wizard;
using ArcGIS.Desktop.KnowledgeGraph;
using CyneTra.AssetModule.Scada;
using CyneTra.AssetModule.Services;
using ArcGIS.Desktop.Catalog;
using System.Linq.Expressions;
using System.Data;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Resolves one saved query into a set of asset IDs, choosing the source by DataSourceType.
        /// Most null returns first show an information message. An unhandled data source type, or
        /// an inspection query on an asset type other than pipe or manhole, returns null with no
        /// message.
        /// </summary>
        public static async Task<HashSet<string>> GetSavedQueryIDSet(QueryInfo pQueryInfo)
        {
            if (pQueryInfo == null) return null;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;

            try
            {
                // Query by where clause
                if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.Asset)
                {
                    string sFilter = "";
                    sFilter = pQueryInfo.ArcGISWhereClauseRenderer();

                    // An empty where clause means the query has no conditions. The user is asked
                    // to add one rather than selecting every feature.
                    if (string.IsNullOrEmpty(sFilter))
                    {
                        ServiceModule.ShowMsg(GetEmptyQueryMessage(pQueryInfo), MessageCategory.Information);
                        return null;
                    }

                    var layerMappingInfo = pAssetReginfo.LayerMappingInfo(pQueryInfo.AssetType);                    
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(layerMappingInfo.LayerName);
                    if (pLayer == null) return null;

                    // Unlike the other sources, a valid where clause that matches nothing returns
                    // an empty set here, not null, and shows no message.
                    List<string> pIDList = await GetSearchIDListWithFieldOperandFallback(pLayer, layerMappingInfo.IDField, sFilter, pQueryInfo);
                    if (pIDList == null) return null;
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
                        // Condition-table queries take IDs from GetInspectionYesAssetList instead
                        // of filtering the inspection records with QueryList.
                        if (pQueryInfo.ConditionTable)
                        {
                            List<string> pConditionAssetIDs = GetInspectionYesAssetList(pInspections, pQueryInfo);
                            pInspectionAssetIDs = pConditionAssetIDs == null ? null : new HashSet<string>(pConditionAssetIDs);
                        }
                        else
                        {
                            pInspections = pInspections.QueryList(pQueryInfo, joinAsset: true, joinObservation: false);
                            // Pipe inspections are keyed by PipeID, while manhole, RUL and risk
                            // records use AssetId. Several inspections of one asset collapse to a
                            // single ID in the set.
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
                    // The active time step is read through the WPF dispatcher so that it happens
                    // on the UI thread. A negative step is treated as step 0 when it is compared
                    // with the query's TimeStep.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { nActiveTime = ModelWrapper.GetActiveTimeStep(); });

                    if (nActiveTime < 0) nActiveTime = 0;

                    bool bResetOutput = false;
                    // When the saved query targets a different time step from the one active in
                    // the model, output is switched to the query's step before evaluation.
                    // bResetOutput records that nActiveTime must be restored further down, after
                    // the ID list is read.
                    if (!(pQueryInfo.TimeStep == nActiveTime))
                    {
                        bResetOutput = true;
                        RefreshTimeStepOutput(pQueryInfo.TimeStep, false);
                    }

                    if (pAssetReginfo.IsWater())
                    {
                        WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                        if (pModelInfo == null)
                        {
                            ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Information);
                            return null;
                        }
                        Dictionary<string, List<string>> pConnectedIDs = null;
                        // A positive FieldType means the conditions apply to a related asset type.
                        // GetFieldAssetType picks the type that is queried, and pConnectedIDs maps
                        // each matched ID back to the IDs of the requested asset type.
                        if (pQueryInfo.FieldType > 0)
                        {
                            pConnectedIDs = pModelInfo.GetConnectedDictionary((WaterAssetType)pQueryInfo.AssetType, pQueryInfo.FieldType, pQueryInfo.ActiveOnly);

                            if (pConnectedIDs == null || pConnectedIDs.Count < 1)
                            {
                                ServiceModule.ShowMsg(pQueryInfo.Name + ": joined table is empty.", MessageCategory.Information);
                                return null;
                            }
                        }

                        HashSet<string> pDigitalTwinList = pModelInfo.GetQueryIDList((WaterAssetType)pAssetReginfo.GetFieldAssetType(pQueryInfo.AssetType, pQueryInfo.FieldType), pQueryInfo);
                        if (pDigitalTwinList == null || pDigitalTwinList.Count < 1)
                        {
                            ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                            return null;
                        }

                        if (bResetOutput) RefreshTimeStepOutput(nActiveTime, false);

                        // Matched IDs are replaced by their connected IDs. Matches with no entry,
                        // a null list or blank connected IDs add nothing. For example, matches {A,
                        // B} with A -> [X, Y] and B -> [Y, ""] give {X, Y}.
                        if (pConnectedIDs != null)
                        {
                            HashSet<string> pResult = new HashSet<string>();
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
                    else
                    {
                        // Non-water networks use the SWMM model. The steps match the water branch,
                        // with SewerAssetType casts.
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
                            HashSet<string> pDigitalTwinList = pSWMMModelInfo.GetQueryIDList((SewerAssetType)pAssetReginfo.GetFieldAssetType(pQueryInfo.AssetType, pQueryInfo.FieldType), pQueryInfo);
                            if (pDigitalTwinList == null || pDigitalTwinList.Count < 1)
                            {
                                ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                                return null;
                            }

                            if (bResetOutput) RefreshTimeStepOutput(nActiveTime, false);

                            if (pConnectedIDs != null)
                            {
                                HashSet<string> pResult = new HashSet<string>();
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
                else if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.External)
                {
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

                    string sWhereClause = pQueryInfo.ArcGISWhereClauseRenderer();
                    List<string> pAssetIDList;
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

                        // In a non-spatial external query, IDs are read from the external layer's
                        // own IDField, so that field must hold asset IDs.
                        pAssetIDList = await GetFieldValueListWithFieldOperandFallback(pExternalLayer, pQueryInfo.IDField, sWhereClause, pQueryInfo);
                    }
                    else
                    {
                        // The in-memory fallback reads the rows of a single table only. It cannot
                        // evaluate field-to-field conditions across a spatial join, so such
                        // queries are rejected here.
                        if (HasFieldOperandCondition(pQueryInfo))
                        {
                            ServiceModule.ShowMsg("Field-to-field queries are not supported for spatial join external layer queries.", MessageCategory.Information);
                            return null;
                        }

                        var layerMappingInfo = pAssetReginfo.LayerMappingInfo(pQueryInfo.AssetType);
                        FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(layerMappingInfo.LayerName);
                        if (pLayer == null) return null;

                        // IDs come from the asset layer's ID field for features related to the
                        // external layer by SpatialRelType within SearchDistance. They are not
                        // read from the external layer.
                        pAssetIDList = await LayerWrapper.GetFieldValueList(pLayer, layerMappingInfo.IDField, pExternalLayer, pQueryInfo.SpatialRelType, pQueryInfo.SearchDistance, sWhereClause);
                    }
                    if (pAssetIDList == null || pAssetIDList.Count < 1)
                    {
                        ServiceModule.ShowMsg(GetNoMatchingAssetsMessage(pQueryInfo), MessageCategory.Information);
                        return null;
                    }

                    return new HashSet<string>(pAssetIDList);
                }
                else if (pQueryInfo.DataSourceType == Core.Rehab.DataSourceType.ExTable)
                {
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
                // Any exception is shown to the user as an information message, and null is
                // returned.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Information);
            }
            return null;
        }

        private static string GetNoMatchingAssetsMessage(QueryInfo pQueryInfo)
        {
            // A missing or blank query name falls back to "Query" in the message.
            string sName = pQueryInfo != null && !string.IsNullOrWhiteSpace(pQueryInfo.Name) ? pQueryInfo.Name : "Query";
            return sName + ": No matching assets were found.";
        }

        private static string GetEmptyQueryMessage(QueryInfo pQueryInfo)
        {
            string sName = pQueryInfo != null && !string.IsNullOrWhiteSpace(pQueryInfo.Name) ? pQueryInfo.Name : "Query";
            return sName + ": Please add at least one query condition.";
        }

        private static bool HasFieldOperandCondition(QueryInfo pQueryInfo)
        {
            // True only when at least one condition expression is a field operand. A null query or
            // a null expression list gives false.
            return pQueryInfo?.GetConditionExpressions()?.Any(QueryInfo.IsFieldOperand) == true;
        }

        /// <summary>
        /// If a condition compares one field with another, the where clause is first tried on the
        /// layer. If that throws for any reason, every row is read and the conditions are evaluated
        /// in memory instead. Without such a condition, exceptions propagate to the caller's catch.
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
                return await GetFieldOperandQueryIDList(pLayer, sIDField, pQueryInfo);
            }
        }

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

        private static async Task<List<string>> GetFieldOperandQueryIDList(FeatureLayer pLayer, string sIDField, QueryInfo pQueryInfo)
        {
            if (pLayer == null || string.IsNullOrWhiteSpace(sIDField) || pQueryInfo == null) return null;

            // Cursor and row access runs inside QueuedTask.Run, because the Pro SDK requires
            // geodatabase reads on its worker thread.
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

            return await QueuedTask.Run(async () =>
            {
                TableDefinition pDefinition = await LayerWrapper.GetDefinition(pTable);
                if (pDefinition == null) return null;

                RowCursor pCursor = await LayerWrapper.Search(pTable);
                return GetFieldOperandQueryIDList(pDefinition, pCursor, sIDField, pQueryInfo);
            });
        }

        /// <summary>
        /// This evaluates the query row by row. Each row becomes a case-insensitive map from field
        /// name to value, with DBNull turned into null so the predicate sees null. Rows with a
        /// blank ID are skipped. Returns null if the ID field is missing and an empty list if no
        /// row matches.
        /// </summary>
        private static List<string> GetFieldOperandQueryIDList(TableDefinition pDefinition, RowCursor pCursor, string sIDField, QueryInfo pQueryInfo)
        {
            if (pDefinition == null || pCursor == null) return null;

            int nIDFieldIndex = pDefinition.FindField(sIDField);
            if (nIDFieldIndex < 0) return null;

            IReadOnlyList<ArcGIS.Core.Data.Field> pFields = pDefinition.GetFields();
            List<string> pAssetIDList = new List<string>();
            while (pCursor.MoveNext())
            {
                using (ArcGIS.Core.Data.Row pRow = pCursor.Current)
                {
                    object pIDValue = pRow[nIDFieldIndex];
                    string sAssetID = pIDValue == null || pIDValue == DBNull.Value ? "" : pIDValue.ToString();
                    if (string.IsNullOrWhiteSpace(sAssetID)) continue;

                    Dictionary<string, object> pRecord = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int nField = 0; nField < pFields.Count; nField++)
                    {
                        string sFieldName = pFields[nField]?.Name;
                        if (string.IsNullOrWhiteSpace(sFieldName)) continue;

                        object pValue = pRow[nField];
                        pRecord[sFieldName] = pValue == DBNull.Value ? null : pValue;
                    }

                    if (pQueryInfo.InMemoryPredicateEvaluator(pRecord)) pAssetIDList.Add(sAssetID);
                }
            }

            return pAssetIDList;
        }

        /// <summary>
        /// Builds the chain of queries from the topmost ancestor down to pQueryInfo. Parents are
        /// looked up by name, ignoring case. For example, with C.Parent = B, B.Parent = A and an
        /// empty A.Parent, the result is [A, B, C]; with sRoot "B" it is [B, C]. Returns null if
        /// pQueryInfo has no Parent or no queries are saved.
        /// </summary>
        private static List<QueryInfo> GetQueryParentList(QueryInfo pQueryInfo, string sRoot = "")
        {
            if (pQueryInfo == null) return null;
            if (string.IsNullOrEmpty(pQueryInfo.Parent)) return null;

            List<QueryInfo> pQueryInfos = AssetService.GetInstance().GetQueryInfos();
            if (pQueryInfos == null || pQueryInfos.Count < 1) return null;

            List<QueryInfo> pQueryList = new List<QueryInfo>();
            pQueryList.Add(pQueryInfo);

            if (pQueryInfo.Name.ToUpper() == sRoot.ToUpper()) return pQueryList;

            string sParent = pQueryInfo.Parent;
            // The walk ends only when a parent is missing, Parent is empty or sRoot is reached, so
            // parent names must not form a loop. A parent name that matches no saved query ends
            // the chain silently at the last query found.
            while (!string.IsNullOrEmpty(sParent))
            {
                QueryInfo pParentQueryInfo = pQueryInfos.FirstOrDefault(p => p.Name != null && p.Name.ToUpper() == sParent.ToUpper());
                sParent = "";

                if (pParentQueryInfo != null)
                {
                    pQueryList.Insert(0, pParentQueryInfo);
                    
                    if (pParentQueryInfo.Name.ToUpper() != sRoot.ToUpper()) 
                        sParent = pParentQueryInfo.Parent;
                }
            }

            return pQueryList;
        }

        /// <summary>
        /// The result is the intersection of the ID sets of every query in the parent chain. For
        /// example, A {1, 2, 3}, B {2, 3, 4} and C {3, 5} give {3}. A null or empty set at any link
        /// makes the whole result null. Each link may show its own message.
        /// </summary>
        public static async Task<HashSet<string>> GetNestedQueryIDSet(QueryInfo pQueryInfo, string sRoot = "")
        {
            if (pQueryInfo == null) return null;
            // A query without a Parent, or one named exactly sRoot, is resolved on its own with no
            // intersection.
            if (string.IsNullOrEmpty(pQueryInfo.Parent) || pQueryInfo.Name == sRoot) return await GetSavedQueryIDSet(pQueryInfo);

            List<QueryInfo> pQueryList = GetQueryParentList(pQueryInfo, sRoot);
            if (pQueryList == null || pQueryList.Count < 1) return null;

            HashSet<string> pResult = await GetSavedQueryIDSet(pQueryList[0]);
            if (pResult == null || pResult.Count < 1) return null;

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
            // The root itself is always added, so descendants is never empty after a call.
            descendants.Add(rootName);

            var children = queryInfos.Where(q => q.Parent == rootName).Select(q => q.Name).ToList();
            foreach (var childName in children)
            {
                FindQueryDescendants(queryInfos, childName, descendants);
            }
        }
    }
}
