// Stand-in for the ArcGIS Pro SDK geometry engine (ArcGIS.Core.Geometry.GeometryEngine): measures,
// relations and overlays are handed on to NetTopologySuite, working in the plane of the
// coordinates; projection covers WGS84 (with NAD83 taken as equal) and Web Mercator.
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.LinearReferencing;
using NetTopologySuite.Operation.Polygonize;
using Nts = NetTopologySuite.Geometries;

namespace ArcGIS.Core.Geometry;

public enum GeometryDimensionType { EsriGeometry0Dimension, EsriGeometry1Dimension, EsriGeometry2Dimension }
public enum AsRatioOrLength { AsLength, AsRatio }
public enum LeftOrRightSide { LeftSide, RightSide }

public sealed class GeometryEngine
{
    public static GeometryEngine Instance { get; } = new();
    private const double Radius = 6378137;
    private static readonly Nts.GeometryFactory Factory = new();

    // Conversions between this library's geometries and NetTopologySuite's.
    internal static Nts.Geometry ToNts(Geometry geometry)
    {
        Nts.Coordinate C(MapPoint point) => new(point.X, point.Y);
        Nts.LinearRing Ring(IReadOnlyList<MapPoint> ring) => Factory.CreateLinearRing(ring.Select(C).Concat(ring.Count > 0 && (ring[0].X != ring[^1].X || ring[0].Y != ring[^1].Y) ? new[] { C(ring[0]) } : Array.Empty<Nts.Coordinate>()).ToArray());
        switch (geometry)
        {
            case MapPoint point: return point.IsEmpty ? Factory.CreatePoint() : Factory.CreatePoint(C(point));
            case Multipoint multi: return Factory.CreateMultiPointFromCoords(multi.Points.Select(C).ToArray());
            case Envelope envelope: return envelope.IsEmpty ? Factory.CreatePolygon() : Factory.ToGeometry(new Nts.Envelope(envelope.XMin, envelope.XMax, envelope.YMin, envelope.YMax));
            case Polyline line:
                var paths = line.PointParts.Where(part => part.Count > 1).Select(part => Factory.CreateLineString(part.Select(C).ToArray())).ToArray();
                return paths.Length == 1 ? paths[0] : Factory.CreateMultiLineString(paths);
            case Polygon polygon:
                // Rings wound like the first ring are outer rings; the others are holes of the outer ring that holds them.
                var rings = polygon.PointParts.Where(part => part.Count > 3).Select(Ring).ToList();
                if (rings.Count == 0) return Factory.CreatePolygon();
                var clockwise = !NetTopologySuite.Algorithm.Orientation.IsCCW(rings[0].CoordinateSequence);
                var shells = rings.Where(ring => !NetTopologySuite.Algorithm.Orientation.IsCCW(ring.CoordinateSequence) == clockwise).ToList();
                var holes = rings.Except(shells).ToList();
                var polygons = shells.Select(shell => Factory.CreatePolygon(shell, holes.Where(hole => Factory.CreatePolygon(shell).Contains(hole)).ToArray())).ToArray();
                return polygons.Length == 1 ? polygons[0] : Factory.CreateMultiPolygon(polygons);
            default: throw new NotSupportedException("Unsupported geometry: " + geometry.GeometryType);
        }
    }

    internal static Geometry FromNts(Nts.Geometry geometry, SpatialReference? reference, GeometryType? emptyAs = null)
    {
        MapPoint P(Nts.Coordinate coordinate) => MapPointBuilderEx.CreateMapPoint(coordinate.X, coordinate.Y, reference);
        IEnumerable<MapPoint> Points(Nts.Geometry part) => part.Coordinates.Select(P);
        List<Nts.Geometry> Parts(Nts.Geometry collection) => Enumerable.Range(0, collection.NumGeometries).Select(collection.GetGeometryN).ToList();
        if (geometry.IsEmpty || geometry is Nts.GeometryCollection { NumGeometries: 0 })
            return emptyAs switch
            {
                GeometryType.Point => MapPointBuilderEx.CreateMapPoint(double.NaN, double.NaN, reference),
                GeometryType.Multipoint => new Multipoint(Array.Empty<MapPoint>(), reference),
                GeometryType.Polyline => new Polyline(Array.Empty<MapPoint[]>(), reference),
                _ => new Polygon(Array.Empty<MapPoint[]>(), reference)
            };
        switch (geometry)
        {
            case Nts.Point point: return P(point.Coordinate);
            case Nts.MultiPoint multi: return new Multipoint(Points(multi), reference);
            case Nts.LineString or Nts.MultiLineString: return new Polyline(Parts(geometry).Select(Points), reference);
            case Nts.Polygon or Nts.MultiPolygon:
                // Outer rings clockwise and holes counterclockwise, as the host writes polygons.
                var rings = new List<IEnumerable<MapPoint>>();
                foreach (Nts.Polygon polygon in Parts(geometry))
                {
                    var shell = polygon.Shell.Coordinates;
                    rings.Add((NetTopologySuite.Algorithm.Orientation.IsCCW(shell) ? shell.Reverse() : shell).Select(P));
                    foreach (var hole in polygon.Holes.Select(ring => ring.Coordinates))
                        rings.Add((NetTopologySuite.Algorithm.Orientation.IsCCW(hole) ? hole : hole.Reverse()).Select(P));
                }
                return new Polygon(rings, reference);
            default:
                // A mixed collection keeps the parts of its highest dimension.
                var top = Parts(geometry).GroupBy(part => part.Dimension).OrderByDescending(group => group.Key).First();
                return FromNts(Factory.BuildGeometry(top.ToList()), reference, emptyAs);
        }
    }

    private static Nts.Geometry Same(Geometry geometry, Geometry other) => ToNts(other.SpatialReference is not null && geometry.SpatialReference is not null && !other.SpatialReference.IsEqual(geometry.SpatialReference) ? Instance.Project(other, geometry.SpatialReference) : other);

    public double Length(Geometry geometry) => geometry switch { Multipart part => part.Length, Envelope envelope => envelope.Length, _ => 0 };
    public double Area(Geometry geometry) => geometry switch { Polygon polygon => polygon.Area, Envelope envelope => envelope.Area, _ => 0 };
    /// <summary>
    /// Geodesic length here is the Web Mercator length scaled by the cosine of the latitude at the
    /// extent's center, so it is close only for small shapes, while ArcGIS measures along the
    /// ellipsoid; a 1000 m Mercator length centered at 60° latitude gives 1000 × 0.5 = 500 m.
    /// </summary>
    public double GeodesicLength(Geometry geometry) => Length(Project(geometry, SpatialReferences.WebMercator)) * ScaleAt(geometry);
    /// <summary>
    /// The area is scaled by the square of that cosine (0.25 at 60° latitude), where ArcGIS
    /// computes the area on the ellipsoid.
    /// </summary>
    public double GeodesicArea(Geometry geometry) => Area(Project(geometry, SpatialReferences.WebMercator)) * Math.Pow(ScaleAt(geometry), 2);
    private double ScaleAt(Geometry geometry) => Math.Cos(((MapPoint)Project(geometry.Extent.Center, SpatialReferences.WGS84)).Y * Math.PI / 180);

    public double Distance(Geometry first, Geometry second) => ToNts(first).Distance(Same(first, second));
    public bool Intersects(Geometry first, Geometry second) => ToNts(first).Intersects(Same(first, second));
    public bool Disjoint(Geometry first, Geometry second) => !Intersects(first, second);
    public bool Contains(Geometry container, Geometry contained) => ToNts(container).Covers(Same(container, contained));
    public bool Within(Geometry inner, Geometry outer) => Same(inner, outer).Covers(ToNts(inner));
    public bool Touches(Geometry first, Geometry second) => ToNts(first).Touches(Same(first, second));
    public bool Crosses(Geometry first, Geometry second) => ToNts(first).Crosses(Same(first, second));
    public bool Overlaps(Geometry first, Geometry second) => ToNts(first).Overlaps(Same(first, second));
    public bool Equals(Geometry first, Geometry second) => ToNts(first).EqualsTopologically(Same(first, second));

    public Geometry Buffer(Geometry geometry, double distance) => FromNts(ToNts(geometry).Buffer(distance), geometry.SpatialReference, GeometryType.Polygon);
    public Geometry Buffer(IEnumerable<Geometry> geometries, double distance)
    {
        var list = geometries.ToList();
        return FromNts(NetTopologySuite.Operation.Union.UnaryUnionOp.Union(list.Select(g => ToNts(g).Buffer(distance)).ToList()), list.FirstOrDefault()?.SpatialReference, GeometryType.Polygon);
    }
    public Geometry Union(Geometry first, Geometry second) => FromNts(ToNts(first).Union(Same(first, second)), first.SpatialReference, first.GeometryType);
    public Geometry Union(IEnumerable<Geometry> geometries)
    {
        var list = geometries.ToList();
        return FromNts(NetTopologySuite.Operation.Union.UnaryUnionOp.Union(list.Select(ToNts).ToList()), list.FirstOrDefault()?.SpatialReference, list.FirstOrDefault()?.GeometryType);
    }
    public Geometry Intersection(Geometry first, Geometry second) => FromNts(ToNts(first).Intersection(Same(first, second)), first.SpatialReference, first.GeometryType);
    public Geometry Intersection(Geometry first, Geometry second, GeometryDimensionType dimension)
    {
        var result = ToNts(first).Intersection(Same(first, second));
        var wanted = dimension switch { GeometryDimensionType.EsriGeometry0Dimension => Nts.Dimension.Point, GeometryDimensionType.EsriGeometry1Dimension => Nts.Dimension.Curve, _ => Nts.Dimension.Surface };
        var parts = Enumerable.Range(0, result.NumGeometries).Select(result.GetGeometryN).Where(part => part.Dimension == wanted).ToList();
        if (wanted == Nts.Dimension.Point) return new Multipoint(parts.SelectMany(part => part.Coordinates).Select(c => MapPointBuilderEx.CreateMapPoint(c.X, c.Y, first.SpatialReference)), first.SpatialReference);
        return FromNts(Factory.BuildGeometry(parts), first.SpatialReference, wanted == Nts.Dimension.Curve ? GeometryType.Polyline : GeometryType.Polygon);
    }
    public Geometry Difference(Geometry first, Geometry second) => FromNts(ToNts(first).Difference(Same(first, second)), first.SpatialReference, first.GeometryType);
    public Geometry SymmetricDifference(Geometry first, Geometry second) => FromNts(ToNts(first).SymmetricDifference(Same(first, second)), first.SpatialReference, first.GeometryType);
    public Geometry ConvexHull(Geometry geometry) => FromNts(ToNts(geometry).ConvexHull(), geometry.SpatialReference);
    /// <summary>
    /// Returns the geometry unchanged, with no ring orientation, self-intersection or duplicate
    /// vertex repaired, whereas ArcGIS returns a simplified copy.
    /// </summary>
    public Geometry SimplifyAsFeature(Geometry geometry, bool forceSimplify = false) => geometry;
    public Geometry Move(Geometry geometry, double dx, double dy) => geometry.Map(point => MapPointBuilderEx.CreateMapPoint(point.X + dx, point.Y + dy), geometry.SpatialReference);
    public MapPoint Centroid(Geometry geometry) => geometry.IsEmpty ? MapPointBuilderEx.CreateMapPoint(double.NaN, double.NaN, geometry.SpatialReference) : (MapPoint)FromNts(ToNts(geometry).Centroid, geometry.SpatialReference);
    public MapPoint LabelPoint(Geometry geometry) => (MapPoint)FromNts(ToNts(geometry).InteriorPoint, geometry.SpatialReference);
    /// <summary>
    /// Returns the geometry unchanged with no vertices added, while ArcGIS densifies it within the
    /// given deviation.
    /// </summary>
    public Geometry DensifyByDeviation(Geometry geometry, double deviation) => geometry;
    public Geometry Generalize(Geometry geometry, double maxDeviation, bool removeDegenerateParts = false, bool preserveCurves = false) =>
        FromNts(NetTopologySuite.Simplify.DouglasPeuckerSimplifier.Simplify(ToNts(geometry), maxDeviation), geometry.SpatialReference, geometry.GeometryType);
    public Geometry DensifyByLength(Geometry geometry, double length) => FromNts(NetTopologySuite.Densify.Densifier.Densify(ToNts(geometry), length), geometry.SpatialReference);
    public Geometry ImportFromJSON(JSONImportFlags flags, string json) => GeometryJson.Read(json);

    /// <summary>Splits a line or polygon by a cutting line into its pieces; an uncut geometry gives no pieces.</summary>
    public IReadOnlyList<Geometry> Cut(Multipart geometry, Polyline cutter)
    {
        var shape = ToNts(geometry); var blade = Same(geometry, cutter);
        if (!shape.Intersects(blade)) return Array.Empty<Geometry>();
        IEnumerable<Nts.Geometry> pieces;
        if (geometry is Polygon)
        {
            var polygonizer = new Polygonizer();
            polygonizer.Add(shape.Boundary.Union(blade));
            pieces = polygonizer.GetPolygons().Where(piece => shape.Covers(piece.InteriorPoint));
        }
        else
        {
            var noded = shape.Difference(blade.Buffer(1e-9));
            pieces = Enumerable.Range(0, noded.NumGeometries).Select(noded.GetGeometryN);
        }
        var result = pieces.Select(piece => FromNts(piece, geometry.SpatialReference)).ToList();
        return result.Count > 1 ? result : Array.Empty<Geometry>();
    }

    public Multipart ReverseOrientation(Multipart geometry) => geometry switch
    {
        Polyline line => new Polyline(line.PointParts.Select(part => part.Reverse()), line.SpatialReference),
        _ => new Polygon(geometry.PointParts.Select(part => part.Reverse()), geometry.SpatialReference)
    };

    /// <summary>The point at a distance (or ratio) along a line.</summary>
    public MapPoint QueryPoint(Multipart geometry, SegmentExtensionType extension, double distanceAlong, AsRatioOrLength asRatioOrLength)
    {
        var line = ToNts(new Polyline(geometry.PointParts, geometry.SpatialReference));
        var length = asRatioOrLength == AsRatioOrLength.AsRatio ? distanceAlong * line.Length : distanceAlong;
        // The extension argument is ignored and the distance is clamped to the line, so a point
        // past either end lands on that end, where ArcGIS can extend the end segment; a ratio of
        // 1.5 on a 10-unit line gives 15, clamped to 10, the end point.
        var point = new LengthIndexedLine(line).ExtractPoint(Math.Max(0, Math.Min(line.Length, length)));
        return MapPointBuilderEx.CreateMapPoint(point.X, point.Y, geometry.SpatialReference);
    }

    /// <summary>The nearest point on a line to a point, its distance along the line and from it, and the side the point lies on.</summary>
    public MapPoint QueryPointAndDistance(Multipart geometry, SegmentExtensionType extension, MapPoint inPoint, AsRatioOrLength asRatioOrLength, out double distanceAlongCurve, out double distanceFromCurve, out LeftOrRightSide whichSide)
    {
        // The extension argument is ignored here too, so a point beyond the ends is measured to
        // the nearest end rather than to an extended segment.
        var line = ToNts(new Polyline(geometry.PointParts, geometry.SpatialReference));
        var indexed = new LengthIndexedLine(line);
        var target = ToNts(Project(inPoint, geometry.SpatialReference)).Coordinate;
        var index = indexed.Project(target);
        var nearest = indexed.ExtractPoint(index);
        distanceAlongCurve = asRatioOrLength == AsRatioOrLength.AsRatio && line.Length > 0 ? index / line.Length : index;
        distanceFromCurve = nearest.Distance(target);
        var ahead = indexed.ExtractPoint(Math.Min(line.Length, index + 1e-6)); var behind = indexed.ExtractPoint(Math.Max(0, index - 1e-6));
        whichSide = (ahead.X - behind.X) * (target.Y - behind.Y) - (ahead.Y - behind.Y) * (target.X - behind.X) > 0 ? LeftOrRightSide.LeftSide : LeftOrRightSide.RightSide;
        return MapPointBuilderEx.CreateMapPoint(nearest.X, nearest.Y, geometry.SpatialReference);
    }

    /// <summary>Splits the part of a line that holds the point into two parts at the point nearest to it; the parts below partIndex run up to the split point.</summary>
    public Multipart SplitAtPoint(Multipart geometry, MapPoint point, bool projectOnto, bool createPart, out bool splitOccurred, out int partIndex, out int segmentIndex)
    {
        splitOccurred = false; partIndex = -1; segmentIndex = -1;
        var parts = geometry.PointParts.Select(part => part.ToList()).ToList();
        var best = double.MaxValue;
        for (var p = 0; p < parts.Count; p++)
            for (var s = 0; s + 1 < parts[p].Count; s++)
            {
                var segment = Factory.CreateLineString(new[] { new Nts.Coordinate(parts[p][s].X, parts[p][s].Y), new Nts.Coordinate(parts[p][s + 1].X, parts[p][s + 1].Y) });
                var distance = segment.Distance(Factory.CreatePoint(new Nts.Coordinate(point.X, point.Y)));
                if (distance < best) { best = distance; partIndex = p; segmentIndex = s; }
            }
        if (partIndex < 0) return geometry;
        var nearest = QueryPointAndDistance(new Polyline(new[] { parts[partIndex] }, geometry.SpatialReference), SegmentExtensionType.NoExtension, point, AsRatioOrLength.AsLength, out _, out _, out _);
        if (parts[partIndex].Any(vertex => vertex.X == nearest.X && vertex.Y == nearest.Y)) return geometry;
        var vertex = projectOnto ? nearest : point;
        var head = parts[partIndex].Take(segmentIndex + 1).Concat(new[] { vertex }).ToList();
        var tail = new[] { vertex }.Concat(parts[partIndex].Skip(segmentIndex + 1)).ToList();
        // partIndex and segmentIndex come back naming where the line goes on past the split point:
        // the new part, or the segment after the new vertex.
        if (createPart) { parts[partIndex] = head; parts.Insert(++partIndex, tail); segmentIndex = 0; }
        else { parts[partIndex] = head.Concat(tail.Skip(1)).ToList(); segmentIndex++; }
        splitOccurred = true;
        return geometry is Polygon ? new Polygon(parts, geometry.SpatialReference) : new Polyline(parts, geometry.SpatialReference);
    }
    public Multipart SplitAtPoint(Multipart geometry, MapPoint point, bool projectOnto, bool createPart, out bool splitOccurred) =>
        SplitAtPoint(geometry, point, projectOnto, createPart, out splitOccurred, out _, out _);

    public ProximityResult NearestPoint(Geometry geometry, MapPoint point)
    {
        var nearest = NetTopologySuite.Operation.Distance.DistanceOp.NearestPoints(ToNts(geometry), Same(geometry, point))[0];
        var result = MapPointBuilderEx.CreateMapPoint(nearest.X, nearest.Y, geometry.SpatialReference);
        return new ProximityResult(result, Math.Sqrt((result.X - point.X) * (result.X - point.X) + (result.Y - point.Y) * (result.Y - point.Y)));
    }

    /// <summary>
    /// The offset and extension arguments are ignored, so the point always lies on the line, where
    /// ArcGIS shifts it sideways by the offset.
    /// </summary>
    public MapPoint? MovePointAlongLine(Polyline line, double distance, bool asRatio, double offset, SegmentExtensionType extension) =>
        line.IsEmpty ? null : QueryPoint(line, extension, distance, asRatio ? AsRatioOrLength.AsRatio : AsRatioOrLength.AsLength);

    /// <summary>Projects between WGS84 (and NAD83, taken as equal) and Web Mercator; the same reference is kept as is.</summary>
    public Geometry Project(Geometry geometry, SpatialReference? target)
    {
        var source = geometry.SpatialReference;
        if (target is null || source is null || source.IsEqual(target) || source.IsUnknown) return geometry.Map(point => point, target ?? source);
        // Only WGS84, NAD83 and Web Mercator are handled, with NAD83 taken as WGS84 and no datum
        // transformation; any other pair throws NotSupportedException, where ArcGIS projects
        // between any supported coordinate systems.
        Func<MapPoint, MapPoint> transform = (Kind(source), Kind(target)) switch
        {
            ("geographic", "mercator") => point => MapPointBuilderEx.CreateMapPoint(Radius * point.X * Math.PI / 180, Radius * Math.Log(Math.Tan(Math.PI / 4 + point.Y * Math.PI / 360))),
            ("mercator", "geographic") => point => MapPointBuilderEx.CreateMapPoint(point.X / Radius * 180 / Math.PI, (2 * Math.Atan(Math.Exp(point.Y / Radius)) - Math.PI / 2) * 180 / Math.PI),
            ("geographic", "geographic") => point => point,
            _ => throw new NotSupportedException($"Projection from {source.Name} to {target.Name} is not available in this stand-in.")
        };
        return geometry.Map(transform, target);
    }

    private static string Kind(SpatialReference reference) => reference.Wkid switch { 4326 or 4269 => "geographic", 3857 => "mercator", _ => reference.Name };
}

/// <summary>The point of a geometry nearest to a given point, and its distance from it.</summary>
public sealed class ProximityResult
{
    /// <summary>
    /// Holds only the point and distance; the ArcGIS class also reports the part, segment and point
    /// index and the side.
    /// </summary>
    internal ProximityResult(MapPoint point, double distance) { Point = point; Distance = distance; }
    public MapPoint Point { get; }
    public double Distance { get; }
}
