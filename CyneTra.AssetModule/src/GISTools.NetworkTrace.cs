/*
 * Traces and checks pipe networks and edits link geometry in the GIS map. Tracing takes one of two
 * routes. When a water or SWMM model with assets is loaded, TraceNetwork builds a graph from the
 * model, walks it from a chosen node and selects the visited node and link names. Otherwise it
 * follows pipe features on the map layer by searching around each pipe's end vertices and
 * recursing. Validation uses the same endpoint search to find touching pipes that AttributeMatch
 * does not accept, and the ReverseLink overloads flip a feature's vertex order and then mirror the
 * change in the in-memory asset by swapping its end nodes.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Microsoft.Win32;
using DevExpress.Charts.Native;
using System.Windows;
using CyneTra.Core.GraphTree;
using System.Linq;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Finds pairs of touching pipes on the layer mapped to pValInfo.AssetType for which
        /// AttributeMatch returns false on the pValInfo.Parameter field, and replaces the map
        /// selection with them. Returns false when the registry, layer, object ID field, parameter
        /// field or cursor is missing, or when the query throws. Returns true once the scan
        /// finishes, even when nothing is found.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> RunValidationAsync(ValidationInfo pValInfo)
        {
            if (null == pValInfo) return false;
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pAssetReginfo) return false;
            LayerMappingInfo pMapInfo = pAssetReginfo.LayerMappingInfo(pValInfo.AssetType);
            FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer(pMapInfo.LayerName);
            if (null == pLayer) return false;
            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return false;

            // The field index is looked up once and reused for every AttributeMatch call; a
            // negative index means the layer has no field with that name.
            int nFldIndex = await LayerWrapper.FindFieldAsync(pLayer, pValInfo.Parameter);
            if (nFldIndex < 0) return false;

            // Declared outside the lambda so the cursor chosen on the queued thread is visible to
            // the scan below.
            ArcGIS.Core.Data.RowCursor? pCursor = null;
            try
            {
                // Layer selection and search calls run on the queued thread, as ArcGIS Pro
                // requires for these data calls.
                await QueuedTask.Run(async () =>
                {
                    //try to do query on selected set first
                    Selection pSelection = pLayer.GetSelection();
                    // When the user has selected features, only the selected pipes are scanned as
                    // starting pipes.
                    if ((null != pSelection) && (pSelection.GetCount() > 0))
                    {
                        pCursor = await LayerWrapper.Search(pSelection, true);
                    }
                    // Falls back to the whole layer when there is no selection or the selection
                    // search gave no cursor.
                    if (null == pCursor)
                    {
                        pCursor = await LayerWrapper.Search(pLayer);
                    }


                }, TaskCreationOptions.None);
                if (null == pCursor) return false;
            }
            catch (Exception ex)
            {
                // Exceptions from the query are shown to the user and end the validation with
                // false.
                ServiceModule.ShowMsg(ex.Message);
                return false;
            }


            if (null == pCursor) return false;
            // pObjectIDs collects the result in discovery order without duplicates; pCheckedList
            // holds the pipes already used as a start.
            List<long> pObjectIDs = new List<long>();
            List<long> pCheckedList = new List<long>();
            await QueuedTask.Run(async () =>
            {
                while (pCursor.MoveNext())
                {
                    Row pRow = pCursor.Current;
                    long nObjectId = pRow.GetObjectID();
                    // A pipe already used as a start is not used as a start again, so each pipe
                    // has its own ends searched once in this scan.
                    if (pCheckedList.Contains(nObjectId)) continue;
                    pCheckedList.Add(nObjectId);
                    Feature pPipeFeature = (Feature)pRow;
                    Polyline? pPolyline = (Polyline?)pPipeFeature.GetShape();
                    if (null == pPolyline) continue;

                    ReadOnlyPointCollection? pPoints = pPolyline.Points;
                    if ((null == pPoints) || (pPoints.Count < 1)) continue;
                    MapPoint pFromPt = pPoints[0];
                    // A 0.1 buffer around the first vertex, in the units of the point's spatial
                    // reference, catches pipes whose ends sit at the junction without needing
                    // exactly equal coordinates.
                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);

                    // The where clause excludes the pipe itself; with an ID field OBJECTID and
                    // pipe 42 it reads OBJECTID<>42.
                    ArcGIS.Core.Data.RowCursor? pPipeCursor = await LayerWrapper.Search(pLayer, pFromPtBuffer, sPipeObjectIDField + "<>" + nObjectId.ToString(), ArcGIS.Core.Data.SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            long nOId = pPipe.GetObjectID();
                            // Neighbours for which AttributeMatch returns true are skipped;
                            // otherwise both pipes of the pair are recorded. For example, pipes 7
                            // and 9 touching give 7 and 9, and when 9 is later the start, the same
                            // pair is met again but AddToList keeps one copy of each.
                            if (true == AttributeMatch(pPipe, pPipeFeature, nFldIndex)) continue;
                            AddToList(pObjectIDs, nObjectId);
                            AddToList(pObjectIDs, nOId);
                        }
                    }

                    // The last vertex is checked the same way, so pairs are found at either end of
                    // the pipe.
                    MapPoint pToPt = pPoints[pPoints.Count - 1];

                    Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);


                    pPipeCursor = await LayerWrapper.Search(pLayer, pToPtBuffer, sPipeObjectIDField + "<>" + nObjectId.ToString(), ArcGIS.Core.Data.SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            long nOId = pPipe.GetObjectID();
                            if (true == AttributeMatch(pPipe, pPipeFeature, nFldIndex)) continue;
                            AddToList(pObjectIDs, nObjectId);
                            AddToList(pObjectIDs, nOId);
                        }
                    }

                }

            }, TaskCreationOptions.None);

            int nCount = pObjectIDs.Count;
            if (nCount > 0)
            {
                if (1 == nCount) ServiceModule.ShowMsg("1 asset has been found.");
                else ServiceModule.ShowMsg(nCount.ToString() + " assets have been found.");
                // The previous selection is cleared before the new one is applied, and also when
                // nothing is found, so earlier results do not stay selected.
                MappingTool.ClearSelection();
                await LayerWrapper.Select(pLayer, pObjectIDs, SelectionCombinationMethod.New);
            }
            else
            {
                ServiceModule.ShowMsg("No assets have been found.");
                MappingTool.ClearSelection();
            }
            return true;
        }

        /// <summary>
        /// Prompts the user to pick a node in the map and traces from it; returns quietly when
        /// nothing is picked.
        /// </summary>
        private static void TraceTwinNetwork(int nTraceDirection)
        {
            ServiceModule.ShowMsg("Please select a start node to trace.");
            string sNodeID = AssetModule.GetLiveSelectAsset(null, AssetIDType.TraceModel);
            if (string.IsNullOrEmpty(sNodeID)) return;
            TraceTwinNetwork(nTraceDirection, sNodeID);
        }

        /// <summary>
        /// Builds a graph of the loaded water or SWMM model, walks it from the node whose Name
        /// equals sNodeID, and adds the reached node and link names to the asset selection.
        /// nTraceDirection 0 follows every connection; any other value follows only edges whose
        /// Direction equals it.
        /// </summary>
        public static void TraceTwinNetwork(int nTraceDirection, string  sNodeID)  
        {
            if (string.IsNullOrEmpty(sNodeID)) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pRegInfo) return;
            CyneTra.Core.GraphTree.Map? pMap = null;

            WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
            CyneTra.Core.SWMM.SWMMModelInfo pSWMMModel = ModelService.GetInstance().SWMMModelInfo;

            if (true == pRegInfo.IsWater())
            {
                // Flow-based edge directions are requested only for a directional trace; an
                // undirected trace (0) ignores them even when TraceFlowBased is set.
                bool bApplyFlow = ((true == pRegInfo.TraceFlowBased) && (0 != nTraceDirection));
                pMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pWaterModel, null, null, pRegInfo.TraceActiveOnly, bApplyFlow);
            }
            else
            {
                // Any registry that is not water is treated as SWMM.
                pMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pSWMMModel, pRegInfo.TraceActiveOnly);
            }

            if ((null == pMap) || (null == pMap.Nodes))
            {
                ServiceModule.ShowMsg("Could not build tracing network.");
                return;
            }


            // Node names are matched exactly, and the first match is used.
            CyneTra.Core.GraphTree.Node? startNode = pMap.Nodes.FirstOrDefault(p => p.Name == sNodeID);
            if (null == startNode)
            {
                ServiceModule.ShowMsg("Could not locate node " + sNodeID + ".");
                return;
            }

            // TraceNextNode fills these sets, and they also serve as the result.
            HashSet<string> visitedNodes = new HashSet<string>();
            HashSet<string> visitedLinks = new HashSet<string>();
            TraceNextNode(nTraceDirection, startNode, visitedNodes, visitedLinks);
            // With the New combination method the old selection is cleared first; other methods
            // keep it, so the trace adds to it.
            if (SelectionEnvironment.CombinationMethod == SelectionCombinationMethod.New)
            {
                ClearSelection();
            }
            if (visitedNodes.Count > 0)
            {
                // Called once for node names (true) and once for link names (false), each only
                // when that list is non-empty.
                AssetModule.AddAssetListSelection(true, visitedNodes.ToList(), true);
            }
            if (visitedLinks.Count > 0)
            {
                AssetModule.AddAssetListSelection(false, visitedLinks.ToList(), true);
            }
        }

        /// <summary>
        /// Depth-first walk using an explicit stack, so long networks do not deepen the call stack.
        /// Results accumulate in the caller's sets, and a link name already in visitedLinks is
        /// never followed again.
        /// </summary>
        public static void TraceNextNode(int nTraceDirection, CyneTra.Core.GraphTree.Node startNode, HashSet<string> visitedNodes, HashSet<string> visitedLinks)
        {
            Stack<CyneTra.Core.GraphTree.Node> stack = new Stack<CyneTra.Core.GraphTree.Node>();
            stack.Push(startNode); // Start from the given node

            while (stack.Count > 0)
            {
                // A node can be pushed more than once through different links before it is popped,
                // so it may be expanded again; the link set keeps each link from pushing twice.
                CyneTra.Core.GraphTree.Node currentNode = stack.Pop();

                // Mark the current node as visited
                visitedNodes.Add(currentNode.Name);

                // If the node has no connections, skip it
                if ((currentNode.Connections == null) || (currentNode.Connections.Count < 1))
                {
                    continue;
                }

                // Iterate over the connections of the current node
                foreach (var edge in currentNode.Connections)
                {
                    // Example with direction 1: from node A, a link L1 to B with Direction 1 is
                    // recorded and B is pushed, while a link L2 to C with any other Direction is
                    // ignored, so C stays unreached unless another path leads there.
                    if (false == visitedNodes.Contains(edge.ConnectedNode.Name))
                    {
                        if ((0 == nTraceDirection) || (edge.Direction == nTraceDirection))
                        {
                            if (false == visitedLinks.Contains(edge.Name))
                            {
                                visitedLinks.Add(edge.Name);
                                stack.Push(edge.ConnectedNode);
                            }
                        }
                    }
                    else
                    {
                        // A link to a node already visited is still recorded once it passes the
                        // direction filter, so a link closing a loop between two reached nodes is
                        // selected too.
                        if ((0 == nTraceDirection) || (edge.Direction == nTraceDirection))
                        {
                            if (false == visitedLinks.Contains(edge.Name))
                            {
                                visitedLinks.Add(edge.Name);
                                if (false == visitedNodes.Contains(edge.ConnectedNode.Name)) stack.Push(edge.ConnectedNode);
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Entry point for a trace in the given direction. When the registry's model is loaded and
        /// has assets, the graph trace is used; otherwise the trace follows pipe geometry on the
        /// map from the active pipe.
        /// </summary>
        public static async void TraceNetwork(int nTraceDirection)
        {

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pRegInfo) return;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo? pModelInfo = ModelService.GetInstance().ModelInfo;
                if ((pModelInfo != null) && (pModelInfo.TotalAssets() > 0))
                {
                    TraceTwinNetwork(nTraceDirection);
                    return;
                }
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo? pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if ((pModelInfo != null) && (pModelInfo.TotalAssets() > 0))
                {
                    TraceTwinNetwork(nTraceDirection);
                    return;
                }
            }

            // Reached when no model is loaded or the loaded model has no assets.
            int nAssetType = 0;
            string sStartId = "";


            // The active asset must exist and, as checked below, be of the registry's active asset
            // type; otherwise the user is asked to pick a pipe.
            if (false == DocWinProperty.Instance.GetActiveAsset(out nAssetType,out sStartId))
            {
                ServiceModule.ShowMsg("No active pipe has been selected.  Please select a pipe to start tracing.");
                return;
            }
            ArcGIS.Core.Data.Feature? pFeature =  await AssetModule.SelectAssetByID(nAssetType, sStartId, false, false);
            if (null == pFeature)
            {
                ServiceModule.ShowMsg("Could not locate asset '" + sStartId + "'.");
                return;
            }


            if (nAssetType != pRegInfo.GetActiveAssetType())
            {
                ServiceModule.ShowMsg("Please select a pipe to start tracing.");
                return;
            }

            FeatureLayer? pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetPipeLayerMappingInfo().LayerName);
            if (null == pAssetLayer) return;
            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return;

            List<long> pPipeList = new List<long>();

            await QueuedTask.Run(async () =>
            {
                // bTraceBothDirection is true only for direction 0, which lets each recursive step
                // follow neighbours at both ends whatever their orientation.
                bool bResult = await TracePipeAsync(pFeature, sPipeObjectIDField,pAssetLayer, pPipeList, nTraceDirection, 0 == nTraceDirection);
                if (true == bResult)
                {
                    if (pPipeList.Count > 0)
                    {
                        // The selection is replaced only after a true result, and a true result
                        // means the list holds at least the start pipe.
                        QueryFilter pipeFilter = new QueryFilter { ObjectIDs = pPipeList };
                        pAssetLayer.Select(pipeFilter, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New);
                    }
                }
            }, TaskCreationOptions.None);

        }

        /// <summary>
        /// Shows the in-between trace form modally; the method returns after the form closes.
        /// </summary>
        public static void TraceInBetween()
        {
            frmAssetTraceInBetween pForm = new frmAssetTraceInBetween();
            pForm.ShowDialog();
        }

        /// <summary>
        /// The linear search keeps first-insertion order and drops duplicates, so its cost grows
        /// with the length of the list.
        /// </summary>
        private static void AddToList(List<long> pList, long nID)
        {
            if (false == pList.Contains(nID)) pList.Add(nID);
        }

        /// <summary>
        /// Recursively follows pipes that touch the current pipe's end vertices, using vertex order
        /// as direction. -1 searches at the first vertex and follows pipes ending there, 1 searches
        /// at the last vertex and follows pipes starting there, and 0 does both ends. pPipeList is
        /// both the result and the visited set; adding the ID before recursing stops loops from
        /// recursing forever. Returns false only for a null feature, a missing shape or an empty
        /// point list.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> TracePipeAsync(Feature pPipeFeature, string sPipeObjectIDField, FeatureLayer pAssetLayer, List<long> pPipeList, int nTraceDirection = 0, bool bTraceBothDirection = false)
        {

            if (null == pPipeFeature) return false;


            long nPipeObjectID = pPipeFeature.GetObjectID();
            if (pPipeList.Contains(nPipeObjectID)) return true;
            pPipeList.Add(nPipeObjectID);

            Polyline? pPolyline = (Polyline?)pPipeFeature.GetShape();
            if (null == pPolyline) return false;

            ReadOnlyPointCollection? pPoints = pPolyline.Points;
            if ((null == pPoints) || (pPoints.Count < 1)) return false;

            try
            {
                if ((0 == nTraceDirection) || (-1 == nTraceDirection))
                {
                    MapPoint pFromPt = pPoints[0];

                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);


                    RowCursor? pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), ArcGIS.Core.Data.SpatialRelationship.Intersects);
                    if (null != pPipeCursor)
                    {

                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            //ConnectedLeftIsFromDirection
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                            {
                                if (true == bTraceBothDirection)
                                {
                                    // Each recursive call has its own catch, so a failure on one
                                    // neighbour is reported and the remaining neighbours are still
                                    // traced.
                                    try
                                    {
                                        await TracePipeAsync(pPipe, sPipeObjectIDField,pAssetLayer, pPipeList, 1, bTraceBothDirection);
                                    }
                                    catch (Exception ex)
                                    {
                                        ServiceModule.ShowMsg(ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                // Any other touching pipe is taken to end at this start vertex and
                                // is followed backward (-1) whenever this branch runs.
                                try
                                {
                                    await TracePipeAsync(pPipe, sPipeObjectIDField,pAssetLayer, pPipeList, -1, bTraceBothDirection);
                                }
                                catch (Exception ex)
                                {
                                    ServiceModule.ShowMsg(ex.Message);
                                }
                            }
                        }
                    }
                }

                if ((0 == nTraceDirection) || (1 == nTraceDirection))
                {
                    MapPoint pToPt = pPoints[pPoints.Count - 1];

                    Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);

                    RowCursor? pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), ArcGIS.Core.Data.SpatialRelationship.Intersects);

                    if (pPipeCursor != null)
                    {

                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            // Example for direction 1 on pipe A running P to Q: pipe B from Q to R
                            // starts within 0.1 of Q and is traced with 1. Pipe C from S to Q ends
                            // at Q, falls to the else branch, and is traced with -1 only when both
                            // directions are on.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                            {
                                try
                                {
                                    await TracePipeAsync(pPipe, sPipeObjectIDField,pAssetLayer, pPipeList, 1, bTraceBothDirection);
                                }
                                catch (Exception ex)
                                {
                                    ServiceModule.ShowMsg(ex.Message);
                                }
                            }
                            else
                            {

                                try { if (true == bTraceBothDirection) await TracePipeAsync(pPipe, sPipeObjectIDField,pAssetLayer, pPipeList, -1, bTraceBothDirection); }
                                catch (Exception ex)
                                {
                                    ServiceModule.ShowMsg(ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error outside the per-neighbour catches is reported, and the method still
                // returns true, keeping the pipes gathered so far.
                ServiceModule.ShowMsg(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Copies each vertex's X and Y into a Vertix with Z set to 0, keeping vertex order; a null
        /// line gives null rather than an empty list.
        /// </summary>
        public static List<Vertix>? GetVertixPoints(Polyline? pPolyline)
        {
            if (null == pPolyline) return null;
            List<Vertix> pVertices = new List<Vertix>();
            foreach (MapPoint pPt in pPolyline.Points)
            {
                pVertices.Add(new Vertix(pPt.X, pPt.Y, 0));
            }

            return pVertices;
        }

        /// <summary>
        /// Same conversion for a polygon, covering the points of all its parts in one flat list.
        /// </summary>
        public static List<Vertix>? GetVertixPoints(Polygon? pPolygon)
        {
            if (null == pPolygon) return null;
            List<Vertix> pVertices = new List<Vertix>();
            foreach (MapPoint pPt in pPolygon.Points)
            {
                pVertices.Add(new Vertix(pPt.X, pPt.Y, 0));
            }

            return pVertices;
        }

        /// <summary>
        /// Returns a one-element list for a point, or null for null.
        /// </summary>
        public static List<Vertix>? GetVertixPoints(MapPoint? pPt)
        {
            if (null == pPt) return null;
            List<Vertix> pVertices = new List<Vertix>();

            pVertices.Add(new Vertix(pPt.X, pPt.Y, 0));


            return pVertices;
        }


        /// <summary>
        /// Clips the given polygon by every subcatchment feature it intersects, so the result
        /// covers only ground not already inside an existing subcatchment. Returns null when the
        /// subcatchment layer or cursor is missing, when the remainder is empty or has more than
        /// one part, or when an exception is raised.
        /// </summary>
        public static async System.Threading.Tasks.Task<ArcGIS.Core.Geometry.Geometry?> GetAppendedPolygon(ArcGIS.Core.Geometry.Polygon pPolygon)
        {
            FeatureLayer? pLayer = AssetModule.GetSubcatchmentLayer();
            if (null == pLayer) return null;
            RowCursor? pRowCursor = await LayerWrapper.Search(pLayer, pPolygon, SpatialRelationship.Intersects, "");
            if (null == pRowCursor) return null;

            try
            {
                // pNewPolygon shrinks with each Difference, so later features are subtracted from
                // what earlier ones left.
                Polygon pNewPolygon = pPolygon;
                await QueuedTask.Run(() =>
                {
                    while (pRowCursor.MoveNext())
                    {
                        Feature? pFeature = (Feature)pRowCursor.Current;
                        if (null == pFeature) continue;
                        Geometry? pGeometry = pFeature.GetShape();
                        if ((null == pGeometry) || (pGeometry.IsEmpty))
                        {
                            continue;
                        }
                        pNewPolygon = (Polygon)GeometryEngine.Instance.Difference(pNewPolygon, pGeometry);
                    }
                }, TaskCreationOptions.None);

                if ((null == pNewPolygon)|| (pNewPolygon.IsEmpty)) return null;
                // Example: an existing subcatchment that crosses the new polygon from one side to
                // the other cuts it into two pieces, giving PartCount 2, and the result is
                // rejected.
                if (pNewPolygon.PartCount > 1)
                {
                    ServiceModule.ShowMsg("A subcatchment cannot be a multi-part polygon.");
                    return null;
                }

                return pNewPolygon;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Reverses a water link's drawn direction. The map feature's vertex order is flipped and
        /// stored, then the in-memory link gets the new vertex list and swapped from and to node
        /// IDs so model and map agree. Only Pipe, Pump and Valve are handled; any other link leaves
        /// nAssetType at -1 and the method returns.
        /// </summary>
        public static async void ReverseLink(CyneTra.Core.Common.ILink? pLink)
        {
            if (null == pLink) return;
            int nAssetType = -1;
            string sAssetID = "";



            sAssetID = pLink.AssetId;
            if (pLink is Pipe)
            {
                nAssetType =(int)AssetIDType.Pipe;
            }
            else if (pLink is Pump)
            {
                nAssetType = (int)AssetIDType.Pump;
            }
            else if (pLink is Valve)
            {
                nAssetType = (int)AssetIDType.Valve;
            }
            if (nAssetType < 0) return;

            ArcGIS.Core.Data.Feature? pFeature = await AssetModule.SelectAssetByID(nAssetType, sAssetID, false, true);
            if (null == pFeature)
            {
                ServiceModule.ShowMsg("Could not locate link '" + sAssetID + "'.");
                return;
            }

            Polyline? pLine = null;
            // Shape read, reversal, store and redraw run on the queued thread; pLine stays null
            // when the feature has no shape, which skips the model update below.
            await QueuedTask.Run(async () =>
            {
                Geometry pGeometry = pFeature.GetShape();
                if (pGeometry != null)
                {
                    pLine = (Polyline)GeometryEngine.Instance.ReverseOrientation((Multipart)pGeometry);
                    pFeature.SetShape(pLine);
                    pFeature.Store();
                    MapView.Active.Redraw(false);
                }


            }, TaskCreationOptions.None);

            if (null == pLine) return;
            // Vertices are taken from the reversed line, so this must follow the geometry edit;
            // for example, from-node J1 and to-node J2 become J2 and J1.
            pLink.Points = GetVertixPoints(pLine);
            string sFromID = pLink.FromNodeId;
            string sToID = pLink.ToNodeId;
            pLink.FromNodeId = sToID;
            pLink.ToNodeId = sFromID;
            // Marks the twin data dirty, then re-reads the asset's data so the reversed link is
            // shown.
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            await DocWinProperty.Instance.ReadAssetData(nAssetType, sAssetID, false, false);
            ServiceModule.ShowMsg("Link " + sAssetID + "'s geometry has been reversed.");

        }






        /// <summary>
        /// SWMM version of the reversal for conduits, pumps, orifices, weirs and outlets; any other
        /// asset returns unchanged. Each type is cast separately because its end-node properties
        /// are set through the concrete class.
        /// </summary>
        public static async void ReverseLink(CyneTra.Core.Common.IAsset? pLink)
        {
            if (null == pLink) return;
            int nAssetType = -1;
            string sAssetID = "";



            sAssetID = pLink.AssetId;
            if (pLink is CyneTra.Core.SWMM.Conduit)
            {
                nAssetType = (int)AssetIDType.Conduit;
            }
            else if (pLink is CyneTra.Core.SWMM.Pump)
            {
                nAssetType = (int)AssetIDType.SWMMPump;
            }
            else if (pLink is CyneTra.Core.SWMM.Orifice)
            {
                nAssetType = (int)AssetIDType.Orifice;
            }
            else if (pLink is CyneTra.Core.SWMM.Weir)
            {
                nAssetType = (int)AssetIDType.Weir;
            }
            else if (pLink is CyneTra.Core.SWMM.Outlet)
            {
                nAssetType = (int)AssetIDType.Outlet;
            }
            if (nAssetType < 0) return;

            ArcGIS.Core.Data.Feature? pFeature = await AssetModule.SelectAssetByID(nAssetType, sAssetID, false, true);
            if (null == pFeature)
            {
                ServiceModule.ShowMsg("Could not locate link '" + sAssetID + "'.");
                return;
            }

            Polyline? pLine = null;
            await QueuedTask.Run(async () =>
            {
                Geometry pGeometry = pFeature.GetShape();
                if (pGeometry != null)
                {
                    pLine = (Polyline )GeometryEngine.Instance.ReverseOrientation((Multipart)pGeometry);
                    pFeature.SetShape(pLine);
                    pFeature.Store();
                    MapView.Active.Redraw(false);
                }


            }, TaskCreationOptions.None);

            if (null == pLine) return;

            // A conduit's inlet and outlet offsets belong to its ends, so they swap along with the
            // nodes; for example, inlet 0.5 and outlet 0.0 become inlet 0.0 and outlet 0.5.
            if (pLink is CyneTra.Core.SWMM.Conduit)
            {
                CyneTra.Core.SWMM.Conduit pAsset = (CyneTra.Core.SWMM.Conduit)pLink;
                pAsset.Points = GetVertixPoints(pLine);
                string sFromID = pAsset.FromNodeId;
                string sToID = pAsset.ToNodeId;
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
            else if (pLink is CyneTra.Core.SWMM.Orifice)
            {
                CyneTra.Core.SWMM.Orifice pAsset = (CyneTra.Core.SWMM.Orifice)pLink;
                pAsset.Points = GetVertixPoints(pLine);
                string sFromID = pAsset.FromNodeId;
                string sToID = pAsset.ToNodeId;
                pAsset.FromNodeId = sToID;
                pAsset.ToNodeId = sFromID;
            }
            else if (pLink is CyneTra.Core.SWMM.Weir)
            {
                CyneTra.Core.SWMM.Weir pAsset = (CyneTra.Core.SWMM.Weir)pLink;
                pAsset.Points = GetVertixPoints(pLine);
                string sFromID = pAsset.FromNodeId;
                string sToID = pAsset.ToNodeId;
                pAsset.FromNodeId = sToID;
                pAsset.ToNodeId = sFromID;
            }
            else if (pLink is CyneTra.Core.SWMM.Outlet)
            {
                CyneTra.Core.SWMM.Outlet pAsset = (CyneTra.Core.SWMM.Outlet)pLink;
                pAsset.Points = GetVertixPoints(pLine);
                string sFromID = pAsset.FromNodeId;
                string sToID = pAsset.ToNodeId;
                pAsset.FromNodeId = sToID;
                pAsset.ToNodeId = sFromID;
            }

            // Calls SaveActiveScenarioData directly, where the water overload sets
            // IsDigitalTwinDirty instead.
            AssetService.GetInstance().SaveActiveScenarioData();
            await DocWinProperty.Instance.ReadAssetData(nAssetType, sAssetID, false, false);
            ServiceModule.ShowMsg("Link " + sAssetID + "'s geometry has been reversed.");
        }

    }
}
