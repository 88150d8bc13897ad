/*
 * Builds the JSON schemas, argument readers and error and value descriptors for the interaction
 * that attaches to or opens the fire flow options dialog. OpenSchema describes the open arguments.
 * OptionalString and OptionalBooleanOrDefault read individual arguments without throwing, and
 * DescribeParentFailure turns a failed parent lookup into a validation error. DescribeValue maps
 * each element id to a value schema using the static field lists, and ClassifyValue and
 * DescribeCommand build on the same data. All shared state is static and read-only: the arrays and
 * serialized schemas are built once when the type initializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.SecondaryData;

namespace AquaTwinAPI.Domain.Water;

/// <summary>Shared exact metadata and normalization for Fire Flow Options/System Safety.</summary>
public static class FireFlowOptionsInteractionArguments
{
    /// <summary>
    /// Element ids whose values use BooleanScalarSchema. Lookups are ordinal, so an id spelled in a
    /// different case falls through to the later lists or to null.
    /// </summary>
    private static readonly string[] BooleanFields = ["extendedFireFlowDurationEnabled", "reportMinimumResidualPressure",
        "computeResidualPressure", "computeAvailableFireFlow", "computeMaximumFireFlow", "dualConstraints",
        "applySavedSelection", "includeHydrantLateralLoss"];
    /// <summary>
    /// Element ids set as free text. DescribeValue documents them as text fields rather than strict
    /// numeric setters.
    /// </summary>
    private static readonly string[] NumberTextFields = ["defaultFireFlowDemand", "extendedFireFlowDurationHours",
        "availableFireFlowMinimumPressure", "maximumFireFlowMinimumPressure", "limitingVelocity", "maximumVelocity",
        "limitingPressure", "searchDistance", "lateralDiameter", "defaultLateralLength", "lateralRoughness",
        "lateralMinorLoss"];
    /// <summary>
    /// Rating threshold ids that take percentage text, so "100%" or 100 normalizes to a ratio of 1.
    /// </summary>
    private static readonly string[] CategoryFields = ["excellentCategory", "goodCategory", "fairCategory", "poorCategory"];
    /// <summary>
    /// Drop-down ids whose values are described as matching one of the element's current options.
    /// </summary>
    private static readonly string[] ComboFields = ["epsStartTime", "savedSelection", "hydrantLayer", "hydrantIdField",
        "associatedPipeIdField", "hydrantLateralLengthField", "connectedLateralLayer", "hydrantElevationLayer"];

    /// <summary>
    /// Character class of whitespace plus NUL that may surround Boolean text; it is shared by both
    /// ends of BooleanTextPattern.
    /// </summary>
    private const string BooleanTrimPattern = "[\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000\\u0000]";
    /// <summary>
    /// The negative lookahead after $ forces a match only at the true end of the string, because $
    /// alone can also match before a final newline. For example, " FaLsE " matches, while "1" and
    /// "" do not.
    /// </summary>
    private const string BooleanTextPattern = "^" + BooleanTrimPattern + "*(?:[tT][rR][uU][eE]|[fF][aA][lL][sS][eE])" + BooleanTrimPattern + "*$(?![\\s\\S])";
    /// <summary>
    /// Serialized once. The type list allows booleans and numbers, but the pattern constrains only
    /// string values.
    /// </summary>
    internal static JsonElement BooleanScalarSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = new[] { "boolean", "number", "string" },
        pattern = BooleanTextPattern,
        description = "Native Convert.ToBoolean accepts Boolean values, numbers (zero false, nonzero true) and true/false text ignoring case and surrounding .NET whitespace/NUL. String 1 and empty text are not Boolean text; invalid text retains FormatException."
    });


    /// <summary>
    /// Each anyOf branch requires its key to be a string containing at least one character outside
    /// the whitespace class. The pattern is unanchored, so {"surfaceId":"  "} fails that branch
    /// while " a " passes.
    /// </summary>
    public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        properties = new
        {
            surfaceId = new { description = "Optional raw string from current visible surfaces; missing/null/nonstring becomes absent. Native resolver owns attachment and selector precedence." },
            semanticKey = new { description = "Optional raw string used for attachment. Missing/null/nonstring becomes absent; no generated key or trimming in this reader. Native surface resolution remains authoritative." },
            parentInteractionId = new { description = "Used only when existing-surface attachment fails. Then a nonblank string is required, trimmed for lookup, and must reference an open Fire Flow System Safety interaction. Successful attachment ignores this value." },
            surfaceKind = new { description = "Ignored; the existing example's fireFlowOptions value does not select or validate a different surface kind." }
        },
        anyOf = new object[]
        {
            new { required = new[] { "surfaceId" }, properties = new { surfaceId = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" } } },
            new { required = new[] { "semanticKey" }, properties = new { semanticKey = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" } } },
            new { required = new[] { "parentInteractionId" }, properties = new { parentInteractionId = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" } } }
        },
        description = "Attach to an existing Options dialog first; otherwise open its modal child from parentInteractionId. Support/cancellation and UI-dispatched attachment precede the required-parent check. Exact-case optional string lookup ignores wrong kinds/nonobject roots, preserves raw strings and uses the last exact duplicate; extra fields are ignored. No option preloads or model calculation. Native surface/parent readiness, modal dispatcher, cancellation and lifetime remain authoritative."
    });

    /// <summary>
    /// Unwraps {"value": ...} objects recursively, so {"value":{"value":true}} yields true. Numbers
    /// become int when they fit Int32, otherwise double: 3 gives int 3 and 3.5 gives double 3.5.
    /// Arrays and unwrapped objects fall to the last arm and return their JSON text.
    /// </summary>
    public static object? ToSemanticValue(JsonElement value)
    {
        if (value.ValueKind == JsonValueKind.Object && value.TryGetProperty("value", out var inner)) return ToSemanticValue(inner);
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number when value.TryGetInt32(out var i) => i,
            JsonValueKind.Number when value.TryGetDouble(out var d) => d,
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            _ => value.ToString()
        };
    }

    /// <summary>
    /// Yields null for a non-object root, a missing key, or any non-string kind. The string is
    /// returned exactly as sent, with no trimming.
    /// </summary>
    public static string? OptionalString(JsonElement arguments, string propertyName) =>
        arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary>
    /// Only JSON true or false is read. The string "true", the number 1 and null all return
    /// defaultValue.
    /// </summary>
    public static bool OptionalBooleanOrDefault(JsonElement arguments, string propertyName, bool defaultValue) =>
        arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty(propertyName, out var value) &&
        (value.ValueKind is JsonValueKind.True or JsonValueKind.False) ? value.GetBoolean() : defaultValue;

    /// <summary>
    /// Error codes are checked in this order: a forced invalidReference, a non-object root, a
    /// missing key, a non-string parent, then any other string. For example, an array root yields
    /// wrongType with Path "arguments" and Actual "Array". A parent of 5 yields wrongType with
    /// Actual "5".
    /// </summary>
    public static ArgumentValidationError DescribeParentFailure(JsonElement arguments, bool invalidReference = false)
    {
        var hasParent = arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty("parentInteractionId", out _);
        // The default element is a placeholder that is read only when hasParent is true.
        var parent = hasParent ? arguments.GetProperty("parentInteractionId") : default;
        return new ArgumentValidationError
        {
            Code = invalidReference ? "invalidValue" :
                arguments.ValueKind != JsonValueKind.Object ? "wrongType" :
                !hasParent ? "missing" :
                parent.ValueKind != JsonValueKind.String ? "wrongType" : "invalidValue",
            Path = arguments.ValueKind == JsonValueKind.Object ? "arguments.parentInteractionId" : "arguments",
            Expected = arguments.ValueKind == JsonValueKind.Object ? "a nonblank string referencing an open Fire Flow System Safety interaction" : "a JSON object with surfaceId, semanticKey, or parentInteractionId",
            Actual = hasParent ? parent.GetRawText() : arguments.ValueKind == JsonValueKind.Object ? "missing" : arguments.ValueKind.ToString(),
            Message = invalidReference
                ? "parentInteractionId must reference an open Fire Flow System Safety dialog."
                : "surfaceId, semanticKey, or parentInteractionId is required to attach or open Fire Flow Options.",
            Hint = "Supply a JSON object. Use the interactionId returned by fireFlow.systemSafety.open, or discover an existing Options surface and supply surfaceId/semanticKey. Parent lookup trims the string; a successful attachment bypasses it."
        };
    }

    /// <summary>
    /// Settable ids (those DescribeValue knows) are semantic UI elements; the read-only ones
    /// (title, derived category, notes) are state.
    /// </summary>
    public static string ClassifyValue(string elementId) => DescribeValue(elementId) is null ? "state" : "semanticUi";

    /// <summary>
    /// Checks the four field lists in order, then the fixed-choice ids. Any other id returns null,
    /// which ClassifyValue reports as "state".
    /// </summary>
    public static JsonElement? DescribeValue(string elementId)
    {
        if (BooleanFields.Contains(elementId, StringComparer.Ordinal))
            return AssetLofInteractionArguments.DescribeWrappedValue(BooleanScalarSchema,
                "The adapter coalesces a converted null to empty text, which Boolean conversion rejects. Existing check-state callbacks and dynamic enabled state remain native-owned; no direct-action Boolean coercion or prevalidation.");
        if (NumberTextFields.Contains(elementId, StringComparer.Ordinal))
            return AssetLofInteractionArguments.DescribeWrappedValue(
                new { description = "Any converted value is assigned as native text; null becomes empty. Numeric and Boolean primitives use native ToString/current culture; objects/arrays without a value wrapper become JSON text." },
                "This is a text field, not a strict numeric setter. ReadState/SaveData later uses native invariant NumberStyles.Any parsing with malformed/empty fallback zero. Native units, save checks, mutations and ranges are unchanged.");
        if (CategoryFields.Contains(elementId, StringComparer.Ordinal))
            return AssetLofInteractionArguments.DescribeWrappedValue(
                new { description = "Any converted value is assigned as text first, with null clearing to empty. Prefer percentage text such as 100% or numeric 100 for a normalized ratio of 1; numeric 1 becomes ratio 0.01." },
                "Native percentage conversion removes percent signs and uses current-culture double.Parse divided by 100; empty text becomes zero. This occurs during state reads and saves, and malformed text retains FormatException after the text assignment. No added ratio bounds or upfront numeric validator; native category evaluation remains authoritative.");
        if (ComboFields.Contains(elementId, StringComparer.Ordinal))
            return AssetLofInteractionArguments.DescribeWrappedValue(
                new { description = "Prefer a string from this element's current value.options. Existing conversion accepts other JSON as text, with null becoming empty." },
                "Native current combo-item matching ignores case without trimming. Empty text clears only after no item matches; whitespace does not clear. Available layers, fields, selections and EPS times stay native-owned. Hydrant-layer changes retain their asynchronous dependent-control reset.");
        // Ids whose values must be one of a fixed set of names. Each name becomes one anyOf branch
        // below.
        string[]? choices = elementId switch
        {
            "activeTab" => ["settings", "categories", "advanced"],
            "maximumFireFlowConstraintMode" => ["minimumPressure", "maximumVelocity"],
            "analysisTarget" => ["junctions", "hydrants"],
            "hydrantConnectivityMode" => ["associatedPipeIdField", "connectedLateralLayer"],
            _ => null
        };
        // For "analysisTarget", two pattern branches are produced and the description reads "Use
        // junctions or hydrants. ...".
        return choices is null ? null : AssetLofInteractionArguments.DescribeWrappedValue(
            new
            {
                type = "string",
                anyOf = choices.Select(choice => new { pattern = AssetAnalysisNameArguments.CasePattern(choice) }).ToArray(),
                description = "Use " + string.Join(" or ", choices) + ". Existing native matching ignores case but does not trim."
            },
            "Native selected-tab/option handlers and their existing dependent-control updates remain authoritative; null/empty or an unavailable value retains the original InvalidOperationException.");
    }

    /// <summary>
    /// Unknown command names return null. Every known command returns exactly one descriptor whose
    /// CommandId is "invoke" and whose DisplayName is the command name.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(string command, bool requiresConfirmation)
    {
        if (command is not ("ok" or "cancel" or "close" or "autoAssociateToPipes" or "updateHydrantSymbols")) return null;
        // Only "close" gets a saveData property schema. The other commands get a description-only
        // schema.
        var schema = command == "close"
            ? JsonSerializer.SerializeToElement(new {
                properties = new { saveData = new { description = "Actual JSON Boolean only; missing/null/wrong kind defaults false. Last exact duplicate wins; extra members and nonobject roots are ignored." } },
                description = "Existing execution authorization/start precedes this reader. True calls native SaveData before closing; false closes without saving. Save validation, persistence, the close wait and modal lifetime retain their original ordering/outcomes." })
            : JsonSerializer.SerializeToElement(new
            {
                description = "Arguments are ignored for " + command + ". " + command switch
                {
                    "ok" => "Native SaveData runs before close; validation failure leaves the dialog open.",
                    "cancel" => "Closes without saving and preserves the native cancelled completion.",
                    "autoAssociateToPipes" => "Native SaveData precedes association and child progress; failure/cancellation/completion and lifetime remain native-owned.",
                    _ => "Calls the existing native hydrant-symbol operation using the current hydrant layer; layer/map readiness and operation outcomes remain native-owned."
                } + " Existing dispatcher/cancellation and applicable authorization/start guards precede invocation."
            });
        // requiresConfirmation is passed through unchanged from the caller.
        return [new HostInteractionCommand { CommandId = "invoke", DisplayName = command, RequiresConfirmation = requiresConfirmation, ArgumentSchema = schema }];
    }
}
