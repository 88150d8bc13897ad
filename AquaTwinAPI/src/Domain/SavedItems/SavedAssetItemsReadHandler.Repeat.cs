/*
 * Serves four read capabilities over saved asset selections and saved queries by passing each
 * ReadRequest to the injected saved-item service and shaping its results into ReadResult payloads.
 * Read trims the capability id, requires the arguments to be a JSON object and reads an optional
 * assetDomain, then routes to one of four readers. Registry readers map a service registry to
 * payload records. Row readers validate a name, parse optional filters, resolve assets, flatten
 * them to dictionaries, filter them and page them. Service outcomes become Success, InvalidRequest
 * or NotReady through ToReadResult; apart from the four readers every helper is static, and the
 * service is the only state.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.AssetModule.SavedItems;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.SavedItems;

/// <summary>
/// Read handler for the saved selection and saved query capabilities; a caller can ask CanHandle
/// first, or call Read directly, which repeats the check itself.
/// </summary>
public sealed class SavedAssetItemsReadHandler : IReadHandler
{
    /// <summary>
    /// Capability ids are matched exactly and case-sensitively; Read trims surrounding whitespace
    /// before comparing.
    /// </summary>
    public const string SavedSelectionRegistryCapabilityId = "asset.savedSelectionRegistry.read";
    public const string SavedSelectionRowsCapabilityId = "asset.savedSelectionRows.read";
    public const string SavedQueryRegistryCapabilityId = "asset.savedQueryRegistry.read";
    public const string SavedQueryRowsCapabilityId = "asset.savedQueryRows.read";

    private readonly ISavedAssetItemService _service;

    /// <summary>
    /// Builds a concrete SavedAssetItemService when no service is supplied.
    /// </summary>
    public SavedAssetItemsReadHandler()
        : this(new SavedAssetItemService())
    {
    }

    public SavedAssetItemsReadHandler(ISavedAssetItemService service)
    {
        // A null service is rejected at construction, so the readers never need to check _service.
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Constant patterns compare ordinally and this method does not trim, so "
    /// asset.savedQueryRows.read" returns false here even though Read would accept it.
    /// </summary>
    public bool CanHandle(string capabilityId)
        => capabilityId is SavedSelectionRegistryCapabilityId
            or SavedSelectionRowsCapabilityId
            or SavedQueryRegistryCapabilityId
            or SavedQueryRowsCapabilityId;

    public ReadResult Read(ReadRequest request)
    {
        // A null id becomes empty, fails CanHandle and produces NotSupported with an empty id.
        var capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        if (!CanHandle(capabilityId))
        {
            return ReadResult.NotSupported(capabilityId);
        }

        // JsonElement.TryGetProperty throws on non-object elements, so this gate must run before
        // any argument lookup; a default (Undefined) element is rejected here as well.
        if (!TryGetArgumentsObject(capabilityId, request.Arguments, out var args, out var invalidArgs))
        {
            return invalidArgs!;
        }

        // Stays null when assetDomain is missing or not a JSON string, and is passed to the
        // service unchanged.
        var domain = GetOptionalString(args, "assetDomain");
        // Used by the registry readers; the row readers build an identical provenance of their
        // own.
        var provenance = CreateProvenance(capabilityId);

        return capabilityId switch
        {
            SavedSelectionRegistryCapabilityId => ReadSavedSelectionRegistry(domain, provenance),
            SavedSelectionRowsCapabilityId => ReadSavedSelectionRows(args, domain),
            SavedQueryRegistryCapabilityId => ReadSavedQueryRegistry(domain, provenance),
            SavedQueryRowsCapabilityId => ReadSavedQueryRows(args, domain),
            _ => ReadResult.NotReady(new { IsReady = false, Reason = "Unsupported saved asset item capability." }, provenance, "Unsupported saved asset item capability.")
        };
    }

    private ReadResult ReadSavedSelectionRegistry(string? assetDomain, ReadProvenance provenance)
    {
        var result = _service.ListSavedSelections(assetDomain);
        // The registry is returned whole with no paging, and TotalSelections is the full count of
        // the service's list.
        return ToReadResult(result, provenance, registry => new SavedSelectionRegistryPayload(
            IsReady: true,
            AssetDomain: registry.AssetDomain,
            TotalSelections: registry.Selections.Count,
            Selections: registry.Selections.Select(item => new SavedSelectionRegistryItem(
                item.Name,
                item.Comment,
                item.Tag,
                item.AssetDomain,
                item.TotalCount,
                item.AssetCounts.Select(count => new SavedSelectionAssetCount(
                        count.AssetType,
                        count.AssetTypeId,
                        count.Count))
                    .ToList()))
                .ToList(),
            Provenance: ToReadProvenance(registry.Provenance)));
    }

    /// <summary>
    /// Order matters: the name is checked first, then its form, then the filters, so a bad request
    /// never reaches ResolveSavedSelection.
    /// </summary>
    private ReadResult ReadSavedSelectionRows(JsonElement arguments, string? assetDomain)
    {
        if (!TryGetRequiredString(SavedSelectionRowsCapabilityId, arguments, "selectionName", out var name, out var invalid))
        {
            return invalid!;
        }

        // Rejects any name that holds an invalid file-name character or either directory
        // separator; "plants/a" is refused here, while "plants a" passes.
        if (!IsSafeSavedSelectionName(name))
        {
            return ReadResult.InvalidRequest(
                SavedSelectionRowsCapabilityId,
                "selectionName must be a saved selection name, not a path.");
        }

        // The filters are only parsed at this point; field names and operators are checked later,
        // against the resolved rows.
        if (!TryGetOptionalFilters(SavedSelectionRowsCapabilityId, arguments, out var filters, out invalid))
        {
            return invalid!;
        }

        // An optional assetType string is forwarded to the service as given; a non-string value
        // counts as absent.
        var result = _service.ResolveSavedSelection(assetDomain, name, GetOptionalString(arguments, "assetType"));
        var provenance = CreateProvenance(SavedSelectionRowsCapabilityId);
        // Offset defaults to 0 and limit to 1000. GetOptionalInt floors negatives to 0, and
        // PageRows then raises a limit of 0 to 1 and caps it at 5000.
        return ToSavedRowsReadResult(
            result,
            provenance,
            filters,
            GetOptionalInt(arguments, "offset", 0),
            GetOptionalInt(arguments, "limit", 1000),
            "Saved Selection",
            resolved => resolved.Assets
                .Select(asset => (IReadOnlyDictionary<string, object?>)new Dictionary<string, object?>
                {
                    // These keys are the only field names a filter can use; facilityId falls back
                    // to assetId when the asset has none.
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
                })
                .ToList());
    }

    private ReadResult ReadSavedQueryRegistry(string? assetDomain, ReadProvenance provenance)
    {
        var result = _service.ListSavedQueries(assetDomain);
        return ToReadResult(result, provenance, registry => new SavedQueryRegistryPayload(
            IsReady: true,
            AssetDomain: registry.AssetDomain,
            TotalQueries: registry.Queries.Count,
            Queries: registry.Queries.Select(query => new SavedQueryRegistryItem(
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
                    query.NotReadyReason))
                .ToList(),
            Provenance: ToReadProvenance(registry.Provenance)));
    }

    private ReadResult ReadSavedQueryRows(JsonElement arguments, string? assetDomain)
    {
        if (!TryGetRequiredString(SavedQueryRowsCapabilityId, arguments, "queryName", out var name, out var invalid))
        {
            return invalid!;
        }

        if (!TryGetOptionalFilters(SavedQueryRowsCapabilityId, arguments, out var filters, out invalid))
        {
            return invalid!;
        }

        var result = _service.ResolveSavedQuery(assetDomain, name);
        var provenance = CreateProvenance(SavedQueryRowsCapabilityId);
        return ToSavedRowsReadResult(
            result,
            provenance,
            filters,
            GetOptionalInt(arguments, "offset", 0),
            GetOptionalInt(arguments, "limit", 1000),
            "Saved Query",
            resolved => resolved.Assets
                .Select(asset => (IReadOnlyDictionary<string, object?>)new Dictionary<string, object?>
                {
                    // Query rows carry no tag or comment, so filters on those fields are reported
                    // as unknown; dataSourceType defaults to "Attribute" when the asset has none.
                    ["queryName"] = asset.SourceName,
                    ["assetDomain"] = asset.AssetDomain,
                    ["assetType"] = asset.AssetType,
                    ["assetTypeId"] = asset.AssetTypeId,
                    ["assetId"] = asset.AssetId,
                    ["objectId"] = asset.ObjectId,
                    ["facilityId"] = asset.FacilityId ?? asset.AssetId,
                    ["dataSourceType"] = asset.DataSourceType ?? "Attribute",
                    ["source"] = asset.Source
                })
                .ToList());
    }

    /// <summary>
    /// Shared by both row readers: it maps a service failure, flattens the assets through
    /// rowFactory, applies the filters, then pages the filtered rows.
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
        // A failure, or a success with a null Value, goes through ToReadResult. Its placeholder
        // factory is never called there, because ToReadResult only calls the factory on success
        // with a value.
        if (!result.IsSuccess || result.Value is null)
        {
            return ToReadResult(result, provenance, _ => new object());
        }

        // Rows are materialized once, so filtering and paging both work over the same list.
        var rows = rowFactory(result.Value);
        if (!TryApplyFilters(provenance.CapabilityId, rows, filters, out var filteredRows, out var invalidFilter))
        {
            return invalidFilter!;
        }

        // The zeros in the template are placeholders; PageRows replaces every paging field and
        // keeps the domain, source name and provenance.
        var page = PageRows(filteredRows, offset, limit, new SavedRowsEnvelope(
            IsReady: true,
            AssetDomain: result.Value.AssetDomain,
            SourceName: sourceName,
            Offset: 0,
            Limit: 0,
            TotalAvailable: 0,
            Returned: 0,
            Truncated: false,
            Rows: Array.Empty<IReadOnlyDictionary<string, object?>>(),
            Provenance: ToReadProvenance(result.Value.Provenance)));

        // The service message is passed through even on success.
        return ReadResult.Success(page, provenance, result.Message);
    }

    /// <summary>
    /// Precedence is: success with a value, then the InvalidRequest flag, then NotReady, whose
    /// reason falls back to a fixed text when the service gives no message.
    /// </summary>
    private static ReadResult ToReadResult<T>(
        SavedAssetItemResult<T> result,
        ReadProvenance provenance,
        Func<T, object> payloadFactory)
    {
        if (result.IsSuccess && result.Value is not null)
        {
            return ReadResult.Success(payloadFactory(result.Value), provenance, result.Message);
        }

        // This flag is consulted only after success has failed, so a result marked both successful
        // and invalid but with no value still lands here.
        if (result.InvalidRequest)
        {
            return ReadResult.InvalidRequest(provenance.CapabilityId, result.Message ?? "Invalid saved asset item request.");
        }

        return ReadResult.NotReady(new { IsReady = false, Reason = result.Message ?? "Saved asset item is not ready." }, provenance, result.Message);
    }

    private static bool TryGetArgumentsObject(
        string capabilityId,
        JsonElement arguments,
        out JsonElement objectArguments,
        out ReadResult? invalidResult)
    {
        // Only an object is accepted; arrays, strings and null all produce the same
        // InvalidRequest.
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

    private static bool TryGetRequiredString(
        string capabilityId,
        JsonElement arguments,
        string propertyName,
        out string value,
        out ReadResult? invalidResult)
    {
        // A property that is missing or not a string counts as empty. Whitespace-only values are
        // rejected but valid ones are not trimmed, so " Pumps " reaches the service with its
        // spaces.
        value = GetOptionalString(arguments, propertyName) ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(value))
        {
            invalidResult = null;
            return true;
        }

        invalidResult = ReadResult.InvalidRequest(capabilityId, $"{capabilityId} requires '{propertyName}'.");
        return false;
    }

    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        // Property names are matched case-sensitively; callers only pass object elements, which
        // TryGetProperty requires.
        if (arguments.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.String)
        {
            return value.GetString();
        }

        return null;
    }

    private static int GetOptionalInt(JsonElement arguments, string propertyName, int defaultValue)
    {
        // Negatives are floored to 0, so -5 becomes 0. A fractional value such as 2.5, or one
        // outside the Int32 range, falls back to the default.
        if (arguments.TryGetProperty(propertyName, out var value) && value.TryGetInt32(out var parsed))
        {
            return Math.Max(0, parsed);
        }

        return defaultValue;
    }

    private static bool TryGetOptionalFilters(
        string capabilityId,
        JsonElement arguments,
        out IReadOnlyList<AssetDataFilter>? filters,
        out ReadResult? invalidResult)
    {
        // A missing filters property succeeds with null filters, which TryApplyFilters treats as
        // no filtering.
        filters = null;
        invalidResult = null;
        if (!arguments.TryGetProperty("filters", out var value))
        {
            return true;
        }

        if (value.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(capabilityId, $"{capabilityId} argument 'filters' must be an array.");
            return false;
        }

        var list = new List<AssetDataFilter>();
        foreach (var item in value.EnumerateArray())
        {
            // Each element is checked to be an object before TryGetRequiredString probes it, since
            // property lookup needs an object.
            if (item.ValueKind != JsonValueKind.Object)
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, $"{capabilityId} argument 'filters' must contain objects.");
                return false;
            }

            // The || stops at the first failure, and that call's invalidResult is the one
            // returned; field and operator values are kept untrimmed.
            if (!TryGetRequiredString(capabilityId, item, "field", out var field, out invalidResult)
                || !TryGetRequiredString(capabilityId, item, "operator", out var op, out invalidResult))
            {
                return false;
            }

            // A missing value and a JSON null both give null; TryApplyFilters then allows null
            // only with the isNull or isNotNull operators.
            object? filterValue = null;
            if (item.TryGetProperty("value", out var valueElement))
            {
                filterValue = ToPrimitiveValue(valueElement);
            }

            list.Add(new AssetDataFilter(field, op, filterValue));
        }

        filters = list;
        return true;
    }

    /// <summary>
    /// Names the service interface and this handler as the source, alongside the capability id.
    /// </summary>
    private static ReadProvenance CreateProvenance(string capabilityId) => new()
    {
        CapabilityId = capabilityId,
        Source = nameof(ISavedAssetItemService),
        Handler = nameof(SavedAssetItemsReadHandler)
    };

    private static SavedRowsEnvelope PageRows(
        IReadOnlyList<IReadOnlyDictionary<string, object?>> rows,
        int offset,
        int limit,
        SavedRowsEnvelope template)
    {
        // Example with 2500 rows, offset 1000 and limit 1000: rows 1000 to 1999 are returned and
        // Truncated is true, since 2000 < 2500. With offset 2000, 500 rows come back and Truncated
        // is false.
        var safeOffset = Math.Max(0, offset);
        var safeLimit = Math.Clamp(limit, 1, 5000);
        var page = rows.Skip(safeOffset).Take(safeLimit).ToList();
        return template with
        {
            Offset = safeOffset,
            Limit = safeLimit,
            TotalAvailable = rows.Count,
            Returned = page.Count,
            Truncated = safeOffset + page.Count < rows.Count,
            Rows = page
        };
    }

    private static bool TryApplyFilters(
        string capabilityId,
        IReadOnlyList<IReadOnlyDictionary<string, object?>> rows,
        IReadOnlyList<AssetDataFilter>? filters,
        out IReadOnlyList<IReadOnlyDictionary<string, object?>> filteredRows,
        out ReadResult? invalidResult)
    {
        filteredRows = rows;
        invalidResult = null;
        // With no filters, or no rows at all, every row is returned and the filters are not
        // validated, so an unknown field on an empty result is not reported.
        if (filters is null || filters.Count == 0 || rows.Count == 0)
        {
            return true;
        }

        var current = rows;
        foreach (var filter in filters)
        {
            if (filter is null || string.IsNullOrWhiteSpace(filter.Field))
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, $"{capabilityId} filters require a field.");
                return false;
            }

            // Looks up the field among the keys of all original rows, ignoring case, and returns
            // the stored spelling, so "ASSETID" resolves to "assetId".
            var field = ResolveRowField(rows, filter.Field);
            if (field is null)
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, $"Unknown saved asset row filter field '{filter.Field}'.");
                return false;
            }

            // Operators are normalized before use, so "isNotNull", "is_not_null" and "IS NOT NULL"
            // all become "isnotnull".
            var op = NormalizeToken(filter.Operator);
            // The missing-value check runs before the operator check, so an unsupported operator
            // given without a value reports the missing-value message.
            if (filter.Value is null && op is not ("isnull" or "isnotnull"))
            {
                invalidResult = ReadResult.InvalidRequest(
                    capabilityId,
                    $"Saved asset row filter '{filter.Field}' uses operator '{filter.Operator}' without a value. Use isNull or isNotNull for null checks.");
                return false;
            }

            if (!IsSupportedFilterOperator(op))
            {
                invalidResult = ReadResult.InvalidRequest(capabilityId, $"Unsupported saved asset row filter operator '{filter.Operator}'.");
                return false;
            }

            // Each filter narrows the output of the previous one, so all filters must match
            // (logical AND).
            current = current
                .Where(row =>
                {
                    // A row without the key yields null, which matches isNull and fails most
                    // comparisons.
                    row.TryGetValue(field, out var raw);
                    return Matches(raw, op, filter.Value);
                })
                .ToList();
        }

        filteredRows = current;
        return true;
    }

    private static string? ResolveRowField(IReadOnlyList<IReadOnlyDictionary<string, object?>> rows, string requestedField)
        => rows
            .SelectMany(row => row.Keys)
            .FirstOrDefault(key => string.Equals(key, requestedField.Trim(), StringComparison.OrdinalIgnoreCase));

    private static bool IsSupportedFilterOperator(string op)
        => op is "equals" or "eq" or "notequals" or "ne" or "contains" or "startswith" or "isnull" or "isnotnull"
            or "greaterthan" or "gt" or "greaterthanorequal" or "gte" or "lessthan" or "lt" or "lessthanorequal" or "lte";

    /// <summary>
    /// Maps each supported operator to a test. "contains" and "startswith" compare invariant string
    /// forms without regard to case; the other comparisons go through Compare.
    /// </summary>
    private static bool Matches(object? raw, string op, object? expected)
        => op switch
        {
            "equals" or "eq" => Compare(raw, expected) == 0,
            "notequals" or "ne" => Compare(raw, expected) != 0,
            "contains" => Convert.ToString(raw, System.Globalization.CultureInfo.InvariantCulture)?
                .IndexOf(Convert.ToString(expected, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0,
            "startswith" => Convert.ToString(raw, System.Globalization.CultureInfo.InvariantCulture)?
                .StartsWith(Convert.ToString(expected, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) == true,
            "isnull" => raw is null,
            "isnotnull" => raw is not null,
            "greaterthan" or "gt" => Compare(raw, expected) > 0,
            "greaterthanorequal" or "gte" => Compare(raw, expected) >= 0,
            "lessthan" or "lt" => Compare(raw, expected) < 0,
            "lessthanorequal" or "lte" => Compare(raw, expected) <= 0,
            _ => false
        };

    /// <summary>
    /// Compares numerically when both sides convert to double, and otherwise by invariant strings
    /// ignoring case. For example, "10" against 9 compares as 10 &gt; 9, whereas an ordinal string
    /// comparison would put "10" before "9".
    /// </summary>
    private static int Compare(object? left, object? right)
    {
        if (TryConvertDouble(left, out var leftNumber) && TryConvertDouble(right, out var rightNumber))
        {
            return leftNumber.CompareTo(rightNumber);
        }

        return string.Compare(
            Convert.ToString(left, System.Globalization.CultureInfo.InvariantCulture),
            Convert.ToString(right, System.Globalization.CultureInfo.InvariantCulture),
            StringComparison.OrdinalIgnoreCase);
    }

    private static bool TryConvertDouble(object? value, out double number)
    {
        // Strings and booleans are IConvertible, so "12" parses to 12 and true becomes 1.
        // Unparsable text such as "abc" throws FormatException and falls back to a string
        // comparison, as does null, which is not IConvertible.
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
    /// Keeps only letters and digits and lowercases them with the invariant culture; a null
    /// operator becomes an empty token, which no operator matches.
    /// </summary>
    private static string NormalizeToken(string value)
        => new((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

    /// <summary>
    /// Integral JSON numbers become long and other numbers double. Arrays and objects become their
    /// raw JSON text and are then compared as strings.
    /// </summary>
    private static object? ToPrimitiveValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number when value.TryGetInt64(out var i) => i,
        JsonValueKind.Number when value.TryGetDouble(out var d) => d,
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null => null,
        _ => value.ToString()
    };

    /// <summary>
    /// Copies each service provenance entry's source and detail into the read-surface provenance
    /// type.
    /// </summary>
    private static IReadOnlyList<ReadSourceProvenance> ToReadProvenance(IReadOnlyList<SavedAssetSourceProvenance> provenance)
        => provenance.Select(item => new ReadSourceProvenance(item.Source, item.Detail)).ToList();

    /// <summary>
    /// Whitespace-only names are refused here as well, even though TryGetRequiredString has already
    /// rejected them.
    /// </summary>
    private static bool IsSafeSavedSelectionName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && !name.Contains(Path.DirectorySeparatorChar)
            && !name.Contains(Path.AltDirectorySeparatorChar);
    }
}
