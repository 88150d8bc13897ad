/*
 * Builds argument-schema and error descriptions for the two Risk open capabilities and for the
 * value and command surfaces of Risk dialogs. Schemas are returned as JsonElement values or as
 * anonymous objects that AssetLofInteractionArguments.DescribeWrappedValue wraps, and several
 * paths reuse that class for shared wording and name-failure logic. The two open schemas are built
 * once in static initializers, and GetSchema hands them out. Validation errors for riskName and
 * surfaceId are reshaped into ArgumentValidationError values with Risk-specific hints.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetRiskInteractionArguments
{
    /// <summary>
    /// A character class that excludes the listed whitespace characters, so a string matches only
    /// if it contains at least one character outside that set.
    /// </summary>
    private const string NonblankPattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]";
    /// <summary>
    /// Static initializers run in declaration order, so the arrays declared further down are still
    /// null while these two run; BuildOpenSchema must therefore rely only on constants such as
    /// NonblankPattern.
    /// </summary>
    private static readonly JsonElement DefinitionOpen = BuildOpenSchema(false), ResultOpen = BuildOpenSchema(true);
    /// <summary>
    /// Trims the id before matching, so " asset.risk.result.open " is still owned.
    /// </summary>
    public static bool OwnsOpen(string capabilityId) =>
        capabilityId.Trim() is "asset.risk.definition.open" or "asset.risk.result.open";
    /// <summary>
    /// Matches the capability id exactly and returns null for any other id, including a padded one.
    /// </summary>
    internal static JsonElement? GetSchema(string capabilityId) => capabilityId switch
    {
        "asset.risk.definition.open" => DefinitionOpen, "asset.risk.result.open" => ResultOpen, _ => null
    };
    /// <summary>
    /// Failures for keys other than riskName go straight to the Lof helper. For riskName, the
    /// failure is reported against name whenever arguments is an object that has a name member,
    /// whatever its value, and against riskName otherwise. For example, {"riskName":"","name":" "}
    /// is described as a failure of name.
    /// </summary>
    public static ArgumentValidationError DescribeRequiredNameFailure(JsonElement arguments, string key, string message)
    {
        if (key != "riskName") return AssetLofInteractionArguments.DescribeRequiredNameFailure(arguments, key, message);
        var selected = arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty("name", out _) ? "name" : "riskName";
        var failure = AssetLofInteractionArguments.DescribeRequiredNameFailure(arguments, selected, message);
        // Copies Code, Path, Expected and Actual from the delegated failure and replaces only
        // Message and Hint.
        return new ArgumentValidationError
        {
            Code = failure.Code, Path = failure.Path, Expected = failure.Expected, Actual = failure.Actual, Message = message,
            Hint = "Supply a nonblank string in exact-case riskName or name. Invalid/missing/blank riskName falls back to name; selected text is trimmed."
        };
    }
    /// <summary>
    /// GetProperty requires arguments to be an object that holds surfaceId, so callers must check
    /// that first. A non-string value gives wrongType, a null or whitespace string gives empty, and
    /// any other string gives invalidValue. For strings, Actual is the JSON-serialized text
    /// including its quotes (abc becomes "abc"); for other kinds it is the reader's type name.
    /// </summary>
    public static ArgumentValidationError DescribeSurfaceFailure(JsonElement arguments, string message)
    {
        var property = arguments.GetProperty("surfaceId");
        return new ArgumentValidationError
        {
            Code = property.ValueKind != JsonValueKind.String ? "wrongType" : string.IsNullOrWhiteSpace(property.GetString()) ? "empty" : "invalidValue",
            Path = "arguments.surfaceId", Expected = "omitted/null surfaceId on this Risk route",
            Actual = property.ValueKind == JsonValueKind.String ? JsonSerializer.Serialize(property.GetString(), (JsonSerializerOptions?)null) : ArgumentReader.TypeName(property),
            Message = message,
            Hint = "Risk dialogs do not attach visible surfaces. Omit surfaceId and use riskName/name (definition) or datasetId (result)."
        };
    }
    /// <summary>
    /// Accepted commands map to a single generic "invoke" command that carries the requested id as
    /// its display name. riskDefinition accepts save, close, cancel and run; riskResult accepts
    /// only close. Any other pair, including an unknown surface kind, yields null.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(string surfaceKind, string commandId, bool requiresConfirmation) =>
        surfaceKind switch
        {
            "riskDefinition" when commandId is "save" or "close" or "cancel" or "run" =>
                new[] { new HostInteractionCommand { CommandId = "invoke", DisplayName = commandId, RequiresConfirmation = requiresConfirmation, ArgumentSchema = IgnoredCommandArguments } },
            "riskResult" when commandId == "close" =>
                new[] { new HostInteractionCommand { CommandId = "invoke", DisplayName = commandId, RequiresConfirmation = requiresConfirmation, ArgumentSchema = IgnoredCommandArguments } },
            _ => null
        };

    /// <summary>
    /// Checks run in a fixed order: surface kind, Boolean fields, item lists, the matrix, and then
    /// the text fields. An element that appears in none of these lists yields null.
    /// </summary>
    public static JsonElement? GetValueSchema(string surfaceKind, string elementId)
    {
        if (surfaceKind != "riskDefinition") return null;
        if (BooleanFields.Contains(elementId, System.StringComparer.Ordinal)) return AssetLofInteractionArguments.DescribeWrappedValue(new
        {
            type = new[] { "boolean", "number", "string", "null" }
        }, "Boolean or parseable Boolean text, then native Convert.ToBoolean fallback including numeric/null conversion. Strings must parse as true/false; native state and control events retain ownership.");
        if (elementId is "lofItems" or "cofItems") return AssetLofInteractionArguments.DescribeWrappedValue(new
        {
            description = "Null/blank clears; comma-separated text, raw arrays, or JSON array/object text are accepted. JSON parsing recursively selects exact value, selected, items, name wrappers in that order. JSON string members contribute whole names; numeric/Boolean JSON members are ignored. A top-level native scalar instead converts to name text. Names trim and deduplicate case-insensitively. Item availability precedes parsing; unknown names reject before enable flags change. Use current element options."
        }, "Risk item selection retains the native list parser and current available items.");
        if (elementId == "riskMatrixRows") return AssetLofInteractionArguments.DescribeWrappedValue(BuildMatrixInput(),
            "Set a nonempty Risk matrix. Null/blank/empty parsed rows reach the existing empty-row rejection. First case-insensitive row fields win, with id read before all five required levels. Native Enum.TryParse accepts case-insensitive names, unnamed integer values and composite enum text; no closed enum or new range policy applies.");
        if (!TextFields.Contains(elementId, System.StringComparer.Ordinal)) return null;
        // Only the listed selectors get specific wording. The default branch covers the divider,
        // breaker, weighting, category and risk-breaker text boxes.
        var description = elementId switch
        {
            "activePage" => "Exact ordinal page name from current pageOptions; no normalization.",
            "scope" => "Remove underscores/hyphens, trim and lowercase, then all/selection/savedSelection/savedQuery; unknown values reject.",
            "lofDataSource" => "Remove underscores/hyphens, trim and lowercase, then gis/ml; unknown values reject. ML enablement is checked by the native control before assignment.",
            "riskCalculationMethod" => "Remove underscores/hyphens, trim and lowercase, then normalization/classification/riskRating; unknown values reject.",
            "dividerMode" => "Remove underscores/hyphens, trim and lowercase, then percentage/value; unknown values reject.",
            "savedSelection" or "savedQuery" or "riskMatrixType" => "Native combo selects a matching option or assigns text; current options and later save checks remain authoritative.", _ => "Assigns native textbox text; numeric interpretation and engineering checks remain with native save/run validation. No bridge numeric bounds."
        };
        return AssetLofInteractionArguments.DescribeWrappedValue(new
        {
            description = "Arbitrary JSON converts through native Convert.ToString; null becomes empty text."
        }, description);
    }
    /// <summary>
    /// Each matrix row is described by the five level fields plus id and cofLevel, which replace
    /// any default wording. The whole value is one of three forms: an array of at least one row, a
    /// nonblank string, or an object holding riskMatrixRows and no value member.
    /// </summary>
    private static object BuildMatrixInput()
    {
        var entryFields = LevelFields.ToDictionary(name => name, _ => (object)new
        {
            description = "Required effective first case-insensitive member. Native RiskLevel conversion accepts defined numbers, then Enum.TryParse text including unnamed integers and composite enum names. Later case variants are ignored."
        });
        entryFields["id"] = new
        { description = "Effective first case-insensitive member must be a JSON number. Native Int32 parse uses zero for missing/unrepresentable numbers; other kinds throw. Later case variants are ignored." };
        entryFields["cofLevel"] = new
        { description = "Effective first case-insensitive member uses JSON ToString; missing becomes empty text." };
        var entry = new
        {
            type = "array", minItems = 1,
            items = new { type = "object", required = true, fields = entryFields,
                patternFields = entryFields.ToDictionary(pair => AssetAnalysisNameArguments.CasePattern(pair.Key), pair => pair.Value),
                allOf = LevelFields.Select(name => new { not = new { patternFields = new Dictionary<string, object> { [AssetAnalysisNameArguments.CasePattern(name)] = false } } }).ToArray()
            }
        };
        return new
        {
            anyOf = new object[]
            {
                entry,
                new { type = "string", pattern = NonblankPattern, description = "Nonblank JSON text must parse to a nonempty native matrix array or supported wrapper." },
                new
                {
                    type = "object",
                    required = new[] { "riskMatrixRows" },
                    not = new { required = new[] { "value" } },
                    fields = new { riskMatrixRows = entry }
                }
            }
        };
    }
    /// <summary>
    /// The result schema overwrites the descriptive datasetId entry with the nonblank string
    /// schema. The definition schema keeps riskName's description and adds name as a fallback
    /// field.
    /// </summary>
    private static JsonElement BuildOpenSchema(bool result)
    {
        var nonblank = new { type = "string", pattern = NonblankPattern };
        var name = result ? "datasetId" : "riskName"; var fields = new Dictionary<string, object>
        {
            [name] = new { description = result ? "Exact-case datasetId, trimmed nonblank string. The existing result owner applies safe file-name validation." : "Exact-case riskName. Missing/nonstring/blank values fall back to exact-case name; a valid canonical string ignores name. Selected text trims; native definition lookup can create a missing item." },
            ["surfaceId"] = new { type = "null", description = "Omitted/null uses normal open. Supplied nonblank Risk surface selectors reach the unsupported-attachment rejection before name resolution; malformed/blank selectors also reject." },
            ["semanticKey"] = new { description = "Ignored on these Risk routes; its value remains opaque." }
        };
        if (result) fields[name] = nonblank;
        else fields["name"] = new { description = "Exact-case fallback, used when riskName is not a nonblank string. Selected value must be a nonblank string; ignored alias values remain opaque." };
        return JsonSerializer.SerializeToElement(new
        {
            type = "object", required = true, fields,
            defaultFields = (result ? new[] { name } : new[] { name, "name" })
                .Select(key => new { fields = new[] { key }, example = new Dictionary<string, object> { [key] = nonblank } }).ToArray(),
            description = "Current GIS Risk open grammar. Extra members remain ignored; native dispatcher, lookup, initialization and dialog state retain ownership. Action name aliases/primitive conversion do not apply."
        });
    }
    /// <summary>
    /// Looked up with ordinal comparison, so element ids must match exactly, including case.
    /// </summary>
    private static readonly string[] BooleanFields =
    {
        "lofUsePeakValue", "cofUsePeakValue", "applyRiskWeighting", "riskRatingUseAbsoluteValues"
    };
    /// <summary>
    /// Also matched ordinally. Ids in this list but not named in the description switch receive the
    /// generic text-box wording.
    /// </summary>
    private static readonly string[] TextFields =
    {
        "activePage", "scope", "savedSelection", "savedQuery", "lofDataSource", "riskCalculationMethod", "riskMatrixType",
        "dividerMode", "lofVeryLowDivider", "lofLowDivider", "lofHighDivider", "lofVeryHighDivider", "cofVeryLowDivider",
        "cofLowDivider", "cofHighDivider", "cofVeryHighDivider", "lofVeryLowBreaker", "lofLowBreaker", "lofHighBreaker",
        "lofVeryHighBreaker", "cofVeryLowBreaker", "cofLowBreaker", "cofHighBreaker", "cofVeryHighBreaker", "lofTotalWeighting",
        "cofTotalWeighting", "riskCategory1", "riskCategory2", "riskCategory3", "riskCategory4", "riskBreaker1",
        "riskBreaker2", "riskBreaker3", "riskBreaker4"
    };
    /// <summary>
    /// The five LoF levels that every matrix row requires, used for the row fields and for the
    /// allOf clauses.
    /// </summary>
    private static readonly string[] LevelFields = { "veryLowLof", "lowLof", "mediumLof", "highLof", "veryHighLof" };
    /// <summary>
    /// Shared by every command returned from DescribeCommand, so all of those commands advertise
    /// the same argument schema.
    /// </summary>
    private static readonly JsonElement IgnoredCommandArguments = JsonSerializer.SerializeToElement(new { description = "No command-specific options are read. Supplied arguments remain ignored; current command availability, native save/run checks and gateway confirmation remain authoritative." });
}
