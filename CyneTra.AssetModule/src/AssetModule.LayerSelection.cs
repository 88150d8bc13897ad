/*
 * Applies ArcGIS Pro map selections to the asset module's feature layers, either from a drawn
 * geometry or from lists of asset IDs. Geometry entry points turn a clicked point into a small
 * buffer, or switch to containment when the application selects by area. They then select on one
 * remembered target layer or on every layer mapped for the current water or sewer registration. ID
 * entry points read each layer's object ID and asset ID pairs, keep the pairs whose asset ID was
 * requested, and select those object IDs, adding with a combination method or removing.
 * SetLayerSelection must run before AddLayerSelection, because the latter reads the static target
 * layer name the former stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Documents;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Internal.Mapping;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping.Events;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using Unity;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        #region 정적링크 처리 - add waters 
        //GDS_AddWaterLink_Static
        public static void SetLayerSelection(string sLayer)
        {
            // Shared static state: AddLayerSelection returns false while this is null or empty,
            // and the name stays in effect until the next call overwrites it.
            m_sTargetSelectionLayer = sLayer;
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddLayerSelection");
        }

        /// <summary>
        /// Works only on the single layer stored by SetLayerSelection. A negative
        /// nOverwriteCombineMethod (default -1) means use the application's current combination
        /// method; a non-negative value is cast to SelectionCombinationMethod and overrides it.
        /// Returns true once the select call has been awaited, whether or not any feature matched.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> AddLayerSelection(Geometry pGeometry = null, bool bAddAsset = true, int nOverwriteCombineMethod = -1)
        {
            if (pGeometry == null) return false;
            if (String.IsNullOrEmpty(m_sTargetSelectionLayer)) return false;

            Geometry pSearchGeo = pGeometry;
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;

            // A bare point would only hit features passing exactly through it, so it is buffered
            // by 3.0 in the units of its spatial reference. Points therefore always use Intersects
            // and never take the Contains branch below.
            if (pGeometry is MapPoint)
            {
                pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3.0);
            }
            else if (SelectionEnvironment.SelectionMethod == SelectionMethod.Area)
            {
                // In area selection mode a drawn shape picks only features lying wholly inside it;
                // in other modes any feature touching the shape qualifies.
                nSpatilRelate = SpatialRelationship.Contains;
            }

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(m_sTargetSelectionLayer);
            if (pLayer == null) return false;
            // A hidden target layer makes the call return false even though the layer exists.
            if (pLayer.IsVisible == false) return false;

            if (bAddAsset)
            {
                if (nOverwriteCombineMethod >= 0)
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", (SelectionCombinationMethod)nOverwriteCombineMethod, nSpatilRelate);
                else
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionEnvironment.CombinationMethod, nSpatilRelate);
            }
            else
            {
                // Removal ignores nOverwriteCombineMethod entirely.
                await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionCombinationMethod.Remove, nSpatilRelate);
            }
            return true;
        }
        #endregion GDS_AddWaterLink_Static

        /// <summary>
        /// 선택관련 함수
        /// </summary>
        /// <param name="pGeometry"></param>
        /// <param name="bAddAsset"></param>
        /// <param name="nOverwriteCombineMethod"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<bool> AddSelection(Geometry pGeometry = null, bool bAddAsset = true, int nOverwriteCombineMethod = -1)
        {
            // Same search rules as AddLayerSelection, applied to every layer in the active mapping
            // set instead of one stored layer. Missing or hidden layers are skipped silently, so
            // true only means the inputs were present, not that anything was selected.
            if (pGeometry == null) return false;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            Geometry pSearchGeo = pGeometry;
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects;

            if (pGeometry is MapPoint)
            {
                // 선택할 때 중심점이 가중이면 3m 버퍼내에서 선택이 이루어 지도록 함.
                pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3.0);
            }
            else if (SelectionEnvironment.SelectionMethod == SelectionMethod.Area)
            {
                nSpatilRelate = SpatialRelationship.Contains;
            }

            // Any registration for which IsWater() is false falls through to the sewer mapping
            // array.
            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;

            foreach (LayerMappingInfo pMappingInfo in layerMappingInfos)
            {
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
                if (pLayer == null)
                {
                    continue;
                }

                if (pLayer.IsVisible == false)
                {
                    continue;
                }

                if (bAddAsset)
                {
                    if (nOverwriteCombineMethod >= 0)
                        await LayerWrapper.Select(pLayer, pSearchGeo, "", (SelectionCombinationMethod)nOverwriteCombineMethod, nSpatilRelate);
                    else
                        await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionEnvironment.CombinationMethod, nSpatilRelate);
                }
                else
                {
                    await LayerWrapper.Select(pLayer, pSearchGeo, "", SelectionCombinationMethod.Remove, nSpatilRelate);
                }
            }
            return true;
        }

        /// <summary>
        /// 선택관련 함수
        /// </summary>
        /// <param name="pSelectionInfo"></param>
        /// <param name="bAddAsset"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<bool> AddSelection(SelectionInfo pSelectionInfo, bool bAddAsset = true)
        {
            // Unlike the geometry overload, this one does not check layer visibility, so hidden
            // layers can still have their selection changed.
            if (pSelectionInfo == null) return false;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;

            foreach (LayerMappingInfo pMappingInfo in layerMappingInfos)
            {
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
                if (pLayer == null)
                {
                    continue;
                }

                // Asset IDs take priority over stored object IDs. For example, if the layer yields
                // pairs (10,"A"), (11,"B"), (12,"A") and the set holds {"A"}, the join keeps 10
                // and 12.
                HashSet<string> pAssetIDList = pSelectionInfo.GetAssetIDs(pMappingInfo.assetType);
                List<long> pObjectIDList = new List<long>();

                if (pAssetIDList != null && pAssetIDList.Count > 0)
                {
                    string sIDField = pMappingInfo.IDField;
                    if (!string.IsNullOrEmpty(sIDField))
                    {
                        List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
                        if (pAssetSelection != null && pAssetSelection.Count > 0)
                            pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
                    }
                }

                // Falls back to the object IDs saved in SelectionInfo when the asset ID path
                // produced nothing: no IDs for this type, no ID field configured, no pairs read,
                // or no match.
                if (pObjectIDList == null || pObjectIDList.Count < 1)
                {
                    pObjectIDList = pSelectionInfo.GetObjectIDs(pMappingInfo.assetType);
                }

                if (pObjectIDList == null || pObjectIDList.Count < 1)
                {
                    continue;
                }
                
                // Adding uses the application's current combination method; there is no override
                // parameter in this overload.
                if (bAddAsset)
                {
                    await LayerWrapper.Select(pLayer, pObjectIDList, SelectionEnvironment.CombinationMethod);
                }
                else
                {
                    await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Remove);
                }
            }
            return true;
        }

        /// <summary>
        /// 선택관련 함수
        /// 통합에서 사용될 수 있는 형태 <- GDS~~~링크
        /// </summary>
        /// <param name="bIsNode"></param>
        /// <param name="pAssetIDList"></param>
        /// <param name="bAddAsset"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<bool> AddAssetListSelection(bool bIsNode, List<string> pAssetIDList, bool bAddAsset = true)
        {
            // With bIsNode true only node asset types are handled, with false only the others; the
            // result of IsNode with its second argument true decides which side a type falls on.
            if (pAssetIDList == null || pAssetIDList.Count < 1) return false;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;

            foreach (LayerMappingInfo pMappingInfo in layerMappingInfos)
            {
                if (pAssetReginfo.IsNode(pMappingInfo.assetType, true) != bIsNode)
                {
                    continue;
                }

                string sIDField = pMappingInfo.IDField;
                if (string.IsNullOrEmpty(sIDField))
                {
                    continue;
                }

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
                if (pLayer == null)
                {
                    continue;
                }

                // Reads the layer's current object ID and asset ID pairs from the configured ID
                // field; an empty result means this layer is skipped.
                List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
                if (pAssetSelection == null || pAssetSelection.Count < 1)
                {
                    continue;
                }

                // Inner join on the asset ID string. Because pAssetIDList is a List, a repeated ID
                // yields its object ID once per repeat. For example, ["A","A"] against pair
                // (10,"A") gives [10,10].
                List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up,id)=>up).Select(p => p.Item1).ToList();
                if (pObjectIDList == null || pObjectIDList.Count < 1)
                {
                    continue;
                }

                if(bAddAsset)
                {
                    await LayerWrapper.Select(pLayer, pObjectIDList, SelectionEnvironment.CombinationMethod);
                }
                else
                {
                    await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Remove);
                }
                
            }
            // Returns true even when every layer was skipped, so callers cannot tell from this
            // value whether a selection changed.
            return true;
        }

        /// <summary>
        /// 선택관련 함수
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="pAssetIDList"></param>
        /// <param name="nComMethod"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<bool> AddAssetListSelection(int nAssetType, List<string> pAssetIDList, SelectionCombinationMethod nComMethod = SelectionCombinationMethod.New)
        {
            // Targets one asset type's layer. The default New replaces that layer's current
            // selection with the matched features. Unlike the multi-layer overloads, any missing
            // step returns false, including when no feature matches.
            if (pAssetIDList == null || pAssetIDList.Count < 1) return false;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            LayerMappingInfo pMappingInfo = pAssetReginfo.LayerMappingInfo(nAssetType);
            if (pMappingInfo == null) return false;

            string sIDField = pMappingInfo.IDField;
            if (string.IsNullOrEmpty(sIDField)) return false;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
            if (pLayer == null) return false;

            List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1) return false;

            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1) return false;

            // Unlike the other overloads, nComMethod is passed through directly, so Remove or any
            // other method can be requested here.
            await LayerWrapper.Select(pLayer, pObjectIDList, nComMethod);
            return true;
        }

        // QueryInfo에 포함된 모든 IDList 얻기
        public static async Task<List<string>> GetQueryAssetIDList(QueryInfo pQueryInfo)
        {
            // Callers get null both for a null query and for a query whose nested IDs come back
            // null or empty, never an empty list.
            if (pQueryInfo == null) return null;

            List<string> pIDList = null;

            // Starts the nested collection with an empty string as the second argument. The result
            // is a set, so an ID gathered from several nested parts appears only once in the
            // returned list.
            HashSet<string> pIDSet = await GetNestedQueryIDSet(pQueryInfo, "");
            if (pIDSet != null && pIDSet.Count > 0) pIDList = pIDSet.ToList();
            return pIDList;
        }
    }
}
