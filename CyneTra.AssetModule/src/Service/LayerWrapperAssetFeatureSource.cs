/*
 * Reads the schema and rows of a map feature layer through LayerWrapper, blocking synchronously on
 * each asynchronous call. Both public methods report a missing layer, an empty result or an
 * exception as a not-ready result with a reason, rather than throwing. Query searches with the
 * requested fields as a projection and, if no cursor comes back, searches again without it. It
 * then walks the cursor on QueuedTask to apply the offset and limit, and normalizes each requested
 * field value into a case-insensitive row dictionary with provenance.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Field = ArcGIS.Core.Data.Field;
using FeatureLayer = ArcGIS.Desktop.Mapping.FeatureLayer;

namespace CyneTra.AssetModule.Service;

public sealed class LayerWrapperAssetFeatureSource : IAssetFeatureSource
{
    public AssetFeatureSchemaResult GetSchema(string layerName)
    {
        if (string.IsNullOrWhiteSpace(layerName))
        {
            return NotReadySchema("Layer name is required.");
        }

        try
        {
            // These markers come before and after the layer lookup, so the diagnostics show
            // whether the lookup finished.
            NotebookReadDiagnostics.Write("schema_layer_lookup_begin");
            var featureLayer = LayerWrapper.GetFeatureLayer(layerName);
            NotebookReadDiagnostics.Write("schema_layer_lookup_complete");
            if (featureLayer is null)
            {
                return NotReadySchema($"Mapped feature layer '{layerName}' is not available in the active map.");
            }

            // Blocking with GetResult rethrows failures unwrapped, so the catch below receives the
            // real exception message.
            var fields = LayerWrapper.GetFields(featureLayer).GetAwaiter().GetResult();
            if (fields is null || fields.Count == 0)
            {
                return NotReadySchema($"Mapped feature layer '{layerName}' field schema is not available.");
            }

            // A field is flagged as geometry only when its type is FieldType.Geometry.
            return new AssetFeatureSchemaResult
            {
                Ready = true,
                Fields = fields
                    .Select(field => new AssetFeatureField(
                        field.Name,
                        field.AliasName,
                        field.FieldType == FieldType.Geometry))
                    .ToList()
            };
        }
        catch (Exception ex)
        {
            NotebookReadDiagnostics.Write("schema_error");
            return NotReadySchema($"Mapped feature layer '{layerName}' schema read failed: {ex.Message}");
        }
    }

    public AssetFeatureQueryResult Query(AssetFeatureQuery request)
    {
        if (request is null)
        {
            return NotReadyQuery("Asset feature query is required.");
        }

        try
        {
            var featureLayer = LayerWrapper.GetFeatureLayer(request.LayerName);
            if (featureLayer is null)
            {
                return NotReadyQuery($"Mapped feature layer '{request.LayerName}' is not available in the active map.");
            }

            // An empty string is passed when no fields are requested, so the first search has no
            // projection and cannot be retried.
            var subFields = request.Fields is { Count: > 0 } ? string.Join(",", request.Fields) : string.Empty;
            var cursor = LayerWrapper.Search(featureLayer, request.WhereClause ?? string.Empty, subFields).GetAwaiter().GetResult();
            var retriedWithoutSubFields = false;
            // The retry runs only when a projection was requested, and its success is recorded for
            // the provenance added below.
            if (cursor is null && !string.IsNullOrWhiteSpace(subFields))
            {
                cursor = LayerWrapper.Search(featureLayer, request.WhereClause ?? string.Empty, string.Empty).GetAwaiter().GetResult();
                retriedWithoutSubFields = cursor is not null;
            }
            if (cursor is null)
            {
                return NotReadyQuery($"Mapped feature layer '{request.LayerName}' search returned no cursor.");
            }

            var rows = new List<IReadOnlyDictionary<string, object?>>();
            var skipped = 0;
            // A negative limit is clamped to 0. Reading one row past the limit shows whether more
            // rows exist: with Limit 10, up to 11 rows are collected, and if an 11th arrives,
            // Truncated is set and that row is dropped.
            var limit = Math.Max(0, request.Limit);
            var readLimit = limit + 1;
            // The cursor is read and disposed inside QueuedTask.Run, and the caller blocks until
            // it finishes before reading rows.
            QueuedTask.Run(() =>
            {
                using (cursor)
                {
                    while (cursor.MoveNext())
                    {
                        // The first Offset rows are consumed and discarded. With Offset 20 and
                        // Limit 10, rows 21 to 31 are read.
                        if (skipped < request.Offset)
                        {
                            skipped++;
                            continue;
                        }
                        if (rows.Count >= readLimit)
                        {
                            break;
                        }
                        var row = cursor.Current;
                        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                        // Only the requested fields are copied, even after the unprojected retry.
                        // With no requested fields, each row is an empty dictionary that still
                        // counts toward the limit.
                        foreach (var field in request.Fields ?? Enumerable.Empty<string>())
                        {
                            var ordinal = row.FindField(field);
                            // FindField returns a negative ordinal for a field the row lacks, and
                            // that field is stored as null instead of raising an error.
                            values[field] = ordinal >= 0 ? NormalizeValue(row[ordinal]) : null;
                        }
                        rows.Add(values);
                    }
                }
            }).GetAwaiter().GetResult();

            // True only when the extra limit+1 row was read.
            var truncated = rows.Count > limit;
            if (truncated)
            {
                rows.RemoveAt(rows.Count - 1);
            }

            var result = new AssetFeatureQueryResult
            {
                Ready = true,
                Rows = rows,
                Truncated = truncated,
                Provenance =
                {
                    new AssetDataProvenance("LayerWrapper.Search", $"Feature layer '{request.LayerName}'")
                }
            };
            if (retriedWithoutSubFields)
            {
                result.Provenance.Add(new AssetDataProvenance(
                    "LayerWrapper.Search",
                    "LayerWrapper.Search returned no cursor for requested subfields; retried without subfield projection."));
            }

            return result;
        }
        catch (Exception ex)
        {
            // request is non-null here, so its LayerName can be used in the message.
            return NotReadyQuery($"Mapped feature layer '{request.LayerName}' search failed: {ex.Message}");
        }
    }

    private static AssetFeatureSchemaResult NotReadySchema(string reason) => new()
    {
        Ready = false,
        Reason = reason
    };

    private static AssetFeatureQueryResult NotReadyQuery(string reason) => new()
    {
        Ready = false,
        Reason = reason
    };

    /// <summary>
    /// Null and DBNull become null, enums become their name, and other TypeCode.Object values
    /// become their ToString() text, except Guid and TimeSpan. Strings, DateTime and primitive
    /// values pass through unchanged.
    /// </summary>
    private static object? NormalizeValue(object? value)
    {
        if (value is null || value == DBNull.Value)
        {
            return null;
        }

        var type = value.GetType();
        // The enum check comes first because an enum's TypeCode is that of its underlying integer,
        // so the later check would pass it through unchanged.
        if (type.IsEnum)
        {
            return value.ToString();
        }

        return Type.GetTypeCode(type) == TypeCode.Object && value is not Guid and not TimeSpan
            ? value.ToString()
            : value;
    }
}
