/*
 * Exports one network layer of the active ArcGIS Pro map as a compact GeoJSON FeatureCollection
 * string. ReadGeoJsonAsync moves the work onto QueuedTask. There, ReadGeoJson finds the layer by
 * name, runs the request's where clause, projects each shape to WGS84 and converts it with
 * ToGeoJson and Paths. Each feature gets the request's asset type and label, plus an id, a length
 * and a Consequence read through ReadField with fallback field names. Cancellation is checked
 * before the search and once per row.
 */
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json.Linq;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Serves network layers of the active map as a GeoJSON FeatureCollection string in WGS84, with
/// the same feature properties as FileGdbNetworkGeometrySource. With RequireComplete a missing
/// layer or an unprojectable feature throws; otherwise an empty collection is returned or the
/// feature is skipped.
/// </summary>
public sealed class ArcGisNetworkGeometrySource : INetworkGeometrySource
{
    /// <summary>
    /// These names are tried in order after the request's own field name, and the first one that
    /// exists on the row wins.
    /// </summary>
    private static readonly string[] AssetIdFieldFallbacks = ["AssetID", "AssetId", "ASSETID", "ID", "Id", "OBJECTID", "ObjectID", "OID"];
    private static readonly string[] LengthFieldFallbacks = ["SHAPE_Length", "Shape_Length", "Shape__Length"];

    public Task<string> ReadGeoJsonAsync(NetworkGeometryRequest request, CancellationToken cancellationToken)
    {
        // Layer lookup and cursors must run on the main CIM thread, which QueuedTask.Run provides.
        return QueuedTask.Run(() => ReadGeoJson(request, cancellationToken));
    }

    private static string ReadGeoJson(NetworkGeometryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The name is matched case-insensitively over the flattened layer list, so layers inside
        // groups count; the first match wins.
        var layer = string.IsNullOrWhiteSpace(request.LayerName)
            ? null
            : MapView.Active?.Map?.GetLayersAsFlattenedList().OfType<FeatureLayer>()
                .FirstOrDefault(item => string.Equals(item.Name, request.LayerName, StringComparison.OrdinalIgnoreCase));
        if (layer?.GetFeatureClass() is null)
        {
            if (request.RequireComplete)
                throw new InvalidOperationException($"Network layer '{request.AssetId}' was not found.");
            return FeatureCollection(new JArray());
        }

        // An empty where clause selects every row.
        var filter = new QueryFilter { WhereClause = request.WhereClause ?? string.Empty };
        var features = new JArray();
        using var cursor = layer.Search(filter);
        while (cursor.MoveNext())
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var feature = cursor.Current as Feature;
            var shape = feature?.GetShape();
            if (shape is null || shape.IsEmpty)
                continue;

            // A shape with no spatial reference is passed through unprojected, so its coordinates
            // may not be longitude and latitude.
            var projected = shape.SpatialReference is null ? shape : GeometryEngine.Instance.Project(shape, SpatialReferences.WGS84);
            var geometry = ToGeoJson(projected);
            if (geometry is null)
            {
                if (request.RequireComplete)
                    throw new InvalidOperationException($"Network feature in '{request.AssetId}' has unsupported export geometry.");
                continue;
            }

            // Outside complete mode, features wholly outside the requested view are skipped.
            if (!request.RequireComplete && !Intersects(projected.Extent, request))
                continue;

            // The length field takes precedence; without it, the unprojected shape's own length is
            // used, in its source units, and points give null. Consequence has no fallbacks, so a
            // layer without that field gives null.
            features.Add(new JObject
            {
                ["type"] = "Feature",
                ["geometry"] = geometry,
                ["properties"] = new JObject
                {
                    ["assetType"] = request.AssetId,
                    ["label"] = request.Label,
                    ["assetId"] = Convert.ToString(ReadField(feature!, request.IdField, AssetIdFieldFallbacks), System.Globalization.CultureInfo.InvariantCulture),
                    ["length"] = ToDouble(ReadField(feature!, request.LengthField, LengthFieldFallbacks)) ?? (shape as Multipart)?.Length,
                    ["Consequence"] = ToDouble(ReadField(feature!, "Consequence", []))
                }
            });
        }

        return FeatureCollection(features);
    }

    private static string FeatureCollection(JArray features) =>
        new JObject { ["type"] = "FeatureCollection", ["features"] = features }.ToString(Newtonsoft.Json.Formatting.None);

    /// <summary>
    /// The bounds are inclusive, so an extent that only touches the edge still counts. Example:
    /// XMin 10.2 and XMax 10.4 against MinLon 10.3 and MaxLon 11 overlap.
    /// </summary>
    private static bool Intersects(Envelope extent, NetworkGeometryRequest request) =>
        extent.XMax >= request.MinLon && extent.XMin <= request.MaxLon && extent.YMax >= request.MinLat && extent.YMin <= request.MaxLat;

    /// <summary>
    /// The request's own field name is tried first, then the fallbacks; a missing field gives null.
    /// </summary>
    private static object? ReadField(Row row, string? fieldName, string[] fallbacks)
    {
        // A null or blank request field is dropped, which leaves only the fallbacks.
        foreach (var name in new[] { fieldName }.Concat(fallbacks).Where(name => !string.IsNullOrWhiteSpace(name)))
        {
            if (row.FindField(name!) >= 0)
                return row[name!] is DBNull ? null : row[name!];
        }
        return null;
    }

    /// <summary>
    /// Values go through invariant text, so a number or numeric text such as "12.5" parses, and
    /// anything else gives null.
    /// </summary>
    private static double? ToDouble(object? value) =>
        value is null ? null : double.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
            System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number) ? number : null;

    /// <summary>
    /// A polyline is always written as a MultiLineString even when it has one part. All of a
    /// polygon's rings go into one Polygon, and any other geometry gives null.
    /// </summary>
    private static JObject? ToGeoJson(ArcGIS.Core.Geometry.Geometry geometry)
    {
        return geometry switch
        {
            MapPoint point => new JObject { ["type"] = "Point", ["coordinates"] = Position(point) },
            Multipoint multipoint => new JObject { ["type"] = "MultiPoint", ["coordinates"] = new JArray(multipoint.Points.Select(Position)) },
            Polyline polyline => new JObject { ["type"] = "MultiLineString", ["coordinates"] = new JArray(Paths(polyline)) },
            Polygon polygon => new JObject { ["type"] = "Polygon", ["coordinates"] = new JArray(Paths(polygon)) },
            _ => null
        };
    }

    /// <summary>
    /// Each part becomes one list of positions: the first segment's start, then every segment's end.
    /// </summary>
    private static IEnumerable<JArray> Paths(Multipart multipart) =>
        multipart.Parts.Where(part => part.Count > 0).Select(part =>
            new JArray(new[] { Position(part[0].StartPoint) }.Concat(part.Select(segment => Position(segment.EndPoint)))));

    /// <summary>
    /// Positions are written x first, which after projection means longitude, then latitude.
    /// </summary>
    private static JArray Position(MapPoint point) => new(point.X, point.Y);
}
