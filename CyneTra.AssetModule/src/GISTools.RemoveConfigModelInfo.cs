/*
 * Removes every link element (conduit, pump, orifice, weir or outlet) whose FromNodeId or ToNodeId
 * equals pIDInfo.AssetID, after a model element has been deleted. The five link types go through
 * the same steps in turn. Each matching link's feature is looked up on its layer by the configured
 * ID field and deleted when found. Its entry is then dropped from the ModelService info table, and
 * finally the link is removed from the in-memory list on pModelInfo. pIDInfo and pRegInfo are
 * members of the class, and both must be set before this method runs.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.SWMM;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// 配置模型文件中删除元素后部分信息
        /// </summary>
        /// <param name="pModelInfo"></param>
        private async Task RemoveConfigModelInfo(SWMMModelInfo pModelInfo)
        {
            //conduit
            if (pModelInfo.Conduits != null)
            {
                // Both ends are tested, so a node "J1" selects conduit C1 (J1→J2) and C2 (J3→J1)
                // but not C3 (J2→J3). ToList fixes the set before any deletion, so the loop and
                // Count work on a snapshot.
                var pConduits = pModelInfo.Conduits.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                // When no conduit touches the node, the layer and field lookups are skipped
                // entirely.
                if (pConduits.Count > 0)
                {
                    int nAssetType = (int)SWMMInfo.AssetType.Conduit;
                    // The layer is found by the name that pRegInfo maps to the conduit asset type.
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    // If the layer lookup returns null or no ID field is mapped, nothing is
                    // deleted, and the conduits also stay in pModelInfo.Conduits.
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        foreach (Conduit pTarget in pConduits)
                        {
                            // The feature is matched by the value of the mapped ID field against
                            // the link's AssetId, not by the GIS object ID.
                            Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pTarget.AssetId);
                            if (pFeature != null)
                            {
                                // A link with no feature on the layer is still cleared from the
                                // info table and the model list below.
                                pFeature.Delete();
                            }
                            // Info-table removal runs for every matched link, whether or not a
                            // feature was found.
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pTarget.AssetId);
                        }
                        // This uses the same predicate as the selection above, so exactly the
                        // snapshot's conduits are removed from the model list after their features
                        // are handled.
                        pModelInfo.Conduits.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }
            //Pump
            if (pModelInfo.Pumps != null)
            {
                // Pumps follow the same steps as conduits, using the pump asset type for the layer
                // and info table.
                var pPumps = pModelInfo.Pumps.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                if (pPumps.Count > 0)
                {
                    int nAssetType = (int)SWMMInfo.AssetType.Pump;
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    // As with conduits, a null layer or empty ID field leaves the matching pumps
                    // in pModelInfo.Pumps untouched.
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        foreach (Pump pTarget in pPumps)
                        {
                            Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pTarget.AssetId);
                            if (pFeature != null)
                            {
                                pFeature.Delete();
                            }
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pTarget.AssetId);
                        }
                        // The pumps are pruned from the model only after every matched pump has
                        // been processed.
                        pModelInfo.Pumps.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }
            //orifice
            if (pModelInfo.Orifices != null)
            {
                // Orifices are matched on either end node, just like the other link types.
                var pOrifices = pModelInfo.Orifices.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                if (pOrifices.Count > 0)
                {
                    int nAssetType = (int)SWMMInfo.AssetType.Orifice;
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        foreach (Orifice pTarget in pOrifices)
                        {
                            Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pTarget.AssetId);
                            if (pFeature != null)
                            {
                                pFeature.Delete();
                            }
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pTarget.AssetId);
                        }
                        // This removes the same orifices that were selected into the snapshot
                        // above.
                        pModelInfo.Orifices.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }
            //weir
            if (pModelInfo.Weirs != null)
            {
                // Weirs repeat the pattern, with the weir asset type selecting the layer, ID field
                // and info-table entries.
                var pWeirs = pModelInfo.Weirs.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                if (pWeirs.Count > 0)
                {
                    int nAssetType = (int)SWMMInfo.AssetType.Weir;
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        foreach (Weir pTarget in pWeirs)
                        {
                            Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pTarget.AssetId);
                            if (pFeature != null)
                            {
                                pFeature.Delete();
                            }
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pTarget.AssetId);
                        }
                        // Weirs are removed from the list only in the branch where the layer and
                        // ID field were both found.
                        pModelInfo.Weirs.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }
            //Outlets
            if (pModelInfo.Outlets != null)
            {
                // Outlets are handled last, with the same lookup, delete and prune order.
                var pOutlets = pModelInfo.Outlets.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                if (pOutlets.Count > 0)
                {
                    int nAssetType = (int)SWMMInfo.AssetType.Outlet;
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        foreach (Outlet pTarget in pOutlets)
                        {
                            Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pTarget.AssetId);
                            if (pFeature != null)
                            {
                                pFeature.Delete();
                            }
                            ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pTarget.AssetId);
                        }
                        // After this step no outlet in pModelInfo.Outlets references the node,
                        // provided the outlet layer and ID field were available.
                        pModelInfo.Outlets.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                    }
                }
            }
        }
    }
}
