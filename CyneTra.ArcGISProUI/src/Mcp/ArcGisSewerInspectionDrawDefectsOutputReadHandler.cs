/*
 * Reads the defect layers drawn into the active ArcGIS map and returns their field lists, filtered
 * and paged rows, and optional geometry summaries as a read result. Read checks the capability id,
 * parses the options and requires an active map, then runs ReadOnWorker on the QueuedTask worker.
 * ReadOnWorker works out which of the three known layer identities were requested and looks each
 * one up by name in the map. A layer with exactly one match goes to ReadLayer, which checks the
 * feature class, builds a where clause, counts matching rows and pages through them. The per-layer
 * outcomes are gathered into one payload whose totals and Complete flag summarize them.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Domain.SecondaryData;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Stateless handler for a single capability id; every helper is static and the only shared data
/// are the read-only tables below.
/// </summary>
internal sealed class ArcGisSewerInspectionDrawDefectsOutputReadHandler : IReadHandler
{
    /// <summary>
    /// Also used as the provenance capability id and for the invalid-request result built on the
    /// worker, where no request is in scope.
    /// </summary>
    private const string DrawDefectsOutputReadCapabilityId = "asset.inspection.drawDefectsOutput.read";

    /// <summary>
    /// Each entry holds the kind, the map layer name and the feature class name. All three are
    /// matched literally against requests, map layer names and dataset names. When no layers are
    /// requested, this array's order is the order of Layers in the payload.
    /// </summary>
    private static readonly DefectLayerIdentity[] ExpectedLayers =
    {
        new("point", "Pipe Defects", "DefectPoint"),
        new("connection", "Connections", "DefectConnection"),
        new("continuous", "Continous", "DefectContinous")
    };

    /// <summary>
    /// Used only when the request names no fields; names the layer lacks are skipped without error.
    /// </summary>
    private static readonly string[] DefaultEvidenceFields =
    {
        "AssetID", "InspectionName", "InspectionID", "ConditionID", "ConditionIDs", "PACP_Code", "Distance", "Continuous", "Score",
        "Clock_At_From", "Clock_To", "RehabMethod", "RehabLength", "RehabCost"
    };

    /// <summary>
    /// Checks only for an active map, with the same message Read gives when the map is absent.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        MapView? mapView = MapView.Active;
        return mapView?.Map is null
            ? CapabilityAvailability.Unavailable("An active ArcGIS map is required to read drawn inspection defects.")
            : CapabilityAvailability.Available();
    }

    /// <summary>
    /// Ordinal comparison, so the id must match exactly, including case.
    /// </summary>
    public bool CanHandle(string capabilityId) =>
        string.Equals(capabilityId, DrawDefectsOutputReadCapabilityId, StringComparison.Ordinal);

    public ReadResult Read(ReadRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ReadResult.NotSupported(request.CapabilityId);
        }

        // When the parser supplies a structured validation error, it is passed on with the reason;
        // otherwise only the reason is returned.
        if (!SewerInspectionDrawDefectsOutputReadOptions.TryParse(request.Arguments, out SewerInspectionDrawDefectsOutputReadOptions options, out string invalidReason, out ArgumentValidationError? validationError))
        {
            return validationError is null
                ? ReadResult.InvalidRequest(request.CapabilityId, invalidReason)
                : ReadResult.InvalidRequest(request.CapabilityId, invalidReason, validationError);
        }

        // Looked up again rather than relying on GetAvailability, because the active view can
        // change between calls.
        Map? map = MapView.Active?.Map;
        if (map is null)
        {
            return NotReady("An active ArcGIS map is required to read drawn inspection defects.");
        }

        try
        {
            request.CancellationToken.ThrowIfCancellationRequested();
            // Runs inline when already on the QueuedTask worker; otherwise it queues the read and
            // blocks the calling thread until the result is ready.
            return QueuedTask.OnWorker
                ? ReadOnWorker(map, options, request.CancellationToken)
                : QueuedTask.Run(() => ReadOnWorker(map, options, request.CancellationToken), TaskCreationOptions.None).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            // Cancellation from the caller's own token is rethrown. Any other exception, including
            // a cancellation not tied to this token, becomes a NotReady result carrying its
            // message.
            throw;
        }
        catch (Exception ex)
        {
            return NotReady($"Drawn CCTV defect output could not be read. {ex.Message}");
        }
    }

    private static ReadResult ReadOnWorker(Map map, SewerInspectionDrawDefectsOutputReadOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // One unknown layer name makes the whole request invalid before the map is searched.
        if (!TryResolveRequestedLayers(options.Layers, out IReadOnlyList<DefectLayerIdentity> resolvedLayers, out string layerError))
        {
            return ReadResult.InvalidRequest(DrawDefectsOutputReadCapabilityId, layerError);
        }

        var layerResults = new List<DefectLayerReadResult>();
        foreach (DefectLayerIdentity identity in resolvedLayers)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The recursive search also finds layers nested in group layers; non-feature layers
            // with the same name are ignored. No match gives Missing, several give Ambiguous, and
            // only a single match is read.
            FeatureLayer[] matches = map.FindLayers(identity.LayerName, true).OfType<FeatureLayer>().ToArray();
            layerResults.Add(matches.Length switch
            {
                0 => DefectLayerReadResult.Missing(identity),
                > 1 => DefectLayerReadResult.Ambiguous(identity, matches.Length),
                _ => ReadLayer(matches[0], identity, options, cancellationToken)
            });
        }

        // Unreadable results also have Found set, so a layer that was located but failed still
        // counts here; Missing and Ambiguous results do not.
        int foundLayerCount = layerResults.Count(static layer => layer.Found);
        // GroupLayerPresent is informational only, since the layer search above covers the whole
        // map whether or not the group exists.
        var payload = new DrawDefectsOutputReadPayload
        {
            MapName = map.Name,
            GroupLayerPresent = map.FindLayers("Pipe Inspections", true).OfType<GroupLayer>().Any(),
            InspectionName = options.InspectionName,
            AssetIds = options.AssetIds,
            RequestedLayerCount = resolvedLayers.Count,
            FoundLayerCount = foundLayerCount,
            Complete = layerResults.All(static layer => layer.Found && string.IsNullOrWhiteSpace(layer.Error) && layer.MissingRequestedFields.Count == 0),
            TotalFeatureCount = layerResults.Sum(static layer => layer.TotalCount),
            ReturnedFeatureCount = layerResults.Sum(static layer => layer.ReturnedCount),
            Offset = options.Offset,
            LimitPerLayer = options.Limit,
            Layers = layerResults
        };
        ReadProvenance provenance = Provenance();
        // Example: one of three layers is read and two are missing, which gives Success with the
        // incomplete message. If all three are missing, the result is NotReady, and the payload is
        // still attached.
        return foundLayerCount == 0
            ? ReadResult.NotReady(payload, provenance, "The requested Draw Defects output layers are not present in the active map.")
            : ReadResult.Success(payload, provenance, payload.Complete
                ? "Drawn CCTV defect layer and feature evidence read successfully."
                : "Drawn CCTV defect evidence was read, but one or more requested layers were missing or unreadable.");
    }

    /// <summary>
    /// Builds one layer's result. Feature class, definition, cursor and each feature are disposed
    /// within this method. Every exception is caught here, so a failing layer yields an Unreadable
    /// entry and the other layers are still read.
    /// </summary>
    private static DefectLayerReadResult ReadLayer(
        FeatureLayer layer,
        DefectLayerIdentity identity,
        SewerInspectionDrawDefectsOutputReadOptions options,
        CancellationToken cancellationToken)
    {
        try
        {
            using FeatureClass? featureClass = layer.GetFeatureClass();
            if (featureClass is null)
            {
                return DefectLayerReadResult.Unreadable(identity, "The layer does not have an accessible feature class.");
            }

            using FeatureClassDefinition definition = featureClass.GetDefinition();
            // Dataset names can be qualified, for example "gis.DefectPoint", which
            // HasExpectedFeatureClassName accepts for "DefectPoint".
            string actualFeatureClassName = ((Dataset)featureClass).GetName();
            if (!HasExpectedFeatureClassName(actualFeatureClassName, identity.FeatureClass))
            {
                return DefectLayerReadResult.Unreadable(identity,
                    $"The layer points to feature class '{actualFeatureClassName}' instead of expected feature class '{identity.FeatureClass}'.",
                    actualFeatureClassName: actualFeatureClassName,
                    source: ((MapMember)layer).GetPath()?.ToString(),
                    visible: ((Layer)layer).IsVisible,
                    geometryType: definition.GetShapeType().ToString());
            }

            DefectFieldInfo[] availableFields = definition.GetFields()
                .Select(field => new DefectFieldInfo(field.Name, field.FieldType.ToString()))
                .ToArray();
            // Field checks here and in ResolveOutputFields ignore case, so "assetid" matches a
            // field named "AssetID".
            HashSet<string> fieldNames = availableFields.Select(static field => field.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var missingFilterFields = new List<string>();
            var clauses = new List<string>();
            // A filter that was asked for but cannot be applied makes the layer Unreadable, rather
            // than returning rows that were never filtered.
            if (!string.IsNullOrWhiteSpace(options.InspectionName))
            {
                if (fieldNames.Contains("InspectionName"))
                {
                    // Single quotes are doubled, so O'Brien becomes InspectionName = 'O''Brien'.
                    clauses.Add($"InspectionName = '{EscapeSqlLiteral(options.InspectionName)}'");
                }
                else
                {
                    missingFilterFields.Add("InspectionName");
                }
            }

            if (options.AssetIds.Count > 0)
            {
                if (fieldNames.Contains("AssetID"))
                {
                    // Example: asset ids A1 and B2 give AssetID IN ('A1','B2').
                    clauses.Add("AssetID IN (" + string.Join(",", options.AssetIds.Select(id => $"'{EscapeSqlLiteral(id)}'")) + ")");
                }
                else
                {
                    missingFilterFields.Add("AssetID");
                }
            }

            if (missingFilterFields.Count > 0)
            {
                return DefectLayerReadResult.Unreadable(identity,
                    $"The layer is missing required filter field(s): {string.Join(", ", missingFilterFields)}",
                    availableFields,
                    actualFeatureClassName,
                    ((MapMember)layer).GetPath()?.ToString(),
                    ((Layer)layer).IsVisible,
                    definition.GetShapeType().ToString());
            }
            IReadOnlyList<string> outputFields = ResolveOutputFields(options.Fields, definition.GetObjectIDField(), availableFields);
            // Requested names the layer lacks do not stop the read, but they are reported and make
            // the payload's Complete flag false.
            string[] missingRequestedFields = options.Fields.Where(requested => !fieldNames.Contains(requested)).ToArray();

            // With no clauses the where clause is empty and every row matches.
            var filter = new QueryFilter { WhereClause = string.Join(" AND ", clauses) };
            // The count uses the same filter, so TotalCount and HasMore describe the filtered set,
            // not the whole table.
            long totalCount = featureClass.GetCount(filter);
            var rows = new List<IReadOnlyDictionary<string, object?>>();
            // Non-recycling cursor, so each Current is its own row object, disposed once its
            // values have been copied.
            using (RowCursor cursor = featureClass.Search(filter, false))
            {
                long skipped = 0;
                while (cursor.MoveNext())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Example: with Offset 2 and Limit 3, rows 1 and 2 are skipped, rows 3 to 5
                    // are returned, and the loop stops on row 6. A Limit of 0 stops at the first
                    // row past the offset.
                    if (skipped++ < options.Offset)
                    {
                        continue;
                    }
                    if (rows.Count >= options.Limit)
                    {
                        break;
                    }
                    using var feature = (Feature)cursor.Current;
                    var values = new Dictionary<string, object?>(StringComparer.Ordinal);
                    foreach (string name in outputFields)
                    {
                        // Keys use the definition's own spelling of each field name, from
                        // ResolveOutputFields.
                        values[name] = NormalizeValue(feature[name]);
                    }
                    if (options.IncludeGeometry)
                    {
                        values["geometry"] = CreateGeometryEvidence(feature.GetShape());
                    }
                    rows.Add(values);
                }
            }

            // HasMore example: Offset 2, three rows returned, 10 in total, so 5 < 10 gives true.
            return new DefectLayerReadResult
            {
                Kind = identity.Kind,
                LayerName = identity.LayerName,
                FeatureClass = identity.FeatureClass,
                ActualFeatureClass = actualFeatureClassName,
                Found = true,
                Visible = ((Layer)layer).IsVisible,
                Source = ((MapMember)layer).GetPath()?.ToString() ?? string.Empty,
                GeometryType = definition.GetShapeType().ToString(),
                TotalCount = totalCount,
                Offset = options.Offset,
                Limit = options.Limit,
                ReturnedCount = rows.Count,
                HasMore = options.Offset + rows.Count < totalCount,
                AvailableFields = availableFields,
                ReturnedFields = outputFields,
                MissingRequestedFields = missingRequestedFields,
                Rows = rows
            };
        }
        catch (Exception ex)
        {
            // This message-only form leaves fields, source and geometry type empty, even when they
            // were read before the failure.
            return DefectLayerReadResult.Unreadable(identity, $"The layer could not be read. {ex.Message}");
        }
    }

    /// <summary>
    /// Puts the object id field first, then the requested fields (or the defaults) in their given
    /// order. Names are deduplicated ignoring case and given in the layer's spelling. Example:
    /// requested "assetid" and "OBJECTID" with OID field OBJECTID gives OBJECTID, AssetID.
    /// </summary>
    private static IReadOnlyList<string> ResolveOutputFields(
        IReadOnlyList<string> requestedFields,
        string? objectIdField,
        IReadOnlyList<DefectFieldInfo> availableFields)
    {
        // Maps each name to itself so that a lookup ignoring case returns the canonical spelling.
        Dictionary<string, string> byName = availableFields.ToDictionary(static field => field.Name, static field => field.Name, StringComparer.OrdinalIgnoreCase);
        var selected = new List<string>();
        if (!string.IsNullOrWhiteSpace(objectIdField) && byName.TryGetValue(objectIdField, out string? objectId))
        {
            selected.Add(objectId);
        }

        // A non-empty request replaces the defaults entirely rather than adding to them.
        IReadOnlyList<string> requested = requestedFields.Count > 0 ? requestedFields : DefaultEvidenceFields;
        foreach (string name in requested)
        {
            if (byName.TryGetValue(name, out string? canonical) && !selected.Contains(canonical, StringComparer.OrdinalIgnoreCase))
            {
                selected.Add(canonical);
            }
        }
        return selected;
    }

    /// <summary>
    /// Returns a summary of the geometry (type, empty flag, WKID and extent bounds) rather than its
    /// coordinates.
    /// </summary>
    private static object? CreateGeometryEvidence(Geometry? geometry)
    {
        if (geometry is null)
        {
            return null;
        }
        Envelope extent = geometry.Extent;
        return new
        {
            geometryType = geometry.GeometryType.ToString(),
            isEmpty = geometry.IsEmpty,
            spatialReferenceWkid = geometry.SpatialReference?.Wkid,
            extent = extent is null ? null : new { xmin = extent.XMin, ymin = extent.YMin, xmax = extent.XMax, ymax = extent.YMax }
        };
    }

    /// <summary>
    /// DBNull becomes null and the listed primitive, date and Guid types pass through unchanged.
    /// Any other value is turned into its invariant-culture string.
    /// </summary>
    private static object? NormalizeValue(object? value) =>
        value is null or DBNull
            ? null
            : value switch
            {
                string or bool or byte or short or int or long or float or double or decimal or DateTime or DateTimeOffset or Guid => value,
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)
            };

    /// <summary>
    /// An empty request selects all three layers in table order. Each value may be a kind, a layer
    /// name or a feature class name, matched ignoring case. Example: "Pipe Defects" and "point"
    /// both resolve to the same identity, so it is returned once.
    /// </summary>
    private static bool TryResolveRequestedLayers(
        IReadOnlyList<string> requested,
        out IReadOnlyList<DefectLayerIdentity> layers,
        out string error)
    {
        error = string.Empty;
        if (requested.Count == 0)
        {
            layers = ExpectedLayers;
            return true;
        }

        var resolved = new List<DefectLayerIdentity>();
        foreach (string value in requested)
        {
            DefectLayerIdentity? identity = ExpectedLayers.FirstOrDefault(identity =>
                value.Equals(identity.Kind, StringComparison.OrdinalIgnoreCase)
                || value.Equals(identity.LayerName, StringComparison.OrdinalIgnoreCase)
                || value.Equals(identity.FeatureClass, StringComparison.OrdinalIgnoreCase));
            if (identity is null)
            {
                layers = Array.Empty<DefectLayerIdentity>();
                error = $"Unknown Draw Defects layer '{value}'. Use point, connection, continuous, Pipe Defects, Connections, Continous, DefectPoint, DefectConnection, or DefectContinous.";
                return false;
            }
            // Records compare by value, so a layer requested twice by different names is kept only
            // once, at its first position.
            if (!resolved.Contains(identity))
            {
                resolved.Add(identity);
            }
        }
        layers = resolved;
        return true;
    }

    /// <summary>
    /// Only single quotes are doubled; the value is otherwise inserted into the where clause
    /// unchanged.
    /// </summary>
    private static string EscapeSqlLiteral(string value) => value.Replace("'", "''");

    private static bool HasExpectedFeatureClassName(string actual, string expected) =>
        string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase)
        || actual.EndsWith("." + expected, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Used for failures before or around the worker read; the payload holds only an availability
    /// flag and the message.
    /// </summary>
    private static ReadResult NotReady(string message) =>
        ReadResult.NotReady(new { available = false, message }, Provenance(), message);

    private static ReadProvenance Provenance() => new()
    {
        CapabilityId = DrawDefectsOutputReadCapabilityId,
        Source = "ArcGIS active map / Pipe Inspections / DefectPoint, DefectConnection, DefectContinous",
        Handler = nameof(ArcGisSewerInspectionDrawDefectsOutputReadHandler)
    };

    /// <summary>
    /// Kind, map layer name and feature class name of one expected layer.
    /// </summary>
    private sealed record DefectLayerIdentity(string Kind, string LayerName, string FeatureClass);

    private sealed record DefectFieldInfo(string Name, string Type);

    /// <summary>
    /// Map-wide summary: per-layer results together with totals and echoes of the request's filters
    /// and paging.
    /// </summary>
    private sealed class DrawDefectsOutputReadPayload
    {
        public string MapName { get; init; } = string.Empty;

        public bool GroupLayerPresent { get; init; }

        public string? InspectionName { get; init; }

        public IReadOnlyList<string> AssetIds { get; init; } = Array.Empty<string>();

        public int RequestedLayerCount { get; init; }

        public int FoundLayerCount { get; init; }

        public bool Complete { get; init; }

        public long TotalFeatureCount { get; init; }

        public int ReturnedFeatureCount { get; init; }

        public int Offset { get; init; }

        public int LimitPerLayer { get; init; }

        public IReadOnlyList<DefectLayerReadResult> Layers { get; init; } = Array.Empty<DefectLayerReadResult>();
    }

    /// <summary>
    /// Per-layer outcome. The factory methods below cover the missing, ambiguous and unreadable
    /// cases; a successful read sets every property directly.
    /// </summary>
    private sealed class DefectLayerReadResult
    {
        public string Kind { get; init; } = string.Empty;

        public string LayerName { get; init; } = string.Empty;

        public string FeatureClass { get; init; } = string.Empty;

        public string ActualFeatureClass { get; init; } = string.Empty;

        /// <summary>
        /// True whenever a single matching layer was located, even if it later proved unreadable.
        /// </summary>
        public bool Found { get; init; }

        public bool Visible { get; init; }

        public string Source { get; init; } = string.Empty;

        public string GeometryType { get; init; } = string.Empty;

        public long TotalCount { get; init; }

        public int Offset { get; init; }

        public int Limit { get; init; }

        public int ReturnedCount { get; init; }

        public bool HasMore { get; init; }

        public IReadOnlyList<DefectFieldInfo> AvailableFields { get; init; } = Array.Empty<DefectFieldInfo>();

        public IReadOnlyList<string> ReturnedFields { get; init; } = Array.Empty<string>();

        public IReadOnlyList<string> MissingRequestedFields { get; init; } = Array.Empty<string>();

        public IReadOnlyList<IReadOnlyDictionary<string, object?>> Rows { get; init; } = Array.Empty<IReadOnlyDictionary<string, object?>>();

        public string? Error { get; init; }

        /// <summary>
        /// Found stays false, which keeps this layer out of the found count and makes Complete
        /// false.
        /// </summary>
        public static DefectLayerReadResult Missing(DefectLayerIdentity identity) => new()
        {
            Kind = identity.Kind,
            LayerName = identity.LayerName,
            FeatureClass = identity.FeatureClass,
            Error = "The expected layer is not present in the active map."
        };

        /// <summary>
        /// Found stays false; the match count goes only into the error text.
        /// </summary>
        public static DefectLayerReadResult Ambiguous(DefectLayerIdentity identity, int matchCount) => new()
        {
            Kind = identity.Kind,
            LayerName = identity.LayerName,
            FeatureClass = identity.FeatureClass,
            Error = $"The active map contains {matchCount} layers with this name; the output is ambiguous."
        };

        /// <summary>
        /// Found is true because the layer was located. Counts, rows and returned fields stay at
        /// their empty defaults, and only the details known at the point of failure are filled in.
        /// </summary>
        public static DefectLayerReadResult Unreadable(
            DefectLayerIdentity identity,
            string error,
            IReadOnlyList<DefectFieldInfo>? availableFields = null,
            string? actualFeatureClassName = null,
            string? source = null,
            bool visible = false,
            string? geometryType = null) => new()
            {
                Kind = identity.Kind,
                LayerName = identity.LayerName,
                FeatureClass = identity.FeatureClass,
                ActualFeatureClass = actualFeatureClassName ?? string.Empty,
                Found = true,
                Visible = visible,
                Source = source ?? string.Empty,
                GeometryType = geometryType ?? string.Empty,
                AvailableFields = availableFields ?? Array.Empty<DefectFieldInfo>(),
                Error = error
            };
    }
}
