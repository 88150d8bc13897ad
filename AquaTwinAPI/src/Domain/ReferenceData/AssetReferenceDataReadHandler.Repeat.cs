/*
 * Serves the three asset reference data read capabilities by turning a JSON argument object into
 * typed service requests. Read trims the capability id, requires an object, and rejects argument
 * names this surface does not support. It then dispatches: the registry read goes straight to the
 * service, while metadata and rows first validate their arguments and return the first problem as
 * an invalid-request result without calling the service. A service result becomes success or
 * not-ready according to its Ready flag, with provenance naming this handler. The Get* helpers are
 * lenient and fall back to null or defaults, while the Try* helpers reject malformed input.
 */
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.AssetModule.Service;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace AquaTwinAPI.Domain.ReferenceData;

public sealed class AssetReferenceDataReadHandler : IReadHandler
{
    /// <summary>
    /// These ids must match the ones AssetReferenceDataCapabilityProvider advertises, because
    /// CanHandle compares them exactly and case-sensitively.
    /// </summary>
    public const string RegistryCapabilityId = "asset.referenceRegistry.read";
    public const string MetadataCapabilityId = "asset.referenceMetadata.read";
    public const string RowsCapabilityId = "asset.referenceRows.read";

    private readonly IAssetReferenceDataService _service;

    public AssetReferenceDataReadHandler(IAssetReferenceDataService service)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    public bool CanHandle(string? capabilityId)
    {
        return capabilityId switch
        {
            RegistryCapabilityId => true,
            MetadataCapabilityId => true,
            RowsCapabilityId => true,
            _ => false
        };
    }

    public ReadResult Read(ReadRequest request)
    {
        // Trimming lets an id such as ' asset.referenceRows.read ' be handled, and a null id
        // becomes empty so it reaches NotSupported instead of throwing.
        string capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        if (!CanHandle(capabilityId))
            return ReadResult.NotSupported(capabilityId);

        if (!TryGetArgumentsObject(capabilityId, request.Arguments, out JsonElement arguments, out ReadResult? argumentsResult))
            return argumentsResult!;

        // This runs before dispatch, so a banned key fails the request even for the registry read.
        if (!RejectUnsupportedShape(capabilityId, arguments, out ReadResult? shapeResult))
            return shapeResult!;

        // Only ReadMetadata and ReadRows set this, and when they do they return null; checking it
        // first keeps that null result away from FromServiceResult.
        ReadResult? invalidResult = null;
        // The registry read has no required arguments and never fails validation. For every
        // capability, scenarioName wins over its alias scenario, and blank strings read as null,
        // so {"scenarioName":" ","scenario":"Base"} uses Base.
        AssetReferenceResultBase? result = capabilityId switch
        {
            RegistryCapabilityId => _service.GetReferenceRegistry(new AssetReferenceRegistryRequest(
                GetOptionalString(arguments, "assetDomain"),
                GetOptionalString(arguments, "assetType"),
                GetOptionalString(arguments, "table"),
                GetOptionalString(arguments, "scenarioName") ?? GetOptionalString(arguments, "scenario"))),
            MetadataCapabilityId => ReadMetadata(capabilityId, arguments, out invalidResult),
            RowsCapabilityId => ReadRows(capabilityId, arguments, out invalidResult),
            _ => null
        };

        if (invalidResult != null)
            return invalidResult;

        return FromServiceResult(result!, CreateProvenance(capabilityId));
    }

    private AssetReferenceMetadataResult? ReadMetadata(string capabilityId, JsonElement arguments, out ReadResult? invalid)
    {
        invalid = null;
        // table is the only required metadata argument; a missing, non-string or blank value
        // yields the 'is required' result and no service call.
        if (!TryGetRequiredString(capabilityId, arguments, "table", out string table, out invalid))
            return null;

        return _service.GetReferenceMetadata(new AssetReferenceMetadataRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            table,
            GetOptionalString(arguments, "scenarioName") ?? GetOptionalString(arguments, "scenario")));
    }

    private AssetReferenceRowsResult? ReadRows(string capabilityId, JsonElement arguments, out ReadResult? invalid)
    {
        invalid = null;
        // Validation runs in this order and stops at the first failure, so a request with both a
        // missing table and a bad fields array reports only the table.
        if (!TryGetRequiredString(capabilityId, arguments, "table", out string table, out invalid))
            return null;
        if (!TryGetOptionalStringArray(capabilityId, arguments, "fields", out IReadOnlyList<string>? fields, out invalid))
            return null;
        if (!TryGetOptionalStringArray(capabilityId, arguments, "additionalFields", out IReadOnlyList<string>? additionalFields, out invalid))
            return null;
        if (!TryGetOptionalFilters(capabilityId, arguments, out IReadOnlyList<AssetDataFilter>? filters, out invalid))
            return null;

        // Defaults are applied here when an argument is absent or has the wrong JSON type: offset
        // 0, limit 100, includeMetadata false and viewMode uiVisible. Absent fields and
        // additionalFields stay null, which is distinct from an empty array.
        return _service.GetReferenceRows(new AssetReferenceRowsRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            table,
            fields,
            additionalFields,
            filters,
            GetOptionalInt(arguments, "offset"),
            GetOptionalInt(arguments, "limit", defaultValue: 100),
            GetOptionalBool(arguments, "includeMetadata"),
            GetOptionalString(arguments, "viewMode") ?? "uiVisible",
            GetOptionalString(arguments, "scenarioName") ?? GetOptionalString(arguments, "scenario")));
    }

    private static ReadResult FromServiceResult(AssetReferenceResultBase result, ReadProvenance provenance)
    {
        // Readiness comes from the service result itself, and a not-ready result still carries the
        // payload and its Reason.
        return result.Ready
            ? ReadResult.Success(result, provenance)
            : ReadResult.NotReady(result, provenance, result.Reason);
    }

    private static ReadProvenance CreateProvenance(string capabilityId)
    {
        return new ReadProvenance
        {
            CapabilityId = capabilityId,
            Source = "IAssetReferenceDataService",
            Handler = nameof(AssetReferenceDataReadHandler)
        };
    }

    private static bool TryGetArgumentsObject(string capabilityId, JsonElement arguments, out JsonElement objectArguments, out ReadResult? invalidResult)
    {
        // Anything other than an object (an array, null, or an undefined default element) is
        // refused here, because TryGetProperty throws on non-object elements.
        if (arguments.ValueKind == JsonValueKind.Object)
        {
            objectArguments = arguments;
            invalidResult = null;
            return true;
        }

        objectArguments = default;
        invalidResult = ReadResult.InvalidRequest(capabilityId, "Asset reference data arguments must be a JSON object.");
        return false;
    }

    private static bool RejectUnsupportedShape(string capabilityId, JsonElement arguments, out ReadResult? invalidResult)
    {
        // Property names match case-sensitively, so only these exact spellings are refused, and
        // the error names the first one found in this list order.
        foreach (string rejected in new[] { "assetId", "timeStep", "datasetId", "datasetType", "sort", "sortBy", "orderBy" })
        {
            if (arguments.TryGetProperty(rejected, out _))
            {
                invalidResult = ReadResult.InvalidRequest(
                    capabilityId,
                    $"Asset reference data does not support '{rejected}'. Use assetDomain, table, scenarioName, fields, filters, offset, and limit.");
                return false;
            }
        }

        invalidResult = null;
        return true;
    }

    private static bool TryGetRequiredString(string capabilityId, JsonElement arguments, string propertyName, out string value, out ReadResult? invalidResult)
    {
        // This reuses the lenient reader, so a number such as {"table":5} is reported as missing
        // rather than as the wrong type.
        value = GetOptionalString(arguments, propertyName) ?? string.Empty;
        if (value.Length > 0)
        {
            invalidResult = null;
            return true;
        }

        invalidResult = ReadResult.InvalidRequest(capabilityId, $"Asset reference data argument '{propertyName}' is required.");
        return false;
    }

    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        // Non-string values and strings that trim to empty both return null; all other strings
        // come back trimmed.
        return arguments.TryGetProperty(propertyName, out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()?.Trim() is { Length: > 0 } text ? text : null
            : null;
    }

    private static int GetOptionalInt(JsonElement arguments, string propertyName, int defaultValue = 0)
    {
        // Falls back to the default when the value is not a JSON number or does not fit in Int32,
        // so 2.5, 3000000000 and the string "50" all give the default.
        return arguments.TryGetProperty(propertyName, out JsonElement value) &&
            value.ValueKind == JsonValueKind.Number &&
            value.TryGetInt32(out int result)
                ? result
                : defaultValue;
    }

    private static bool GetOptionalBool(JsonElement arguments, string propertyName)
    {
        // Only the JSON literal true yields true; the string "true" or a number gives false.
        return arguments.TryGetProperty(propertyName, out JsonElement value) &&
            value.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => false
            };
    }

    private static bool TryGetOptionalStringArray(string capabilityId, JsonElement arguments, string propertyName, out IReadOnlyList<string>? values, out ReadResult? invalidResult)
    {
        values = null;
        invalidResult = null;
        // An absent property is valid and leaves values null.
        if (!arguments.TryGetProperty(propertyName, out JsonElement value))
            return true;

        if (value.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(capabilityId, $"Asset reference data argument '{propertyName}' must be an array of strings.");
            return false;
        }

        List<string> strings = new();
        foreach (JsonElement item in value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, $"Asset reference data argument '{propertyName}' must contain only strings.");
                return false;
            }

            // Entries are trimmed and kept in order, and duplicates are not removed.
            string text = item.GetString()?.Trim() ?? string.Empty;
            if (text.Length == 0)
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, $"Asset reference data argument '{propertyName}' must not contain empty strings.");
                return false;
            }

            strings.Add(text);
        }

        values = strings;
        return true;
    }

    private static bool TryGetOptionalFilters(string capabilityId, JsonElement arguments, out IReadOnlyList<AssetDataFilter>? filters, out ReadResult? invalidResult)
    {
        filters = null;
        invalidResult = null;
        if (!arguments.TryGetProperty("filters", out JsonElement value))
            return true;

        if (value.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(capabilityId, "Asset reference data argument 'filters' must be an array.");
            return false;
        }

        List<AssetDataFilter> values = new();
        foreach (JsonElement item in value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Object)
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, "Asset reference data argument 'filters' must contain only objects.");
                return false;
            }

            // Each filter needs non-empty string values for field and operator; field is checked
            // first, and the error names whichever one is missing.
            if (!TryGetRequiredString(capabilityId, item, "field", out string field, out invalidResult) ||
                !TryGetRequiredString(capabilityId, item, "operator", out string op, out invalidResult))
            {
                return false;
            }

            // An absent value and an explicit JSON null both give a null filter value.
            object? filterValue = null;
            if (item.TryGetProperty("value", out JsonElement valueElement))
                filterValue = ToPrimitiveValue(valueElement);

            values.Add(new AssetDataFilter(field, op, filterValue));
        }

        filters = values;
        return true;
    }

    private static object? ToPrimitiveValue(JsonElement value)
    {
        // Integers become long and other numbers become double, so 5 gives 5L and 2.5 gives 2.5. A
        // number that neither parse accepts falls back to its text, as do objects and arrays.
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number => value.TryGetInt64(out long integer)
                ? integer
                : value.TryGetDouble(out double number)
                    ? number
                    : value.ToString(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            _ => value.ToString()
        };
    }
}
