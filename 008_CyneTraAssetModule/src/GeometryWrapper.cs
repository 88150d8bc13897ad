using ArcGIS.Core.Geometry;

namespace CyneTra.AssetModule
{
    /// <summary>Geometry measures the layer helpers use.</summary>
    public static class GeometryWrapper
    {
        /// <summary>Planar distance between two geometries, in their spatial reference's units.</summary>
        public static double GetDistance(Geometry pGeometry1, Geometry pGeometry2)
        {
            return GeometryEngine.Instance.Distance(pGeometry1, pGeometry2);
        }
    }
}
