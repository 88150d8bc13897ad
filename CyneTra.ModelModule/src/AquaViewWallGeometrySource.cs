/*
 * Reads wall polylines for each configured 2D area from an ArcGIS feature class, clips them to the
 * area outline, projects them to WGS84 and packs them as a payload for the AquaView host viewer.
 * The feature class comes either from a named layer in the active map or from a file geodatabase
 * path. Callers go through the interface or the static reader, which checks the wall configuration
 * and then moves all geodatabase and geometry work onto the ArcGIS queued thread. A
 * requireComplete flag switches between a lenient mode and a strict mode. In lenient mode, bad
 * rows are skipped and failures return an "unavailable" payload. In strict mode, any gap or
 * invalid value throws.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule;

/// <summary>
/// Adapter seam that lets callers obtain wall geometry from a DataLoader, which supplies the map
/// spatial reference used for clipping.
/// </summary>
public interface IAquaViewWallGeometrySource
{
    /// <summary>
    /// Lenient read: problems are skipped, and total failure yields an empty payload with status
    /// "unavailable" rather than an exception.
    /// </summary>
    AquaViewWallSourceGeometryPayload ReadWallSourceGeometry(
        TwoDModelInfo modelInfo,
        DataLoader loader);

    /// <summary>
    /// A strict read: incomplete or invalid wall data throws instead of being skipped.
    /// </summary>
    AquaViewWallSourceGeometryPayload ReadCompleteWallSourceGeometry(
        TwoDModelInfo modelInfo,
        DataLoader loader,
        System.Threading.CancellationToken cancellationToken = default);
}

/// <summary>
/// Both methods pass the loader's map spatial reference to the static reader and differ only in the
/// requireComplete flag.
/// </summary>
public sealed class ArcGisAquaViewWallGeometrySource : IAquaViewWallGeometrySource
{
    public AquaViewWallSourceGeometryPayload ReadCompleteWallSourceGeometry(
        TwoDModelInfo modelInfo,
        DataLoader loader,
        System.Threading.CancellationToken cancellationToken = default)
        => AquaViewWallGeometryReader.ReadWallSourceGeometry(
            modelInfo,
            loader.GetMapSpatialReference(),
            requireComplete: true,
            cancellationToken: cancellationToken);

    public AquaViewWallSourceGeometryPayload ReadWallSourceGeometry(
        TwoDModelInfo modelInfo,
        DataLoader loader)
        => AquaViewWallGeometryReader.ReadWallSourceGeometry(
            modelInfo,
            loader.GetMapSpatialReference());
}

public static class AquaViewWallGeometryReader
{
    /// <summary>
    /// Entry point; the configuration check here runs on the caller's thread so that a missing wall
    /// layer, ID field or source location is rejected before any queued work is scheduled.
    /// </summary>
    public static AquaViewWallSourceGeometryPayload ReadWallSourceGeometry(
        TwoDModelInfo modelInfo,
        SpatialReference? modelSpatialReference = null,
        bool requireComplete = false,
        System.Threading.CancellationToken cancellationToken = default)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var wallLayer = modelInfo.WallLayer;
            // A usable source needs an ID field plus at least one of a map layer name or a
            // geodatabase path; either one is enough, because OpenWallFeatureSource tries the
            // layer first.
            if (wallLayer is null || string.IsNullOrWhiteSpace(wallLayer.IDField) ||
                (string.IsNullOrWhiteSpace(wallLayer.Layer) && string.IsNullOrWhiteSpace(wallLayer.Path)))
            {
                if (requireComplete) throw new InvalidOperationException("Configured wall source is unavailable or invalid.");
                return UnavailablePayload();
            }

            // The ArcGIS data and geometry calls must run on the queued thread, so the caller
            // blocks until it finishes; GetAwaiter().GetResult() rethrows the original exception
            // rather than an AggregateException.
            return QueuedTask.Run(() => ReadWallSourceGeometryQueued(
                modelInfo,
                modelSpatialReference,
                requireComplete,
                cancellationToken)).GetAwaiter().GetResult();
        }
        catch
        {
            if (requireComplete) throw;
            return UnavailablePayload();
        }
    }

    /// <summary>
    /// Runs on the queued thread: it opens the source, resolves the ID field, then issues one query
    /// per area. The feature source is disposed when the method returns.
    /// </summary>
    private static AquaViewWallSourceGeometryPayload ReadWallSourceGeometryQueued(
        TwoDModelInfo modelInfo,
        SpatialReference? modelSpatialReference,
        bool requireComplete,
        System.Threading.CancellationToken cancellationToken)
    {
        var areas = new List<AquaViewWallSourceAreaGeometry>();
        cancellationToken.ThrowIfCancellationRequested();
        var wallLayer = modelInfo.WallLayer;
        if (wallLayer is null)
        {
            if (requireComplete) throw new InvalidOperationException("Wall layer is unavailable.");
            return UnavailablePayload();
        }

        using var featureSource = OpenWallFeatureSource(wallLayer);
        if (featureSource?.FeatureClass is not FeatureClass featureClass)
        {
            if (requireComplete) throw new InvalidOperationException("Wall feature source could not be opened.");
            return UnavailablePayload();
        }

        using var featureClassDefinition = featureClass.GetDefinition();
        // FindField returns a negative index when the configured field does not exist in the
        // feature class.
        var idFieldIndex = featureClassDefinition.FindField(wallLayer.IDField);
        if (idFieldIndex < 0)
        {
            if (requireComplete) throw new InvalidOperationException("Wall ID field was not found.");
            return UnavailablePayload();
        }

        // The field name is taken from the definition rather than the configuration, so the where
        // clause uses the stored spelling of the field.
        var configuredIdFieldName = featureClassDefinition.GetFields()[idFieldIndex].Name;
        var areaInfos = modelInfo.TwoDAreas ?? new List<TwoDAreaInfo>();
        for (var areaIndex = 0; areaIndex < areaInfos.Count; areaIndex++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var areaInfo = areaInfos[areaIndex];
            // Blank IDs are dropped and duplicates collapse case-insensitively; for example, "W1",
            // "w1" and " " give one ID, "W1". A null area or null wall list yields no IDs.
            var wallIds = areaInfo?.WallLines?
                .Select(static wall => wall?.ID)
                .Where(static id => !string.IsNullOrWhiteSpace(id))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray() ?? Array.Empty<string>();
            var whereClause = BuildWallIdWhereClause(configuredIdFieldName, wallIds);
            // An area with no usable wall IDs gets an empty where clause and is skipped without
            // being queried.
            if (string.IsNullOrWhiteSpace(whereClause)) continue;

            var lines = ReadAreaWallLines(
                featureClass,
                idFieldIndex,
                whereClause,
                areaInfo!,
                modelSpatialReference,
                requireComplete,
                cancellationToken,
                wallIds);
            if (lines.Count > 0)
            {
                // areaIndex is the position in TwoDAreas, so areas that were skipped or produced
                // no lines leave gaps in the indices rather than shifting later areas down.
                areas.Add(new AquaViewWallSourceAreaGeometry(areaIndex, lines));
            }
        }

        cancellationToken.ThrowIfCancellationRequested();
        return new AquaViewWallSourceGeometryPayload(areas, "wgs84", "available");
    }

    /// <summary>
    /// Turns the rows matching one area's where clause into WGS84 line geometries. In strict mode
    /// it also checks that the row count matches a separate count query and that every configured
    /// ID was returned.
    /// </summary>
    private static IReadOnlyList<AquaViewWallSourceLineGeometry> ReadAreaWallLines(
        FeatureClass featureClass,
        int idFieldIndex,
        string whereClause,
        TwoDAreaInfo areaInfo,
        SpatialReference? modelSpatialReference,
        bool requireComplete,
        System.Threading.CancellationToken cancellationToken,
        IReadOnlyList<string> wallIds)
    {
        var lines = new List<AquaViewWallSourceLineGeometry>();
        var queryFilter = new QueryFilter { WhereClause = whereClause };
        // The count query runs only in strict mode; -1 is never compared because the final check
        // is guarded by requireComplete.
        var rowCount = requireComplete ? featureClass.GetCount(queryFilter) : -1;
        long matchedRowCount = 0;
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The cursor is opened with recycling enabled, and each row is disposed at the end of its
        // iteration.
        using var rows = featureClass.Search(queryFilter, true);
        while (rows.MoveNext())
        {
            cancellationToken.ThrowIfCancellationRequested();
            matchedRowCount++;
            using var row = rows.Current;
            if (row is not Feature feature)
            {
                if (requireComplete) throw new InvalidOperationException("Wall source returned a non-feature row.");
                continue;
            }

            var wallId = Convert.ToString(feature[idFieldIndex]) ?? string.Empty;
            if (string.IsNullOrWhiteSpace(wallId))
            {
                if (requireComplete) throw new InvalidOperationException("Wall source returned an empty wall ID.");
                continue;
            }
            // The ID is recorded before the geometry checks, so an ID counts as seen even if its
            // shape is later skipped in lenient mode.
            seenIds.Add(wallId);

            var sourcePolyline = feature.GetShape() as Polyline;
            if (sourcePolyline is null || sourcePolyline.IsEmpty)
            {
                if (requireComplete) throw new InvalidOperationException($"Wall '{wallId}' has missing or unsupported source geometry.");
                continue;
            }

            // The clip polygon is rebuilt for each feature in that feature's own spatial
            // reference, so features with differing references are clipped correctly.
            var clipPolygon = BuildCompatibleAreaPolygon(
                areaInfo,
                modelSpatialReference,
                sourcePolyline.SpatialReference,
                requireComplete);
            // A wall fully inside the area is kept whole; otherwise only its intersection with the
            // area is kept.
            if (clipPolygon is not null && !GeometryEngine.Instance.Within(sourcePolyline, clipPolygon))
            {
                var intersection = GeometryEngine.Instance.Intersection(sourcePolyline, clipPolygon);
                if (requireComplete && intersection is null) throw new InvalidOperationException($"Wall '{wallId}' clipping failed.");
                // In strict mode, a wall that meets the area only at points or not at all is
                // skipped rather than treated as an error.
                if (requireComplete && (intersection.IsEmpty || intersection is MapPoint or Multipoint)) continue;
                // In lenient mode, a non-polyline intersection becomes null here; ProjectToWgs84
                // then returns null, BuildPolylineParts returns no parts and the row is skipped.
                sourcePolyline = intersection as Polyline;
                if (requireComplete && sourcePolyline is null) throw new InvalidOperationException($"Wall '{wallId}' clipping returned unsupported geometry.");
            }

            var wgs84Polyline = ProjectToWgs84(sourcePolyline);
            if (requireComplete && (wgs84Polyline is null || wgs84Polyline.IsEmpty))
                throw new InvalidOperationException($"Wall '{wallId}' WGS84 projection failed.");

            var parts = BuildPolylineParts(wgs84Polyline);
            // BuildPolylineParts drops parts with fewer than two points, so a part-count mismatch
            // means a degenerate part; coordinates must also be finite, with longitude within ±180
            // and latitude within ±90.
            if (requireComplete && (parts.Count != wgs84Polyline.PartCount || parts.Any(part =>
                    part.Count < 2 ||
                    part.Any(point => !double.IsFinite(point.X) || !double.IsFinite(point.Y) ||
                                      Math.Abs(point.X) > 180 || Math.Abs(point.Y) > 90))))
                throw new InvalidOperationException($"Wall '{wallId}' contains incomplete or invalid WGS84 geometry.");
            if (parts.Count == 0) continue;
            lines.Add(new AquaViewWallSourceLineGeometry(
                wallId,
                parts
                    .Select(static part => (IReadOnlyList<AquaViewWallSourceCoordinate>)part
                        .Select(static point => new AquaViewWallSourceCoordinate(point.X, point.Y))
                        .ToArray())
                    .ToArray()));
        }

        cancellationToken.ThrowIfCancellationRequested();
        // Compares the rows read with the count query and checks each configured ID
        // case-insensitively against the IDs returned; for example, if W2 is configured but absent
        // from the source, this throws.
        if (requireComplete && (matchedRowCount != rowCount || wallIds.Any(id => !seenIds.Contains(id))))
            throw new InvalidOperationException("Wall source returned incomplete rows or missing configured wall IDs.");
        return lines;
    }

    /// <summary>
    /// Prefers a feature layer in the active map found by name, including nested layers; such a
    /// source owns no geodatabase. Otherwise it falls back to opening the configured path.
    /// </summary>
    private static WallFeatureSource? OpenWallFeatureSource(WallLayer wallLayer)
    {
        var mapFeatureLayer = string.IsNullOrWhiteSpace(wallLayer.Layer)
            ? null
            : MapView.Active?.Map?.FindLayers(wallLayer.Layer, recursive: true).OfType<FeatureLayer>().FirstOrDefault();
        var mapFeatureClass = mapFeatureLayer?.GetFeatureClass();
        if (mapFeatureClass is not null)
        {
            return new WallFeatureSource(mapFeatureClass, null);
        }

        return OpenWallFeatureSourceFromPath(wallLayer.Path);
    }

    /// <summary>
    /// Splits the path after the first ".gdb". For example, "...\Model.gdb\Network\Walls" opens
    /// "...\Model.gdb" and first tries dataset "Network\Walls", then "Walls".
    /// </summary>
    private static WallFeatureSource? OpenWallFeatureSourceFromPath(string? configuredPath)
    {
        if (string.IsNullOrWhiteSpace(configuredPath)) return null;
        string fullPath;
        try { fullPath = Path.GetFullPath(configuredPath); }
        catch { return null; }

        var gdbIndex = fullPath.IndexOf(".gdb", StringComparison.OrdinalIgnoreCase);
        if (gdbIndex < 0) return null;
        gdbIndex += ".gdb".Length;

        var geodatabasePath = fullPath[..gdbIndex];
        var datasetName = fullPath[gdbIndex..].Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        // A path that ends at the geodatabase itself names no dataset and is rejected.
        if (string.IsNullOrWhiteSpace(datasetName) || !Directory.Exists(geodatabasePath)) return null;

        Geodatabase? opened = null;
        try
        {
            opened = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(geodatabasePath)));
            var featureClass = TryOpenFeatureClass(opened, datasetName)
                               ?? TryOpenFeatureClass(opened, Path.GetFileName(datasetName));
            // The geodatabase is disposed on every failure path, so only a returned
            // WallFeatureSource keeps it open.
            if (featureClass is null)
            {
                opened.Dispose();
                return null;
            }

            return new WallFeatureSource(featureClass, opened);
        }
        catch
        {
            opened?.Dispose();
            return null;
        }
    }

    private static FeatureClass? TryOpenFeatureClass(Geodatabase geodatabase, string? datasetName)
    {
        if (string.IsNullOrWhiteSpace(datasetName)) return null;
        try { return geodatabase.OpenDataset<FeatureClass>(datasetName); }
        catch { return null; }
    }

    /// <summary>
    /// Returns one vertex list per polyline part with Z set to 0; null or empty input yields an
    /// empty list.
    /// </summary>
    public static List<List<Vertix>> BuildPolylineParts(Polyline? polyline)
    {
        var parts = new List<List<Vertix>>();
        if (polyline is null || polyline.IsEmpty) return parts;

        // A single-part line is read directly from its point collection; multi-part lines are
        // split so that vertices from separate parts are not joined.
        if (polyline.PartCount <= 1)
        {
            AddPart(parts, polyline.Points);
            return parts;
        }

        for (var partIndex = 0; partIndex < polyline.PartCount; partIndex++)
        {
            var partPolyline = PolylineBuilderEx.CreatePolyline(polyline.Parts[partIndex]);
            AddPart(parts, partPolyline.Points);
        }

        return parts;
    }

    /// <summary>
    /// Null points are discarded, and a part left with fewer than two points is not added.
    /// </summary>
    private static void AddPart(
        ICollection<List<Vertix>> parts,
        IEnumerable<MapPoint> points)
    {
        var part = points
            .Where(static point => point is not null)
            .Select(static point => new Vertix(point.X, point.Y, 0.0))
            .ToList();
        if (part.Count >= 2)
        {
            parts.Add(part);
        }
    }

    /// <summary>
    /// Builds the area outline in the model's spatial reference, falling back to the active map's
    /// reference and then to the source's, and projects it into the source's reference for
    /// clipping.
    /// </summary>
    private static Polygon? BuildCompatibleAreaPolygon(
        TwoDAreaInfo? areaInfo,
        SpatialReference? modelSpatialReference,
        SpatialReference? sourceSpatialReference,
        bool requireComplete = false)
    {
        // Strict mode demands both references and at least three finite vertices before building
        // anything.
        if (requireComplete && (modelSpatialReference is null || sourceSpatialReference is null ||
                                areaInfo?.Points is null || areaInfo.Points.Count < 3 ||
                                areaInfo.Points.Any(point => point is null || !double.IsFinite(point.X) ||
                                                             !double.IsFinite(point.Y))))
            throw new InvalidOperationException("Wall clipping requires complete area geometry and resolved source/model spatial references.");
        modelSpatialReference ??= MapView.Active?.Map?.SpatialReference;
        var areaPolygon = BuildAreaPolygon(areaInfo, modelSpatialReference ?? sourceSpatialReference);
        // Without a source reference there is nothing to project into, so the polygon, or null, is
        // returned as built.
        if (areaPolygon is null || sourceSpatialReference is null)
        {
            return areaPolygon;
        }

        // A polygon lacking a reference cannot be projected, so its points are instead
        // reinterpreted directly in the source's reference.
        if (areaPolygon.SpatialReference is null)
        {
            return BuildAreaPolygon(areaInfo, sourceSpatialReference);
        }

        var projectedPolygon = GeometryEngine.Instance.Project(areaPolygon, sourceSpatialReference) as Polygon;
        if (requireComplete && (projectedPolygon is null || projectedPolygon.IsEmpty))
            throw new InvalidOperationException("Wall area projection failed.");
        return projectedPolygon;
    }

    private static Polyline? ProjectToWgs84(Polyline? polyline)
    {
        if (polyline is null || polyline.IsEmpty || polyline.SpatialReference is null)
        {
            return null;
        }

        // Geometry already in WGS84 is returned as is, without reprojection.
        return polyline.SpatialReference.IsEqual(SpatialReferences.WGS84, forceCheck: false)
            ? polyline
            : GeometryEngine.Instance.Project(polyline, SpatialReferences.WGS84) as Polyline;
    }

    /// <summary>
    /// Needs at least three non-null vertices both before and after filtering; otherwise it returns
    /// null, which disables clipping for lenient callers.
    /// </summary>
    private static Polygon? BuildAreaPolygon(
        TwoDAreaInfo? areaInfo,
        SpatialReference? spatialReference)
    {
        var points = areaInfo?.Points;
        if (points is null || points.Count < 3)
        {
            return null;
        }

        var mapPoints = points
            .Where(static point => point is not null)
            .Select(point => MapPointBuilderEx.CreateMapPoint(point.X, point.Y, spatialReference))
            .ToList();
        return mapPoints.Count < 3
            ? null
            : PolygonBuilderEx.CreatePolygon(mapPoints);
    }

    // Uses the wall ID field name taken from the feature class definition;
    // wall IDs are quoted with apostrophes escaped.
    private static string BuildWallIdWhereClause(
        string fieldName,
        IEnumerable<string> wallIds)
        => string.IsNullOrWhiteSpace(fieldName) ? string.Empty : string.Join(" OR ",
            wallIds.Where(static id => !string.IsNullOrWhiteSpace(id))
                .Select(id => $"{fieldName} = '{id.Replace("'", "''")}'"));

    /// <summary>
    /// The same shape as a successful read but with no areas, so callers can tell the two apart by
    /// the status string alone.
    /// </summary>
    private static AquaViewWallSourceGeometryPayload UnavailablePayload()
        => new(Array.Empty<AquaViewWallSourceAreaGeometry>(), "wgs84", "unavailable");

    /// <summary>
    /// Pairs a feature class with the geodatabase it was opened from, when there is one, so that
    /// disposal releases both.
    /// </summary>
    private sealed class WallFeatureSource : IDisposable
    {
        private readonly Geodatabase? _geodatabase;

        public WallFeatureSource(FeatureClass featureClass, Geodatabase? geodatabase)
        {
            FeatureClass = featureClass;
            _geodatabase = geodatabase;
        }

        public FeatureClass FeatureClass { get; }

        /// <summary>
        /// The feature class is released before its geodatabase.
        /// </summary>
        public void Dispose()
        {
            FeatureClass.Dispose();
            _geodatabase?.Dispose();
        }
    }
}
