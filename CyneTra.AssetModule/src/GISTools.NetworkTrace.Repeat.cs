/*
 * Traces connected pipes across the GIS pipe layer and edits link and node geometry, keeping map
 * features and the in-memory water or SWMM model in step. TraceNetwork either hands off to the
 * model-based trace or walks the layer through TracePipeAsync. That walk shares one list of
 * visited object IDs, which is finally used to select the traced pipes. The reverse and move
 * operations change the stored feature or graphic first. Only then do they update the matching
 * model object, mark the data as changed or saved, and reload the property window for that asset.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Analyst3D;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.DalneVan;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Starts a trace from the active asset. nTraceDirection is 0 for both ends, -1 for the
        /// start-vertex end and 1 for the end-vertex end, as TracePipeAsync reads it. Being async
        /// void, callers cannot await it, and it reports problems only through messages.
        /// </summary>
        public static async void TraceNetwork(int nTraceDirection)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The model trace takes over whenever the model matching the registry's network type
            // (water, otherwise SWMM) holds at least one asset. The GIS walk below runs only when
            // that model is missing or empty.
            bool bTraceDigitalTwin = false;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo != null && pModelInfo.TotalAssets() > 0)
                    bTraceDigitalTwin = true;
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo != null && pModelInfo.TotalAssets() > 0)
                    bTraceDigitalTwin = true;
            }

            if (bTraceDigitalTwin)
            {
                TraceTwinNetwork(nTraceDirection);
                return;
            }

            int nAssetType = 0;
            string sStartId = "";
            if (!DocWinProperty.Instance.GetActiveAsset(out nAssetType, out sStartId))
            {
                ServiceModule.ShowMsg("No active pipe has been selected.  Please select a pipe to start tracing.", MessageCategory.Error);
                return;
            }

            // The lookup happens before the type check, so a missing asset reports "Could not
            // locate" even when it is not a pipe.
            Feature pStartFeature = await AssetModule.SelectAssetByID(nAssetType, sStartId);
            if (pStartFeature == null) {
                ServiceModule.ShowMsg("Could not locate asset '" + sStartId + "'.", MessageCategory.Error);
                return;
            }

            if (nAssetType != pRegInfo.GetActiveAssetType())
            {
                ServiceModule.ShowMsg("Please select a pipe to start tracing.", MessageCategory.Error);
                return;
            }

            // Neighbours are searched only in the layer mapped to pipes, so connections through
            // features in other layers are not followed.
            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetPipeLayerMappingInfo().LayerName);
            if (pAssetLayer == null) return;

            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return;

            // Shared visited list filled by the recursion; it also serves as the final selection
            // set.
            List<long> pPipeList = new List<long>();
            await QueuedTask.Run(async () => {
                // Both-directions mode is fixed here from the requested direction and passed
                // unchanged down the whole recursion. The per-call direction switches between 1
                // and -1 as each pipe is reached.
                bool bResult = await TracePipeAsync(pStartFeature, sPipeObjectIDField, pAssetLayer, pPipeList, nTraceDirection, nTraceDirection == 0);
                // A true result means the start pipe passed its shape checks, and its ID is then
                // always in the list, so the count check only guards the empty case.
                if (bResult)
                {
                    if (pPipeList.Count > 0)
                    {
                        QueryFilter pipeFilter = new QueryFilter { ObjectIDs = pPipeList };
                        pAssetLayer.Select(pipeFilter);
                    }
                }
            });
        }

        /// <summary>
        /// Opens the in-between trace form modally; the call blocks until the form closes.
        /// </summary>
        public static void TraceInBetween()
        {
            frmAssetTraceInBetween frmAssetTraceInBetween = new frmAssetTraceInBetween();
            frmAssetTraceInBetween.ShowDialog();
        }

        /// <summary>
        /// Appends nID only if it is absent, keeping the list free of duplicates; the Contains scan
        /// is linear in the list size.
        /// </summary>
        private static void AddToList(List<long> pList, long nID)
        {
            if (!pList.Contains(nID))
                pList.Add(nID);
        }


        /// <summary>
        /// Depth-first walk from one pipe using a 0.1 map-unit tolerance. A neighbour found around
        /// one of this pipe's end points counts as starting there when its first vertex is less
        /// than 0.1 away; any other neighbour in the buffer is treated as ending there. Returns
        /// false only for a null feature, null shape or empty point list. Caught exceptions are
        /// shown as messages and still yield true, and recursive results are ignored.
        /// </summary>
        private static async Task<bool> TracePipeAsync(Feature pPipeFeature, string sPipeObjectIDField, FeatureLayer pAssetLayer, List<long> pPipeList, int nTraceDirection = 0, bool bTraceBothDirection = false)
        {
            if (pPipeFeature == null) return false;

            long nPipeObjectID = pPipeFeature.GetObjectID();
            // The visited check stops cycles, and pipes reachable by two routes, from being walked
            // twice. The ID is recorded before the shape checks, so a shapeless pipe is still
            // listed.
            if (pPipeList.Contains(nPipeObjectID))
                return true;

            pPipeList.Add(nPipeObjectID);

            Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
            if (pPolyline == null) return false;

            ReadOnlyPointCollection pPoints = pPolyline.Points;
            if (pPoints == null || pPoints.Count < 1) return false;

            try
            {
                // Start-vertex end. A neighbour that also starts here leads away from this node
                // and is followed (with direction 1) only in both-directions mode. A neighbour
                // ending here feeds this pipe and is always followed with -1. Example: tracing -1
                // from pipe A, pipe B ending at A's first vertex is walked, while pipe C starting
                // at that point is skipped.
                if (nTraceDirection == 0 || nTraceDirection == -1)
                {
                    MapPoint pFromPt = pPoints[0];
                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);
                    // The where clause excludes the current pipe, which would otherwise always
                    // match its own endpoint buffer.
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, $"{sPipeObjectIDField}<>{nPipeObjectID}");
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = pPipeCursor.Current as Feature;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            // Compares against the neighbour's first vertex with the same 0.1
                            // tolerance as the buffer radius.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                            {
                                if (bTraceBothDirection)
                                {
                                    // Each recursive call has its own catch, so a failing branch
                                    // shows a message and the loop carries on with the remaining
                                    // neighbours.
                                    try
                                    {
                                        await TracePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pPipeList, 1, bTraceBothDirection);
                                    }
                                    catch (Exception e)
                                    {
                                        ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    await TracePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pPipeList, -1, bTraceBothDirection);
                                }
                                catch (Exception e)
                                {
                                    ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                                }
                            }
                        }
                    }
                }


                // End-vertex end, mirroring the block above. A neighbour starting here continues
                // onward and is always followed with 1, while one that also ends here is followed
                // with -1 only in both-directions mode. In mode 0 both blocks run for the same
                // pipe.
                if (nTraceDirection == 0 || nTraceDirection == 1)
                {
                    MapPoint pToPt = pPoints[pPoints.Count - 1];
                    Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, $"{sPipeObjectIDField}<>{nPipeObjectID}");
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = pPipeCursor.Current as Feature;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                            {
                                try
                                {
                                    await TracePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pPipeList, 1, bTraceBothDirection);
                                }
                                catch (Exception e)
                                {
                                    ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                                }
                            }
                            else
                            {
                                try
                                {
                                    if (bTraceBothDirection)
                                        await TracePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pPipeList, -1, bTraceBothDirection);
                                }
                                catch (Exception e)
                                {
                                    ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
            }

            return true;
        }

        /// <summary>
        /// Converts each vertex, in Points order, to a Vertix and writes 0 for Z whatever the
        /// source Z is. Null input gives null rather than an empty list.
        /// </summary>
        public static List<Vertix> GetVertixPoints(Polyline pPolyline)
        {
            if (pPolyline == null) return null;
            List<Vertix> listPoints = new List<Vertix>();

            foreach (MapPoint pt in pPolyline.Points)
            {
                listPoints.Add(new Vertix(pt.X, pt.Y, 0));
            }
            return listPoints;
        }

        /// <summary>
        /// Same conversion for a polygon, walking Points across every part in order.
        /// </summary>
        public static List<Vertix> GetVertixPoints(Polygon pPolygon)
        {
            if (pPolygon == null) return null;
            List<Vertix> listPoints = new List<Vertix>();

            foreach (MapPoint pt in pPolygon.Points)
            {
                listPoints.Add(new Vertix(pt.X, pt.Y, 0));
            }
            return listPoints;
        }

        /// <summary>
        /// Wraps a single point in a one-item list with Z set to 0; null input gives null.
        /// </summary>
        public static List<Vertix> GetVertixPoints(MapPoint pPt)
        {
            if (pPt == null) return null;
            List<Vertix> listPoints = new List<Vertix>();

            listPoints.Add(new Vertix(pPt.X, pPt.Y, 0));
            return listPoints;
        }

        /// <summary>
        /// Trims a candidate polygon so it does not overlap existing subcatchments, subtracting
        /// each intersecting subcatchment shape in turn. Returns null when the layer or search is
        /// unavailable, when nothing remains, when the result has several parts, or on an
        /// exception. Example: a square drawn across the middle of a long existing subcatchment is
        /// cut into two pieces, so PartCount is 2 and it is rejected.
        /// </summary>
        public static async Task<Geometry> GetAppendedPolygon(Polygon pPolygon)
        {
            FeatureLayer pLayer = AssetModule.GetSubcatchmentLayer();
            if (pLayer == null) return null;

            RowCursor pRowCursor = await LayerWrapper.Search(pLayer, pPolygon, ArcGIS.Core.Data.SpatialRelationship.Intersects);
            if (pRowCursor == null) return null;

            try
            {

                // Starts from the input and is replaced by each successive difference; if nothing
                // intersects, the input is returned unchanged.
                Polygon pNewPolygon = pPolygon;

                // The cursor is read inside QueuedTask.Run, where ArcGIS Pro expects feature
                // access to run.
                await QueuedTask.Run(() =>
                {
                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = pRowCursor.Current as Feature;
                        if (pFeature == null)
                        {
                            continue;
                        }
                        Geometry pGeo = pFeature.GetShape();
                        if (pGeo == null || pGeo.IsEmpty)
                        {
                            continue;
                        }
                        pNewPolygon = GeometryEngine.Instance.Difference(pNewPolygon, pGeo) as Polygon;
                    }
                });

                if (pNewPolygon == null || pNewPolygon.IsEmpty) return null;
                if (pNewPolygon.PartCount > 1)
                {
                    ServiceModule.ShowMsg("A subcatchment cannot be a multi-part polygon.", MessageCategory.Error);
                    return null;
                }
                return pNewPolygon;
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
            }
            return null;
        }


        /// <summary>
        /// Reverses a water-network link. Only Pipe, water Pump and Valve are handled; any other
        /// link type returns silently. The feature geometry is reversed and stored first. Then the
        /// model link gets the reversed vertices and swapped node IDs, so the map and the model
        /// agree on direction.
        /// </summary>
        public static async void ReverseLink(ILink pLink)
        {
            if (pLink == null) return;

            int nAssetType = -1;
            string sAssetID = "";
            sAssetID = pLink.AssetId;
            if (pLink is Pipe)
            {
                nAssetType = (int)AssetType.Pipe;
            }
            else if (pLink is CyneTra.Core.Water.Pump)
            {
                nAssetType = (int)AssetType.Pump;
            }
            else if (pLink is Valve)
            {
                nAssetType = (int)AssetType.Valve;
            }
            if (nAssetType < 0) return;

            Feature pFeature = await AssetModule.SelectAssetByID(nAssetType, sAssetID, false, true);
            if (pFeature == null)
            {
                ServiceModule.ShowMsg("Could not locate link '" + sAssetID + "'.", MessageCategory.Error);
                return;
            }

            Polyline pLine = null;
            // pLine is assigned inside the queued lambda and read after the await. It stays null
            // when the feature has no shape, which ends the method before the model is touched.
            await QueuedTask.Run(async () => {

                var pGeometry = pFeature.GetShape();
                if (pGeometry != null)
                {
                    // ReverseOrientation flips vertex order, so the old last vertex becomes the
                    // first. The cast to Multipart throws for point geometry.
                    pLine = GeometryEngine.Instance.ReverseOrientation((Multipart)pGeometry) as Polyline;
                    pFeature.SetShape(pLine);
                    pFeature.Store();

                    MapView.Active.Redraw(false);
                }
            });
            if (pLine == null) return;

            pLink.Points = GetVertixPoints(pLine);

            // Swapping through locals keeps both original IDs: From=J1, To=J2 becomes From=J2,
            // To=J1.
            string sFromID = pLink.FromNodeId;
            string sToID = pLink.ToNodeId;
            pLink.FromNodeId = sToID;
            pLink.ToNodeId = sFromID;

            // Flags the model as changed; the SWMM overload saves the active scenario instead.
            CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;

            // Reloads the property window so it shows the swapped node IDs.
            await DocWinProperty.Instance.ReadAssetData(nAssetType, sAssetID);

            ServiceModule.ShowMsg("Link " + sAssetID + "'s geometry has been reversed.", MessageCategory.Error);
        }

        /// <summary>
        /// SWMM version handling Conduit, SWMM Pump, Orifice, Weir and Outlet, with the same order:
        /// store the reversed feature, then update the model object.
        /// </summary>
        public static async void ReverseLink(IAsset pLink)
        {
            if (pLink == null) return;

            int nAssetType = -1;
            string sAssetID = "";
            sAssetID = pLink.AssetId;
            if (pLink is Conduit)
            {
                nAssetType = (int)SWMMAssetType.Conduit;
            }
            else if (pLink is CyneTra.Core.SWMM.Pump)
            {
                nAssetType = (int)SWMMAssetType.Pump;
            }
            else if (pLink is Orifice)
            {
                nAssetType = (int)SWMMAssetType.Orifice;
            }
            else if (pLink is Weir)
            {
                nAssetType = (int)SWMMAssetType.Weir;
            }
            else if (pLink is Outlet)
            {
                nAssetType = (int)SWMMAssetType.Outlet;
            }
            if (nAssetType < 0) return;

            Feature pFeature = await AssetModule.SelectAssetByID(nAssetType, sAssetID, false, true);
            if (pFeature == null)
            {
                ServiceModule.ShowMsg("Could not locate link '" + sAssetID + "'.", MessageCategory.Error);
                return;
            }

            Polyline pLine = null;
            await QueuedTask.Run(async () => {

                var pGeometry = pFeature.GetShape();
                if (pGeometry != null)
                {
                    pLine = GeometryEngine.Instance.ReverseOrientation((Multipart)pGeometry) as Polyline;
                    pFeature.SetShape(pLine);
                    pFeature.Store();

                    MapView.Active.Redraw(false);
                }
            });
            if (pLine == null) return;

            if (pLink is Conduit)
            {
                Conduit pAsset = (Conduit)pLink;
                pAsset.Points = GetVertixPoints(pLine);
                string sFromID = pAsset.FromNodeId;
                string sToID = pAsset.ToNodeId;
                // Conduit offsets belong to its ends, so they swap along with the nodes: inlet 0.5
                // and outlet 1.2 become inlet 1.2 and outlet 0.5.
                double rFromOffset = pAsset.InletOffset;
                double rToOffset = pAsset.OutletOffset;

                pAsset.FromNodeId = sToID;
                pAsset.ToNodeId = sFromID;
                pAsset.InletOffset = rToOffset;
                pAsset.OutletOffset = rFromOffset;
            }
            else if (pLink is CyneTra.Core.SWMM.Pump)
            {
                CyneTra.Core.SWMM.Pump pAsset = (CyneTra.Core.SWMM.Pump)pLink;
                pAsset.Points = GetVertixPoints(pLine);
                string sFromID = pAsset.FromNodeId;
                string sToID = pAsset.ToNodeId;
                pAsset.FromNodeId = sToID;
                pAsset.ToNodeId = sFromID;
            }
            else if (pLink is Orifice)
            {
                Orifice pAsset = (Orifice)pLink;
                pAsset.Points = GetVertixPoints(pLine);
                string sFromID = pAsset.FromNodeId;
                string sToID = pAsset.ToNodeId;
                pAsset.FromNodeId = sToID;
                pAsset.ToNodeId = sFromID;
            }
            else if (pLink is Weir)
            {
                Weir pAsset = (Weir)pLink;
                pAsset.Points = GetVertixPoints(pLine);
                string sFromID = pAsset.FromNodeId;
                string sToID = pAsset.ToNodeId;
                pAsset.FromNodeId = sToID;
                pAsset.ToNodeId = sFromID;
            }
            else if (pLink is Outlet)
            {
                Outlet pAsset = (Outlet)pLink;
                pAsset.Points = GetVertixPoints(pLine);
                string sFromID = pAsset.FromNodeId;
                string sToID = pAsset.ToNodeId;
                pAsset.FromNodeId = sToID;
                pAsset.ToNodeId = sFromID;
            }

            // Saves the active scenario directly rather than only setting the changed flag used by
            // the water overload.
            CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData();
            await DocWinProperty.Instance.ReadAssetData(nAssetType, sAssetID);

            ServiceModule.ShowMsg("Link " + sAssetID + "'s geometry has been reversed.", MessageCategory.Error);
        }

        /// <summary>
        /// Moves a node through three steps that each abort with null on failure: strip Z from the
        /// new geometry, snap connected links to it, then update the node's graphic. Only after
        /// these succeed is the model node's X and Y updated, the changed flag set and the property
        /// window reloaded. On success the input AssetInfo is returned.
        /// </summary>
        public static async Task<AssetInfo> MoveNode(AssetInfo pAssetInfo, Geometry pGeo)
        {
            if (pAssetInfo == null) return null;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            // Snapping and the graphic update use this Z-free geometry, but the model coordinates
            // below are read from the original pGeo.
            Geometry pNewLocation = DisableZAware(pGeo);
            if (pNewLocation == null) return null;

            if (!await SnapLinks(pAssetInfo, pNewLocation))
            {
                return null;
            }

            if (!await UpdateAssetGraphicAsync(pAssetInfo, pNewLocation))
            {
                return null;
            }

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null) return null;

                // Node types not listed leave the model unchanged but still reach the flag and
                // reload below. The first node with a matching AssetId is updated, and the
                // MapPoint cast throws if pGeo is another geometry type.
                switch (pAssetInfo.AssetType)
                {
                    case (int)AssetType.Junction:
                        if (pWaterModel.Junctions != null)
                        {
                            CyneTra.Core.Water.Junction pAsset = pWaterModel.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)AssetType.Tank:
                        if (pWaterModel.Tanks != null)
                        {
                            Tank pAsset = pWaterModel.Tanks.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)AssetType.Reservoir:
                        if (pWaterModel.Reservoirs != null)
                        {
                            Reservoir pAsset = pWaterModel.Reservoirs.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return null;

                switch (pAssetInfo.AssetType)
                {
                    case (int)SWMMAssetType.Junction:
                        if (pModelInfo.Junctions != null)
                        {
                            CyneTra.Core.SWMM.Junction pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Outfall:
                        if (pModelInfo.Outfalls != null)
                        {
                            Outfall pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Divider:
                        if (pModelInfo.Dividers != null)
                        {
                            Divider pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Storage:
                        if (pModelInfo.Storages != null)
                        {
                            Storage pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                }

            }

            CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;

            await DocWinProperty.Instance.ReadAssetData(pAssetInfo.AssetType, pAssetInfo.AssetID);
            return pAssetInfo;
        }


        public static bool UpdateLinkGeometry(AssetInfo pAssetInfo, string sFromNodeId, string sToNodeId)
        {
            if (pAssetInfo == null) return false;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            return true;
        }


        /// <summary>
        /// Builds a point for a node ID from the model's stored coordinates, choosing the water or
        /// SWMM model by the registry type. Returns null when the registry, the model or the node
        /// lookup fails. x and y start at 0 but are used only after a successful lookup.
        /// </summary>
        public static Geometry GetNodeGeometry(string sAssetId)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            Geometry pGeometry = null;
            double x = 0, y = 0;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return null;
                if (!pModelInfo.GetNodeCoordinates(sAssetId, ref x, ref y)) return null;
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return null;
                if (!pModelInfo.GetNodeCoordinates(sAssetId, ref x, ref y)) return null;

            }
            // The point is built from X and Y alone, with no spatial reference supplied.
            pGeometry = MapPointBuilderEx.CreateMapPoint(x, y);

            return pGeometry;
        }

    }
}
