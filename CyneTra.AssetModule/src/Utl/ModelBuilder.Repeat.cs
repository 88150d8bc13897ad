/*
 * Builds a hydraulic water network model from the map's asset layers. GetNodePoints first collects
 * point features from the node layers into a dictionary keyed by asset ID. CreateWaterModelAsync
 * loads those nodes into an RBush R-tree. It then walks the line layers, snapping each line's
 * first and last vertex to the nearest node within the connectivity buffer, or to a newly
 * generated junction. Nodes, pumps, valves and pipes are collected in per-type dictionaries and
 * appended to the WaterModelInfo property. That property, and the ID counter inside the junction
 * LayerMappingInfo, persist across calls.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using RBush;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Holds the model being built across calls; the node index and per-type dictionaries are local
    /// to each CreateWaterModelAsync run.
    /// </summary>
    public class ModelBuilder
    {
        /// <summary>
        /// Created on demand by CreateWaterModelAsync, which appends to its lists rather than
        /// replacing them, so a second call adds a second copy of the elements it finds.
        /// </summary>
        public WaterModelInfo WaterModelInfo { get; set; }

        /// <summary>
        /// Returns null when no asset registration is loaded; otherwise returns a possibly empty
        /// dictionary of point features whose asset ID is non-empty, tagged with their layer index.
        /// </summary>
        public async Task<Dictionary<string, AssetNode>> GetNodePoints()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            // Layer indices are scanned from nStartType down to nEndType, so water registrations
            // read layers 2,1,0 and others read 3,2,1,0.
            int nStartType = 0;
            int nEndType = 0;
            if (pRegInfo.IsWater())
            {
                nStartType = 2;
                nEndType = 0;
            }
            else
            {
                nStartType = 3;
                nEndType = 0;
            }

            var pNodeDict = new Dictionary<string, AssetNode>();
            // Because an ID already present is skipped, a duplicate ID keeps the feature from the
            // highest-numbered layer.
            for (int i = nStartType; i >= nEndType; i--)
            {
                string sLayer = pRegInfo.GetLayerName(i);
                if (string.IsNullOrEmpty(sLayer)) continue;

                string sAssetIDFld = pRegInfo.GetAssetIDField(i);
                if (string.IsNullOrEmpty(sAssetIDFld)) continue;

                var pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer == null) continue;
                // Layers that are unnamed, lack an ID field, are missing or are not point layers
                // are skipped silently instead of failing the whole scan.
                if (pLayer.ShapeType != esriGeometryType.esriGeometryPoint) continue;

                int nIDFld = await LayerWrapper.FindFieldAsync(pLayer, sAssetIDFld);
                if (nIDFld < 0) continue;

                // Cursor and geometry access run inside QueuedTask.Run; each layer is awaited
                // before the next starts, so pNodeDict is only written by one task at a time.
                await QueuedTask.Run(() =>
                {
                    var pCursor = pLayer.Search();
                    if (pCursor == null) return;

                    while (pCursor.MoveNext())
                    {
                        var pFeature = (Feature)pCursor.Current;
                        string sID = StringHandling.DBObj2Str(pFeature[nIDFld]);
                        if (string.IsNullOrEmpty(sID)) continue;
                        if (pNodeDict.ContainsKey(sID)) continue;

                        var pPoint = (MapPoint)pFeature.GetShape();
                        if (pPoint == null || pPoint.IsEmpty) continue;

                        // The stored AssetType is the layer index i, which CreateWaterModelAsync
                        // later compares with enumInfraType.Tank and Reservoir.
                        pNodeDict[sID] = new AssetNode(sID, i, pPoint.X, pPoint.Y);
                    }
                });
            }

            return pNodeDict;
        }

        /// <summary>
        /// When bApplySelection is true, only selected line features are read, but node snapping
        /// still uses every point feature from GetNodePoints.
        /// </summary>
        public async Task<WaterModelInfo> CreateWaterModelAsync(bool bApplySelection)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            // Buffer and scale values of zero or less fall back to 0.1 map units and a factor of
            // 1.
            double rSearchDist = pRegInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.1;

            double rLengScale = pRegInfo.LengthScale;
            if (rLengScale <= 0) rLengScale = 1;

            // A null result, meaning no registration, is already caught above, so this mostly
            // guards against an empty model rather than a crash.
            var pNodeDict = await GetNodePoints();
            if(pNodeDict == null) pNodeDict = new Dictionary<string, AssetNode>();

            // Points are bulk-loaded once; the junctions generated later are added one at a time
            // with Insert.
            var rtree = new RBush<SpatialPoint>();
            if (pNodeDict.Count > 0)
            {
                List<SpatialPoint> spatialPoints = new List<SpatialPoint>();
                foreach (var pNode in pNodeDict)
                {
                    spatialPoints.Add(new SpatialPoint(pNode.Value));
                }
                rtree.BulkLoad(spatialPoints);
            }

            var pJunctionDict = new Dictionary<string, Junction>();
            var pTankDict = new Dictionary<string, Tank>();
            var pResDict = new Dictionary<string, Reservoir>();
            var pPumpDict = new Dictionary<string, Pump>();
            var pValveDict = new Dictionary<string, Valve>();
            var pPipeDict = new Dictionary<string, Pipe>();

            // The same mapping object is passed to every GetNextJunctionID call, and its
            // IDStartingNum is advanced in place.
            LayerMappingInfo pJunctionMappingInfo = pRegInfo.LayerMappingInfo((int)enumInfraType.Junction);
            string sPipeSizeFld = pRegInfo.GetPipeSizeIDField();
            // Layers 3 to 5 are the line layers; inside the loop, i picks Pump, Valve, or the Pipe
            // handling for any other index.
            for (int i = 3; i <= 5; i++)
            {
                string sLayer = pRegInfo.GetLayerName(i);
                if (string.IsNullOrEmpty(sLayer)) continue;

                string sAssetIDFld = pRegInfo.GetAssetIDField(i);
                if (string.IsNullOrEmpty(sAssetIDFld)) continue;

                var pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer == null) continue;
                if (pLayer.ShapeType != esriGeometryType.esriGeometryPolyline) continue;

                int nIDFld = await LayerWrapper.FindFieldAsync(pLayer, sAssetIDFld);
                if (nIDFld < 0) continue;

                // A diameter is read only on the Pipe layer and only when a pipe size field is
                // registered; -1 means no diameter field.
                int nDiameterFld = -1;
                if (!string.IsNullOrEmpty(sPipeSizeFld) && i == (int)enumInfraType.Pipe)
                {
                    nDiameterFld = await LayerWrapper.FindFieldAsync(pLayer, sPipeSizeFld);
                }

                await QueuedTask.Run(() =>
                {
                    RowCursor pCursor = null;
                    // With selection on, a layer with nothing selected adds nothing to the model.
                    if (bApplySelection)
                    {
                        Selection sls = pLayer.GetSelection();
                        // GetCount below 1 returns from the lambda only, so the outer loop moves
                        // on to the next layer.
                        if (sls == null || sls.GetCount() < 1) return;

                        pCursor = sls.Search();
                        if (pCursor == null) return;
                    }
                    else
                    {
                        pCursor = pLayer.Search();
                        if (pCursor == null) return;
                    }

                    while (pCursor.MoveNext())
                    {
                        var pFeature = (Feature)pCursor.Current;
                        string sID = StringHandling.DBObj2Str(pFeature[nIDFld]);
                        if (string.IsNullOrEmpty(sID)) continue;

                        // Diameter stays 0 for pumps, valves and pipes without a size field, and a
                        // 0 leaves the pipe's Diameter unset further down.
                        float rDiam = 0;
                        if (i == (int)enumInfraType.Pump)
                        {
                            if (pPumpDict.ContainsKey(sID)) continue;
                        }
                        else if (i == (int)enumInfraType.Valve)
                        {
                            if (pValveDict.ContainsKey(sID)) continue;
                        }
                        else
                        {
                            if (pPipeDict.ContainsKey(sID)) continue;

                            if (nDiameterFld >= 0) rDiam = StringHandling.DBObj2Float(pFeature[nDiameterFld]);
                        }

                        // Lines with no geometry or no vertices are dropped before any node is
                        // created, so no orphan junctions are made for them.
                        var pLine = (Polyline)pFeature.GetShape();
                        if (pLine == null || pLine.IsEmpty) continue;
                        ReadOnlyPointCollection pPoints = pLine.Points;
                        if (pPoints == null || pPoints.Count < 1) continue;

                        // Find from asset.
                        AssetNode pFAsset = FindNearestPointWithinDistance(rtree, pPoints[0], rSearchDist);
                        string sFId;
                        // An unmatched start vertex gets a generated junction. The junction goes
                        // into the R-tree and pNodeDict so that a later line ending within the
                        // buffer snaps to it instead of creating another.
                        if (pFAsset == null)
                        {
                            string sAddedID = GetNextJunctionID(pNodeDict, pJunctionMappingInfo);
                            pFAsset = new AssetNode(sAddedID, (int)enumInfraType.Junction, pPoints[0].X, pPoints[0].Y);
                            rtree.Insert(new SpatialPoint(pFAsset));
                            pNodeDict[sAddedID] = pFAsset;
                        }

                        // Each node ID is recorded once per type dictionary, so a node shared by
                        // many lines becomes one Junction, Tank or Reservoir.
                        sFId = pFAsset.AssetId;
                        if (pFAsset.AssetType == (int)enumInfraType.Tank)
                        {
                            if (!pTankDict.ContainsKey(sFId))
                            {
                                var pTank = new Tank();
                                pTank.AssetId = sFId;
                                pTank.X = pFAsset.Point.X;
                                pTank.Y = pFAsset.Point.Y;
                                pTankDict[sFId] = pTank;
                            }
                        }
                        else if (pFAsset.AssetType == (int)enumInfraType.Reservoir)
                        {
                            if (!pResDict.ContainsKey(sFId))
                            {
                                var pRes = new Reservoir();
                                pRes.AssetId = sFId;
                                pRes.X = pFAsset.Point.X;
                                pRes.Y = pFAsset.Point.Y;
                                pResDict[sFId] = pRes;
                            }
                        }
                        else
                        {
                            if (!pJunctionDict.ContainsKey(sFId))
                            {
                                var pJunction = new Junction();
                                pJunction.AssetId = sFId;
                                pJunction.X = pFAsset.Point.X;
                                pJunction.Y = pFAsset.Point.Y;
                                pJunctionDict[sFId] = pJunction;
                            }
                        }

                        // Find to asset.
                        AssetNode pTAsset = FindNearestPointWithinDistance(rtree, pPoints[pPoints.Count - 1], rSearchDist);
                        // The end vertex follows the same snap-or-create rule as the start, so a
                        // line shorter than the buffer can snap both ends to one node.
                        if (pTAsset == null)
                        {
                            string sAddedID = GetNextJunctionID(pNodeDict, pJunctionMappingInfo);
                            pTAsset = new AssetNode(sAddedID, (int)enumInfraType.Junction, pPoints[pPoints.Count - 1].X, pPoints[pPoints.Count - 1].Y);
                            rtree.Insert(new SpatialPoint(pTAsset));
                            pNodeDict[sAddedID] = pTAsset;
                        }

                        string sTId = pTAsset.AssetId;
                        if (pTAsset.AssetType == (int)enumInfraType.Tank)
                        {
                            if (!pTankDict.ContainsKey(sTId))
                            {
                                var pTank = new Tank();
                                pTank.AssetId = sTId;
                                pTank.X = pTAsset.Point.X;
                                pTank.Y = pTAsset.Point.Y;
                                pTankDict[sTId] = pTank;
                            }
                        }
                        else if (pTAsset.AssetType == (int)enumInfraType.Reservoir)
                        {
                            if (!pResDict.ContainsKey(sTId))
                            {
                                var pRes = new Reservoir();
                                pRes.AssetId = sTId;
                                pRes.X = pTAsset.Point.X;
                                pRes.Y = pTAsset.Point.Y;
                                pResDict[sTId] = pRes;
                            }
                        }
                        else
                        {
                            if (!pJunctionDict.ContainsKey(sTId))
                            {
                                var pJunction = new Junction();
                                pJunction.AssetId = sTId;
                                pJunction.X = pTAsset.Point.X;
                                pJunction.Y = pTAsset.Point.Y;
                                pJunctionDict[sTId] = pJunction;
                            }
                        }

                        // Pumps and valves keep their vertices and endpoints only; just pipes get
                        // length and diameter.
                        List<Vertix> pVertices = GISTools.GetVertixPoints(pLine);
                        if (i == (int)enumInfraType.Pump)
                        {
                            var pPump = new Pump();
                            pPump.AssetId = sID;
                            pPump.FromNodeId = sFId;
                            pPump.ToNodeId = sTId;
                            pPump.Points = pVertices;
                            pPumpDict[sID] = pPump;
                        }
                        else if (i == (int)enumInfraType.Valve)
                        {
                            var pValve = new Valve();
                            pValve.AssetId = sID;
                            pValve.FromNodeId = sFId;
                            pValve.ToNodeId = sTId;
                            pValve.Points = pVertices;
                            pValveDict[sID] = pValve;
                        }
                        else
                        {
                            var pPipe = new Pipe();
                            // Planar length times the scale factor, e.g. 123.456 units at scale 1
                            // gives 123.46 after rounding.
                            float rLeng = (float)(GeometryEngine.Instance.Length(pLine) * rLengScale);
                            // A zero or negative length is replaced by 5 before rounding.
                            if (rLeng <= 0) rLeng = 5;
                            rLeng = (float)Math.Round(rLeng, 2);
                            pPipe.AssetId = sID;
                            pPipe.FromNodeId = sFId;
                            pPipe.ToNodeId = sTId;
                            pPipe.Points = pVertices;
                            pPipe.Length = rLeng;
                            // A later feature with the same pipe ID is skipped above, so the first
                            // one read defines the pipe.
                            if(rDiam > 0) pPipe.Diameter = rDiam;
                            pPipeDict[sID] = pPipe;
                        }
                    }
                });
            }

            // Collect the models into one.
            if (WaterModelInfo == null) WaterModelInfo = new WaterModelInfo();

            // Each list is created if absent and then extended, so existing entries from earlier
            // calls remain.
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
        /// Returns the first prefix plus number not already used as a node ID, and leaves the
        /// counter advanced in pMappingInfo for the next call.
        /// </summary>
        private string GetNextJunctionID(Dictionary<string, AssetNode> pNodeDict, LayerMappingInfo pMappingInfo)
        {
            // The first candidate uses the current counter without incrementing it, so if it is
            // free the same number is tried again on the next call until that ID is in the
            // dictionary.
            string sTryId = pMappingInfo.IDPrefix + pMappingInfo.IDStartingNum.ToString();
            // A zero or negative increment is forced to 1 and saved back to the mapping, otherwise
            // the loop below could repeat forever.
            if(pMappingInfo.IDIncrement <= 0) pMappingInfo.IDIncrement = 1;
            // Trace with prefix J, counter 1 and J1 taken: the loop tries J1 again and sets the
            // counter to 2, then tries J2 and sets it to 3; if J2 is free, J2 is returned and the
            // counter stays at 3.
            while (pNodeDict.ContainsKey(sTryId))
            {
                sTryId = pMappingInfo.IDPrefix + pMappingInfo.IDStartingNum.ToString();
                pMappingInfo.IDStartingNum += pMappingInfo.IDIncrement;
            }

            return sTryId;
        }

        /// <summary>
        /// Returns the closest indexed node within maxDistance of pPt, or null when none is that
        /// close.
        /// </summary>
        public static AssetNode FindNearestPointWithinDistance(RBush<SpatialPoint> rtree, MapPoint pPt, double maxDistance)
        {
            // The R-tree query uses a square of side 2×maxDistance, so corner hits are filtered by
            // true distance below.
            var searchEnvelope = new RBush.Envelope(
                pPt.X - maxDistance, pPt.Y - maxDistance,
                pPt.X + maxDistance, pPt.Y + maxDistance);

            var nearbyPoints = rtree.Search(searchEnvelope);

            AssetNode nearestPoint = null;
            // Starting the best distance at maxDistance squared rejects points outside the circle
            // without a separate check, and avoids a square root.
            double minDistanceSquared = maxDistance * maxDistance;
            foreach (var sPt in nearbyPoints)
            {
                var dx = pPt.X - sPt.OriginalPoint.Point.X;
                var dy = pPt.Y - sPt.OriginalPoint.Point.Y;
                var distanceSquared = dx * dx + dy * dy;

                // Using <= keeps a point exactly on the boundary (offset 3,4 with maxDistance 5
                // gives 25 <= 25), and on an exact tie the later result from Search wins.
                if (distanceSquared <= minDistanceSquared)
                {
                    minDistanceSquared = distanceSquared;
                    nearestPoint = sPt.OriginalPoint;
                }
            }

            return nearestPoint;
        }
    }

    /// <summary>
    /// Wraps an AssetNode as a zero-size R-tree entry so nodes can be found by position.
    /// </summary>
    public class SpatialPoint : ISpatialData
    {
        public AssetNode OriginalPoint { get; set; }
        /// <summary>
        /// Degenerate envelope whose min and max corners are both the node's point.
        /// </summary>
        private RBush.Envelope envelope;

        public SpatialPoint(AssetNode point)
        {
            OriginalPoint = point;
            envelope = new RBush.Envelope(point.Point.X, point.Point.Y, point.Point.X, point.Point.Y);
        }
    }

    /// <summary>
    /// A network node found in or generated for the model, identified by ID and carrying a type
    /// code plus its position.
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
            // Z is always set to 0 because snapping and the stored coordinates are
            // two-dimensional.
            Point = new Vertix(x, y, 0);
        }
    }
}
