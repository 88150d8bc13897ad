/*
 * Holds mesh geometry as separate lists and arrays of coordinates, IDs and elevations, each
 * starting empty.
 */
using System.Collections.Generic;

namespace CyneTra.ModelModule
{
    public class StaticMeshData
    {
        public List<double[][]> PolygonCoords { get; set; } = [];

        public List<double[][]> ClosedPolygonCoords { get; set; } = [];

        public List<double[]> CentroidCoords { get; set; } = [];

        /// <summary>
        /// Derived from PolygonCoords alone.
        /// </summary>
        public int MeshCount => this.PolygonCoords.Count;

        public int[] MeshIds { get; set; } = [];

        public float[] Elevations { get; set; } = [];
    }
}
