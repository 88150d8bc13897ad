/*
 * Traces a chain of connected pipes through the mapped pipe layer to find the path between two
 * nodes. It also holds small helpers for listing layers, looking up an asset's geometry, opening
 * the import dialog and reshaping a polyline to new end points. FindAssetPathAsync reads layer and
 * field names from the asset registration info and resolves field indexes inside QueuedTask.Run.
 * It then hands the start pipe to TracePipeAsync, which recurses into neighbours found by
 * buffering a pipe's end vertices and searching for pipes that touch the buffer. Every recursive
 * call shares one List<Link>, which serves both as the result and as the visited set. Problems are
 * reported through ServiceModule.ShowMsg and surface to callers as false or null.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule.Utl;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Prism.Services.Dialogs;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.Collections.Specialized.BitVector32;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Runtime.CompilerServices;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Editing.Events;
using System.Windows;
using System;
using System.Data.Common;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Core.Events;
using ArcGIS.Core.Data.Realtime;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Windows.Media.TextFormatting;
using CyneTra.Core.SWMM;


namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// nTraceDirection 0 searches from both ends of the pipe, -1 only from its first vertex and
        /// 1 only from its last vertex. A false result makes every caller up the recursion return
        /// false at once, while true only means the trace was not aborted, not that sEndPipe was
        /// reached.
        /// </summary>
        private static async Task<bool> TracePipeAsync(Feature pPipeFeature, string sPipeIDField, int nFromIDFld, int nToIDFld, FeatureLayer pAssetLayer, List<Link> pPipeList, int nTraceDirection=0, bool bTraceBothDirection = false, double rSearchDist=0.1, int nMaxPipes=-1, string sEndPipe="")
        {
            if (pPipeFeature == null) return false;
            string sPipeID = StringHandling.DBObj2Str(pPipeFeature[sPipeIDField]);
            if (string.IsNullOrEmpty(sPipeID))
            {
                ServiceModule.ShowMsg("Empty pipe ID found.", MessageCategory.Error);
                return false;
            }
            // A pipe already in the list returns true, so loops in the network end the branch
            // quietly instead of recursing forever or aborting the trace.
            if (pPipeList.Any(p=>p.AssetId == sPipeID)) return true;
            string sFromID = StringHandling.DBObj2Str(pPipeFeature[nFromIDFld]);
            string sToID = StringHandling.DBObj2Str(pPipeFeature[nToIDFld]);
            if (string.IsNullOrEmpty(sFromID))
            {
                ServiceModule.ShowMsg("Pipe "+ sPipeID+ "'s upstream node ID is empty.", MessageCategory.Error);
                return false;
            }
            if (string.IsNullOrEmpty(sToID))
            {
                ServiceModule.ShowMsg("Pipe " + sPipeID + "'s downstram node ID is empty.", MessageCategory.Error);
                return false;
            }
            // The link is appended before any neighbour is searched, so it is marked visited at
            // once and the list ends up holding every pipe visited, in depth-first order.
            Link pLink = new Link();
            pLink.AssetId = sPipeID;
            pLink.FromNodeId = sFromID;
            pLink.ToNodeId = sToID;
            pPipeList.Add(pLink);
            // Hitting the end pipe ends this branch with true, and the caller then checks whether
            // the list's last item is the end pipe to stop scanning.
            if (!string.IsNullOrEmpty(sEndPipe) && sPipeID == sEndPipe) return true;
            // The end-pipe check runs before the limit, so with nMaxPipes 10, a tenth pipe that is
            // the end pipe still succeeds, while a tenth pipe that is not returns false.
            if (nMaxPipes > 0)
            {
                // Reaching the pipe limit returns false, which aborts the whole trace rather than
                // only this branch. Nested calls pass both limits on, so they apply at every depth.
                if (pPipeList.Count >= nMaxPipes) return false;
            }
            Polyline pPolyline = (Polyline) pPipeFeature.GetShape();
            if (pPolyline == null) return false;
            ReadOnlyPointCollection pPoints = pPolyline.Points;
            if (pPoints == null) return false;
            if (pPolyline.Points.Count < 1) return false;
            // Single quotes are doubled so the ID can sit inside the quoted literal of the where
            // clause, which keeps the current pipe out of its own neighbour search.
            string sSafePipeID = sPipeID.Replace("'", "''");
            try
            {
                // At the first vertex, a neighbour whose own first vertex also lies here starts at
                // the same node. It is a sibling and is followed downstream only when
                // bTraceBothDirection is set. Any other touching pipe is taken to end here and is
                // followed upstream with -1.
                if (nTraceDirection == 0 || nTraceDirection == -1)
                {
                    MapPoint pFromPt = pPoints[0];
                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, rSearchDist);
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeIDField + "<>'" + sSafePipeID + "'", SpatialRelationship.Touches);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            // Orientation is decided only by the neighbour's first vertex. For
                            // example, with rSearchDist 0.1, a distance of 0.03 means the
                            // neighbour starts at this node, and 0.5 means it does not.
                            double rDist = GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt);
                            if (rDist < rSearchDist)
                            {
                                if (bTraceBothDirection)
                                {
                                    try
                                    {
                                        if (!await TracePipeAsync(pPipe, sPipeIDField, nFromIDFld, nToIDFld, pAssetLayer, pPipeList, 1, bTraceBothDirection,rSearchDist,nMaxPipes,sEndPipe))
                                            return false;
                                    }
                                    catch (Exception ex)
                                    {
                                        // An exception inside one branch is shown and the loop
                                        // moves on to the next neighbour; only a false result
                                        // stops the trace.
                                        ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    if (!await TracePipeAsync(pPipe, sPipeIDField, nFromIDFld, nToIDFld, pAssetLayer, pPipeList, -1, bTraceBothDirection, rSearchDist, nMaxPipes, sEndPipe))
                                        return false;
                                }
                                catch (Exception ex)
                                {
                                    ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                                }
                            }
                        }
                    }
                }
                // At the last vertex, a neighbour starting here is downstream and is followed with
                // 1. A neighbour starting elsewhere is another inflow and is followed upstream
                // only when tracing both directions.
                if (nTraceDirection == 0 || nTraceDirection == 1)
                {
                    MapPoint pToPt = pPoints[pPoints.Count-1];
                    Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, rSearchDist);
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sPipeIDField + "<>'" + sSafePipeID + "'", SpatialRelationship.Touches);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            double rDist = GeometryEngine.Instance.Distance(pLine.Points[0], pToPt);
                            if (rDist < rSearchDist)
                            {
                                try
                                {
                                    if (!await TracePipeAsync(pPipe, sPipeIDField, nFromIDFld, nToIDFld, pAssetLayer, pPipeList, 1, bTraceBothDirection, rSearchDist, nMaxPipes, sEndPipe))
                                        return false;
                                    // Once a downstream branch has appended the end pipe as the
                                    // list's last item, the remaining neighbours are skipped so
                                    // nothing gets added after it. FindAssetPathAsync depends on
                                    // the end pipe being last.
                                    if (!string.IsNullOrEmpty(sEndPipe) && pPipeList[pPipeList.Count - 1].AssetId == sEndPipe)
                                        return true;
                                }
                                catch (Exception ex)
                                {
                                    ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                                }
                            }
                            else
                            {
                                try
                                {
                                    if (bTraceBothDirection)
                                    {
                                        if (!await TracePipeAsync(pPipe, sPipeIDField, nFromIDFld, nToIDFld, pAssetLayer, pPipeList, -1, bTraceBothDirection, rSearchDist, nMaxPipes, sEndPipe))
                                            return false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the buffer or search calls are only reported, and the method
                // still falls through to return true.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            return true;
        }
        /// <summary>
        /// sStartID is matched against the from-node field and sEndID against the to-node field, so
        /// the path begins at a pipe leaving the start node and ends at a pipe entering the end
        /// node. The method returns the trace list, or null when any lookup fails or the trace
        /// misses the end pipe.
        /// </summary>
        public static async Task<List<Link>> FindAssetPathAsync(string sStartID, string sEndID)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;
            string sAssetLayer = pAssetReginfo.GetPipeLayerMappingInfo().LayerName;
            if (string.IsNullOrEmpty(sAssetLayer)) {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return null;
            }
            string sIDField = pAssetReginfo.GetPipeLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Warning);
                return null;
            }
            string sFromField = pAssetReginfo.GetPipeLayerMappingInfo().FromIDField;
            if (string.IsNullOrEmpty(sFromField))
            {
                ServiceModule.ShowMsg("Could not find from node ID field.", MessageCategory.Warning);
                return null;
            }
            string sToField = pAssetReginfo.GetPipeLayerMappingInfo().ToIDField;
            if (string.IsNullOrEmpty(sToField))
            {
                ServiceModule.ShowMsg("Could not find to node ID field.", MessageCategory.Warning);
                return null;
            }
            // FindLayers with true also searches inside group layers, and the first feature layer
            // with the mapped name is used.
            FeatureLayer assetlayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (assetlayer == null)
            {
                ServiceModule.ShowMsg("Could not open asset data.", MessageCategory.Warning);
                return null;
            }
            // The table definition is fetched before entering QueuedTask.Run, and the field
            // indexes are then looked up on it inside the worker-thread block.
            TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(assetlayer);
            // Field lookups, feature reads and the geometry searches of the trace all run inside
            // this QueuedTask.Run block, on the ArcGIS Pro worker thread.
            return await QueuedTask.Run(async () =>
            {
                int nAssetIDField = pAssetDefinition.FindField(sIDField);
                if (nAssetIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find asset ID field '" + sIDField + "' in asset layer.", MessageCategory.Error);
                    return null;
                }
                int nFromIDField = pAssetDefinition.FindField(sFromField);
                if (nFromIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find upstream node ID field '" + sFromField + "' in asset layer.", MessageCategory.Error);
                    return null;
                }
                int nToIDField = pAssetDefinition.FindField(sToField);
                if (nToIDField < 0)
                {
                    ServiceModule.ShowMsg("Could not find downstream node ID field '" + sToField + "' in asset layer.", MessageCategory.Error);
                    return null;
                }
                // The start pipe is located by its from-node value and the end pipe, further down,
                // by its to-node value. Only the end pipe's ID is carried into the trace, as the
                // stop marker.
                Feature pStartFeature = await LayerWrapper.GetFeatureByID(assetlayer, sFromField, sStartID);
                if (pStartFeature == null)
                {
                    ServiceModule.ShowMsg("Could not find upstream node ID '" + sStartID + "'.", MessageCategory.Error);
                    return null;
                }
                Feature pEndFeature = await LayerWrapper.GetFeatureByID(assetlayer, sToField, sEndID);
                if (pEndFeature == null)
                {
                    ServiceModule.ShowMsg("Could not find downstream node ID '" + sEndID + "'.", MessageCategory.Error);
                    return null;
                }
                string sEndPipeID = StringHandling.DBObj2Str(pEndFeature[nAssetIDField]);
                if (string.IsNullOrEmpty(sEndPipeID)) {
                    ServiceModule.ShowMsg("The downstream pipe ID is empty.", MessageCategory.Error);
                    return null;
                }
                List<Link> pPipeList = new List<Link>();
                // The trace runs downstream only, with a 10-pipe limit, and stops at the end pipe.
                // Any failure along the way, or a trace that never meets the end pipe, returns
                // null instead of a partial path.
                if (await TracePipeAsync(pStartFeature, sIDField, nFromIDField, nToIDField, assetlayer, pPipeList,1,false, pAssetReginfo.EditConnectivityBuffer,10, sEndPipeID)
                    && pPipeList.Count > 0 && pPipeList[pPipeList.Count - 1].AssetId == sEndPipeID)
                    return pPipeList;
                return null;
            });
        }
        /// <summary>
        /// The import dialog is opened only for water networks, and only after its InitAsync
        /// reports success. As an async void method, its callers cannot await it.
        /// </summary>
        public static async void ImportQuery()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (!pRegInfo.IsWater()) return;
            frmImportQuery frm = new frmImportQuery();
            if (!await frm.InitAsync()) return;
            frm.ShowDialog();
        }
        /// <summary>
        /// nShapeType -1 disables the filter; any other value is compared with the integer value of
        /// each layer's ShapeType. Names come back in flattened map order, group members included,
        /// and the list is empty when no map view is active.
        /// </summary>
        public static List<string> GetLayerList(int nShapeType = -1)
        {
            List<string> pLayerNames = new List<string>();
            if (MapView.Active == null) return pLayerNames;
            IEnumerable<FeatureLayer> pLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            foreach (var item in pLayers)
            {
                if(nShapeType > -1) {
                    if ((int)item.ShapeType != nShapeType) continue;
                }
                pLayerNames.Add(item.Name);
            }
            return pLayerNames;
        }
        /// <summary>
        /// nAssetType selects both the layer and the ID field, and either one missing is reported
        /// and yields null before any query runs.
        /// </summary>
        public static async Task<Geometry> GetAssetGeometryByIDAsync(int nAssetType, string sID)
        {
            FeatureLayer pLayer = AssetModule.GetAssetLayer(nAssetType);
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could not find asset layer.", MessageCategory.Error);
                return null;
            }
            string sAssetIDFld = AssetService.GetInstance().AssetRegInfo.GetAssetIDField(nAssetType);
            if (string.IsNullOrEmpty(sAssetIDFld))
            {
                ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Error);
                return null;
            }
            return await LayerWrapper.GetGeometryByID(pLayer, sAssetIDFld, sID);
        }
        /// <summary>
        /// Without snapping, pFromPt is put before and pToPt after the existing vertices, so a
        /// 3-vertex line becomes 5 vertices. With snapping, the first and last vertices are
        /// replaced instead and the count stays 3. A null point is left out in either mode.
        /// </summary>
        public static Polyline ConnectEnds(Polyline pPolyline, MapPoint pFromPt, MapPoint pToPt, bool bSnaping = false)
        {
            List<MapPoint> pMapPts = new List<MapPoint>();
            if (pFromPt != null && !bSnaping) pMapPts.Add(pFromPt);
            ReadOnlyPointCollection pPolyPts = pPolyline.Points;
            if (pPolyPts != null)
            {
                int nPtCnt = pPolyPts.Count;
                for (int i = 0; i < nPtCnt; i++) {
                    // With a single-vertex polyline, index 0 is also the last index, so the first
                    // branch wins and only pFromPt is snapped.
                    if(i == 0 & bSnaping && pFromPt != null) // snaping upstream node
                        pMapPts.Add(pFromPt);
                    else if(i == nPtCnt-1 & bSnaping && pToPt != null) // snaping dutstream node
                        pMapPts.Add(pToPt);
                    else
                    {
                        MapPoint pPt = pPolyPts[i];
                        pMapPts.Add(pPt);
                    }
                }
            }
            if (pToPt != null && !bSnaping) pMapPts.Add(pToPt);
            // A new polyline is built from the collected points, and the input polyline is left
            // unchanged.
            return PolylineBuilderEx.CreatePolyline(pMapPts);
        }

    }
}
