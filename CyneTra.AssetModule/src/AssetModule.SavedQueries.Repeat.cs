/*
 * Resolves saved queries into sets of asset ID strings and turns those sets into map selections.
 * GetSavedQueryIDSet evaluates one query on its own against the source named by its
 * DataSourceType: an editor layer, inspection data, RUL results, risk results, the water or sewer
 * digital twin model, an external layer or table, or an info table. GetNestedQueryIDSet uses
 * GetQueryParentList to walk the query's Parent chain by name and intersects the result of every
 * query on that chain, so each child narrows its parent. RunBranchSelection uses
 * GetDeadendQueryChildList and FindQueryDescendants to find the leaf queries under a root,
 * evaluates each leaf's chain up to that root, unions the results and hands them to RunSelection.
 * AddAssetListSelection maps asset IDs to OBJECTIDs on the registered layer and selects those
 * features. Queries are looked up in AssetService.GetQueryInfos(), and many failures show a
 * warning through ServiceModule.ShowMsg before returning null or false.
 */
using CyneTra.Application;
using CyneTra.AssetModule.View;
using CyneTra.Core.Info;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using System;
using ArcGIS.Desktop;
using Newtonsoft.Json.Linq;
using CyneTra.Calculator;
using CyneTra.Editor;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Common;
using System.Threading.Tasks;
using CyneTra.AssetModule.Dpd;
using CyneTra.Core.LCM;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Mapping;
using System.IO.Compression;
using CyneTra.Application.Xml;
using System.Windows;
using System.Xml.Serialization;
using System.Data;
using CyneTra.Core;
using DevExpress.XtraReports;
using CyneTra.Core.Water;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Selects the features on the layer mapped to nAssetType whose ID field value appears in
        /// pAssetIDList, combining them with any current selection according to nComMethod. It
        /// returns false, with no message, as soon as the registration info, mapping, ID field,
        /// layer or layer contents are missing.
        /// </summary>
        public static async Task<bool> AddAssetListSelection(int nAssetType, List<string> pAssetIDList, SelectionCombinationMethod nComMethod = SelectionCombinationMethod.New)
        {
            if (pAssetIDList == null || pAssetIDList.Count < 1) return false;

            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            var pMappingInfo = pAssetReginfo.LayerMappingInfo(nAssetType);
            if (pMappingInfo == null) return false;

            string sIDField = pMappingInfo.IDField;
            if (string.IsNullOrEmpty(sIDField)) return false;

            var pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
            if (pLayer == null) return false;

            // Reads the layer's features as AssetID/OBJECTID pairs taken from the mapped ID field.
            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1) return false;

            // Inner join on AssetID: IDs not found on the layer are dropped, and an ID repeated in
            // the input yields its OBJECTID more than once. Example: layer rows A (OID 5) and B
            // (OID 7) with input [B, C] give [7].
            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.AssetID, id => id, (up, id) => up)
                                                                               .Select(p => p.OBJECTID).ToList();
            // ToList never yields null, but the count check means Select is not called at all when
            // nothing matched.
            if (pObjectIDList == null || pObjectIDList.Count < 1) return false;

            await LayerWrapper.Select(pLayer, pObjectIDList, nComMethod);
            return true;
        }

        /// <summary>
        /// Returns the nested result as a list, giving null rather than an empty list when the
        /// query or its parent chain yields nothing.
        /// </summary>
        public static async Task<List<string>> GetQueryAssetIDList(QueryInfo pQueryInfo)
        {
            if (pQueryInfo == null) return null;

            List<string> pIDList = null;

            var pIDSet = await GetNestedQueryIDSet(pQueryInfo);
            if(pIDSet != null && pIDSet.Count > 0) pIDList = pIDSet.ToList();

            return pIDList;
        }

        /// <summary>
        /// Evaluates a single query and ignores its Parent. A null return covers several cases: an
        /// empty result, a missing source, a DPD asset type other than pipe or manhole, a data
        /// source type with no branch here, or a caught exception. Only some of these show a
        /// message.
        /// </summary>
        public static async Task<HashSet<string>> GetSavedQueryIDSet(QueryInfo pQueryInfo)
        {
            if (pQueryInfo == null) return null;

            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;

            try
            {
                // Editor source: builds a filter from the query and runs it as a search on the
                // registered layer, collecting values of the mapped ID field.
                if (pQueryInfo.DataSourceType == DataSourceType.Editor)
                {
                    string sFilter = "";
                    sFilter = pQueryInfo.GetQueryStatement(true);

                    if (string.IsNullOrEmpty(sFilter))
                    {
                        ServiceModule.ShowMsg(pQueryInfo.Name + ": the query is empty.", MessageCategory.Warning);
                        return null;
                    }
                    var pMappingInfo = pAssetReginfo.LayerMappingInfo(pQueryInfo.AssetType);

                    var pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
                    if (pLayer == null) return null;

                    var pIDList = await LayerWrapper.GetSearchIDList(pLayer, sFilter, pMappingInfo.IDField);
                    if (pIDList == null) return null;

                    return new HashSet<string>(pIDList);
                }
                else if (pQueryInfo.DataSourceType == DataSourceType.DPD)
                {
                    // DPD pipe queries filter the inspection records in memory, either through
                    // their "Conditions" child table or on the inspection rows themselves. Several
                    // inspections of one pipe collapse into a single PipeID in the returned set.
                    if (pQueryInfo.AssetType == (int)WaterAssetType.Pipe)
                    {
                        var pInspections = AssetService.GetInstance().GetPipeInspectionData(true);
                        if (pInspections == null || pInspections.Count < 1)
                        {
                            ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Warning);
                            return null;
                        }

                        if (pQueryInfo.ConditionTable == true)
                            pInspections = pInspections.QueryChildTableList("Conditions", pQueryInfo, true);
                        else
                            pInspections = pInspections.QueryList(pQueryInfo, true, false);
                        if (pInspections == null || pInspections.Count < 1)
                        {
                            ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                            return null;
                        }
                        return new HashSet<string>(pInspections.Select(p => p.PipeID));

                    }
                    // Manhole inspections follow the same path as pipes, but QueryList is called
                    // with the query alone and the returned IDs come from AssetId.
                    if (pQueryInfo.AssetType == (int)WaterAssetType.Manhole)
                    {
                        var pManholeInspections = AssetService.GetInstance().GetManholeInspectionData(true);
                        if (pManholeInspections == null || pManholeInspections.Count < 1)
                        {
                            ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Warning);
                            return null;
                        }

                        if (pQueryInfo.ConditionTable == true)
                            pManholeInspections = pManholeInspections.QueryChildTableList("Conditions", pQueryInfo, true);
                        else
                            pManholeInspections = pManholeInspections.QueryList(pQueryInfo);
                        if (pManholeInspections == null || pManholeInspections.Count < 1)
                        {
                            ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                            return null;
                        }
                        return new HashSet<string>(pManholeInspections.Select(p => p.AssetId));
                    }
                }
                else if (pQueryInfo.DataSourceType == DataSourceType.FaultView)
                {
                    // FaultView source: filters the RUL results in memory and returns their
                    // distinct AssetIds.
                    var pFaultViewPipes = AssetService.GetInstance().GetRULResults();
                    if (pFaultViewPipes == null || pFaultViewPipes.Count < 1)
                    {
                        ServiceModule.ShowMsg("RUL data is empty.", MessageCategory.Warning);
                        return null;
                    }

                    pFaultViewPipes = pFaultViewPipes.QueryList(pQueryInfo);
                    if (pFaultViewPipes == null || pFaultViewPipes.Count < 1)
                    {
                        ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                        return null;
                    }
                    return new HashSet<string>(pFaultViewPipes.Select(p => p.AssetId));
                }
                else if (pQueryInfo.DataSourceType == DataSourceType.RriskView)
                {
                    // Risk source: fetches the risk results for the query's asset type and filters
                    // them in memory.
                    var pRiskResults = AssetService.GetInstance().GetRiskResults(pQueryInfo.AssetType);
                    if (pRiskResults == null || pRiskResults.Count < 1)
                    {
                        ServiceModule.ShowMsg("Risk data is empty.", MessageCategory.Warning);
                        return null;
                    }

                    pRiskResults = pRiskResults.QueryList(pQueryInfo);
                    if (pRiskResults == null || pRiskResults.Count < 1)
                    {
                        ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                        return null;
                    }
                    return new HashSet<string>(pRiskResults.Select(p => p.AssetId));
                }
                else if (pQueryInfo.DataSourceType == DataSourceType.Digital)
                {
                    // Model output is held per time step. The active step is read through the UI
                    // dispatcher and negative values are treated as 0. If the query targets a
                    // different step, output is switched to that step for the evaluation and
                    // switched back afterwards. Example: active step 3 and query step 5 refresh to
                    // 5, evaluate, then refresh back to 3.
                    int nActiveTime = 0;
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { nActiveTime = ModelWrapper.GetActiveTimeStep(); });
                    if (nActiveTime < 0) nActiveTime = 0;
                    bool bResetOutput = false;
                    if (!pQueryInfo.TimeStep.Equals(nActiveTime))
                    {
                        bResetOutput = true;
                        RefreshTimeStepOutput(pQueryInfo.TimeStep);
                    }

                    // The finally block restores the active step on any early return or exception.
                    // On success, the explicit restore clears bResetOutput first, so the finally
                    // block does not refresh a second time.
                    try
                    {
                    if (pAssetReginfo.IsWater())
                    {
                        var pModelInfo = ModelService.GetInstance().ModelInfo;
                        if (pModelInfo == null)
                        {
                            ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                            return null;
                        }

                        Dictionary<string, List<string>> pConnectedIDs = null;
                        // When FieldType is above 0, the query runs on the asset type given by
                        // GetFieldAssetType. Each matching ID is then used as a key into a
                        // dictionary built for the query's AssetType, and the IDs listed under
                        // that key become the result.
                        if (pQueryInfo.FieldType > 0)
                        {
                            pConnectedIDs = pModelInfo.GetConnectedDictionary((WaterAssetType)pQueryInfo.AssetType, pQueryInfo.FieldType, pQueryInfo.ActiveOnly);
                            if (pConnectedIDs == null || pConnectedIDs.Count < 1)
                            {
                                ServiceModule.ShowMsg(pQueryInfo.Name + ": joined table is empty.", MessageCategory.Warning);
                                return null;
                            }
                        }

                        int nFieldFubtype = pAssetReginfo.GetFieldAssetType(pQueryInfo.AssetType, pQueryInfo.FieldType);
                        var pDigitalTwinList = pModelInfo.GetQueryIDList((WaterAssetType)nFieldFubtype, pQueryInfo);
                        if (pDigitalTwinList == null || pDigitalTwinList.Count < 1)
                        {
                            ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                            return null;
                        }

                        // Restores the active time step as soon as the model has been queried,
                        // before the IDs are post-processed.
                        if (bResetOutput) { RefreshTimeStepOutput(nActiveTime); bResetOutput = false; }

                        if (pConnectedIDs != null)
                        {
                            var pResult = new HashSet<string>();

                            // Example: query IDs {J1, J2, J3} with J1→[P1, P2], J2→[P2, ""] and J3
                            // absent give {P1, P2}. Missing keys, null lists and empty IDs are all
                            // skipped.
                            foreach (var sKey in pDigitalTwinList)
                            {
                                if (!pConnectedIDs.ContainsKey(sKey)) continue;
                                if (pConnectedIDs[sKey] == null) continue;

                                foreach (var sID in pConnectedIDs[sKey])
                                {
                                    if (string.IsNullOrEmpty(sID) || pResult.Contains(sID)) continue;
                                    pResult.Add(sID);
                                }
                            }

                            if (pResult == null || pResult.Count < 1)
                            {
                                ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                                return null;
                            }
                            return pResult;
                        }
                        else
                        {
                            // With no joined field, the model's matching IDs are returned directly
                            // as the result set.
                            return pDigitalTwinList;
                        }
                    }
                    else
                    {
                        // The sewer branch repeats the water logic, using SWMMModelInfo and
                        // SewerAssetType in place of ModelInfo and WaterAssetType.
                        var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                        if (pModelInfo == null)
                        {
                            ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                            return null;
                        }

                        Dictionary<string, List<string>> pConnectedIDs = null;
                        if (pQueryInfo.FieldType > 0)
                        {
                            pConnectedIDs = pModelInfo.GetConnectedDictionary((SewerAssetType)pQueryInfo.AssetType, pQueryInfo.FieldType, pQueryInfo.ActiveOnly);
                            if (pConnectedIDs == null || pConnectedIDs.Count < 1)
                            {
                                ServiceModule.ShowMsg(pQueryInfo.Name + ": joined table is empty.", MessageCategory.Warning);
                                return null;
                            }
                        }

                        int nFieldFubtype = pAssetReginfo.GetFieldAssetType(pQueryInfo.AssetType, pQueryInfo.FieldType);
                        var pDigitalTwinList = pModelInfo.GetQueryIDList((SewerAssetType)nFieldFubtype, pQueryInfo);
                        if (pDigitalTwinList == null || pDigitalTwinList.Count < 1)
                        {
                            ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                            return null;
                        }

                        if (bResetOutput) { RefreshTimeStepOutput(nActiveTime); bResetOutput = false; }

                        if (pConnectedIDs != null)
                        {
                            var pResult = new HashSet<string>();

                            foreach (var sKey in pDigitalTwinList)
                            {
                                if (!pConnectedIDs.ContainsKey(sKey)) continue;
                                if (pConnectedIDs[sKey] == null) continue;

                                foreach (var sID in pConnectedIDs[sKey])
                                {
                                    if (string.IsNullOrEmpty(sID) || pResult.Contains(sID)) continue;
                                    pResult.Add(sID);
                                }
                            }

                            if (pResult == null || pResult.Count < 1)
                            {
                                ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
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
                    finally
                    {
                        // Runs only if the step was switched and not yet restored, for example
                        // after an early return on empty data or after an exception.
                        if (bResetOutput) RefreshTimeStepOutput(nActiveTime);
                    }
                }
                else if (pQueryInfo.DataSourceType == DataSourceType.ExtLayer)
                {
                    // External layer source: either runs an attribute query on the named layer and
                    // reads its IDField, or, when SpatialJoin is set, runs a spatial query against
                    // the registered asset layer.
                    if (string.IsNullOrEmpty(pQueryInfo.LayerName))
                    {
                        ServiceModule.ShowMsg("Name of the external layer is empty.", MessageCategory.Warning);
                        return null;
                    }

                    var pExternalLayer = LayerWrapper.GetFeatureLayer(pQueryInfo.LayerName);
                    if (pExternalLayer == null)
                    {
                        ServiceModule.ShowMsg("The external layer is empty.", MessageCategory.Warning);
                        return null;
                    }

                    string sWhereClause = pQueryInfo.GetQueryStatement(true);

                    List<string> pAssetIDList = null;

                    // The attribute path requires both a where clause and an ID field, and reads
                    // the ID values from the external layer itself.
                    if (pQueryInfo.SpatialJoin == false)
                    {
                        if (string.IsNullOrEmpty(sWhereClause))
                        {
                            ServiceModule.ShowMsg("The where clause is empty.", MessageCategory.Warning);
                            return null;
                        }
                        if (string.IsNullOrEmpty(pQueryInfo.IDField))
                        {
                            ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Warning);
                            return null;
                        }

                        pAssetIDList = await LayerWrapper.GetFieldValueList(pExternalLayer, pQueryInfo.IDField, sWhereClause);
                    }
                    else
                    {
                        // The spatial path reads the registered layer's ID field for features
                        // related to the external layer by SpatialRelType within SearchDistance.
                        // The where clause is passed along without an emptiness check in this
                        // path.
                        var pMappingInfo = pAssetReginfo.LayerMappingInfo(pQueryInfo.AssetType);

                        var pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
                        if (pLayer == null) return null;
                     
                        pAssetIDList = await LayerWrapper.GetFieldValueList(pLayer, pMappingInfo.IDField, pExternalLayer, pQueryInfo.SpatialRelType, pQueryInfo.SearchDistance, sWhereClause);
                    }

                    if (pAssetIDList == null || pAssetIDList.Count < 1)
                    {
                        ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                        return null;
                    }
                    return new HashSet<string>(pAssetIDList);
                }
                else if (pQueryInfo.DataSourceType == DataSourceType.ExtTable)
                {
                    // External table source: the where clause, the ID field and the table name are
                    // all checked before the table is looked up.
                    string sWhereClause = pQueryInfo.GetQueryStatement(true);

                    if (string.IsNullOrEmpty(sWhereClause))
                    {
                        ServiceModule.ShowMsg("The where clause is empty.", MessageCategory.Warning);
                        return null;
                    }
                    if (string.IsNullOrEmpty(pQueryInfo.IDField))
                    {
                        ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Warning);
                        return null;
                    }

                    if (string.IsNullOrEmpty(pQueryInfo.LayerName))
                    {
                        ServiceModule.ShowMsg("Name of the external table is empty.", MessageCategory.Warning);
                        return null;
                    }
                    var pExternalTable = LayerWrapper.GetTable(pQueryInfo.LayerName);
                    if (pExternalTable == null)
                    {
                        ServiceModule.ShowMsg("The external table is empty.", MessageCategory.Warning);
                        return null;
                    }

                    var pAssetIDList = await LayerWrapper.GetFieldValueList(pExternalTable, pQueryInfo.IDField, sWhereClause);
                    if (pAssetIDList == null || pAssetIDList.Count < 1)
                    {
                        ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                        return null;
                    }
                    return new HashSet<string>(pAssetIDList);
                }
                else if (pQueryInfo.DataSourceType == DataSourceType.InfoTable)
                {
                    // Info table source: uses the model service's table for the asset type, whose
                    // own GetQueryIDList already returns a set.
                    var pInfoTable = ModelService.GetInstance().GetInfoTable(pQueryInfo.AssetType);
                    if (pInfoTable == null)
                    {
                        ServiceModule.ShowMsg("Information table is empty.", MessageCategory.Warning);
                        return null;
                    }

                    var pAssetIDList = pInfoTable.GetQueryIDList(pQueryInfo);
                    if (pAssetIDList == null || pAssetIDList.Count < 1)
                    {
                        ServiceModule.ShowMsg(pQueryInfo.Name + ": query result is empty.", MessageCategory.Warning);
                        return null;
                    }
                    return pAssetIDList;
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown as a warning and the method falls through to return null.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
            return null;
        }

        /// <summary>
        /// Builds the chain from the topmost ancestor down to pQueryInfo. Parents are matched by
        /// name ignoring case, and the walk stops at a query named sRoot or at a parent name that
        /// is not found. It returns null when pQueryInfo has no Parent. Example: C→B→A gives [A, B,
        /// C], and with sRoot "B" it gives [B, C].
        /// </summary>
        private static List<QueryInfo> GetQueryParentList(QueryInfo pQueryInfo, string sRoot = "")
        {
            if (pQueryInfo == null) return null;
            if (string.IsNullOrEmpty(pQueryInfo.Parent)) return null;
            
            var pQueryInfos = AssetService.GetInstance().GetQueryInfos();
            if(pQueryInfos == null || pQueryInfos.Count < 1) return null;
            
            var pQueryList = new List<QueryInfo>();
            pQueryList.Add(pQueryInfo);
            // If the query is itself the root, the chain holds only that query.
            if (pQueryInfo.Name.ToUpper() == sRoot.ToUpper()) return pQueryList;

            string sParent = pQueryInfo.Parent;

            while (!string.IsNullOrEmpty(sParent))
            {
                // If several queries share a name, only the first match is used.
                var pParent = pQueryInfos.FirstOrDefault(p => p.Name != null && p.Name.ToUpper() == sParent.ToUpper());
                // Cleared here so the loop ends unless a found parent below the root supplies the
                // next name.
                sParent = "";
                if (pParent != null)
                {
                    pQueryList.Insert(0, pParent);
                    if (pParent.Name.ToUpper() != sRoot.ToUpper())
                    {
                        sParent = pParent.Parent;
                    }
                }
            }
            return pQueryList;
        }
        /// <summary>
        /// Returns the intersection of the results of every query from the top of the chain down to
        /// pQueryInfo. Example: A→{1,2,3}, B→{2,3,4} and C→{3,5} give {3} for C. A query with no
        /// Parent, or one that is the root, is evaluated alone.
        /// </summary>
        public static async Task<HashSet<string>> GetNestedQueryIDSet(QueryInfo pQueryInfo, string sRoot = "")
        {
            if (pQueryInfo == null) return null;

            if (string.IsNullOrEmpty(pQueryInfo.Parent) || pQueryInfo.Name == sRoot)
                return await GetSavedQueryIDSet(pQueryInfo);

            var pQueryList = GetQueryParentList(pQueryInfo, sRoot);
            if (pQueryList == null || pQueryList.Count < 1) return null;
            
            var pResult = await GetSavedQueryIDSet(pQueryList[0]);
            // Ancestors are evaluated first, so an empty result at any level stops the walk and
            // the whole chain yields null.
            if (pResult == null || pResult.Count < 1) return null;

            for (int i = 1; i < pQueryList.Count; i++)
            {
                var pIDSet = await GetSavedQueryIDSet(pQueryList[i]);
                if (pIDSet == null || pIDSet.Count < 1) return null;

                // Intersecting step by step keeps only IDs that every query on the chain has
                // matched so far.
                pResult = pResult.Intersect(pIDSet).ToHashSet();
            }
            return pResult;
        }

        /// <summary>
        /// Depth-first walk that adds rootName and every query name whose Parent matches it exactly
        /// (case-sensitive), into the shared descendants set.
        /// </summary>
        private static void FindQueryDescendants(List<QueryInfo> queryInfos, string rootName, HashSet<string> descendants)
        {
            // 添加当前节点
            descendants.Add(rootName);

            // 找出直接子节点
            var children = queryInfos
                .Where(q => q.Parent == rootName)
                .Select(q => q.Name)
                .ToList();

            // 递归添加所有子节点
            foreach (var child in children)
            {
                FindQueryDescendants(queryInfos, child, descendants);
            }
        }

        /// <summary>
        /// Returns the leaf queries in the subtree under pQueryInfo, meaning queries in the branch
        /// that no other query names as its Parent. It returns null when the query has no direct
        /// children. Example: R with children X and Y, and Y with child Z, gives descendants {R, X,
        /// Y, Z}, parents {R, Y}, and leaves [X, Z].
        /// </summary>
        private static List<QueryInfo> GetDeadendQueryChildList(QueryInfo pQueryInfo)
        {
            if (pQueryInfo == null) return null;

            string sName = pQueryInfo.Name;
            if (string.IsNullOrEmpty(sName)) return null;

            var pQueryInfos = AssetService.GetInstance().GetQueryInfos();
            if (pQueryInfos == null || pQueryInfos.Count < 1) return null;

            // This child check ignores case, whereas the descendant walk below compares Parent
            // names exactly.
            var pChildList = pQueryInfos.Where(p => p.Parent != null && p.Parent.ToUpper() == sName.ToUpper()).ToList();
            if (pChildList == null || pChildList.Count < 1) return null;

            var descendants = new HashSet<string>();
            FindQueryDescendants(pQueryInfos, sName, descendants);
            if (descendants.Count < 1) return null;

            // Collects every name in the branch that some query uses as its Parent; those names
            // are not leaves.
            var parentNamesInBranch = new HashSet<string>(
                pQueryInfos.Where(q => q.Parent != null && descendants.Contains(q.Parent))
                           .Select(q => q.Parent)
            );

            // The root itself is in descendants but is excluded, because its children name it as
            // their Parent.
            var pDeadendList = pQueryInfos.Where(q => descendants.Contains(q.Name)
                                                && !parentNamesInBranch.Contains(q.Name)                                                
                                                ).ToList();

            return pDeadendList;
        }

        /// <summary>
        /// Evaluates each leaf's chain only up to this query and unions the results, then selects
        /// them. Example: R→{1,2,3,4}, X→{1,2}, Y→{2,3,4}, Z→{3,9}: R∩X={1,2} and R∩Y∩Z={3}, so
        /// {1,2,3} is selected. With no children, R alone is evaluated.
        /// </summary>
        public static async Task<bool> RunBranchSelection(QueryInfo pQueryInfo, bool bAddAsset = true)
        {
            if (pQueryInfo == null) return false;

            var pDeadendList = GetDeadendQueryChildList(pQueryInfo);

            HashSet<string> pAssetIDList;

            if (pDeadendList == null || pDeadendList.Count < 1)
            {
                pAssetIDList = await GetNestedQueryIDSet(pQueryInfo, pQueryInfo.Name);
            }
            else
            {
                pAssetIDList = new HashSet<string>();

                foreach (var pDeadend in pDeadendList)
                {
                    // Passing the branch root's name stops each chain there, so queries above the
                    // root do not narrow the result.
                    var pIDList = await GetNestedQueryIDSet(pDeadend, pQueryInfo.Name);
                    // Leaves whose chain yields nothing are skipped rather than emptying the
                    // union.
                    if(pIDList != null && pIDList.Count > 0) 
                        pAssetIDList = pAssetIDList.Union(pIDList).ToHashSet();
                }
            }

            // If no path produced any IDs, RunSelection is not called and false is returned.
            if(pAssetIDList == null || pAssetIDList.Count < 1) return false;

            // RunSelection receives the combined IDs, the root query's AssetType, and bAddAsset
            // unchanged.
            return await RunSelection(pAssetIDList, pQueryInfo.AssetType, bAddAsset);
        }
    }
}
