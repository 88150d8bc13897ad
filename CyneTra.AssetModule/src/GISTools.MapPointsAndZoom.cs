/*
 * Converts between ArcGIS MapPoints and the project's Vertix points, and moves or re-projects the
 * active map view for assets. ZoomToAssetSet gets an asset type's layer and ID field from the
 * registration info held by the AssetService singleton. It then reads that layer's features on the
 * queued task and merges the extents of those whose ID is in the set into one envelope to zoom to.
 * ZoomToAsset walks the current network's layer mappings and stops at the first layer that both
 * matches the requested ID type and yields a selected feature. FixMapCoordinateSystem copies the
 * pipe layer's spatial reference onto the active map after the user answers Yes.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Each vertex's X and Y become a MapPoint with no spatial reference; a null list gives an
        /// empty list rather than null.
        /// </summary>
        public static List<MapPoint> GetMapPoints(List<Vertix> pPoits)
        {
            List<MapPoint> poits = new List<MapPoint>();
            if (pPoits != null)
            {
                foreach (Vertix p in pPoits)
                    poits.Add(MapPointBuilderEx.CreateMapPoint(p.X, p.Y, null));
            }
            return poits;
        }

        /// <summary>
        /// Copies only X and Y of each point into a new Vertix, passing 0 as the third argument
        /// whatever the source point holds.
        /// </summary>
        public static List<Vertix> GetVertixPoints(List<MapPoint> pPoits)
        {
            List<Vertix> points = new List<Vertix>();
            foreach (MapPoint p in pPoits)
            {
                points.Add(new Vertix(p.X, p.Y, 0));
            }
            return points;
        }

        /// <summary>
        /// Returns null for null input and for any geometry type other than point, polyline or
        /// polygon, such as a multipoint.
        /// </summary>
        public static List<Vertix>? GetVertixPoints(Geometry pGeo)
        {
            if (pGeo == null)
                return null;

            if (pGeo.GeometryType == GeometryType.Point)
                return GISTools.GetVertixPoints((MapPoint)pGeo);

            if (pGeo.GeometryType == GeometryType.Polyline)
                return GISTools.GetVertixPoints((Polyline)pGeo);

            if (pGeo.GeometryType == GeometryType.Polygon)
                return GISTools.GetVertixPoints((Polygon)pGeo);

            return null;
        }

        /// <summary>
        /// Returns false without touching the map when the set is null or empty, the registration
        /// info is missing or no view is active. Missing configuration, layer or field shows a
        /// critical message and also returns false.
        /// </summary>
        public static async Task<bool> ZoomToAssetSet(int nAssetType, HashSet<string>? pAssetSet)
        {
            if (pAssetSet == null || pAssetSet.Count < 1)
                return false;

            Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            MapView mapView = MapView.Active;
            if (mapView == null)
                return false;

            try
            {

                // The layer name and the ID field are both looked up with the same numeric asset
                // type.
                string sAssetLayer = pRegInfo.GetLayerName(nAssetType);
                string sField = pRegInfo.LayerMappingInfo(nAssetType).IDField;

                if (string.IsNullOrEmpty(sAssetLayer))
                {
                    ServiceModule.ShowMsg("Asset layer is empty.", MessageCategory.Critical);
                    return false;
                }
                if (string.IsNullOrEmpty(sField))
                {
                    ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Critical);
                    return false;
                }

                // The true argument makes the search recurse into group layers; the first feature
                // layer with that name is used.
                FeatureLayer? pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (pAssetLayer == null)
                {
                    ServiceModule.ShowMsg("Could not find the Asset layer.", MessageCategory.Critical);
                    return false;
                }

                // A negative index means the ID field does not exist on the layer.
                int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
                if (nAssetIDFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find Asset ID field '" + sField + "'.", MessageCategory.Critical);
                    return false;
                }

                ArcGIS.Core.Data.RowCursor? pAssetCursor = null;
                // Membership in the set is tested per row below, so every row the cursor returns
                // is read.
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

                double rMinX = 0;
                double rMaxX = 0;
                double rMinY = 0;
                double rMaxY = 0;
                // Stays true until a matching non-empty shape is found, so the zero starting
                // bounds never enter the box. Example: extents X 2..5, Y 1..3 then X 4..9, Y 0..2
                // give a box of X 2..9, Y 0..3.
                bool bFirstAsset = true;

                // Cursor movement, field reads and shape access all run inside the queued task.
                await QueuedTask.Run(async () =>
                {
                    while (pAssetCursor.MoveNext())
                    {
                        ArcGIS.Core.Data.Feature pRow = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;
                        // The ID value is turned into a string before the set lookup; rows with an
                        // empty ID are skipped.
                        string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        //only zoom to assets in the set.
                        if (!pAssetSet.Contains(sAssetID))
                            continue;

                        Geometry pGeo = pRow.GetShape();
                        if (pGeo == null || pGeo.IsEmpty)
                            continue;

                        Envelope pExtent = pGeo.Extent;

                        if (bFirstAsset)
                        {
                            rMinX = pExtent.XMin;
                            rMaxX = pExtent.XMax;
                            rMinY = pExtent.YMin;
                            rMaxY = pExtent.YMax;
                            bFirstAsset = false;
                        }
                        else
                        {
                            if (pExtent.XMin < rMinX)
                                rMinX = pExtent.XMin;

                            if (pExtent.XMax > rMaxX)
                                rMaxX = pExtent.XMax;

                            if (pExtent.YMin < rMinY)
                                rMinY = pExtent.YMin;

                            if (pExtent.YMax > rMaxY)
                                rMaxY = pExtent.YMax;
                        }
                    }

                    // If nothing matched, the view is left as it was, yet the method still returns
                    // true.
                    if (!bFirstAsset)
                    {
                        Envelope pEnp = EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, rMaxY);
                        AssetModule.ZoomTo(pEnp);
                    }

                });
            }
            catch (Exception ex)
            {
                // The exception text is shown, and the method then falls through to return true.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
            }
            return true;
        }
        
        /// <summary>
        /// Zooms to the shape of the one feature whose ID field equals sID; if no feature is found,
        /// nothing happens.
        /// </summary>
        public static async void ZoomToID(FeatureLayer pFeatureLayer, string sIDField, string sID)
        {
            ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, sIDField, sID);
            if (pFeature == null)
                return;

            AssetModule.ZoomToGeometry(pFeature.GetShape());
        }

        public static async void ZoomToAsset(Core.Info.AssetIDType nIDType, string sAssetID, bool bReadAttribute = true, bool bZoom = true)
        {
            Core.Info.AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;

            // Only the mappings of the network the registration info reports, water or sewer, are
            // searched.
            Core.Info.LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;

            foreach (Core.Info.LayerMappingInfo item in layerMappingInfos)
            {
                // The ID type is used as a bit mask, and layers with no ID type are skipped.
                // Example: a layer type of 6 with nIDType 2 gives 6 & 2 = 2 and is tried, while
                // nIDType 1 gives 0 and is skipped.
                int nType = pAssetReginfo.GetIDType(item.assetType);
                if (nType <= 0)
                    continue;

                if ((nType & (int)nIDType) <= 0)
                    continue;

                // The first layer where a feature is selected ends the loop; layers where none is
                // selected are passed over.
                ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID(item.assetType, sAssetID, bZoom, true);
                if (pFeature == null)
                    continue;

                // When asked, the asset's attributes are loaded through DocWinProperty with the
                // matching layer name before returning.
                if (bReadAttribute)
                    await DocWinProperty.Instance.ReadAssetData(item.assetType, sAssetID, pFeature, item.LayerName);
                return;
            }
        }

        public static void FixMapCoordinateSystem()
        {
            if (MapView.Active == null)
                return;

            ArcGIS.Desktop.Mapping.Map pMap = MapView.Active.Map;
            // The pipe layer supplies the target spatial reference, so the method stops with a
            // message when it is absent.
            FeatureLayer? pPipeLayer = AssetModule.GetPipeLayer();

            if (pPipeLayer == null)
            {
                System.Windows.Forms.MessageBox.Show("Could not locate pipe layer.", "Coordinate System");
                return;
            }

            // Both No and Cancel leave the map unchanged.
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Do you want to set the active map’s coordinate system to match AquaTwin’s?", "Coordinate System", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
            if (result != System.Windows.Forms.DialogResult.Yes)
                return;

            try
            {
                // The task is not awaited, so the method returns before the map's spatial
                // reference is set; a null reference leaves the map unchanged.
                QueuedTask.Run(() =>
              {
                  ArcGIS.Core.Geometry.SpatialReference pSpf = pPipeLayer.GetSpatialReference();

                  if (pSpf != null)
                  {
                      pMap.SetSpatialReference(pSpf);
                  }
              });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gives true only for the listed types of the chosen network and false for every other
        /// number.
        /// </summary>
        static bool IsAdditionalHeaderType(bool bIsWater, int nAssetType)
        {
            // The header types of patterns, curves, time series and unit hydrographs; the network
            // decides which enum the number is read against.
            if (bIsWater)
            {
                switch (nAssetType)
                {
                    case (int)CyneTra.Core.Common.WaterAssetType.Pattern:
                    case (int)CyneTra.Core.Common.WaterAssetType.Curve:
                        return true;
                    default: return false;
                };
            }
            else
            {
                // The sewer network also counts TSHeader and UHGroup, which the water branch has
                // no case for.
                switch (nAssetType)
                {
                    case (int)CyneTra.Core.Common.SewerAssetType.Pattern:
                    case (int)CyneTra.Core.Common.SewerAssetType.Curve:
                    case (int)CyneTra.Core.Common.SewerAssetType.TSHeader:
                    case (int)CyneTra.Core.Common.SewerAssetType.UHGroup:
                        return true;
                    default: return false;
                };
            }
        }

    }
}
