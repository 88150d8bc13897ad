/*
 * Turns the loose JSON arguments of the "model.twinSets.catalog.read" capability into a checked
 * options object, and publishes a JSON Schema that states the same rules. The handler calls
 * TryParse first; on failure it returns an invalid-request result with the message and, when one
 * is built, a structured ArgumentValidationError. On success it passes the options to the adapter
 * and wraps the adapter's result with provenance. Adapter ArgumentException becomes an invalid
 * request, and TwinSetsCatalogReadNotReadyException becomes a not-ready result. The remaining
 * types shape a catalog page: paging counts, an optional scenario-reference summary, items and
 * provenance.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Read;

namespace AquaTwinAPI.Domain.Model;

/// <summary>
/// The property defaults (view sets, offset 0, limit 100, no scenario references) are exactly what
/// TryParse returns for null or absent arguments.
/// </summary>
public sealed class TwinSetsCatalogReadOptions
{
    public const int DefaultLimit = 100;
    /// <summary>
    /// Larger accepted limits are capped rather than rejected, so a limit of 750 parses as 500.
    /// </summary>
    public const int MaximumLimit = 500;
    public string View { get; init; } = "sets";
    public string? TypeId { get; init; }
    public string? SourceName { get; init; }
    public string? NamePrefix { get; init; }
    public bool IncludeScenarioReferences { get; init; }
    public int Offset { get; init; }
    public int Limit { get; init; } = DefaultLimit;

    /// <summary>
    /// Ordinal comparison makes names case-sensitive, so "View" or "Limit" is rejected as unknown.
    /// </summary>
    private static readonly HashSet<string> AllowedProperties = new(StringComparer.Ordinal)
    {
        "view", "typeId", "sourceName", "namePrefix", "includeScenarioReferences", "offset", "limit"
    };

    internal static JsonElement ArgumentSchema()
    {
        // Matches strings made only of .NET white-space characters, including the empty string, so
        // the schema accepts the same blank views that TryParse replaces with sets.
        var selectorWhitespace = new { type = "string", pattern = "^[\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]*$" };
        // Matches every view value that the parser treats as sets: the literal, null, or a blank
        // string.
        var setsView = new { anyOf = new object[] { new { @const = "sets" }, new { type = "null" }, selectorWhitespace } };
        var properties = new Dictionary<string, object?>();
        // Rejects "." and "..", and any value containing a slash, backslash, colon or NUL,
        // mirroring the character checks in SafeIdentifier.
        foreach (var name in new[] { "typeId", "sourceName", "namePrefix" })
            properties[name] = new
            {
                type = new[] { "string", "null" },
                not = new { anyOf = new object[] { new { @enum = new[] { ".", ".." } }, new { type = "string", pattern = "[/\\\\:\\u0000]" } } },
                description = "Optional raw non-path string or null. Empty text becomes null only after view checks; exact native type/catalog/filter meaning remains authoritative."
            };
        // Nonblank views must match one of the three names exactly and case-sensitively; " sets"
        // fails both here and in TryParse.
        properties["view"] = new
        {
            type = new[] { "string", "null" },
            @default = "sets",
            anyOf = new object[] { new { @enum = new[] { "types", "sets", "mergeTargets" } }, new { type = "null" }, selectorWhitespace },
            description = "Omitted/null/blank view defaults to sets. Nonblank values are exact and are not trimmed."
        };
        properties["offset"] = new
        {
            type = "integer",
            minimum = 0,
            maximum = int.MaxValue,
            @default = 0,
            description = "Nonnegative whole JSON Int32, without a decimal point or exponent; supplied null is invalid."
        };
        // The schema accepts limits above MaximumLimit, because TryParse caps them instead of
        // failing.
        properties["limit"] = new
        {
            type = "integer",
            minimum = 1,
            maximum = int.MaxValue,
            @default = DefaultLimit,
            description = "Positive whole JSON Int32, without a decimal point or exponent; accepted values above 500 are capped to 500. Supplied null is invalid."
        };
        properties["includeScenarioReferences"] = new { type = "boolean", @default = false };
        // Null is a valid whole argument value, and additionalProperties false matches the
        // unknown-name check in TryParse.
        var schema = new Dictionary<string, object?>
        {
            ["type"] = new[] { "object", "null" },
            ["additionalProperties"] = false,
            ["properties"] = properties,
            ["allOf"] = new object?[]
            {
                new
                {
                    // Three conditionals carry the cross-field rules: types forbids nonnull
                    // selectors; sets (absent, null, blank or literal view) forbids sourceName;
                    // mergeTargets requires typeId and sourceName with at least one
                    // non-white-space character and forbids namePrefix.
                    @if = new { properties = new { view = new { @const = "types" } }, required = new[] { "view" } },
                    then = new { properties = new { typeId = new { type = "null" }, sourceName = new { type = "null" }, namePrefix = new { type = "null" } } }
                },
                new
                {
                    @if = new { anyOf = new object[] { new { not = new { required = new[] { "view" } } }, new { properties = new { view = setsView } } } },
                    then = new { properties = new { sourceName = new { type = "null" } } }
                },
                new
                {
                    @if = new { properties = new { view = new { @const = "mergeTargets" } }, required = new[] { "view" } },
                    then = new
                    {
                        required = new[] { "typeId", "sourceName" },
                        properties = new
                        {
                            typeId = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" },
                            sourceName = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" },
                            namePrefix = new { type = "null" }
                        }
                    }
                }
            }
        };
        // The @ prefixes only escape C# keywords, so the serialized keys are "const", "enum",
        // "default" and "if".
        return JsonSerializer.SerializeToElement(schema);
    }

    /// <summary>
    /// Keeps the two-output call shape and drops the structured diagnostic.
    /// </summary>
    public static bool TryParse(JsonElement arguments, out TwinSetsCatalogReadOptions options, out string error)
        => TryParse(arguments, out options, out error, out _);

    /// <summary>
    /// Checks run in a fixed order (object kind, names, string types, view, path safety, per-view
    /// selector rules, offset, limit, includeScenarioReferences), and the first failure wins; on
    /// failure, options stays a default instance.
    /// </summary>
    public static bool TryParse(JsonElement arguments, out TwinSetsCatalogReadOptions options, out string error, out ArgumentValidationError? validation)
    {
        options = new TwinSetsCatalogReadOptions();
        error = string.Empty;
        validation = null;
        // Null or missing arguments succeed with the defaults.
        if (arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null) return true;
        if (arguments.ValueKind != JsonValueKind.Object)
            return Fail("Arguments must be a JSON object.", ArgumentReader.WrongType("arguments", "JSON object or null", arguments), out error, out validation);
        // EnumerateObject yields every occurrence of a repeated name, so this loop catches
        // duplicates before TryGetProperty reads a single one.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var property in arguments.EnumerateObject())
        {
            if (!AllowedProperties.Contains(property.Name))
                return FailField($"Unknown Twin Sets catalog argument '{property.Name}'.", property.Name, "unknown", "an accepted catalog field", ArgumentReader.TypeName(property.Value), out error, out validation);
            if (!seen.Add(property.Name))
                return FailField($"Duplicate Twin Sets catalog argument '{property.Name}'.", property.Name, "duplicate", "one property with this name", "duplicate property", out error, out validation);
        }
        // Short-circuits at the first non-string selector; error and validation then come from
        // that failing TryString call.
        if (!TryString(arguments, "view", out var view, out error, out validation)
            || !TryString(arguments, "typeId", out var typeId, out error, out validation)
            || !TryString(arguments, "sourceName", out var source, out error, out validation)
            || !TryString(arguments, "namePrefix", out var prefix, out error, out validation))
            return false;
        // Only blank views fall back to sets; nonblank text is never trimmed.
        view = string.IsNullOrWhiteSpace(view) ? "sets" : view;
        if (view is not ("types" or "sets" or "mergeTargets"))
            return FailField("view must be types, sets, or mergeTargets.", "view", "invalidValue", "types, sets, or mergeTargets", JsonSerializer.Serialize(view), out error, out validation);
        // Reports the first unsafe selector in the order typeId, sourceName, namePrefix; empty
        // strings pass.
        var invalid = !SafeIdentifier(typeId) ? "typeId" : !SafeIdentifier(source) ? "sourceName" : !SafeIdentifier(prefix) ? "namePrefix" : null;
        if (invalid is not null) return FailField("typeId, sourceName, and namePrefix must be single non-path values.", invalid, "invalidValue", "single non-path string or null", "string outside the existing safety rules", out error, out validation);
        // An empty string counts as supplied here, so typeId "" with view types is rejected even
        // though EmptyToNull would later turn it into null.
        if (view == "types" && (typeId is not null || source is not null || prefix is not null))
            return FailField("types does not accept typeId, sourceName, or namePrefix.", typeId is not null ? "typeId" : source is not null ? "sourceName" : "namePrefix", "invalidValue", "selector omitted or null for types", "supplied nonnull selector", out error, out validation);
        if (view == "sets" && source is not null)
            return FailField("sets does not accept sourceName.", "sourceName", "invalidValue", "omitted or null for sets", "supplied nonnull selector", out error, out validation);
        // Both selectors need non-white-space text; for example, typeId "  " reports field typeId
        // with code "empty", while a missing or null typeId reports "missing".
        if (view == "mergeTargets" && (string.IsNullOrWhiteSpace(typeId) || string.IsNullOrWhiteSpace(source)))
        {
            var name = string.IsNullOrWhiteSpace(typeId) ? "typeId" : "sourceName";
            var value = name == "typeId" ? typeId : source;
            return FailField("mergeTargets requires typeId and sourceName.", name, value is null ? "missing" : "empty", "nonblank string for mergeTargets", value is null ? "missing or null" : "blank string", out error, out validation);
        }
        if (view == "mergeTargets" && prefix is not null)
            return FailField("mergeTargets does not accept namePrefix.", "namePrefix", "invalidValue", "omitted or null for mergeTargets", "supplied nonnull selector", out error, out validation);
        var offset = 0;
        if (arguments.TryGetProperty("offset", out var offsetValue))
        {
            // JSON null, strings, fractions and numbers outside Int32 all fail TryGetInt32 or the
            // kind check and are reported as a wrong type, not as an invalid value.
            if (offsetValue.ValueKind != JsonValueKind.Number || !offsetValue.TryGetInt32(out offset))
                return Fail("offset must be a nonnegative integer.", ArgumentReader.WrongType("arguments.offset", "nonnegative whole JSON Int32", offsetValue), out error, out validation);
            if (offset < 0)
                return FailField("offset must be a nonnegative integer.", "offset", "invalidValue", "integer >= 0", offset.ToString(), out error, out validation);
        }
        var limit = DefaultLimit;
        if (arguments.TryGetProperty("limit", out var limitValue))
        {
            if (limitValue.ValueKind != JsonValueKind.Number || !limitValue.TryGetInt32(out limit))
                return Fail("limit must be a positive integer.", ArgumentReader.WrongType("arguments.limit", "positive whole JSON Int32", limitValue), out error, out validation);
            if (limit <= 0)
                return FailField("limit must be a positive integer.", "limit", "invalidValue", "integer > 0", limit.ToString(), out error, out validation);
        }
        // Capping happens after validation, so 0 still fails while 10000 becomes 500; offset is
        // never capped.
        limit = Math.Min(limit, MaximumLimit);
        var references = false;
        if (arguments.TryGetProperty("includeScenarioReferences", out var referencesValue))
        {
            if (referencesValue.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
                return Fail("includeScenarioReferences must be Boolean.", ArgumentReader.WrongType("arguments.includeScenarioReferences", "Boolean", referencesValue), out error, out validation);
            references = referencesValue.GetBoolean();
        }
        // Empty selectors become null only here, after the view rules ran; white-space-only
        // strings such as a namePrefix of "  " are kept as they are.
        options = new TwinSetsCatalogReadOptions
        {
            View = view,
            TypeId = EmptyToNull(typeId),
            SourceName = EmptyToNull(source),
            NamePrefix = EmptyToNull(prefix),
            IncludeScenarioReferences = references,
            Offset = offset,
            Limit = limit
        };
        return true;
    }

    /// <summary>
    /// Absent and JSON null both yield null; any other non-string kind fails; an empty string is
    /// returned as "".
    /// </summary>
    private static bool TryString(JsonElement root, string name, out string? value, out string error, out ArgumentValidationError? validation)
    {
        value = null;
        error = string.Empty;
        validation = null;
        if (!root.TryGetProperty(name, out var property) || property.ValueKind == JsonValueKind.Null) return true;
        if (property.ValueKind != JsonValueKind.String)
            return Fail($"{name} must be a string or null.", ArgumentReader.WrongType(ArgumentReader.PropertyPath("arguments", name), "string or null", property), out error, out validation);
        value = property.GetString();
        return true;
    }
    /// <summary>
    /// Null and empty pass; otherwise rooted paths (platform-dependent via Path.IsPathRooted), dot
    /// names and values with separators, colon or NUL fail.
    /// </summary>
    private static bool SafeIdentifier(string? value) => string.IsNullOrEmpty(value) || (!Path.IsPathRooted(value) && value != "." && value != ".." && value.IndexOfAny(['/', '\\', ':', '\0']) < 0);
    private static string? EmptyToNull(string? value) => string.IsNullOrEmpty(value) ? null : value;
    private static bool Fail(string message, ArgumentValidationError diagnostic, out string error, out ArgumentValidationError? validation)
    {
        error = message;
        validation = diagnostic;
        return false;
    }
    /// <summary>
    /// The diagnostic path is built from "arguments" and the field name, and the same message is
    /// used for both the error text and the diagnostic.
    /// </summary>
    private static bool FailField(string message, string name, string code, string expected, string actual, out string error, out ArgumentValidationError? validation)
        => Fail(message, new ArgumentValidationError { Code = code, Path = ArgumentReader.PropertyPath("arguments", name), Expected = expected, Actual = actual, Message = message }, out error, out validation);
}

public sealed class TwinSetsCatalogReadHandler(ITwinSetsCatalogReadAdapter adapter) : IReadHandler
{
    private readonly ITwinSetsCatalogReadAdapter _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
    /// <summary>
    /// Only the exact, case-sensitive capability id is handled.
    /// </summary>
    public bool CanHandle(string capabilityId) => string.Equals(capabilityId, "model.twinSets.catalog.read", StringComparison.Ordinal);
    public ReadResult Read(ReadRequest request)
    {
        // Chooses the InvalidRequest overload depending on whether a structured diagnostic was
        // produced.
        if (!TwinSetsCatalogReadOptions.TryParse(request.Arguments, out var options, out var error, out var validation))
            return validation is null
                ? ReadResult.InvalidRequest("model.twinSets.catalog.read", error)
                : ReadResult.InvalidRequest("model.twinSets.catalog.read", error, validation);
        try
        {
            // The request's cancellation token is passed through; exceptions other than the two
            // caught below propagate to the caller.
            var result = _adapter.Read(options, request.CancellationToken);
            return ReadResult.Success(result, new ReadProvenance { CapabilityId = "model.twinSets.catalog.read", Source = "AquaTwin authoritative Twin Sets catalog", Handler = nameof(TwinSetsCatalogReadHandler) });
        }
        catch (ArgumentException exception)
        {
            // Any ArgumentException from the adapter, including derived types, becomes an invalid
            // request with only its message and no structured diagnostic.
            return ReadResult.InvalidRequest("model.twinSets.catalog.read", exception.Message);
        }
        catch (TwinSetsCatalogReadNotReadyException exception)
        {
            // The not-ready payload carries ready false and the exception message as the reason,
            // with the same provenance a success would have.
            return ReadResult.NotReady(new { ready = false, reason = exception.Message }, new ReadProvenance { CapabilityId = "model.twinSets.catalog.read", Source = "AquaTwin authoritative Twin Sets catalog", Handler = nameof(TwinSetsCatalogReadHandler) }, exception.Message);
        }
    }
}

public sealed class TwinSetsCatalogReadResult
{
    public string SchemaVersion { get; init; } = "1.0";
    public string ProjectIdentity { get; init; } = string.Empty;
    public string ProjectDisplayName { get; init; } = string.Empty;
    public string ActiveScenario { get; init; } = string.Empty;
    public string AuthoritativeDomain { get; init; } = string.Empty;
    public string View { get; init; } = string.Empty;
    public int TotalCount { get; init; }
    public int Offset { get; init; }
    public int Limit { get; init; }
    public bool HasMore { get; init; }

    /// <summary>
    /// When no scenario-reference summary is set, the property is left out of the serialized JSON
    /// instead of written as null.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public TwinSetsScenarioReferenceSummary? ScenarioReferences { get; init; }
    public IReadOnlyList<object> Items { get; init; } = [];
    public TwinSetsCatalogProvenance Provenance { get; init; } = new();
}

/// <summary>
/// The defaults describe a snapshot of the twinSetCatalog artifact with paths not exposed unless
/// set otherwise.
/// </summary>
public sealed class TwinSetsCatalogProvenance
{
    public string Artifact { get; init; } = "twinSetCatalog";
    public string Consistency { get; init; } = "snapshot";
    public bool PathsExposed { get; init; }
}

public sealed record TwinSetTypeCatalogItem(string? TypeId, string? Caption, int Ordinal, IReadOnlyList<string> CreateModes, bool SupportsCurrentSelection, bool MergeAvailable, bool OpenTwinAttributesAvailable, int SetCount);
/// <summary>
/// ScenarioReferenceCount is nullable, so a catalog item can carry no reference count at all.
/// </summary>
public sealed record TwinSetCatalogItem(string TypeId, string Name, IReadOnlyList<string> SupportedOperations, int? ScenarioReferenceCount);
