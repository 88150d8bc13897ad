using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Geometry;
using CyneTra.Core.Common;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>Geometry measures and ring helpers the layer helpers and the 2D model use.</summary>
    public static class GeometryWrapper
    {
        /// <summary>Planar distance between two geometries, in their spatial reference's units.</summary>
        public static double GetDistance(this Geometry pGeometry1, Geometry pGeometry2)
        {
            return GeometryEngine.Instance.Distance(pGeometry1, pGeometry2);
        }

        /// <summary>True for a polygon of more than one ring (several parts, or a hole).</summary>
        public static bool IsMultiPart(Polygon pPolygon)
        {
            return pPolygon != null && pPolygon.PartCount > 1;
        }

        /// <summary>The polygon's vertices, in ring order, as model vertices.</summary>
        public static List<Vertix> GetVertixPoints(Polygon pPolygon)
        {
            return pPolygon == null ? new List<Vertix>() : pPolygon.Points.Select(pt => new Vertix(pt.X, pt.Y)).ToList();
        }

        /// <summary>Each ring of the polygon as a polygon of its own.</summary>
        public static List<Polygon> GetRings(Polygon pPolygon)
        {
            if (pPolygon == null) return null;
            return pPolygon.Parts
                .Where(part => part.Count > 0)
                .Select(part => PolygonBuilderEx.CreatePolygon(part.Select(segment => segment.StartPoint).Append(part.Last().EndPoint), pPolygon.SpatialReference))
                .ToList();
        }

        public static bool IsPointInPolygon(double rX, double rY, Polygon pPolygon)
        {
            return pPolygon != null && GeometryEngine.Instance.Contains(pPolygon, MapPointBuilderEx.CreateMapPoint(rX, rY, pPolygon.SpatialReference));
        }

        /// <summary>True when the line meets the polygon's boundary.</summary>
        public static bool IsBoundaryTouched(Polyline pLine, Polygon pPolygon)
        {
            if (pLine == null || pPolygon == null) return false;
            return GeometryEngine.Instance.Intersects(pLine, PolylineBuilderEx.CreatePolyline(pPolygon, pPolygon.SpatialReference));
        }

        /// <summary>Drops vertices that deviate less than the tolerance from the outline.</summary>
        public static Polygon Simplify(Polygon pPolygon, double rTolerance)
        {
            return GeometryEngine.Instance.Generalize(pPolygon, rTolerance) as Polygon;
        }
    }
}
