/*
 * Serves schema and row queries over a File Geodatabase layer through OGR. Each GetSchema or Query
 * call resolves where the layer lives through FileGdbDataSourceHelper and probes that geodatabase.
 * It then opens a fresh read-only data source and disposes it before returning, so no connection
 * is held between calls. Failures, including provider exceptions, come back as results with Ready
 * false and a reason. With a blank constructor path, the current project's Model.gdb is looked up
 * again on every call.
 */
using OSGeo.OGR;

namespace CyneTra.AssetModule.Service;

public sealed class GdalFileGdbAssetFeatureSource : IAssetFeatureSource
{
    /// <summary>
    /// Source label recorded in the provenance of every successful query.
    /// </summary>
    private const string FileGdbSource = "ProjectPrimaryAssetDataSource";
    private readonly string _modelGdbPath;

    /// <summary>
    /// A null or blank path defers to the current project's geodatabase, which ResolveModelGdbPath
    /// resolves on each call.
    /// </summary>
    public GdalFileGdbAssetFeatureSource(string modelGdbPath)
    {
        _modelGdbPath = modelGdbPath ?? string.Empty;
    }

    public static string ResolveCurrentProjectModelGdbPath()
    {
        return FileGdbDataSourceHelper.ResolveCurrentProjectModelGdbPath();
    }

    public static AssetFeatureSourceReadiness ProbeCurrentProjectModelGdb()
    {
        return FileGdbDataSourceHelper.ProbeCurrentProjectModelGdb();
    }

    public static AssetFeatureSourceReadiness Probe(string modelGdbPath)
    {
        return FileGdbDataSourceHelper.Probe(modelGdbPath);
    }

    /// <summary>
    /// Lists the attribute field names from the OGR layer definition, which holds no geometry
    /// columns, so each field has IsGeometry false and no alias. A layer with zero fields is
    /// reported not ready rather than as an empty schema.
    /// </summary>
    public AssetFeatureSchemaResult GetSchema(string layerName)
    {
        if (string.IsNullOrWhiteSpace(layerName))
        {
            return NotReadySchema("Layer name is required.");
        }

        var layerSource = ResolveLayerSource(layerName);
        // The resolved path may be the plain fallback, which might not exist, so it is probed
        // before opening.
        var readiness = Probe(layerSource.ModelGdbPath);
        if (!readiness.IsReady)
        {
            return NotReadySchema(readiness.Reason ?? "Standalone primary data source is not ready.");
        }

        try
        {
            using var dataSource = Open(layerSource.ModelGdbPath);
            var layer = ResolveLayer(dataSource, layerSource.FeatureClassName);
            if (layer is null)
            {
                return NotReadySchema($"Primary asset layer '{layerName}' is not available in the selected project.");
            }

            var definition = layer.GetLayerDefn();
            var fields = new List<AssetFeatureField>();
            for (var i = 0; i < definition.GetFieldCount(); i++)
            {
                var fieldDefinition = definition.GetFieldDefn(i);
                fields.Add(new AssetFeatureField(
                    Name: fieldDefinition.GetName(),
                    AliasName: null,
                    IsGeometry: false));
            }

            return fields.Count == 0
                ? NotReadySchema($"Primary asset layer '{layerName}' has no readable fields.")
                : new AssetFeatureSchemaResult { Ready = true, Fields = fields };
        }
        catch (Exception ex)
        {
            return NotReadySchema($"Primary asset layer '{layerName}' schema read failed: {FileGdbDataSourceHelper.SanitizeProviderException(ex)}");
        }
    }

    /// <summary>
    /// Returns up to Limit rows after skipping Offset matching features, with the requested fields
    /// read as strings. It collects Limit + 1 rows to learn whether more exist. For Limit 10 and
    /// Offset 5, five features are skipped and up to eleven collected; if eleven arrive, the last
    /// is dropped and Truncated is set. A Limit of 0 or less collects one row only to drop it.
    /// </summary>
    public AssetFeatureQueryResult Query(AssetFeatureQuery request)
    {
        if (request is null)
        {
            return NotReadyQuery("Asset feature query is required.");
        }

        var layerSource = ResolveLayerSource(request.LayerName);
        var readiness = Probe(layerSource.ModelGdbPath);
        if (!readiness.IsReady)
        {
            return NotReadyQuery(readiness.Reason ?? "Standalone primary data source is not ready.");
        }

        try
        {
            using var dataSource = Open(layerSource.ModelGdbPath);
            var layer = ResolveLayer(dataSource, layerSource.FeatureClassName);
            if (layer is null)
            {
                return NotReadyQuery($"Primary asset layer '{request.LayerName}' is not available in the selected project.");
            }

            var filterReadiness = ApplyAttributeFilter(layer, request.WhereClause);
            if (!filterReadiness.Ready)
            {
                return NotReadyQuery(filterReadiness.Reason ?? "Primary asset filter failed.");
            }

            var requestedFields = request.Fields ?? Array.Empty<string>();
            var rows = new List<IReadOnlyDictionary<string, object?>>();
            var skipped = 0;
            var limit = Math.Max(0, request.Limit);
            var targetCount = limit + 1;

            layer.ResetReading();
            Feature? feature;
            while ((feature = layer.GetNextFeature()) is not null)
            {
                // Each OGR feature is disposed after use, including those skipped for Offset and
                // the one that triggers the break.
                using (feature)
                {
                    if (skipped < request.Offset)
                    {
                        skipped++;
                        continue;
                    }

                    if (rows.Count >= targetCount)
                    {
                        break;
                    }

                    // Keys are the requested names, compared case-insensitively. A field absent
                    // from the layer maps to null, and one name requested twice in different case
                    // keeps a single entry.
                    var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                    foreach (var field in requestedFields)
                    {
                        var fieldIndex = feature.GetFieldIndex(field);
                        values[field] = fieldIndex < 0
                            ? null
                            : NormalizeValue(feature.GetFieldAsString(fieldIndex));
                    }

                    rows.Add(values);
                }
            }

            var truncated = rows.Count > limit;
            if (truncated)
            {
                rows.RemoveAt(rows.Count - 1);
            }

            return new AssetFeatureQueryResult
            {
                Ready = true,
                Rows = rows,
                Truncated = truncated,
                Provenance =
                {
                    new AssetDataProvenance(
                        FileGdbSource,
                        $"Primary asset layer '{request.LayerName}' from '{layerSource.FeatureClassName}'")
                }
            };
        }
        catch (Exception ex)
        {
            return NotReadyQuery($"Primary asset layer '{request.LayerName}' query failed: {FileGdbDataSourceHelper.SanitizeProviderException(ex)}");
        }
    }

    /// <summary>
    /// Uses the constructor path if set, otherwise the current project's path, looked up on each
    /// call.
    /// </summary>
    private string ResolveModelGdbPath()
    {
        return string.IsNullOrWhiteSpace(_modelGdbPath)
            ? ResolveCurrentProjectModelGdbPath()
            : _modelGdbPath;
    }

    private FileGdbLayerReference ResolveLayerSource(string layerName)
    {
        return FileGdbDataSourceHelper.ResolveLayerSource(layerName, ResolveModelGdbPath());
    }

    private static DataSource? Open(string modelGdbPath)
    {
        return FileGdbDataSourceHelper.Open(modelGdbPath);
    }

    private static Layer? ResolveLayer(DataSource dataSource, string layerName)
    {
        return FileGdbDataSourceHelper.ResolveLayer(dataSource, layerName);
    }

    /// <summary>
    /// A blank clause means no filter. Otherwise OGR's SetAttributeFilter must return 0 (no error);
    /// any other code gives a not-ready result whose reason quotes the clause.
    /// </summary>
    private static AssetFeatureQueryResult ApplyAttributeFilter(Layer layer, string? whereClause)
    {
        if (string.IsNullOrWhiteSpace(whereClause))
        {
            return new AssetFeatureQueryResult { Ready = true };
        }

        var result = layer.SetAttributeFilter(whereClause);
        return result == 0
            ? new AssetFeatureQueryResult { Ready = true }
            : NotReadyQuery($"Primary asset filter is invalid: {whereClause}");
    }

    /// <summary>
    /// Empty strings become null, so empty values read the same as fields absent from the layer.
    /// </summary>
    private static object? NormalizeValue(string? value)
    {
        return string.IsNullOrEmpty(value) ? null : value;
    }

    private static AssetFeatureSchemaResult NotReadySchema(string reason)
        => new() { Ready = false, Reason = reason };

    private static AssetFeatureQueryResult NotReadyQuery(string reason)
        => new() { Ready = false, Reason = reason };
}
