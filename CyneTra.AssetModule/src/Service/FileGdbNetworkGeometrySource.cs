/*
 * Reads one network layer from a file geodatabase through GDAL/OGR and returns it as a GeoJSON
 * FeatureCollection string in WGS84. ReadGeoJson resolves the layer, probes and opens the source,
 * and builds coordinate transforms in both directions. It can narrow rows by view bounds and a
 * where clause, then reprojects each feature and adds id, length and Consequence properties read
 * through fallback field names. With RequireComplete set, each failure throws
 * InvalidOperationException and the visited row count must match a count taken beforehand. Without
 * it, most failures are written to Debug output and give an empty collection or a skipped feature,
 * and geometries are clipped and simplified for display.
 */
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using OSGeo.OGR;
using OSGeo.OSR;

namespace CyneTra.AssetModule.Service;

public sealed class FileGdbNetworkGeometrySource : INetworkGeometrySource, INetworkGeometrySourceIdentityProvider
{
    /// <summary>
    /// Tried after the request's own id field, in this order; ReadFieldAsString stops at the first
    /// name the feature has, even if that value is blank.
    /// </summary>
    private static readonly string[] AssetIdFieldFallbacks = ["AssetID", "AssetId", "ASSETID", "ID", "Id", "OBJECTID", "ObjectID", "OID"];
    private static readonly string[] LengthFieldFallbacks = ["SHAPE_Length", "Shape_Length", "Shape__Length"];
    private static readonly string[] ConsequenceFieldFallbacks = ["Consequence", "CONSEQUENCE", "consequence"];
    /// <summary>
    /// An empty value means each call looks up the current project's model geodatabase path again,
    /// in ResolveModelGdbPath.
    /// </summary>
    private readonly string _modelGdbPath;

    public FileGdbNetworkGeometrySource(string? modelGdbPath = null)
    {
        // Null becomes empty, which ResolveModelGdbPath treats as "use the current project path".
        _modelGdbPath = modelGdbPath ?? string.Empty;
    }

    /// <summary>
    /// Returns null for a blank layer name; otherwise it builds the identity from the resolved
    /// geodatabase path and feature class name, tagged "filegdb", without probing or opening the
    /// source.
    /// </summary>
    public Task<NetworkGeometrySourceIdentity?> ReadSourceIdentityAsync(NetworkGeometryRequest request, CancellationToken cancellationToken)
    {
        return Task.Run<NetworkGeometrySourceIdentity?>(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(request.LayerName))
            {
                return null;
            }

            FileGdbLayerReference source = FileGdbDataSourceHelper.ResolveLayerSource(request.LayerName, ResolveModelGdbPath());
            return NetworkGeometrySourceIdentityBuilder.TryCreateFileGdb(
                source.ModelGdbPath,
                source.FeatureClassName,
                "filegdb");
        }, cancellationToken);
    }

    public Task<string> ReadGeoJsonAsync(NetworkGeometryRequest request, CancellationToken cancellationToken)
    {
        // GDAL reads are synchronous, so the whole read runs on the thread pool; the token is
        // checked between stages and once per feature.
        return Task.Run(() => ReadGeoJson(request, cancellationToken), cancellationToken);
    }

    /// <summary>
    /// Each guard below follows one pattern: in complete mode it throws, and in viewer mode it logs
    /// and returns EmptyFeatureCollection, so callers always get parseable GeoJSON or an exception.
    /// </summary>
    private string ReadGeoJson(NetworkGeometryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (string.IsNullOrWhiteSpace(request.LayerName))
        {
            if (request.RequireComplete)
                throw new InvalidOperationException($"Network layer '{request.AssetId}' has no source layer name.");
            Debug.WriteLine($"[AquaView Dashboard] FileGDB network skip {request.Label}: missing layer name");
            return EmptyFeatureCollection();
        }

        FileGdbLayerReference source = FileGdbDataSourceHelper.ResolveLayerSource(request.LayerName, ResolveModelGdbPath());
        // Probing before Open lets an unavailable source be reported with its own reason rather
        // than a generic open failure.
        AssetFeatureSourceReadiness sourceReadiness = FileGdbDataSourceHelper.Probe(source.ModelGdbPath);
        if (!sourceReadiness.IsReady)
        {
            if (request.RequireComplete)
                throw new InvalidOperationException($"Network layer '{request.AssetId}' source is unavailable: {sourceReadiness.Reason}");
            Debug.WriteLine($"[AquaView Dashboard] FileGDB network skip {request.Label}: {sourceReadiness.Reason ?? "source is not ready"}");
            return EmptyFeatureCollection();
        }

        using DataSource? dataSource = Open(source.ModelGdbPath);
        // In viewer mode a null data source is not stopped here and goes on to ResolveLayer.
        if (request.RequireComplete && dataSource is null)
            throw new InvalidOperationException($"Network layer '{request.AssetId}' source could not be opened.");
        cancellationToken.ThrowIfCancellationRequested();
        OSGeo.OGR.Layer? layer = FileGdbDataSourceHelper.ResolveLayer(dataSource, source.FeatureClassName);
        if (layer is null)
        {
            if (request.RequireComplete)
                throw new InvalidOperationException($"Network layer '{request.AssetId}' was not found.");
            Debug.WriteLine($"[AquaView Dashboard] FileGDB network layer not found {request.Label}: {request.LayerName}");
            return EmptyFeatureCollection();
        }

        SpatialReference? sourceSpatialReference = layer.GetSpatialRef();
        if (sourceSpatialReference is null)
        {
            if (request.RequireComplete)
                throw new InvalidOperationException($"Network layer '{request.AssetId}' has no readable spatial reference.");
            Debug.WriteLine($"[AquaView Dashboard] FileGDB network skip {request.Label}: layer '{request.LayerName}' has no readable spatial reference.");
            return EmptyFeatureCollection();
        }

        // wgs84ToSource maps the view bounds into layer coordinates for the spatial filter;
        // sourceToWgs84 reprojects each feature for output.
        SpatialReference wgs84 = CreateWgs84SpatialReference();
        using CoordinateTransformation? wgs84ToSource = CreateCoordinateTransform(wgs84, sourceSpatialReference);
        using CoordinateTransformation? sourceToWgs84 = CreateCoordinateTransform(sourceSpatialReference, wgs84);
        if (wgs84ToSource is null || sourceToWgs84 is null)
        {
            if (request.RequireComplete)
                throw new InvalidOperationException($"Network layer '{request.AssetId}' cannot transform to WGS84.");
            Debug.WriteLine($"[AquaView Dashboard] FileGDB network skip {request.Label}: layer '{request.LayerName}' spatial reference cannot be transformed to WGS84.");
            return EmptyFeatureCollection();
        }

        // Only viewer requests smaller than the whole world are filtered by area; a complete
        // export must read every row so the count check after the loop can hold.
        if (!request.RequireComplete && !IsFullWorldRequest(request))
        {
            double minX, minY, maxX, maxY;
            try
            {
                (minX, minY, maxX, maxY) = TransformBounds(
                    request.MinLon,
                    request.MinLat,
                    request.MaxLon,
                    request.MaxLat,
                    wgs84ToSource);
            }
            catch
            {
                Debug.WriteLine($"[AquaView Dashboard] FileGDB network skip {request.Label}: view bounds cannot be transformed to layer '{request.LayerName}' spatial reference.");
                return EmptyFeatureCollection();
            }
            // The filter is a rectangle in layer coordinates, so features that only touch its
            // bounding area still come back and are clipped later by TrimGeometryForViewer.
            layer.SetSpatialFilterRect(minX, minY, maxX, maxY);
        }

        if (!string.IsNullOrWhiteSpace(request.WhereClause))
        {
            try
            {
                // A nonzero OGR error code only matters in complete mode; the exception thrown for
                // it is caught below and rethrown.
                int filterError = layer.SetAttributeFilter(request.WhereClause);
                if (request.RequireComplete && filterError != 0)
                    throw new InvalidOperationException($"Network layer '{request.AssetId}' rejected its attribute filter.");
            }
            catch
            {
                if (request.RequireComplete)
                    throw;
                // In viewer mode both a rejected filter and a thrown one are ignored, and reading
                // continues with no attribute filter applied by this call.
                Debug.WriteLine($"[AquaView Dashboard] FileGDB network ignored invalid where clause for {request.Label}: {request.WhereClause}");
            }
        }

        // GetFeatureCount(1) asks OGR to count even if that needs a full scan; -1 in viewer mode
        // turns off the final row check.
        long expectedFeatureCount = request.RequireComplete ? layer.GetFeatureCount(1) : -1L;
        if (request.RequireComplete && expectedFeatureCount < 0)
            throw new InvalidOperationException($"Network layer '{request.AssetId}' could not establish its complete feature count.");
        // Restarts iteration at the first row, after the filters and the count.
        layer.ResetReading();
        cancellationToken.ThrowIfCancellationRequested();
        using Geometry wgs84Envelope = CreateWgs84EnvelopeGeometry(request);
        var arr = new JArray();
        long visited = 0;
        Feature? feature;
        while ((feature = layer.GetNextFeature()) is not null)
        {
            // Counts every row returned, including the ones skipped below, so the final check
            // compares rows read rather than features emitted.
            visited++;
            cancellationToken.ThrowIfCancellationRequested();
            using (feature)
            {
                Geometry? sourceGeometry = feature.GetGeometryRef();
                // Rows with no geometry are skipped without error, even in complete mode, and
                // still count as visited.
                if (sourceGeometry is null || sourceGeometry.IsEmpty())
                {
                    continue;
                }

                using Geometry projected = sourceGeometry.Clone();
                // The clone is reprojected so the feature's own geometry stays untouched; 0 is
                // OGR's success code.
                int projectionError = projected.Transform(sourceToWgs84);
                if (projectionError != 0)
                {
                    if (request.RequireComplete)
                        throw new InvalidOperationException($"Network feature in '{request.AssetId}' failed WGS84 projection.");
                    continue;
                }

                using Geometry? bounded = request.RequireComplete ? projected.Clone() : TrimGeometryForViewer(projected, wgs84Envelope, request.Zoom);
                if (bounded is null || bounded.IsEmpty())
                {
                    if (request.RequireComplete)
                        throw new InvalidOperationException($"Network feature projection in '{request.AssetId}' returned empty geometry.");
                    continue;
                }

                // Passing null uses OGR's default JSON export options.
                string geoJson = bounded.ExportToJson(null);
                if (string.IsNullOrWhiteSpace(geoJson))
                {
                    if (request.RequireComplete)
                        throw new InvalidOperationException($"Network feature in '{request.AssetId}' could not produce GeoJSON.");
                    continue;
                }

                var geometry = JObject.Parse(geoJson);
                if (request.RequireComplete && !IsSupportedExportGeometry(geometry))
                    throw new InvalidOperationException($"Network feature in '{request.AssetId}' has unsupported export geometry.");
                if (geometry is null)
                {
                    continue;
                }

                // assetType carries the request's AssetId; length and Consequence are null when no
                // candidate field holds a number.
                arr.Add(new JObject
                {
                    ["type"] = "Feature",
                    ["geometry"] = geometry,
                    ["properties"] = new JObject
                    {
                        ["assetType"] = request.AssetId,
                        ["label"] = request.Label,
                        ["assetId"] = ReadFieldAsString(feature, request.IdField, AssetIdFieldFallbacks, request.RequireComplete),
                        ["length"] = ReadFieldAsDouble(feature, request.LengthField, LengthFieldFallbacks, request.RequireComplete),
                        ["Consequence"] = ReadFieldAsDouble(feature, "Consequence", ConsequenceFieldFallbacks, request.RequireComplete)
                    }
                });
            }
        }
        cancellationToken.ThrowIfCancellationRequested();
        // Example: GetFeatureCount gave 120 but the loop read 119 rows, so the export throws
        // instead of returning partial data.
        if (request.RequireComplete && visited != expectedFeatureCount)
            throw new InvalidOperationException($"Network layer '{request.AssetId}' changed or returned incomplete rows during export.");

        var fc = new JObject
        {
            ["type"] = "FeatureCollection",
            ["features"] = arr
        };
        // Compact, unindented JSON.
        return fc.ToString(Newtonsoft.Json.Formatting.None);
    }

    private static bool IsSupportedExportGeometry(JObject geometry)
    {
        // Used only in complete mode; any other type, such as GeometryCollection, makes the export
        // throw.
        return (string?)geometry["type"] is "Point" or "MultiPoint" or "LineString" or "MultiLineString" or "Polygon" or "MultiPolygon";
    }

    /// <summary>
    /// A path passed to the constructor wins; otherwise it is looked up again on every call.
    /// </summary>
    private string ResolveModelGdbPath()
    {
        return string.IsNullOrWhiteSpace(_modelGdbPath)
            ? FileGdbDataSourceHelper.ResolveCurrentProjectModelGdbPath()
            : _modelGdbPath;
    }

    private static DataSource? Open(string modelGdbPath)
    {
        return FileGdbDataSourceHelper.Open(modelGdbPath);
    }

    /// <summary>
    /// The ring is closed by repeating its first corner; x is longitude and y is latitude, matching
    /// the traditional GIS axis order set on WGS84.
    /// </summary>
    private static Geometry CreateWgs84EnvelopeGeometry(NetworkGeometryRequest request)
    {
        var ring = new Geometry(wkbGeometryType.wkbLinearRing);
        ring.AddPoint_2D(request.MinLon, request.MinLat);
        ring.AddPoint_2D(request.MaxLon, request.MinLat);
        ring.AddPoint_2D(request.MaxLon, request.MaxLat);
        ring.AddPoint_2D(request.MinLon, request.MaxLat);
        ring.AddPoint_2D(request.MinLon, request.MinLat);

        var polygon = new Geometry(wkbGeometryType.wkbPolygon);
        polygon.AddGeometryDirectly(ring);
        return polygon;
    }

    /// <summary>
    /// Clips line and polygon geometries to the view envelope, then simplifies them with a
    /// zoom-based tolerance; points pass through unchanged. Works on a clone, so the caller still
    /// owns and disposes the input. Returns null when nothing is left, and the caller then skips
    /// the feature.
    /// </summary>
    private static Geometry? TrimGeometryForViewer(
        Geometry geometry,
        Geometry wgs84Envelope,
        double zoom)
    {
        Geometry? result = geometry.Clone();
        if (result is null)
        {
            return null;
        }

        try
        {
            if (CanClipOrSimplify(result))
            {
                // If Intersection throws, result is still the undisposed unclipped clone.
                Geometry? clipped = result.Intersection(wgs84Envelope);
                result.Dispose();
                result = clipped;
            }
        }
        catch
        {
            // Keep the source geometry when a viewer-envelope intersection fails.
        }

        // A null or empty intersection means the feature lies outside the view.
        if (result is null || result.IsEmpty())
        {
            result?.Dispose();
            return null;
        }

        // Tolerance is in degrees, because geometries are already in WGS84 here.
        double tolerance = GetViewerSimplificationTolerance(zoom);
        if (tolerance <= 0 || !CanClipOrSimplify(result))
        {
            return result;
        }

        try
        {
            // An empty simplified result is thrown away so a small feature is not lost at low
            // zoom.
            Geometry? simplified = result.SimplifyPreserveTopology(tolerance);
            if (simplified is not null && !simplified.IsEmpty())
            {
                result.Dispose();
                return simplified;
            }

            simplified?.Dispose();
        }
        catch
        {
            // If simplification fails, keep the clipped geometry rather than dropping the feature.
        }

        return result;
    }

    /// <summary>
    /// Matches LINESTRING, MULTILINESTRING, POLYGON and MULTIPOLYGON by substring; point types fail
    /// and are never clipped or simplified.
    /// </summary>
    private static bool CanClipOrSimplify(Geometry geometry)
    {
        string name = geometry.GetGeometryName() ?? string.Empty;
        return name.IndexOf("LINESTRING", StringComparison.OrdinalIgnoreCase) >= 0 ||
               name.IndexOf("POLYGON", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Higher zoom gives a finer tolerance. Example: zoom 16 fails the 17 check and passes 15, so
    /// 0.00002 degrees; zoom 10 falls through to 0.0002.
    /// </summary>
    private static double GetViewerSimplificationTolerance(double zoom)
    {
        if (zoom >= 17d)
        {
            return 0.000005;
        }

        if (zoom >= 15d)
        {
            return 0.00002;
        }

        if (zoom >= 13d)
        {
            return 0.00008;
        }

        return 0.0002;
    }

    private static SpatialReference CreateWgs84SpatialReference()
    {
        var spatialReference = new SpatialReference(string.Empty);
        spatialReference.ImportFromEPSG(4326);
        // Traditional GIS order keeps x as longitude and y as latitude, so request bounds can be
        // passed as (lon, lat).
        spatialReference.SetAxisMappingStrategy(AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
        return spatialReference;
    }

    private static CoordinateTransformation? CreateCoordinateTransform(SpatialReference? source, SpatialReference? target)
    {
        if (source is null || target is null)
        {
            return null;
        }

        try
        {
            // The strategy is set on the passed objects themselves, including the layer's spatial
            // reference.
            source.SetAxisMappingStrategy(AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
            target.SetAxisMappingStrategy(AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);

            return new CoordinateTransformation(source, target, new CoordinateTransformationOptions());
        }
        catch
        {
            // Any constructor failure gives null, which ReadGeoJson treats as "cannot transform to
            // WGS84".
            return null;
        }
    }

    /// <summary>
    /// Transforms the four corners and returns their min and max, giving an axis-aligned rectangle
    /// in the target coordinates even when the projection rotates or bends the edges.
    /// </summary>
    private static (double MinX, double MinY, double MaxX, double MaxY) TransformBounds(
        double minX,
        double minY,
        double maxX,
        double maxY,
        CoordinateTransformation transform)
    {
        if (transform is null)
            return (minX, minY, maxX, maxY);
        (double x, double y)[] corners =
        [
            TransformPoint(transform, minX, minY),
            TransformPoint(transform, minX, maxY),
            TransformPoint(transform, maxX, minY),
            TransformPoint(transform, maxX, maxY),
        ];
        return (corners.Min(point => point.x), corners.Min(point => point.y), corners.Max(point => point.x), corners.Max(point => point.y));
    }

    private static (double x, double y) TransformPoint(CoordinateTransformation transform, double x, double y)
    {
        // Holds x, y, z and m; the transformed values are written back into this array.
        double[] point = [x, y, 0d, 0d];
        // A failed corner throws. ReadGeoJson logs it and returns an empty collection.
        int error = transform.TransformPointWithErrorCode(point, x, y, 0d, 0d);
        if (error != 0)
            throw new InvalidOperationException("Standalone network geometry filter transform failed.");
        return (point[0], point[1]);
    }

    /// <summary>
    /// Returns the first candidate field the feature has, as a string, even when that value is
    /// empty; empty string when none exists. In viewer mode an exception on one candidate moves on
    /// to the next.
    /// </summary>
    private static string ReadFieldAsString(
        OSGeo.OGR.Feature feature,
        string fieldName,
        IReadOnlyList<string> fallbackFields,
        bool requireComplete = false)
    {
        foreach (string candidate in EnumerateFieldCandidates(fieldName, fallbackFields))
        {
            try
            {
                int index = feature.GetFieldIndex(candidate);
                if (index >= 0)
                {
                    string value = feature.GetFieldAsString(index);
                    return value ?? string.Empty;
                }
            }
            catch
            {
                if (requireComplete) throw;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Unlike ReadFieldAsString, a field that exists but does not parse moves on to the next
    /// candidate. Invariant culture: "12.5" gives 12.5, "12,5" and "abc" fail; null when nothing
    /// parses.
    /// </summary>
    private static double? ReadFieldAsDouble(
        OSGeo.OGR.Feature feature,
        string fieldName,
        IReadOnlyList<string> fallbackFields,
        bool requireComplete = false)
    {
        foreach (string candidate in EnumerateFieldCandidates(fieldName, fallbackFields))
        {
            try
            {
                int index = feature.GetFieldIndex(candidate);
                if (index < 0)
                {
                    continue;
                }

                string raw = feature.GetFieldAsString(index);
                if (double.TryParse(raw, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value))
                {
                    return value;
                }
            }
            catch
            {
                if (requireComplete) throw;
            }
        }

        return null;
    }

    /// <summary>
    /// The 0.001 slack lets bounds of -180, -85, 180, 85 count as the whole world, so no spatial
    /// filter is set.
    /// </summary>
    private static bool IsFullWorldRequest(NetworkGeometryRequest request)
    {
        return request.MinLon <= -179.999 &&
               request.MinLat <= -84.999 &&
               request.MaxLon >= 179.999 &&
               request.MaxLat >= 84.999;
    }

    /// <summary>
    /// Yields the requested name first when it isn't blank, then each non-blank fallback that
    /// differs from it ignoring case.
    /// </summary>
    private static IEnumerable<string> EnumerateFieldCandidates(string fieldName, IReadOnlyList<string> fallbackFields)
    {
        if (!string.IsNullOrWhiteSpace(fieldName))
        {
            yield return fieldName;
        }

        foreach (string fallback in fallbackFields)
        {
            if (!string.IsNullOrWhiteSpace(fallback) &&
                !string.Equals(fallback, fieldName, StringComparison.OrdinalIgnoreCase))
            {
                yield return fallback;
            }
        }
    }

    /// <summary>
    /// Same shape as the normal result with no features, so consumers parse both alike.
    /// </summary>
    private static string EmptyFeatureCollection()
    {
        return "{\"type\":\"FeatureCollection\",\"features\":[]}";
    }
}
