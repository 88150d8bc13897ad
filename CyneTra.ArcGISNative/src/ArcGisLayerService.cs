/*
 * Reads summaries of a map's feature layers and copies feature layers, with all map access on the
 * ArcGIS Pro QueuedTask worker. The public reader must already be running on that worker and
 * throws otherwise. It filters layers by name, reads each remaining layer through the private
 * single-layer reader, filters by geometry type and sorts the result. The single-layer reader
 * turns any read failure into an entry marked unreadable instead of throwing, so one broken layer
 * does not stop the listing.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

namespace CyneTra.ArcGISNative;

/// <summary>
/// Enumerates and copies native ArcGIS Pro map layers on the QueuedTask worker.
/// </summary>
public static class ArcGisLayerService
{
    /// <summary>
    /// Guards the synchronous readers: a call from any thread other than the QueuedTask worker
    /// fails at once with InvalidOperationException.
    /// </summary>
    private static void RequireWorker()
    {
        if (!QueuedTask.OnWorker)
            throw new InvalidOperationException("ArcGIS worker thread required.");
    }

    /// <summary>
    /// The copy is queued on the worker, so callers may be on any thread. The cast throws if the
    /// copied layer is not a FeatureLayer, and index is handed to CopyLayer as the insertion
    /// position.
    /// </summary>
    public static Task<FeatureLayer> CopyFeatureLayerAsync(
        FeatureLayer feature, Map map, string name, int index = 0
    ) => QueuedTask.Run(() =>
    {
        var copy = (FeatureLayer)LayerFactory.Instance.CopyLayer(feature, map, index);
        copy.SetName(name);
        return copy;
    });

    public static IReadOnlyList<ArcGisFeatureLayerInfo> ReadFeatureLayersOnWorker(
        Map map,
        bool includeFields,
        bool includeCount,
        string? nameContains = null,
        string? geometryType = null,
        CancellationToken cancellationToken = default)
    {
        RequireWorker();
        var candidates = new List<ArcGisFeatureLayerInfo>();

        // Prefiltering avoids reading attributes or row counts for unrelated layers.
        foreach (var layer in map.GetLayersAsFlattenedList().OfType<FeatureLayer>())
        {
            // Checked once per layer, so cancelling stops between layers, not inside one layer's
            // read.
            cancellationToken.ThrowIfCancellationRequested();
            // Case-insensitive substring match; a null or blank filter keeps every layer.
            if (!string.IsNullOrWhiteSpace(nameContains) &&
                layer.Name.IndexOf(nameContains, StringComparison.OrdinalIgnoreCase) < 0)
                continue;

            // The geometry filter needs the read result, so it can only run after this read.
            var info = ReadFeatureLayerOnWorker(layer, includeFields, includeCount,
                includeLegacySource: true);
            // Compared with the stripped shape name, so a filter of "Polygon" matches a layer
            // whose shape type reads esriGeometryPolygon; a blank filter keeps all.
            if (!string.IsNullOrWhiteSpace(geometryType) &&
                !string.Equals(info.GeometryType, geometryType, StringComparison.OrdinalIgnoreCase))
                continue;
            candidates.Add(info);
        }

        // OrderBy is stable, so names that are equal ignoring case keep their flattened map order.
        IReadOnlyList<ArcGisFeatureLayerInfo> layers = candidates
            .OrderBy(layer => layer.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        return layers;
    }

    /// <summary>Reads one feature layer without opening the rest of a map.</summary>
    private static ArcGisFeatureLayerInfo ReadFeatureLayerOnWorker(
        FeatureLayer layer,
        bool includeFields,
        bool includeCount,
        bool includeLegacySource)
    {
        // Any exception while opening or reading the table becomes an unreadable entry rather than
        // propagating to the caller.
        try
        {
            using var table = layer.GetTable();
            if (table is null)
                return UnreadableFeature(layer, includeLegacySource,
                    "The layer does not have an accessible feature class.");

            var definition = table.GetDefinition();
            try
            {
                var fields = includeFields
                    ? definition.GetFields()
                        .Select(field => new ArcGisFeatureLayerFieldInfo(
                            field.Name, field.FieldType.ToString()))
                        .ToArray()
                    : Array.Empty<ArcGisFeatureLayerFieldInfo>();

                // Strip the "esriGeometry" prefix from the shape type name.
                var dotted = layer.ShapeType.ToString();
                // For example, esriGeometryPolyline becomes Polyline, while a name without the
                // prefix is kept unchanged.
                var geometryType = dotted.StartsWith("esriGeometry", StringComparison.Ordinal)
                    ? dotted["esriGeometry".Length..]
                    : dotted;

                return new ArcGisFeatureLayerInfo(
                    Name: layer.Name,
                    FeatureClassName: table.GetName(),
                    GeometryType: geometryType,
                    ObjectIdField: definition.GetObjectIDField(),
                    Visible: layer.IsVisible,
                    Readable: true,
                    Source: includeLegacySource ? layer.GetPath()?.ToString() : null,
                    FeatureCount: includeCount ? table.GetCount() : null,
                    Fields: fields,
                    Error: null);
            }
            finally
            {
                (definition as IDisposable)?.Dispose();
            }
        }
        catch (Exception exception)
        {
            // The exception text is exposed only when source paths are included; otherwise a fixed
            // phrase replaces it.
            return UnreadableFeature(layer, includeLegacySource,
                "The feature layer could not be read. " +
                (includeLegacySource ? exception.Message : "Native source unavailable."));
        }
    }

    private static ArcGisFeatureLayerInfo UnreadableFeature(
        FeatureLayer layer, bool includeLegacySource, string error) => new(
            Name: layer.Name,
            FeatureClassName: null,
            GeometryType: null,
            ObjectIdField: null,
            Visible: layer.IsVisible,
            Readable: false,
            Source: includeLegacySource ? layer.GetPath()?.ToString() : null,
            FeatureCount: null,
            Fields: Array.Empty<ArcGisFeatureLayerFieldInfo>(),
            Error: error);
}
