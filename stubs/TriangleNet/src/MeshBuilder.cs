// Stand-in for Triangle.NET (2D meshing): the triangulation, handed on to NetTopologySuite's
// conforming Delaunay triangulation. The contours' segments are noded and kept as constraints;
// the faces they enclose form the domain, hole seeds take their face out, region seeds give
// their face a label and an area limit. Triangles larger than the area limit, or with an angle
// below the minimum, get a new vertex (circumcentre, else centroid) and the triangulation is
// redone, a bounded number of times.
using NetTopologySuite.Algorithm;
using NetTopologySuite.Algorithm.Locate;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.KdTree;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Triangulate;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using NtsPolygon = NetTopologySuite.Geometries.Polygon;
using TriPolygon = TriangleNet.Geometry.Polygon;
using Segment = TriangleNet.Geometry.Segment;

namespace TriangleNet
{
    internal static class MeshBuilder
    {
        private const int MaxRefinementPasses = 40;
        private const int MaxVertices = 200000;

        private static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>The area a ring of vertices encloses, or null when it encloses none.</summary>
        internal static NetTopologySuite.Geometries.Geometry ToArea(List<Vertex> points)
        {
            var pCoordinates = points.Select(p => new Coordinate(p.X, p.Y)).ToList();
            if (pCoordinates.Count < 3) return null;
            pCoordinates.Add(pCoordinates[0].Copy());
            NetTopologySuite.Geometries.Geometry pArea = Factory.CreatePolygon(pCoordinates.ToArray());
            if (!pArea.IsValid) pArea = pArea.Buffer(0);
            return pArea.IsEmpty || pArea.Area <= 0 ? null : pArea;
        }

        private sealed class Face
        {
            public IndexedPointInAreaLocator Locator;
            public bool IsHole;
            public int Label;
            public double MaxArea;
        }

        /// <summary>
        /// The options argument is never read: the result is always a conforming Delaunay mesh of
        /// the enclosed faces, so settings such as ConstraintOptions.Convex have no effect here,
        /// unlike Triangle.NET.
        /// </summary>
        internal static IMesh Build(TriPolygon polygon, ConstraintOptions options, QualityOptions quality, double tolerance)
        {
            // Input vertices by position (the first one added keeps its marker) and segments.
            var pVertices = new Dictionary<Coordinate, Vertex>();
            var pLines = new List<LineString>();
            foreach (Contour pContour in polygon.Contours)
            {
                foreach (Vertex pVertex in pContour.Points)
                {
                    var pKey = new Coordinate(pVertex.X, pVertex.Y);
                    if (!pVertices.ContainsKey(pKey)) pVertices[pKey] = pVertex;
                }
                foreach (Segment pSegment in pContour.Segments())
                {
                    if (pSegment.V0.X == pSegment.V1.X && pSegment.V0.Y == pSegment.V1.Y) continue;
                    pLines.Add(Factory.CreateLineString(new[] { new Coordinate(pSegment.V0.X, pSegment.V0.Y), new Coordinate(pSegment.V1.X, pSegment.V1.Y) }));
                }
            }
            // Input with points but no usable segments gives null here, whereas Triangle.NET
            // triangulates the points alone.
            if (pLines.Count == 0) return null;

            // Noding the segments gives constraints that only meet at their ends, and the faces.
            var pNoded = Factory.CreateMultiLineString(pLines.ToArray()).Union();
            var pPolygonizer = new Polygonizer();
            pPolygonizer.Add(pNoded);
            var pFaces = new List<Face>();
            var pFaceIndex = new STRtree<Face>();
            foreach (NtsPolygon pFaceArea in pPolygonizer.GetPolygons().OfType<NtsPolygon>())
            {
                var pFace = new Face { Locator = new IndexedPointInAreaLocator(pFaceArea), MaxArea = quality?.MaximumArea ?? 0 };
                if (polygon.Holes.Any(h => pFace.Locator.Locate(new Coordinate(h.X, h.Y)) == Location.Interior)) pFace.IsHole = true;
                RegionPointer pRegion = polygon.Regions.FirstOrDefault(r => pFace.Locator.Locate(new Coordinate(r.Point.X, r.Point.Y)) == Location.Interior);
                if (pRegion != null)
                {
                    pFace.Label = pRegion.ID;
                    if (quality != null && quality.VariableArea && pRegion.Area > 0)
                        pFace.MaxArea = pFace.MaxArea > 0 ? Math.Min(pFace.MaxArea, pRegion.Area) : pRegion.Area;
                }
                pFaces.Add(pFace);
                pFaceIndex.Insert(pFaceArea.EnvelopeInternal, pFace);
            }
            // Segments that enclose no area, such as an open polyline, also give null, whereas
            // Triangle.NET still triangulates them.
            if (pFaces.Count == 0) return null;

            Face FaceOf(Coordinate pAt)
            {
                foreach (Face pFace in pFaceIndex.Query(new Envelope(pAt)))
                    if (pFace.Locator.Locate(pAt) == Location.Interior) return pFace;
                return null;
            }

            // Constraint segments; refinement splits a segment at its midpoint when a new vertex
            // would fall inside the segment's diametral circle.
            var pSegments = new List<LineSegment>();
            foreach (LineString pLine in Lines(pNoded))
                for (int i = 1; i < pLine.NumPoints; i++) pSegments.Add(new LineSegment(pLine.GetCoordinateN(i - 1), pLine.GetCoordinateN(i)));
            Envelope pExtent = pNoded.EnvelopeInternal;
            double rTolerance = Math.Max(tolerance, 1e-9 * Math.Max(pExtent.Width, pExtent.Height));

            var pSites = pVertices.Keys.ToList();
            double rMinAngle = Math.Min(quality?.MinimumAngle ?? 0, 34);
            List<KeyValuePair<Coordinate[], Face>> pKept = null;
            for (int nPass = 0; ; nPass++)
            {
                var pBuilder = new ConformingDelaunayTriangulationBuilder { Tolerance = rTolerance };
                pBuilder.SetSites(Factory.CreateMultiPointFromCoords(pSites.ToArray()));
                pBuilder.Constraints = Factory.CreateMultiLineString(pSegments.Select(p => p.ToGeometry(Factory)).ToArray());
                NetTopologySuite.Geometries.Geometry pResult;
                try
                {
                    pResult = pBuilder.GetTriangles(Factory);
                }
                catch (NetTopologySuite.Triangulate.QuadEdge.LocateFailureException) when (pKept != null)
                {
                    // The last refinement pass could not be triangulated: keep the pass before.
                    break;
                }
                var pPassKept = new List<KeyValuePair<Coordinate[], Face>>();
                var pNew = new List<Coordinate>();
                var pNewIndex = new KdTree<object>();
                var pSegmentIndex = new STRtree<LineSegment>();
                foreach (LineSegment pSegment in pSegments)
                {
                    Coordinate pMid = pSegment.MidPoint;
                    double rRadius = 0.5 * pSegment.Length;
                    pSegmentIndex.Insert(new Envelope(pMid.X - rRadius, pMid.X + rRadius, pMid.Y - rRadius, pMid.Y + rRadius), pSegment);
                }
                var pSplit = new HashSet<LineSegment>();
                // Refinement stops after MaxRefinementPasses passes or once MaxVertices sites
                // exist, so kept triangles may still break the area or angle limit, whereas
                // Triangle.NET keeps inserting vertices until the limits are met.
                bool bRefine = nPass < MaxRefinementPasses && pSites.Count < MaxVertices;
                foreach (NtsPolygon pTriangle in Polygons(pResult))
                {
                    Coordinate[] pCorners = pTriangle.ExteriorRing.Coordinates.Take(3).ToArray();
                    var pCentroid = new Coordinate((pCorners[0].X + pCorners[1].X + pCorners[2].X) / 3, (pCorners[0].Y + pCorners[1].Y + pCorners[2].Y) / 3);
                    Face pFace = FaceOf(pCentroid);
                    if (pFace == null || pFace.IsHole) continue;
                    pPassKept.Add(new KeyValuePair<Coordinate[], Face>(pCorners, pFace));
                    if (!bRefine) continue;

                    double rArea = Math.Abs(Triangle.Area(pCorners[0], pCorners[1], pCorners[2]));
                    bool bTooLarge = pFace.MaxArea > 0 && rArea > pFace.MaxArea;
                    bool bTooSharp = rMinAngle > 0 && SmallestAngle(pCorners) < rMinAngle;
                    if (!bTooLarge && !bTooSharp) continue;
                    Coordinate pSite = Triangle.Circumcentre(pCorners[0], pCorners[1], pCorners[2]);
                    if (FaceOf(pSite) != pFace) pSite = pCentroid;
                    LineSegment pEncroached = pSegmentIndex.Query(new Envelope(pSite)).FirstOrDefault(g => g.MidPoint.Distance(pSite) < 0.5 * g.Length);
                    if (pEncroached != null)
                    {
                        pSplit.Add(pEncroached);
                        continue;
                    }
                    double rSpacing = 0.5 * ShortestEdge(pCorners);
                    if (pNewIndex.Query(new Envelope(pSite.X - rSpacing, pSite.X + rSpacing, pSite.Y - rSpacing, pSite.Y + rSpacing)).Count > 0) continue;
                    pNewIndex.Insert(pSite);
                    pNew.Add(pSite);
                }
                pKept = pPassKept;
                if (pNew.Count == 0 && pSplit.Count == 0) break;
                foreach (LineSegment pSegment in pSplit)
                {
                    pSegments.Remove(pSegment);
                    Coordinate pMid = pSegment.MidPoint;
                    pSegments.Add(new LineSegment(pSegment.P0, pMid));
                    pSegments.Add(new LineSegment(pMid, pSegment.P1));
                    pSites.Add(pMid);
                }
                // Sites that now encroach a split half wait for the next pass.
                pSites.AddRange(pNew);
            }

            // Mesh vertices: the input vertices keep their markers, added ones have none.
            var pMeshVertices = new Dictionary<Coordinate, Vertex>();
            Vertex VertexAt(Coordinate pAt)
            {
                if (!pMeshVertices.TryGetValue(pAt, out Vertex pVertex))
                {
                    // Vertices added by refinement, including midpoints of split segments, get
                    // label 0, whereas Triangle.NET gives a vertex inserted on a segment that
                    // segment's label.
                    pVertex = new Vertex(pAt.X, pAt.Y, pVertices.TryGetValue(pAt, out Vertex pInput) ? pInput.Label : 0) { ID = pMeshVertices.Count };
                    pMeshVertices[pAt] = pVertex;
                }
                return pVertex;
            }
            var pTriangles = new List<Topology.Triangle>();
            foreach (var pItem in pKept)
            {
                Coordinate[] c = pItem.Key;
                // Counter-clockwise corners.
                if (Orientation.Index(c[0], c[1], c[2]) == OrientationIndex.Clockwise) c = new[] { c[0], c[2], c[1] };
                pTriangles.Add(new Topology.Triangle(VertexAt(c[0]), VertexAt(c[1]), VertexAt(c[2]), pItem.Value.Label));
            }
            return new Mesh(pMeshVertices.Values.OrderBy(v => v.ID).ToList(), pTriangles);
        }

        private static IEnumerable<LineString> Lines(NetTopologySuite.Geometries.Geometry geometry)
        {
            for (int i = 0; i < geometry.NumGeometries; i++)
                if (geometry.GetGeometryN(i) is LineString pLine) yield return pLine;
        }

        private static IEnumerable<NtsPolygon> Polygons(NetTopologySuite.Geometries.Geometry geometry)
        {
            for (int i = 0; i < geometry.NumGeometries; i++)
                if (geometry.GetGeometryN(i) is NtsPolygon pPolygon) yield return pPolygon;
        }

        private static double SmallestAngle(Coordinate[] c)
        {
            double rSmallest = double.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                double rAngle = AngleUtility.ToDegrees(AngleUtility.AngleBetween(c[(i + 1) % 3], c[i], c[(i + 2) % 3]));
                rSmallest = Math.Min(rSmallest, rAngle);
            }
            return rSmallest;
        }

        private static double ShortestEdge(Coordinate[] c) => Math.Min(c[0].Distance(c[1]), Math.Min(c[1].Distance(c[2]), c[2].Distance(c[0])));
    }
}
