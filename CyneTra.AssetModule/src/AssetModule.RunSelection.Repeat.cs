/*
 * Turns asset ID sets, saved queries and query sets into map selections on the layers mapped in
 * the asset registry, and picks single assets under a clicked point or drawn shape. The ID path
 * resolves the layer for an asset type and scans its rows on the QueuedTask thread to build an
 * ID-to-ObjectID map. It then adds the matching ObjectIDs to the layer selection or subtracts them
 * from it. The picking methods walk the water or sewer layer mappings, chosen by IsWater, and
 * return the first layer that SelectElementAsync reports a hit on; point geometry is searched with
 * a buffer. Other methods test, count or save the current selection per mapped layer, and two
 * helpers test whether an ID is absent from a water or SWMM model's element list.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor;
using CyneTra.Model;
using Microsoft.Win32;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using Prism.Modularity;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using Unity;
using System.Runtime.CompilerServices;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Selects the features of one asset type whose ID field value is in pAssetIDList. It
        /// returns false for an empty list, a missing registry, layer or ID field, or a failed
        /// search. It returns true otherwise, even when no ID matched and nothing was selected.
        /// </summary>
        public static async Task<bool> RunSelection(HashSet<string> pAssetIDList, int nAssetType, bool bAddAsset = true)
        {
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return false;

            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return false;
            LayerMappingInfo pLayerInfo = pAssetReginfo.LayerMappingInfo(nAssetType);
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pLayerInfo.LayerName);
            if (pLayer == null)
                return false;

            // The field index is used below to read the ID straight from each row, so a negative
            // index means the mapped ID field is not on the layer and nothing can be matched.
            int nFldIndex = await LayerWrapper.FindFieldAsync(pLayer, pLayerInfo.IDField);
            if (nFldIndex < 0)
                return false;

            RowCursor pCursor = null;
            try
            {
                // The search is given only the layer, so the scan below covers whatever rows it
                // returns; an exception is shown to the user as an error and turns into false
                // instead of propagating.
                pCursor = await LayerWrapper.Search(pLayer);
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message,MessageCategory.Error);
                return false;
            }

            if (pCursor == null)
                return false;

            List<long> pObjectIDs = new List<long>();
            // pAllList maps each non-empty ID to its ObjectID; if two rows share an ID, the later
            // row in cursor order overwrites the earlier one, so only that one can be selected.
            Dictionary<string, long> pAllList = new Dictionary<string, long>();
            // Cursor and row access runs inside QueuedTask.Run because ArcGIS Pro geodatabase
            // calls must execute on its worker thread.
            await QueuedTask.Run(() =>
            {
                while (pCursor.MoveNext())
                {
                    Row pRow = pCursor.Current;

                    string sID = StringHandling.DBObj2Str(pRow[nFldIndex]);
                    // Rows with a null or empty ID are skipped, so they can never be selected by
                    // ID.
                    if (string.IsNullOrEmpty(sID)) continue;
                    long nObjectID = pRow.GetObjectID();
                    pAllList[sID] = nObjectID;
                }
            });

            // IDs with no row in the layer are dropped without notice. Example: list {A, B, Z}
            // against layer rows A→11, B→12, C→13 gives ObjectIDs [11, 12].
            pObjectIDs = pAllList.Where(pair => pAssetIDList.Contains(pair.Key)).Select(pair => pair.Value).ToList();
            if (pObjectIDs.Count > 0)
            {
                // Adding uses the combination method currently set in SelectionEnvironment, so the
                // result depends on that setting, for example New replaces the existing selection;
                // removal always uses Subtract.
                if (bAddAsset)
                {
                    await LayerWrapper.Select(pLayer, pObjectIDs, SelectionEnvironment.CombinationMethod);
                }
                else
                {
                    await LayerWrapper.Select(pLayer, pObjectIDs, SelectionCombinationMethod.Subtract);
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the query to an ID set through GetNestedQueryIDSet and selects those IDs on the
        /// query's asset-type layer. It returns false for a null query or an empty ID set, and
        /// otherwise returns what the ID-set overload returns.
        /// </summary>
        public static async Task<bool> RunSelection(QueryInfo pQueryInfo, bool bAddAsset=true)
        {
            if (pQueryInfo == null)
                return false;
            HashSet<string> pAssetIDList = await GetNestedQueryIDSet(pQueryInfo);
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return false;

          return   await AssetModule.RunSelection(pAssetIDList, pQueryInfo.AssetType,bAddAsset);
        }

        /// <summary>
        /// The IDs of every query in the set are pooled into node IDs and link IDs by asset type,
        /// then each pool is added as a single selection. When bAddAsset is false, each query's IDs
        /// are instead removed from its layer's selection. The add calls are not awaited, so true is
        /// returned before they finish. It returns true even when no query produced IDs.
        /// </summary>
        public static async Task<bool> RunSelection(QuerySetInfo pQuerySetInfo, bool bAddAsset = true)
        {
            // The registry is needed before the loop so that each query's asset type can be
            // classed as node or link with IsNode.
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            if (pQuerySetInfo == null || pQuerySetInfo.Queries == null || pQuerySetInfo.Queries.Count < 1)
                return false;

            HashSet<string> pNodeIDSet = new HashSet<string>();
            HashSet<string> pLinkIDSet = new HashSet<string>();

            // Blank query IDs, unknown queries and queries whose saved ID set is empty are skipped
            // without stopping the loop.
            foreach (string sQueryID in pQuerySetInfo.Queries)
            {
                if (string.IsNullOrEmpty(sQueryID)) continue;
                QueryInfo pQuery = CyneTra.Application.AssetService.GetInstance().GetQueryInfo(sQueryID);
                if (pQuery == null)
                    continue;
                // IDs come from GetSavedQueryIDSet here, not from GetNestedQueryIDSet, which the
                // single-query overload uses.
                HashSet<string> pAssetIDSet = await AssetModule.GetSavedQueryIDSet(pQuery);
                if (pAssetIDSet == null || pAssetIDSet.Count < 1)
                    continue;
                if (!bAddAsset)
                {
                    // In remove mode each query is subtracted right away on its own asset-type
                    // layer, so both pools stay empty and the add step after the loop does
                    // nothing.
                    await AssetModule.RunSelection(pAssetIDSet, pQuery.AssetType, false);
                    continue;
                }
                // Pooling keeps only the node-or-link split; the exact asset type of each query is
                // not passed on, and AddAssetListSelection gets just a node flag and the IDs.
                if (pRegInfo.IsNode(pQuery.AssetType))
                {
                    pNodeIDSet.UnionWith(pAssetIDSet);
                }
                else
                {
                    pLinkIDSet.UnionWith(pAssetIDSet);
                }
            }

            if (pNodeIDSet != null && pNodeIDSet.Count > 0)
            {
                // The first argument is true for the node pool and false for the link pool.
                AddAssetListSelection(true, pNodeIDSet.ToList());
            }

            if (pLinkIDSet != null && pLinkIDSet.Count > 0)
            {
                AddAssetListSelection(false, pLinkIDSet.ToList());
            }

            return true;
        }

        /// <summary>
        /// Collects the union of saved-query IDs over the link-type queries in a set; node queries
        /// are skipped before their IDs are fetched. It returns null when the registry or the query
        /// list is missing or empty, and an empty set when no link query yields IDs, so callers see
        /// both outcomes.
        /// </summary>
        public static async Task<HashSet<string>> GetQuerySetLinkIDSet(QuerySetInfo pQuerySetInfo)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            if (pQuerySetInfo == null || pQuerySetInfo.Queries == null || pQuerySetInfo.Queries.Count < 1)
                return null;


            HashSet<string> pLinkIDSet = new HashSet<string>();

            foreach (string sQueryID in pQuerySetInfo.Queries)
            {
                if (string.IsNullOrEmpty(sQueryID)) continue;
                QueryInfo pQuery = CyneTra.Application.AssetService.GetInstance().GetQueryInfo(sQueryID);
                if (pQuery == null)
                    continue;
                if (pRegInfo.IsNode(pQuery.AssetType))
                {
                    continue;
                }
                HashSet<string> pAssetIDSet = await AssetModule.GetSavedQueryIDSet(pQuery);
                if (pAssetIDSet == null || pAssetIDSet.Count < 1)
                    continue;
                    pLinkIDSet.UnionWith(pAssetIDSet);
            }

            return pLinkIDSet;
        }

        /// <summary>
        /// Fills pLiveSelectInfo from a pick according to its LiveSelectType and returns whether a
        /// result was stored; every false return happens before any field is written. Extent stores
        /// the geometry itself, UDF and the final branch store an asset ID and type, and
        /// TargetLayer stores the picked feature.
        /// </summary>
        public static async Task<bool> LiveSelectAsset(LiveSelectInfo pLiveSelectInfo, ArcGIS.Core.Geometry.Geometry pGeometry=null)
        {
            if (pLiveSelectInfo.LiveSelectType == LiveSelectType.Extent)
            {
                if (pGeometry == null) return false;
                pLiveSelectInfo.ReturnObject = pGeometry;
                // ReturnType is set to 0 here and in the target-layer branch, where no asset type
                // is read.
                pLiveSelectInfo.ReturnType = 0;
                pLiveSelectInfo.Geometry = pGeometry;
                pLiveSelectInfo.Succeeded = true;
            }
            else if(pLiveSelectInfo.LiveSelectType == LiveSelectType.UDF)
            {
                AssetIDType nIDType = pLiveSelectInfo.AssetIDType;
                // Passes false for attribute reading, and true for reading the ID and for flashing
                // the hit.
                var pAssetInfo = await AssetModule.SelectUDFAsset(nIDType, pGeometry, false, true, true);
                if (pAssetInfo == null) return false;
                if (string.IsNullOrEmpty(pAssetInfo.AssetID)) return false;
                pLiveSelectInfo.ReturnObject = pAssetInfo.AssetID;
                pLiveSelectInfo.ReturnType = pAssetInfo.AssetType;
                pLiveSelectInfo.Geometry = pAssetInfo.GetGeometry();
                pLiveSelectInfo.Succeeded = true;
            }
            else if (pLiveSelectInfo.LiveSelectType == LiveSelectType.TargetLayer)
            {
                if (pLiveSelectInfo.TargetLayer == null) return false;
                // Only feature layers can be searched with GetFeature; any other layer type ends
                // the pick with false.
                if (!(pLiveSelectInfo.TargetLayer is FeatureLayer)) return false;
                FeatureLayer pFtrLayer = (FeatureLayer)pLiveSelectInfo.TargetLayer;

                var pFeature = await LayerWrapper.GetFeature(pFtrLayer, pGeometry, 0);
                if (pFeature == null) return false;
                long nObjectID = -1;
                ArcGIS.Core.Geometry.Geometry pGeo=null;
                // The ObjectID and shape are read inside QueuedTask.Run because Feature access
                // must run on the ArcGIS Pro worker thread.
                await QueuedTask.Run(() =>
                {
                    nObjectID = pFeature.GetObjectID();
                    pGeo = pFeature.GetShape();
                });
                    // In this branch ReturnObject holds the feature object itself rather than an
                    // ID string.
                    pLiveSelectInfo.ReturnObject = pFeature;
                pLiveSelectInfo.ReturnType = 0;
                pLiveSelectInfo.Geometry = pGeo;
                pLiveSelectInfo.Succeeded = true;
            }
            else
            {
                // Every other LiveSelectType falls through to SelectAsset, which searches the
                // registered asset layers whose ID type overlaps nIDType.
                AssetIDType nIDType = pLiveSelectInfo.AssetIDType;
                var pAssetInfo = await AssetModule.SelectAsset(nIDType, pGeometry, false, true, true);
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
        /// Picks one feature under pGeometry from the hydrant or valve UDF layer configured in the
        /// registry. The layer name, ID field and where clause sent to the search are all read from
        /// the registry for that type. It returns null with an error message when the layer or ID
        /// field is not configured, and null without a message when nothing is hit.
        /// </summary>
        public static async Task<AssetInfo> SelectUDFAsset(AssetIDType nIDType, ArcGIS.Core.Geometry.Geometry pGeometry = null, bool bReadAttribute = true, bool bReadID = true, bool bFlash = true, string sWhereClause = "")
        {
            if (pGeometry == null) return null;
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return null;

            string sLayerName = "";
            string sIDField = "";
            string sWherClause = "";
            if (nIDType == AssetIDType.UDFHydrant)
            {
                sLayerName = pAssetReginfo.GetUDFHydrantLayer();
                if (string.IsNullOrEmpty(sLayerName))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Hydrant datasource is not specified.", MessageCategory.Error);
                    return null;
                }
                sIDField = pAssetReginfo.GetUDFHydrantIDField();
                sWherClause = pAssetReginfo.GetUDFHydrantWhereClause();
            }
            else if (nIDType == AssetIDType.UDFValve)
            {
                sLayerName = pAssetReginfo.GetUDFValveLayer();
                if (string.IsNullOrEmpty(sLayerName))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Valve datasource is not specified.", MessageCategory.Error);
                    return null;
                }
                sIDField = pAssetReginfo.GetUDFValveIDField();
                sWherClause = pAssetReginfo.GetUDFValveWhereClause();
            }
            // Reached with an empty name only when nIDType is neither hydrant nor valve, because
            // those two branches already return on an empty layer name.
            if(string.IsNullOrEmpty(sLayerName))
            {
                CyneTra.Application.ServiceModule.ShowMsg("UDF datasource is not specified.", MessageCategory.Error);
                return null;
            }

            if (string.IsNullOrEmpty(sIDField))
            {
                CyneTra.Application.ServiceModule.ShowMsg("ID field is not specified.", MessageCategory.Error);
                return null;
            }

            ArcGIS.Core.Geometry.Geometry pSearchGeo = pGeometry;
            double rBufferDistance = -1;
            // Point picks use a buffer of 3, or EditSelectionBuffer when that is positive; other
            // geometries pass -1. Example: EditSelectionBuffer 0 gives 3, 5 gives 5.
            if (pGeometry is MapPoint)
            {
                rBufferDistance = 3;
                if(pAssetReginfo.EditSelectionBuffer>0) rBufferDistance = pAssetReginfo.EditSelectionBuffer;
            }

            // Asset type 0 is passed with no zoom and an Intersects test; the IDType of the result
            // is then set to the requested nIDType.
            AssetInfo pAssetInfo = await AssetModule.SelectElementAsync(0, sLayerName, sIDField, pSearchGeo, false, bFlash, bReadAttribute, bReadID, SpatialRelationship.Intersects, rBufferDistance, sWherClause);
            if (pAssetInfo == null)
                return null;
            pAssetInfo.IDType = nIDType;

            return pAssetInfo;
        }

        /// <summary>
        /// Returns the first hit, in registry mapping order, among layers whose ID-type bits
        /// overlap nIDType. Example: a layer whose GetIDType is 6 is searched for a request of 2 (6
        /// &amp; 2 = 2) but not for 1 (6 &amp; 1 = 0). Layers with a type of 0 or less are never
        /// searched, and null means no searched layer had a hit.
        /// </summary>
        public static async Task<AssetInfo> SelectAsset(AssetIDType nIDType, ArcGIS.Core.Geometry.Geometry pGeometry = null, bool bReadAttribute = true, bool bReadID = true, bool bFlash = true)
        {
            if (pGeometry == null) return null;
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return null;

            ArcGIS.Core.Geometry.Geometry pSearchGeo = pGeometry;
            double rBufferDistance = -1;
            if (pGeometry is MapPoint)
            {
                rBufferDistance = 3;
                if(pAssetReginfo.EditSelectionBuffer>0) rBufferDistance = pAssetReginfo.EditSelectionBuffer;
            }

            LayerMappingInfo[] pLayerMapInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (LayerMappingInfo pLayerInfo in pLayerMapInfos)
            {
                int nType = pAssetReginfo.GetIDType(pLayerInfo.assetType);
                if (nType <= 0)
                    continue;
                if ((nType & (int)nIDType) <= 0)
                    continue;

                AssetInfo pAssetInfo = await AssetModule.SelectElementAsync(pLayerInfo.assetType, pLayerInfo.LayerName, pLayerInfo.IDField, pSearchGeo, false, bFlash, bReadAttribute, bReadID, SpatialRelationship.Intersects, rBufferDistance);
                if (pAssetInfo == null)
                    continue;
                // IDType receives the layer's full ID-type value, which can carry more bits than
                // the requested nIDType.
                pAssetInfo.IDType = (AssetIDType)nType;
                return pAssetInfo;
            }
            return null;
        }

        /// <summary>
        /// Unlike the typed overload, every mapped layer is searched in order, reading attributes
        /// and ID, and the first hit is returned; null when nothing is hit.
        /// </summary>
        public static async Task<AssetInfo> SelectAsset(ArcGIS.Core.Geometry.Geometry pGeometry = null, bool bZoom = false, bool bFlash = true)
        {
            if (pGeometry == null) return null;
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return null;

            ArcGIS.Core.Geometry.Geometry pSearchGeo = pGeometry;
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;
            double rBufferDistance = -1;

            if (pGeometry is MapPoint)
            {
                rBufferDistance = 3;
                if(pAssetReginfo.EditSelectionBuffer>0) rBufferDistance = pAssetReginfo.EditSelectionBuffer;
            }
            else if (SelectionEnvironment.SelectionMethod == SelectionMethod.Contained)
            {
                // Only non-point geometries follow the ArcGIS Contained selection method; points
                // always use Intersects with a buffer.
                nSpatilRelate = SpatialRelationship.Contains;
            }

            LayerMappingInfo[] pLayerMapInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (LayerMappingInfo pLayerInfo in pLayerMapInfos)
            {
                AssetInfo pAssetInfo =await AssetModule.SelectElementAsync(pLayerInfo.assetType, pLayerInfo.LayerName, pLayerInfo.IDField, pSearchGeo, bZoom, bFlash, true, true, nSpatilRelate, rBufferDistance);
                if (pAssetInfo == null)
                    continue;
                return pAssetInfo;
            }
            return null;
        }

        /// <summary>
        /// Returns the IDs of selected features on the asset type's layer, read from its mapped ID
        /// field, or null when the layer is not found or the field name is empty.
        /// </summary>
        public static async Task<List<string>> GetAssetSelectionFilterAsync(int nAssetType)
        {
            List<string> pSelectionFilter = null;

            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nAssetType);
            string sIDField = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).IDField;
            if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
            {
                pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
            }
            return pSelectionFilter;

        }

        /// <summary>
        /// Checks the layers whose ID-type bits overlap nIDType and returns true at the first one
        /// with any selected feature; layers not found in the map are skipped.
        /// </summary>
        public static async Task<bool> HasSelectionAsync(AssetIDType nIDType = AssetIDType.All)
        {
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return false;
            LayerMappingInfo[] pLayerMapInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (LayerMappingInfo pLayerInfo in pLayerMapInfos)
            {
                int nType = pAssetReginfo.GetIDType(pLayerInfo.assetType);
                if (nType <= 0)
                    continue;
                if ((nType & (int)nIDType) <= 0)
                    continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pLayerInfo.LayerName);
                if (pLayer == null)
                {
                    continue;
                }
                if (await LayerWrapper.HasSelection(pLayer))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sums selection counts over the same layer filter as HasSelectionAsync; layers not found
        /// add nothing, and 0 is returned when the registry is missing.
        /// </summary>
        public static async Task<long> GetSelectionCount(AssetIDType nIDType = AssetIDType.All)
        {
            long nCount = 0;
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return nCount;
            LayerMappingInfo[] pLayerMapInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            foreach (LayerMappingInfo pLayerInfo in pLayerMapInfos)
            {
                int nType = pAssetReginfo.GetIDType(pLayerInfo.assetType);
                if (nType <= 0)
                    continue;
                if ((nType & (int)nIDType) <= 0)
                    continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pLayerInfo.LayerName);
                if (pLayer == null)
                {
                    continue;
                }
                nCount += await LayerWrapper.SelectionCount(pLayer);
            }
            return nCount;
        }

        /// <summary>
        /// Writes the current asset selection to a Selection folder under the asset data path as
        /// sName plus .json, creating the folders as needed. sName is joined into the path as
        /// given. It fails with a message when no asset layer has a selection.
        /// </summary>
        public static async Task<bool> SaveSelection(string sName,string sComment,string sTag)
        {
            if (!(await AssetModule.HasSelectionAsync()))
            {
                CyneTra.Application.ServiceModule.ShowMsg("The selection is empty.", MessageCategory.Error);
                return false;
            }

            string sProjectPath = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(true);

            if (!Directory.Exists(sProjectPath))
            {
                Directory.CreateDirectory(sProjectPath);
            }

            sProjectPath += "\\Selection";
            if (!Directory.Exists(sProjectPath))
            {
                Directory.CreateDirectory(sProjectPath);
            }
            if (!Directory.Exists(sProjectPath))
                return false;
            string sFile = sProjectPath + "\\" + sName + ".json";

            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return false;
            // The IsWater flag given to SelectionInfo matches the water or sewer mapping array
            // that the overload below reads.
            SelectionInfo pSelectionInfo = new SelectionInfo(pAssetReginfo.IsWater());
            pSelectionInfo.Comment = sComment;
            pSelectionInfo.Tag = sTag;
            if (!(await AssetModule.SaveSelection(pSelectionInfo)))
                return false;
            // The file is written only after every layer's selection has been gathered into
            // pSelectionInfo.
            pSelectionInfo.SaveData(sFile);
            return true;
        }

        /// <summary>
        /// Stores the selected asset IDs of each mapped layer in pSelectionInfo by mapping index.
        /// Water covers indexes 0 to 5 and sewer 0 to 10 inclusive, so the mapping array needs at
        /// least 6 or 11 entries. Layers not found or with no ID field leave their slot unset, and
        /// the result is true whenever the registry is loaded.
        /// </summary>
        public static async Task<bool> SaveSelection(SelectionInfo pSelectionInfo)
        {
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return false;
            LayerMappingInfo[] pLayerMapInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            int nLastAssetType = pAssetReginfo.IsWater() ? 5 : 10;
            for (int i = 0; i <= nLastAssetType; i++)
            {
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pLayerMapInfos[i].LayerName);
                if (pLayer == null)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(pLayerMapInfos[i].IDField))
                    continue;
                var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, pLayerMapInfos[i].IDField, false);
                // The loop index i serves as both the mapping index and the slot number passed to
                // SetAssetSelection.
                pSelectionInfo.SetAssetSelection(i, pAssetSelection);
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the model's list for nAssetType is non-empty and has no element
        /// whose AssetId equals sID. A null model, a null or empty list, or a type outside 0 to 5
        /// gives false. Example: type 0 with Junctions {J1, J2} and sID J3 gives true; with an
        /// empty Junctions list it gives false. Matching uses ordinal string equality, so IDs that
        /// differ only in case count as absent.
        /// </summary>
        private static bool SkipAssetReading(WaterModelInfo pModelInfo, string sID, int nAssetType)
        {
            if (pModelInfo == null) return false;
            switch (nAssetType)
            {
                case 0:
                    if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return false;
                    return !pModelInfo.Junctions.Any(p => p.AssetId == sID);
                case 1:
                    if (pModelInfo.Tanks == null || pModelInfo.Tanks.Count < 1) return false;
                    return !pModelInfo.Tanks.Any(p => p.AssetId == sID);
                case 2:
                    if (pModelInfo.Reservoirs == null || pModelInfo.Reservoirs.Count < 1) return false;
                    return !pModelInfo.Reservoirs.Any(p => p.AssetId == sID);
                case 3:
                    if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1) return false;
                    return !pModelInfo.Pumps.Any(p => p.AssetId == sID);
                case 4:
                    if (pModelInfo.Valves == null || pModelInfo.Valves.Count < 1) return false;
                    return !pModelInfo.Valves.Any(p => p.AssetId == sID);
                case 5:
                    if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return false;
                    return !pModelInfo.Pipes.Any(p => p.AssetId == sID);
            }

            return false;
        }

        /// <summary>
        /// Same rule as the water overload, over the SWMM lists: types 0 to 3 map to junctions,
        /// outfalls, dividers and storages, 4 to 7 to pumps, orifices, weirs and outlets, and 8 to
        /// conduits. Any other type value, or a null or empty list, gives false.
        /// </summary>
        private static bool SkipAssetReading(SWMMModelInfo pModelInfo, string sID, int nAssetType)
        {
            if (pModelInfo == null) return false;
            switch (nAssetType)
            {
                case 0:
                    if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return false;
                    return !pModelInfo.Junctions.Any(p => p.AssetId == sID);
                case 1:
                    if (pModelInfo.Outfalls == null || pModelInfo.Outfalls.Count < 1) return false;
                    return !pModelInfo.Outfalls.Any(p => p.AssetId == sID);
                case 2:
                    if (pModelInfo.Dividers == null || pModelInfo.Dividers.Count < 1) return false;
                    return !pModelInfo.Dividers.Any(p => p.AssetId == sID);
                case 3:
                    if (pModelInfo.Storages == null || pModelInfo.Storages.Count < 1) return false;
                    return !pModelInfo.Storages.Any(p => p.AssetId == sID);
                case 8:
                    if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return false;
                    return !pModelInfo.Conduits.Any(p => p.AssetId == sID);
                case 4:
                    if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1) return false;
                    return !pModelInfo.Pumps.Any(p => p.AssetId == sID);
                case 5:
                    if (pModelInfo.Orifices == null || pModelInfo.Orifices.Count < 1) return false;
                    return !pModelInfo.Orifices.Any(p => p.AssetId == sID);
                case 6:
                    if (pModelInfo.Weirs == null || pModelInfo.Weirs.Count < 1) return false;
                    return !pModelInfo.Weirs.Any(p => p.AssetId == sID);
                case 7:
                    if (pModelInfo.Outlets == null || pModelInfo.Outlets.Count < 1) return false;
                    return !pModelInfo.Outlets.Any(p => p.AssetId == sID);
            }
            return false;
        }
    }
}
