/*
 * Checks and describes the arguments of a host interaction that opens and drives a Saved Query
 * editor. ValidateOpen enforces the rules that OpenSchema documents: absent or null input passes,
 * a non-object fails, each property is checked in input order for a known name and a string value,
 * and then operation and editorMode are checked. DescribeValue and DescribeCommand return JSON
 * schemas for writable elements and for the validate, save, cancel and close commands, or null for
 * ids they do not list. DescribeUnknownElement builds the matching error for such ids. The schemas
 * are built as static JSON elements, except where the requested id changes their text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Water;
using CyneTra.Core.Info;

namespace AquaTwinAPI.Domain.SavedItems;

public static class SavedQueryEditorInteractionArguments
{
    /// <summary>
    /// Allowed top-level names for the open arguments, matched ordinally. The list is also joined
    /// into the unknown-name error's Expected text, so its order shows up in that message.
    /// </summary>
    private static readonly string[] OpenFields =
    {
        "operation", "queryName", "assetType", "dataSource", "detailTable", "editorMode", "expression",
    };
    /// <summary>
    /// Element ids that DescribeValue recognises; any other id yields null.
    /// </summary>
    private static readonly string[] Values =
    {
        "name", "comment", "parent", "assetType", "dataSource", "detailTable",
        "activeOnly", "editorMode", "expression", "condition",
    };
    /// <summary>
    /// The only command names DescribeCommand accepts, matched ordinally.
    /// </summary>
    private static readonly string[] Commands =
    {
        "validate", "save",
        "cancel", "close",
    };
    /// <summary>
    /// Built once and used twice in the condition schema: as the object alternative, and as the
    /// contentSchema of the JSON-string alternative.
    /// </summary>
    private static readonly JsonElement ConditionObject = BuildConditionSchema();

    /// <summary>
    /// The enum lists here must stay in step with the literal checks in ValidateOpen. The operation
    /// and editorMode values are compared there directly, not read from this schema.
    /// </summary>
    public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = new[] { "object", "null" },
        additionalProperties = false,
        properties = new
        {
            operation = new { type = "string", @enum = new[] { "create", "edit" }, @default = "create", description = "Exact lowercase operation; omission defaults create, supplied empty is invalid." },
            queryName = new { type = "string", description = "Optional raw name. Native registry readiness precedes edit-name required/existing-query lookup; no parser-side edit requirement or new name policy." },
            assetType = new { type = "string", description = "Optional raw native asset type selection. Active-project choices and creation/edit behavior remain native-owned." },
            dataSource = new { type = "string", description = "Optional raw native datasource selection. Current domain/datasource choices remain native-owned." },
            detailTable = new { type = "string", description = "Optional raw native detail table selection; datasource-dependent availability remains native-owned." },
            editorMode = new { type = "string", @enum = new[] { string.Empty, "query", "expression" }, @default = string.Empty, description = "Empty/omitted retains native defaults; nonempty spelling is exact lowercase. Native mode support and expression conversion occur at their existing phases." },
            expression = new { type = "string", description = "Optional raw expression text. Native expression support, SQL/query conversion and validation remain authoritative." },
        },
        description = "Omitted/null arguments are accepted. Object properties are checked in input order for exact names and string values before operation/editorMode validation. Every occurrence is checked, so an earlier malformed duplicate fails even if the last is valid; all-string duplicates retain the last exact lookup. Extra/unknown names fail. UI/cancellation, readiness, native launcher choices and registry/query lookup retain their original order. Native initialization, launch-token binding and optional mode/expression preloads precede ShowDialog; its Shown callback then registers ownership/binding and publishes the editor session.",
    });

    /// <summary>
    /// Returns null when the arguments are acceptable, or the first error found. Checks run in
    /// order: value kind, then each property's name and type, then operation, then editorMode.
    /// </summary>
    public static ArgumentValidationError? ValidateOpen(JsonElement arguments)
    {
        // An omitted or JSON-null arguments value is accepted with no further checks, leaving
        // every choice to the native defaults.
        if (arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return null;
        }

        // Arrays, strings, numbers and Booleans all fail here, with their raw JSON text reported
        // as Actual.
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return new ArgumentValidationError
            {
                Code = "wrongType",
                Path = "arguments",
                Expected = "JSON object",
                Actual = arguments.GetRawText(),
                Message = "Saved Query editor arguments must be a JSON object.",
                Hint = "Supply an object with the editor's supported fields, or omit/null arguments for native defaults.",
            };
        }

        // EnumerateObject yields every property in input order, duplicates included. So
        // {"queryName":1,"queryName":"A"} fails on the first occurrence even though the last one
        // is a valid string.
        foreach (var property in arguments.EnumerateObject())
        {
            // Ordinal comparison makes the name check case-sensitive, so "QueryName" is reported
            // as unknown.
            if (!OpenFields.Contains(property.Name, System.StringComparer.Ordinal))
            {
                return new ArgumentValidationError
                {
                    Code = "unknown",
                    Path = ArgumentReader.PropertyPath("arguments", property.Name),
                    Expected = string.Join(", ", OpenFields),
                    Actual = property.Value.GetRawText(),
                    Message = "Unknown Saved Query editor argument '" + property.Name + "'.",
                    Hint = "Use an exact property name from argumentSchema.",
                };
            }
            // Runs for every occurrence. A JSON null value also fails, because its kind is Null,
            // not String.
            if (property.Value.ValueKind != JsonValueKind.String)
            {
                return new ArgumentValidationError
                {
                    Code = "wrongType",
                    Path = "arguments." + property.Name,
                    Expected = "string",
                    Actual = property.Value.GetRawText(),
                    Message = property.Name + " must be a string.",
                    Hint = "Supply quoted text; every supplied occurrence must be a string.",
                };
            }
        }

        // Only a null result falls back to "create". If empty text is returned, it is kept and
        // fails the check below, so {"operation":""} gives invalidValue.
        var operation = FireFlowOptionsInteractionArguments.OptionalString(
            arguments, "operation")
            ?? "create";
        // Exact-case pattern match: "Edit" or "CREATE" is rejected.
        if (operation is not ("create" or
            "edit"))
        {
            return new ArgumentValidationError
            {
                Code = "invalidValue",
                Path = "arguments.operation",
                Expected = "exactly create or edit",
                Actual = JsonSerializer.Serialize(operation),
                Message = "operation must be exactly create or edit.",
                Hint = "Omit operation for create, or use create/edit with this casing.",
            };
        }
        // A null result becomes empty text, which stands for the native default mode.
        var mode = FireFlowOptionsInteractionArguments.OptionalString(
            arguments, "editorMode") ?? string.Empty;
        // Empty text passes. Any other value must be exactly "query" or "expression", so "Query"
        // fails with invalidValue.
        if (mode.Length > 0 && mode is not ("query" or
            "expression"))
        {
            return new ArgumentValidationError
            {
                Code = "invalidValue",
                Path = "arguments.editorMode",
                Expected = "empty, query, or expression",
                Actual = JsonSerializer.Serialize(mode),
                Message = "editorMode must be exactly query or expression.",
                Hint = "Omit/use empty text for native defaults, or query/expression with this casing.",
            };
        }
        return null;
    }

    /// <summary>
    /// Strings become string and Booleans become bool. Absent or null becomes null. Numbers,
    /// objects and arrays fall through to ToString, which gives their JSON text, so 1.50 becomes
    /// "1.50".
    /// </summary>
    public static object? ToSemanticValue(JsonElement value)
    {
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Undefined or JsonValueKind.Null => null,
            _ => value.ToString(),
        };
    }

    /// <summary>
    /// Returns null for ids outside Values. Four ids get dedicated schemas. The remaining six
    /// (name, parent, assetType, dataSource, detailTable, expression) share one schema whose
    /// description is chosen per id.
    /// </summary>
    public static JsonElement? DescribeValue(string elementId)
    {
        if (!Values.Contains(elementId, System.StringComparer.Ordinal)) return null;
        // Only a JSON Boolean is described as valid; text such as "true" is not listed as
        // acceptable.
        if (elementId == "activeOnly")
        {
            return JsonSerializer.SerializeToElement(new
            {
                type = "boolean",
                description = "Actual JSON Boolean only. This editor does not coerce text/numbers or unwrap value objects. Native checkbox state and live availability remain authoritative.",
            });
        }
        // No type keyword is set, so the schema accepts any JSON value; only the description
        // documents the conversion.
        if (elementId == "comment")
        {
            return JsonSerializer.SerializeToElement(new
            {
                description = "Any existing converted value uses native Convert.ToString; null clears to empty. Strings remain raw, numbers/objects/arrays become JSON text and Booleans retain native text conversion. No wrapper unwrapping.",
            });
        }
        // Accepts either the condition object itself or a string whose content must be JSON
        // matching the same object schema.
        if (elementId == "condition")
        {
            return JsonSerializer.SerializeToElement(new
            {
                oneOf = new object[]
                {
                    ConditionObject,
                    new { type = "string", contentMediaType = "application/json", contentSchema = ConditionObject, description = "Raw JSON text deserialized to the same native condition DTO. JSON shape/types are checked by the native owner; no value-wrapper dispatch." },
                },
                description = "Set only in current Query mode; the native mode rejection precedes JSON parsing. Object input becomes JSON text; raw JSON strings use their contents. DTO property names ignore case, unknown fields are ignored, and omitted fields retain native defaults. Known fields remain typed even when otherwise unused, including availableCompareFields. Native field availability precedes defined operator, right operand and comparison-field checks, then current query index bounds; index zero initializes an empty query. Existing logical groups, value typing and query loading remain native-owned.",
            });
        }
        // Unlike OpenSchema, the enum here does not include empty text: setting the mode on a live
        // editor needs a nonempty value.
        if (elementId == "editorMode")
        {
            return JsonSerializer.SerializeToElement(new
            {
                type = "string",
                @enum = new[] { "query", "expression" },
                description = "Exact nonempty lowercase mode text. Native support check precedes mode selection/validation; expression-to-query conversion retains its existing ordering and errors. Current enabled state is authoritative; no wrapper unwrapping.",
            });
        }

        // Only parent and expression may be blank. The other four shared-schema ids also get the
        // non-whitespace pattern below.
        var allowsBlank = elementId is "parent" or "expression";
        // Boolean and null are left out of the type list, which matches the description saying
        // that those inputs fail.
        var schema = new Dictionary<string, object?>
        {
            ["type"] = new[] { "string", "number", "object", "array" },
            ["description"] = "Native RequireString checks the converted text: strings remain raw, numeric/object/array JSON becomes text (without wrapper unwrapping), while Boolean/null fails. " + elementId switch
            {
                "name" => "Converted text must be nonblank. Name is enabled only on an open create session; native validation/save trims and owns existence/persistence checks.",
                "parent" => "Prefer an item from this element's current value.options, published from the native parent combo. Empty string clears. Nonempty text must exactly match a native current parent item using ordinal case-sensitive matching, with no trimming; whitespace is not an empty clear.",
                "assetType" => "Converted text must be nonblank and exactly match current availableAssetTypes. Native context reset/field loading remains authoritative.",
                "dataSource" => "Converted text must be nonblank and exactly match current availableDataSources. Native context reset, detail/field availability and loading remain authoritative.",
                "detailTable" => "Converted text must be nonblank. Native Inspection-datasource check precedes exact none/current availableDetailTables selection and context reset; no predicted GIS policy.",
                _ => "Empty converted text is allowed. Native expression support precedes assignment; in Query mode, nonblank assigned text then goes through the existing SQL-to-query parser, retaining mutation/error order.",
            },
        };
        // The pattern is unanchored, so it matches when at least one character lies outside the
        // listed whitespace set. For example, " a " passes and "   " fails. In JSON Schema the
        // pattern constrains only string values, so numbers, objects and arrays are not restricted
        // by it.
        if (!allowsBlank)
        {
            schema["pattern"] = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]";
        }
        return JsonSerializer.SerializeToElement(schema);
    }

    /// <summary>
    /// Describes the condition DTO twice over: exact names under properties, and the same member
    /// schemas under patternProperties, keyed by the pattern CasePattern returns for each name.
    /// </summary>
    private static JsonElement BuildConditionSchema()
    {
        // One anonymous schema object, reused for the field, value and compareField members and
        // for the availableCompareFields items.
        var nullableString = new { type = new[] { "string", "null" } };
        // The index bounds are the full Int32 range, so the schema rejects only numbers that
        // cannot fit the DTO's Int32 member.
        var properties = new Dictionary<string, object?>
        {
            ["index"] = new { type = "integer", minimum = int.MinValue, maximum = int.MaxValue, @default = 0, description = "Native DTO Int32. Number token must deserialize as Int32; JSON Schema cannot distinguish integer lexical forms. Current query bounds are checked later by the native owner." },
            ["field"] = nullableString,
            ["operator"] = new { type = new[] { "string", "null" }, @default = nameof(CompareFieldOperation.Equal), description = "Later native Enum.TryParse(ignoreCase:false) plus IsDefined accepts exact CompareFieldOperation names and native numeric/combined forms only when the resulting value is defined. Prefer a name such as Less; no extra enum policy." },
            ["rightOperandType"] = new { type = new[] { "string", "null" }, @default = nameof(QueryRightOperandType.Value), description = "Later native case-sensitive Enum.TryParse plus IsDefined; prefer Value or Field. Field-operand operator/compare-field availability remains native-owned." },
            ["value"] = nullableString,
            ["compareField"] = nullableString,
            ["availableCompareFields"] = new { type = new[] { "array", "null" }, items = nullableString, description = "Normally readback metadata, but if supplied it is still deserialized by the native DTO with typed string/null members. It does not override native comparison-field availability." },
        };
        // additionalProperties is true, so unknown condition fields validate rather than fail.
        return JsonSerializer.SerializeToElement(new
        {
            type = "object",
            additionalProperties = true,
            properties,
            patternProperties = properties.ToDictionary(pair => AquaTwinAPI.Domain.SecondaryData.AssetAnalysisNameArguments.CasePattern(pair.Key), pair => pair.Value),
            description = "Native case-insensitive condition DTO shape; unknown fields remain open. Reference members accept null during deserialization; omitted fields retain defaults. Native current fields, operator/operand semantics and index checks follow parsing at their original owner positions.",
        });
    }

    /// <summary>
    /// For a name in Commands, returns a one-item list. Otherwise it returns null. The description
    /// text is picked in three ways: validate, save, and a shared text for cancel and close.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(
        string command, bool requiresConfirmation) => Commands.Contains(command, System.StringComparer.Ordinal)
        ? new[] { new HostInteractionCommand
        {
            // Every command entry uses the same CommandId, "invoke"; the actual command name is
            // carried only in DisplayName.
            CommandId = "invoke",
            DisplayName = command,
            RequiresConfirmation = requiresConfirmation,
            ArgumentSchema = JsonSerializer.SerializeToElement(new
            {
                description = "Arguments are ignored for " + command + ". " + (
                command == "validate"
                    ? "Assist-mode native validation includes result count, using the current editor/query state and native datasource rules."
                    : command == "save"
                        ? "Existing execution authorization/start precedes native validation without count, SaveData, persistence and close. Native failed validation/persistence retains its current result; no argument-provided name or query rewrite."
                        : "View-mode native cancellation/close discards edits and closes the editor. Existing session capture, binding removal and lifecycle remain unchanged."
            ) + " Supported commands and dynamic enabled state come from the current native session.",
            }),
        } }
        : null;

    /// <summary>
    /// Always returns an error object despite the nullable return type. The command flag switches
    /// the Expected and Message wording between command and element.
    /// </summary>
    public static ArgumentValidationError? DescribeUnknownElement(string elementId, bool command) => new ArgumentValidationError
    {
        Code = "unknown", Path = "elementId",
        Actual = JsonSerializer.Serialize(elementId),
        Expected = command ? "a current Saved Query command" : "a current writable Saved Query element",
        Message = "Unsupported Saved Query " + (command ? "command" : "element") + " '" + elementId + "'.",
        Hint = "Read the current Saved Query session and use an exact supported elementId; native enabled state and SupportedCommands remain authoritative.",
    };

}
