/*
 * Serves four saved-asset read capabilities over an injected ISavedAssetItemService: two list the
 * stored saved selections or saved queries, and two resolve one named selection or query into
 * asset rows. Read trims the capability id, checks it, runs the shared argument validation,
 * requires a JSON object, and then dispatches on the id. The row reads turn each resolved asset
 * into a flat dictionary, apply the optional filters in order, and then page the result. Service
 * failures become InvalidRequest or NotReady results through ToReadResult. The only state is the
 * service reference, which is set once in a constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.ApiSurface.Arguments;
using CyneTra.AssetModule.Service;
using CyneTra.AssetModule.SavedItems;

namespace AquaTwinAPI.Domain.SavedItems;

public sealed class SavedAssetItemsReadHandler : IReadHandler
{
    /// <summary>
    /// CanHandle and the switch in Read match these exact strings with a case-sensitive comparison,
    /// so any new capability must be added in both places.
    /// </summary>
    public const string SavedSelectionRegistryCapabilityId = "asset.savedSelectionRegistry.read";
    public const string SavedSelectionRowsCapabilityId = "asset.savedSelectionRows.read";
    public const string SavedQueryRegistryCapabilityId = "asset.savedQueryRegistry.read";
    public const string SavedQueryRowsCapabilityId = "asset.savedQueryRows.read";

    /// <summary>
    /// Never null after construction, because the injecting constructor rejects null.
    /// </summary>
    private readonly ISavedAssetItemService _service;

    /// <summary>
    /// Convenience constructor that wires the concrete SavedAssetItemService; tests and hosts can
    /// pass their own through the other overload.
    /// </summary>
    public SavedAssetItemsReadHandler()
        : this(new SavedAssetItemService())
    {
    }

    public SavedAssetItemsReadHandler(ISavedAssetItemService service)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Exact match only, with no trimming: " asset.savedQueryRows.read" returns false here,
    /// although Read trims before calling this.
    /// </summary>
    public bool CanHandle(string capabilityId)
    {
        return capabilityId is SavedSelectionRegistryCapabilityId
            or SavedSelectionRowsCapabilityId
            or SavedQueryRegistryCapabilityId
            or SavedQueryRowsCapabilityId;
    }

    public ReadResult Read(ReadRequest request)
    {
        // A null id becomes empty, which fails CanHandle and returns NotSupported with an empty id
        // instead of throwing.
        var capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        if (!CanHandle(capabilityId))
        {
            return ReadResult.NotSupported(capabilityId);
        }

        // The shared validator runs first, and its structured error is returned unchanged with its
        // message.
        var validationError = SavedAssetItemsArguments.Validate(capabilityId, request.Arguments);
        if (validationError is not null)
        {
            return ReadResult.InvalidRequest(capabilityId, validationError.Message, validationError);
        }

        // This check is needed because JsonElement.TryGetProperty throws on non-object elements,
        // and every helper below calls it on these arguments.
        if (!TryGetArgumentsObject(capabilityId, request.Arguments, out var arguments, out var invalidResult))
        {
            return invalidResult!;
        }

        // assetDomain is passed to the service as null when it is absent or not a JSON string, for
        // example a number.
        var assetDomain = GetOptionalString(arguments, "assetDomain");
        var provenance = CreateProvenance(capabilityId);
        return capabilityId switch
        {
            SavedSelectionRegistryCapabilityId => ReadSavedSelectionRegistry(assetDomain, provenance),
            SavedSelectionRowsCapabilityId => ReadSavedSelectionRows(arguments, assetDomain),
            SavedQueryRegistryCapabilityId => ReadSavedQueryRegistry(assetDomain, provenance),
            SavedQueryRowsCapabilityId => ReadSavedQueryRows(arguments, assetDomain),
            _ => ReadResult.NotReady((false, "Unsupported saved asset item capability."), provenance, "Unsupported saved asset item capability.")
        };
    }

    /// <summary>
    /// TotalCount is taken from the selection list, so it always equals the number of items
    /// emitted; warnings and source provenance are copied from the service result.
    /// </summary>
    private ReadResult ReadSavedSelectionRegistry(string assetDomain, ReadProvenance provenance)
    {
        var result = _service.ListSavedSelections(assetDomain);
        return ToReadResult(result, provenance, registry => new SavedSelectionRegistryPayload(
            true,
            registry.AssetDomain,
            registry.Selections.Count,
            registry.Selections.Select(item => new SavedSelectionRegistryItem(
                item.Name,
                item.Comment,
                item.Tag,
                item.AssetDomain,
                item.TotalCount,
                item.AssetCounts.Select(count => new SavedSelectionAssetCount(count.AssetType, count.AssetTypeId, count.Count)).ToList())).ToList(),
            registry.Warnings.Select(warning => new SavedSelectionRegistryWarning(warning.Name, warning.Reason)).ToList(),
            ToReadProvenance(registry.Provenance)));
    }

    /// <summary>
    /// Steps run in this order: required name, path-safety check, filter parsing, service resolve,
    /// row building, filtering, paging. Offset defaults to 0 and limit to 1000 before PageRows
    /// clamps them.
    /// </summary>
    private ReadResult ReadSavedSelectionRows(JsonElement arguments, string assetDomain)
    {
        if (!TryGetRequiredString(SavedSelectionRowsCapabilityId, arguments, "selectionName", out var selectionName, out var invalidResult))
        {
            return invalidResult!;
        }

        // Rejects path-like names before the service sees them, for example "../x" or "a/b". The
        // service still gets the untrimmed name.
        if (!IsSafeSavedSelectionName(selectionName))
        {
            return InvalidArgument(
                SavedSelectionRowsCapabilityId,
                "arguments.selectionName",
                "invalidValue",
                "stored saved selection name, not a path",
                "unsafe name",
                "selectionName must be a saved selection name, not a path.");
        }

        if (!TryGetOptionalFilters(SavedSelectionRowsCapabilityId, arguments, out var filters, out invalidResult))
        {
            return invalidResult!;
        }

        // assetType is optional and is passed as null when it is absent or not a string.
        var result = _service.ResolveSavedSelection(assetDomain, selectionName, GetOptionalString(arguments, "assetType"));
        return ToSavedRowsReadResult(result, CreateProvenance(SavedSelectionRowsCapabilityId), filters, GetOptionalInt(arguments, "offset", 0), GetOptionalInt(arguments, "limit", 1000), "Saved Selection", resolved => resolved.Assets.Select(asset => (IReadOnlyDictionary<string, object?>)new Dictionary<string, object?>
        {
            ["selectionName"] = asset.SourceName,
            ["assetDomain"] = asset.AssetDomain,
            ["assetType"] = asset.AssetType,
            ["assetTypeId"] = asset.AssetTypeId,
            ["assetId"] = asset.AssetId,
            ["objectId"] = asset.ObjectId,
            ["facilityId"] = asset.FacilityId ?? asset.AssetId,
            ["tag"] = asset.Tag,
            ["comment"] = asset.Comment,
            ["source"] = asset.Source
        }).ToList());
    }

    /// <summary>
    /// Each stored query is copied field by field, including CanEvaluate and NotReadyReason, so
    /// callers can see which queries cannot be resolved.
    /// </summary>
    private ReadResult ReadSavedQueryRegistry(string assetDomain, ReadProvenance provenance)
    {
        var result = _service.ListSavedQueries(assetDomain);
        return ToReadResult(result, provenance, registry => new SavedQueryRegistryPayload(
            true,
            registry.AssetDomain,
            registry.Queries.Count,
            registry.Queries.Select(query => new SavedQueryRegistryItem(
                query.Name,
                query.Parent,
                query.AssetDomain,
                query.AssetType,
                query.AssetTypeId,
                query.DataSourceType,
                query.Field1,
                query.FieldOperation1,
                query.CompareValue1,
                query.IsAnd,
                query.Field2,
                query.FieldOperation2,
                query.CompareValue2,
                query.ActiveOnly,
                query.UseExpression,
                query.Expression,
                query.Comment,
                query.CanEvaluate,
                query.NotReadyReason)).ToList(),
            ToReadProvenance(registry.Provenance)));
    }

    /// <summary>
    /// Unlike selection rows, queryName gets no path-safety check and no assetType argument is
    /// forwarded.
    /// </summary>
    private ReadResult ReadSavedQueryRows(JsonElement arguments, string assetDomain)
    {
        if (!TryGetRequiredString(SavedQueryRowsCapabilityId, arguments, "queryName", out var queryName, out var invalidResult))
        {
            return invalidResult!;
        }

        if (!TryGetOptionalFilters(SavedQueryRowsCapabilityId, arguments, out var filters, out invalidResult))
        {
            return invalidResult!;
        }

        var result = _service.ResolveSavedQuery(assetDomain, queryName);
        return ToSavedRowsReadResult(result, CreateProvenance(SavedQueryRowsCapabilityId), filters, GetOptionalInt(arguments, "offset", 0), GetOptionalInt(arguments, "limit", 1000), "Saved Query", resolved => resolved.Assets.Select(asset => (IReadOnlyDictionary<string, object?>)new Dictionary<string, object?>
        {
            ["queryName"] = asset.SourceName,
            ["assetDomain"] = asset.AssetDomain,
            ["assetType"] = asset.AssetType,
            ["assetTypeId"] = asset.AssetTypeId,
            ["assetId"] = asset.AssetId,
            ["objectId"] = asset.ObjectId,
            ["facilityId"] = asset.FacilityId ?? asset.AssetId,
            ["dataSourceType"] = asset.DataSourceType ?? "Attribute",
            ["source"] = asset.Source
        }).ToList());
    }

    /// <summary>
    /// Shared tail of both row reads. rowFactory builds every row, TryApplyFilters narrows them,
    /// and PageRows slices them into the envelope.
    /// </summary>
    private static ReadResult ToSavedRowsReadResult(
        SavedAssetItemResult<SavedAssetResolveResult> result,
        ReadProvenance provenance,
        IReadOnlyList<AssetDataFilter>? filters,
        int offset,
        int limit,
        string sourceName,
        Func<SavedAssetResolveResult, IReadOnlyList<IReadOnlyDictionary<string, object?>>> rowFactory)
    {
        // For a failure or a missing value, ToReadResult returns InvalidRequest or NotReady, so
        // the placeholder payload is never built.
        if (!result.IsSuccess || result.Value is null)
        {
            return ToReadResult(result, provenance, _ => new object());
        }

        // Filtering happens before paging, so TotalAvailable and Truncated describe the filtered
        // set, not the raw resolve.
        var rows = rowFactory(result.Value);
        if (!TryApplyFilters(provenance.CapabilityId, rows, filters, out var filteredRows, out var invalidResult))
        {
            return invalidResult!;
        }

        // The zeros and the empty array are placeholders; PageRows overwrites Offset, Limit,
        // TotalAvailable, Returned, Truncated and Rows through a with-expression.
        return ReadResult.Success(
            PageRows(filteredRows, offset, limit, new SavedRowsEnvelope(
                true,
                result.Value.AssetDomain,
                sourceName,
                0,
                0,
                0,
                0,
                false,
                Array.Empty<IReadOnlyDictionary<string, object?>>(),
                ToReadProvenance(result.Value.Provenance))),
            provenance,
            result.Message);
    }

    /// <summary>
    /// The order matters: success needs both IsSuccess and a non-null Value. A success flag with a
    /// null Value falls through to NotReady unless InvalidRequest is also set.
    /// </summary>
    private static ReadResult ToReadResult<T>(SavedAssetItemResult<T> result, ReadProvenance provenance, Func<T, object> payloadFactory)
    {
        if (result.IsSuccess && result.Value is not null)
        {
            return ReadResult.Success(payloadFactory(result.Value), provenance, result.Message);
        }

        if (result.InvalidRequest)
        {
            return ReadResult.InvalidRequest(provenance.CapabilityId, result.Message ?? "Invalid saved asset item request.");
        }

        return ReadResult.NotReady((false, result.Message ?? "Saved asset item is not ready."), provenance, result.Message);
    }

    /// <summary>
    /// On success the element is returned as is, not copied or normalized.
    /// </summary>
    private static bool TryGetArgumentsObject(string capabilityId, JsonElement arguments, out JsonElement objectArguments, out ReadResult? invalidResult)
    {
        if (arguments.ValueKind == JsonValueKind.Object)
        {
            objectArguments = arguments;
            invalidResult = null;
            return true;
        }
        objectArguments = default;
        invalidResult = ReadResult.InvalidRequest(capabilityId, $"{capabilityId} arguments must be a JSON object.");
        return false;
    }

    /// <summary>
    /// Fails for a missing, non-string, empty or whitespace-only property, for example "queryName":
    /// 5 or "  ". A passing value is returned untrimmed.
    /// </summary>
    private static bool TryGetRequiredString(string capabilityId, JsonElement arguments, string propertyName, out string value, out ReadResult? invalidResult)
    {
        value = GetOptionalString(arguments, propertyName) ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(value))
        {
            invalidResult = null;
            return true;
        }

        invalidResult = ReadResult.InvalidRequest(capabilityId, $"{capabilityId} requires '{propertyName}'.");
        return false;
    }

    /// <summary>
    /// Only JSON strings count; null, numbers and objects all yield null.
    /// </summary>
    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        return arguments.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
    }

    /// <summary>
    /// Negative integers are raised to 0, so "limit": -5 becomes 0, which PageRows then clamps to
    /// 1. A fraction such as 10.5 or a string such as "10" falls back to the default.
    /// </summary>
    private static int GetOptionalInt(JsonElement arguments, string propertyName, int defaultValue)
    {
        return arguments.TryGetProperty(propertyName, out var value) && value.TryGetInt32(out var number)
            ? Math.Max(0, number)
            : defaultValue;
    }

    /// <summary>
    /// Parses the filters array into AssetDataFilter records without checking fields or operators;
    /// TryApplyFilters does that against the rows. A missing "filters" property succeeds with null
    /// filters, but "filters": null fails as a non-array.
    /// </summary>
    private static bool TryGetOptionalFilters(string capabilityId, JsonElement arguments, out IReadOnlyList<AssetDataFilter>? filters, out ReadResult? invalidResult)
    {
        filters = null;
        invalidResult = null;
        if (!arguments.TryGetProperty("filters", out var filtersElement))
        {
            return true;
        }

        if (filtersElement.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(capabilityId, $"{capabilityId} argument 'filters' must be an array.");
            return false;
        }

        var values = new List<AssetDataFilter>();
        foreach (var filterElement in filtersElement.EnumerateArray())
        {
            if (filterElement.ValueKind != JsonValueKind.Object ||
                !TryGetRequiredString(capabilityId, filterElement, "field", out var field, out invalidResult) ||
                !TryGetRequiredString(capabilityId, filterElement, "operator", out var op, out invalidResult))
            {
                // The ??= keeps the specific "requires 'field'" or "requires 'operator'" message
                // from TryGetRequiredString. The generic message is used only when the element
                // itself is not an object, because earlier successful calls left invalidResult
                // null.
                invalidResult ??= ReadResult.InvalidRequest(capabilityId, $"{capabilityId} argument 'filters' must contain only objects.");
                return false;
            }

            // An absent "value" and an explicit JSON null both give null, and TryApplyFilters
            // accepts null only for isNull and isNotNull.
            object? value = null;
            if (filterElement.TryGetProperty("value", out var valueElement))
            {
                value = ToPrimitiveValue(valueElement);
            }

            values.Add(new AssetDataFilter(field, op, value));
        }

        filters = values;
        return true;
    }

    /// <summary>
    /// Builds a fresh instance each time; the row reads create their own from their constant, which
    /// gives the same content as the one built in Read.
    /// </summary>
    private static ReadProvenance CreateProvenance(string capabilityId)
    {
        return new ReadProvenance
        {
            CapabilityId = capabilityId,
            Source = nameof(ISavedAssetItemService),
            Handler = nameof(SavedAssetItemsReadHandler)
        };
    }

    /// <summary>
    /// Example: 2500 rows with offset 2000 and limit 1000 returns 500 rows with Truncated false,
    /// because 2000 + 500 = 2500. Offset 0 with limit 1000 returns 1000 rows with Truncated true.
    /// An offset past the end returns no rows with Truncated false. A limit of 0 becomes 1, and
    /// 9000 becomes 5000.
    /// </summary>
    private static SavedRowsEnvelope PageRows(IReadOnlyList<IReadOnlyDictionary<string, object?>> rows, int offset, int limit, SavedRowsEnvelope template)
    {
        var normalizedOffset = Math.Max(0, offset);
        var normalizedLimit = Math.Clamp(limit, 1, 5000);
        var pagedRows = rows.Skip(normalizedOffset).Take(normalizedLimit).ToList();
        return template with
        {
            Offset = normalizedOffset,
            Limit = normalizedLimit,
            TotalAvailable = rows.Count,
            Returned = pagedRows.Count,
            Truncated = normalizedOffset + pagedRows.Count < rows.Count,
            Rows = pagedRows
        };
    }

    /// <summary>
    /// Filters are combined with AND in list order, each one narrowing the previous result. Each
    /// filter is validated just before it runs, so a bad later filter still fails the whole
    /// request. With no rows, all filter validation is skipped and unknown fields or operators
    /// pass.
    /// </summary>
    private static bool TryApplyFilters(
        string capabilityId,
        IReadOnlyList<IReadOnlyDictionary<string, object?>> rows,
        IReadOnlyList<AssetDataFilter>? filters,
        out IReadOnlyList<IReadOnlyDictionary<string, object?>> filteredRows,
        out ReadResult? invalidResult)
    {
        filteredRows = rows;
        invalidResult = null;
        if (filters is null || filters.Count == 0 || rows.Count == 0)
        {
            return true;
        }

        IReadOnlyList<IReadOnlyDictionary<string, object?>> values = rows;
        var index = 0;
        foreach (var filter in filters)
        {
            var path = $"arguments.filters[{index++}]";
            if (filter is null || string.IsNullOrWhiteSpace(filter.Field))
            {
                invalidResult = InvalidArgument(capabilityId, $"{path}.field", "missing", "nonempty field name", "missing or blank", $"{capabilityId} filters require a field.");
                return false;
            }

            // The field is looked up against all resolved rows, not just the rows left after
            // earlier filters. The stored key casing is returned, so "ASSETID" becomes "assetId",
            // and later lookups use that exact key.
            var field = ResolveRowField(rows, filter.Field);
            if (field is null)
            {
                invalidResult = InvalidArgument(capabilityId, $"{path}.field", "unsupported", "a field present in resolved saved asset rows", "unknown field", $"Unknown saved asset row filter field '{filter.Field}'.");
                return false;
            }

            // Strips non-alphanumeric characters and lowercases, so "is_Null" becomes "isnull" and
            // "Greater-Than" becomes "greaterthan". Symbols such as ">=" become empty and are
            // rejected as unsupported.
            var op = NormalizeToken(filter.Operator);
            // This check runs before the operator check, so an unknown operator with no value is
            // reported as a missing value.
            if (filter.Value is null && op != "isnull" && op != "isnotnull")
            {
                invalidResult = InvalidArgument(
                    capabilityId,
                    $"{path}.value",
                    "missing",
                    "nonnull comparison value or null-check operator",
                    "missing or null",
                    $"Saved asset row filter '{filter.Field}' uses operator '{filter.Operator}' without a value. Use isNull or isNotNull for null checks.");
                return false;
            }

            if (!IsSupportedFilterOperator(op))
            {
                invalidResult = InvalidArgument(capabilityId, $"{path}.operator", "unsupported", "a supported saved row filter operator", "unsupported operator", $"Unsupported saved asset row filter operator '{filter.Operator}'.");
                return false;
            }

            // A row without the resolved key is matched as if the value were null, so isNull keeps
            // it.
            values = values.Where(row => Matches(row.TryGetValue(field, out var raw) ? raw : null, op, filter.Value)).ToList();
        }

        filteredRows = values;
        return true;
    }

    /// <summary>
    /// The message is prefixed with the argument path, for example "arguments.filters[1].field:
    /// Unknown saved asset row filter field 'x'.", and the structured error is attached.
    /// </summary>
    private static ReadResult InvalidArgument(
        string capabilityId,
        string path,
        string code,
        string expected,
        string actual,
        string message)
    {
        var error = new ArgumentValidationError
        {
            Code = code,
            Path = path,
            Expected = expected,
            Actual = actual,
            Message = $"{path}: {message}"
        };
        return ReadResult.InvalidRequest(capabilityId, error.Message, error);
    }

    /// <summary>
    /// Scans the keys of every row and returns the first case-insensitive match in row order, or
    /// null if no row has the key.
    /// </summary>
    private static string? ResolveRowField(IReadOnlyList<IReadOnlyDictionary<string, object?>> rows, string requestedField)
    {
        return rows.SelectMany(row => row.Keys)
            .FirstOrDefault(key => string.Equals(key, requestedField.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Expects tokens already normalized by NormalizeToken; long and short forms such as
    /// "greaterthanorequal" and "gte" are equivalent.
    /// </summary>
    private static bool IsSupportedFilterOperator(string op)
    {
        return op is "equals" or "eq" or "notequals" or "ne" or "contains" or "startswith" or "isnull" or "isnotnull" or "greaterthan" or "gt" or "greaterthanorequal" or "gte" or "lessthan" or "lt" or "lessthanorequal" or "lte";
    }

    /// <summary>
    /// contains and startswith compare invariant-culture string forms while ignoring case. The
    /// ordering and equality operators go through Compare, which prefers numbers.
    /// </summary>
    private static bool Matches(object? raw, string op, object? expected)
    {
        return op switch
        {
            "equals" or "eq" => Compare(raw, expected) == 0,
            "notequals" or "ne" => Compare(raw, expected) != 0,
            "contains" => Convert.ToString(raw, System.Globalization.CultureInfo.InvariantCulture)?.IndexOf(Convert.ToString(expected, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0,
            "startswith" => Convert.ToString(raw, System.Globalization.CultureInfo.InvariantCulture)?.StartsWith(Convert.ToString(expected, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) == true,
            "isnull" => raw is null,
            "isnotnull" => raw is not null,
            "greaterthan" or "gt" => Compare(raw, expected) > 0,
            "greaterthanorequal" or "gte" => Compare(raw, expected) >= 0,
            "lessthan" or "lt" => Compare(raw, expected) < 0,
            "lessthanorequal" or "lte" => Compare(raw, expected) <= 0,
            _ => false
        };
    }

    /// <summary>
    /// Numeric comparison is used only when both sides convert to double. For example, raw "10"
    /// against expected 9 compares 10.0 with 9.0 and is greater, while "abc" against 9 falls back
    /// to an ordinal, case-insensitive string comparison.
    /// </summary>
    private static int Compare(object? left, object? right)
    {
        if (TryConvertDouble(left, out var leftNumber) && TryConvertDouble(right, out var rightNumber))
        {
            return leftNumber.CompareTo(rightNumber);
        }

        return string.Compare(Convert.ToString(left, System.Globalization.CultureInfo.InvariantCulture), Convert.ToString(right, System.Globalization.CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Strings, booleans and numeric types are IConvertible, so "12.5" gives 12.5 and true gives 1.
    /// Text that does not parse is caught and reported as not numeric instead of throwing.
    /// </summary>
    private static bool TryConvertDouble(object? value, out double number)
    {
        if (value is IConvertible)
        {
            try
            {
                number = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
        }

        number = 0;
        return false;
    }

    /// <summary>
    /// Keeps only letters and digits, lowercased with the invariant culture; null becomes empty.
    /// </summary>
    private static string NormalizeToken(string? value)
    {
        return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }

    /// <summary>
    /// Whole JSON numbers become long, for example 5 becomes 5L, and others become double, for
    /// example 5.5. Objects and arrays become their raw JSON text, which is then compared as a
    /// string.
    /// </summary>
    private static object? ToPrimitiveValue(JsonElement value)
    {
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number when value.TryGetInt64(out var integer) => integer,
            JsonValueKind.Number when value.TryGetDouble(out var number) => number,
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            _ => value.ToString()
        };
    }

    /// <summary>
    /// Copies each service provenance entry's Source and Detail into the read-surface type, keeping
    /// the order.
    /// </summary>
    private static IReadOnlyList<ReadSourceProvenance> ToReadProvenance(IReadOnlyList<SavedAssetSourceProvenance> provenance)
    {
        return provenance.Select(item => new ReadSourceProvenance(item.Source, item.Detail)).ToList();
    }

    /// <summary>
    /// The name is trimmed before the checks. It rejects rooted paths, "." and "..", both directory
    /// separators, the platform volume separator and any control character. A name such as "..x"
    /// passes because it only rejects exact dot names.
    /// </summary>
    private static bool IsSafeSavedSelectionName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        var trimmed = name.Trim();
        return !Path.IsPathRooted(trimmed)
            && !string.Equals(trimmed, ".", StringComparison.Ordinal)
            && !string.Equals(trimmed, "..", StringComparison.Ordinal)
            && !trimmed.Contains(Path.DirectorySeparatorChar)
            && !trimmed.Contains(Path.AltDirectorySeparatorChar)
            && !trimmed.Contains(Path.VolumeSeparatorChar)
            && !trimmed.Any(char.IsControl);
    }
}
