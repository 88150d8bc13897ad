/*
 * Turns a loaded sewer (SWMM) or water model into one JSON object with an "assets" array of layers
 * and a "warnings" array, where each layer carries a GeoJSON FeatureCollection in WGS84. The
 * public overloads build a fixed layer list and choose a projection delegate. The private
 * BuildJson first maps the asset IDs of topology-node layers to their first coordinate, then calls
 * WriteLayer for each layer in order. WriteLayer checks IDs and geometry, gathers all vertices of
 * a layer into one list for a single projection call, and writes features by offset into the
 * projected result. Asset properties are read by reflection, by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// Converts a loaded model into the strict GeoJSON/WGS84 contract consumed by
/// the AquaView bundle.
/// </summary>
internal static class AquaViewSewerGeometry
{
    /// <summary>
    /// Receives the model WKID and a layer's raw vertices and must return the same number of WGS84
    /// points in order; WriteLayer treats a null result as a projection failure.
    /// </summary>
    internal delegate IReadOnlyList<MapDisplayCoordinatePoint> ProjectCoordinates(
        int wkid,
        IReadOnlyList<MapDisplayCoordinatePoint> coordinates);

    /// <summary>
    /// A Standalone host projects locally through GDAL and throws on failure; any other host kind
    /// uses the projection service.
    /// </summary>
    internal static string BuildJson(
        SWMMModelInfo model,
        AquaViewHostKind hostKind,
        Action<string, int, int>? progress = null) => BuildJson(
            model,
            hostKind == AquaViewHostKind.Standalone
                ? new ProjectCoordinates(ProjectStandaloneToWgs84)
                : new ProjectCoordinates(ProjectToWgs84),
            progress);

    /// <summary>
    /// A null projection falls back to ProjectToWgs84 inside the private BuildJson.
    /// </summary>
    internal static string BuildJson(
        SWMMModelInfo model,
        ProjectCoordinates? project = null,
        Action<string, int, int>? progress = null) =>
        BuildJson(model.WKid, Layers(model), project, progress);

    internal static string BuildJson(
        CyneTra.Core.Water.WaterModelInfo model,
        AquaViewHostKind hostKind,
        Action<string, int, int>? progress = null)
    {
        var wkid = model.WKid;
        // Collections that are null become empty arrays. Only the three node layers index
        // coordinates that pump, valve and pipe endpoints can borrow, and the "water" domain
        // yields layer IDs such as "water-pipe".
        var layers = new[]
        {
            new Layer("Junction", "point", true, true, (IEnumerable?)model.Junctions ?? Array.Empty<object>(), "water"),
            new Layer("Tank", "point", true, true, (IEnumerable?)model.Tanks ?? Array.Empty<object>(), "water"),
            new Layer("Reservoir", "point", true, true, (IEnumerable?)model.Reservoirs ?? Array.Empty<object>(), "water"),
            new Layer("Pump", "line", false, true, (IEnumerable?)model.Pumps ?? Array.Empty<object>(), "water"),
            new Layer("Valve", "line", false, true, (IEnumerable?)model.Valves ?? Array.Empty<object>(), "water"),
            new Layer("Pipe", "line", false, true, (IEnumerable?)model.Pipes ?? Array.Empty<object>(), "water")
        };
        return BuildJson(
            wkid,
            layers,
            hostKind == AquaViewHostKind.Standalone
                ? new ProjectCoordinates(ProjectStandaloneToWgs84)
                : new ProjectCoordinates(ProjectToWgs84),
            progress);
    }

    private static string BuildJson(
        int wkid,
        Layer[] layers,
        ProjectCoordinates? project,
        Action<string, int, int>? progress)
    {
        project ??= new ProjectCoordinates(ProjectToWgs84);
        // Ordinal, case-sensitive keys, unlike the case-insensitive duplicate check that
        // WriteLayer applies within a single layer.
        var topologyNodes = new Dictionary<string, AquaViewMapDisplayPoint2D?>(
            StringComparer.Ordinal);
        foreach (var layer in layers.Where(layer => layer.TopologyNode))
        {
            foreach (var item in layer.Items)
            {
                var id = Text(item, "AssetId");
                var point = AquaViewModelGeometry
                    .ReadCoordinates(item, false, out _)
                    .FirstOrDefault();
                // An ID that appears more than once across node layers is set to null, so a link
                // naming it gets no endpoint; for example, Junction "J1" plus Outfall "J1" gives
                // null for "J1".
                if (!topologyNodes.TryAdd(id, point))
                    topologyNodes[id] = null;
            }
        }

        var warnings = new List<string>();
        using var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(buffer))
        {
            writer.WriteStartObject();
            writer.WriteStartArray("assets");
            foreach (var layer in layers)
            {
                // The count only feeds progress reporting; an enumerable that is not an
                // ICollection is walked one extra time to get it.
                var itemCount = (layer.Items as ICollection)?.Count ?? layer.Items.Cast<object>().Count();
                // Progress is reported only at the start and end of each layer, never per item.
                progress?.Invoke(layer.Name, 0, itemCount);
                WriteLayer(writer, wkid, layer, topologyNodes, project, warnings);
                progress?.Invoke(layer.Name, itemCount, itemCount);
            }
            writer.WriteEndArray();
            writer.WriteStartArray("warnings");
            foreach (var warning in warnings) writer.WriteStringValue(warning);
            writer.WriteEndArray();
            writer.WriteEndObject();
        }
        // The writer is disposed, and so flushed, when its using block closes, before the buffer
        // is read. GetBuffer can return spare capacity, so Length limits the decode, and checked
        // throws if the length exceeds int range.
        return Encoding.UTF8.GetString(buffer.GetBuffer(), 0, checked((int)buffer.Length));
    }

    /// <summary>
    /// Kind is "point", "line" or "polygon". TopologyNode marks layers whose points are indexed as
    /// link endpoints, and Enabled is written out as the layer's "enabled" flag.
    /// </summary>
    private sealed record Layer(
        string Name,
        string Kind,
        bool TopologyNode,
        bool Enabled,
        IEnumerable Items,
        string Domain = "sewer")
    {
        /// <summary>
        /// For example, Domain "sewer" and Name "Conduit" give "sewer-conduit".
        /// </summary>
        internal string Id => $"{Domain}-{Name.ToLowerInvariant()}";
    }

    /// <summary>
    /// WKID 4326 is already WGS84 and passes through unchanged; otherwise the service result's
    /// Coordinates are returned, or null if the service returns null.
    /// </summary>
    private static IReadOnlyList<MapDisplayCoordinatePoint>? ProjectToWgs84(
        int wkid,
        IReadOnlyList<MapDisplayCoordinatePoint> coordinates) => wkid == 4326
            ? coordinates
            : MapDisplayCoordinateProjectionService
                .TryProjectToWgs84(
                    wkid,
                    coordinates,
                    false)?
                .Coordinates;

    /// <summary>
    /// Unlike ProjectToWgs84, this throws instead of returning null when projection is impossible.
    /// </summary>
    private static IReadOnlyList<MapDisplayCoordinatePoint> ProjectStandaloneToWgs84(
        int wkid,
        IReadOnlyList<MapDisplayCoordinatePoint> coordinates)
    {
        if (wkid == 4326) return coordinates;
        if (wkid <= 0)
            throw new InvalidOperationException(
                "Model geometry has no coordinate reference for standalone projection.");
        CyneTra.AssetModule.Infrastructure.GdalRuntime.EnsureConfigured();
        using var source = new OSGeo.OSR.SpatialReference(string.Empty);
        using var target = new OSGeo.OSR.SpatialReference(string.Empty);
        // 102100 is the Esri WKID for Web Mercator, so it is imported as EPSG 3857. A non-zero
        // return from either import is an error code.
        if (source.ImportFromEPSG(wkid == 102100 ? 3857 : wkid) != 0 ||
            target.ImportFromEPSG(4326) != 0)
            throw new InvalidOperationException(
                $"Model coordinate reference WKID {wkid} is unavailable for standalone projection.");
        // Traditional GIS order keeps X as longitude and Y as latitude; without it, EPSG 4326
        // would use latitude-first axis order and the output would come out swapped.
        source.SetAxisMappingStrategy(OSGeo.OSR.AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
        target.SetAxisMappingStrategy(OSGeo.OSR.AxisMappingStrategy.OAMS_TRADITIONAL_GIS_ORDER);
        using var options = new OSGeo.OSR.CoordinateTransformationOptions();
        using var transformation = new OSGeo.OSR.CoordinateTransformation(
            source,
            target,
            options);
        var result = new MapDisplayCoordinatePoint[coordinates.Count];
        // One reusable buffer receives x, y, z and t for each transformed point; z and t are
        // passed as 0 and only x and y are kept.
        var point = new double[4];
        for (var index = 0; index < coordinates.Count; index++)
        {
            var coordinate = coordinates[index];
            if (transformation.TransformPointWithErrorCode(
                    point,
                    coordinate.X,
                    coordinate.Y,
                    0,
                    0) != 0)
                throw new InvalidOperationException(
                    $"Model coordinates in WKID {wkid} could not be projected to WGS84.");
            result[index] = new MapDisplayCoordinatePoint(point[0], point[1]);
        }
        return result;
    }

    private static void WriteLayer(
        Utf8JsonWriter writer,
        int wkid,
        Layer layer,
        IReadOnlyDictionary<string, AquaViewMapDisplayPoint2D?> nodes,
        ProjectCoordinates project,
        List<string> warnings)
    {
        var features = new List<Feature>();
        var raw = new List<MapDisplayCoordinatePoint>();
        var invalid = 0;
        // Case-insensitive, so "C1" and "c1" in the same layer count as duplicates.
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in layer.Items)
        {
            var id = Text(item, "AssetId");
            // A blank ID (a missing AssetId property also reads as empty) or a repeated ID aborts
            // the whole build.
            if (string.IsNullOrWhiteSpace(id) || !ids.Add(id))
                throw new InvalidOperationException(
                    $"{layer.Domain} {layer.Name} geometry has an empty or duplicate asset ID.");
            // An item for which ReadCoordinates sets the out flag to true is counted as invalid
            // below.
            var coordinates = AquaViewModelGeometry.ReadCoordinates(item, false, out var compatible);
            // Line layers pass the indexed coordinates of their from and to nodes, which may be
            // null when the node is unknown or ambiguous.
            var composed = AquaViewModelGeometry.ComposeCoordinates(
                layer.TopologyNode,
                coordinates,
                layer.Kind == "line" ? Node("FromNodeId") : null,
                layer.Kind == "line" ? Node("ToNodeId") : null);
            // The vertex minimum is 1 for points, 2 for lines and 3 for polygons, and polygons
            // must also have at least three distinct XY positions.
            var minimum = layer.Kind == "point" ? 1 : layer.Kind == "line" ? 2 : 3;
            if (compatible || composed.Count < minimum ||
                (layer.Kind == "polygon" &&
                 composed.Select(point => (point.X, point.Y)).Distinct().Take(3).Count() < 3))
            {
                invalid++;
                continue;
            }

            // A point feature keeps only its first composed coordinate.
            var count = layer.Kind == "point" ? 1 : composed.Count;
            // The offset records where this feature's vertices begin in the shared list; a first
            // conduit with 3 vertices gets offset 0, and the next one gets offset 3.
            features.Add(new Feature(item, id, raw.Count, count));
            for (var offset = 0; offset < count; offset++)
                raw.Add(new MapDisplayCoordinatePoint(composed[offset].X, composed[offset].Y));

            AquaViewMapDisplayPoint2D? Node(string property) =>
                nodes.TryGetValue(Text(item, property), out var node) ? node : null;
        }

        // An empty layer skips projection altogether; otherwise the whole layer is projected in
        // one call.
        var projected = raw.Count == 0 ? raw : project(wkid, raw)
            ?? throw new InvalidOperationException(
                $"{layer.Domain} {layer.Name} model coordinates could not be projected to WGS84.");
        // A changed point count, a non-finite value, or a longitude outside ±180 or latitude
        // outside ±90 fails the whole build.
        if (projected.Count != raw.Count ||
            projected.Any(point => !double.IsFinite(point.X) || !double.IsFinite(point.Y) ||
                point.X is < -180 or > 180 || point.Y is < -90 or > 90))
            throw new InvalidOperationException(
                $"{layer.Domain} {layer.Name} geometry projection returned invalid coordinates.");
        // Skipped assets are reported as a warning and do not abort the build.
        if (invalid > 0)
            warnings.Add(
                $"{layer.Name}: {invalid} model assets have missing or invalid geometry and could not be drawn.");

        writer.WriteStartObject();
        writer.WriteString("id", layer.Id);
        writer.WriteString("label", layer.Name);
        writer.WriteBoolean("enabled", layer.Enabled);
        writer.WriteString("geometryKind", layer.Kind);
        writer.WriteString("color", layer.Kind == "line" ? "#155E75" : "#0e8aa6");
        writer.WriteString("lineStyle", "solid");
        writer.WriteString("pointSymbol", "circle");
        writer.WriteStartObject("geoJson");
        writer.WriteString("type", "FeatureCollection");
        writer.WriteStartArray("features");
        foreach (var feature in features)
        {
            writer.WriteStartObject();
            writer.WriteString("type", "Feature");
            writer.WriteString("id", feature.Id);
            writer.WriteStartObject("properties");
            writer.WriteString("assetType", layer.Id);
            writer.WriteString("label", layer.Name);
            writer.WriteString("assetId", feature.Id);
            writer.WriteString("objectId", ObjectId(feature.Model));
            // Active is written as false only when the model has an Active property that is bool
            // false; a missing or non-bool value gives true.
            writer.WriteBoolean("Active", Value(feature.Model, "Active") is not bool enabled || enabled);
            // Length is converted to an invariant string and parsed back, so numeric types and
            // numeric strings both work; a missing, unparsable, NaN or infinite value is written
            // as null.
            if (Value(feature.Model, "Length") is { } lengthValue && double.TryParse(
                    Convert.ToString(lengthValue, CultureInfo.InvariantCulture),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out var length) && double.IsFinite(length))
                writer.WriteNumber("length", length);
            else
                writer.WriteNull("length");
            writer.WriteEndObject();
            writer.WriteStartObject("geometry");
            writer.WriteString(
                "type",
                layer.Kind == "point" ? "Point" : layer.Kind == "line" ? "LineString" : "Polygon");
            writer.WritePropertyName("coordinates");
            if (layer.Kind == "point")
            {
                WritePoint(writer, projected[feature.Offset]);
            }
            else
            {
                writer.WriteStartArray();
                // A polygon holds exactly one ring, which adds one extra level of array nesting.
                if (layer.Kind == "polygon") writer.WriteStartArray();
                for (var offset = 0; offset < feature.Count; offset++)
                    WritePoint(writer, projected[feature.Offset + offset]);
                if (layer.Kind == "polygon")
                {
                    var first = projected[feature.Offset];
                    var last = projected[feature.Offset + feature.Count - 1];
                    // GeoJSON rings must be closed, so the first vertex is repeated only when the
                    // last vertex differs from it.
                    if (first.X != last.X || first.Y != last.Y) WritePoint(writer, first);
                    writer.WriteEndArray();
                }
                writer.WriteEndArray();
            }
            writer.WriteEndObject();
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
        writer.WriteEndObject();
    }

    private static void WritePoint(
        Utf8JsonWriter writer,
        MapDisplayCoordinatePoint point)
    {
        writer.WriteStartArray();
        writer.WriteNumberValue(point.X);
        writer.WriteNumberValue(point.Y);
        writer.WriteEndArray();
    }

    /// <summary>
    /// Looks up a public instance property by name on the runtime type; if no such property exists,
    /// the result is null.
    /// </summary>
    private static object? Value(object item, string property) => item
        .GetType()
        .GetProperty(property)
        ?.GetValue(item);

    /// <summary>
    /// A missing property or a null value becomes an empty string.
    /// </summary>
    private static string Text(object item, string property) => Convert.ToString(
        Value(item, property),
        CultureInfo.InvariantCulture) ?? string.Empty;

    private static string? ObjectId(object item)
    {
        // Returns the value of the first key, in ElmInfo enumeration order, that matches OBJECTID,
        // FID or OID ignoring case.
        if (Value(item, "ElmInfo") is not ElementInfo info) return null;
        foreach (var kvp in info.ElmInfo)
            if (kvp.Key.Equals("OBJECTID", StringComparison.OrdinalIgnoreCase) ||
                kvp.Key.Equals("FID", StringComparison.OrdinalIgnoreCase) ||
                kvp.Key.Equals("OID", StringComparison.OrdinalIgnoreCase))
                return Convert.ToString(kvp.Value, CultureInfo.InvariantCulture);
        return null;
    }

    /// <summary>
    /// Offset and Count locate this feature's vertices in the layer's projected list.
    /// </summary>
    private sealed record Feature(object Model, string Id, int Offset, int Count);
    /// <summary>
    /// Array order sets the output order of the layers. Junction, Outfall, Divider and Storage are
    /// the topology nodes for link endpoints, while Raingage is drawn as points but never indexed.
    /// </summary>
    private static Layer[] Layers(SWMMModelInfo model) => new Layer[]
    {
        new("Junction", "point", true, true, (IEnumerable?)model.Junctions ?? Enumerable.Empty<Junction>(), "sewer"),
        new("Outfall", "point", true, true, (IEnumerable?)model.Outfalls ?? Enumerable.Empty<Outfall>(), "sewer"),
        new("Divider", "point", true, false, (IEnumerable?)model.Dividers ?? Enumerable.Empty<Divider>(), "sewer"),
        new("Storage", "point", true, true, (IEnumerable?)model.Storages ?? Enumerable.Empty<Storage>(), "sewer"),
        new("Pump", "line", false, true, (IEnumerable?)model.Pumps ?? Enumerable.Empty<Pump>(), "sewer"),
        new("Orifice", "line", false, false, (IEnumerable?)model.Orifices ?? Enumerable.Empty<Orifice>(), "sewer"),
        new("Weir", "line", false, false, (IEnumerable?)model.Weirs ?? Enumerable.Empty<Weir>(), "sewer"),
        new("Outlet", "line", false, false, (IEnumerable?)model.Outlets ?? Enumerable.Empty<Outlet>(), "sewer"),
        new("Conduit", "line", false, true, (IEnumerable?)model.Conduits ?? Enumerable.Empty<Conduit>(), "sewer"),
        new("Subcatchment", "polygon", false, false, (IEnumerable?)model.Subcatchments ?? Enumerable.Empty<Subcatchment>(), "sewer"),
        new("Raingage", "point", false, false, (IEnumerable?)model.Raingages ?? Enumerable.Empty<Raingage>(), "sewer")
    };
}
