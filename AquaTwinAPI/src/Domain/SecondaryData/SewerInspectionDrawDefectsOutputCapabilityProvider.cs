/*
 * Publishes a read-only capability for the features that Draw Defects writes, and turns that
 * capability's JSON arguments into validated options. The provider builds one capability record,
 * taking availability from an optional resolver for the live list and fixed Available for the
 * catalog, and it reuses the options class's static argument schema. TryParse checks the argument
 * kind first, then rejects unknown keys, then reads each field in a fixed order and range-checks
 * limit and the assetIds count. Only after all checks pass does it trim and deduplicate the
 * arrays. Every failure returns a plain message plus a structured ArgumentValidationError with a
 * path under "arguments".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Both capability lists build the same record through CreateCapability and differ only in the
/// availability they pass in.
/// </summary>
public sealed class SewerInspectionDrawDefectsOutputCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    public const string CapabilityId = "asset.inspection.drawDefectsOutput.read";

    /// <summary>
    /// When this is null, ResolveAvailability falls back to Available, so the provider counts as
    /// always available.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public SewerInspectionDrawDefectsOutputCapabilityProvider() => _availabilityResolver = null;

    /// <summary>
    /// The resolver is required here; use the parameterless constructor for "always available".
    /// </summary>
    public SewerInspectionDrawDefectsOutputCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
        => _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));

    /// <summary>
    /// The list reports live availability from the resolver. Definitions always report Available,
    /// so the catalog entry does not depend on current state.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => new[] { CreateCapability(ResolveAvailability()) };
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => new[] { CreateCapability(CapabilityAvailability.Available()) };

    /// <summary>
    /// The resolver is invoked on every GetCapabilities call, so the reported availability can
    /// change between calls.
    /// </summary>
    private CapabilityAvailability ResolveAvailability()
        => _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available();

    /// <summary>
    /// A new CapabilityInfo is built on each call. Domain, Licenses, HostMode and Examples use
    /// collection initializers without "new", which add to collections the CapabilityInfo instance
    /// already holds.
    /// </summary>
    private static CapabilityInfo CreateCapability(CapabilityAvailability availability) => new()
    {
        SchemaVersion = "2026-10-13",
        CapabilityId = CapabilityId,
        DisplayName = "Read drawn CCTV defect output",
        Description = "Reads the actual ArcGIS Pipe Inspections output layers and persisted DefectPoint, DefectConnection, and DefectContinous feature rows created by Draw Defects. Supports inspection, pipe, layer, field, and paging filters.",
        Lane = CapabilityLane.Read,
        Domain = { "asset", "sewer", "inspection", "defect", "map" },
        ObjectType = "sewerInspectionDrawDefectsOutput",
        Licenses = { "Asset" },
        HostMode = { "arcgis" },
        Risk = CapabilityRisk.VerifiedRead,
        RequiresApproval = false,
        Availability = availability,
        ArgumentSchema = SewerInspectionDrawDefectsOutputReadOptions.ArgumentSchema,
        Examples =
        {
            new CapabilityExample { Label = "Read sampled Draw Defects feature evidence", ArgumentsJson = "{\"inspectionName\":\"autoTest\",\"assetIds\":[\"47500\"],\"limit\":100}" }
        }
    };
}

/// <summary>
/// The type is immutable through init-only properties, and its defaults match the read defaults in
/// TryParse.
/// </summary>
public sealed class SewerInspectionDrawDefectsOutputReadOptions
{
    /// <summary>
    /// The same constant is the property default, the default read value for limit, and the schema
    /// default.
    /// </summary>
    public const int DefaultLimit = 100;
    /// <summary>
    /// Both limits apply per layer, not to the combined result.
    /// </summary>
    public const int MaximumLimit = 1000;
    public const int MaximumAssetIdCount = 100;

    /// <summary>
    /// This prefixes every error path, so a bad offset is reported at "arguments.offset".
    /// </summary>
    private const string Root = "arguments";

    public string? InspectionName { get; init; }
    /// <summary>
    /// An empty list means the argument was omitted, null or an empty array.
    /// </summary>
    public IReadOnlyList<string> AssetIds { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Layers { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Fields { get; init; } = Array.Empty<string>();
    /// <summary>
    /// These defaults equal the defaultValue arguments passed in TryParse, so omitted arguments and
    /// an empty object give equal options.
    /// </summary>
    public int Offset { get; init; } = 0;
    public int Limit { get; init; } = DefaultLimit;
    public bool IncludeGeometry { get; init; } = true;

    /// <summary>
    /// This overload drops the structured error and keeps only the message.
    /// </summary>
    public static bool TryParse(JsonElement arguments, out SewerInspectionDrawDefectsOutputReadOptions options, out string error)
        => TryParse(arguments, out options, out error, out _);

    public static bool TryParse(
        JsonElement arguments,
        out SewerInspectionDrawDefectsOutputReadOptions options,
        out string error,
        out ArgumentValidationError? validation)
    {
        // Defaults are assigned before any return, so options is never null, even on failure.
        options = new SewerInspectionDrawDefectsOutputReadOptions();
        // On success, error stays empty and validation stays null.
        error = string.Empty;
        validation = null;

        switch (arguments.ValueKind)
        {
            // Omitted or null arguments yield all defaults: offset 0, limit 100, geometry
            // included.
            case JsonValueKind.Undefined or JsonValueKind.Null:
                // This returns the default instance created above without reading anything.
                return true;

            // Arrays, strings, numbers and Booleans all fail here as wrongType. Only an object
            // falls through to the key check.
            case not JsonValueKind.Object:
                error = "Draw Defects output read arguments must be a JSON object.";
                validation = ArgumentReader.WrongType(Root, "JSON object", arguments);
                return false;
        }

        // Keys are checked against ArgumentFields before any value is read, so an unknown key
        // fails even when every known value is valid.
        validation = ArgumentReader.Object(arguments, Root, ArgumentFields);
        if (validation is not null)
        {
            error = validation.Message;
            return false;
        }

        // This is a short-circuit chain. The first failing field stops parsing, and error and
        // validation keep that field's result.
        if (!TryReadOptionalString(arguments, "inspectionName", out var inspectionName, out error, out validation) ||
            !TryReadStringArray(arguments, "assetIds", out var assetIds, out error, out validation) ||
            !TryReadStringArray(arguments, "layers", out var layers, out error, out validation) ||
            !TryReadStringArray(arguments, "fields", out var fields, out error, out validation) ||
            !TryReadNonNegativeInt(arguments, "offset", 0, out var offset, out error, out validation) ||
            !TryReadNonNegativeInt(arguments, "limit", DefaultLimit, out var limit, out error, out validation) ||
            !TryReadBool(arguments, "includeGeometry", true, out var includeGeometry, out error, out validation))
            return false;
        // limit is range-checked only after reading, so 0 passes the non-negative read and fails
        // here. offset has no upper bound beyond Int32.
        if (limit is < 1 or > MaximumLimit)
        {
            // For example, limit 0 or 1001 ends here. options is still the default instance from
            // the top, not a partly parsed one.
            error = $"limit must be between 1 and {MaximumLimit}.";
            validation = new ArgumentValidationError
            {
                Code = "invalidValue",
                Path = "arguments.limit",
                Expected = $"integer from 1 to {MaximumLimit}",
                Actual = limit.ToString(),
                Message = error,
                Hint = $"Use a per-layer limit from 1 to {MaximumLimit}."
            };
            return false;
        }
        // The cap counts raw entries before deduplication, so 101 entries that are all "A1" are
        // still rejected.
        if (assetIds.Count > MaximumAssetIdCount)
        {
            // This check runs after limit, so a request that breaks both rules reports only the
            // limit error.
            error = $"assetIds cannot contain more than {MaximumAssetIdCount} values.";
            validation = new ArgumentValidationError
            {
                Code = "invalidValue",
                Path = "arguments.assetIds",
                Expected = $"at most {MaximumAssetIdCount} values before deduplication",
                Actual = $"{assetIds.Count} values",
                Message = error,
                Hint = $"Supply at most {MaximumAssetIdCount} array entries, including duplicates."
            };
            return false;
        }

        // The arrays are deduplicated case-insensitively, keeping the first spelling and order:
        // ["A1","a1","B"] becomes ["A1","B"].
        options = new SewerInspectionDrawDefectsOutputReadOptions
        {
            InspectionName = inspectionName,
            AssetIds = NormalizeDistinct(assetIds),
            Layers = NormalizeDistinct(layers),
            Fields = NormalizeDistinct(fields),
            Offset = offset,
            Limit = limit,
            IncludeGeometry = includeGeometry
        };
        // Only this path replaces the default instance.
        return true;
    }

    /// <summary>
    /// This is called only after TryParse has confirmed an object. TryGetProperty on a non-object
    /// JsonElement throws InvalidOperationException.
    /// </summary>
    private static bool TryReadOptionalString(JsonElement arguments, string propertyName, out string? value, out string error, out ArgumentValidationError? validation)
    {
        value = null;
        error = string.Empty;
        validation = null;

        // An absent key and an explicit null are treated the same way, and both leave value null.
        if (!arguments.TryGetProperty(propertyName, out var element) || element.ValueKind == JsonValueKind.Null)
            return true;
        if (element.ValueKind != JsonValueKind.String)
        {
            error = $"{propertyName} must be a string.";
            validation = ArgumentReader.WrongType(ArgumentReader.PropertyPath(Root, propertyName), "string", element);
            return false;
        }

        // A blank or whitespace-only name becomes null, meaning no inspection filter.
        value = element.GetString()?.Trim();
        // For example, "  autoTest " becomes "autoTest", while "   " trims to "" and becomes null.
        if (value?.Length == 0)
            value = null;
        return true;
    }

    /// <summary>
    /// The whole array is rejected at its first bad item. Valid items are never partly kept.
    /// </summary>
    private static bool TryReadStringArray(JsonElement arguments, string propertyName, out IReadOnlyList<string> values, out string error, out ArgumentValidationError? validation)
    {
        values = Array.Empty<string>();
        error = string.Empty;
        validation = null;

        if (!arguments.TryGetProperty(propertyName, out var element) || element.ValueKind == JsonValueKind.Null)
            return true;
        // A bare string such as "A1" is not wrapped into a one-item array. It fails as wrongType.
        if (element.ValueKind != JsonValueKind.Array)
        {
            error = $"{propertyName} must be an array of strings.";
            validation = ArgumentReader.WrongType(ArgumentReader.PropertyPath(Root, propertyName), "array of strings", element);
            return false;
        }

        var parsed = new List<string>();
        foreach (var item in element.EnumerateArray())
        {
            // parsed.Count equals the current item's index, because every earlier item was either
            // added or ended the method.
            var itemPath = $"{ArgumentReader.PropertyPath(Root, propertyName)}[{parsed.Count}]";
            // For example, a numeric ID such as 47500 at index 2 fails at "arguments.assetIds[2]".
            // Numbers are never converted to strings.
            if (item.ValueKind != JsonValueKind.String)
            {
                error = $"{propertyName} must contain only strings.";
                validation = ArgumentReader.WrongType(itemPath, "string", item);
                return false;
            }

            // Whitespace-only entries fail the whole parse rather than being dropped. A blank
            // inspectionName, by contrast, simply becomes "no filter".
            var text = item.GetString()?.Trim();
            // Because the text is trimmed first, a null string and an all-space string both land
            // here.
            if (string.IsNullOrWhiteSpace(text))
            {
                error = $"{propertyName} cannot contain empty values.";
                validation = new ArgumentValidationError
                {
                    Code = "empty",
                    Path = itemPath,
                    Expected = "nonempty string",
                    Actual = "empty string",
                    Message = error,
                    Hint = "Supply a string containing a non-whitespace value."
                };
                return false;
            }
            // The stored text is already trimmed, so the later Trim in NormalizeDistinct changes
            // nothing for these values.
            parsed.Add(text);
        }
        // An empty array gives an empty list, the same as omitting the key.
        values = parsed;
        return true;
    }

    /// <summary>
    /// The given default is returned when the key is absent or null. Callers pass 0 for offset and
    /// DefaultLimit for limit.
    /// </summary>
    private static bool TryReadNonNegativeInt(JsonElement arguments, string propertyName, int defaultValue, out int value, out string error, out ArgumentValidationError? validation)
    {
        value = defaultValue;
        error = string.Empty;
        validation = null;

        if (!arguments.TryGetProperty(propertyName, out var element) || element.ValueKind == JsonValueKind.Null)
            return true;
        // Kind is checked first because TryGetInt32 throws on non-numbers. Values outside Int32,
        // or fractions like 2.5, fail as wrongType.
        if (element.ValueKind != JsonValueKind.Number || !element.TryGetInt32(out value))
        {
            error = $"{propertyName} must be a non-negative integer.";
            // This branch covers non-number kinds, values beyond Int32 such as 3000000000, and
            // fractions such as 2.5. All of them get the same wrongType code.
            validation = ArgumentReader.WrongType(
                ArgumentReader.PropertyPath(Root, propertyName),
                "non-negative 32-bit integer",
                element,
                "Use a whole JSON integer from 0 to 2147483647, without a decimal point or exponent.");
            return false;
        }
        // Negative whole numbers parse successfully, so they are reported separately as
        // invalidValue.
        if (value < 0)
        {
            // For example, -1 reaches this point, while 0 is accepted. For limit, 0 then fails the
            // later range check.
            error = $"{propertyName} must be a non-negative integer.";
            validation = new ArgumentValidationError
            {
                Code = "invalidValue",
                Path = ArgumentReader.PropertyPath(Root, propertyName),
                Expected = "integer from 0 to 2147483647",
                Actual = value.ToString(),
                Message = error,
                Hint = "Supply a non-negative JSON integer."
            };
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only real JSON true or false is accepted. Strings such as "true" and numbers such as 1 fail
    /// as wrongType.
    /// </summary>
    private static bool TryReadBool(JsonElement arguments, string propertyName, bool defaultValue, out bool value, out string error, out ArgumentValidationError? validation)
    {
        value = defaultValue;
        error = string.Empty;
        validation = null;

        if (!arguments.TryGetProperty(propertyName, out var element) || element.ValueKind == JsonValueKind.Null)
            return true;
        if (element.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
        {
            error = $"{propertyName} must be a boolean.";
            validation = ArgumentReader.WrongType(ArgumentReader.PropertyPath(Root, propertyName), "boolean", element);
            return false;
        }
        value = element.GetBoolean();
        return true;
    }

    /// <summary>
    /// The result is a new array, so later changes to the source list do not reach the options.
    /// Comparison ignores case, and the first spelling is kept.
    /// </summary>
    private static IReadOnlyList<string> NormalizeDistinct(IReadOnlyList<string> values)
        => values
            .Select(value => value.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

    /// <summary>
    /// This must match the schema's property names and the reads in TryParse. A key missing here is
    /// rejected before it is read.
    /// </summary>
    private static readonly string[] ArgumentFields =
    {
        "inspectionName", "assetIds", "layers", "fields", "offset", "limit", "includeGeometry"
    };

    /// <summary>
    /// The schema bounds come from MaximumLimit, DefaultLimit and MaximumAssetIdCount.
    /// </summary>
    internal static JsonElement ArgumentSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = new[] { "object", "null" },
        additionalProperties = false,
        properties = new
        {
            inspectionName = new { type = new[] { "string", "null" }, description = "Optional inspection-name filter. Omitted/null/blank means no filter; strings are trimmed. Native output availability and matching remain with the map reader." },
            assetIds = new { type = new[] { "array", "null" }, maxItems = MaximumAssetIdCount, items = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" }, description = "String asset IDs; numeric coercion is not supported. Omitted/null/empty means no ID filter. Strings are trimmed and deduplicated case-insensitively, retaining the first spelling and leading zeros. The raw array is capped before deduplication." },
            layers = new { type = new[] { "array", "null" }, items = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" }, description = "Omitted/null/empty selects the existing Draw Defects layers. Strings are trimmed and deduplicated case-insensitively. Layer aliases and actual map-layer resolution remain native-owned." },
            fields = new { type = new[] { "array", "null" }, items = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" }, description = "Optional output projection; omitted/null/empty uses the existing evidence fields. Strings are trimmed and deduplicated case-insensitively. The reader reports available/missing fields and includes the native object-ID field." },
            offset = new { type = new[] { "integer", "null" }, minimum = 0, maximum = 2147483647, @default = 0, description = "Offset within each layer. Omitted/null uses zero. JSON numbers must parse as Int32 without a decimal point or exponent." },
            limit = new { type = new[] { "integer", "null" }, minimum = 1, maximum = MaximumLimit, @default = DefaultLimit, description = "Maximum sampled rows per layer. Omitted/null uses 100. JSON numbers must parse as Int32 without a decimal point or exponent." },
            includeGeometry = new { type = new[] { "boolean", "null" }, @default = true, description = "Include the existing geometry evidence. Omitted/null uses true." }
        },
        description = "Owned Draw Defects output read arguments, with ordinal case-sensitive property names. Omission/null/empty object retains defaults. This reads existing output; map readiness, native layer/field resolution and cancellation retain their existing order."
    });
}
