// Stand-in for the ArcGIS Pro SDK geometry library (ArcGIS.Core.Geometry): immutable points,
// lines, polygons and envelopes kept in memory, their builders, spatial references and the JSON
// form the host writes them in. The geometry engine is in GeometryEngine.cs.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;

namespace ArcGIS.Core.Geometry;

/// <summary>
/// Geometries are immutable and keep their vertices in plain lists. Builders and the JSON reader
/// create them through internal constructors. Every transform goes through Map, which rebuilds a
/// geometry point by point under a given spatial reference. Parts and segments are recomputed from
/// the vertex lists on each access, so every segment comes back straight. Equality and ToString
/// both go through the JSON writer, so two geometries are equal here only when their written JSON
/// matches exactly.
/// </summary>
public enum GeometryType { Unknown, Point, Envelope, Multipoint, Polyline, Polygon, Multipatch, GeometryBag }

public sealed class LinearUnit
{
    private LinearUnit(string name, double metersPerUnit) { Name = name; MetersPerUnit = metersPerUnit; }
    public string Name { get; }
    public double MetersPerUnit { get; }
    public double ConversionFactor => MetersPerUnit;
    public static LinearUnit Meters { get; } = new("Meters", 1);
    public static LinearUnit Kilometers { get; } = new("Kilometers", 1000);
    public static LinearUnit Feet { get; } = new("Foot", 0.3048);
    public static LinearUnit Miles { get; } = new("Miles", 1609.344);
    public static LinearUnit Inches { get; } = new("Inches", 0.0254);
    public static LinearUnit Centimeters { get; } = new("Centimeters", 0.01);
    public static LinearUnit Millimeters { get; } = new("Millimeters", 0.001);
    public static LinearUnit Points { get; } = new("Points", 0.0254 / 72);
    internal static LinearUnit FromName(string name) => new[] { Meters, Kilometers, Feet, Miles, Inches, Centimeters, Millimeters, Points }.First(unit => unit.Name == name);
    public double ConvertTo(double value, LinearUnit unit) => value * MetersPerUnit / unit.MetersPerUnit;
    public override string ToString() => Name;
}

/// <summary>A coordinate system known by its well-known id or text.</summary>
public sealed class SpatialReference
{
    internal SpatialReference(int wkid, string? wkt)
    {
        // For wkid 102100 this stub sets both Wkid and LatestWkid to 3857, whereas in ArcGIS Pro
        // the Wkid property keeps 102100 and only LatestWkid gives 3857.
        Wkid = wkid == 102100 ? 3857 : wkid;
        LatestWkid = Wkid;
        Wkt = wkt ?? "";
        IsGeographic = Wkid is >= 4000 and < 5000 || Wkt.StartsWith("GEOGCS", StringComparison.OrdinalIgnoreCase);
        Name = Wkid switch { 4326 => "GCS_WGS_1984", 4269 => "GCS_North_American_1983", 3857 => "WGS_1984_Web_Mercator_Auxiliary_Sphere", 0 => "Unknown", _ => Wkt.Length > 0 ? Wkt.Split('"').ElementAtOrDefault(1) ?? "Custom" : "WKID " + Wkid };
    }
    public int Wkid { get; }
    public int LatestWkid { get; }
    public string Wkt { get; }
    public string Name { get; }
    public bool IsGeographic { get; }
    public bool IsProjected => !IsGeographic && Wkid != 0;
    public bool IsUnknown => Wkid == 0 && Wkt.Length == 0;
    /// <summary>
    /// This stub always gives meters, even for a geographic system such as 4326, whereas ArcGIS Pro
    /// gives the coordinate system's own unit, which is angular for geographic systems.
    /// </summary>
    public LinearUnit Unit => LinearUnit.Meters;
    /// <summary>Vertical coordinate systems are not kept by this stand-in.</summary>
    public int VcsWkid => 0;
    public bool IsEqual(SpatialReference? other) => other is not null && Wkid == other.Wkid && Wkt == other.Wkt;
    public bool IsEqual(SpatialReference? other, bool forceCheck) => IsEqual(other);
    /// <summary>
    /// This stub ignores the compareVerticalReference and compareTolerances flags and compares only
    /// wkid and text, whereas ArcGIS Pro also compares the vertical system and the tolerances when
    /// those flags are set.
    /// </summary>
    public static bool AreEqual(SpatialReference? first, SpatialReference? second, bool compareVerticalReference = false, bool compareTolerances = false) => first is null ? second is null : first.IsEqual(second);
    public string ToJson() => Wkid != 0 ? $"{{\"wkid\":{Wkid}}}" : JsonSerializer.Serialize(new { wkt = Wkt });
    public override string ToString() => Name;
}

public static class SpatialReferences
{
    public static SpatialReference WGS84 { get; } = new(4326, null);
    public static SpatialReference WebMercator { get; } = new(3857, null);
}

public static class SpatialReferenceBuilder
{
    /// <summary>
    /// This stub accepts any non-negative wkid without looking it up, whereas ArcGIS Pro throws for
    /// a wkid it doesn't know.
    /// </summary>
    public static SpatialReference CreateSpatialReference(int wkid) => wkid switch
    {
        4326 => SpatialReferences.WGS84,
        3857 or 102100 => SpatialReferences.WebMercator,
        < 0 => throw new ArgumentException("Invalid wkid: " + wkid),
        _ => new SpatialReference(wkid, null)
    };
    /// <summary>
    /// This stub ignores verticalWkid, so the result has no vertical coordinate system, whereas
    /// ArcGIS Pro attaches the vertical system that verticalWkid names.
    /// </summary>
    public static SpatialReference CreateSpatialReference(int wkid, int verticalWkid) => CreateSpatialReference(wkid);
    public static SpatialReference FromJson(string json)
    {
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        return root.TryGetProperty("wkid", out var wkid) ? CreateSpatialReference(wkid.GetInt32()) : CreateSpatialReference(root.GetProperty("wkt").GetString()!);
    }
    public static SpatialReference CreateSpatialReference(string wkt) =>
        string.IsNullOrWhiteSpace(wkt) ? throw new ArgumentException("Empty well-known text.") : new SpatialReference(0, wkt);
}

public readonly struct Coordinate2D
{
    public Coordinate2D(double x, double y) { X = x; Y = y; }
    public Coordinate2D(MapPoint point) : this(point.X, point.Y) { }
    public double X { get; }
    public double Y { get; }
    public MapPoint ToMapPoint() => MapPointBuilderEx.CreateMapPoint(X, Y);
}

/// <summary>Base of all geometries; instances are immutable.</summary>
public abstract class Geometry
{
    protected Geometry(SpatialReference? spatialReference) => SpatialReference = spatialReference;
    public SpatialReference? SpatialReference { get; }
    public abstract GeometryType GeometryType { get; }
    public abstract bool IsEmpty { get; }
    public abstract int PointCount { get; }
    public virtual bool HasZ => false;
    /// <summary>
    /// HasM is always false in this stub, even for a point whose M holds a number, whereas in
    /// ArcGIS Pro it reports whether the geometry stores M values.
    /// </summary>
    public virtual bool HasM => false;
    public Envelope Extent => IsEmpty ? new Envelope(double.NaN, double.NaN, double.NaN, double.NaN, SpatialReference) : Bounds(AllPoints());
    internal abstract IEnumerable<MapPoint> AllPoints();
    internal abstract Geometry Map(Func<MapPoint, MapPoint> transform, SpatialReference? spatialReference);
    public Geometry Clone() => Map(point => point, SpatialReference);
    public string ToJson() => GeometryJson.Write(this);
    public bool IsEqual(Geometry? other) => other is not null && ToJson() == other.ToJson();
    private Envelope Bounds(IEnumerable<MapPoint> points)
    {
        var list = points.ToList();
        return new Envelope(list.Min(p => p.X), list.Min(p => p.Y), list.Max(p => p.X), list.Max(p => p.Y), SpatialReference);
    }
    public override string ToString() => ToJson();
}

public sealed class MapPoint : Geometry
{
    internal MapPoint(double x, double y, double z, bool hasZ, double m, SpatialReference? spatialReference) : base(spatialReference)
    { X = x; Y = y; Z = z; M = m; _hasZ = hasZ; }
    private readonly bool _hasZ;
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public double M { get; }
    public override bool HasZ => _hasZ;
    public override GeometryType GeometryType => GeometryType.Point;
    public override bool IsEmpty => double.IsNaN(X) || double.IsNaN(Y);
    public override int PointCount => IsEmpty ? 0 : 1;
    public Coordinate2D Coordinate2D => new(X, Y);
    internal override IEnumerable<MapPoint> AllPoints() { yield return this; }
    internal override Geometry Map(Func<MapPoint, MapPoint> transform, SpatialReference? spatialReference)
    {
        var moved = transform(this);
        return new MapPoint(moved.X, moved.Y, Z, _hasZ, M, spatialReference);
    }
}

public sealed class Envelope : Geometry
{
    internal Envelope(double xMin, double yMin, double xMax, double yMax, SpatialReference? spatialReference) : base(spatialReference)
    {
        XMin = Math.Min(xMin, xMax); XMax = Math.Max(xMin, xMax); YMin = Math.Min(yMin, yMax); YMax = Math.Max(yMin, yMax);
    }
    public double XMin { get; }
    public double YMin { get; }
    public double XMax { get; }
    public double YMax { get; }
    public double Width => XMax - XMin;
    public double Height => YMax - YMin;
    public double Area => Width * Height;
    public double Length => 2 * (Width + Height);
    public MapPoint Center => new((XMin + XMax) / 2, (YMin + YMax) / 2, 0, false, double.NaN, SpatialReference);
    public override GeometryType GeometryType => GeometryType.Envelope;
    public override bool IsEmpty => double.IsNaN(XMin) || double.IsNaN(YMin);
    public override int PointCount => IsEmpty ? 0 : 4;
    public Envelope Expand(double dx, double dy, bool asRatio)
    {
        var w = asRatio ? Width * (dx - 1) / 2 : dx; var h = asRatio ? Height * (dy - 1) / 2 : dy;
        return new Envelope(XMin - w, YMin - h, XMax + w, YMax + h, SpatialReference);
    }
    public Envelope Union(Envelope other) => IsEmpty ? other : other.IsEmpty ? this :
        new Envelope(Math.Min(XMin, other.XMin), Math.Min(YMin, other.YMin), Math.Max(XMax, other.XMax), Math.Max(YMax, other.YMax), SpatialReference);
    public bool Contains(MapPoint point) => point.X >= XMin && point.X <= XMax && point.Y >= YMin && point.Y <= YMax;
    public bool Intersects(Envelope other) => !(other.XMin > XMax || other.XMax < XMin || other.YMin > YMax || other.YMax < YMin);
    internal IReadOnlyList<MapPoint> Corners() => new[]
    {
        new MapPoint(XMin, YMin, 0, false, double.NaN, SpatialReference), new MapPoint(XMin, YMax, 0, false, double.NaN, SpatialReference),
        new MapPoint(XMax, YMax, 0, false, double.NaN, SpatialReference), new MapPoint(XMax, YMin, 0, false, double.NaN, SpatialReference),
        new MapPoint(XMin, YMin, 0, false, double.NaN, SpatialReference)
    };
    internal override IEnumerable<MapPoint> AllPoints() => Corners();
    internal override Geometry Map(Func<MapPoint, MapPoint> transform, SpatialReference? spatialReference)
    {
        var moved = Corners().Take(4).Select(transform).ToList();
        return new Envelope(moved.Min(p => p.X), moved.Min(p => p.Y), moved.Max(p => p.X), moved.Max(p => p.Y), spatialReference);
    }
}

public sealed class Multipoint : Geometry
{
    internal Multipoint(IEnumerable<MapPoint> points, SpatialReference? spatialReference) : base(spatialReference) => Points = new ReadOnlyPointCollection(points.ToList());
    public ReadOnlyPointCollection Points { get; }
    public IReadOnlyList<Coordinate2D> Copy2DCoordinatesToList() => Points.Select(point => new Coordinate2D(point.X, point.Y)).ToList();
    public override GeometryType GeometryType => GeometryType.Multipoint;
    public override bool IsEmpty => Points.Count == 0;
    public override int PointCount => Points.Count;
    internal override IEnumerable<MapPoint> AllPoints() => Points;
    internal override Geometry Map(Func<MapPoint, MapPoint> transform, SpatialReference? spatialReference) => new Multipoint(Points.Select(transform), spatialReference);
}

public abstract class Segment
{
    internal Segment(MapPoint start, MapPoint end) { StartPoint = start; EndPoint = end; }
    public MapPoint StartPoint { get; }
    public MapPoint EndPoint { get; }
    public abstract double Length { get; }
}

/// <summary>Straight segment between two points.</summary>
public sealed class LineSegment : Segment
{
    internal LineSegment(MapPoint start, MapPoint end) : base(start, end) { }
    public override double Length => Math.Sqrt(Math.Pow(EndPoint.X - StartPoint.X, 2) + Math.Pow(EndPoint.Y - StartPoint.Y, 2));
}

public enum ArcOrientation { ArcClockwise, ArcCounterClockwise }

/// <summary>Arc segment, kept as the short straight pieces between its densified vertices.</summary>
public sealed class EllipticArcSegment : Segment
{
    internal EllipticArcSegment(IReadOnlyList<MapPoint> vertices) : base(vertices[0], vertices[vertices.Count - 1]) => Vertices = vertices;
    internal IReadOnlyList<MapPoint> Vertices { get; }
    public override double Length => Vertices.Zip(Vertices.Skip(1), (a, b) => Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2))).Sum();
}

public static class EllipticArcBuilderEx
{
    /// <summary>A full circle starting east of the centre, densified to 72 pieces.</summary>
    public static EllipticArcSegment CreateCircle(Coordinate2D centerPt, double radius, ArcOrientation orientation, SpatialReference? spatialReference = null)
    {
        const int nPieces = 72;
        double sign = orientation == ArcOrientation.ArcClockwise ? -1 : 1;
        var vertices = Enumerable.Range(0, nPieces + 1).Select(i => i == nPieces ? 0 : sign * 2 * Math.PI * i / nPieces)
            .Select(angle => MapPointBuilderEx.CreateMapPoint(centerPt.X + radius * Math.Cos(angle), centerPt.Y + radius * Math.Sin(angle), spatialReference)).ToList();
        return new EllipticArcSegment(vertices);
    }
}

public sealed class ReadOnlyPointCollection : ReadOnlyCollection<MapPoint>
{
    internal ReadOnlyPointCollection(IList<MapPoint> points) : base(points) { }
}
public sealed class ReadOnlySegmentCollection : ReadOnlyCollection<Segment>
{
    internal ReadOnlySegmentCollection(IList<Segment> segments) : base(segments) { }
}
public sealed class ReadOnlyPartCollection : ReadOnlyCollection<ReadOnlySegmentCollection>
{
    internal ReadOnlyPartCollection(IList<ReadOnlySegmentCollection> parts) : base(parts) { }
}

/// <summary>Polyline or polygon: one or more parts (paths or rings) of points.</summary>
public abstract class Multipart : Geometry
{
    protected Multipart(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference? spatialReference) : base(spatialReference) =>
        PointParts = parts.Select(part => (IReadOnlyList<MapPoint>)part.ToList()).Where(part => part.Count > 0).ToList();
    internal IReadOnlyList<IReadOnlyList<MapPoint>> PointParts { get; }
    /// <summary>
    /// This stub always gives false because arcs are kept only as densified vertices, whereas
    /// ArcGIS Pro gives true when a part holds true curves such as circular or elliptic arcs.
    /// </summary>
    public bool HasCurves => false;
    /// <summary>
    /// This stub rebuilds every segment as a LineSegment between consecutive vertices on each
    /// access, whereas ArcGIS Pro returns the stored segments, arcs included.
    /// </summary>
    public ReadOnlyPartCollection Parts => new(PointParts.Select(part => new ReadOnlySegmentCollection(part.Zip(part.Skip(1), (a, b) => (Segment)new LineSegment(a, b)).ToList())).ToList());
    public ReadOnlyPointCollection Points => new(PointParts.SelectMany(part => part).ToList());
    public int PartCount => PointParts.Count;
    public override bool IsEmpty => PointParts.Count == 0;
    public override int PointCount => PointParts.Sum(part => part.Count);
    public override bool HasZ => PointParts.Any(part => part.Any(point => point.HasZ));
    public double Length => Parts.Sum(part => part.Sum(segment => segment.Length));
    internal override IEnumerable<MapPoint> AllPoints() => Points;
}

public sealed class Polyline : Multipart
{
    internal Polyline(IEnumerable<IEnumerable<MapPoint>> paths, SpatialReference? spatialReference) : base(paths, spatialReference) { }
    public override GeometryType GeometryType => GeometryType.Polyline;
    internal override Geometry Map(Func<MapPoint, MapPoint> transform, SpatialReference? spatialReference) => new Polyline(PointParts.Select(part => part.Select(transform)), spatialReference);
}

public sealed class Polygon : Multipart
{
    internal Polygon(IEnumerable<IEnumerable<MapPoint>> rings, SpatialReference? spatialReference) : base(rings.Select(Close), spatialReference) { }
    private static IEnumerable<MapPoint> Close(IEnumerable<MapPoint> ring)
    {
        var points = ring.ToList();
        if (points.Count > 0 && (points[0].X != points[^1].X || points[0].Y != points[^1].Y)) points.Add(points[0]);
        return points;
    }
    public override GeometryType GeometryType => GeometryType.Polygon;
    /// <summary>Rings of opposite orientation (holes) subtract from the outer rings.</summary>
    public double Area => Math.Abs(PointParts.Sum(ring => ring.Zip(ring.Skip(1), (a, b) => a.X * b.Y - b.X * a.Y).Sum() / 2));
    internal override Geometry Map(Func<MapPoint, MapPoint> transform, SpatialReference? spatialReference) => new Polygon(PointParts.Select(part => part.Select(transform)), spatialReference);
}

public sealed class MapPointBuilderEx
{
    private MapPoint _point;
    public MapPointBuilderEx(MapPoint point) => _point = point;
    public MapPointBuilderEx(double x, double y, SpatialReference? spatialReference = null) => _point = CreateMapPoint(x, y, spatialReference);
    public bool HasZ { get => _point.HasZ; set => _point = new MapPoint(_point.X, _point.Y, _point.Z, value, _point.M, _point.SpatialReference); }
    public double X { get => _point.X; set => _point = new MapPoint(value, _point.Y, _point.Z, _point.HasZ, _point.M, _point.SpatialReference); }
    public double Y { get => _point.Y; set => _point = new MapPoint(_point.X, value, _point.Z, _point.HasZ, _point.M, _point.SpatialReference); }
    public MapPoint ToGeometry() => _point;
    public static MapPoint CreateMapPoint(double x, double y, SpatialReference? spatialReference = null) => new(x, y, 0, false, double.NaN, spatialReference);
    public static MapPoint CreateMapPoint(double x, double y, double z, SpatialReference? spatialReference = null) => new(x, y, z, true, double.NaN, spatialReference);
    public static MapPoint CreateMapPoint(Coordinate2D coordinate, SpatialReference? spatialReference = null) => CreateMapPoint(coordinate.X, coordinate.Y, spatialReference);
    public static MapPoint CreateMapPoint(MapPoint point, SpatialReference? spatialReference = null) => new(point.X, point.Y, point.Z, point.HasZ, point.M, spatialReference ?? point.SpatialReference);
}

public static class MapPointBuilder
{
    public static MapPoint CreateMapPoint(double x, double y, SpatialReference? spatialReference = null) => MapPointBuilderEx.CreateMapPoint(x, y, spatialReference);
    public static MapPoint CreateMapPoint(double x, double y, double z, SpatialReference? spatialReference = null) => MapPointBuilderEx.CreateMapPoint(x, y, z, spatialReference);
    public static MapPoint CreateMapPoint(Coordinate2D coordinate, SpatialReference? spatialReference = null) => MapPointBuilderEx.CreateMapPoint(coordinate, spatialReference);
}

public static class EnvelopeBuilderEx
{
    public static Envelope CreateEnvelope(double xMin, double yMin, double xMax, double yMax, SpatialReference? spatialReference = null) => new(xMin, yMin, xMax, yMax, spatialReference);
    public static Envelope CreateEnvelope(MapPoint first, MapPoint second, SpatialReference? spatialReference = null) => new(first.X, first.Y, second.X, second.Y, spatialReference ?? first.SpatialReference);
    public static Envelope CreateEnvelope(Coordinate2D first, Coordinate2D second, SpatialReference? spatialReference = null) => new(first.X, first.Y, second.X, second.Y, spatialReference);
}

public static class EnvelopeBuilder
{
    public static Envelope CreateEnvelope(double xMin, double yMin, double xMax, double yMax, SpatialReference? spatialReference = null) => new(xMin, yMin, xMax, yMax, spatialReference);
    public static Envelope CreateEnvelope(MapPoint first, MapPoint second, SpatialReference? spatialReference = null) => EnvelopeBuilderEx.CreateEnvelope(first, second, spatialReference);
}

public sealed class PolylineBuilderEx
{
    private Polyline _line;
    public PolylineBuilderEx(Polyline line) => _line = line;
    /// <summary>Dropping Z keeps the x and y of every vertex.</summary>
    public bool HasZ { get => _line.HasZ; set { if (!value) _line = new Polyline(_line.PointParts.Select(part => part.Select(point => MapPointBuilderEx.CreateMapPoint(point.X, point.Y, _line.SpatialReference))), _line.SpatialReference); } }
    public Polyline ToGeometry() => _line;
    public static Polyline CreatePolyline(IEnumerable<MapPoint> points, SpatialReference? spatialReference = null)
    {
        var list = points.ToList();
        return new Polyline(new[] { list }, spatialReference ?? list.FirstOrDefault()?.SpatialReference);
    }
    public static Polyline CreatePolyline(IEnumerable<Coordinate2D> points, SpatialReference? spatialReference = null) =>
        CreatePolyline(points.Select(point => MapPointBuilderEx.CreateMapPoint(point.X, point.Y, spatialReference)), spatialReference);
    public static Polyline CreatePolyline(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference? spatialReference = null) => new(parts, spatialReference);
    /// <summary>A line through connected segments.</summary>
    public static Polyline CreatePolyline(IEnumerable<Segment> segments, SpatialReference? spatialReference = null)
    {
        var list = segments.ToList();
        var points = list.Take(1).Select(segment => segment.StartPoint)
            .Concat(list.SelectMany(segment => segment is EllipticArcSegment arc ? arc.Vertices.Skip(1) : new[] { segment.EndPoint }));
        return CreatePolyline(points, spatialReference ?? list.FirstOrDefault()?.StartPoint.SpatialReference);
    }
    public static Polyline CreatePolyline(Segment segment, SpatialReference? spatialReference = null) => CreatePolyline(new[] { segment }, spatialReference);
    /// <summary>The outline of a polygon (or a copy of a line) as a line.</summary>
    public static Polyline CreatePolyline(Multipart multipart, SpatialReference? spatialReference = null) => new(multipart.PointParts, spatialReference ?? multipart.SpatialReference);
}

public static class PolylineBuilder
{
    public static Polyline CreatePolyline(IEnumerable<MapPoint> points, SpatialReference? spatialReference = null) => PolylineBuilderEx.CreatePolyline(points, spatialReference);
    public static Polyline CreatePolyline(IEnumerable<Coordinate2D> points, SpatialReference? spatialReference = null) => PolylineBuilderEx.CreatePolyline(points, spatialReference);
}

public sealed class PolygonBuilderEx
{
    private Polygon _polygon;
    public PolygonBuilderEx(Polygon polygon) => _polygon = polygon;
    /// <summary>Dropping Z keeps the x and y of every vertex.</summary>
    public bool HasZ { get => _polygon.HasZ; set { if (!value) _polygon = new Polygon(_polygon.PointParts.Select(part => part.Select(point => MapPointBuilderEx.CreateMapPoint(point.X, point.Y, _polygon.SpatialReference))), _polygon.SpatialReference); } }
    public Polygon ToGeometry() => _polygon;
    public static Polygon CreatePolygon(IEnumerable<MapPoint> points, SpatialReference? spatialReference = null)
    {
        var list = points.ToList();
        return new Polygon(new[] { list }, spatialReference ?? list.FirstOrDefault()?.SpatialReference);
    }
    public static Polygon CreatePolygon(IEnumerable<Coordinate2D> points, SpatialReference? spatialReference = null) =>
        CreatePolygon(points.Select(point => MapPointBuilderEx.CreateMapPoint(point.X, point.Y, spatialReference)), spatialReference);
    public static Polygon CreatePolygon(Envelope envelope, SpatialReference? spatialReference = null) => new(new[] { envelope.Corners() }, spatialReference ?? envelope.SpatialReference);
    public static Polygon CreatePolygon(IEnumerable<IEnumerable<MapPoint>> rings, SpatialReference? spatialReference = null) => new(rings, spatialReference);
    public static Polygon CreatePolygon(Polygon polygon, SpatialReference? spatialReference = null) => new(polygon.PointParts, spatialReference ?? polygon.SpatialReference);
}

public static class PolygonBuilder
{
    public static Polygon CreatePolygon(IEnumerable<MapPoint> points, SpatialReference? spatialReference = null) => PolygonBuilderEx.CreatePolygon(points, spatialReference);
    public static Polygon CreatePolygon(IEnumerable<Coordinate2D> points, SpatialReference? spatialReference = null) => PolygonBuilderEx.CreatePolygon(points, spatialReference);
    public static Polygon CreatePolygon(Envelope envelope, SpatialReference? spatialReference = null) => PolygonBuilderEx.CreatePolygon(envelope, spatialReference);
}

public sealed class MultipointBuilderEx
{
    private readonly List<MapPoint> _points = new();
    private SpatialReference? _reference;
    public MultipointBuilderEx(SpatialReference? spatialReference = null) => _reference = spatialReference;
    public void AddPoint(MapPoint point) { _reference ??= point.SpatialReference; _points.Add(point); }
    public Multipoint ToGeometry() => new(_points, _reference);
    public static Multipoint CreateMultipoint(IEnumerable<MapPoint> points, SpatialReference? spatialReference = null) => new(points, spatialReference);
    public static Multipoint CreateMultipoint(IEnumerable<Coordinate2D> points, SpatialReference? spatialReference = null) => new(points.Select(point => MapPointBuilderEx.CreateMapPoint(point.X, point.Y, spatialReference)), spatialReference);
}

public enum SegmentExtensionType { NoExtension, ExtendTangents, ExtendTangentAtFrom, ExtendTangentAtTo }

[Flags]
public enum JSONImportFlags { jsonImportDefaults = 0, jsonImportNonTrusted = 1 }

/// <summary>Reads and writes geometries in the host's JSON form (x/y, paths, rings, xmin...).</summary>
internal static class GeometryJson
{
    public static string Write(Geometry geometry)
    {
        string N(double value) => double.IsNaN(value) ? "null" : value.ToString("R", CultureInfo.InvariantCulture);
        string P(MapPoint point) => point.HasZ ? $"[{N(point.X)},{N(point.Y)},{N(point.Z)}]" : $"[{N(point.X)},{N(point.Y)}]";
        string Parts(Multipart part) => "[" + string.Join(",", part.PointParts.Select(points => "[" + string.Join(",", points.Select(P)) + "]")) + "]";
        var body = geometry switch
        {
            MapPoint point => $"\"x\":{N(point.X)},\"y\":{N(point.Y)}" + (point.HasZ ? $",\"z\":{N(point.Z)}" : ""),
            Envelope envelope => $"\"xmin\":{N(envelope.XMin)},\"ymin\":{N(envelope.YMin)},\"xmax\":{N(envelope.XMax)},\"ymax\":{N(envelope.YMax)}",
            Multipoint multi => "\"points\":[" + string.Join(",", multi.Points.Select(P)) + "]",
            Polyline line => "\"paths\":" + Parts(line),
            Polygon polygon => "\"rings\":" + Parts(polygon),
            _ => throw new NotSupportedException(geometry.GeometryType.ToString())
        };
        return "{" + body + (geometry.SpatialReference is { } reference ? ",\"spatialReference\":" + reference.ToJson() : "") + "}";
    }

    public static Geometry Read(string json)
    {
        using var document = JsonDocument.Parse(json);
        return Read(document.RootElement);
    }

    public static Geometry Read(JsonElement root)
    {
        SpatialReference? reference = null;
        if (root.TryGetProperty("spatialReference", out var sr))
            reference = sr.TryGetProperty("wkid", out var wkid) ? SpatialReferenceBuilder.CreateSpatialReference(wkid.GetInt32()) : sr.TryGetProperty("wkt", out var wkt) ? SpatialReferenceBuilder.CreateSpatialReference(wkt.GetString()!) : null;
        static double D(JsonElement value) => value.ValueKind == JsonValueKind.Number ? value.GetDouble() : double.NaN;
        MapPoint Point(JsonElement value) => value.GetArrayLength() > 2 ? MapPointBuilderEx.CreateMapPoint(D(value[0]), D(value[1]), D(value[2]), reference) : MapPointBuilderEx.CreateMapPoint(D(value[0]), D(value[1]), reference);
        IEnumerable<IEnumerable<MapPoint>> Parts(JsonElement value) => value.EnumerateArray().Select(part => part.EnumerateArray().Select(Point).ToList()).ToList();
        if (root.TryGetProperty("x", out var x))
            return root.TryGetProperty("z", out var z) ? MapPointBuilderEx.CreateMapPoint(D(x), D(root.GetProperty("y")), D(z), reference) : MapPointBuilderEx.CreateMapPoint(D(x), D(root.GetProperty("y")), reference);
        if (root.TryGetProperty("xmin", out var xmin))
            return EnvelopeBuilderEx.CreateEnvelope(D(xmin), D(root.GetProperty("ymin")), D(root.GetProperty("xmax")), D(root.GetProperty("ymax")), reference);
        if (root.TryGetProperty("points", out var points)) return new Multipoint(points.EnumerateArray().Select(Point).ToList(), reference);
        if (root.TryGetProperty("paths", out var paths)) return new Polyline(Parts(paths), reference);
        if (root.TryGetProperty("rings", out var rings)) return new Polygon(Parts(rings), reference);
        throw new ArgumentException("The JSON does not describe a geometry.");
    }
}
