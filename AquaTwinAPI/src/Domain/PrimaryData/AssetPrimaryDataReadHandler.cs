/*
 * Answers a fixed set of asset read capabilities. It validates JSON arguments, builds a typed
 * request for the asset data service and wraps the service result together with provenance. Read
 * first rejects unknown ids. Saved water-output row requests go straight to a paging session, and
 * all other requests must be JSON objects. After that, assetType is required for every capability
 * except registry status, and assetId for properties and profile. Required or malformed array
 * arguments produce an InvalidRequest that names the property, while bad optional scalars silently
 * fall back to defaults.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.PrimaryData;

public sealed class AssetPrimaryDataReadHandler : IReadHandler, IStreamingReadHandler
{
    /// <summary>
    /// CanHandle matches these seven ids ordinally, and Read gives each one its own branch.
    /// </summary>
    public const string RegistryStatusCapabilityId = "asset.registryStatus.read";
    public const string PropertyMetadataCapabilityId = "asset.propertyMetadata.read";
    public const string AttributesCapabilityId = "asset.attributes.read";
    public const string AggregateCapabilityId = "asset.aggregate.read";
    public const string DigitalTwinPropertiesCapabilityId = "asset.digitalTwin.properties.read";
    public const string DigitalTwinRowsCapabilityId = "asset.digitalTwin.rows.read";
    public const string ProfileCapabilityId = "asset.profile.read";

    /// <summary>
    /// The only instance state; every helper below is static and works solely on the JsonElement
    /// passed in.
    /// </summary>
    private readonly IAssetDataService _assetDataService;

    public AssetPrimaryDataReadHandler(IAssetDataService assetDataService)
    {
        _assetDataService = assetDataService ?? throw new ArgumentNullException(nameof(assetDataService));
    }

    public bool CanHandle(string capabilityId)
    {
        // This comparison is exact and case-sensitive. Read trims the id before calling it, but
        // direct callers of CanHandle get no trimming.
        return
            string.Equals(capabilityId, RegistryStatusCapabilityId, StringComparison.Ordinal) ||
            string.Equals(capabilityId, PropertyMetadataCapabilityId, StringComparison.Ordinal) ||
            string.Equals(capabilityId, AttributesCapabilityId, StringComparison.Ordinal) ||
            string.Equals(capabilityId, AggregateCapabilityId, StringComparison.Ordinal) ||
            string.Equals(capabilityId, DigitalTwinPropertiesCapabilityId, StringComparison.Ordinal) ||
            string.Equals(capabilityId, DigitalTwinRowsCapabilityId, StringComparison.Ordinal) ||
            string.Equals(capabilityId, ProfileCapabilityId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Streams saved water outputs row by row for exports; any other request returns null, so the
    /// caller pages through Read instead.
    /// </summary>
    public ReadResult OpenRows(ReadRequest request) =>
        WaterModelOutputReadSession.IsSavedOutputRequest(request) ? WaterModelOutputReadSession.Open(request) : null;

    public ReadResult Read(ReadRequest request)
    {
        // A null id becomes empty and fails CanHandle, giving NotSupported for "". Surrounding
        // whitespace is removed, so " asset.profile.read " is accepted.
        var capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        if (!CanHandle(capabilityId))
        {
            return ReadResult.NotSupported(capabilityId);
        }

        // Saved water outputs come from the scenario's output files, a page at a time.
        if (string.Equals(capabilityId, DigitalTwinRowsCapabilityId, StringComparison.Ordinal)
            && DigitalTwinRowsArguments.IsSaved(request.Arguments))
        {
            // This short-circuit runs before the object check, so saved-output row requests skip
            // all argument validation below and are paged by the session.
            return WaterModelOutputReadSession.ReadPage(request);
        }

        // Every helper below calls TryGetProperty, which throws on a non-object JsonElement. This
        // check turns that case into an InvalidRequest instead.
        if (!TryGetArgumentsObject(capabilityId, request.Arguments, out var arguments, out var invalidResult))
        {
            return invalidResult!;
        }

        var assetDomain = GetOptionalString(arguments, "assetDomain");
        var includeHidden = GetOptionalBool(arguments, "includeHidden");
        var includeEmptySections = GetOptionalBool(arguments, "includeEmptySections");
        // includeOutputSummary is true unless the caller sends a JSON false. includeHidden and
        // includeEmptySections are false unless they are a JSON true.
        var includeOutputSummary = GetOptionalBool(arguments, "includeOutputSummary", true);
        var provenance = CreateProvenance(capabilityId);

        if (string.Equals(capabilityId, RegistryStatusCapabilityId, StringComparison.Ordinal))
        {
            // Registry status is the only branch that runs before assetType is required.
            // sampleLimit defaults to 1 when missing or not an Int32 number.
            var registryRequest = new AssetRegistryStatusRequest(
                assetDomain,
                GetOptionalBool(arguments, "includeSample"),
                GetOptionalInt(arguments, "sampleLimit", 1));
            return FromServiceResult(_assetDataService.GetRegistryStatus(registryRequest), provenance);
        }

        // From here on, a missing, non-string or blank assetType returns "'assetType' is
        // required." and stops.
        if (!TryGetRequiredString(capabilityId, arguments, "assetType", out var assetType, out invalidResult))
        {
            return invalidResult!;
        }

        if (string.Equals(capabilityId, PropertyMetadataCapabilityId, StringComparison.Ordinal))
        {
            var metadataRequest = new AssetPropertyMetadataRequest(
                assetDomain,
                assetType,
                includeHidden);
            return FromServiceResult(_assetDataService.GetPropertyMetadata(metadataRequest), provenance);
        }

        if (string.Equals(capabilityId, AttributesCapabilityId, StringComparison.Ordinal))
        {
            // The || short-circuits, so if fields is invalid the filters are never parsed.
            // invalidResult holds whichever helper's message failed.
            if (!TryGetOptionalStringArray(capabilityId, arguments, "fields", out var fields, out invalidResult) ||
                !TryGetOptionalFilters(capabilityId, arguments, out var filters, out invalidResult))
            {
                return invalidResult!;
            }

            // This request takes filters before fields, while the rows request below takes fields
            // before filters. Keep the argument order per constructor. offset defaults to 0 and
            // limit to 100, with no range check here.
            var attributesRequest = new AssetAttributesRequest(
                assetDomain,
                assetType,
                GetOptionalString(arguments, "assetId"),
                filters,
                fields,
                GetOptionalInt(arguments, "offset", 0),
                GetOptionalInt(arguments, "limit", 100),
                includeHidden);
            return FromServiceResult(_assetDataService.GetAttributes(attributesRequest), provenance);
        }

        if (string.Equals(capabilityId, AggregateCapabilityId, StringComparison.Ordinal))
        {
            if (!TryGetOptionalStringArray(capabilityId, arguments, "groupBy", out var groupBy, out invalidResult) ||
                !TryGetOptionalFilters(capabilityId, arguments, out var filters, out invalidResult) ||
                !TryGetOptionalMetrics(capabilityId, arguments, out var metrics, out invalidResult))
            {
                return invalidResult!;
            }

            // Defaults are scanMode "bounded", maxRows 50000 and maxGroups 1000. A value such as
            // "maxRows": 10.5 or "5000" is ignored and the default is used.
            var aggregateRequest = new AssetAggregateRequest(
                assetDomain,
                assetType,
                filters,
                groupBy,
                metrics,
                GetOptionalString(arguments, "scanMode") ?? "bounded",
                GetOptionalInt(arguments, "maxRows", 50000),
                GetOptionalInt(arguments, "maxGroups", 1000));
            return FromServiceResult(_assetDataService.GetAggregate(aggregateRequest), provenance);
        }

        if (string.Equals(capabilityId, DigitalTwinRowsCapabilityId, StringComparison.Ordinal))
        {
            if (!TryGetOptionalStringArray(capabilityId, arguments, "fields", out var fields, out invalidResult) ||
                !TryGetOptionalFilters(capabilityId, arguments, out var filters, out invalidResult))
            {
                return invalidResult!;
            }

            // The scenario comes from scenarioName, or from scenario when scenarioName is missing
            // or blank. timeStep stays null unless it is an Int32 JSON number.
            var rowsRequest = new AssetDigitalTwinRowsRequest(
                assetDomain,
                assetType,
                GetOptionalString(arguments, "assetId"),
                fields,
                filters,
                GetOptionalInt(arguments, "offset", 0),
                GetOptionalInt(arguments, "limit", 100),
                includeHidden,
                GetOptionalString(arguments, "scenarioName") ?? GetOptionalString(arguments, "scenario"),
                GetOptionalNullableInt(arguments, "timeStep"),
                includeOutputSummary,
                true);
            return FromServiceResult(_assetDataService.GetDigitalTwinRows(rowsRequest), provenance);
        }

        // assetId is required only after the rows and attributes branches, so those two can treat
        // it as an optional lookup.
        if (!TryGetRequiredString(capabilityId, arguments, "assetId", out var assetId, out invalidResult))
        {
            return invalidResult!;
        }

        if (string.Equals(capabilityId, DigitalTwinPropertiesCapabilityId, StringComparison.Ordinal))
        {
            var propertiesRequest = new AssetDigitalTwinPropertiesRequest(
                assetDomain,
                assetType,
                assetId,
                includeHidden,
                includeEmptySections,
                GetOptionalString(arguments, "scenarioName") ?? GetOptionalString(arguments, "scenario"),
                GetOptionalNullableInt(arguments, "timeStep"),
                includeOutputSummary);
            return FromServiceResult(_assetDataService.GetDigitalTwinProperties(propertiesRequest), provenance);
        }

        if (string.Equals(capabilityId, ProfileCapabilityId, StringComparison.Ordinal))
        {
            var profileRequest = new AssetProfileRequest(
                assetDomain,
                assetType,
                assetId,
                includeHidden,
                includeEmptySections);
            return FromServiceResult(_assetDataService.GetProfile(profileRequest), provenance);
        }

        return ReadResult.NotSupported(capabilityId);
    }

    /// <summary>
    /// The whole service result is the payload either way. Ready only chooses between Success and
    /// NotReady, and NotReady also carries the service's Reason.
    /// </summary>
    private static ReadResult FromServiceResult(AssetDataResultBase result, ReadProvenance provenance)
    {
        return result.Ready
            ? ReadResult.Success(result, provenance)
            : ReadResult.NotReady(result, provenance, result.Reason);
    }

    /// <summary>
    /// Source and Handler use nameof, so renaming the interface or this class updates the
    /// provenance text too.
    /// </summary>
    private static ReadProvenance CreateProvenance(string capabilityId)
    {
        return new ReadProvenance
        {
            CapabilityId = capabilityId,
            Source = nameof(IAssetDataService),
            Handler = nameof(AssetPrimaryDataReadHandler)
        };
    }

    /// <summary>
    /// The object check is done once here so later TryGetProperty calls cannot throw. On failure
    /// the out element is left as default.
    /// </summary>
    private static bool TryGetArgumentsObject(
        string capabilityId,
        JsonElement arguments,
        out JsonElement objectArguments,
        out ReadResult? invalidResult)
    {
        if (arguments.ValueKind == JsonValueKind.Object)
        {
            objectArguments = arguments;
            invalidResult = null;
            return true;
        }

        objectArguments = default;
        invalidResult = ReadResult.InvalidRequest(capabilityId, "Asset primary data arguments must be a JSON object.");
        return false;
    }

    private static bool TryGetRequiredString(
        string capabilityId,
        JsonElement arguments,
        string propertyName,
        out string value,
        out ReadResult? invalidResult)
    {
        // A missing or whitespace-only value leaves value as "" rather than null and returns an
        // InvalidRequest naming the property.
        value = GetOptionalString(arguments, propertyName) ?? string.Empty;
        if (value.Length > 0)
        {
            invalidResult = null;
            return true;
        }

        invalidResult = ReadResult.InvalidRequest(capabilityId, $"Asset primary data argument '{propertyName}' is required.");
        return false;
    }

    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        // A wrong JSON type is treated as missing, and a trimmed empty string also becomes null.
        // For example, "assetDomain": "  " yields null.
        if (!arguments.TryGetProperty(propertyName, out var property) || property.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        var value = property.GetString()?.Trim();
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    /// <summary>
    /// Only JSON numbers that fit Int32 count. "100" as a string, 10.5 or 3000000000 all return
    /// defaultValue. This is stricter than the map display request's ReadInt, which accepts numeric
    /// strings.
    /// </summary>
    private static int GetOptionalInt(JsonElement arguments, string propertyName, int defaultValue = 0)
    {
        return arguments.TryGetProperty(propertyName, out var property) &&
               property.ValueKind == JsonValueKind.Number &&
               property.TryGetInt32(out var value)
            ? value
            : defaultValue;
    }

    /// <summary>
    /// Returns null instead of a default, so an explicit timeStep of 0 stays distinct from an
    /// absent timeStep.
    /// </summary>
    private static int? GetOptionalNullableInt(JsonElement arguments, string propertyName)
    {
        return arguments.TryGetProperty(propertyName, out var property) &&
               property.ValueKind == JsonValueKind.Number &&
               property.TryGetInt32(out var value)
            ? value
            : null;
    }

    /// <summary>
    /// Only JSON true and false are read. The string "true", numbers and null all return
    /// defaultValue.
    /// </summary>
    private static bool GetOptionalBool(JsonElement arguments, string propertyName, bool defaultValue = false)
    {
        if (!arguments.TryGetProperty(propertyName, out var property))
        {
            return defaultValue;
        }

        return property.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => defaultValue
        };
    }

    /// <summary>
    /// A missing property succeeds with values left null, not an empty list, so the service can
    /// tell absent from []. Items are trimmed, so ["a"," b "] becomes ["a","b"]. One non-string or
    /// blank item rejects the whole array.
    /// </summary>
    private static bool TryGetOptionalStringArray(
        string capabilityId,
        JsonElement arguments,
        string propertyName,
        out IReadOnlyList<string>? values,
        out ReadResult? invalidResult)
    {
        values = null;
        invalidResult = null;
        if (!arguments.TryGetProperty(propertyName, out var property))
        {
            return true;
        }

        if (property.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(capabilityId, $"Asset primary data argument '{propertyName}' must be an array of strings.");
            return false;
        }

        var parsed = new List<string>();
        foreach (var item in property.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, $"Asset primary data argument '{propertyName}' must contain only strings.");
                return false;
            }

            var value = item.GetString()?.Trim();
            if (string.IsNullOrWhiteSpace(value))
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, $"Asset primary data argument '{propertyName}' must not contain empty strings.");
                return false;
            }

            parsed.Add(value);
        }

        values = parsed;
        return true;
    }

    private static bool TryGetOptionalFilters(
        string capabilityId,
        JsonElement arguments,
        out IReadOnlyList<AssetDataFilter>? filters,
        out ReadResult? invalidResult)
    {
        // As with string arrays, a missing "filters" succeeds with null. Any item that is not an
        // object fails the whole list.
        filters = null;
        invalidResult = null;
        if (!arguments.TryGetProperty("filters", out var property))
        {
            return true;
        }

        if (property.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(capabilityId, "Asset primary data argument 'filters' must be an array.");
            return false;
        }

        var parsed = new List<AssetDataFilter>();
        foreach (var item in property.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Object)
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, "Asset primary data argument 'filters' must contain only objects.");
                return false;
            }

            // Each filter needs non-blank field and operator strings. The message names the
            // missing key but not which array item it came from.
            if (!TryGetRequiredString(capabilityId, item, "field", out var field, out invalidResult) ||
                !TryGetRequiredString(capabilityId, item, "operator", out var filterOperator, out invalidResult))
            {
                return false;
            }

            // A missing "value" and an explicit JSON null both give a null filter value.
            object? value = null;
            if (item.TryGetProperty("value", out var valueProperty))
            {
                value = ToPrimitiveValue(valueProperty);
            }

            parsed.Add(new AssetDataFilter(field, filterOperator, value));
        }

        filters = parsed;
        return true;
    }

    private static bool TryGetOptionalMetrics(
        string capabilityId,
        JsonElement arguments,
        out IReadOnlyList<AssetAggregateMetricRequest>? metrics,
        out ReadResult? invalidResult)
    {
        metrics = null;
        invalidResult = null;
        if (!arguments.TryGetProperty("metrics", out var property))
        {
            return true;
        }

        if (property.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(capabilityId, "Asset aggregate argument 'metrics' must be an array.");
            return false;
        }

        var parsed = new List<AssetAggregateMetricRequest>();
        foreach (var item in property.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Object)
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, "Asset aggregate argument 'metrics' must contain only objects.");
                return false;
            }

            // op is the only required key per metric. field and alias become null when missing,
            // non-string or blank.
            if (!TryGetRequiredString(capabilityId, item, "op", out var op, out invalidResult))
            {
                return false;
            }

            var field = GetOptionalString(item, "field");
            var alias = GetOptionalString(item, "alias");
            parsed.Add(new AssetAggregateMetricRequest(op, field, alias));
        }

        metrics = parsed;
        return true;
    }

    /// <summary>
    /// Converts a JSON scalar to a CLR value. 5 becomes long 5 and 5.5 becomes double 5.5. A number
    /// too large for a double is kept as its raw text, and objects or arrays are passed on as their
    /// raw JSON text.
    /// </summary>
    private static object? ToPrimitiveValue(JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.String:
                return value.GetString();
            case JsonValueKind.Number:
                if (value.TryGetInt64(out var integerValue))
                {
                    return integerValue;
                }

                return value.TryGetDouble(out var doubleValue)
                    ? doubleValue
                    : value.ToString();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            case JsonValueKind.Null:
                return null;
            default:
                return value.ToString();
        }
    }
}
