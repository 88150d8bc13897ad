/*
 * Turns persisted UDF pipe results into a compact GeoJSON FeatureCollection of WGS84 LineStrings.
 * It also returns a list of pipes left out, each with a reason, and a list of pipes that were
 * included. Build reads the active map's spatial reference on the ArcGIS worker thread and blocks
 * until BuildForSpatialReference finishes there. Zones are visited in the given order, their
 * sequences by Order then name, and each sequence's flushing pipes in listed order, so features
 * appear in that order. BuildWgs84Coordinates converts each result's stored points, and
 * IsWgs84Coordinate rejects any line with a vertex outside the longitude and latitude ranges.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.UDF;
using Newtonsoft.Json;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Identifies one emitted feature; the same pipe ID can appear under several zone and sequence
/// pairs.
/// </summary>
public sealed record WaterUdfResultPipeGeometryIdentity(
    string ZoneId,
    string SequenceId,
    string PipeId);

/// <summary>
/// Explains why a flushing pipe produced no feature; pipes filtered out by the classifier or by low
/// velocity get no diagnostic.
/// </summary>
public sealed record WaterUdfResultPipeGeometryDiagnostic(
    string ZoneId,
    string SequenceId,
    string PipeId,
    string Message);

public sealed record WaterUdfResultPipeGeoJsonBuildResult(
    string GeoJson,
    IReadOnlyList<WaterUdfResultPipeGeometryDiagnostic> Diagnostics,
    IReadOnlyList<WaterUdfResultPipeGeometryIdentity> IncludedPipes);

/// <summary>
/// Builds a WGS84 LineString FeatureCollection from already-persisted UDF pipe results.
/// This builder is read-only with respect to zones, sequences, and results:
/// it never recalculates velocity or flow.
/// </summary>
public static class WaterUdfResultPipeGeoJsonBuilder
{
    public static WaterUdfResultPipeGeoJsonBuildResult Build(
        IReadOnlyCollection<UDFZoneInfo> zones)
    {
        // GetResult blocks the calling thread until the queued work completes and rethrows any
        // exception from it. With no active map view, the reference is null and points are treated
        // as already being WGS84.
        return QueuedTask.Run(() =>
            BuildForSpatialReference(
                zones,
                MapView.Active?.Map?.SpatialReference))
            .GetAwaiter()
            .GetResult();
    }

    public static WaterUdfResultPipeGeoJsonBuildResult BuildForSpatialReference(
        IReadOnlyCollection<UDFZoneInfo> zones,
        SpatialReference? sourceSpatialReference)
    {
        var features = new List<object>();
        var diagnostics = new List<WaterUdfResultPipeGeometryDiagnostic>();
        var includedPipes = new List<WaterUdfResultPipeGeometryIdentity>();

        foreach (var zone in zones.Where(zone => zone != null))
        {
            var zoneId = zone.Name?.Trim() ?? string.Empty;

            foreach (var sequence in (zone.Sequences ?? new List<UDFSequenceInfo>())
                .Where(sequence => sequence != null)
                .OrderBy(sequence => sequence.Order)
                .ThenBy(sequence => sequence.Name, StringComparer.OrdinalIgnoreCase))
            {
                var sequenceId = sequence.Name?.Trim() ?? string.Empty;

                // Results are keyed by trimmed AssetId. When several results share an ID, only the
                // first is kept, and results with a blank ID are ignored.
                var resultsByAsset = (sequence.SeqResults?.PipeResults ?? new List<UDFPipeResult>())
                    .Where(result => result != null && !string.IsNullOrWhiteSpace(result.AssetId))
                    .GroupBy(result => result.AssetId.Trim(), StringComparer.Ordinal)
                    .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);

                // Created per sequence, so a pipe listed twice in one sequence is handled once,
                // while the same pipe in another sequence is processed again.
                var emitted = new HashSet<string>(StringComparer.Ordinal);

                foreach (var rawPipeId in sequence.GetFlushingPipes() ?? new List<string>())
                {
                    var pipeId = rawPipeId?.Trim() ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(pipeId) || !emitted.Add(pipeId))
                    {
                        continue;
                    }

                    if (!WaterUdfPipeGeometryClassifier.RequiresResultGeometry(sequence, pipeId))
                    {
                        continue;
                    }

                    if (!resultsByAsset.TryGetValue(pipeId, out var result))
                    {
                        diagnostics.Add(new WaterUdfResultPipeGeometryDiagnostic(
                            zoneId,
                            sequenceId,
                            pipeId,
                            "no matching UDFPipeResult was persisted"));
                        continue;
                    }

                    // Results with velocity below 0.1 are dropped silently, with no diagnostic.
                    if (result.Velocity < 0.1)
                    {
                        continue;
                    }

                    // Every stored point must be non-null with finite X and Y; a single bad vertex
                    // rejects the whole pipe rather than being skipped.
                    var hasValidPoints = result.Points != null &&
                                         result.Points.Count >= 2 &&
                                         !result.Points.Any(point =>
                                             point == null ||
                                             !IsFinite(point.X) ||
                                             !IsFinite(point.Y));

                    if (!hasValidPoints)
                    {
                        diagnostics.Add(new WaterUdfResultPipeGeometryDiagnostic(
                            zoneId,
                            sequenceId,
                            pipeId,
                            "fewer than two valid result points were persisted"));
                        continue;
                    }

                    var coordinates = BuildWgs84Coordinates(
                        result.Points!,
                        sourceSpatialReference);

                    if (coordinates.Count < 2)
                    {
                        diagnostics.Add(new WaterUdfResultPipeGeometryDiagnostic(
                            zoneId,
                            sequenceId,
                            pipeId,
                            "result points could not be projected to WGS84"));
                        continue;
                    }

                    // Serialized by Newtonsoft as written, so the pipe ID appears under Id, name,
                    // Name and AssetID. ZoneId and SequenceId are trimmed, while zoneName and
                    // sequenceName keep the raw names.
                    features.Add(new
                    {
                        type = "Feature",
                        id = BuildFeatureId(zoneId, sequenceId, pipeId),
                        properties = new
                        {
                            Id = pipeId,
                            name = pipeId,
                            Name = pipeId,
                            AssetID = pipeId,
                            parentPipeId = WaterUdfPipeGeometryClassifier.GetParentPipeId(sequence, pipeId),
                            ZoneId = zoneId,
                            zoneName = zone.Name,
                            SequenceId = sequenceId,
                            sequenceName = sequence.Name,
                            sequenceOrder = sequence.Order,
                            velocity = result.Velocity,
                            flow = result.Flow,
                            pointSource = "udf-pipe-results"
                        },
                        geometry = new
                        {
                            type = "LineString",
                            coordinates
                        }
                    });

                    includedPipes.Add(new WaterUdfResultPipeGeometryIdentity(
                        zoneId,
                        sequenceId,
                        pipeId));
                }
            }
        }

        var geoJson = JsonConvert.SerializeObject(new
        {
            type = "FeatureCollection",
            features
        }, Formatting.None);

        return new WaterUdfResultPipeGeoJsonBuildResult(
            geoJson,
            diagnostics,
            includedPipes);
    }

    /// <summary>
    /// Zone "Z1", sequence "S2" and pipe "P-100" give "Z1::S2::P-100".
    /// </summary>
    private static string BuildFeatureId(
        string zoneId,
        string sequenceId,
        string pipeId)
    {
        return $"{zoneId}::{sequenceId}::{pipeId}";
    }

    /// <summary>
    /// Returns an empty list, never null, whenever the line cannot be produced; the caller turns
    /// that into a projection diagnostic.
    /// </summary>
    private static List<double[]> BuildWgs84Coordinates(
        IReadOnlyList<CyneTra.Core.Common.Vertix> points,
        SpatialReference? sourceSpatialReference)
    {
        // Without a source reference no projection happens. The points are used as
        // longitude/latitude only if all of them are already in range, e.g. a point at (500000,
        // 4200000) empties the list.
        if (sourceSpatialReference == null)
        {
            return points.All(point => IsWgs84Coordinate(point.X, point.Y))
                ? points.Select(point => new[] { point.X, point.Y }).ToList()
                : new List<double[]>();
        }

        try
        {
            var mapPoints = points
                .Select(point => MapPointBuilderEx.CreateMapPoint(
                    point.X,
                    point.Y,
                    sourceSpatialReference))
                .ToList();

            var sourcePolyline = PolylineBuilderEx.CreatePolyline(
                mapPoints,
                sourceSpatialReference);

            // A source with the WGS84 WKID is used as is. Otherwise the polyline is projected, and
            // a result that is not a Polyline becomes null and is rejected below.
            var wgsPolyline = sourceSpatialReference.Wkid == SpatialReferences.WGS84.Wkid
                ? sourcePolyline
                : GeometryEngine.Instance.Project(
                    sourcePolyline,
                    SpatialReferences.WGS84) as Polyline;

            if (wgsPolyline?.Points == null || wgsPolyline.Points.Count < 2)
            {
                return new List<double[]>();
            }

            var coordinates = wgsPolyline.Points
                .Select(point => new[] { point.X, point.Y })
                .ToList();

            // Projected vertices are range-checked again, and a single out-of-range or non-finite
            // vertex empties the result.
            return coordinates.All(coordinate =>
                    IsWgs84Coordinate(coordinate[0], coordinate[1]))
                ? coordinates
                : new List<double[]>();
        }
        catch
        {
            // Any exception from point creation or projection is swallowed into the same empty
            // result, so it surfaces only as a diagnostic.
            return new List<double[]>();
        }
    }

    private static bool IsFinite(double value)
    {
        return !double.IsNaN(value) && !double.IsInfinity(value);
    }

    /// <summary>
    /// Ranges are inclusive: x from -180 to 180 and y from -90 to 90, with NaN and infinities
    /// rejected first.
    /// </summary>
    private static bool IsWgs84Coordinate(double x, double y)
    {
        return IsFinite(x) &&
               IsFinite(y) &&
               x >= -180 &&
               x <= 180 &&
               y >= -90 &&
               y <= 90;
    }
}
