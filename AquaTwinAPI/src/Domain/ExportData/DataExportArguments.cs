/*
 * Checks a data.export request envelope and publishes the matching JSON Schema. Validate walks the
 * envelope in a fixed order: allowed field set, source ID, source object, format, pageSize, then
 * the source offset. It returns the first diagnostic found, or null when everything passes. Its
 * out parameters report whether the canonical or the legacy key was chosen for the source ID and
 * the source object, so callers read from the same keys. Schema expresses the same alias choice
 * through if/then/else branches, and Invalid builds diagnostics with a default invalidValue code.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.ExportData;

internal static class DataExportArguments
{
    /// <summary>
    /// The envelope object check receives this list, which holds both the canonical and the legacy
    /// alias names for the source ID and the source object.
    /// </summary>
    private static readonly string[] Fields = { "sourceCapabilityId", "capabilityId", "sourceArguments", "arguments", "format", "pageSize", "maxRows" };

    /// <summary>
    /// Returns the existing envelope/source/argument diagnostic before any
    /// source read or project write. The selected source is not validated here;
    /// that reader remains the authority for its own source-argument grammar.
    /// </summary>
    internal static ArgumentValidationError? Validate(JsonElement arguments, out string idKey, out string sourceKey)
    {
        // Both out values are set to the canonical names before any early return, so a diagnostic
        // raised before alias selection still leaves the caller with defined keys.
        idKey = "sourceCapabilityId";
        sourceKey = "sourceArguments";
        var envelope = ArgumentReader.Object(arguments, "arguments", Fields);
        if (envelope != null) return envelope;
        // The canonical ID is type-checked first while it is still optional, so a wrongly typed
        // sourceCapabilityId is reported even when capabilityId is also present.
        var sourceId = ArgumentReader.String(arguments, idKey, "arguments", required: false);
        if (sourceId != null) return sourceId;
        // The code falls back to capabilityId only when sourceCapabilityId is absent or JSON null
        // and capabilityId exists. Example:
        // {"sourceCapabilityId":null,"capabilityId":"asset.attributes.read"} selects capabilityId,
        // while {} keeps sourceCapabilityId, so the required check below names the canonical key.
        if ((!arguments.TryGetProperty(idKey, out var supplied) ||
             supplied.ValueKind == JsonValueKind.Null) &&
            arguments.TryGetProperty("capabilityId", out _)) idKey = "capabilityId";
        // The check is now required on whichever key was selected, and the out idKey tells the
        // caller where to read the ID.
        sourceId = ArgumentReader.String(arguments, idKey, "arguments", required: true);
        if (sourceId != null) return sourceId;

        // Empirical alias direction: a present non-object canonical value is
        // bypassed. A present non-object arguments value remains the single
        // diagnostic rather than allowing source argument defaults to hide it.
        var canonicalSupplied = arguments.TryGetProperty(sourceKey, out var canonical);
        // When sourceArguments is absent or not an object, arguments takes over if it is an
        // object, or if sourceArguments was never supplied. Examples: sourceArguments 5 with
        // arguments {} selects arguments; sourceArguments 5 with arguments 7 keeps sourceArguments
        // and reports its type; sourceArguments absent with arguments 7 selects arguments and
        // reports that type.
        if (!canonicalSupplied || canonical.ValueKind != JsonValueKind.Object)
        {
            if (arguments.TryGetProperty("arguments", out var legacy)
                && (legacy.ValueKind == JsonValueKind.Object || !canonicalSupplied))
            {
                sourceKey = "arguments"; canonical = legacy;
            }
        }
        // An absent property leaves canonical as the default JsonElement, whose ValueKind is
        // Undefined. This is reached only when neither key was supplied, so the path names
        // sourceArguments.
        if (canonical.ValueKind == JsonValueKind.Undefined)
            return Invalid("arguments." + sourceKey, "JSON object", "missing",
                "data.export requires sourceArguments or arguments.", "missing");
        // A JSON null sourceArguments with no arguments property lands here as a wrong-type error
        // rather than a missing one.
        if (canonical.ValueKind != JsonValueKind.Object)
            return ArgumentReader.WrongType("arguments." + sourceKey, "JSON object", canonical);

        // Envelope checks run in the order format, pageSize, then the source
        // offset, which may appear only once. Source args and destination/path
        // diagnostics are decided by their owners.
        var format = ArgumentReader.String(arguments, "format", "arguments", required: false);
        if (format != null) return format;
        var page = ArgumentReader.OptionalInt32(arguments, "pageSize", "arguments");
        if (page != null) return page;
        // A single property lookup yields only one match, so duplicates are counted by enumerating
        // every property with an ordinal, case-sensitive name comparison. Two offset keys produce
        // the duplicate diagnostic.
        if (canonical.EnumerateObject().Count(property => property.Name == "offset") > 1)
            return Invalid("arguments." + sourceKey + ".offset", "one offset property", "duplicate property",
                "The source offset is supplied more than once. Remove the duplicate property.", "duplicate");
        // The offset check's result is the method's final value, so null here means the whole
        // envelope passed.
        return ArgumentReader.OptionalInt32(canonical, "offset", "arguments." + sourceKey);
    }

    /// <summary>
    /// Builds a diagnostic record. Callers pass a code only for the missing and duplicate cases;
    /// every other diagnostic built here gets invalidValue.
    /// </summary>
    internal static ArgumentValidationError Invalid(string path, string expected, string actual, string message, string code = "invalidValue") =>
        new ArgumentValidationError { Code = code, Path = path, Expected = expected, Actual = actual, Message = message };

    /// <summary>
    /// Exact declaration of the release handler's caller-visible syntax. This
    /// intentionally cannot reject every source-specific argument: source
    /// capabilities own their own exact object grammar across paged readers and
    /// data-version-bounded saved-output streaming.
    /// </summary>
    internal static JsonElement Schema()
    {
        // Rejects a source ID equal to data.export in any letter case, with only whitespace around
        // it, so the capability cannot name itself as its source. The trailing negative lookahead
        // anchors the match at the end of the string.
        var notSelf = new Dictionary<string, object?>
        {
            ["not"] = new Dictionary<string, object?> { ["pattern"] = "^[\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]*[dD][aA][tT][aA]\\.[eE][xX][pP][oO][rR][tT][\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]*(?![\\s\\S])" },
        };
        // The pattern is unanchored, so it matches whenever any single non-whitespace character
        // exists. Blank or whitespace-only IDs fail, while padded IDs pass.
        var sourceIdSchema = new Dictionary<string, object?>
        {
            ["type"] = "string",
            ["pattern"] = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]",
            ["allOf"] = new object[] { notSelf },
            ["description"] = "Required source read capability ID. Existing Trim is applied before invocation; data.export cannot be its own source.",
        };
        // Only offset is declared and additionalProperties is left unset, so any other source keys
        // stay open for the selected source reader.
        var sourceObjectSchema = new Dictionary<string, object?>
        {
            ["type"] = "object",
            ["properties"] = new Dictionary<string, object?>
            {
                ["offset"] = new Dictionary<string, object?> { ["type"] = new[] { "integer", "null" }, ["minimum"] = int.MinValue, ["maximum"] = int.MaxValue, ["default"] = 0, ["description"] = "Export consumes exact lowercase offset, defaulting omission/null to zero and clamping negatives to zero. Paged reads replace all offset/limit case variants; streaming receives the original source object." },
            },
            ["description"] = "Source-specific arguments stay open and are validated by the selected existing source reader. Use that capability's full/exact schema. No source grammar or native semantic policy is duplicated here.",
        };

        // The nested dictionaries and arrays serialize into the JSON Schema document, and the
        // element is rebuilt on every call.
        return JsonSerializer.SerializeToElement(new Dictionary<string, object?>
        {
            ["type"] = "object",
            ["additionalProperties"] = false,
            ["properties"] = new Dictionary<string, object?>
            {
                ["sourceCapabilityId"] = new Dictionary<string, object?> { ["type"] = new[] { "string", "null" }, ["description"] = "Canonical source ID. A supplied string shadows capabilityId; omission/null falls back. Blank strings are invalid." },
                ["capabilityId"] = new Dictionary<string, object?> { ["description"] = "Legacy source ID, required as a nonblank string only when sourceCapabilityId is absent/null; otherwise ignored." },
                ["sourceArguments"] = new Dictionary<string, object?> { ["description"] = "Canonical source object. An object shadows arguments; any nonobject value falls back to an object arguments alias." },
                ["arguments"] = new Dictionary<string, object?> { ["description"] = "Legacy source object, used only when sourceArguments is absent or nonobject." },
                ["format"] = new Dictionary<string, object?> { ["type"] = new[] { "string", "null" }, ["pattern"] = "^[jJ][sS][oO][nN][lL](?![\\s\\S])", ["default"] = "jsonl", ["description"] = "Only jsonl, case-insensitive without trimming. Omission/null defaults to jsonl." },
                ["pageSize"] = new Dictionary<string, object?> { ["type"] = new[] { "integer", "null" }, ["minimum"] = int.MinValue, ["maximum"] = int.MaxValue, ["default"] = 1000, ["description"] = "Omission/null defaults to 1000. Supplied Int32 values clamp to 1..5000." },
                ["maxRows"] = new Dictionary<string, object?> { ["type"] = "integer", ["minimum"] = 1, ["maximum"] = 100000000, ["default"] = 100000, ["description"] = "Supplied null is invalid. Paged omission defaults to 100000; saved-output streaming omission selects available rows up to 100 million. Explicit bounds may truncate, reported in completeness." },
            },
            ["allOf"] = new object[]
            {
                new Dictionary<string, object?>
                {
                    // These branches mirror Validate's alias rules. A string sourceCapabilityId
                    // gets the ID constraints; otherwise capabilityId becomes required and
                    // constrained. The second branch does the same for sourceArguments versus
                    // arguments.
                    ["if"] = new Dictionary<string, object?> { ["required"] = new[] { "sourceCapabilityId" }, ["properties"] = new Dictionary<string, object?> { ["sourceCapabilityId"] = new Dictionary<string, object?> { ["type"] = "string" } } },
                    ["then"] = new Dictionary<string, object?> { ["properties"] = new Dictionary<string, object?> { ["sourceCapabilityId"] = sourceIdSchema } },
                    ["else"] = new Dictionary<string, object?> { ["required"] = new[] { "capabilityId" }, ["properties"] = new Dictionary<string, object?> { ["capabilityId"] = sourceIdSchema } },
                },
                new Dictionary<string, object?>
                {
                    ["if"] = new Dictionary<string, object?> { ["required"] = new[] { "sourceArguments" }, ["properties"] = new Dictionary<string, object?> { ["sourceArguments"] = new Dictionary<string, object?> { ["type"] = "object" } } },
                    ["then"] = new Dictionary<string, object?> { ["properties"] = new Dictionary<string, object?> { ["sourceArguments"] = sourceObjectSchema } },
                    ["else"] = new Dictionary<string, object?> { ["required"] = new[] { "arguments" }, ["properties"] = new Dictionary<string, object?> { ["arguments"] = sourceObjectSchema } },
                },
            },
            ["description"] = "Export-owned envelope, ordinal case-sensitive. Duplicate owned keys and supplied non-Int32 numeric notation are reader checks. Project export paths, source readiness, pagination, native meaning and cancellation remain owned by the existing export/source handlers.",
        });
    }
}
