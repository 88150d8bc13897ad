/*
 * Checks and describes the arguments of a row-reading request that runs in one of two modes:
 * normal streaming rows, or saved output, which IsSaved chooses when timeRange is present or
 * outputOnly is literally true. Validate runs the field checks shared by both modes first. In
 * saved mode only, it then applies extra rules on outputOnly, timeStep, asset selectors, filters
 * and timeRange, and it returns the first ArgumentValidationError it meets or null. Error builds
 * those diagnostics, and Invalid wraps one in an ArgumentException that GetDiagnostic reads back.
 * Schema publishes the same grammar as JSON Schema, built once from the PrimaryReadArguments
 * schemas plus a conditional saved-output branch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using ArgumentException = System.ArgumentException;

namespace AquaTwinAPI.Domain.PrimaryData;

internal static class DigitalTwinRowsArguments
{
    /// <summary>Saved-output mode is selected by the presence of timeRange or a literal outputOnly:true.</summary>
    internal static bool IsSaved(JsonElement arguments) =>
        arguments.ValueKind == JsonValueKind.Object &&
        (arguments.TryGetProperty("timeRange", out _) ||
         arguments.TryGetProperty("outputOnly", out var outputOnly) &&
             outputOnly.ValueKind == JsonValueKind.True);

    /// <summary>Validates the argument shape and returns the first diagnostic, or null when the arguments are accepted.</summary>
    internal static ArgumentValidationError? Validate(JsonElement arguments)
    {
        // The top-level check runs first and is given Fields as the accepted key list; any
        // diagnostic it returns ends validation before the per-field checks.
        if (ArgumentReader.Object(arguments, "arguments", Fields) is { } top) return top;
        // assetType is required in both modes, matching the schema's required list.
        if (ArgumentReader.String(arguments, "assetType", "arguments", required: true) is { } required)
            return required;

        // The mode is decided once here, and every saved-only rule further down depends on it.
        var saved = IsSaved(arguments);
        // In saved mode, a supplied scenarioName supersedes scenario entirely: its value and type are ignored.
        foreach (var field in new[] { "assetDomain", "assetId", "scenarioName", "scenario" })
        {
            if (saved && field == "scenario" && arguments.TryGetProperty("scenarioName", out _)) continue;
            // required is true only in saved mode for a key that is present, so a supplied saved
            // string gets the stricter required check while an absent one still passes; in normal
            // mode these strings stay optional.
            if (ArgumentReader.String(
                    arguments, field, "arguments",
                    required: saved && arguments.TryGetProperty(field, out _)
                ) is { } value) return value;
        }
        // These type checks run in both modes, and each loop returns the first failing member in
        // listed order, so a bad offset is reported before a bad limit.
        foreach (var name in new[] { "includeHidden", "includeEmptySections", "includeOutputSummary", "outputOnly" })
            if (ArgumentReader.OptionalBoolean(arguments, name, "arguments") is { } value) return value;
        foreach (var name in new[] { "offset", "limit", "timeStep" })
            if (ArgumentReader.OptionalInt32(arguments, name, "arguments") is { } value) return value;
        foreach (var name in new[] { "fields", "assetIds" })
            if (ArgumentReader.StringArray(arguments, name, "arguments") is { } value) return value;
        // Normal mode ends here: only the streaming reader's filter validation remains, and its
        // result, an error or null, is the answer.
        if (!saved)
        {
            if (PrimaryReadArguments.ValidateFilters(arguments) is { } streamingFilters) return streamingFilters;
            return null;
        }

        // In saved mode without timeRange, outputOnly is already true, so this fires only when
        // timeRange selected saved mode and outputOnly is given as false, null or another kind,
        // e.g. {"timeRange":{},"outputOnly":false}.
        if (arguments.TryGetProperty("outputOnly", out var selected) &&
            selected.ValueKind is not JsonValueKind.True)
            return Error("invalidValue", "arguments.outputOnly", "true", selected,
                "Saved timeRange requests require outputOnly:true when supplied.");
        // Saved mode reports a supplied null timeStep as a wrong type.
        if (arguments.TryGetProperty("timeStep", out var stepValue) &&
            stepValue.ValueKind is JsonValueKind.Null)
            return ArgumentReader.WrongType("arguments.timeStep", "32-bit integer", stepValue);
        // Presence alone is the conflict: both keys supplied fail even if one is null, and the
        // diagnostic points at assetIds.
        if (arguments.TryGetProperty("assetId", out _) &&
            arguments.TryGetProperty("assetIds", out var assetIds))
            return Error("conflict", "arguments.assetIds", "assetId or assetIds, not both", assetIds,
                "Specify assetId or assetIds, not both.");
        // An omitted filters key or [] passes, while null, an object or a non-empty array fails,
        // because saved mode selects assets only through assetId or assetIds.
        if (arguments.TryGetProperty("filters", out var filters) &&
            (filters.ValueKind is not JsonValueKind.Array || filters.GetArrayLength() is not 0))
            return Error("invalidValue", "arguments.filters", "empty array or omission", filters,
                "Saved-output mode accepts assetId or assetIds; apply result-value filters in the analysis tool.");
        // Saved mode selected by outputOnly:true alone has nothing further to check.
        if (!arguments.TryGetProperty("timeRange", out var timeRange)) return null;
        // timeRange must be an object whose keys come only from mode, startSeconds and endSeconds.
        if (ArgumentReader.Object(timeRange, "arguments.timeRange", new[] { "mode", "startSeconds", "endSeconds" }) is { } box)
            return box;
        // Both members present is a conflict; stepValue, captured by the earlier lookup of the
        // same key, supplies the reported kind.
        if (arguments.TryGetProperty("timeStep", out _))
            return Error("conflict", "arguments.timeStep", "timeRange or timeStep, not both", stepValue,
                "Specify timeRange or timeStep, not both.");
        // An omitted mode keeps this default, which never matches summary, so bounds stay allowed.
        string mode = string.Empty;
        if (timeRange.TryGetProperty("mode", out _))
        {
            // Once mode is present, it must pass the required string check before its text is
            // read.
            if (ArgumentReader.String(timeRange, "mode", "arguments.timeRange", required: true) is { } modeError)
                return modeError;
            var selectedMode = timeRange.GetProperty("mode");
            // Trimming comes before the case-insensitive comparison, so " Range " is accepted as
            // range.
            mode = selectedMode.GetString()!.Trim();
            if (!new[] { "allSaved", "range", "summary" }.Contains(mode, System.StringComparer.OrdinalIgnoreCase))
                return Error("invalidValue", "arguments.timeRange.mode", "allSaved, range or summary (case-insensitive)",
                    timeRange.GetProperty("mode"), "timeRange.mode must be allSaved, range or summary.");
        }
        // Each present bound is checked in order, startSeconds first, and an absent bound is
        // skipped.
        foreach (var field in new[] { "startSeconds", "endSeconds" })
        {
            if (!timeRange.TryGetProperty(field, out var bound)) continue;
            // Summary mode forbids any bound; e.g. {"mode":"SUMMARY","endSeconds":3600} yields a
            // conflict at arguments.timeRange.endSeconds before the value's type is looked at.
            if (string.Equals(mode, "summary", System.StringComparison.OrdinalIgnoreCase))
                return Error("conflict", $"arguments.timeRange.{field}", "omission in summary mode", bound,
                    "Summary mode summarizes all saved reporting periods; time bounds are not supported.");
            // A null bound is a wrong type here, not an omission.
            if (bound.ValueKind is JsonValueKind.Null)
                return ArgumentReader.WrongType($"arguments.timeRange.{field}", "32-bit integer", bound);
            // Each remaining bound must be a 32-bit integer; the two bounds are not compared with
            // each other here.
            if (ArgumentReader.OptionalInt32(timeRange, field, "arguments.timeRange") is { } value)
                return value;
        }
        // Checks of bounds and steps against saved data are not done here.
        return null;
    }

    /// <summary>Returns the diagnostic attached to an exception created by Invalid, if any.</summary>
    internal static ArgumentValidationError? GetDiagnostic(ArgumentException exception) =>
        exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError;

    /// <summary>
    /// Builds the same diagnostic as Error and stores it in the exception's Data under the
    /// ArgumentValidationError type, the key GetDiagnostic reads, so callers that throw can still
    /// hand back a structured error.
    /// </summary>
    internal static ArgumentException Invalid(string code, string path,
        string expected, JsonElement value, string message)
    {
        var error = Error(code, path, expected, value, message);
        return new ArgumentException(message) { Data = { [typeof(ArgumentValidationError)] = error } };
    }

    /// <summary>
    /// Actual names the JSON kind of the value: Undefined (key absent) becomes missing, true and
    /// false both become boolean, and other kinds are lower-cased, such as number or null. The path
    /// is prefixed unless the message already contains it; e.g. path arguments.filters gives
    /// "arguments.filters: Saved-output mode accepts ...".
    /// </summary>
    private static ArgumentValidationError Error(string code, string path,
        string expected, JsonElement value, string message) => new()
    {
        Code = code,
        Path = path,
        Expected = expected,
        Actual = value.ValueKind is JsonValueKind.Undefined ? "missing" :
            value.ValueKind is JsonValueKind.True or JsonValueKind.False ? "boolean" :
            value.ValueKind.ToString().ToLowerInvariant(),
        Message = message.Contains(path, System.StringComparison.Ordinal) ? message : $"{path}: {message}"
    };

    /// <summary>
    /// Top-level keys that Validate accepts in either mode; a new member must be added here as well
    /// as to the schema.
    /// </summary>
    private static readonly string[] Fields =
    {
        "assetType", "assetDomain", "assetId", "assetIds", "fields", "filters",
        "offset", "limit", "scenarioName", "scenario", "timeStep", "outputOnly",
        "timeRange", "includeHidden", "includeEmptySections", "includeOutputSummary"
    };

    /// <summary>
    /// Built once when the class is first initialized and then reused.
    /// </summary>
    internal static JsonElement Schema { get; } = BuildSchema();

    /// <summary>
    /// The result has three layers: base properties for both modes, a then branch applied when the
    /// if clause matches the same condition as IsSaved, and an else branch otherwise. Then-branch
    /// properties apply in addition to the base ones, so saved rules narrow the base rules rather
    /// than replace them.
    /// </summary>
    private static JsonElement BuildSchema()
    {
        // Start from the streaming contract and add the saved-output extension.
        var current = PrimaryReadArguments.GetSchema("asset.attributes.read").Value;
        // Values are typed object so that JsonElement copies of existing schemas and anonymous
        // objects can share one dictionary and serialize together.
        var properties = current.GetProperty("properties").EnumerateObject().ToDictionary(p => p.Name, p => (object)p.Value);
        // The four members copied from the properties-read schema replace or add entries over the
        // attributes-read base.
        var output = PrimaryReadArguments.GetSchema("asset.digitalTwin.properties.read").Value.GetProperty("properties");
        foreach (var name in new[] { "scenarioName", "scenario", "timeStep", "includeOutputSummary" })
            properties[name] = output.GetProperty(name);
        // The original scenario schema is kept for the else branch, because the base entry is next
        // relaxed to a description-only schema so it does not constrain saved requests that ignore
        // scenario.
        var scenarioText = properties["scenario"];
        properties["scenario"] = new { description = "Scenario alias; saved requests with a supplied nonblank scenarioName ignore this member and its value/type." };
        properties["includeEmptySections"] = new { type = new[] { "boolean", "null" }, @default = false, description = "Accepted shared-reader flag; has no effect on rows." };
        properties["assetIds"] = new
        {
            type = "array",
            items = Text("Exact quoted asset ID; existing trimming is retained. Case and leading zeros are preserved."),
            description = "Saved-output IDs; normal rows ignore valid supplied arrays. Empty arrays retain native owner behavior."
        };
        // Matches IsSaved: only literal true switches the mode.
        properties["outputOnly"] = new { type = new[] { "boolean", "null" }, @default = false, description = "Literal true selects saved output. False/null selects normal rows when timeRange is absent." };
        // The nested if/then mirrors Validate: when mode matches summary, neither bound may be
        // present. ModePattern("summary") yields optional whitespace, then
        // [sS][uU][mM][mM][aA][rR][yY], then optional whitespace, so the schema accepts the same
        // trimmed, case-insensitive spellings as Validate.
        properties["timeRange"] = new
        {
            type = "object",
            additionalProperties = false,
            properties = new
            {
                mode = new
                {
                    type = "string",
                    pattern = ModePattern("allSaved", "range", "summary"),
                    description = "Trimmed, case-insensitive mode. Omitted mode accepts optional bounds; omitted bounds use the saved horizon. allSaved bounds must match saved endpoints; use range for a subset."
                },
                startSeconds = Integer("Inclusive saved reporting time; verified against the pinned header."),
                endSeconds = Integer("Inclusive saved reporting time; verified against the pinned header.")
            },
            @if = new { required = new[] { "mode" }, properties = new { mode = new { pattern = ModePattern("summary") } } },
            then = new { not = new { anyOf = new[] { new { required = new[] { "startSeconds" } }, new { required = new[] { "endSeconds" } } } } }
        };
        // Applied only under the saved then branch, on top of the base properties; its outputOnly
        // const true agrees with the if clause.
        var savedProperties = new Dictionary<string, object>
        {
            ["assetType"] = Text("Saved water output supports Junction, Tank, Reservoir, Pipe, Pump and Valve; existing case-insensitive enum/numeric-string aliases are retained."),
            ["assetDomain"] = Text("Saved streaming supports water, case-insensitive; checked by the native owner."),
            ["assetId"] = Text("Exact quoted ID; trimmed without changing case or leading zeros."),
            ["scenarioName"] = Text("Registered scenario name; trimmed. Takes precedence over scenario; otherwise active scenario/Base. Paths are rejected by the existing scenario owner after project readiness."),
            ["scenario"] = new { description = "Ignored when scenarioName is supplied; otherwise a supplied alias must be a nonblank string." },
            ["timeStep"] = Integer("Saved step index; horizon validation remains native-owned."),
            ["filters"] = new { type = "array", maxItems = 0, description = "Saved output accepts ID selectors; result-value filters belong to the analysis tool." },
            ["outputOnly"] = new { @const = true },
            ["includeHidden"] = new { type = new[] { "boolean", "null" }, @default = false, description = "Accepted shared-reader flag; has no effect on saved outputs." },
            ["includeOutputSummary"] = new { type = new[] { "boolean", "null" }, @default = true, description = "Accepted shared-reader flag; summary output is selected through timeRange.mode." },
            ["offset"] = new { type = new[] { "integer", "null" }, minimum = int.MinValue, maximum = int.MaxValue, description = "Saved read_data preview requires a supplied integer >=0 after opening the session; omitted defaults to zero. Streaming ignores paging inputs." },
            ["limit"] = new { type = new[] { "integer", "null" }, minimum = int.MinValue, maximum = int.MaxValue, description = "Saved read_data preview requires a supplied integer in 1..1000 after opening the session; omitted defaults to 100. Streaming ignores paging inputs." }
        };

        // Verbatim names such as @if, @else, @default and @const serialize without the @, giving
        // JSON Schema's if, else, default and const keywords. The allOf entries mirror Validate's
        // saved rules: assetId and assetIds not both present, timeRange and timeStep not both
        // present, and a nonblank scenario only when scenarioName is absent.
        return JsonSerializer.SerializeToElement(
            new
            {
                type = "object",
                additionalProperties = false,
                required = new[] { "assetType" },
                properties,
                @if = new
                {
                    anyOf = new object[]
                    {
                        new { required = new[] { "timeRange" } },
                        new { required = new[] { "outputOnly" }, properties = new { outputOnly = new { @const = true } } }
                    }
                },
                then = new
                {
                    properties = savedProperties,
                    allOf = new object[]
                    {
                        new { not = new { required = new[] { "assetId", "assetIds" } } },
                        new { not = new { required = new[] { "timeRange", "timeStep" } } },
                        new
                        {
                            @if = new { not = new { required = new[] { "scenarioName" } } },
                            then = new { properties = new { scenario = Text("Selected saved scenario alias; supplied null/blank is invalid.") } }
                        }
                    }
                },
                @else = new { properties = new { scenario = scenarioText } },
                description = "Presence of timeRange or literal outputOnly:true selects saved-output grammar. Owned keys/duplicates are checked. Normal optional scalar nulls use defaults; saved strings/timeStep/bounds reject supplied nulls. Native file pins, snapshots, fields, saved horizon, units and fingerprints remain unchanged."
            });
    }

    /// <summary>
    /// The pattern is unanchored, so a string passes when it holds at least one character outside
    /// the listed whitespace set; blank or all-whitespace strings fail.
    /// </summary>
    private static object Text(string description) => new
        {
            type = "string",
            pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]",
            description
        };

    /// <summary>
    /// The bounds pin the value to the 32-bit range that Validate's integer checks use.
    /// </summary>
    private static object Integer(string description) => new
        {
            type = "integer",
            minimum = int.MinValue,
            maximum = int.MaxValue,
            description
        };

    /// <summary>Builds a case-insensitive pattern that matches one of the modes, allowing surrounding whitespace.</summary>
    private static string ModePattern(params string[] modes) =>
        @"^[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]*(" +
        string.Join("|", modes.Select(mode =>
            string.Concat(mode.Select(c => "[" + char.ToLowerInvariant(c) + char.ToUpperInvariant(c) + "]")))) +
        @")[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]*$";
}
