/*
 * Reads wall lines from a file geodatabase feature class through GDAL/OGR and groups them by 2D
 * area. For each area it keeps only the features whose ID field matches that area's configured
 * wall IDs, reprojects them to WGS84 and clips them to the area's boundary polygon, which is
 * itself projected through the DataLoader. The lenient entry point skips bad walls and turns setup
 * failures into an empty "unavailable" payload. The strict entry point throws
 * InvalidOperationException on any missing, malformed or incomplete input. Line coordinates are
 * taken from a GeoJSON export of each clipped geometry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule.Infrastructure;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Newtonsoft.Json.Linq;
using OSGeo.OGR;
using OSGeo.OSR;

namespace CyneTra.ModelModule;

public sealed class FileGdbAquaViewWallGeometrySource : IAquaViewWallGeometrySource
{
    /// <summary>
    /// Strict variant: every validation failure throws, and the token is checked between areas and
    /// between features.
    /// </summary>
    public AquaViewWallSourceGeometryPayload ReadCompleteWallSourceGeometry(
        TwoDModelInfo modelInfo,
        DataLoader loader,
        CancellationToken cancellationToken = default)
    {
        return ReadWallSourceGeometry(modelInfo, loader, true, cancellationToken);
    }

    /// <summary>
    /// Lenient variant with no cancellation; setup failures return the unavailable payload instead
    /// of throwing.
    /// </summary>
    public AquaViewWallSourceGeometryPayload ReadWallSourceGeometry(TwoDModelInfo modelInfo, DataLoader loader)
    {
        return ReadWallSourceGeometry(modelInfo, loader, false, CancellationToken.None);
    }

    private AquaViewWallSourceGeometryPayload ReadWallSourceGeometry(
        TwoDModelInfo modelInfo,
        DataLoader loader,
        bool requireComplete,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var wallLayer = modelInfo.WallLayer;
        // All configuration checks run before GDAL is touched; the path must split into an
        // existing .gdb directory and a non-blank feature class name.
        if (wallLayer is null ||
            string.IsNullOrWhiteSpace(wallLayer.Path) ||
            string.IsNullOrWhiteSpace(wallLayer.IDField) ||
            !TryParseFeatureClassPath(wallLayer.Path, out var gdbPath, out var featureClassName))
        {
            if (requireComplete)
            {
                throw new InvalidOperationException("Configured wall source is unavailable or invalid.");
            }

            return UnavailablePayload();
        }

        try
        {
            // Runs before any Ogr call in this method.
            GdalRuntime.EnsureConfigured();

            // Opened read-only (update flag 0); the data source must outlive the layer, its
            // definition and its spatial reference, which the declaration order of the using
            // statements guarantees.
            using var dataSource = Ogr.Open(gdbPath, 0);
            if (dataSource is null)
            {
                if (requireComplete)
                {
                    throw new InvalidOperationException("Wall data source could not be opened.");
                }

                return UnavailablePayload();
            }

            // If the full name fails, the last path segment is tried, so "Set\Walls" is retried as
            // "Walls".
            using var layer = dataSource.GetLayerByName(featureClassName)
                              ?? dataSource.GetLayerByName(Path.GetFileName(featureClassName));
            if (layer is null)
            {
                if (requireComplete)
                {
                    throw new InvalidOperationException("Configured wall layer was not found.");
                }

                return UnavailablePayload();
            }

            using var featureDefinition = layer.GetLayerDefn();
            var idFieldIndex = featureDefinition.GetFieldIndex(wallLayer.IDField);
            if (idFieldIndex < 0)
            {
                if (requireComplete)
                {
                    throw new InvalidOperationException("Configured wall ID field was not found.");
                }

                return UnavailablePayload();
            }

            using var sourceSpatialReference = layer.GetSpatialRef();
            using var targetSpatialReference = CreateWgs84SpatialReference();
            using var coordinateTransform = CreateCoordinateTransform(sourceSpatialReference, targetSpatialReference);
            // CreateCoordinateTransform returns null instead of throwing, so a missing source
            // reference and a failed transform both end here.
            if (sourceSpatialReference is null || coordinateTransform is null)
            {
                if (requireComplete)
                {
                    throw new InvalidOperationException("Wall source cannot be projected to WGS84.");
                }

                return UnavailablePayload();
            }

            var wallSourceAreas = new List<AquaViewWallSourceAreaGeometry>();
            // The area index stored in the payload is the position in TwoDAreas, so skipped areas
            // leave gaps rather than shifting later indexes.
            var twoDAreas = modelInfo.TwoDAreas ?? new List<TwoDAreaInfo>();
            for (var areaIndex = 0; areaIndex < twoDAreas.Count; areaIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var areaInfo = twoDAreas[areaIndex];

                // Null walls and blank IDs are dropped, and duplicates differing only in case
                // collapse into one entry.
                var areaWallIds = areaInfo?.WallLines?
                    .Select(wall => wall?.ID)
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .Select(id => id!)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase) ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Areas without wall IDs are skipped before any polygon is built, even in strict
                // mode.
                if (areaWallIds.Count == 0)
                {
                    continue;
                }

                // In lenient mode this can be null, and ReadAreaWalls then keeps the walls
                // unclipped.
                using var areaPolygon = BuildWgs84AreaPolygon(areaInfo!, loader, requireComplete);
                // Each area triggers a full scan of the layer.
                var wallLines = ReadAreaWalls(
                    layer,
                    idFieldIndex,
                    areaWallIds,
                    coordinateTransform,
                    areaPolygon,
                    requireComplete,
                    cancellationToken);
                // Areas whose walls all clip away are left out of the payload.
                if (wallLines.Count == 0)
                {
                    continue;
                }

                wallSourceAreas.Add(new AquaViewWallSourceAreaGeometry(areaIndex, wallLines));
            }

            cancellationToken.ThrowIfCancellationRequested();
            return new AquaViewWallSourceGeometryPayload(
                wallSourceAreas,
                "wgs84",
                "available");
        }
        catch
        {
            // Strict mode rethrows the exception unchanged; lenient mode swallows any exception,
            // including GDAL or JSON errors, and falls through to the unavailable payload.
            if (requireComplete)
            {
                throw;
            }
        }

        return UnavailablePayload();
    }

    /// <summary>
    /// Scans every feature in the layer, keeps those whose ID is in wallIds, then transforms,
    /// validates, clips and converts each match into coordinate parts.
    /// </summary>
    private static IReadOnlyList<AquaViewWallSourceLineGeometry> ReadAreaWalls(
        Layer layer,
        int idFieldIndex,
        ISet<string> wallIds,
        CoordinateTransformation toWgs84,
        Geometry? areaPolygon,
        bool requireComplete,
        CancellationToken cancellationToken)
    {
        var wallLines = new List<AquaViewWallSourceLineGeometry>();
        // Force-computes the count (flag 1) only in strict mode, where it is later compared with
        // the rows actually read; -1 marks it as unused.
        var totalRows = requireComplete ? layer.GetFeatureCount(1) : -1;
        if (requireComplete && totalRows < 0)
        {
            throw new InvalidOperationException("Wall source row count unavailable.");
        }

        var processedRows = 0L;
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Required because the same layer object is scanned once per area; without it the next
        // area's loop would start at the end and read nothing.
        layer.ResetReading();

        Feature? feature;
        while ((feature = layer.GetNextFeature()) is not null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            processedRows++;
            using (feature)
            {
                // IDs are compared as text, so a numeric field value of 42 must be configured as
                // "42".
                var id = feature.GetFieldAsString(idFieldIndex) ?? string.Empty;
                if (!wallIds.Contains(id))
                {
                    continue;
                }

                // Recorded before any validation, but in strict mode a later failure throws
                // anyway, so only fully checked walls lead to a successful return.
                seenIds.Add(id);
                var geometry = feature.GetGeometryRef();
                if (geometry is null || geometry.IsEmpty())
                {
                    if (requireComplete)
                    {
                        throw new InvalidOperationException($"Wall '{id}' has no source geometry.");
                    }

                    continue;
                }

                // Lenient mode skips this type check, and ReadLineParts later ignores non-line
                // content.
                if (requireComplete && geometry.GetGeometryName() is not "LINESTRING" and not "MULTILINESTRING")
                {
                    throw new InvalidOperationException($"Wall '{id}' has unsupported source geometry.");
                }

                // Cloned because GetGeometryRef returns geometry owned by the feature;
                // transforming it in place would alter the feature's copy.
                using var transformed = geometry.Clone();
                // Transform returns 0 on success.
                if (transformed is null || transformed.Transform(toWgs84) != 0)
                {
                    if (requireComplete)
                    {
                        throw new InvalidOperationException($"Wall '{id}' projection failed.");
                    }

                    continue;
                }

                // Checked before clipping, so a malformed wall that lies wholly outside the area
                // still fails strict mode instead of being silently dropped as empty.
                if (requireComplete && ReadLineParts(transformed, requireComplete).Count == 0)
                {
                    throw new InvalidOperationException($"Wall '{id}' has no valid line geometry.");
                }

                // A null result gives no parts, so the wall is skipped.
                using var clipped = ClipGeometry(transformed, areaPolygon, requireComplete);
                var parts = ReadLineParts(clipped, requireComplete);
                if (parts.Count == 0)
                {
                    continue;
                }

                wallLines.Add(new AquaViewWallSourceLineGeometry(
                    id,
                    parts));
            }
        }

        cancellationToken.ThrowIfCancellationRequested();
        // Fails if the scan stopped early or if any configured ID never appeared in the layer.
        if (requireComplete &&
            (processedRows != totalRows || wallIds.Any(id => !seenIds.Contains(id))))
        {
            throw new InvalidOperationException(
                "Wall source returned incomplete rows or missing configured wall IDs.");
        }

        return wallLines;
    }

    /// <summary>
    /// Always returns a new geometry owned by the caller; with no polygon it clones the input so
    /// that the caller's using does not dispose the transformed geometry a second time.
    /// </summary>
    private static Geometry? ClipGeometry(Geometry geometry, Geometry? areaPolygon, bool requireComplete)
    {
        if (areaPolygon is null)
        {
            return geometry.Clone();
        }

        try
        {
            // Intersecting a line with a polygon can produce a LineString, a MultiLineString,
            // Points where the line only touches the boundary, or a GeometryCollection, which is
            // why AppendLineParts handles all of these.
            var clipped = geometry.Intersection(areaPolygon);
            if (requireComplete && clipped is null)
            {
                throw new InvalidOperationException("Wall clipping failed.");
            }

            return clipped;
        }
        catch
        {
            if (requireComplete)
            {
                throw;
            }

            return null;
        }
    }

    private static IReadOnlyList<IReadOnlyList<AquaViewWallSourceCoordinate>> ReadLineParts(
        Geometry? geometry,
        bool requireComplete = false)
    {
        if (geometry is null || geometry.IsEmpty())
        {
            return Array.Empty<IReadOnlyList<AquaViewWallSourceCoordinate>>();
        }

        // GeoJSON export lets the parts be read by walking JSON rather than OGR sub-geometries.
        var json = geometry.ExportToJson(null);
        if (string.IsNullOrWhiteSpace(json))
        {
            if (requireComplete)
            {
                throw new InvalidOperationException("Wall geometry could not produce GeoJSON.");
            }

            return Array.Empty<IReadOnlyList<AquaViewWallSourceCoordinate>>();
        }

        var parts = new List<IReadOnlyList<AquaViewWallSourceCoordinate>>();
        AppendLineParts(JObject.Parse(json), parts, requireComplete);
        return parts;
    }

    private static void AppendLineParts(
        JObject geometry,
        ICollection<IReadOnlyList<AquaViewWallSourceCoordinate>> parts,
        bool requireComplete)
    {
        // Recurses through GeometryCollection children, adding one part per LineString and one
        // part per member of a MultiLineString.
        var type = (string?)geometry["type"] ?? string.Empty;
        if (string.Equals(type, "LineString", StringComparison.OrdinalIgnoreCase))
        {
            AddCoordinatePart(geometry["coordinates"] as JArray, parts, requireComplete);
            return;
        }

        if (string.Equals(type, "MultiLineString", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var line in geometry["coordinates"] as JArray ?? new JArray())
            {
                AddCoordinatePart(line as JArray, parts, requireComplete);
            }

            return;
        }

        if (string.Equals(type, "GeometryCollection", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var child in geometry["geometries"] as JArray ?? new JArray())
            {
                if (child is JObject childObject)
                {
                    AppendLineParts(childObject, parts, requireComplete);
                }
            }

            return;
        }

        // Points and MultiPoints, typically touch points left by clipping, are always ignored; any
        // other type, such as a Polygon, fails strict mode.
        if (requireComplete && type is not "Point" and not "MultiPoint")
        {
            throw new InvalidOperationException("Wall geometry contains an unsupported geometry type.");
        }
    }

    private static void AddCoordinatePart(
        JArray? coordinates,
        ICollection<IReadOnlyList<AquaViewWallSourceCoordinate>> parts,
        bool requireComplete)
    {
        if (coordinates is null)
        {
            if (requireComplete)
            {
                throw new InvalidOperationException("Wall line has no coordinates.");
            }

            return;
        }

        // Strict mode needs at least two positions, each a finite pair within ±180 longitude and
        // ±90 latitude (X is longitude under traditional GIS axis order).
        if (requireComplete && (coordinates.Count < 2 || coordinates.Any(point =>
                point is not JArray valuePoint ||
                valuePoint.Count < 2 ||
                !double.IsFinite(valuePoint[0]!.Value<double>()) ||
                !double.IsFinite(valuePoint[1]!.Value<double>()) ||
                Math.Abs(valuePoint[0]!.Value<double>()) > 180 ||
                Math.Abs(valuePoint[1]!.Value<double>()) > 90)))
        {
            throw new InvalidOperationException("Wall line contains invalid WGS84 coordinates.");
        }

        // Lenient filtering: positions that are not arrays, have fewer than two values or are not
        // finite are dropped, and the range is not checked. For example, [[1,2],[NaN,3]] keeps one
        // point and the part is discarded.
        var values = coordinates
            .OfType<JArray>()
            .Where(point => point.Count >= 2)
            .Select(point => new AquaViewWallSourceCoordinate(point[0]!.Value<double>(), point[1]!.Value<double>()))
            .Where(point => double.IsFinite(point.X) && double.IsFinite(point.Y))
            .ToArray();
        if (values.Length >= 2)
        {
            parts.Add(values);
        }
    }

    /// <summary>
    /// Projects the area outline point by point into a closed WGS84 polygon for clipping; returns
    /// null in lenient mode when there are fewer than three usable points.
    /// </summary>
    private static Geometry? BuildWgs84AreaPolygon(TwoDAreaInfo areaInfo, DataLoader loader, bool requireComplete)
    {
        var points = areaInfo?.Points;
        if (points is null || points.Count < 3)
        {
            if (requireComplete)
            {
                throw new InvalidOperationException("Wall area has no valid clipping polygon.");
            }

            return null;
        }

        var coordinates = new List<(double X, double Y)>();
        if (requireComplete && points.Any(point => point is null))
        {
            throw new InvalidOperationException("Wall area contains missing coordinates.");
        }

        foreach (var point in points.Where(point => point is not null))
        {
            try
            {
                // The projection is done by the loader, not by GDAL.
                var projected = loader.ProjectCoordinateToLngLat(point.X, point.Y);
                // In lenient mode an invalid result silently drops just that point.
                if (projected.Length >= 2 &&
                    double.IsFinite(projected[0]) &&
                    double.IsFinite(projected[1]) &&
                    (!requireComplete || Math.Abs(projected[0]) <= 180 && Math.Abs(projected[1]) <= 90))
                {
                    coordinates.Add((projected[0]!, projected[1]!));
                }
                else if (requireComplete)
                {
                    throw new InvalidOperationException("Wall area projection returned invalid coordinates.");
                }
            }
            catch
            {
                // In lenient mode one throwing point abandons the whole polygon, so the area's
                // walls go unclipped.
                if (requireComplete)
                {
                    throw;
                }

                return null;
            }
        }

        if (coordinates.Count < 3)
        {
            if (requireComplete)
            {
                throw new InvalidOperationException("Wall area projection returned incomplete coordinates.");
            }

            return null;
        }

        // The ring is closed by repeating the first point: A, B, C becomes A, B, C, A.
        var ring = new Geometry(wkbGeometryType.wkbLinearRing);
        foreach (var coordinate in coordinates)
        {
            ring.AddPoint_2D(coordinate.X, coordinate.Y);
        }

        ring.AddPoint_2D(coordinates[0].X, coordinates[0].Y);

        var polygon = new Geometry(wkbGeometryType.wkbPolygon);
        // The polygon takes ownership of the ring, so the ring must not be disposed separately.
        polygon.AddGeometryDirectly(ring);
        return polygon;
    }

    private static SpatialReference CreateWgs84SpatialReference()
    {
        var spatialReference = new SpatialReference(string.Empty);
        spatialReference.ImportFromEPSG(4326);
        // Without traditional GIS order, EPSG:4326 in GDAL 3 puts latitude first and X/Y would be
        // swapped.
        spatialReference.SetAxisMappingStrategy(AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
        return spatialReference;
    }

    /// <summary>
    /// Returns null on any failure; callers must null-check despite the non-nullable return type.
    /// </summary>
    private static CoordinateTransformation CreateCoordinateTransform(
        SpatialReference? source,
        SpatialReference? target)
    {
        if (source is null || target is null)
        {
            return null!;
        }

        try
        {
            // This mutates the axis mapping on the reference objects passed in, including the
            // layer's own spatial reference.
            source.SetAxisMappingStrategy(AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
            target.SetAxisMappingStrategy(AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
            return new CoordinateTransformation(
                source,
                target,
                new CoordinateTransformationOptions());
        }
        catch
        {
            return null!;
        }
    }

    /// <summary>
    /// Splits at the first ".gdb", ignoring case: "C:\data\Model.gdb\Walls" gives
    /// "C:\data\Model.gdb" and "Walls". Surrounding whitespace and quotes are trimmed first.
    /// </summary>
    private static bool TryParseFeatureClassPath(
        string configuredPath,
        out string geodatabasePath,
        out string featureClassName)
    {
        geodatabasePath = string.Empty;
        featureClassName = string.Empty;

        string fullPath;
        try
        {
            fullPath = Path.GetFullPath(configuredPath.Trim().Trim('"'));
        }
        catch
        {
            return false;
        }

        var gdbIndex = fullPath.IndexOf(".gdb", StringComparison.OrdinalIgnoreCase);
        if (gdbIndex < 0)
        {
            return false;
        }

        gdbIndex += ".gdb".Length;
        geodatabasePath = fullPath[..gdbIndex];
        featureClassName = fullPath[gdbIndex..].Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return Directory.Exists(geodatabasePath) && !string.IsNullOrWhiteSpace(featureClassName);
    }

    /// <summary>
    /// Empty area list with an "unavailable" status; the CRS label stays "wgs84".
    /// </summary>
    private static AquaViewWallSourceGeometryPayload UnavailablePayload()
    {
        return new AquaViewWallSourceGeometryPayload(
            Array.Empty<AquaViewWallSourceAreaGeometry>(),
            "wgs84",
            "unavailable");
    }
}
