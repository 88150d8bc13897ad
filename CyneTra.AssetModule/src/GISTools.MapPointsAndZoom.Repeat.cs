/*
 * Reconnects a link asset to new end nodes and keeps its drawn line and its model object in step.
 * SwitchNode reads the node coordinates from the water or SWMM model, snaps the feature's line
 * ends to them, copies the snapped vertices (and, for pipes and conduits, the length) and the node
 * ids onto the asset object, then stores the new shape. The remaining helpers write a geometry and
 * its end-node fields to a feature, convert between MapPoint and Vertix lists, zoom to one asset
 * or a set of assets, turn the active map into a global scene and align the map's spatial
 * reference with the pipe layer. All feature reads and writes run inside QueuedTask.Run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Editing;

using CyneTra.Core.Info;
using CyneTra.Core.Util;
using VB = Microsoft.VisualBasic;
using CyneTra.AssetModule.Asset;
using CyneTra.Core.Water;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        #region Switch node

        /// <summary>
        /// Moves one or both ends of the link feature whose ID field equals sLinkID onto the nodes
        /// sFromID and sToID, and updates pAsset to match. An empty or null id leaves that end
        /// where it is. It returns false only when pAsset, the registration info or the model info
        /// is missing; every other outcome, stored or not, ends in true.
        /// </summary>
        public static async Task<bool> SwitchNode(object pAsset, int nAssetType, string sLinkID, string sFromID, string sToID)
        {
            if (pAsset == null) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            // The water and sewer paths run the same steps; they differ in which model supplies
            // the node coordinates and which link classes are accepted.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return false;

                // The coordinates start at zero and FindNode fills them through ref. Only the ids
                // that were given are looked up, and this happens before the queued task starts.
                double rFromX = 0.00;
                double rFromY = 0.00;
                if (!string.IsNullOrEmpty(sFromID))
                    pModelInfo.FindNode(sFromID, ref rFromX, ref rFromY);

                double rToX = 0.00;
                double rToY = 0.00;
                if (!string.IsNullOrEmpty(sToID))
                    pModelInfo.FindNode(sToID, ref rToX, ref rToY);

                // The lambda is awaited, but each return inside it leaves only the lambda, so a
                // skipped update still lets SwitchNode reach its final return true.
                await QueuedTask.Run(async () =>
                {
                    // The layer name and ID field come from the registration mapping for
                    // nAssetType. If either is missing, the lambda does nothing.
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        // The feature is found by matching sLinkID against the mapped ID field. If
                        // no feature matches, nothing is changed.
                        Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, sLinkID);
                        if (pFeature != null)
                        {
                            // get geometry of line
                            ArcGIS.Core.Geometry.Geometry line = pFeature.GetShape(); ;

                            // Use snap endpoints
                            if (!string.IsNullOrEmpty(sFromID)) {  
                                MapPoint pPt = MapPointBuilderEx.CreateMapPoint(rFromX, rFromY);
                                // The from-end snap starts from the stored shape.
                                line = GISTools.SnapEndPoints(pFeature.GetShape(), pPt, null);
                            }
                            if (!string.IsNullOrEmpty(sToID)) {
                                // This snap starts from the value held in line, so when both ids
                                // are given the from-end move made above is kept as well.
                                MapPoint pPt = MapPointBuilderEx.CreateMapPoint(rToX, rToY);
                                line = GISTools.SnapEndPoints(line, null, pPt);
                            }    

                            // If snapping returns null, neither the feature nor the asset object
                            // is touched.
                            if (line != null)
                            {
                                // The checks run in order Pipe, Pump, Valve. Only the first
                                // matching type is updated, and Pipe is the only one whose Length
                                // is recomputed.
                                if (pAsset is Pipe)
                                {
                                    Pipe pLink = (Pipe)pAsset;
                                    // This stops the update when either given id is already one
                                    // end of the link. For example, a link from A to B called with
                                    // sFromID = B is left unchanged and nothing is stored.
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;

                                    // Points and Length come from the snapped line, not from the
                                    // stored shape. The line length is narrowed from double to
                                    // float.
                                    pLink.Points = GetVertixPoints(line);
                                    pLink.Length = (float)GetPipeLength(line);
                                    // Only ids that were given replace the old ones. A call with
                                    // just sToID keeps the existing FromNodeId.
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else if (pAsset is CyneTra.Core.Water.Pump)
                                {
                                    // This is the water-model Pump. Its points and ids are
                                    // refreshed but it has no length to update.
                                    CyneTra.Core.Water.Pump pLink = (CyneTra.Core.Water.Pump)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;

                                    pLink.Points = GetVertixPoints(line);

                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else if (pAsset is Valve)
                                {
                                    // The Valve branch follows the same rules as the Pump branch:
                                    // guard first, then vertices, then the given ids.
                                    Valve pLink = (Valve)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;

                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else
                                {
                                    // Any other asset type leaves the feature unstored, even
                                    // though the line was already snapped.
                                    return;
                                }

                                // The shape is written only after the asset object has been
                                // updated, and Store commits it to the layer's table.
                                pFeature.SetShape(line);
                                pFeature.Store();
                            }
                        }
                    }
                });
            }
            else
            {
                // The SWMM path uses the sewer model for node coordinates and accepts Conduit,
                // Pump, Orifice, Weir and Outlet links.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return false;

                double rFromX = 0.00;
                double rFromY = 0.00;
                if (!string.IsNullOrEmpty(sFromID))
                    pModelInfo.FindNode(sFromID, ref rFromX, ref rFromY);

                double rToX = 0.00;
                double rToY = 0.00;
                if (!string.IsNullOrEmpty(sToID))
                    pModelInfo.FindNode(sToID, ref rToX, ref rToY);

                await QueuedTask.Run(async () =>
                {
                    FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, sLinkID);
                        if (pFeature != null)
                        {
                            // get geometry of line
                            ArcGIS.Core.Geometry.Geometry line = pFeature.GetShape();

                            // Use snap endpoints
                            if (!string.IsNullOrEmpty(sFromID))
                            {
                                MapPoint pPt = MapPointBuilderEx.CreateMapPoint(rFromX, rFromY);
                                // Like the water path, the from-end snap reads the feature's
                                // stored shape instead of the current value of line.
                                line = GISTools.SnapEndPoints(pFeature.GetShape(), pPt, null);
                            }
                            if (!string.IsNullOrEmpty(sToID))
                            {
                                MapPoint pPt = MapPointBuilderEx.CreateMapPoint(rToX, rToY);
                                // This snap starts from the value held in line, so when both ids
                                // are given both end moves are kept.
                                line = GISTools.SnapEndPoints(line, null, pPt);
                            }

                            if (line != null)
                            {
                                // Conduit is the only SWMM link here whose Length is recomputed
                                // from the snapped line.
                                if (pAsset is Conduit)
                                {
                                    Conduit pLink = (Conduit)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;

                                    pLink.Points = GetVertixPoints(line);
                                    pLink.Length = (float)GetPipeLength(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                        pLink.FromNodeId = sFromID;
                                    if (!string.IsNullOrEmpty(sToID))
                                        pLink.ToNodeId = sToID;
                                }
                                else if (pAsset is CyneTra.Core.SWMM.Pump)
                                {
                                    // Pump, Orifice, Weir and Outlet each apply the same end-id
                                    // guard, then copy the vertices and the given ids. None of
                                    // them has a length.
                                    CyneTra.Core.SWMM.Pump pLink = (CyneTra.Core.SWMM.Pump)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;

                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                        pLink.FromNodeId = sFromID;
                                    if (!string.IsNullOrEmpty(sToID))
                                        pLink.ToNodeId = sToID;
                                }
                                else if (pAsset is CyneTra.Core.SWMM.Orifice)
                                {
                                    CyneTra.Core.SWMM.Orifice pLink = (CyneTra.Core.SWMM.Orifice)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;

                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                        pLink.FromNodeId = sFromID;
                                    if (!string.IsNullOrEmpty(sToID))
                                        pLink.ToNodeId = sToID;
                                }
                                else if (pAsset is CyneTra.Core.SWMM.Weir)
                                {
                                    CyneTra.Core.SWMM.Weir pLink = (CyneTra.Core.SWMM.Weir)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;

                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                        pLink.FromNodeId = sFromID;
                                    if (!string.IsNullOrEmpty(sToID))
                                        pLink.ToNodeId = sToID;
                                }
                                else if (pAsset is CyneTra.Core.SWMM.Outlet)
                                {
                                    CyneTra.Core.SWMM.Outlet pLink = (CyneTra.Core.SWMM.Outlet)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;

                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                        pLink.FromNodeId = sFromID;
                                    if (!string.IsNullOrEmpty(sToID))
                                        pLink.ToNodeId = sToID;
                                }
                                else
                                {
                                    // Unlisted SWMM types leave the feature unstored.
                                    return;
                                }

                                pFeature.SetShape(line);
                                pFeature.Store();
                            }
                        }
                    }
                });
            }

            // Reached whenever the model info exists, whether or not a feature was found and
            // stored.
            return true;
        }
        #endregion







        #region Update asset graphic

        /// <summary>
        /// Wraps the type and id in an AssetInfo and forwards to the overload below.
        /// </summary>
        public static async Task<bool> UpdateAssetGraphicAsync(int nAssetType, string sAssetID, ArcGIS.Core.Geometry.Geometry pGeometry, string sFromNodeID = "", string sToNodeID = "")
        {
            return await UpdateAssetGraphicAsync(new AssetInfo { AssetType = nAssetType, AssetID = sAssetID }, pGeometry, sFromNodeID, sToNodeID);
        }

        /// <summary>
        /// Replaces the shape of the feature identified by pIDInfo with pGeometry. It also writes
        /// the given node ids into the from and to fields. Returns false on missing input or
        /// missing layer or ID field, and true otherwise.
        /// </summary>
        public static async Task<bool> UpdateAssetGraphicAsync(AssetInfo pIDInfo, ArcGIS.Core.Geometry.Geometry pGeometry, string sFromNodeID = "", string sToNodeID = "")
        {
            if (pIDInfo == null || pGeometry == null) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            // The layer and ID field are checked before the queued task starts, and each failure
            // shows an error message before returning false.
            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(pIDInfo.AssetType));
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the asset layer.", MessageCategory.Error);
                return false;
            }

            string sIDField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("ID field is empty.", MessageCategory.Error);
                return false;
            }

            await QueuedTask.Run(async () =>
            {
                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pIDInfo.AssetID);
                if (pFeature != null)
                {
                    if (!string.IsNullOrEmpty(sFromNodeID))
                    {
                        // The mapped from-field name is tried first, then a field literally named
                        // FromNodeId. FindField gives -1 when a name is absent, and if neither
                        // field exists the id is skipped while the shape is still written.
                        string sField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).FromIDField;
                        int nFld = -1;
                        if (!string.IsNullOrEmpty(sField))
                        {
                            nFld = pFeature.FindField(sField);
                        }
                        if (nFld < 0) nFld = pFeature.FindField("FromNodeId");
                        if (nFld > -1) pFeature[nFld] = sFromNodeID;
                    }
                    if (!string.IsNullOrEmpty(sToNodeID))
                    {
                        // The to-field is resolved the same way, with ToNodeId as the fallback
                        // name.
                        string sField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).ToIDField;
                        int nFld = -1;
                        if (!string.IsNullOrEmpty(sField))
                        {
                            nFld = pFeature.FindField(sField);
                        }
                        if (nFld < 0) nFld = pFeature.FindField("ToNodeId");
                        if (nFld > -1) pFeature[nFld] = sToNodeID;
                    }
                    // The attributes are set first so that one Store commits both the new ids and
                    // the new shape.
                    pFeature.SetShape(pGeometry);
                    pFeature.Store();
                    // The redraw uses the active view, so the change shows without waiting for a
                    // later refresh.
                    MapView.Active.Redraw(false);
                }
            });

            // Returns true even when no feature matched the id.
            return true;
        }

        /// <summary>
        /// Converts the active map to a global scene when CanConvertMap allows it. The queued task
        /// is not awaited, so the method returns before the conversion finishes.
        /// </summary>
        public static void Create3DView()
        {
            if (MapView.Active == null) return;
            ArcGIS.Desktop.Mapping.Map pMap = MapView.Active.Map;
            if (pMap == null) return;
            QueuedTask.Run(() =>
            {
                bool bCanCvt = MapFactory.Instance.CanConvertMap(pMap, MapConversionType.SceneGlobal);
                if (bCanCvt) MapFactory.Instance.ConvertMap(pMap, MapConversionType.SceneGlobal, true);
            });
        }

        /// <summary>
        /// Builds a MapPoint from each vertex's X and Y in order. A null list yields an empty list.
        /// </summary>
        public static List<MapPoint> GetMapPoints(List<Vertix> pPoits)
        {
            List<MapPoint> pMapPoints = new List<MapPoint>();
            if (pPoits != null)
            {
                foreach (Vertix vPoint in pPoits)
                {
                    pMapPoints.Add(MapPointBuilderEx.CreateMapPoint(vPoint.X, vPoint.Y));
                }
            }
            return pMapPoints;
        }

        /// <summary>
        /// Each MapPoint keeps only its X and Y, and every resulting Vertix gets Z = 0.0.
        /// </summary>
        public static List<Vertix> GetVertixPoints(List<MapPoint> pPoits)
        {
            List<Vertix> vPoints = new List<Vertix>();
            foreach (MapPoint Pt in pPoits)
            {
                vPoints.Add(new Vertix(Pt.X, Pt.Y, 0.0));
            }
            return vPoints;
        }

        /// <summary>
        /// Casts to the point, polyline or polygon overload according to GeometryType. Null input
        /// and any other geometry type, such as a multipoint, give null.
        /// </summary>
        public static List<Vertix> GetVertixPoints(Geometry pGeo)
        {
            if (pGeo == null) return null;
            else if (pGeo.GeometryType == GeometryType.Point) return GetVertixPoints((MapPoint)pGeo);
            else if (pGeo.GeometryType == GeometryType.Polyline) return GetVertixPoints((Polyline)pGeo);
            else if (pGeo.GeometryType == GeometryType.Polygon) return GetVertixPoints((Polygon)pGeo);
            else return null;
        }

        /// <summary>
        /// Zooms the active view to the combined extent of every feature whose ID appears in
        /// pAssetSet. It returns false for an empty set, missing registration info, no active view,
        /// or a missing layer or field; otherwise it returns true.
        /// </summary>
        public static async Task<bool> ZoomToAssetSet(int nAssetType, HashSet<string> pAssetSet)
        {
            if (pAssetSet == null || pAssetSet.Count < 1) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            MapView mapView = MapView.Active;
            if (mapView == null) return false;

            try
            {
                string sAssetLayer = pRegInfo.GetLayerName(nAssetType);
                string sField = pRegInfo.LayerMappingInfo(nAssetType).IDField;

                if (string.IsNullOrEmpty(sAssetLayer))
                {
                    ServiceModule.ShowMsg("Asset layer is empty.", MessageCategory.Error);
                    return false;
                }
                if (string.IsNullOrEmpty(sField))
                {
                    ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Error);
                    return false;
                }

                // The layer is found by name in the active map, recursing into group layers, and
                // the first feature layer with that name is used.
                FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (pAssetLayer == null)
                {
                    ServiceModule.ShowMsg("Could not find the Asset layer.", MessageCategory.Error);
                    return false;
                }
                // The field index is resolved once so that each row in the loop is read by
                // position.
                int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
                if (nAssetIDFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find Asset ID field '" + sField + "'.", MessageCategory.Error);
                    return false;
                }

                RowCursor pAssetCursor = null;

                // The search has no filter, so every row of the layer is read and matched against
                // the set in memory.
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

                // get the extent of zoom to.
                double rMinX = 0.00;
                double rMaxX = 0.00;
                double rMinY = 0.00;
                double rMaxY = 0.00;
                // bFirstAsset seeds the bounds from the first matching feature and also records
                // whether any feature matched at all.
                bool bFirstAsset = true;
                await QueuedTask.Run(async () =>
                {
                    while (pAssetCursor.MoveNext())
                    {
                        Feature pRow = (Feature)pAssetCursor.Current;
                        string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                        if (string.IsNullOrEmpty(sAssetID))
                        {
                            continue;
                        }
                        if (!pAssetSet.Contains(sAssetID))
                        {
                            continue;
                        }
                        ArcGIS.Core.Geometry.Geometry pGeo = pRow.GetShape();
                        if (pGeo == null || pGeo.IsEmpty)
                        {
                            continue;
                        }

                        ArcGIS.Core.Geometry.Envelope pExtent = pGeo.Extent;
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
                            // Each later extent only widens the bounds. For example, extents
                            // (0,0)-(10,10) and (5,-2)-(20,8) combine to (0,-2)-(20,10).
                            if (pExtent.XMin < rMinX) rMinX = pExtent.XMin;
                            if (pExtent.XMax > rMaxX) rMaxX = pExtent.XMax;
                            if (pExtent.YMin < rMinY) rMinY = pExtent.YMin;
                            if (pExtent.YMax > rMaxY) rMaxY = pExtent.YMax;
                        }
                    }
                    // If no matching feature had a non-empty shape, the view is not moved, yet the
                    // method still returns true.
                    if (!bFirstAsset)
                    {
                        ArcGIS.Core.Geometry.Envelope pEnp = EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, rMaxY);
                        AssetModule.ZoomTo(pEnp);
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception is reported as a message, and the method then falls through to
                // return true.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            return true;
        }

        /// <summary>
        /// Zooms to the shape of the feature whose sIDField equals sID, and does nothing if none is
        /// found. Being async void, it cannot be awaited by callers.
        /// </summary>
        public static async void ZoomToID(FeatureLayer pFeatureLayer, string sIDField, string sID)
        {
            Feature pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, sIDField, sID);
            if (pFeature == null) return;
            AssetModule.ZoomToGeometry(pFeature.GetShape());
        }

        /// <summary>
        /// Tries each layer mapping of the current domain (water or sewer) in order and selects the
        /// first asset with sAssetID whose ID type matches nIDType. It can zoom to that asset and
        /// load its attributes into the property window.
        /// </summary>
        public static async void ZoomToAsset(AssetIDType nIDType, string sAssetID, bool bReadAttribute = true, bool bZoom = true)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;

            foreach (LayerMappingInfo mappingInfo in layerMappingInfos)
            {
                // Mappings whose ID type is zero or negative are skipped.
                int type = pAssetReginfo.GetIDType(mappingInfo.assetType);
                if (type <= 0)
                {
                    continue;
                }

                // The ID types are treated as bit flags. A mapping of type 3 passes for nIDType 2
                // because 3 & 2 = 2, while type 1 is skipped because 1 & 2 = 0.
                if ((type & (int)nIDType) <= 0)
                {
                    continue;
                }

                // SelectAssetByID does the selection and, when bZoom is set, the zoom. A null
                // result moves on to the next mapping.
                Feature aFeature = await AssetModule.SelectAssetByID(mappingInfo.assetType, sAssetID, bZoom, true);
                if (aFeature == null)
                {
                    continue;
                }

                // The attributes are read from the feature that was just selected, under that
                // mapping's layer name.
                if (bReadAttribute) await DocWinProperty.Instance.ReadAssetData(mappingInfo.assetType, sAssetID, aFeature, mappingInfo.LayerName);

                // Only the first mapping that yields a feature is used.
                break;
            }
        }

        /// <summary>
        /// After a Yes/No prompt, sets the active map's spatial reference to that of the pipe
        /// layer. If there is no active view it does nothing, and if the pipe layer is missing it
        /// shows a message instead.
        /// </summary>
        public static void FixMapCoordinateSystem()
        {
            if (MapView.Active == null) return;
            ArcGIS.Desktop.Mapping.Map pMap = MapView.Active.Map;
            var pPipeLayer = AssetModule.GetPipeLayer();
            if (pPipeLayer == null)
            {
                MessageBox.Show("Could locate pipe layer.", "Coordinate System");
                return;
            }
            // Any answer other than Yes leaves the map unchanged.
            var selOption = MessageBox.Show("Do you want to set the active map’s coordinate system to match AquaTwin’s?", "Coordinate System", MessageBoxButtons.YesNo);
            if (selOption != DialogResult.Yes) return;

            try
            {
                QueuedTask.Run(() =>
                {
                    // The spatial reference is read inside the queued task. A null reference
                    // leaves the map as it was.
                    var sref = pPipeLayer.GetSpatialReference();

                    if (sref != null)
                    {
                        pMap.SetSpatialReference(sref);
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only for water codes 6 and 8, or for sewer codes 11, 13 and 15. Every other
        /// code gives false.
        /// </summary>
        private static bool IsAdditionalHeaderType(bool bIsWater, int nAssetType)
        {
            if (bIsWater)
            {
                if (nAssetType == 6 || nAssetType == 8) return true;
            }
            else
            {
                if (nAssetType == 11 || nAssetType == 13 || nAssetType == 15) return true;
            }

            return false;
        }

        #endregion


    }
}
