// Stand-in for Triangle.NET (2D meshing), TriangleNet.Geometry: points, vertices, contours,
// region seeds and the input polygon that collects them.
namespace TriangleNet.Geometry
{
    public class Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }

    /// <summary>A mesh vertex; Label is its boundary marker.</summary>
    public class Vertex : Point
    {
        public Vertex(double x, double y) : base(x, y)
        {
        }

        internal Vertex(double x, double y, int label) : base(x, y)
        {
            Label = label;
        }

        public int ID { get; set; }

        internal int Label { get; set; }
    }

    /// <summary>A segment between two vertices with a boundary marker.</summary>
    public sealed class Segment
    {
        internal Segment(Vertex v0, Vertex v1, int label)
        {
            V0 = v0;
            V1 = v1;
            Label = label;
        }

        internal Vertex V0 { get; }
        internal Vertex V1 { get; }
        internal int Label { get; }
    }

    /// <summary>A closed ring of vertices: each vertex joins the next, the last joins the first.</summary>
    public class Contour
    {
        private readonly bool m_bConvex;

        public Contour(IEnumerable<Vertex> points, int marker, bool convex)
        {
            Points = points.ToList();
            Marker = marker;
            m_bConvex = convex;
            foreach (Vertex pVertex in Points) pVertex.Label = marker;
        }

        internal List<Vertex> Points { get; }

        internal int Marker { get; }

        internal IEnumerable<Segment> Segments()
        {
            int nCount = Points.Count;
            if (nCount < 2) yield break;
            for (int i = 0; i < nCount; i++)
            {
                Vertex v0 = Points[i], v1 = Points[(i + 1) % nCount];
                if (nCount == 2 && i == 1) yield break;
                yield return new Segment(v0, v1, Marker);
            }
        }

        /// <summary>
        /// A point strictly inside the ring: the centroid when the ring was declared convex and
        /// holds it, otherwise a point found inside the ring's polygon.
        /// </summary>
        public Point FindInteriorPoint(int limit = 5, double eps = 2e-5)
        {
            var pRing = MeshBuilder.ToArea(Points);
            if (pRing == null)
                throw new ArgumentException("The contour encloses no area.");
            var pCentroid = pRing.Centroid;
            if (m_bConvex && pRing.Contains(pCentroid)) return new Point(pCentroid.X, pCentroid.Y);
            var pInterior = pRing.InteriorPoint;
            return new Point(pInterior.X, pInterior.Y);
        }
    }

    /// <summary>A seed point: the area enclosed by segments around it gets the label and maximum triangle area.</summary>
    public class RegionPointer
    {
        public RegionPointer(double x, double y, int id, double area)
        {
            Point = new Point(x, y);
            ID = id;
            Area = area;
        }

        internal Point Point { get; }
        internal int ID { get; }
        internal double Area { get; }
    }

    /// <summary>The input of a triangulation: contours, holes and region seeds.</summary>
    public class Polygon
    {
        internal List<Contour> Contours { get; } = new List<Contour>();
        internal List<Point> Holes { get; } = new List<Point>();

        /// <summary>Every vertex of every contour, in the order added.</summary>
        public IEnumerable<Vertex> Points => Contours.SelectMany(p => p.Points);

        public List<RegionPointer> Regions { get; } = new List<RegionPointer>();

        /// <summary>Whether segments keep their markers (always kept here).</summary>
        public bool HasSegmentMarkers { get; set; }

        /// <summary>Adds the contour's segments; as a hole, the area it encloses gets no triangles.</summary>
        public void Add(Contour contour, bool hole = false)
        {
            Contours.Add(contour);
            if (hole) Holes.Add(contour.FindInteriorPoint());
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// Triangulates the polygon; vertices closer than the tolerance are merged. Null when the
        /// polygon encloses no area.
        /// </summary>
        public static Meshing.IMesh Triangulate(this Polygon polygon, Meshing.ConstraintOptions options, Meshing.QualityOptions quality, double tolerance)
        {
            return MeshBuilder.Build(polygon, options, quality, tolerance);
        }
    }
}
