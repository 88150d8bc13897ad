/*
 * Turns asset IDs from saved queries, query sets, query branches and map clicks into feature
 * selections on the ArcGIS Pro layers that the asset registry maps to each asset type. It also
 * reports, counts and saves those selections. Each public method reads the registry from the
 * AssetService singleton and resolves a layer name and ID field through LayerMappingInfo, choosing
 * the water or sewer mapping array by IsWater. The ID-set overload of RunSelection is the shared
 * end point: the single-query path, the branch path and the remove-mode query-set path all collect
 * string IDs and pass them to it, where they are matched to object IDs. Rows and feature shapes
 * are read inside QueuedTask.Run, the thread ArcGIS Pro requires for such reads.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using TelraTec.Model;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Path = System.IO.Path;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Returns the leaf queries of the branch under pQueryInfo, meaning descendants that no
        /// query in the branch names as its parent. It returns null, not an empty list, when the
        /// query has no name, no queries are loaded, it has no direct children, or no descendants
        /// are found; RunBranchSelection then evaluates the root query itself. Example: A is over B
        /// and E, and B is over C and D. If the descendant set is {B, C, D, E}, parentNamesInBranch
        /// is {B} and the result is C, D and E.
        /// </summary>
        private static List<QueryInfo> GetDeadendQueryChildList(QueryInfo pQueryInfo)
        {
            if (pQueryInfo is null) return null;

            string sName = pQueryInfo.Name;
            if (string.IsNullOrEmpty(sName)) return null;

            List<QueryInfo> pQList = AssetService .GetInstance().GetQueryInfos();
            if (pQList is null || pQList.Count < 1) return null;

            // Direct children are matched case-insensitively through ToUpper. This list serves
            // only as an early exit, so the descendant search below runs only when at least one
            // direct child exists.
            List<QueryInfo> pCList = pQList.Where(p => p.Parent is not null && p.Parent.ToUpper() == sName.ToUpper()).ToList();
            if (pCList is null || pCList.Count < 1) return null;

            HashSet<string> descendants = new HashSet<string>();
            // FindQueryDescendants fills the set in place. Its entries are later compared against
            // Name and Parent values with the HashSet default comparer, which is case-sensitive,
            // unlike the ToUpper match above.
            FindQueryDescendants(pQList, sName, descendants);

            if (descendants.Count < 1) return null;

            // Holds the names of branch members that have at least one child whose Parent is
            // inside the branch. Any descendant in this set is an inner node and is left out of
            // the result.
            HashSet<string> parentNamesInBranch = new HashSet<string>(
                pQList
                .Where(q => q.Parent is not null && descendants.Contains(q.Parent))
                .Select(q => q.Parent));

            List<QueryInfo> deadEnds = pQList
                .Where(q => descendants.Contains(q.Name) && !parentNamesInBranch.Contains(q.Name))
                .ToList();

            return deadEnds;
        }

        /// <summary>
        /// Selects the union of the IDs produced by every leaf query of the branch. Each leaf is
        /// evaluated by GetNestedQueryIDSet with the root's name as its second argument; if there
        /// are no leaves, the root query itself is evaluated. It returns false when the query is
        /// null or yields no IDs, and otherwise returns the result of RunSelection.
        /// </summary>
        public static async Task<bool> RunBranchSelection(QueryInfo pQueryInfo, bool bAddAsset = true)
        {
            if (pQueryInfo is null) return false;

            List<QueryInfo> pDeadendList = GetDeadendQueryChildList(pQueryInfo);
            HashSet<string> pAssetIDList = null;
            if (pDeadendList is null || pDeadendList.Count < 1)
            {
                pAssetIDList = await GetNestedQueryIDSet(pQueryInfo, pQueryInfo.Name);
            }
            else
            {
                pAssetIDList = new HashSet<string>();
                foreach (var item in pDeadendList)
                {
                    HashSet<string> pIDList = await GetNestedQueryIDSet(item, pQueryInfo.Name);
                    // Union builds a new set on each pass, so an ID produced by several leaves
                    // appears once. Null or empty leaf results are skipped.
                    if (pIDList is not null && pIDList.Count > 0) pAssetIDList = pAssetIDList.Union(pIDList).ToHashSet();
                }
            }

            if (pAssetIDList is null || pAssetIDList.Count < 1) return false;

            // All leaf IDs are looked up only in the layer of the root's AssetType, whatever asset
            // type each leaf query has.
            return await RunSelection(pAssetIDList, pQueryInfo.AssetType, bAddAsset);
        }

        /// <summary>
        /// Counts how many ID values read from the asset type's layer ID field appear in
        /// pAssetIDList. It returns 0 for a null or empty list, and null when the registry,
        /// mapping, ID field, layer or value list is missing. The count is per value read: if the
        /// value list holds "P1" twice and "P1" is in the set, it adds 2.
        /// </summary>
        public static async Task<int?> GetMapMatchingAssetCount(HashSet<string> pAssetIDList, int nAssetType)
        {
            if (pAssetIDList is null || pAssetIDList.Count == 0) return 0;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return null;

            LayerMappingInfo pMappingInfo = pRegInfo.LayerMappingInfo(nAssetType);
            if (pMappingInfo is null || string.IsNullOrWhiteSpace(pMappingInfo.IDField)) return null;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
            if (pLayer is null) return null;

            List<string> pMapIDs = await LayerWrapper.GetFieldValueList(pLayer, pMappingInfo.IDField);

            return pMapIDs?.Count(pAssetIDList.Contains);
        }

        /// <summary>
        /// Selects the features on the asset type's layer whose ID field value is in pAssetIDList.
        /// It reads every row of the layer once, builds an ID-to-ObjectID map, then filters the map
        /// by the set. It returns false and changes nothing when the input is empty, configuration
        /// is missing, the ID field is not found, the search throws (message shown), or no row
        /// matches (message shown). It returns true after the selection call.
        /// </summary>
        public static async Task<bool> RunSelection(HashSet<string> pAssetIDList, int nAssetType, bool bAddAsset = true)
        {
            if (pAssetIDList is null || pAssetIDList.Count < 1) return false;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null) return false;

            LayerMappingInfo pMappingInfo = pAssetReginfo.LayerMappingInfo(nAssetType);
            if (pMappingInfo is null) return false;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
            if (pLayer is null) return false;

            // The field index lets each row's ID be read by position below; a negative index means
            // the field was not found.
            int nFldIndex = await LayerWrapper.FindFieldAsync(pLayer, pMappingInfo.IDField);
            if (nFldIndex < 0) return false;

            RowCursor pCursor = null;
            try
            {
                // A search exception is shown to the user and turned into a false result instead
                // of propagating.
                pCursor = await LayerWrapper.Search(pLayer);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
                return false;
            }
            if (pCursor is null) return false;

            List<long> pObjectIDs = new List<long>();
            Dictionary<string, long> pAllList = new Dictionary<string, long>();

            // The cursor is read on QueuedTask. The using on pReadCursor disposes the cursor when
            // the lambda ends, and each Row is disposed after its iteration.
            await QueuedTask.Run(() =>
            {
                using RowCursor pReadCursor = pCursor;
                while (pCursor.MoveNext())
                {
                    using Row pRow = pCursor.Current;
                    // Rows whose ID converts to a null or empty string are skipped, so they can
                    // never be selected.
                    string sID = StringHandling.DBObj2Str(pRow[nFldIndex]);
                    if (string.IsNullOrEmpty(sID)) continue;

                    long nObjectID = pRow.GetObjectID();
                    // Because the indexer overwrites, a duplicated ID keeps only the last row's
                    // ObjectID. If two features share "V7", only the one read later is selected.
                    pAllList[sID] = nObjectID;
                }
            });

            // Membership is tested with pAssetIDList's own comparer, against the IDs exactly as
            // DBObj2Str returned them.
            pObjectIDs = pAllList.Where(pair => pAssetIDList.Contains(pair.Key)).Select(pair => pair.Value).ToList();
            if (pObjectIDs.Count == 0)
            {
                ServiceModule.ShowMsg($"No matching features were found in the '{pMappingInfo.LayerName}' layer for the query results. Check the query asset type and layer ID field.");
                return false;
            }

            if (pObjectIDs.Count > 0)
            {
                if (bAddAsset)
                {
                    // Adding uses the current interactive combination method from
                    // SelectionEnvironment, so the result joins or replaces the existing selection
                    // according to that setting. Removing always uses Remove.
                    await LayerWrapper.Select(pLayer, pObjectIDs, SelectionEnvironment.CombinationMethod);
                }
                else
                {
                    await LayerWrapper.Select(pLayer, pObjectIDs, SelectionCombinationMethod.Remove);
                }
            }

            return true;
        }

        /// <summary>
        /// Evaluates the query with the one-argument GetNestedQueryIDSet and selects the IDs on the
        /// layer of its AssetType. It returns false for a null query or an empty result.
        /// </summary>
        public static async Task<bool> RunSelection(QueryInfo pQueryInfo, bool bAddAsset = true)
        {
            if (pQueryInfo is null) return false;

            HashSet<string> pAssetIDList = await GetNestedQueryIDSet(pQueryInfo);
            if (pAssetIDList is null || pAssetIDList.Count < 1) return false;

            return await RunSelection(pAssetIDList, pQueryInfo.AssetType, bAddAsset);
        }

        /// <summary>
        /// Node and link IDs are pooled separately because AddAssetListSelection takes a node or
        /// link flag. Blank or unknown query names are skipped. This returns true even when no
        /// query produced IDs. When bAddAsset is false, each query's IDs are instead removed from
        /// its layer's selection.
        /// </summary>
        public static async Task<bool> RunSelection(QuerySetInfo pQuerySetInfo, bool bAddAsset = true)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // The registry is checked first, so a missing registry returns false before the query
            // set is looked at.
            if (pRegInfo is null) return false;

            if (pQuerySetInfo is null || pQuerySetInfo.Queries is null || pQuerySetInfo.Queries.Count < 1)
                return false;

            HashSet<string> pNodeIDSet = new HashSet<string>();
            HashSet<string> pLinkIDSet = new HashSet<string>();

            foreach (string sQuery in pQuerySetInfo.Queries)
            {
                if (string.IsNullOrEmpty(sQuery)) continue;

                QueryInfo pQuery = AssetService.GetInstance().GetQueryInfo(sQuery);
                if (pQuery is null) continue;

                // Query-set members are evaluated with GetSavedQueryIDSet, not with the nested
                // evaluation used by the single-query overload.
                HashSet<string> pAssetIDSet = await GetSavedQueryIDSet(pQuery);
                if (pAssetIDSet is null || pAssetIDSet.Count < 1) continue;
                // In remove mode each query is applied at once to its own AssetType layer and the
                // result is ignored. A query with no matching features therefore shows a message
                // and the loop goes on.
                if (!bAddAsset)
                {
                    await RunSelection(pAssetIDSet, pQuery.AssetType, false);
                    continue;
                }

                // Any asset type that IsNode does not accept goes into the link pool.
                if (pRegInfo.IsNode(pQuery.AssetType))
                {
                    pNodeIDSet.UnionWith(pAssetIDSet);
                }
                else
                {
                    pLinkIDSet.UnionWith(pAssetIDSet);
                }
            }

            if (pNodeIDSet is not null && pNodeIDSet.Count > 0)
            {
                AddAssetListSelection(true, pNodeIDSet.ToList());
            }

            if (pLinkIDSet is not null && pLinkIDSet.Count > 0)
            {
                AddAssetListSelection(false, pLinkIDSet.ToList());
            }

            return true;
        }

        /// <summary>
        /// Collects the union of IDs from the link queries of a query set, skipping node-type
        /// queries before their IDs are computed. It returns null when the registry is missing or
        /// the set has no queries, but an empty set when queries exist and none yields link IDs, so
        /// callers must check for both.
        /// </summary>
        public static async Task<HashSet<string>> GetQuerySetLinkIDSet(QuerySetInfo pQuerySetInfo)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return null;

            if (pQuerySetInfo is null || pQuerySetInfo.Queries is null || pQuerySetInfo.Queries.Count < 1)
                return null;

            HashSet<string> pLinkIDSet = new HashSet<string>();

            foreach (string sQuery in pQuerySetInfo.Queries)
            {
                if (string.IsNullOrEmpty(sQuery)) continue;

                QueryInfo pQuery = AssetService.GetInstance().GetQueryInfo(sQuery);
                if (pQuery is null) continue;

                if (pRegInfo.IsNode(pQuery.AssetType)) continue;

                HashSet<string> pAssetIDSet = await GetSavedQueryIDSet(pQuery);
                if (pAssetIDSet is null || pAssetIDSet.Count < 1) continue;

                pLinkIDSet.UnionWith(pAssetIDSet);
            }

            return pLinkIDSet;
        }

        /// <summary>
        /// Handles one pick for a live selection request and writes the outcome into
        /// pLiveSelectInfo. ReturnObject, ReturnType, Geometry and Succeeded are set only on
        /// success; each failure returns false and leaves them as they were. Line mode echoes the
        /// given geometry, UDF mode picks from the hydrant or valve layer, Feature mode picks from
        /// TargetLayer and returns the Feature, and any other type searches the mapped asset layers
        /// filtered by AssetIDType.
        /// </summary>
        public static async Task<bool> LiveSelectAsset(LiveSelectInfo pLiveSelectInfo, Geometry pGeometry = null)
        {
            if (pLiveSelectInfo.LiveSelectType == LiveSelectType.Line)
            {
                if (pGeometry is null) return false;

                pLiveSelectInfo.ReturnObject = pGeometry;
                // Line and Feature results use ReturnType 0 because they carry a geometry or a
                // Feature rather than an asset ID with an asset type.
                pLiveSelectInfo.ReturnType = 0;
                pLiveSelectInfo.Geometry = pGeometry;
                pLiveSelectInfo.Succeeded = true;
            }
            else if (pLiveSelectInfo.LiveSelectType == LiveSelectType.UDF)
            {
                AssetIDType nIDType = pLiveSelectInfo.AssetIDType;
                // Attributes are not read, while the ID is read and the feature is flashed.
                AssetInfo pAssetInfo = await SelectUDFAsset(nIDType, pGeometry, false, true, true, "");
                if (pAssetInfo == null) return false;

                if (string.IsNullOrEmpty(pAssetInfo.AssetID)) return false;

                pLiveSelectInfo.ReturnObject = pAssetInfo.AssetID;
                pLiveSelectInfo.ReturnType = pAssetInfo.AssetType;
                pLiveSelectInfo.Geometry = pAssetInfo.GetGeometry();
                pLiveSelectInfo.Succeeded = true;
            }
            else if (pLiveSelectInfo.LiveSelectType == LiveSelectType.Feature)
            {
                if (pLiveSelectInfo.TargetLayer is null) return false;

                // A TargetLayer that is not a FeatureLayer fails here.
                var layer = pLiveSelectInfo.TargetLayer as FeatureLayer;
                if (layer is null) return false;
                Feature pFeature = await LayerWrapper.GetFeature(layer,pGeometry);
                if (pFeature is null) return false;

                long nObjectID = -1;
                Geometry pGeo = null;
                // GetShape is called on QueuedTask because feature access has to run on that
                // thread.
                await QueuedTask.Run(() =>
                {
                    nObjectID = pFeature.GetObjectID();
                    pGeo = pFeature.GetShape();
                });

                pLiveSelectInfo.ReturnObject = pFeature;
                pLiveSelectInfo.ReturnType = 0; 
                pLiveSelectInfo.Geometry = pGeo;
                pLiveSelectInfo.Succeeded =  true;
            }
            else
            {
                AssetIDType nIDType = pLiveSelectInfo.AssetIDType;
                // Attributes are not read; bReadID and bFlash keep their default of true.
                AssetInfo pAssetInfo = await SelectAsset(nIDType, pGeometry, false);
                if (pAssetInfo == null) return false;

                if (string.IsNullOrEmpty(pAssetInfo.AssetID)) return false;

                pLiveSelectInfo.ReturnObject = pAssetInfo.AssetID;
                pLiveSelectInfo.ReturnType = pAssetInfo.AssetType;
                pLiveSelectInfo.Geometry = pAssetInfo.GetGeometry();
                pLiveSelectInfo.Succeeded = true;
            }

            return true;
        }

        /// <summary>
        /// Picks one feature from the hydrant or valve layer configured in the registry's UDF
        /// settings. Any other nIDType leaves the layer name empty and shows the generic datasource
        /// message. The registry's where clause for the chosen type is passed to the search, and
        /// the result's IDType is set to the requested nIDType.
        /// </summary>
        public static async Task<AssetInfo> SelectUDFAsset(AssetIDType nIDType, Geometry pGeometry = null, bool bReadAttribute = true, bool bReadID = true, bool bFlash = true, string sWhereClause = "")
        {
            if (pGeometry is null) return null;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null) return null;

            string sLayerName = "";
            string sIDField = "";
            string sWherClause = "";

            if (nIDType == AssetIDType.Hydrant)
            {
                sLayerName = pAssetReginfo.GetUDFHydrantLayer();
                if (string.IsNullOrEmpty(sLayerName))
                {
                    ServiceModule.ShowMsg("Hydrant datasource is not specified.");
                    return null;
                }

                sIDField = pAssetReginfo.GetUDFHydrantIDField();
                sWherClause = pAssetReginfo.GetUDFHydrantWhereClause();
            }
            else if (nIDType == AssetIDType.Valve)
            {
                sLayerName = pAssetReginfo.GetUDFValveLayer();
                if (string.IsNullOrEmpty(sLayerName))
                {
                    ServiceModule.ShowMsg("Valve datasource is not specified.");
                    return null;
                }

                sIDField = pAssetReginfo.GetUDFValveIDField();
                sWherClause = pAssetReginfo.GetUDFValveWhereClause();
            }
            if (string.IsNullOrEmpty(sLayerName))
            {
                ServiceModule.ShowMsg("UDF datasource is not specified.");
                return null;
            }

            if (string.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("ID field is not specified.");
                return null;
            }

            Geometry pSearchGeo = pGeometry;
            double rBufferDistance = -1;
            // Point clicks get a search buffer of 3 by default, or EditSelectionBuffer when that
            // is positive. Other geometries pass -1.
            if (pGeometry is MapPoint)
            {
                rBufferDistance = 3;
                if (pAssetReginfo.EditSelectionBuffer > 0) rBufferDistance = pAssetReginfo.EditSelectionBuffer;
            }

            // This layer comes from the UDF settings rather than a LayerMappingInfo entry, and
            // asset type 0 is passed along with it.
            AssetInfo pAssetInfo = await SelectElementAsync(0, sLayerName, sIDField, pSearchGeo, false, bFlash, bReadAttribute, bReadID,SpatialRelationship.Intersects,rBufferDistance, sWherClause);
            if (pAssetInfo == null) return null;

            pAssetInfo.IDType = nIDType;

            return pAssetInfo;
        }

        /// <summary>
        /// Tries each mapped layer in array order and returns the first hit, so array order decides
        /// which layer wins when a click touches features on several layers. A layer is searched
        /// only when its ID type flags from GetIDType share a bit with nIDType. It returns null
        /// when no layer yields a feature.
        /// </summary>
        public static async Task<AssetInfo> SelectAsset(AssetIDType nIDType, Geometry pGeometry = null, bool bReadAttribute = true, bool bReadID = true, bool bFlash = true)
        {
            if (pGeometry is null) return null;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null) return null;

            Geometry pSearchGeo = pGeometry;
            double rBufferDistance = -1;
            if (pGeometry is MapPoint)
            {
                rBufferDistance = 3;
                if (pAssetReginfo.EditSelectionBuffer > 0) rBufferDistance = pAssetReginfo.EditSelectionBuffer;
            }

            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (LayerMappingInfo pMappingInfo in layerMappingInfos)
            {
                int nType = pAssetReginfo.GetIDType(pMappingInfo.assetType);
                if (nType <= 0) continue;
                // Bit test example: layer flags 6 with nIDType 2 give 6 & 2 = 2, so the layer is
                // searched; nIDType 1 gives 0, so it is skipped.
                if ((nType & (int)nIDType) <= 0) continue;

                AssetInfo pAssetInfo = await SelectElementAsync(pMappingInfo.assetType, pMappingInfo.LayerName, pMappingInfo.IDField, pSearchGeo, false, bFlash, bReadAttribute, bReadID, SpatialRelationship.Intersects, rBufferDistance);
                if (pAssetInfo == null) continue;

                // IDType is set to the layer's full flags, not to the requested type; in the
                // example above it becomes 6.
                pAssetInfo.IDType = (AssetIDType)nType;
                return pAssetInfo;
            }

            return null;
        }

        /// <summary>
        /// Searches every mapped layer whatever its ID type, reads attributes and ID, can zoom, and
        /// returns the first hit in array order.
        /// </summary>
        public static async Task<AssetInfo> SelectAsset(Geometry pGeometry = null, bool bZoom = false, bool bFlash = true)
        {
            if (pGeometry is null) return null;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null) return null;

            Geometry pSearchGeo = pGeometry;
            var nSpatilRelate = SpatialRelationship.Intersects;
            double rBufferDistance = -1;
            if (pGeometry is MapPoint)
            {
                rBufferDistance = 3;
                if (pAssetReginfo.EditSelectionBuffer > 0) rBufferDistance = pAssetReginfo.EditSelectionBuffer;
            }
            else if(SelectionEnvironment.SelectionMethod == SelectionMethod.Contains)
            {
                  nSpatilRelate = SpatialRelationship.Contains;
            }

            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (LayerMappingInfo pMappingInfo in layerMappingInfos)
            {
                AssetInfo pAssetInfo = await SelectElementAsync(pMappingInfo.assetType, pMappingInfo.LayerName, pMappingInfo.IDField, pSearchGeo, bZoom, bFlash, true, true, nSpatilRelate, rBufferDistance);
                if (pAssetInfo == null) continue;

                return pAssetInfo;
            }

            return null;
        }

        /// <summary>
        /// Returns the ID values of the selected features on the asset type's layer, or null when
        /// the layer or ID field cannot be resolved.
        /// </summary>
        public static async Task<List<string>> GetAssetSelectionFilterAsync(int nAssetType)
        {
            List<string> pSelectionFilter = null;

            FeatureLayer pFeatureLayer = GetAssetLayer(nAssetType);
            string sIDField = AssetService.GetInstance().AssetRegInfo?.LayerMappingInfo(nAssetType)?.IDField;
            if (pFeatureLayer is not null && !string.IsNullOrEmpty(sIDField))
            {
                pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
            }

            return pSelectionFilter;
        }

        /// <summary>
        /// Returns true as soon as one layer whose flags overlap nIDType has a selection, and later
        /// layers are not checked. Layers that are not in the map are skipped.
        /// </summary>
        public static async Task<bool> HasSelectionAsync(AssetIDType nIDType = AssetIDType.All)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null) return false;

            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (LayerMappingInfo pMappingInfo in layerMappingInfos)
            {
                int nType = pAssetReginfo.GetIDType(pMappingInfo.assetType);
                if (nType <= 0) continue;
                if ((nType & (int)nIDType) <= 0) continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
                if (pLayer is null) continue;

                if (await LayerWrapper.HasSelection(pLayer)) return true;
            }

            return false;
        }

        /// <summary>
        /// Sums the selection counts of all layers whose flags overlap nIDType, skipping layers not
        /// in the map. It returns 0 when the registry is missing.
        /// </summary>
        public static async Task<long> GetSelectionCount(AssetIDType nIDType = AssetIDType.All)
        {
            long nCount = 0;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null) return nCount;

            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (LayerMappingInfo pMappingInfo in layerMappingInfos)
            {
                int nType = pAssetReginfo.GetIDType(pMappingInfo.assetType);
                if (nType <= 0) continue;
                if ((nType & (int)nIDType) <= 0) continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
                if (pLayer is null) continue;

                nCount += await LayerWrapper.SelectionCount(pLayer);
            }

            return nCount;
        }

        /// <summary>
        /// Writes the current selection to a JSON file named after sName in a Selection folder
        /// under the asset data path, creating the folders as needed. It returns false with a
        /// message when nothing is selected, and also returns false when the folder is still
        /// missing, the registry is missing or the selection cannot be collected.
        /// </summary>
        public static async Task<bool> SaveSelection(string sName, string sComment, string sTag)
        {
            if (!await HasSelectionAsync())
            {
                ServiceModule.ShowMsg("The selection is empty.");
                return false;
            }

            string sProjectPath = AssetService.GetInstance().GetAssetDataPath(true);
            if (!System.IO.Directory.Exists(sProjectPath))
            {
                System.IO.Directory.CreateDirectory(sProjectPath);
            }

            sProjectPath += "\\Selection";
            if (!System.IO.Directory.Exists(sProjectPath))
            {
                System.IO.Directory.CreateDirectory(sProjectPath);
            }

            if (!System.IO.Directory.Exists(sProjectPath)) return false;

            string sFile = sProjectPath + "\\" + sName + ".json";

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null) return false;

            // This constructor and the overload below both take water or sewer from the same
            // IsWater call.
            SelectionInfo pSelectionInfo = new SelectionInfo(pAssetReginfo.IsWater());
            pSelectionInfo.Comment = sComment;
            pSelectionInfo.Tag = sTag;

            // The selection is collected before anything is written, so a false result leaves no
            // file behind.
            if (!await SaveSelection(pSelectionInfo)) return false;
            pSelectionInfo.SaveData(sFile);

            return true;
        }

        /// <summary>
        /// Stores the GetAssetSelectionList result of each mapped layer in SelectionInfo, keyed by
        /// the layer's index in the mapping array. Layers not in the map, or without an ID field,
        /// are skipped and their slot is not set. It returns true whenever the registry exists.
        /// </summary>
        public static async Task<bool> SaveSelection(SelectionInfo pSelectionInfo)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null) return false;

            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            // The loop bound is inclusive: it reads indexes 0 to 5 for water and 0 to 10 for
            // sewer. The mapping array must therefore hold at least 6 or 11 entries, or indexing
            // throws IndexOutOfRangeException.
            int nLastAssetType = pAssetReginfo.IsWater() ? 5 : 10;

            for (int i = 0; i <= nLastAssetType; i++)
            {
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(layerMappingInfos[i].LayerName);
                if (pLayer is null) continue;

                if (string.IsNullOrEmpty(layerMappingInfos[i].IDField)) continue;

                List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, layerMappingInfos[i].IDField, false);
                pSelectionInfo.SetAssetSelection(i, pAssetSelection);
            }

            return true;
        }

        /// <summary>
        /// Returns true when the water model has a non-empty list for the asset type and sID is not
        /// in it. It returns false for a null model, a null or empty list, or any other asset type.
        /// Example: with Pipes holding "P1" and "P2", sID "P3" gives true and "P1" gives false. The
        /// == comparison is ordinal and case-sensitive.
        /// </summary>
        private static bool SkipAssetReading(WaterModelInfo pModelInfo, string sID, int nAssetType)
        {
            if (pModelInfo is null) return false;

            switch (nAssetType)
            {
                case (int)WaterAssetType.Junction:
                    if (pModelInfo.Junctions is null || pModelInfo.Junctions.Count < 1) return false;
                    return !pModelInfo.Junctions.Any(p => p.AssetId == sID);
                case (int)WaterAssetType.Tank:
                    if (pModelInfo.Tanks is null || pModelInfo.Tanks.Count < 1) return false;
                    return !pModelInfo.Tanks.Any(p => p.AssetId == sID);
                case (int)WaterAssetType.Reservoir:
                    if (pModelInfo.Reservoirs is null || pModelInfo.Reservoirs.Count < 1) return false;
                    return !pModelInfo.Reservoirs.Any(p => p.AssetId == sID);
                case (int)WaterAssetType.Pump:
                    if (pModelInfo.Pumps is null || pModelInfo.Pumps.Count < 1) return false;
                    return !pModelInfo.Pumps.Any(p => p.AssetId == sID);
                case (int)WaterAssetType.Valve:
                    if (pModelInfo.Valves is null || pModelInfo.Valves.Count < 1) return false;
                    return !pModelInfo.Valves.Any(p => p.AssetId == sID);
                case (int)WaterAssetType.Pipe:
                    if (pModelInfo.Pipes is null || pModelInfo.Pipes.Count < 1) return false;
                    return !pModelInfo.Pipes.Any(p => p.AssetId == sID);
            }

            return false;
        }

    }
}
