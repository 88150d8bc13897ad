/*
 * Builds a water network model from map layers: point layers supply the existing nodes, and
 * polyline layers supply pumps, valves and pipes whose two endpoints are snapped to the nearest
 * node. GetNodePoints collects node features into a dictionary keyed by asset ID.
 * CreateWaterModelAsync bulk-loads those nodes into an RBush tree and queries it through RTreeUtl
 * for each line endpoint, creating a new junction wherever no node lies within the snap distance.
 * Each new junction goes into both the tree and the dictionary, so later lines snap to it and
 * later generated IDs avoid it. The finished elements are appended to the WaterModelInfo property.
 * RTreeUtl also finds which polygon in a SpatialPolygon tree contains a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using CyneTra.Application;

using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Envelope = RBush.Envelope;
using RBush;


namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Holds the output model between calls, so the builder is stateful rather than a set of pure
    /// functions.
    /// </summary>
    public class ModelBuilder
    {
        /// <summary>
        /// Lists in this model are appended to by CreateWaterModelAsync, not replaced, so a second
        /// run on the same builder adds its elements after those of the first.
        /// </summary>
        public WaterModelInfo WaterModelInfo { get; set; }

        /// <summary>
        /// Returns null when there is no registration, otherwise a dictionary of node positions
        /// keyed by asset ID, possibly empty. Layers that are unnamed, missing, not point layers or
        /// lack the ID field are skipped quietly.
        /// </summary>
        public async Task<Dictionary<string, AssetNode>> GetNodePoints(AssetRegInfo effectiveRegistration = null, CancellationToken cancellationToken = default, Action checkCancellation = null)
        {
            CheckCancellation(cancellationToken, checkCancellation);
            // An explicit registration takes priority over the one held by the shared AssetService
            // instance.
            var pRegInfo = effectiveRegistration ?? AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            // Water registrations search layer indexes 2 down to 0, others 3 down to 0; because an
            // ID already present is skipped below, the layer searched first keeps an ID that
            // appears in several layers.
            int nStartType = pRegInfo.IsWater() ? 2 : 3;
            int nEndType = 0;

            Dictionary<string, AssetNode> pNodeDict = new Dictionary<string, AssetNode>();

            // Search Each Node Layer, from the last one down to the first
            for (int ni = nStartType; ni >= nEndType; ni--)
            {
                CheckCancellation(cancellationToken, checkCancellation);

                string sLayer = pRegInfo.GetLayerName(ni);
                if (string.IsNullOrEmpty(sLayer)) continue;

                string sAssetIDFld = pRegInfo.GetAssetIDField(ni);
                if (string.IsNullOrEmpty(sAssetIDFld)) continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer == null) continue;

                // Point layer only
                if (pLayer.ShapeType != esriGeometryType.esriGeometryPoint) continue;

                // A negative index means the ID field is not in the layer, and that layer is
                // skipped.
                int nIDFld = await LayerWrapper.FindFieldAsync(pLayer, sAssetIDFld);
                if (nIDFld < 0) continue;

                // Geodatabase cursors in ArcGIS Pro must be used on the QueuedTask thread. Each
                // await finishes before the next layer starts, so the dictionary is never written
                // from two threads at once.
                await QueuedTask.Run(() =>
                {
                    CheckCancellation(cancellationToken, checkCancellation);

                    using (RowCursor pRowCursor = pLayer.Search())
                    {
                        if (pRowCursor == null) return;

                        while (true)
                        {
                            // Checking before every row lets a cancellation stop a long layer scan
                            // midway rather than only between layers.
                            CheckCancellation(cancellationToken, checkCancellation);
                            if (!pRowCursor.MoveNext()) break;

                            using (var pFeat = (Feature)pRowCursor.Current)
                            {
                                // Get feature ID & check for NULLs
                                string sFID = StringHandling.DBObj2Str(pFeat[nIDFld]);
                                // Features with a null or empty ID cannot be keyed and are
                                // dropped.
                                if (string.IsNullOrEmpty(sFID)) continue;

                                // See if this Node ID is already in the list
                                if (pNodeDict.ContainsKey(sFID)) continue;

                                // Get Geometry & check for NULLs & empties
                                MapPoint shape = (MapPoint)pFeat.GetShape();
                                // The cast assumes every feature in a point layer carries a
                                // MapPoint shape; null and empty shapes are dropped.
                                if (shape == null || shape.IsEmpty) continue;

                                // Save it
                                pNodeDict[sFID] = new AssetNode(sFID, ni, shape.X, shape.Y);
                            }
                        }
                    }
                });
            }

            CheckCancellation(cancellationToken, checkCancellation);
            return pNodeDict;
        }

        /// <summary>
        /// Turns the pump, valve and pipe layers into model elements, each linked to a from-node
        /// and a to-node. With bApplySelection set, only selected features are read, and a layer
        /// with nothing selected contributes nothing. Returns null only when there is no
        /// registration.
        /// </summary>
        public async Task<WaterModelInfo> CreateWaterModelAsync(bool bApplySelection, AssetRegInfo effectiveRegistration = null, CancellationToken cancellationToken = default, Action checkCancellation = null)
        {
            CheckCancellation(cancellationToken, checkCancellation);
            var pRegInfo = effectiveRegistration ?? AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            // Search Distance
            double rSearchDist = pRegInfo.EditConnectivityBuffer;
            // A snap distance of zero or less is replaced with 0.1 map units, so endpoints still
            // snap onto nodes they touch exactly.
            if (rSearchDist <= 0) { rSearchDist = 0.1; }

            // Length Scale Factor (use like this: (Convert.ToDouble(map units * scale factor)));
            double rLengScale = pRegInfo.LengthScale;
            // A zero or negative scale would make every pipe length non-positive, so 1 is used
            // instead.
            if (rLengScale <= 0) { rLengScale = 1; }

            // Convert
            var pNodeDict = await GetNodePoints(pRegInfo, cancellationToken, checkCancellation);
            CheckCancellation(cancellationToken, checkCancellation);
            // Treating a null result as empty lets the model be built entirely from generated
            // junctions.
            if (pNodeDict == null) { pNodeDict = new Dictionary<string, AssetNode>(); }

            // Save the Tree
            RBush<SpatialPoint> rtree = new RBush<SpatialPoint>();
            // An empty tree still works for queries, so bulk loading is done only when there are
            // nodes to load.
            if (pNodeDict.Count > 0)
            {
                List<SpatialPoint> spatialPoints = new List<SpatialPoint>();
                foreach (var pNode in pNodeDict)
                {
                    CheckCancellation(cancellationToken, checkCancellation);
                    SpatialPoint pSpatialPoint = new SpatialPoint(pNode.Value);
                    spatialPoints.Add(pSpatialPoint);
                }
                CheckCancellation(cancellationToken, checkCancellation);
                // Bulk loading builds a better-packed tree than inserting points one by one; the
                // junctions created later are inserted singly.
                rtree.BulkLoad(spatialPoints);
            }

            // Create Pipes & Nodes
            Dictionary<string, Junction> pJunctionDict = new Dictionary<string, Junction>();
            Dictionary<string, Tank> pTankDict = new Dictionary<string, Tank>();
            Dictionary<string, Reservoir> pResDict = new Dictionary<string, Reservoir>();
            Dictionary<string, Pump> pPumpDict = new Dictionary<string, Pump>();
            Dictionary<string, Valve> pValveDict = new Dictionary<string, Valve>();
            Dictionary<string, Pipe> pPipeDict = new Dictionary<string, Pipe>();

            // Mapping Info
            LayerMappingInfo pJunctionMappingInfo = pRegInfo.LayerMappingInfo((int)WaterAssetType.Junction);

            // PipeSize Field
            string sPipeSizeFld = pRegInfo.GetPipeSizeIDField();

            // Search for Elements
            for (int ni = (int)WaterAssetType.Pump; ni <= (int)WaterAssetType.Pipe; ni++)
            {
                CheckCancellation(cancellationToken, checkCancellation);

                // Layer & IDField
                string sLayer = pRegInfo.GetLayerName(ni);
                if (string.IsNullOrEmpty(sLayer)) continue;

                string sAssetIDFld = pRegInfo.GetAssetIDField(ni);
                if (string.IsNullOrEmpty(sAssetIDFld)) continue;

                // Open Layer & See if the Field Exists
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer == null) continue;

                // Polyline layer only
                if (pLayer.ShapeType != esriGeometryType.esriGeometryPolyline) continue;

                int nIDFld = await LayerWrapper.FindFieldAsync(pLayer, sAssetIDFld);
                if (nIDFld < 0) continue;

                // PipeSize Field
                int nDiameterFld = -1;
                // Diameter is read only for the pipe layer; a missing size field leaves the index
                // at -1 and pipes without a diameter.
                if (!string.IsNullOrEmpty(sPipeSizeFld) && ni == (int)WaterAssetType.Pipe)
                {
                    nDiameterFld = await LayerWrapper.FindFieldAsync(pLayer, sPipeSizeFld);
                }

                await QueuedTask.Run(() =>
                {
                    CheckCancellation(cancellationToken, checkCancellation);

                    // The using block accepts a null selection, so the same code path serves both
                    // the selected-only and whole-layer cases.
                    using (Selection pSelection = bApplySelection ? pLayer.GetSelection() : null)
                    {
                        if (bApplySelection && (pSelection == null || pSelection.GetCount() < 1)) return;

                        // The selection search passes true for a recycling cursor, which reuses
                        // one row object, so each row is read only within its own iteration.
                        using (RowCursor pRowCursor = bApplySelection ? pSelection.Search(null, true) : pLayer.Search())
                        {
                            if (pRowCursor == null) return;

                            while (true)
                            {
                                CheckCancellation(cancellationToken, checkCancellation);
                                if (!pRowCursor.MoveNext()) break;

                                using (var pFeat = (Feature)pRowCursor.Current)
                                {
                                    // Get feature ID & check for NULLs
                                    string sFID = StringHandling.DBObj2Str(pFeat[nIDFld]);
                                    if (string.IsNullOrEmpty(sFID)) continue;

                                    // Diameter
                                    float rDiam = 0;
                                    // A repeated asset ID within a line type keeps the first
                                    // feature read and skips the rest before any nodes are created
                                    // for it.
                                    switch (ni)
                                    {
                                        case (int)WaterAssetType.Pump:
                                            if (pPumpDict.ContainsKey(sFID)) continue;
                                            break;
                                        case (int)WaterAssetType.Valve:
                                            if (pValveDict.ContainsKey(sFID)) continue;
                                            break;
                                        default: // (int)WaterAssetType.Pipe
                                            if (pPipeDict.ContainsKey(sFID)) continue;
                                            if (nDiameterFld >= 0) rDiam = StringHandling.DBObj2Float(pFeat[nDiameterFld]);
                                            break;
                                    }

                                    // end of switch

                                    // Get Geometry & check for NULLs & empties
                                    Polyline shape = (Polyline)pFeat.GetShape();
                                    if (shape == null || shape.IsEmpty) continue;

                                    // Get the points
                                    ReadOnlyPointCollection pPoints = shape.Points;
                                    // An empty point list would leave no endpoints to snap, so the
                                    // feature is skipped.
                                    if (pPoints == null || pPoints.Count < 1) continue; // no points

                                    // 1st Node (found or new)
                                    AssetNode pStart = RTreeUtl.FindNearestPointWithinDistance(rtree, pPoints[0], rSearchDist);
                                    if (pStart == null)
                                    {
                                        // Create a junction
                                        string sNewID = GetNextJunctionID(pNodeDict, pJunctionMappingInfo, cancellationToken, checkCancellation);
                                        pStart = new AssetNode(sNewID, (int)WaterAssetType.Junction, pPoints[0].X, pPoints[0].Y);

                                        // Create a node and add it to the list
                                        rtree.Insert(new SpatialPoint(pStart)); // save it
                                        // Adding it to the node dictionary keeps the next
                                        // generated ID from reusing this one.
                                        pNodeDict[sNewID] = pStart;
                                    }

                                    // Save it to the proper dictionary
                                    string sStart = pStart.AssetId;
                                    // Any node type other than tank or reservoir, including point
                                    // types read by GetNodePoints, is written out as a junction.
                                    // Each node is written only once however many lines touch it.
                                    if (pStart.AssetType == (int)WaterAssetType.Tank)
                                    {
                                        if (!pTankDict.ContainsKey(sStart)) pTankDict[sStart] = new Tank()
                                        {
                                            AssetId = sStart,
                                            X = (double)pStart.Point.X,
                                            Y = (double)pStart.Point.Y
                                        };
                                    }
                                    else if (pStart.AssetType == (int)WaterAssetType.Reservoir)
                                    {
                                        if (!pResDict.ContainsKey(sStart)) pResDict[sStart] = new Reservoir()
                                        {
                                            AssetId = sStart,
                                            X = (double)pStart.Point.X,
                                            Y = (double)pStart.Point.Y
                                        };
                                    }
                                    else
                                    {
                                        if (!pJunctionDict.ContainsKey(sStart)) pJunctionDict[sStart] = new Junction()
                                        {
                                            AssetId = sStart,
                                            X = (double)pStart.Point.X,
                                            Y = (double)pStart.Point.Y
                                        };
                                    }

                                    // 2nd Node (found or new)
                                    AssetNode pEnd = RTreeUtl.FindNearestPointWithinDistance(rtree, pPoints[pPoints.Count - 1], rSearchDist);
                                    if (pEnd == null)
                                    {
                                        // Create a junction
                                        string sNewID = GetNextJunctionID(pNodeDict, pJunctionMappingInfo, cancellationToken, checkCancellation);
                                        pEnd = new AssetNode(sNewID, (int)WaterAssetType.Junction, pPoints[pPoints.Count - 1].X, pPoints[pPoints.Count - 1].Y);

                                        // Create a node and add it to the list
                                        rtree.Insert(new SpatialPoint(pEnd)); // Save it
                                        pNodeDict[sNewID] = pEnd;
                                    }

                                    // Save it to the proper dictionary
                                    string sEnd = pEnd.AssetId;
                                    if (pEnd.AssetType == (int)WaterAssetType.Tank)
                                    {
                                        if (!pTankDict.ContainsKey(sEnd)) pTankDict[sEnd] = new Tank()
                                        {
                                            AssetId = sEnd,
                                            X = (double)pEnd.Point.X,
                                            Y = (double)pEnd.Point.Y
                                        };
                                    }
                                    else if (pEnd.AssetType == (int)WaterAssetType.Reservoir)
                                    {
                                        if (!pResDict.ContainsKey(sEnd)) pResDict[sEnd] = new Reservoir()
                                        {
                                            AssetId = sEnd,
                                            X = (double)pEnd.Point.X,
                                            Y = (double)pEnd.Point.Y
                                        };
                                    }
                                    else
                                    {
                                        if (!pJunctionDict.ContainsKey(sEnd)) pJunctionDict[sEnd] = new Junction()
                                        {
                                            AssetId = sEnd,
                                            X = (double)pEnd.Point.X,
                                            Y = (double)pEnd.Point.Y
                                        };
                                    }

                                    // The element keeps its full vertex list, so the drawn shape
                                    // is preserved and not just its two endpoints.
                                    List<Vertix> pLine = GISTools.GetVertixPoints(shape);

                                    switch (ni)
                                    {
                                        case (int)WaterAssetType.Pump:
                                            Pump pPump = new Pump()
                                            {
                                                AssetId = sFID,
                                                FromNodeId = sStart,
                                                ToNodeId = sEnd,
                                                Points = pLine
                                            };
                                            pPumpDict[sFID] = pPump;
                                            break;
                                        case (int)WaterAssetType.Valve:
                                            Valve pValve = new Valve()
                                            {
                                                AssetId = sFID,
                                                FromNodeId = sStart,
                                                ToNodeId = sEnd,
                                                Points = pLine
                                            };
                                            pValveDict[sFID] = pValve;
                                            break;
                                        default: // (int)WaterAssetType.Pipe
                                            // Physical Values
                                            float rLength = (float)(ArcGIS.Core.Geometry.GeometryEngine.Instance.Length(shape) * rLengScale);
                                            // A zero or negative length is replaced with 5 so that
                                            // every pipe has a positive length.
                                            if (rLength <= 0) rLength = 5; // 5'
                                            rLength = (float)Math.Round(rLength, 2);

                                            Pipe pPipe = new Pipe()
                                            {
                                                AssetId = sFID,
                                                FromNodeId = sStart,
                                                ToNodeId = sEnd,
                                                Points = pLine,
                                                Length = rLength,
                                            };
                                            // Without a positive size value the pipe keeps
                                            // whatever Diameter default the Pipe class has.
                                            if (rDiam > 0) pPipe.Diameter = rDiam;
                                            pPipeDict[sFID] = pPipe;
                                            break;
                                    }

                                    // end of switch
                                }
                            }
                        }
                    }
                });
            }

            // Cancellation here leaves WaterModelInfo untouched, because everything before this
            // point only filled local dictionaries.
            CheckCancellation(cancellationToken, checkCancellation);

            // Lists that are null are created first, so AddRange can append to a model that was
            // only partly filled.
            if (WaterModelInfo == null) WaterModelInfo = new WaterModelInfo();

            if (WaterModelInfo.Junctions == null) WaterModelInfo.Junctions = new List<Junction>();
            WaterModelInfo.Junctions.AddRange(pJunctionDict.Values);

            if (WaterModelInfo.Tanks == null) WaterModelInfo.Tanks = new List<Tank>();
            WaterModelInfo.Tanks.AddRange(pTankDict.Values);

            if (WaterModelInfo.Reservoirs == null) WaterModelInfo.Reservoirs = new List<Reservoir>();
            WaterModelInfo.Reservoirs.AddRange(pResDict.Values);

            if (WaterModelInfo.Pumps == null) WaterModelInfo.Pumps = new List<Pump>();
            WaterModelInfo.Pumps.AddRange(pPumpDict.Values);

            if (WaterModelInfo.Valves == null) WaterModelInfo.Valves = new List<Valve>();
            WaterModelInfo.Valves.AddRange(pValveDict.Values);

            if (WaterModelInfo.Pipes == null) WaterModelInfo.Pipes = new List<Pipe>();
            WaterModelInfo.Pipes.AddRange(pPipeDict.Values);

            return WaterModelInfo;
        }

        /// <summary>
        /// Both checks run in turn: the token throws OperationCanceledException once cancelled, and
        /// the optional callback can throw its own exception to stop the work.
        /// </summary>
        private static void CheckCancellation(CancellationToken token, Action checkCancellation)
        {
            token.ThrowIfCancellationRequested();
            checkCancellation?.Invoke();
        }

        /// <summary>
        /// Builds the next unused junction ID from the prefix and counter. Trace with prefix J,
        /// start 1, step 1: the first call returns J1 and leaves the counter at 1. Once J1 is in
        /// the dictionary, the next call retries J1, moves the counter to 2, then tries J2 and
        /// moves it to 3, and returns J2. The call after that returns J3 straight away.
        /// </summary>
        private string GetNextJunctionID(Dictionary<string, AssetNode> pNodeDict, LayerMappingInfo pMappingInfo, CancellationToken cancellationToken, Action checkCancellation)
        {
            string sNewID = $"{pMappingInfo.IDPrefix}{pMappingInfo.IDStartingNum}";
            // A step of zero or less would make the loop below retry one ID forever, so it is
            // forced to 1 and written back to the mapping.
            if (pMappingInfo.IDIncrement <= 0) pMappingInfo.IDIncrement = 1;

            while (pNodeDict.ContainsKey(sNewID))
            {
                CheckCancellation(cancellationToken, checkCancellation);
                // The ID is formed before the counter advances, so the counter always runs one
                // step ahead of the last ID tried.
                sNewID = $"{pMappingInfo.IDPrefix}{pMappingInfo.IDStartingNum}";
                pMappingInfo.IDStartingNum += pMappingInfo.IDIncrement;
            }
            return sNewID;
        }
    }

    /// <summary>
    /// Static helpers for RBush trees: nearest-node snapping for line endpoints, and
    /// point-in-polygon lookup for mesh polygons.
    /// </summary>
    public class RTreeUtl
    {
        #region Mesh tools
        /// <summary>
        /// Returns null for a null tree or when no polygon contains the point. A point on a polygon
        /// edge counts as inside.
        /// </summary>
        public static SpatialPolygon FindContainingPolygon(RBush<SpatialPolygon> rtree, double x, double y)
        {
            if (rtree == null) return null;

            // Query envelope contains only the point
            var searchEnvelope = new Envelope(x, y, x, y);
            var pCandidates = rtree.Search(searchEnvelope);

            // Filter by polygon containment
            var pMatches = from candidate in pCandidates
                           where IsPointInPolygon(candidate?.OriginalPolygon?.Points, x, y)
                           orderby GetNumericAssetId(candidate.OriginalPolygon.AssetId)
                           select candidate;

            return pMatches.FirstOrDefault();
        }

        private static long GetNumericAssetId(string assetId)
        {
            // IDs that do not parse as numbers sort after all numeric ones.
            return long.TryParse(assetId, out long value) ? value : long.MaxValue;
        }

        /// <summary>
        /// Even-odd ray casting toward positive X. Trace with the square (0,0),(2,0),(2,2),(0,2)
        /// and the point (1,1): only the edges at x 0 and x 2 cross y 1, and only the crossing at x
        /// 2 lies right of the point, so one flip gives inside.
        /// </summary>
        private static bool IsPointInPolygon(IReadOnlyList<Vertix> points, double x, double y)
        {
            // Fewer than three vertices enclose no area, so the point is never inside.
            if (points == null || points.Count < 3) return false;

            bool inside = false;

            // Ray-casting
            int j = points.Count - 1;
            for (int i = 0; i < points.Count; i++)
            {
                var pCurr = points[i];
                var pPrev = points[j];

                // Boundary points return early, because ray casting alone can report them either
                // way.
                if (IsPointOnSegment(pPrev, pCurr, x, y)) return true;

                // Test edge intersection with horizontal ray to the right
                bool intersects = ((pCurr.Y > y) != (pPrev.Y > y));
                if (intersects)
                {
                    // X where the edge crosses the horizontal line through the point, found by
                    // linear interpolation along the edge.
                    double xAtY = pCurr.X + (y - pCurr.Y) * (pPrev.X - pCurr.X) / (pPrev.Y - pCurr.Y);
                    if (x < xAtY)
                    {
                        inside = !inside;
                    }
                }

                j = i;
            }

            return inside;
        }

        private static bool IsPointOnSegment(Vertix start, Vertix end, double x, double y)
        {
            // The cross product is zero when the point is on the line through start and end.
            // Segment (0,0)-(4,0) with point (2,0) gives 4*0 - 0*2 = 0.
            double rCross = (end.X - start.X) * (y - start.Y) - (end.Y - start.Y) * (x - start.X);
            // The tolerance grows with the segment's X plus Y extent, with a floor of 1, so long
            // segments are not held to a tighter relative tolerance.
            double rEpsilon = 1e-9 * Math.Max(1.0, Math.Abs(end.X - start.X) + Math.Abs(end.Y - start.Y));
            if (Math.Abs(rCross) > rEpsilon) return false;

            // Collinear points outside the segment's bounding box are rejected: on (0,0)-(4,0),
            // the point (5,0) passes the cross test but fails here because 5 is above 4.
            return x >= (Math.Min(start.X, end.X) - 1e-9) && x <= (Math.Max(start.X, end.X) + 1e-9) &&
                   y >= (Math.Min(start.Y, end.Y) - 1e-9) && y <= (Math.Max(start.Y, end.Y) + 1e-9);
        }
        #endregion

        //
        // Inline nearest point
        //
        public static AssetNode FindNearestPointWithinDistance(
            RBush<SpatialPoint> rtree,
            MapPoint pPt,
            double maxDistance)
        {
            // A square box is the cheapest query that covers the search circle. Its corners reach
            // beyond the radius, so every hit is rechecked by exact distance below.
            var searchEnvelope = new Envelope(
                pPt.X - maxDistance,
                pPt.Y - maxDistance,
                pPt.X + maxDistance,
                pPt.Y + maxDistance);

            var candidates = rtree.Search(searchEnvelope);

            AssetNode nearest = null;
            // Starting the best distance at the radius squared rejects box hits outside the
            // circle. With a radius of 0.1, a candidate 0.08 away on both axes has a squared
            // distance of 0.0128, which exceeds 0.01, so it is rejected.
            double bestDistSq = maxDistance * maxDistance;

            foreach (var candidate in candidates)
            {
                double rDx = pPt.X - candidate.OriginalPoint.Point.X;
                double rDy = pPt.Y - candidate.OriginalPoint.Point.Y;
                double rDistSq = rDx * rDx + rDy * rDy;
                // Because the test uses <=, a candidate exactly at the radius is accepted, and on
                // equal distances the one visited later wins.
                if (rDistSq <= bestDistSq)
                {
                    bestDistSq = rDistSq;
                    nearest = candidate.OriginalPoint;
                }
            }

            // Returns null when no node lies within the distance; the caller then creates a new
            // junction.
            return nearest;
        }
    }

    public partial class SpatialPoint : ISpatialData
    {
        /// <summary>
        /// The node wrapped by this entry; tree queries hand it back so callers get the asset ID
        /// and type.
        /// </summary>
        public AssetNode OriginalPoint { get; set; }

        private Envelope envelope;

        /// <summary>
        /// Returned by read-only reference to satisfy RBush's ISpatialData interface without
        /// copying the envelope.
        /// </summary>
        public ref readonly Envelope Envelope => ref envelope;

        public SpatialPoint(AssetNode point)
        {
            OriginalPoint = point;
            // A point's envelope has zero area, with minimum and maximum both at the node
            // position.
            envelope = new Envelope(point.Point.X, point.Point.Y, point.Point.X, point.Point.Y);
        }
    }

    /// <summary>
    /// A network node: asset ID, a layer index or WaterAssetType value as its type, and a planar
    /// position.
    /// </summary>
    public class AssetNode
    {
        public string AssetId { get; set; }
        public int AssetType { get; set; }
        public Vertix Point { get; set; }

        public AssetNode(string sID, int nType, double x, double y)
        {
            AssetId = sID;
            AssetType = nType;
            // Z is always set to 0; the nearest-point search uses only X and Y.
            Point = new Vertix(x, y, 0);
        }
    }

    public partial class SpatialPolygon : ISpatialData
    {
        public AssetPolygon OriginalPolygon { get; set; }

        private Envelope envelope;

        public ref readonly Envelope Envelope => ref envelope;

        /// <summary>
        /// The polygon's asset ID is the index converted to text, which is what lets
        /// FindContainingPolygon order overlapping matches numerically.
        /// </summary>
        public SpatialPolygon(long nIndex, MeshRecord pMesh)
        {
            OriginalPolygon = new AssetPolygon(nIndex.ToString(), pMesh.Points);

            // With fewer than three points these stay zero, giving an empty envelope at the
            // origin.
            double rTop = 0, rLeft = 0, rRight = 0, rBottom = 0;

            var pPoints = OriginalPolygon.Points;
            if (pPoints != null && pPoints.Count > 2)
            {
                for (int ni = 0; ni < pPoints.Count; ni++)
                {
                    Vertix pPt = pPoints[ni];
                    // The first vertex seeds all four bounds; rTop and rLeft then hold the minimum
                    // and maximum X, and rRight and rBottom the minimum and maximum Y.
                    if (ni == 0)
                    {
                        rTop = pPt.X;
                        rLeft = pPt.X;
                        rRight = pPt.Y;
                        rBottom = pPt.Y;
                        continue;
                    }
                    if (pPt.X < rTop) rTop = pPt.X;
                    if (pPt.X > rLeft) rLeft = pPt.X;
                    if (pPt.Y < rRight) rRight = pPt.Y;
                    if (pPt.Y > rBottom) rBottom = pPt.Y;
                }
            }

            // Passed in the order minimum X, minimum Y, maximum X, maximum Y, which is RBush's
            // Envelope constructor order.
            envelope = new Envelope(rTop, rRight, rLeft, rBottom);
        }
    }

    /// <summary>
    /// A mesh polygon held by a SpatialPolygon; IsPointInPolygon reads its vertices as a closed
    /// ring.
    /// </summary>
    public class AssetPolygon
    {
        public string AssetId { get; set; }

        public List<Vertix> Points { get; set; }

        public AssetPolygon(string sID, List<Vertix> pPoints)
        {
            AssetId = sID;
            // Stores the list it is given, so later changes to that list also change this
            // polygon's vertices.
            Points = pPoints;
        }
    }
}
