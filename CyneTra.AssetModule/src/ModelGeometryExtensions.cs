/*
 * Turns a model link into a map polyline built from its end nodes and vertices, and splits a
 * polyline into three pieces at two distances measured along it. GetPolyline searches the model's
 * link lists in a fixed order and hands the first match to a private builder that strings the from
 * node, the vertices and the to node together. Cut works out cumulative segment lengths once and
 * reuses them in PointAt to place each cut point. SetTips keeps one string per overlay object in a
 * weak table, so an entry lasts only as long as its overlay.
 */
using ArcGIS.Core.Geometry;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Map geometry of model links, and the tip text kept with a map overlay.
    /// </summary>
    public static class ModelGeometryExtensions
    {
        /// <summary>
        /// The link's line: its from node, its vertices, its to node. Null when the model has no
        /// link with that ID or one of its end nodes is missing.
        /// </summary>
        public static Polyline GetPolyline(this WaterModelInfo pModel, int nIDType, string sID)
        {
            // A null model or an empty ID returns null before the node dictionary is built.
            if (pModel == null || string.IsNullOrEmpty(sID)) return null;
            Dictionary<string, Core.GraphTree.Node> pNodes = pModel.GetNodeDictionary();
            // Pipes are searched before valves and pumps, so an ID that a pipe and a valve share
            // resolves to the pipe.
            Pipe pPipe = pModel.Pipes?.FirstOrDefault(p => p.AssetId == sID);
            if (pPipe != null) return GetPolyline(pNodes, pPipe.FromNodeId, pPipe.ToNodeId, pPipe.Points);
            Valve pValve = pModel.Valves?.FirstOrDefault(p => p.AssetId == sID);
            if (pValve != null) return GetPolyline(pNodes, pValve.FromNodeId, pValve.ToNodeId, pValve.Points);
            Core.Water.Pump pPump = pModel.Pumps?.FirstOrDefault(p => p.AssetId == sID);
            if (pPump != null) return GetPolyline(pNodes, pPump.FromNodeId, pPump.ToNodeId, pPump.Points);
            return null;
        }

        /// <inheritdoc cref="GetPolyline(WaterModelInfo, int, string)"/>
        public static Polyline GetPolyline(this SWMMModelInfo pModel, int nIDType, string sID)
        {
            if (pModel == null || string.IsNullOrEmpty(sID)) return null;
            // The node dictionary is built once per call, even when no link ends up matching.
            Dictionary<string, Core.GraphTree.Node> pNodes = pModel.GetNodeDictionary();
            // The search order here is conduits, pumps, orifices, weirs, then outlets; the first
            // list holding the ID decides.
            Conduit pConduit = pModel.Conduits?.FirstOrDefault(p => p.AssetId == sID);
            if (pConduit != null) return GetPolyline(pNodes, pConduit.FromNodeId, pConduit.ToNodeId, pConduit.Points);
            Core.SWMM.Pump pPump = pModel.Pumps?.FirstOrDefault(p => p.AssetId == sID);
            if (pPump != null) return GetPolyline(pNodes, pPump.FromNodeId, pPump.ToNodeId, pPump.Points);
            Orifice pOrifice = pModel.Orifices?.FirstOrDefault(p => p.AssetId == sID);
            if (pOrifice != null) return GetPolyline(pNodes, pOrifice.FromNodeId, pOrifice.ToNodeId, pOrifice.Points);
            Weir pWeir = pModel.Weirs?.FirstOrDefault(p => p.AssetId == sID);
            if (pWeir != null) return GetPolyline(pNodes, pWeir.FromNodeId, pWeir.ToNodeId, pWeir.Points);
            Outlet pOutlet = pModel.Outlets?.FirstOrDefault(p => p.AssetId == sID);
            if (pOutlet != null) return GetPolyline(pNodes, pOutlet.FromNodeId, pOutlet.ToNodeId, pOutlet.Points);
            return null;
        }

        private static Polyline GetPolyline(Dictionary<string, Core.GraphTree.Node> pNodes, string sFromID, string sToID, List<Vertix> pVertices)
        {
            // Both end nodes must be found in the dictionary. Only X and Y are taken from them, so
            // any Z on the nodes is dropped.
            if (sFromID == null || sToID == null || !pNodes.TryGetValue(sFromID, out var pFrom) || !pNodes.TryGetValue(sToID, out var pTo)) return null;
            List<MapPoint> pPoints = new List<MapPoint> { MapPointBuilderEx.CreateMapPoint(pFrom.Point.X, pFrom.Point.Y) };
            // A null vertex list gives a straight two-point line from node to node.
            if (pVertices != null) pPoints.AddRange(pVertices.Select(v => MapPointBuilderEx.CreateMapPoint(v.X, v.Y)));
            pPoints.Add(MapPointBuilderEx.CreateMapPoint(pTo.Point.X, pTo.Point.Y));
            return PolylineBuilderEx.CreatePolyline(pPoints);
        }

        /// <summary>
        /// Splits the line at two distances along it (clamped to the line) into three pieces:
        /// start to rFrom, rFrom to rTo, rTo to the end; each piece is its list of vertices.
        /// </summary>
        public static List<List<MapPoint>> Cut(this Polyline pPolyline, double rFrom, double rTo)
        {
            // pDistances[i] is the length from the first point to point i. For points (0,0),
            // (3,0), (3,4) they are 0, 3, 7, and rLength is 7.
            List<MapPoint> pPoints = pPolyline.Points.ToList();
            double rLength = 0;
            List<double> pDistances = new List<double> { 0 };
            for (int i = 1; i < pPoints.Count; i++)
            {
                rLength += Math.Sqrt(Math.Pow(pPoints[i].X - pPoints[i - 1].X, 2) + Math.Pow(pPoints[i].Y - pPoints[i - 1].Y, 2));
                pDistances.Add(rLength);
            }
            // The smaller distance always becomes the first cut, and both are clamped to
            // 0..rLength. With length 7, Cut(5, 2) and Cut(2, 5) both give cuts 2 and 5, and
            // Cut(-1, 9) gives 0 and 7.
            double[] pCuts = { Math.Max(0, Math.Min(rLength, Math.Min(rFrom, rTo))), Math.Max(0, Math.Min(rLength, Math.Max(rFrom, rTo))) };
            List<List<MapPoint>> pPieces = new List<List<MapPoint>> { new List<MapPoint>(), new List<MapPoint>(), new List<MapPoint>() };
            double[] pStarts = { 0, pCuts[0], pCuts[1] }, pEnds = { pCuts[0], pCuts[1], rLength };
            for (int k = 0; k < 3; k++)
            {
                pPieces[k].Add(PointAt(pPoints, pDistances, pStarts[k]));
                // Only vertices strictly between a piece's start and end are copied. A vertex
                // lying exactly at a cut comes from PointAt instead, so it is not added twice.
                // With distances 0, 3, 7 and cuts 2 and 5 the pieces are (0,0)-(2,0), then (2,0),
                // (3,0), (3,2), then (3,2)-(3,4).
                for (int i = 0; i < pPoints.Count; i++)
                    if (pDistances[i] > pStarts[k] && pDistances[i] < pEnds[k]) pPieces[k].Add(pPoints[i]);
                pPieces[k].Add(PointAt(pPoints, pDistances, pEnds[k]));
            }
            return pPieces;
        }

        private static MapPoint PointAt(List<MapPoint> pPoints, List<double> pDistances, double rDistance)
        {
            // The first point whose distance reaches the target ends the search, and the point is
            // interpolated on the segment before it. For target 5 with distances 0, 3, 7: i is 2,
            // t is (5-3)/4 = 0.5, giving (3,2).
            for (int i = 1; i < pPoints.Count; i++)
            {
                if (pDistances[i] < rDistance) continue;
                double rSpan = pDistances[i] - pDistances[i - 1];
                // A zero-length segment, from two equal points, gets t = 0 instead of a division
                // by zero.
                double t = rSpan > 0 ? (rDistance - pDistances[i - 1]) / rSpan : 0;
                return MapPointBuilderEx.CreateMapPoint(pPoints[i - 1].X + t * (pPoints[i].X - pPoints[i - 1].X), pPoints[i - 1].Y + t * (pPoints[i].Y - pPoints[i - 1].Y), pPoints[0].SpatialReference);
            }
            // Reached when the target lies past every distance or the line has a single point; the
            // last point is returned as it is.
            return pPoints[pPoints.Count - 1];
        }

        /// <summary>
        /// Overlays are held weakly as keys, so an entry goes away once its overlay is collected,
        /// without any removal on dispose.
        /// </summary>
        private static readonly ConditionalWeakTable<IDisposable, string> m_pTips = new ConditionalWeakTable<IDisposable, string>();

        /// <summary>Keeps the tip text (the asset ID) with the overlay.</summary>
        public static void SetTips(this IDisposable pOverlay, string sTips)
        {
            if (pOverlay == null) return;
            // Add throws when the key is already present, so the old entry is removed first;
            // calling again replaces the text.
            m_pTips.Remove(pOverlay);
            m_pTips.Add(pOverlay, sTips ?? "");
        }
    }
}
