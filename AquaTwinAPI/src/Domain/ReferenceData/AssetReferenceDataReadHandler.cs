/*
 * Answers three read capabilities for asset reference data (registry, metadata and rows) by
 * turning a JSON arguments object into a request for IAssetReferenceDataService and wrapping its
 * result in a ReadResult. Read is the single entry point. It trims the capability id, runs the
 * shared ReferenceReadArguments validation and applies its own object and unsupported-name checks.
 * It then calls the service directly for the registry, or dispatches to ReadMetadata or ReadRows.
 * Those helpers report bad arguments through an out ReadResult instead of throwing, and Read
 * returns that value before using any service result. A ready service result becomes Success; any
 * other becomes NotReady carrying the service's reason.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.ReferenceData;

public sealed class AssetReferenceDataReadHandler : IReadHandler
{
    /// <summary>
    /// CanHandle compares capability ids exactly and case-sensitively, and ReferenceReadArguments
    /// uses the same constants to pick a schema and decide which arguments apply.
    /// </summary>
    public const string RegistryCapabilityId = "asset.referenceRegistry.read";
    public const string MetadataCapabilityId = "asset.referenceMetadata.read";
    public const string RowsCapabilityId = "asset.referenceRows.read";

    private readonly IAssetReferenceDataService _service;

    public AssetReferenceDataReadHandler(IAssetReferenceDataService service)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    public bool CanHandle(string capabilityId)
    {
        // Matches with no trimming, so an id with surrounding spaces is accepted by Read, which
        // trims first, but not when CanHandle is called directly.
        return capabilityId is RegistryCapabilityId or MetadataCapabilityId or RowsCapabilityId;
    }

    public ReadResult Read(ReadRequest request)
    {
        // A null id becomes empty, which fails CanHandle and yields NotSupported with an empty id.
        var capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        if (!CanHandle(capabilityId))
        {
            return ReadResult.NotSupported(capabilityId);
        }

        // Structured validation runs first, so a malformed request is reported with its
        // path-bearing ArgumentValidationError rather than by the simpler checks below.
        var argumentError = ReferenceReadArguments.Validate(
            capabilityId,
            request.Arguments);
        if (argumentError != null)
        {
            return ReadResult.InvalidRequest(capabilityId, argumentError.Message, argumentError);
        }

        // RejectUnsupportedShape runs only after the arguments are known to be an object. Both
        // calls write the same invalid variable, which is set when either of them returns false.
        if (!TryGetArgumentsObject(capabilityId, request.Arguments, out var arguments, out var invalid) ||
            !RejectUnsupportedShape(capabilityId, arguments, out invalid))
        {
            return invalid!;
        }

        // The registry case has no required argument, so it calls the service inline. The other
        // two can fail while extracting arguments and set invalid, which is checked before the
        // result is used. A missing or blank scenarioName falls back to scenario: scenarioName set
        // to spaces with scenario Dry sends Dry.
        AssetReferenceResultBase? result = capabilityId switch
        {
            RegistryCapabilityId => _service.GetReferenceRegistry(new AssetReferenceRegistryRequest(
                GetOptionalString(arguments, "assetDomain"),
                GetOptionalString(arguments, "assetType"),
                GetOptionalString(arguments, "table"),
                GetOptionalString(arguments, "scenarioName") ?? GetOptionalString(arguments, "scenario"))),

            MetadataCapabilityId => ReadMetadata(capabilityId, arguments, out invalid),

            RowsCapabilityId => ReadRows(capabilityId, arguments, out invalid),

            _ => null,
        };

        // In the registry branch, invalid still holds the null left by RejectUnsupportedShape.
        if (invalid != null)
        {
            return invalid;
        }

        return FromServiceResult(result!, CreateProvenance(capabilityId));
    }

    /// <summary>
    /// Only table is required. A missing, non-string or blank table stops here with an
    /// InvalidRequest, and the service is not called.
    /// </summary>
    private AssetReferenceMetadataResult? ReadMetadata(
        string capabilityId,
        JsonElement arguments,
        out ReadResult? invalid)
    {
        invalid = null;
        if (!TryGetRequiredString(capabilityId, arguments, "table", out var table, out invalid))
        {
            return null;
        }

        return _service.GetReferenceMetadata(new AssetReferenceMetadataRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            table,
            GetOptionalString(arguments, "scenarioName") ?? GetOptionalString(arguments, "scenario")));
    }

    private AssetReferenceRowsResult? ReadRows(
        string capabilityId,
        JsonElement arguments,
        out ReadResult? invalid)
    {
        invalid = null;
        // Each extractor sets invalid when it fails, and || stops at the first failure, so later
        // arguments are not read once an earlier one is bad.
        if (!TryGetRequiredString(capabilityId, arguments, "table", out var table, out invalid) ||
            !TryGetOptionalStringArray(capabilityId, arguments, "fields", out var fields, out invalid) ||
            !TryGetOptionalStringArray(capabilityId, arguments, "additionalFields", out var additionalFields, out invalid) ||
            !TryGetOptionalFilters(capabilityId, arguments, out var filters, out invalid))
        {
            return null;
        }

        // Defaults applied here are offset 0, limit 100, includeMetadata false and viewMode
        // uiVisible. A limit of 2.5, or the string 50, is not an Int32 number, so it also becomes
        // 100; any further range handling belongs to the service.
        return _service.GetReferenceRows(new AssetReferenceRowsRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            table,
            fields,
            additionalFields,
            filters,
            GetOptionalInt(arguments, "offset"),
            GetOptionalInt(arguments, "limit", 100),
            GetOptionalBool(arguments, "includeMetadata"),
            GetOptionalString(arguments, "viewMode") ?? "uiVisible",
            GetOptionalString(arguments, "scenarioName") ?? GetOptionalString(arguments, "scenario")));
    }

    /// <summary>
    /// When the result is not ready, NotReady still receives the full result along with
    /// result.Reason, so the caller sees the service payload in both cases.
    /// </summary>
    private static ReadResult FromServiceResult(AssetReferenceResultBase result, ReadProvenance provenance)
    {
        return result.Ready
            ? ReadResult.Success(result, provenance)
            : ReadResult.NotReady(result, provenance, result.Reason);
    }

    /// <summary>
    /// Provenance records the capability and, through nameof, the service interface and handler
    /// type names.
    /// </summary>
    private static ReadProvenance CreateProvenance(string capabilityId)
    {
        return new ReadProvenance
        {
            CapabilityId = capabilityId,
            Source = nameof(IAssetReferenceDataService),
            Handler = nameof(AssetReferenceDataReadHandler),
        };
    }

    private static bool TryGetArgumentsObject(
        string capabilityId,
        JsonElement arguments,
        out JsonElement objectArguments,
        out ReadResult? invalidResult)
    {
        // Only a JSON object passes. Arrays, strings, null and an undefined default JsonElement
        // all produce an InvalidRequest.
        if (arguments.ValueKind == JsonValueKind.Object)
        {
            objectArguments = arguments;
            invalidResult = null;
            return true;
        }

        objectArguments = default;
        invalidResult = ReadResult.InvalidRequest(
            capabilityId,
            "Asset reference data arguments must be a JSON object.");
        return false;
    }

    private static bool RejectUnsupportedShape(
        string capabilityId,
        JsonElement arguments,
        out ReadResult? invalidResult)
    {
        // A property only has to be present to be rejected, so sort set to null fails too. Names
        // are checked in this order, so when both assetId and sort are present, the message names
        // assetId.
        string[] asIsUnsupported =
        [
            "assetId",
            "timeStep",
            "datasetId",
            "datasetType",
            "sort",
            "sortBy",
            "orderBy",
        ];

        foreach (var propertyName in asIsUnsupported)
        {
            if (arguments.TryGetProperty(propertyName, out _))
            {
                invalidResult = ReadResult.InvalidRequest(
                    capabilityId,
                    $"Asset reference data does not support '{propertyName}'. Use assetDomain, table, scenarioName, fields, filters, offset, and limit.");
                return false;
            }
        }

        invalidResult = null;
        return true;
    }

    private static bool TryGetRequiredString(
        string capabilityId,
        JsonElement arguments,
        string propertyName,
        out string value,
        out ReadResult? invalidResult)
    {
        // GetOptionalString reduces whitespace-only text to null, so a table of spaces counts as
        // missing. A non-string table such as 5 is reported the same way.
        value = GetOptionalString(arguments, propertyName) ?? string.Empty;
        if (value.Length > 0)
        {
            invalidResult = null;
            return true;
        }

        invalidResult = ReadResult.InvalidRequest(
            capabilityId,
            $"Asset reference data argument '{propertyName}' is required.");
        return false;
    }

    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        // Non-string kinds, JSON null included, read as absent rather than as an error.
        if (!arguments.TryGetProperty(propertyName, out var value) ||
            value.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        var text = value.GetString()?.Trim();
        // Returns trimmed text, so " Pipes " becomes Pipes. Empty or whitespace-only text becomes
        // null so that the callers' ?? fallbacks apply.
        return string.IsNullOrWhiteSpace(text) ? null : text;
    }

    private static int GetOptionalInt(JsonElement arguments, string propertyName, int defaultValue = 0)
    {
        // Requires a JSON number that fits Int32 exactly. Values such as 1.5, 3000000000 or a
        // string fall back to defaultValue.
        return arguments.TryGetProperty(propertyName, out var value) &&
               value.ValueKind == JsonValueKind.Number &&
               value.TryGetInt32(out var number)
            ? number
            : defaultValue;
    }

    private static bool GetOptionalBool(JsonElement arguments, string propertyName)
    {
        // Only JSON true yields true; false, null, strings and absence all give false.
        return arguments.TryGetProperty(propertyName, out var value) &&
               value.ValueKind switch
               {
                   JsonValueKind.True => true,
                   JsonValueKind.False => false,
                   _ => false,
               };
    }

    private static bool TryGetOptionalStringArray(
        string capabilityId,
        JsonElement arguments,
        string propertyName,
        out IReadOnlyList<string>? values,
        out ReadResult? invalidResult)
    {
        values = null;
        invalidResult = null;
        // An absent property returns true with values null, which differs from an empty array,
        // which yields an empty list.
        if (!arguments.TryGetProperty(propertyName, out var value))
        {
            return true;
        }

        // JSON null is not an array, so an explicit null is rejected here rather than treated as
        // absent.
        if (value.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(
                capabilityId,
                $"Asset reference data argument '{propertyName}' must be an array of strings.");
            return false;
        }

        var resolved = new List<string>();
        foreach (var item in value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
            {
                invalidResult = ReadResult.InvalidRequest(
                    capabilityId,
                    $"Asset reference data argument '{propertyName}' must contain only strings.");
                return false;
            }

            // Entries are trimmed but otherwise kept in order with duplicates, so " id " and "id"
            // become two identical entries.
            var text = item.GetString()?.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                invalidResult = ReadResult.InvalidRequest(
                    capabilityId,
                    $"Asset reference data argument '{propertyName}' must not contain empty strings.");
                return false;
            }

            resolved.Add(text);
        }

        values = resolved;
        return true;
    }

    private static bool TryGetOptionalFilters(
        string capabilityId,
        JsonElement arguments,
        out IReadOnlyList<AssetDataFilter>? filters,
        out ReadResult? invalidResult)
    {
        filters = null;
        invalidResult = null;
        if (!arguments.TryGetProperty("filters", out var value))
        {
            return true;
        }

        if (value.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(
                capabilityId,
                "Asset reference data argument 'filters' must be an array.");
            return false;
        }

        // Each filter needs nonblank field and operator strings, which TryGetRequiredString trims.
        // The value property is optional.
        var resolved = new List<AssetDataFilter>();
        foreach (var item in value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Object ||
                !TryGetRequiredString(capabilityId, item, "field", out var field, out invalidResult) ||
                !TryGetRequiredString(capabilityId, item, "operator", out var operatorName, out invalidResult))
            {
                return false;
            }

            object? filterValue = null;
            if (item.TryGetProperty("value", out var valueProperty))
            {
                // A missing value and an explicit JSON null both leave filterValue null, so the
                // service cannot tell them apart.
                filterValue = ToPrimitiveValue(valueProperty);
            }

            resolved.Add(new AssetDataFilter(field, operatorName, filterValue));
        }

        filters = resolved;
        return true;
    }

    private static object? ToPrimitiveValue(JsonElement value)
    {
        // Numbers try Int64 first, so 7 becomes a long and 7.5 becomes a double. Objects and
        // arrays fall through to ToString and reach the service as their raw JSON text.
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number when value.TryGetInt64(out var integer) => integer,
            JsonValueKind.Number when value.TryGetDouble(out var floating) => floating,
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            _ => value.ToString(),
        };
    }
}
