/*
 * Reads the wall lines that belong to each 2D area of a model. It clips each line to its area
 * outline, reprojects it to WGS84 and returns the vertex coordinates in a payload whose status is
 * "available" or "unavailable". ReadWallSourceGeometry checks the wall layer settings, then runs
 * the read on the ArcGIS queued task and blocks until it finishes. The feature class comes from a
 * matching map layer if there is one, otherwise from a file geodatabase path. A WallFeatureSource
 * disposes the class and any geodatabase it opened. For each area, the wall IDs become a where
 * clause joined with OR, and each matching polyline is split into parts.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using GeometryPolyline = ArcGIS.Core.Geometry.Polyline;

namespace CyneTra.ModelModule
{
    public static class AquaViewWallGeometryReader
    {
        /// <summary>
        /// A failure in validation or in the queued read returns the unavailable payload instead of
        /// throwing, including an exception that GetResult rethrows from the queued thread.
        /// </summary>
        public static AquaViewWallSourceGeometryPayload ReadWallSourceGeometry(
            TwoDModelInfo modelInfo,
            SpatialReference modelSpatialReference = null)
        {
            try
            {
                var wallLayer = modelInfo.WallLayer;
                // The settings need an ID field and at least one of a layer name or a path; &&
                // binds tighter than ||, so a layer name with no path still passes.
                if (wallLayer == null || string.IsNullOrWhiteSpace(wallLayer.IDField) ||
                    string.IsNullOrWhiteSpace(wallLayer.Layer) && string.IsNullOrWhiteSpace(wallLayer.Path))
                {
                    return UnavailablePayload();
                }

                // Feature class and geometry calls run on the queued task, and GetResult blocks
                // the caller until that work completes.
                return QueuedTask.Run(() => ReadWallSourceGeometryQueued(modelInfo, modelSpatialReference)).GetAwaiter().GetResult();
            }
            catch
            {
                return UnavailablePayload();
            }
        }

        /// <summary>
        /// Areas whose walls yield no lines are left out, but each kept area keeps its index in
        /// modelInfo.TwoDAreas, so the indices in the payload can have gaps.
        /// </summary>
        private static AquaViewWallSourceGeometryPayload ReadWallSourceGeometryQueued(
            TwoDModelInfo modelInfo,
            SpatialReference modelSpatialReference)
        {
            var areas = new List<AquaViewWallSourceAreaGeometry>();
            var wallLayer = modelInfo.WallLayer;
            if (wallLayer == null)
            {
                return UnavailablePayload();
            }

            // Disposing the source when the method exits also closes any geodatabase that was
            // opened from the path.
            using var source = OpenWallFeatureSource(wallLayer);
            if (source?.FeatureClass == null)
            {
                return UnavailablePayload();
            }

            var featureClass = source.FeatureClass;
            using var definition = featureClass.GetDefinition();
            var idFieldIndex = definition.FindField(wallLayer.IDField);
            if (idFieldIndex < 0)
            {
                return UnavailablePayload();
            }

            // The where clause uses the field name as the definition reports it, not the
            // configured spelling.
            var idFieldName = definition.GetFields()[idFieldIndex].Name;
            var twoDAreas = modelInfo.TwoDAreas ?? new List<TwoDAreaInfo>();
            for (var areaIndex = 0; areaIndex < twoDAreas.Count; areaIndex++)
            {
                var area = twoDAreas[areaIndex];
                // Example: the IDs "W1", "w1", null and " " reduce to just "W1", because blanks
                // are dropped and duplicates are compared case-insensitively.
                var wallIds = area?.WallLines?
                    .Select(wall => wall?.ID)
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray() ?? Array.Empty<string>();
                var whereClause = BuildWallIdWhereClause(idFieldName, wallIds);
                // An area with no usable wall IDs gets an empty clause and is skipped, so no
                // search runs over the whole class.
                if (string.IsNullOrWhiteSpace(whereClause))
                {
                    continue;
                }

                var lines = ReadAreaWallLines(featureClass, idFieldIndex, whereClause, area, modelSpatialReference);
                if (lines.Count > 0)
                {
                    areas.Add(new AquaViewWallSourceAreaGeometry(areaIndex, lines));
                }
            }

            // The status is "available" even when no area produced lines.
            return new AquaViewWallSourceGeometryPayload(areas, "wgs84", "available");
        }

        private static IReadOnlyList<AquaViewWallSourceLineGeometry> ReadAreaWallLines(
            FeatureClass featureClass,
            int idFieldIndex,
            string whereClause,
            TwoDAreaInfo? areaInfo,
            SpatialReference? modelSpatialReference)
        {
            var lines = new List<AquaViewWallSourceLineGeometry>();
            // The true argument asks for a recycling cursor, so each row is reused by the next
            // MoveNext; only copied coordinates leave the loop.
            using var cursor = featureClass.Search(new QueryFilter { WhereClause = whereClause }, true);
            while (cursor.MoveNext())
            {
                using var feature = cursor.Current as Feature;
                if (feature == null)
                {
                    continue;
                }

                var id = Convert.ToString(feature[idFieldIndex]) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(id) || feature.GetShape() is not GeometryPolyline polyline || polyline.IsEmpty)
                {
                    continue;
                }

                // The outline is rebuilt in each feature's own spatial reference, so Within and
                // Intersection compare geometries in one coordinate system.
                var areaPolygon = BuildCompatibleAreaPolygon(areaInfo, modelSpatialReference, polyline.SpatialReference);
                if (areaPolygon != null && !GeometryEngine.Instance.Within(polyline, areaPolygon))
                {
                    // A wall that crosses the area edge is cut down to the part inside. If the
                    // intersection is not a polyline, the cast gives null, ProjectToWgs84 then
                    // returns null, no parts are built and the feature is skipped.
                    polyline = GeometryEngine.Instance.Intersection(polyline, areaPolygon) as GeometryPolyline;
                }

                var wgs84 = ProjectToWgs84(polyline);
                var parts = BuildPolylineParts(wgs84);
                if (parts.Count == 0)
                {
                    continue;
                }

                // Each part becomes its own coordinate array, and the z value that AddPart set is
                // dropped here.
                lines.Add(new AquaViewWallSourceLineGeometry(
                    id,
                    parts.Select(part => (IReadOnlyList<AquaViewWallSourceCoordinate>)part
                        .Select(point => new AquaViewWallSourceCoordinate(point.X, point.Y))
                        .ToArray())
                    .ToArray()));
            }

            return lines;
        }

        /// <summary>
        /// A feature layer in the active map with the configured name wins over the path, and it is
        /// wrapped with no geodatabase to dispose.
        /// </summary>
        private static WallFeatureSource OpenWallFeatureSource(WallLayer wallLayer)
        {
            var mapLayer = string.IsNullOrWhiteSpace(wallLayer.Layer)
                ? null
                : MapView.Active?.Map?.FindLayers(wallLayer.Layer, true)
                    .OfType<FeatureLayer>()
                    .FirstOrDefault();
            var mapFeatureClass = mapLayer?.GetFeatureClass();
            if (mapFeatureClass != null)
            {
                return new WallFeatureSource(mapFeatureClass, null);
            }

            return OpenWallFeatureSourceFromPath(wallLayer.Path);
        }

        /// <summary>
        /// Example: X:\model.gdb\walls\WallLines splits into the geodatabase X:\model.gdb and the
        /// dataset walls\WallLines; if that name fails to open, the last segment WallLines is tried
        /// next.
        /// </summary>
        private static WallFeatureSource? OpenWallFeatureSourceFromPath(string configuredPath)
        {
            if (string.IsNullOrWhiteSpace(configuredPath))
            {
                return null;
            }

            string fullPath;
            try
            {
                fullPath = Path.GetFullPath(configuredPath);
            }
            catch
            {
                return null;
            }

            // The first ".gdb", matched ignoring case, marks where the geodatabase folder ends; a
            // path without it returns null.
            var gdbIndex = fullPath.IndexOf(".gdb", StringComparison.OrdinalIgnoreCase);
            if (gdbIndex < 0)
            {
                return null;
            }

            gdbIndex += ".gdb".Length;
            var geodatabasePath = fullPath.Substring(0, gdbIndex);
            var datasetName = fullPath.Substring(gdbIndex).Trim(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar);
            if (string.IsNullOrWhiteSpace(datasetName) || !Directory.Exists(geodatabasePath))
            {
                return null;
            }

            Geodatabase? geodatabase = null;
            try
            {
                geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(geodatabasePath)));
                var featureClass =
                    TryOpenFeatureClass(geodatabase, datasetName) ??
                    TryOpenFeatureClass(geodatabase, Path.GetFileName(datasetName));
                if (featureClass == null)
                {
                    // The geodatabase is disposed here because no WallFeatureSource takes
                    // ownership of it.
                    geodatabase.Dispose();
                    return null;
                }

                return new WallFeatureSource(featureClass, geodatabase);
            }
            catch
            {
                geodatabase?.Dispose();
                return null;
            }
        }

        private static FeatureClass? TryOpenFeatureClass(Geodatabase geodatabase, string datasetName)
        {
            if (string.IsNullOrWhiteSpace(datasetName))
            {
                return null;
            }

            try
            {
                return geodatabase.OpenDataset<FeatureClass>(datasetName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null points are dropped and z is set to 0; a part left with fewer than two points cannot
        /// form a line and is discarded.
        /// </summary>
        private static void AddPart(ICollection<List<Vertix>> parts, IEnumerable<MapPoint?> points)
        {
            var part = points
                .Where(point => point != null)
                .Select(point => new Vertix(point.X, point.Y, 0))
                .ToList();
            if (part.Count >= 2)
            {
                parts.Add(part);
            }
        }

        public static List<List<Vertix>> BuildPolylineParts(GeometryPolyline? polyline)
        {
            var parts = new List<List<Vertix>>();
            if (polyline == null || polyline.IsEmpty)
            {
                return parts;
            }

            // A single-part polyline is read straight from its point list; a multi-part one is
            // split so that vertices from different parts are never joined into one line.
            if (polyline.PartCount <= 1)
            {
                AddPart(parts, polyline.Points);
                return parts;
            }

            for (var partIndex = 0; partIndex < polyline.PartCount; partIndex++)
            {
                var segmentPolyline = PolylineBuilderEx.CreatePolyline(polyline.Parts[partIndex]);
                AddPart(parts, segmentPolyline.Points);
            }

            return parts;
        }

        /// <summary>
        /// Outline points are taken to be in the model reference, then the active map's, then the
        /// source's. Example: with the model, map and source references all unset, the polygon is
        /// built with a null reference and returned unchanged.
        /// </summary>
        private static Polygon? BuildCompatibleAreaPolygon(
            TwoDAreaInfo? areaInfo,
            SpatialReference? modelSpatialReference,
            SpatialReference? sourceSpatialReference)
        {
            modelSpatialReference ??= MapView.Active?.Map?.SpatialReference;
            var polygon = BuildAreaPolygon(areaInfo, modelSpatialReference ?? sourceSpatialReference);
            if (polygon is null || sourceSpatialReference is null)
            {
                return polygon;
            }

            // A polygon with no reference has its raw coordinates treated as already in the source
            // system, so it is rebuilt there instead of projected.
            if (polygon.SpatialReference == null)
            {
                return BuildAreaPolygon(areaInfo, sourceSpatialReference);
            }

            return GeometryEngine.Instance.Project(polygon, sourceSpatialReference) as Polygon;
        }

        private static GeometryPolyline? ProjectToWgs84(GeometryPolyline? polyline)
        {
            if (polyline is null || polyline.IsEmpty || polyline.SpatialReference is null)
            {
                return null;
            }

            // Geometry that is already in WGS84 is returned without projecting.
            return polyline.SpatialReference.IsEqual(SpatialReferences.WGS84, false)
                ? polyline
                : GeometryEngine.Instance.Project(polyline, SpatialReferences.WGS84) as GeometryPolyline;
        }

        /// <summary>
        /// Fewer than three non-null points cannot make a polygon, so null is returned and the
        /// caller does no clipping.
        /// </summary>
        private static Polygon? BuildAreaPolygon(TwoDAreaInfo? areaInfo, SpatialReference? spatialReference)
        {
            var points = areaInfo?.Points;
            if (points is null || points.Count < 3)
            {
                return null;
            }

            var mapPoints = points
                .Where(point => point != null)
                .Select(point => MapPointBuilderEx.CreateMapPoint(point.X, point.Y, spatialReference))
                .ToList();
            return mapPoints.Count < 3
                ? null
                : PolygonBuilderEx.CreatePolygon(mapPoints);
        }

        /// <summary>
        /// Example: the field WALL_ID with the IDs A1 and O'B gives WALL_ID = 'A1' OR WALL_ID =
        /// 'O''B'; single quotes are doubled so they stay inside the literal. No IDs give an empty
        /// clause.
        /// </summary>
        private static string BuildWallIdWhereClause(string fieldName, IEnumerable<string> wallIds)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return string.Empty;
            }

            var clauses = wallIds
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Select(id => $"{fieldName} = '{id.Replace("'", "''")}'");
            return string.Join(" OR ", clauses);
        }

        /// <summary>
        /// Every early exit returns this empty payload; it differs from a successful read only in
        /// its status.
        /// </summary>
        private static AquaViewWallSourceGeometryPayload UnavailablePayload()
        {
            return new AquaViewWallSourceGeometryPayload(Array.Empty<AquaViewWallSourceAreaGeometry>(), "wgs84", "unavailable");
        }

        /// <summary>
        /// Owns the feature class and, when it was opened from a path, its geodatabase; Dispose
        /// releases the class first, then the geodatabase.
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

            public void Dispose()
            {
                FeatureClass.Dispose();
                _geodatabase?.Dispose();
            }
        }
    }
}
