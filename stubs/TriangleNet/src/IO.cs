// Stand-in for Triangle.NET (2D meshing), TriangleNet.IO: writes the input polygon (.poly) and
// the mesh (.node and .ele) in Triangle's text formats.
using System.Globalization;
using System.IO;
using TriangleNet.Geometry;

namespace TriangleNet.IO
{
    public class TriangleWriter
    {
        /// <summary>
        /// Writes vertices (numbered by their ID, with markers), the contours' segments with
        /// markers, hole points and region seeds.
        /// </summary>
        public void WritePoly(Polygon polygon, string filename)
        {
            var c = CultureInfo.InvariantCulture;
            var pVertices = polygon.Points.ToList();
            var pSegments = polygon.Contours.SelectMany(p => p.Segments()).ToList();
            using var pWriter = new StreamWriter(filename);
            pWriter.WriteLine(string.Format(c, "{0} 2 0 1", pVertices.Count));
            foreach (Vertex v in pVertices) pWriter.WriteLine(string.Format(c, "{0} {1} {2} {3}", v.ID, v.X, v.Y, v.Label));
            pWriter.WriteLine(string.Format(c, "{0} 1", pSegments.Count));
            for (int i = 0; i < pSegments.Count; i++)
                pWriter.WriteLine(string.Format(c, "{0} {1} {2} {3}", i, pSegments[i].V0.ID, pSegments[i].V1.ID, pSegments[i].Label));
            pWriter.WriteLine(string.Format(c, "{0}", polygon.Holes.Count));
            for (int i = 0; i < polygon.Holes.Count; i++)
                pWriter.WriteLine(string.Format(c, "{0} {1} {2}", i, polygon.Holes[i].X, polygon.Holes[i].Y));
            pWriter.WriteLine(string.Format(c, "{0}", polygon.Regions.Count));
            for (int i = 0; i < polygon.Regions.Count; i++)
            {
                RegionPointer r = polygon.Regions[i];
                pWriter.WriteLine(string.Format(c, "{0} {1} {2} {3} {4}", i, r.Point.X, r.Point.Y, r.ID, r.Area));
            }
        }

        /// <summary>Writes the mesh's vertices to <c>.node</c> and its triangles, with their labels, to <c>.ele</c>.</summary>
        public void Write(Mesh mesh, string filename)
        {
            var c = CultureInfo.InvariantCulture;
            using (var pWriter = new StreamWriter(Path.ChangeExtension(filename, ".node")))
            {
                pWriter.WriteLine(string.Format(c, "{0} 2 0 1", mesh.Vertices.Count));
                foreach (Vertex v in mesh.Vertices) pWriter.WriteLine(string.Format(c, "{0} {1} {2} {3}", v.ID, v.X, v.Y, v.Label));
            }
            using (var pWriter = new StreamWriter(Path.ChangeExtension(filename, ".ele")))
            {
                pWriter.WriteLine(string.Format(c, "{0} 3 1", mesh.Triangles.Count));
                int i = 0;
                foreach (Topology.Triangle t in mesh.Triangles)
                    pWriter.WriteLine(string.Format(c, "{0} {1} {2} {3} {4}", i++, t.GetVertex(0).ID, t.GetVertex(1).ID, t.GetVertex(2).ID, t.Label));
            }
        }
    }
}
