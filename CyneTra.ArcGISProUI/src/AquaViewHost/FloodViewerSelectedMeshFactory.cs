/*
 * Turns a mesh record into a MeshObject centred on the plain mean of its vertices. It returns null
 * for fewer than three points or for any null or non-finite coordinate.
 */
#nullable enable

using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    internal static class FloodViewerSelectedMeshFactory
    {
        internal static MeshObject? Create(long meshId, MeshRecord? mesh)
        {
            if (mesh?.Points is not { Count: >= 3 })
                return null;

            double sumX = 0, sumY = 0;
            foreach (var point in mesh.Points)
            {
                if (point is null || !double.IsFinite(point.X) || !double.IsFinite(point.Y))
                    return null;
                sumX += point.X;
                sumY += point.Y;
            }

            double cx = sumX / mesh.Points.Count;
            double cy = sumY / mesh.Points.Count;
            // Finite inputs can still sum to infinity near double.MaxValue; otherwise
            // (0,0),(4,0),(2,3) gives centre (2,1).
            if (!double.IsFinite(cx) || !double.IsFinite(cy))
                return null;

            return new MeshObject { ID = meshId, Z = mesh.Z, CentralX = cx, CentralY = cy };
        }
    }
}
