/*
 * Reads wall lines from a file geodatabase feature class named by the model's WallLayer path. It
 * keeps features whose ID field matches a wall ID listed on a 2D area, reprojects them to WGS84
 * longitude/latitude, and clips them to that area's outline, which is projected through the
 * DataLoader. ReadWallSourceGeometry parses the path, opens the layer through OGR and builds the
 * transform once, then calls ReadAreaWalls for each area. ReadAreaWalls rescans the whole layer,
 * clones and transforms each matching feature, clips it with ClipGeometry, and flattens the result
 * into coordinate lists through a GeoJSON export. Missing input or any thrown exception gives a
 * payload marked "unavailable".
 */
using ArcGIS.Desktop.Framework;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule.Infrastructure;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Newtonsoft.Json.Linq;
using OSGeo.OGR;
using OSGeo.OSR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.ModelModule {
    /// <summary>
    /// 현재 2D 모델의 Wall 모델 데이터 경로에서 feature geometry를 WGS84 라인으로 읽어옵니다.
    /// IDField 일치 wall만 반환하며 원본 geometry 자체를 변경하지 않습니다.
    /// </summary>
    public sealed class FileGdbAquaViewWallGeometrySource : IAquaViewWallGeometrySource {
        /// <summary>
        /// 모델의 현재 Wall area 순서에 맞춰 WGS84 라인 geometry를 읽습니다.
        /// WallLayer가 없거나 geometry를 읽을 수 없으면 빈 페이로드를 반환합니다.
        /// </summary>
        /// <param name="modelInfo">wall 모델과 area 순서를 제공하는 정보</param>
        /// <param name="loader">모델 좌표를 경위도로 변환하는 로더</param>
        public AquaViewWallSourceGeometryPayload ReadWallSourceGeometry(
            TwoDModelInfo modelInfo,
            DataLoader loader) {
            WallLayer wallLayer = modelInfo.WallLayer;
            // Each guard returns the unavailable payload instead of throwing; the path must
            // resolve inside an existing .gdb folder and name a feature class after it.
            if (wallLayer == null ||
                string.IsNullOrWhiteSpace(wallLayer.Path) ||
                string.IsNullOrWhiteSpace(wallLayer.IDField) ||
                !TryParseFeatureClassPath(
                    wallLayer.Path,
                    out string gdbPath,
                    out string featureClassName)) {
                return UnavailablePayload();
            }

            try {
                // GDAL must be configured before Ogr.Open; the second argument 0 opens the data
                // source read-only.
                GdalRuntime.EnsureConfigured();
                using DataSource? dataSource = Ogr.Open(gdbPath, 0);
                if (dataSource == null) {
                    return UnavailablePayload();
                }

                using Layer? layer = dataSource.GetLayerByName(featureClassName) ??
                                     dataSource.GetLayerByName(Path.GetFileName(featureClassName));
                // Reached only after both lookups fail; the fallback retries with the last path
                // segment, so "Dataset\Walls" is also tried as "Walls".
                if (layer == null) {
                    return UnavailablePayload();
                }

                using FeatureDefn layerDefinition = layer.GetLayerDefn();
                // A negative index means the configured IDField is not a column of this layer.
                int idLineIndex = layerDefinition.GetFieldIndex(wallLayer.IDField);
                if (idLineIndex < 0) {
                    return UnavailablePayload();
                }

                using SpatialReference sourceSpatialReference = layer.GetSpatialRef();
                using SpatialReference targetSpatialReference = CreateWgs84SpatialReference();
                using CoordinateTransformation toWgsTransform = CreateCoordinateTransform(
                    sourceSpatialReference,
                    targetSpatialReference);
                // CreateCoordinateTransform returns null when the source reference is missing or
                // the transform cannot be built, so both cases end here.
                if (sourceSpatialReference == null || toWgsTransform == null) {
                    return UnavailablePayload();
                }

                List<AquaViewWallSourceAreaGeometry> geometryAreas = new();
                // areaIndex is the position in TwoDAreas, so skipped areas do not shift the
                // indices reported for later areas.
                List<TwoDAreaInfo> areas = modelInfo.TwoDAreas ?? new List<TwoDAreaInfo>();
                for (int areaIndex = 0; areaIndex < areas.Count; areaIndex++) {
                    TwoDAreaInfo? areaInfo = areas[areaIndex];
                    // Non-blank IDs are collected case-insensitively and duplicates collapse; a
                    // null area or null WallLines gives null, which becomes an empty set and the
                    // area is skipped.
                    HashSet<string>? wallIds = areaInfo?.WallLines?
                        .Select(wall => wall?.ID)
                        .Where(id => !string.IsNullOrWhiteSpace(id))
                        .Select(id => id!)
                        .ToHashSet(StringComparer.OrdinalIgnoreCase);
                    if (wallIds == null) {
                        wallIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    }

                    if (wallIds.Count == 0) {
                        continue;
                    }

                    using Geometry? areaPolygon = BuildWgs84AreaPolygon(areaInfo!, loader);
                    // areaPolygon is null when the outline cannot be built, and the walls are then
                    // returned unclipped.
                    IReadOnlyList<AquaViewWallSourceLineGeometry> walls = ReadAreaWalls(
                        layer,
                        idLineIndex,
                        wallIds,
                        toWgsTransform,
                        areaPolygon);
                    if (walls.Count > 0) {
                        geometryAreas.Add(new AquaViewWallSourceAreaGeometry(areaIndex, walls));
                    }
                }

                // "available" is returned even when no area produced any wall, so an empty list
                // here differs from the unavailable case.
                return new AquaViewWallSourceGeometryPayload(geometryAreas, "wgs84", "available");
            } catch {
                // Areas already read are discarded; a single failure anywhere makes the whole
                // payload unavailable.
                return UnavailablePayload();
            }
        }

        // ── Geometry extraction ──────────────────────────────────────────

        /// <summary>고유 ID 필드와 일치하는 wall 라인을 현재 2D area의 WGS84 폴리건으로 클리핑해 반환합니다.</summary>
        private static IReadOnlyList<AquaViewWallSourceLineGeometry> ReadAreaWalls(
            Layer layer,
            int idFieldIndex,
            IReadOnlySet<string> wallIds,
            CoordinateTransformation toWgs84,
            Geometry? areaPolygon) {
            List<AquaViewWallSourceLineGeometry> walls = new();
            // The same layer is scanned once per area, so the read cursor must be rewound; without
            // this every area after the first would find no features.
            layer.ResetReading();
            Feature? feature;
            while ((feature = layer.GetNextFeature()) != null) {
                // Every feature is disposed, including those skipped by the continue statements.
                using (feature) {
                    // The match uses the comparer of the set built by the caller, so "W1" and "w1"
                    // match.
                    string wallId = feature.GetFieldAsString(idFieldIndex) ?? string.Empty;
                    if (!wallIds.Contains(wallId)) {
                        continue;
                    }

                    // The geometry belongs to the feature, so it is cloned before Transform to
                    // keep the feature's own geometry unchanged.
                    Geometry source = feature.GetGeometryRef()!;
                    if (source == null || source.IsEmpty()) {
                        continue;
                    }

                    using Geometry? wgs84 = source.Clone();
                    // Transform returns a non-zero OGR error code on failure, and such a wall is
                    // skipped.
                    if (wgs84 == null || wgs84.Transform(toWgs84) != 0) {
                        continue;
                    }

                    using Geometry? clipped = ClipGeometry(wgs84, areaPolygon);
                    // Parts are empty when the wall lies outside the area or every piece has fewer
                    // than two usable points, and the wall is then dropped.
                    IReadOnlyList<IReadOnlyList<AquaViewWallSourceCoordinate>> parts =
                        ReadLineParts(clipped);
                    if (parts.Count == 0) {
                        continue;
                    }

                    // A wall that the clip splits into several pieces becomes one entry with
                    // several parts.
                    walls.Add(new AquaViewWallSourceLineGeometry(wallId, parts));
                }
            }

            return walls;
        }

        /// <summary>area 외형이 있으면 라인을 교차 클리핑하고, 없으면 원본 복제본을 반환합니다.</summary>
        private static Geometry? ClipGeometry(Geometry geometry, Geometry? areaPolygon) {
            if (areaPolygon == null) {
                // Returning a clone keeps ownership simple, because the caller disposes the result
                // separately from its input.
                return geometry.Clone();
            }

            try {
                // Intersecting a line with a polygon can yield lines, points or a collection; only
                // line parts survive AppendLineParts, and an exception gives null, which yields no
                // parts.
                return geometry.Intersection(areaPolygon);
            } catch {
                return null;
            }
        }

        /// <summary>지오메트리의 라인 파트를 추출하고 2차원 좌표 목록으로 반환합니다.</summary>
        private static IReadOnlyList<IReadOnlyList<AquaViewWallSourceCoordinate>> ReadLineParts(
            Geometry? geometry) {
            if (geometry == null || geometry.IsEmpty()) {
                return Array.Empty<IReadOnlyList<AquaViewWallSourceCoordinate>>();
            }

            // GeoJSON export lets single lines, multi-lines and collections be walked the same
            // way.
            string? json = geometry.ExportToJson(null);
            if (string.IsNullOrWhiteSpace(json)) {
                return Array.Empty<IReadOnlyList<AquaViewWallSourceCoordinate>>();
            }

            List<IReadOnlyList<AquaViewWallSourceCoordinate>> parts = new();
            JObject document = JObject.Parse(json);
            AppendLineParts(document, parts);
            return parts;
        }

        /// <summary>GeoJSON 라인 geometry를 분해해 좌표 배열에 추가합니다.</summary>
        private static void AppendLineParts(
            JObject geometry,
            ICollection<IReadOnlyList<AquaViewWallSourceCoordinate>> parts) {
            // Types other than the three handled here, such as points left by the clip, add
            // nothing; collections recurse into their children.
            string type = geometry.Value<string>("type") ?? string.Empty;
            if (string.Equals(type, "LineString", StringComparison.OrdinalIgnoreCase)) {
                AddCoordinatePart(geometry["coordinates"] as JArray, parts);
                return;
            }

            if (string.Equals(type, "MultiLineString", StringComparison.OrdinalIgnoreCase)) {
                foreach (JToken lineToken in geometry["coordinates"] as JArray ?? new JArray()) {
                    AddCoordinatePart(lineToken as JArray, parts);
                }

                return;
            }

            if (string.Equals(type, "GeometryCollection", StringComparison.OrdinalIgnoreCase)) {
                foreach (JToken geometryToken in geometry["geometries"] as JArray ?? new JArray()) {
                    if (geometryToken is JObject child) {
                        AppendLineParts(child, parts);
                    }
                }
            }
        }

        /// <summary>유한한 2차원 좌표가 두 개 이상인 라인을 파트 목록에 추가합니다.</summary>
        private static void AddCoordinatePart(
            JArray? coordinates,
            ICollection<IReadOnlyList<AquaViewWallSourceCoordinate>> parts) {
            if (coordinates == null) {
                return;
            }

            // Only the first two ordinates are read, so Z is ignored; points with fewer than two
            // ordinates or non-finite values are dropped, e.g. [[1,2],[NaN,3],[4,5]] keeps two
            // points and is added, while [[1,2],[3]] keeps one and is not.
            AquaViewWallSourceCoordinate[] part = coordinates
                .OfType<JArray>()
                .Where(point => point.Count >= 2)
                .Select(point => new AquaViewWallSourceCoordinate(
                    point[0].Value<double>(),
                    point[1].Value<double>()))
                .Where(point => double.IsFinite(point.X) && double.IsFinite(point.Y))
                .ToArray();
            if (part.Length >= 2) {
                parts.Add(part);
            }
        }

        // ── Coordinate conversion helpers ────────────────────────────────

        private static Geometry? BuildWgs84AreaPolygon(TwoDAreaInfo areaInfo, DataLoader loader) {
            // A polygon needs at least three vertices; null vertices are skipped, and a vertex
            // whose projection is not finite is dropped.
            List<Vertix>? points = areaInfo?.Points;
            if (points == null || points.Count < 3) {
                return null;
            }

            List<(double longitude, double latitude)> ring = new();
            foreach (Vertix point in points.Where(point => point != null)) {
                try {
                    double[] lngLat = loader.ProjectCoordinateToLngLat(point.X, point.Y);
                    if (lngLat.Length >= 2 &&
                        double.IsFinite(lngLat[0]) &&
                        double.IsFinite(lngLat[1])) {
                        ring.Add((lngLat[0], lngLat[1]));
                    }
                } catch {
                    // A projection that throws discards the whole outline, so this area's walls
                    // are not clipped.
                    return null;
                }
            }

            // Rechecked because dropped vertices can leave fewer than three ring points.
            if (ring.Count < 3) {
                return null;
            }

            // Points are added as longitude then latitude to match the traditional GIS axis order
            // set on the transform, so the ring and the walls use the same axes.
            Geometry linearRing = new(wkbGeometryType.wkbLinearRing);
            foreach ((double longitude, double latitude) in ring) {
                linearRing.AddPoint_2D(longitude, latitude);
            }

            // OGR Polygon expects an explicitly closed ring.
            linearRing.AddPoint_2D(ring[0].longitude, ring[0].latitude);
            Geometry polygon = new(wkbGeometryType.wkbPolygon);
            // AddGeometryDirectly gives the ring to the polygon, so the ring is not disposed
            // separately.
            polygon.AddGeometryDirectly(linearRing);
            return polygon;
        }

        private static SpatialReference CreateWgs84SpatialReference() {
            SpatialReference spatialReference = new(string.Empty);
            // EPSG:4326 is latitude-first by definition; the traditional GIS order makes x the
            // longitude, as GeoJSON and the outline ring expect.
            spatialReference.ImportFromEPSG(4326);
            spatialReference.SetAxisMappingStrategy(
                AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
            return spatialReference;
        }

        /// <summary>원본 좌표계에서 WGS84로 변환하는 변환기를 생성합니다.</summary>
        private static CoordinateTransformation? CreateCoordinateTransform(
            SpatialReference? source,
            SpatialReference target) {
            if (source == null || target == null) {
                return null;
            }

            try {
                // Both references are set to the traditional order, so coordinates go in and come
                // out as x/y.
                source.SetAxisMappingStrategy(AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
                target.SetAxisMappingStrategy(AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
                return new CoordinateTransformation(
                    source,
                    target,
                    new CoordinateTransformationOptions());
            } catch {
                return null;
            }
        }

        // ── Path parsing helpers ────────────────────────────────────────

        /// <summary>GDB 경로와 피처 클래스명을 분리합니다.</summary>
        private static bool TryParseFeatureClassPath(
            string configuredPath,
            out string geodatabasePath,
            out string featureClassName) {
            geodatabasePath = string.Empty;
            featureClassName = string.Empty;
            string fullPath;
            try {
                // Surrounding whitespace and quotes are removed before resolving; a path that
                // cannot be resolved returns false.
                fullPath = Path.GetFullPath(configuredPath.Trim().Trim('"'));
            } catch {
                return false;
            }

            // Splits at the first ".gdb", so "C:\data\model.gdb\Walls" gives "C:\data\model.gdb"
            // and "Walls", and "...model.gdb\Dataset\Walls" gives "Dataset\Walls".
            int gdbIndex = fullPath.IndexOf(".gdb", StringComparison.OrdinalIgnoreCase);
            if (gdbIndex < 0) {
                return false;
            }

            int gdbEndIndex = gdbIndex + ".gdb".Length;
            geodatabasePath = fullPath[..gdbEndIndex];
            featureClassName = fullPath[gdbEndIndex..]
                .Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The folder must exist and a class name must follow it; a bare "model.gdb" path
            // fails.
            return Directory.Exists(geodatabasePath) && !string.IsNullOrWhiteSpace(featureClassName);
        }

        /// <summary>데이터 소스 없음인 AquaView wall geometry 페이로드를 생성합니다.</summary>
        private static AquaViewWallSourceGeometryPayload UnavailablePayload() {
            // The "wgs84" label is kept, so consumers see the same coordinate tag with an empty
            // area list.
            return new AquaViewWallSourceGeometryPayload(
                Array.Empty<AquaViewWallSourceAreaGeometry>(),
                "wgs84",
                "unavailable");
        }
    }
}
