// Stand-in for Triangle.NET (2D meshing): the mesh, its triangles and the meshing options.
namespace TriangleNet.Meshing
{
    public interface IMesh
    {
        ICollection<Topology.Triangle> Triangles { get; }
    }

    public class ConstraintOptions
    {
        /// <summary>
        /// Whether segments may be split so that every triangle is Delaunay; the triangulation
        /// handed on to is always conforming.
        /// </summary>
        public bool ConformingDelaunay { get; set; }
    }

    public class QualityOptions
    {
        /// <summary>Smallest angle in degrees a triangle should have (0: none).</summary>
        public double MinimumAngle { get; set; }

        /// <summary>Largest area a triangle may have (0 or less: none).</summary>
        public double MaximumArea { get; set; }

        /// <summary>Whether region seeds' own area limits apply.</summary>
        public bool VariableArea { get; set; }

        /// <summary>Choice between refinement methods; there is one here.</summary>
        public bool UseLegacyRefinement { get; set; }
    }
}

namespace TriangleNet.Topology
{
    using TriangleNet.Geometry;

    public class Triangle
    {
        private readonly Vertex[] m_pVertices;

        internal Triangle(Vertex v0, Vertex v1, Vertex v2, int label)
        {
            m_pVertices = new[] { v0, v1, v2 };
            Label = label;
        }

        public Vertex GetVertex(int index) => m_pVertices[index];

        /// <summary>The region label of the area the triangle lies in (0 outside every region).</summary>
        public int Label { get; set; }

        public Point Centroid => new Point((m_pVertices[0].X + m_pVertices[1].X + m_pVertices[2].X) / 3, (m_pVertices[0].Y + m_pVertices[1].Y + m_pVertices[2].Y) / 3);

        /// <summary>Ground elevation given to the cell.</summary>
        public double Z { get; set; }

        /// <summary>Initial water depth given to the cell.</summary>
        public double H { get; set; }

        /// <summary>Roughness given to the cell.</summary>
        public double Roughness { get; set; }
    }
}

namespace TriangleNet
{
    using TriangleNet.Geometry;
    using TriangleNet.Meshing;
    using TriangleNet.Topology;

    public class Mesh : IMesh
    {
        internal Mesh(List<Vertex> vertices, List<Triangle> triangles)
        {
            Vertices = vertices;
            Triangles = triangles;
        }

        internal List<Vertex> Vertices { get; }

        public ICollection<Triangle> Triangles { get; }
    }
}
