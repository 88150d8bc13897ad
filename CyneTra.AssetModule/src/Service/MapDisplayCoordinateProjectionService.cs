/*
 * Projects a list of model coordinates into WGS84 longitude and latitude for map display,
 * returning null instead of throwing when the projection fails or gives unusable output. The
 * public entry point checks the input, then runs the projection on the ArcGIS QueuedTask and
 * blocks until it has a result. The source spatial reference comes from the given WKID, or from
 * the active map when the WKID is not positive. A single-entry cache behind a lock returns the
 * previous result when the WKID, the source WKT and bit-identical coordinates all match.
 */
namespace CyneTra.AssetModule.Service;

public static class MapDisplayCoordinateProjectionService
{
    private static readonly object CacheGate = new();
    private static ProjectionCacheEntry? _lastProjection;

    public static MapDisplayCoordinateProjectionResult? TryProjectToWgs84(
        int modelWkid,
        IReadOnlyList<MapDisplayCoordinatePoint> coordinates,
        bool cacheResult = true)
    {
        // Empty input or any NaN or infinite coordinate returns null before any ArcGIS work is
        // queued.
        if (coordinates.Count == 0 || coordinates.Any(point => !IsFinite(point)))
        {
            return null;
        }

        try
        {
            // Blocks the calling thread until the queued work finishes, and any exception from
            // that work becomes null.
            return ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(
                () => ProjectToWgs84Core(modelWkid, coordinates, cacheResult)).GetAwaiter().GetResult();
        }
        catch
        {
            return null;
        }
    }

    private static MapDisplayCoordinateProjectionResult? ProjectToWgs84Core(
        int modelWkid,
        IReadOnlyList<MapDisplayCoordinatePoint> coordinates,
        bool cacheResult)
    {
        ArcGIS.Core.Geometry.SpatialReference? sourceSpatialReference;
        string sourceMethod;
        // A zero or negative WKID falls back to the active map's spatial reference, which is null
        // when no map view is active.
        if (modelWkid > 0)
        {
            sourceSpatialReference = ArcGIS.Core.Geometry.SpatialReferenceBuilder.CreateSpatialReference(modelWkid);
            sourceMethod = "model-wkid";
        }
        else
        {
            sourceSpatialReference = ArcGIS.Desktop.Mapping.MapView.Active?.Map?.SpatialReference;
            sourceMethod = "active-map-spatial-reference";
        }

        if (sourceSpatialReference is null)
        {
            return null;
        }

        // The WKT is part of the cache key, so WKID 0 with a different active map does not reuse
        // an earlier result.
        var sourceWkt = sourceSpatialReference.Wkt ?? string.Empty;
        // The lock covers only this cache read and the final write, so two concurrent misses both
        // project and the last one stored wins.
        lock (CacheGate)
        {
            if (cacheResult &&
                _lastProjection is not null &&
                _lastProjection.ModelWkid == modelWkid &&
                string.Equals(_lastProjection.SourceWkt, sourceWkt, StringComparison.Ordinal) &&
                CoordinatesEqual(_lastProjection.InputCoordinates, coordinates))
            {
                return _lastProjection.Result;
            }
        }

        var coordinatePairs = coordinates
            .Select(point => new ArcGIS.Core.Geometry.Coordinate2D(point.X, point.Y))
            .ToArray();
        var multipoint = ArcGIS.Core.Geometry.MultipointBuilderEx.CreateMultipoint(coordinatePairs, sourceSpatialReference);
        var projected = ArcGIS.Core.Geometry.GeometryEngine.Instance.Project(
            multipoint,
            ArcGIS.Core.Geometry.SpatialReferences.WGS84) as ArcGIS.Core.Geometry.Multipoint;
        var coordinateList = projected?.Copy2DCoordinatesToList();

        // The projection must return exactly one point per input point, or the whole result is
        // null.
        if (coordinateList is null || coordinateList.Count != coordinates.Count)
        {
            return null;
        }

        var renderCoordinates = coordinateList
            .Select(point => new MapDisplayCoordinatePoint(point.X, point.Y))
            .ToArray();
        // Every projected point must lie within -180..180 longitude and -90..90 latitude, or the
        // whole result is rejected.
        if (renderCoordinates.Any(point => !IsRenderCoordinate(point)))
        {
            return null;
        }

        // WKID 3857 gives "WKID 3857", while a reference with no WKID and a blank name gives the
        // generic custom label.
        var sourceDescription = sourceSpatialReference.Wkid > 0
            ? $"WKID {sourceSpatialReference.Wkid}"
            : string.IsNullOrWhiteSpace(sourceSpatialReference.Name)
                ? "custom active-map spatial reference"
                : sourceSpatialReference.Name;
        var result = new MapDisplayCoordinateProjectionResult(
            ArcGIS.Core.Geometry.SpatialReferences.WGS84.Wkid,
            sourceMethod,
            "degree",
            "host-transformed",
            $"ArcGIS GeometryEngine projected model coordinates from {sourceDescription} to WGS84; no GIS feature geometry was used.",
            renderCoordinates);

        if (cacheResult)
        {
            lock (CacheGate)
            {
                // Stores a snapshot array of the input, so later changes to the caller's list do
                // not change the cache key.
                _lastProjection = new ProjectionCacheEntry(
                    modelWkid,
                    sourceWkt,
                    coordinates.ToArray(),
                    result);
            }
        }

        return result;
    }

    private static bool CoordinatesEqual(
        IReadOnlyList<MapDisplayCoordinatePoint> left,
        IReadOnlyList<MapDisplayCoordinatePoint> right)
    {
        if (left.Count != right.Count)
        {
            return false;
        }

        for (var index = 0; index < left.Count; index++)
        {
            // Compares raw bit patterns, so 0.0 and -0.0 differ and no rounding tolerance applies.
            if (BitConverter.DoubleToInt64Bits(left[index].X) != BitConverter.DoubleToInt64Bits(right[index].X) ||
                BitConverter.DoubleToInt64Bits(left[index].Y) != BitConverter.DoubleToInt64Bits(right[index].Y))
            {
                return false;
            }
        }

        return true;
    }

    private static bool IsFinite(MapDisplayCoordinatePoint point) =>
        double.IsFinite(point.X) && double.IsFinite(point.Y);

    private static bool IsRenderCoordinate(MapDisplayCoordinatePoint point) =>
        IsFinite(point) && point.X >= -180 && point.X <= 180 && point.Y >= -90 && point.Y <= 90;

    /// <summary>
    /// The one cached projection, which is replaced whole on each cached miss.
    /// </summary>
    private sealed record ProjectionCacheEntry(
        int ModelWkid,
        string SourceWkt,
        IReadOnlyList<MapDisplayCoordinatePoint> InputCoordinates,
        MapDisplayCoordinateProjectionResult Result);
}
