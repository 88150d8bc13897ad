/*
 * Removes every link attached to one node from both the GIS map and the in-memory SWMM model. For
 * each link list (conduits, pumps, orifices, weirs, outlets), it collects the links whose
 * FromNodeId or ToNodeId equals pIDInfo.AssetID. It then resolves that kind's feature layer and ID
 * field through pRegInfo using a numeric asset type. Each matching feature is deleted, its
 * attribute-table record is dropped through ModelService, and the links are then removed from the
 * model list. The five blocks run in sequence and share only pModelInfo and the two dynamic
 * inputs.
 */
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.SWMM;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        ///<summary>
        ///检查需要删除的管线设施，并删除GIS记录
        ///</summary>
        internal static async Task DeleteConnectedLinksAsync(SWMMModelInfo pModelInfo, dynamic pIDInfo, dynamic pRegInfo)
        {
            // A null list means the model holds no links of this kind, so the block is skipped
            // rather than treated as an error.
            if (pModelInfo.Conduits != null)
            {
                // 查找与当前设施的FromNodeId或ToNodeId相等的Conduit列表
                var pConduits = pModelInfo.Conduits.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                // With no matching conduits, the layer lookup is never attempted, so an absent
                // layer does not matter when there is nothing to delete.
                if (pConduits.Count > 0)
                {
                    // The same asset type code picks the layer name and ID field from pRegInfo and
                    // addresses the attribute table in RemoveInfoTableELm, so one number must
                    // serve all three calls.
                    int nAssetType = 8;
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    // If either lookup fails, nothing is deleted for conduits: no features, no
                    // attribute records, and the conduits stay in pModelInfo.
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        // The loop walks the ToList snapshot, so the later RemoveAll on the source
                        // list cannot disturb this enumeration.
                        foreach(var item in pConduits)
                        {
                            // The feature is found by matching the layer's ID field against the
                            // link's AssetId. Because of the await, each lookup finishes before
                            // the next link is handled.
                            ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, item.AssetId);
                            // A link with no feature on the map is still removed from the
                            // attribute table and the model list below.
                            if (pFeature != null)
                            {
                                pFeature.Delete();
                            }
                            // 删除赋属表记录
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, item.AssetId);
                        }
                        // RemoveAll repeats the predicate that built the snapshot. This takes
                        // those links out of the model only after their features and records have
                        // been handled.
                        pModelInfo.Conduits.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }

            // Pumps go through the same filter, lookup, delete and remove steps as conduits, under
            // asset type 4.
            if (pModelInfo.Pumps != null)
            {
                var pPumps = pModelInfo.Pumps.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                if (pPumps.Count > 0)
                {
                    int nAssetType = 4;
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    // As with conduits, a missing pump layer or an empty ID field leaves the pumps
                    // on the map, in the attribute table and in the model.
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        foreach (var item in pPumps)
                        {
                            ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, item.AssetId);
                            if (pFeature != null)
                            {
                                pFeature.Delete();
                            }
                            // 删除赋属表记录
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, item.AssetId);
                        }
                        pModelInfo.Pumps.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }

            // Orifices use asset type 5 with the same sequence.
            if (pModelInfo.Orifices != null)
            {
                var pOrifices = pModelInfo.Orifices.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                if (pOrifices.Count > 0)
                {
                    int nAssetType = 5;
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        foreach (var item in pOrifices)
                        {
                            ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, item.AssetId);
                            if (pFeature != null)
                            {
                                pFeature.Delete();
                            }
                            // 删除赋属表记录
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, item.AssetId);
                        }
                        pModelInfo.Orifices.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }

            // Weirs use asset type 6 with the same sequence.
            if (pModelInfo.Weirs != null)
            {
                var pWeirs = pModelInfo.Weirs.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                if (pWeirs.Count > 0)
                {
                    int nAssetType = 6;
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        foreach (var item in pWeirs)
                        {
                            ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, item.AssetId);
                            if (pFeature != null)
                            {
                                pFeature.Delete();
                            }
                            // 删除赋属表记录
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, item.AssetId);
                        }
                        pModelInfo.Weirs.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }
            // Outlets use asset type 7. This is the last kind checked, and the task completes once
            // this block ends.
            if (pModelInfo.Outlets != null)
            {
                var pOutlets = pModelInfo.Outlets.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                if (pOutlets.Count > 0)
                {
                    int nAssetType = 7;
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        foreach (var item in pOutlets)
                        {
                            ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, item.AssetId);
                            if (pFeature != null)
                            {
                                pFeature.Delete();
                            }
                            // 删除赋属表记录
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, item.AssetId);
                        }
                        pModelInfo.Outlets.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }
        }
    }
}
