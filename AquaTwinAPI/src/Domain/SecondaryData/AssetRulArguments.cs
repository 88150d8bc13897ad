/*
 * Builds the argument schemas and validation-error records for the RUL singleton capabilities.
 * GetSchema returns one of two JSON schemas, each built once at type initialization by
 * BuildSchema. The run schema requires an object root. The open schema adds the surfaceId and
 * semanticKey selectors and applies its object rules only when the root is an object. The Describe
 * methods turn a rejected argument into an ArgumentValidationError whose code follows from the
 * value's JSON kind and text, and they list which surface commands can be invoked. GetValueSchema
 * describes the values that definition and asset-group elements accept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetRulArguments
{
    /// <summary>
    /// The same whitespace set as NonblankPattern, not negated, so trimming in the pattern matches
    /// string.Trim.
    /// </summary>
    private const string Ws = @"[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]";
    /// <summary>
    /// Matches one character outside the Ws set. Applied unanchored, it accepts any string that
    /// contains such a character, so " a " passes and "\t " fails.
    /// </summary>
    private const string NonblankPattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]";
    /// <summary>
    /// BuildSchema reads only constants, the BasePattern property and CasePattern, so it can run
    /// here. IgnoredCommandArguments is declared later and is not yet set at this point.
    /// </summary>
    private static readonly JsonElement RunSchema = BuildSchema(false), OpenSchema = BuildSchema(true);
    /// <summary>
    /// The lookahead pins the true end of input, which $ alone need not do. " base\t" and "BASE"
    /// match; "Bases" and "Ba se" do not. As a property it can be read during static initialization
    /// without depending on declaration order.
    /// </summary>
    private static string BasePattern => "^" + Ws + @"*[bB][aA][sS][eE]" +
        Ws + @"*$(?![\s\S])";

    /// <summary>
    /// Capability IDs match exactly and case-sensitively, and any other ID yields null instead of a
    /// schema.
    /// </summary>
    internal static JsonElement? GetSchema(string capabilityId) => capabilityId switch
    {
        "asset.rul.run" => RunSchema, "asset.rul.definition.open" => OpenSchema, _ => null
    };
    /// <summary>
    /// Code precedence: rulName is always unsupported, whatever its value. Otherwise a non-string
    /// is wrongType, a blank string is empty and any other string is invalidValue. For
    /// {"DatasetID": 5} with key datasetId, Find returns the DatasetID member, so Code is
    /// wrongType, Path uses the supplied casing DatasetID and Actual is 5.
    /// </summary>
    public static ArgumentValidationError DescribeIdentityFailure(JsonElement arguments, string key, string message)
    {
        // Find picks the first case-insensitive match. When missing, value is a default element
        // whose Undefined kind reports wrongType, and "missing" is used as Actual so GetRawText is
        // never called on it.
        var property = Find(arguments, key); var value = property?.Value ?? default;
        return new ArgumentValidationError
        {
            Code = key == "rulName" ? "unsupported" : value.ValueKind != JsonValueKind.String ? "wrongType" : string.IsNullOrWhiteSpace(value.GetString()) ? "empty" : "invalidValue",
            Path = ArgumentReader.PropertyPath("arguments", property?.Name ?? key),
            Expected = key == "rulName" ? "no rulName argument" : "a trimmed, case-insensitive Base string",
            Actual = property is null ? "missing" : value.GetRawText(), Message = message,
            Hint = key == "rulName" ? "Remove rulName. Omit identity or supply Base in datasetId/name; both supplied aliases must independently be Base." : "Use Base or omit this field. DatasetId and name do not shadow one another; the singleton always resolves to canonical Base."
        };
    }
    /// <summary>
    /// The whole arguments value is passed to ArgumentReader.WrongType under the name arguments,
    /// with the expected text noting that omitted arguments use Base.
    /// </summary>
    public static ArgumentValidationError DescribeRunRoot(JsonElement arguments) => ArgumentReader.WrongType("arguments", "JSON object; omitted arguments use singleton Base", arguments);
    /// <summary>
    /// With schemaConstrained set, Code is invalidValue whatever the value's kind. Otherwise
    /// surfaceId 42 gives wrongType, "  " gives empty and "x" gives invalidValue. Unlike the
    /// identity path, Path uses the key exactly as passed.
    /// </summary>
    public static ArgumentValidationError DescribeSelectorFailure(JsonElement arguments, string key, string message, bool schemaConstrained = false)
    {
        // Exact-case lookup; the caller must pass a key present on an object, otherwise
        // GetProperty throws.
        var property = arguments.GetProperty(key);
        return new ArgumentValidationError
        {
            Code = schemaConstrained ? "invalidValue" : property.ValueKind != JsonValueKind.String ? "wrongType" : string.IsNullOrWhiteSpace(property.GetString()) ? "empty" : "invalidValue",
            Path = ArgumentReader.PropertyPath("arguments", key),
            Expected = key == "semanticKey" ? "omitted/null or a trimmed, case-insensitive Base string" : "omitted/null or a nonblank exact visible-surface ID attachable to RUL",
            Actual = property.GetRawText(), Message = message,
            Hint = key == "semanticKey" ? "Omit semanticKey or use Base. Identity checks precede this selector." : "Refresh the visible-surface registry. RUL can attach its main dialog or an explicitly selected asset-group child; omit surfaceId for normal open."
        };
    }

    /// <summary>
    /// Each allowed surface and command pair maps to one generic invoke command, whose DisplayName
    /// carries the command ID. Unknown surfaces or commands give null. For example,
    /// ("rulAssetGroups", "save") is null because save is allowed only on rulDefinition.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(string surfaceKind, string commandId, bool requiresConfirmation) =>
        surfaceKind switch
        {
            "rulDefinition" when commandId is "run" or "report" or "assetGroups" or "save" or "close" or "cancel" => true,
            "rulAssetGroups" when commandId is "load" or "clear" or "close" or "cancel" => true,
            _ => false
        } ? new[] { new HostInteractionCommand { CommandId = "invoke", DisplayName = commandId, RequiresConfirmation = requiresConfirmation, ArgumentSchema = IgnoredCommandArguments } }
          : null;

    public static JsonElement? GetValueSchema(string surfaceKind, string elementId)
    {
        // Only definition and asset-group child surfaces expose values; anything else yields null.
        if (surfaceKind == "rulDefinition")
        {
            // selectionOnly is the only element whose inner schema is a typed union of boolean,
            // number, string and null rather than a free-text description.
            if (elementId == "selectionOnly") return AssetLofInteractionArguments.DescribeWrappedValue(new
            {
                type = new[] { "boolean", "number", "string", "null" }
            }, "Boolean or parseable Boolean text, then native Convert.ToBoolean including numeric/null forms. Selection availability remains with current native enabled state.");
            // Other definition elements have no value schema.
            if (elementId is not ("lofDataSource" or "installYearField" or "defaultLife" or "groupField")) return null;
            // The default arm serves groupField, since the guard above admits only these four IDs.
            var description = elementId switch
            {
                "lofDataSource" => "Remove underscores/hyphens/slashes, trim/lowercase; gis/gisData select GIS and ml/ai/aiMl/aiMlResults select ML. Other values reject; native dirty-state behavior remains unchanged.",
                "installYearField" => "Native combo selects an existing matching option or assigns text; current options and later save checks remain authoritative.",
                "defaultLife" => "Assigns textbox text. Numeric interpretation stays with native SaveData; no new bridge finite/range policy.",
                _ => "Native definition initialization precedes current case-insensitive group-field option checks; blank is allowed. Text is retained and current dirty-state behavior stays native."
            };
            // All four elements share the same inner schema, and only the outer description
            // differs.
            return AssetLofInteractionArguments.DescribeWrappedValue(new
            {
                description = "Arbitrary JSON uses native Convert.ToString; null becomes empty."
            }, description);
        }
        // Only the asset-group child surface remains, and any other kind has no values.
        if (surfaceKind != "rulAssetGroups") return null;
        if (elementId == "groupField") return AssetLofInteractionArguments.DescribeWrappedValue(new
        {
            description = "Arbitrary JSON uses native Convert.ToString; null becomes empty."
        }, "Native child combo checks current case-insensitive options, permits blank text, then calls existing SaveData. Current options and persistence remain native-owned.");
        if (elementId != "assetGroupExpectancy") return null;
        // group rejects null and, when it is a string, requires a character outside the whitespace
        // set. expectancy allows either a number or a string.
        var fields = new Dictionary<string, object>
        {
            ["group"] = new
            {
                not = new { type = "null" }, @if = new { type = "string" }, then = new { pattern = NonblankPattern },
                description = "Required native Convert.ToString text, trimmed and nonblank, matching an existing group case-insensitively. Native conversion/culture remains authoritative."
            },
            ["expectancy"] = new
            {
                type = new[] { "number", "string" },
                description = "Required double/float/int or invariant NumberStyles.Float text, including NaN/Infinity. Nonfinite assetGroups expectancy readback values are invariant NaN/Infinity/-Infinity strings, which remain accepted input. No finite, sign or range restriction is added."
            }
        };
        // patternFields repeats each field's schema under its case-insensitive pattern, so any
        // casing of group or expectancy is validated. Each allOf item negates a schema that
        // forbids every casing of one key.
        var entry = new
        {
            type = "object", required = true, fields,
            patternFields = fields.ToDictionary(pair => AssetAnalysisNameArguments.CasePattern(pair.Key), pair => pair.Value),
            allOf = fields.Keys.Select(key => new { not = new { patternFields = new Dictionary<string, object> { [AssetAnalysisNameArguments.CasePattern(key)] = false } } }).ToArray()
        };
        // The value may be the object itself or a string holding its JSON text. The string branch
        // checks only that the text is nonblank, not its structure.
        return AssetLofInteractionArguments.DescribeWrappedValue(new
        {
            anyOf = new object[]
            {
                entry,
                new
                {
                    type = "string",
                    pattern = NonblankPattern,
                    description = "Valid JSON object text containing group and expectancy."
                }
            }
        }, "Native order: parse object, required group, required numeric expectancy, current group lookup, then update/notify only on change. JSON objects use case-insensitive keys and reject all duplicate keys, including extra members; extras otherwise remain ignored. Raw JSON parse, duplicate-key and explicit input exceptions retain their distinct outcomes. Direct native readonly dictionaries keep their own comparer.");
    }
    private static JsonElement BuildSchema(bool open)
    {
        // Shared description for datasetId and name; the pattern keys below attach it to any
        // casing.
        var nonblank = new {
            description = "Optional first case-insensitive matching property must be a string whose trimmed text equals Base ignoring case. DatasetId and name are checked independently; neither shadows the other. Later case variants are ignored, so this order-dependent constraint stays described instead of constraining ignored variants." };
        // rulName maps to false, so any occurrence fails validation. This matches the unsupported
        // code in DescribeIdentityFailure.
        var fields = new Dictionary<string, object>
        {
            ["datasetId"] = nonblank,
            ["name"] = nonblank,
            ["rulName"] = false
        };
        // Case-insensitive patterns extend the same rules to every casing of the three identity
        // keys, so keys such as DATASETID or RulName are checked too.
        var patternFields = new Dictionary<string, object>
        {
            [AssetAnalysisNameArguments.CasePattern("datasetId")] = nonblank,
            [AssetAnalysisNameArguments.CasePattern("name")] = nonblank,
            [AssetAnalysisNameArguments.CasePattern("rulName")] = false
        };
        // Only the open route accepts surface and semantic selectors.
        if (open)
        {
            // surfaceId allows null, and a string value must contain a character outside the
            // whitespace set.
            var surface = new { type = new[] { "string", "null" }, @if = new { type = "string" }, then = new { pattern = NonblankPattern },
                description = "Exact-case selector, trimmed. Omitted/null permits normal main-dialog open/attachment. Nonblank IDs may attach the main dialog or an explicitly selected asset-group child; current surface registry decides attachment." };
            // The selectors are added only to fields, not to patternFields, so they are
            // constrained in exact case only.
            fields["surfaceId"] = surface;
            // semanticKey uses BasePattern, so " base " passes and "Bases" fails, while null is
            // allowed.
            fields["semanticKey"] = new { type = new[] { "string", "null" }, @if = new { type = "string" }, then = new { pattern = BasePattern },
                description = "Exact-case optional selector; trimmed Base ignoring case. Checks run after singleton identity; canonical semantic key is Base." };
        }
        var root = new { type = "object", required = true, fields, patternFields,
            description = "RUL singleton: omitted identity resolves canonical Base. First rulName presence always rejects. Each supplied first datasetId/name independently requires trimmed Base; later case variants and extra members stay ignored. Native readiness, current definition, authorization and approved execution remain authoritative." };
        // On open, the if/then applies the object rules only to objects, so non-object roots still
        // validate. The run schema uses root directly and so requires an object.
        return open ? JsonSerializer.SerializeToElement(new
        {
            @if = new { type = "object" }, then = root,
            description = "Current RUL open also accepts nonobject/omitted roots, whose readers ignore members and default Base. SurfaceId validation precedes identity then semanticKey, attachment and native creation. Main and child session state/modes remain native-owned."
        }) : JsonSerializer.SerializeToElement(root);
    }
    /// <summary>
    /// Shared by every command list that DescribeCommand returns. It is read at call time, after
    /// type initialization has finished.
    /// </summary>
    private static readonly JsonElement IgnoredCommandArguments = JsonSerializer.SerializeToElement(new { description = "Supplied command arguments are ignored. Current dirty/result/selection state, command mode, authorization and confirmation remain authoritative." });
    /// <summary>
    /// Returns the first case-insensitive match, so later case variants are never seen; non-objects
    /// yield null.
    /// </summary>
    private static JsonProperty? Find(JsonElement arguments, string key)
    {
        // A non-object such as an array gives null, which DescribeIdentityFailure reports as
        // missing.
        if (arguments.ValueKind != JsonValueKind.Object) return null;
        foreach (var property in arguments.EnumerateObject()) if (string.Equals(property.Name, key, System.StringComparison.OrdinalIgnoreCase)) return property;
        return null;
    }
}
