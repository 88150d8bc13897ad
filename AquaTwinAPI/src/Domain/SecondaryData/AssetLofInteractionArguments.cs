/*
 * Builds the JSON Schema fragments and validation diagnostics for the asset LOF, COF and Rehab/R&R
 * open routes and their dialog surfaces. GetSchema and OwnsOpen map capability IDs to open schemas
 * that are serialized once when the type initializes. GetValueSchema and DescribeCommand describe
 * the settable elements and commands for each surface kind. The Describe* methods and
 * GetDiagnostic take a failure message or exception and build an ArgumentValidationError, deriving
 * its code, path, expected and actual fields from the raw arguments JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using CyneTra.AssetModule.Risk;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetLofInteractionArguments
{
    /// <summary>
    /// Element IDs on lofDefinition/cofDefinition surfaces that GetValueSchema describes. Matching
    /// is ordinal, so "Weight" gets no schema.
    /// </summary>
    private static readonly string[] DefinitionValues =
    {
        "weight", "type", "layerName", "idField", "fieldName", "whereClause",
        "maxDistance", "timeStep", "scope", "savedSelection", "savedQuery"
    };
    /// <summary>
    /// Element IDs on lofScoring/cofScoring surfaces that receive a wrapped value schema. Any other
    /// ID on those surfaces yields null.
    /// </summary>
    private static readonly string[] ScoringValues =
    {
        "uniqueValue", "defaultScore", "applyNullValue", "nullValueScore",
        "classes", "selectedClassIndex"
    };

    /// <summary>
    /// Definition variants require name and result variants require datasetId. The domain text is
    /// interpolated into the descriptions.
    /// </summary>
    private static readonly JsonElement DefinitionOpen = OpenSchema(result: false);
    private static readonly JsonElement ResultOpen = OpenSchema(result: true);
    private static readonly JsonElement CofDefinitionOpen = OpenSchema(result: false, domain: "COF");
    private static readonly JsonElement CofResultOpen = OpenSchema(result: true, domain: "COF");
    private static readonly JsonElement RehabResultOpen = OpenSchema(result: true, domain: "Rehab/R&R");
    /// <summary>
    /// Attached to every command DescribeCommand returns. It carries only a description, so it
    /// constrains no properties.
    /// </summary>
    private static readonly JsonElement IgnoredCommandArguments = JsonSerializer.SerializeToElement(new
    {
        description = "No command-specific options are read on this route. Supplied arguments remain ignored. Confirmation tokens and current command availability are controlled by the gateway and native session."
    });
    /// <summary>
    /// Kept as an unserialized object so ClassRows can embed it. It must be declared before
    /// ClassRows, because static initializers run in textual order and ClassRows would otherwise
    /// capture null.
    /// </summary>
    private static readonly object NumericRow = new
    {
        description = "The effective first case-insensitive matching member must be a JSON number. Native TryGet converts representable values and otherwise keeps its existing default; wrong JSON kinds reject. Later case variants are ignored. This order-dependent rule is described rather than imposing a type on every ignored variant."
    };
    /// <summary>
    /// Exact lowercase names are covered by properties, and every case variant of the numeric
    /// fields is covered by patternProperties. The trailing (?![\s\S]) lookahead stops $ from also
    /// matching before a final newline, so "score\n" is not treated as score. Class and label have
    /// no pattern entries, so their case variants stay unconstrained under additionalProperties.
    /// </summary>
    private static readonly object ClassRows = new
    {
        type = "array", items = new
        {
            type = "object", additionalProperties = true,
            properties = new Dictionary<string, object>
            {
                ["seq"] = NumericRow,
                ["index"] = NumericRow,
                ["score"] = NumericRow,
                ["breaker"] = NumericRow,
                ["amount"] = NumericRow,
                ["class"] = new { description = "Effective first case-insensitive match uses native JSON ToString; missing is empty text." },
                ["label"] = new { description = "Effective first case-insensitive match uses native JSON ToString; missing is empty text." }
            },
            patternProperties = new Dictionary<string, object>
            {
                ["^[sS][eE][qQ]$(?![\\s\\S])"] = NumericRow,
                ["^[iI][nN][dD][eE][xX]$(?![\\s\\S])"] = NumericRow,
                ["^[sS][cC][oO][rR][eE]$(?![\\s\\S])"] = NumericRow,
                ["^[bB][rR][eE][aA][kK][eE][rR]$(?![\\s\\S])"] = NumericRow,
                ["^[aA][mM][oO][uU][nN][tT]$(?![\\s\\S])"] = NumericRow
            }
        }
    };

    /// <summary>
    /// Uses an exact ordinal match. Definition and scoring opens share one schema because both
    /// require name, and unknown IDs return null.
    /// </summary>
    internal static JsonElement? GetSchema(string capabilityId) => capabilityId switch
    {
        "asset.lof.definition.open" or "asset.lof.scoring.open" => DefinitionOpen,
        "asset.lof.result.open" => ResultOpen,
        "asset.cof.definition.open" or "asset.cof.scoring.open" => CofDefinitionOpen,
        "asset.cof.result.open" => CofResultOpen,
        "asset.rehab.result.open" => RehabResultOpen,
        _ => null
    };

    /// <summary>
    /// Unlike GetSchema, this trims before matching, so " asset.cof.result.open " is claimed here
    /// although GetSchema returns null for that text. A null ID throws from Trim.
    /// </summary>
    public static bool OwnsOpen(string capabilityId) =>
        capabilityId.Trim() is "asset.lof.definition.open" or "asset.lof.scoring.open"
            or "asset.lof.result.open" or "asset.cof.definition.open"
            or "asset.cof.scoring.open" or "asset.cof.result.open"
            or "asset.rehab.result.open";

    /// <summary>
    /// Prefers an error already attached to the exception. Otherwise it rebuilds the scoring-input
    /// diagnostic with its path rewritten to match how deeply the raw value was wrapped. Returns
    /// null when neither source yields an error.
    /// </summary>
    public static ArgumentValidationError? GetDiagnostic(Exception exception, JsonElement? rawValue = null)
    {
        // Data is keyed by the ArgumentValidationError type itself, and a stored error is returned
        // unchanged, including its own message.
        if (exception.Data[typeof(ArgumentValidationError)] is ArgumentValidationError invariant)
            return invariant;

        var source = ScoringInputDiagnostic.Get(exception);
        if (source is null) return null;

        // Counts exact-case "value" wrappers. For {"value":{"value":[1]}} the loop appends twice,
        // giving "value.value.value", and stops at the array.
        var rawPath = "value";
        var current = rawValue;
        while (current is { ValueKind: JsonValueKind.Object } &&
               current.Value.TryGetProperty("value", out var nested))
        {
            rawPath += ".value";
            current = nested;
        }

        // A source path starting with "value" keeps the suffix after that prefix and gains the
        // rewritten prefix. With the example above, "value[2].score" becomes
        // "value.value.value[2].score". Other paths pass through unchanged.
        return new ArgumentValidationError
        {
            Code = source.Code,
            Path = source.Path.StartsWith("value", StringComparison.Ordinal)
                ? rawPath + source.Path["value".Length..]
                : source.Path,
            Expected = source.Expected,
            Actual = source.Actual,
            Hint = source.Hint,
            Message = exception.Message
        };
    }

    /// <summary>
    /// A present string is classified as "empty" without its text being inspected.
    /// </summary>
    public static ArgumentValidationError DescribeRequiredNameFailure(
        JsonElement arguments, string key, string message)
    {
        // TryGetProperty is exact-case, so "Name" counts as missing when key is "name".
        var present = arguments.ValueKind == JsonValueKind.Object &&
            arguments.TryGetProperty(key, out _);
        var value = present ? arguments.GetProperty(key) : default;
        // An Undefined root is not a wrong root, so it falls through to "missing" with the
        // property path. Any other non-object kind, such as an array, yields wrongType at path
        // "arguments".
        var wrongRoot = arguments.ValueKind is not
            JsonValueKind.Undefined and not JsonValueKind.Object;
        return new ArgumentValidationError
        {
            Code = wrongRoot ? "wrongType" : !present ? "missing" :
                value.ValueKind != JsonValueKind.String ? "wrongType" : "empty",
            Path = wrongRoot ? "arguments" : ArgumentReader.PropertyPath("arguments", key),
            Expected = $"JSON object containing a nonblank string in exact-case {key}",
            Actual = present && value.ValueKind == JsonValueKind.String
                ? JsonSerializer.Serialize(value.GetString())
                : present ? ArgumentReader.TypeName(value) : wrongRoot ? ArgumentReader.TypeName(arguments) : "missing",
            Message = message,
            Hint = "Use the selected open capability's exact property name; action aliases and primitive-name conversion do not apply."
        };
    }

    public static ArgumentValidationError DescribeSurfaceFailure(JsonElement arguments, string message)
        => DescribeSurfaceFailureCore(arguments, message, "LOF");
    public static ArgumentValidationError DescribeCofSurfaceFailure(JsonElement arguments, string message)
        => DescribeSurfaceFailureCore(arguments, message, "COF");
    public static ArgumentValidationError DescribeRehabSurfaceFailure(JsonElement arguments, string message)
        => DescribeSurfaceFailureCore(arguments, message, "Rehab/R&R", resultOnly: true);

    /// <summary>
    /// Requires arguments to be an object containing surfaceId, because GetProperty throws
    /// otherwise. Non-string values report wrongType, blank strings report empty, and any other
    /// string reports invalidValue.
    /// </summary>
    private static ArgumentValidationError DescribeSurfaceFailureCore(
        JsonElement arguments, string message, string domain, bool resultOnly = false)
    {
        var value = arguments.GetProperty("surfaceId");
        return new ArgumentValidationError
        {
            Code = value.ValueKind != JsonValueKind.String ? "wrongType" :
                string.IsNullOrWhiteSpace(value.GetString()) ? "empty" : "invalidValue",
            Path = "arguments.surfaceId",
            Expected = $"omitted/null surfaceId on this {domain} route",
            Actual = value.ValueKind == JsonValueKind.String
                ? JsonSerializer.Serialize(value.GetString()) : ArgumentReader.TypeName(value),
            Message = message,
            Hint = resultOnly
                ? $"{domain} result dialogs do not attach visible surfaces. Omit surfaceId and use datasetId."
                : $"{domain} dialogs do not attach visible surfaces. Omit surfaceId and use name (definition/scoring) or datasetId (result)."
        };
    }

    /// <summary>
    /// Requires datasetId to be present. GetString throws for non-string kinds other than null, and
    /// a JSON null is serialized as "null".
    /// </summary>
    public static ArgumentValidationError DescribeUnsafeResultName(JsonElement arguments, string message)
        => new()
        {
            Code = "invalidValue",
            Path = "arguments.datasetId",
            Expected = "nonblank single safe file name segment",
            Actual = JsonSerializer.Serialize(arguments.GetProperty("datasetId").GetString()),
            Message = message,
            Hint = "Use the exact result dataset ID; paths and '..' segments are not accepted."
        };

    /// <summary>
    /// Returns one generic "invoke" command whose DisplayName carries the requested ID, or null
    /// when the kind is unknown or disallows the command. For example, ("cofScoring", "copy")
    /// yields one entry, and ("lofResult", "save") yields null because result surfaces allow only
    /// close. Matching is ordinal.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(
        string surfaceKind, string commandId, bool requiresConfirmation)
    {
        var allowed = surfaceKind switch
        {
            "lofDefinition" or "cofDefinition" => new[] { "save", "close", "cancel", "run" },
            "lofScoring" or "cofScoring" => new[] { "save", "close", "cancel", "add", "delete", "copy", "reclassify" },
            "lofResult" or "cofResult" or "rehabResult" => new[] { "close" },
            _ => Array.Empty<string>()
        };
        return allowed.Contains(commandId, StringComparer.Ordinal)
            ? new[] { new HostInteractionCommand
            {
                CommandId = "invoke",
                DisplayName = commandId,
                RequiresConfirmation = requiresConfirmation,
                ArgumentSchema = IgnoredCommandArguments
            } }
            : null;
    }

    /// <summary>
    /// Definition elements get a description-only schema, and scoring elements get a typed schema
    /// wrapped for recursive object.value unwrapping. Any other kind or ID returns null.
    /// </summary>
    public static JsonElement? GetValueSchema(string surfaceKind, string elementId)
    {
        if (surfaceKind is "lofDefinition" or "cofDefinition" && DefinitionValues.Contains(elementId,
                StringComparer.Ordinal))
            return JsonSerializer.SerializeToElement(new
            {
                description = "Exact object.value unwraps recursively; remaining objects/arrays become JSON text. The native form assigns Convert.ToString text; null becomes empty. " + (elementId == "scope"
                    ? "Scope removes underscores/hyphens, trims and lowercases, then accepts all/selection/savedSelection/savedQuery."
                    : "Current combo options, type-specific controls and native save checks remain authoritative.")
            });

        // Past this check elementId is in ScoringValues. The default description arm therefore
        // covers only classes, and the default scalar arm covers only nullValueScore.
        if (surfaceKind is not ("lofScoring" or "cofScoring") || !ScoringValues.Contains(elementId, StringComparer.Ordinal)) return null;

        var description = elementId switch
        {
            "uniqueValue" or "applyNullValue" =>
                "Boolean or parseable Boolean text, then native Convert.ToBoolean fallback, including numeric/null conversion. Native read-only checks precede conversion.",
            "defaultScore" =>
                "Int32 or integer text, then native Convert.ToInt32 fallback. Double values use native rounding; booleans/null also convert. Native read-only checks precede conversion.",
            "selectedClassIndex" =>
                "Same native Int32 conversion and rounding as defaultScore, followed by the current class-list bounds check. Selection remains available on a read-only scoring dialog.",
            "nullValueScore" =>
                "Native Convert.ToString text (null becomes empty). Numeric interpretation remains with native save validation after the read-only check.",
            _ => "After the native read-only check: blank/null text clears the list; otherwise JSON array text, a raw array or an exact value/classes wrapper is parsed. Rows must be objects; extra members remain open. The first case-insensitive match selects each field. Selected numeric row fields require JSON numbers, with existing missing/unparseable-number defaults; numeric strings do not convert. The index fallback is evaluated before seq. Class/label use raw JSON ToString, and native IDs are assigned by the owner. Nonfinite score/breaker/amount readback values are invariant NaN/Infinity/-Infinity strings; numeric setter fields still require JSON numbers."
        };
        // The classes wrapper forbids a value member, so value objects are left to the recursive
        // branch that DescribeWrappedValue adds.
        object scalar = elementId switch
        {
            "uniqueValue" or "applyNullValue" => new
            {
                type = new[] { "boolean", "number", "string", "null" },
                description = "Strings must parse as Boolean; numeric/null conversion stays native."
            },
            "defaultScore" or "selectedClassIndex" => new
            {
                type = new[] { "number", "string", "boolean", "null" },
                description = "Strings must parse as Int32; representability, rounding and current index bounds stay native."
            },
            "classes" => new
            {
                anyOf = new object[]
                {
                    ClassRows,
                    new { type = new[] { "string", "null" }, description = "Blank/null clears; nonblank text must be native scoring JSON." },
                    new { type = "object", required = new[] { "classes" }, not = new { required = new[] { "value" } }, properties = new { classes = ClassRows } }
                }
            },
            _ => new { description = "Arbitrary JSON converts to native text." }
        };
        return DescribeWrappedValue(scalar, description);
    }

    /// <summary>
    /// The input definition is either the scalar form or an object whose required value refers back
    /// to input. As a result, {"value":{"value":true}} validates for a Boolean element at any
    /// depth.
    /// </summary>
    internal static JsonElement DescribeWrappedValue(object scalar, string description)
    {
        // A dictionary is used because $ref and $defs are not valid C# anonymous-type member
        // names.
        var schema = new Dictionary<string, object>
        {
            ["description"] = "The bridge recursively unwraps exact object.value before conversion; remaining objects/arrays use JSON text. " + description,
            ["$ref"] = "#/$defs/input",
            ["$defs"] = new
            {
                input = new
                {
                    anyOf = new object[]
                    {
                        scalar,
                        new
                        {
                            type = "object",
                            required = new[] { "value" },
                            properties = new Dictionary<string, object>
                            {
                                ["value"] = new Dictionary<string, object>
                                {
                                    ["$ref"] = "#/$defs/input"
                                }
                            }
                        }
                    }
                }
            }
        };
        return JsonSerializer.SerializeToElement(schema);
    }

    /// <summary>
    /// The name pattern is unanchored, so it only requires one character outside the listed
    /// whitespace set: "  x " passes and "   " fails. Because surfaceId is typed null, any present
    /// non-null selector fails the schema.
    /// </summary>
    private static JsonElement OpenSchema(bool result, string domain = "LOF") => JsonSerializer.SerializeToElement(new
    {
        type = "object", required = new[] { result ? "datasetId" : "name" },
        additionalProperties = true, properties = new Dictionary<string, object>
        {
            [result ? "datasetId" : "name"] = new
            {
                type = "string",
                pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]",
                description = result
                    ? "Exact-case key; trimmed nonblank result dataset ID. Existing single safe file-segment validation remains with the result owner."
                    : "Exact-case key; trimmed nonblank definition name. Action name aliases and primitive-name conversion do not apply. Definition open can create a missing item; scoring open requires an existing definition."
            },
            ["surfaceId"] = new { type = "null", description = "Omitted/null uses normal open. Nonblank " + domain + " surface selectors reach the existing unsupported attachment rejection before name resolution; malformed selectors also reject." },
            ["semanticKey"] = new { description = "Ignored by these " + domain + " routes; its value remains opaque." }
        },
        description = "Current GIS " + domain + " open grammar. Extra members are currently ignored. Dispatcher/cancellation, native lookup, initialization and dialog state remain authoritative; omitted/non-object roots reach the existing required-name failure."
    });
}
