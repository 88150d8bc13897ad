/*
 * Turns a search geometry on a named, visible feature layer of the active map into an AssetInfo
 * that holds the asset type, the value of the ID field and the feature's shape. With a positive
 * search distance it finds the single closest feature within that distance and reads it on the
 * ArcGIS worker thread. It can also load that feature's attributes, zoom to it and flash it.
 * Otherwise it counts the matching features and passes the selection to SelectElementAsync. It
 * returns null whenever the layer, field, match or cursor is missing.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using TelraTec.Model;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : Prism.Modularity.IModule
    {
        /// <summary>
        /// Callback signature that takes the asset type code and the ID string of a selected asset.
        /// </summary>
        public delegate void AfterAssetSelected(int nAssetType, string sAssetID);

        /// <summary>
        /// sWhereClause filters both the closest-feature lookup and the count. nSpatilRelate
        /// applies to the count and the search in the branch without a search distance.
        /// </summary>
        public async Task<AssetInfo?> GetAssetInfoAsync(int nAssetType, string sLayerName, string sIDField, ArcGIS.Core.Geometry.Geometry pGeo, bool bZoom, bool bFlash,
            bool bReadAttributes, bool bReadID, ArcGIS.Core.Data.SpatialRelationship nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Intersects, double rSrearchDistance = 0.0, string sWhereClause = "")
        {
            if (string.IsNullOrEmpty(sLayerName) || string.IsNullOrEmpty(sIDField))
                return null;

            // FindLayers is called with recursive set to true, so a layer nested inside a group
            // layer is found too; the first feature layer with that name is used.
            FeatureLayer? layer = ArcGIS.Desktop.Mapping.MapView.Active?.Map?.FindLayers(sLayerName, true).OfType<FeatureLayer>().FirstOrDefault();
            if (layer == null)
                return null;

            // A hidden layer is treated as having nothing to select.
            if (!layer.IsVisible) return null;

            if (rSrearchDistance > 0)
            {
                // Find Field By String
                int nFldIndex = await LayerWrapper.FindFieldAsync(layer, sIDField);
                // The ID field must exist before the closest-feature search runs; a negative index
                // means it was not found.
                if (nFldIndex < 0) return null;

                // Find ClosestObjectID of the SearchGeometry
                long _closestObjectID = await LayerWrapper.GetClosestObjectID(pGeo, layer, rSrearchDistance, sWhereClause);
                if (_closestObjectID < 0) return null;

                // The cursor is filtered by the closest object ID, and only its first row is read
                // below.
                RowCursor? pRowCursor = await LayerWrapper.Search(layer, _closestObjectID);
                if (pRowCursor == null)
                    return null;

                Feature? pFeat = null;
                string sValue = "";
                AssetInfo? pAssetInfo = null;
                // Row access and GetShape run inside QueuedTask.Run on the ArcGIS Pro worker
                // thread. If the cursor is empty or the row is not a Feature, the captured locals
                // keep their defaults and null is returned.
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    if (!pRowCursor.MoveNext()) return;
                    pFeat = pRowCursor.Current as Feature;
                    if (pFeat == null) return;
                    // Reading the column by index relies on nFldIndex, which FindFieldAsync
                    // returned for this same layer.
                    sValue = StringHandling.DBObj2Str(pFeat[nFldIndex]);
                    if (bReadAttributes)
                        await DocWinProperty.Instance.ReadAssetData(nAssetType, sValue, pFeat, sLayerName);
                    pAssetInfo = new AssetInfo { AssetType = nAssetType, AssetID = sValue };
                    pAssetInfo.SetGeometry(pFeat.GetShape());
                    if (bZoom) ZoomToGeometry(pFeat.GetShape());
                    if (bFlash) MapView.Active.FlashFeature(layer, pFeat.GetObjectID());
                });
                return pAssetInfo;
            }
            else
            {
                AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
                long nAssetCount = 0;
                CyneTra.Core.Water.WaterModelInfo? pModelInfo = null;
                CyneTra.Core.SWMM.SWMMModelInfo? pSWMMModelInfo = null;

                if (pRegInfo != null)
                {
                    // The count is taken only when asset registration info is loaded. Without it,
                    // the search below goes ahead with no count check, and a count below 1 ends
                    // with null.
                    nAssetCount = await LayerWrapper.GetCount(layer, pGeo, sWhereClause, nSpatilRelate);
                    if (nAssetCount < 1)
                        return null;
                    else
                    {
                        if (pRegInfo.IsWater())
                        {
                            if (nAssetCount > 1)
                            {
                                pModelInfo = ModelService.GetInstance().ModelInfo;
                            }
                        }
                        else
                        {
                            if (nAssetCount > 1)
                            {
                                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                            }
                        }
                    }
                }
                RowCursor? pRowCursor = await LayerWrapper.Search(layer, pGeo, nSpatilRelate);
                if (pRowCursor == null) return null;

                long nAssetIndex = 0;

                // The selection is handed to SelectElementAsync with every argument unchanged; in
                // this branch the search distance is zero or negative.
                AssetInfo? pAssetInfo = await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    return await SelectElementAsync(nAssetType, sLayerName, sIDField, pGeo, bZoom, bFlash, bReadAttributes, bReadID, nSpatilRelate, rSrearchDistance, sWhereClause);
                });
                return pAssetInfo;
            }
        }
    }
}
