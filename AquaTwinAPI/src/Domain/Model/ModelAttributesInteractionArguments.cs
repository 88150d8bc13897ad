/*
 * Parses and describes the arguments of the Model Attributes open capability and of the elements
 * and commands of its sessions. OpenSchema is the JSON schema shown to callers, and TryReadOpen
 * enforces the same shape at run time. TryReadOpen returns the optional surfaceId and targetType
 * strings, or a single ArgumentValidationError. The other static helpers build error objects and
 * the value and command schemas for each element. None of them keeps state, so they can be called
 * in any order.
 */
using System.Collections.Generic;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.Model;

public static class ModelAttributesInteractionArguments
{
    public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = new[] { "object", "null" },
        additionalProperties = false,
        properties = new
        {
            surfaceKind = new { type = "string", @enum = new[] { "modelAttributes" }, description = "Optional exact surface kind; supplied null/wrong type/other spelling is rejected." },
            surfaceId = new { type = new[] { "string", "null" }, minLength = 1, description = "Optional raw current surface ID. Empty string rejects; whitespace is retained without trimming. Use an exact returned Surface ID from the registry/session. Native matching requires exactly one visible normal Attributes form for the active domain." },
            targetType = new { type = new[] { "string", "null" }, minLength = 1, description = "Optional raw canonical native target name; empty rejects, whitespace is retained for later native resolution. Read current availableTargetTypes. Native target parsing is exact/case-sensitive with no trimming or numeric aliases. Omission preserves an attached form's target or uses native Junction for creation." }
        },
        description = "Omitted/null arguments are accepted. Object unknown names are checked first in input order, then the last surfaceKind, surfaceId and targetType values are checked in that fixed order; earlier malformed known duplicates are ignored when the last is valid. Parsing precedes cancellation/context readiness, then supplied target resolution and active-domain visible-form selection. One normal compatible form attaches, ambiguity requires surfaceId, and absence opens the native form. Target refresh, domain/license readiness and modal lifetime remain native-owned. Native initialization and launch-token binding precede the callback that registers ownership/binding and publishes the session, before ShowDialog."
    });

    /// <summary>
    /// Returns true with both outputs null when arguments are omitted or JSON null. Otherwise it
    /// stops at the first failing check and returns false with error set. Outputs read before that
    /// check keep their values, so they are meaningful only when true is returned.
    /// </summary>
    public static bool TryReadOpen(JsonElement arguments, out string? surfaceId, out string? targetType, out ArgumentValidationError? error)
    {
        // All outputs are cleared first so every return path leaves them defined.
        surfaceId = null;
        targetType = null;
        error = null;
        // Undefined covers a missing arguments element and Null an explicit null. Both mean a
        // plain native open with no selector or target.
        if (arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            return true;
        // Arrays, strings, numbers and booleans all fail here as wrongType, with their raw JSON
        // text reported as Actual.
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            error = new ArgumentValidationError
            {
                Code = "wrongType",
                Path = "arguments",
                Expected = "JSON object",
                Actual = arguments.GetRawText(),
                Message = "Model Attributes arguments must be a JSON object.",
                Hint = "Supply the supported selector/target fields, or omit/null arguments for normal native opening."
            };
            return false;
        }

        // Every property name is checked before any value, in input order, so an unknown name wins
        // over a malformed known field. Example: {"surfaceId":5,"x":1} fails as unknown at
        // arguments.x, not as wrongType for surfaceId.
        foreach (JsonProperty property in arguments.EnumerateObject())
        {
            if (property.Name is not ("surfaceKind" or "surfaceId" or "targetType"))
            {
                error = new ArgumentValidationError
                {
                    Code = "unknown",
                    Path = ArgumentReader.PropertyPath("arguments", property.Name),
                    Expected = "surfaceKind, surfaceId, or targetType",
                    Actual = JsonSerializer.Serialize(property.Name),
                    Message = $"Unknown model Attributes argument '{property.Name}'.",
                    Hint = "Use an exact field name from argumentSchema."
                };
                return false;
            }
        }

        // TryGetProperty matches the last occurrence of a repeated name, so only the final
        // surfaceKind is validated. Any present value other than the exact string modelAttributes
        // fails, including null. Another string spelling is invalidValue, and any other JSON kind
        // is wrongType.
        if (arguments.TryGetProperty("surfaceKind", out JsonElement kindElement) &&
            (kindElement.ValueKind != JsonValueKind.String || kindElement.GetString() != "modelAttributes"))
        {
            error = new ArgumentValidationError
            {
                Code = kindElement.ValueKind == JsonValueKind.String ? "invalidValue" : "wrongType",
                Path = "arguments.surfaceKind",
                Expected = "exactly modelAttributes",
                Actual = kindElement.GetRawText(),
                Message = "surfaceKind must be exactly modelAttributes.",
                Hint = "Omit surfaceKind or use modelAttributes with this spelling."
            };
            return false;
        }

        // An explicit null is treated like omission. Only the empty string is rejected, as empty.
        // Whitespace-only values pass because the check is IsNullOrEmpty, and the string is
        // returned untrimmed.
        if (arguments.TryGetProperty("surfaceId", out JsonElement idElement) && idElement.ValueKind != JsonValueKind.Null)
        {
            if (idElement.ValueKind != JsonValueKind.String || string.IsNullOrEmpty(idElement.GetString()))
            {
                error = new ArgumentValidationError
                {
                    Code = idElement.ValueKind == JsonValueKind.String ? "empty" : "wrongType",
                    Path = "arguments.surfaceId",
                    Expected = "nonempty raw string or null",
                    Actual = idElement.GetRawText(),
                    Message = "surfaceId must be a nonempty string or null.",
                    Hint = "Use the exact current returned Surface ID, or omit/null to select/open a normal dialog."
                };
                return false;
            }
            surfaceId = idElement.GetString();
        }

        // Checked after surfaceId, so when both are malformed the surfaceId error is the one
        // returned. The same rules apply: null means omitted and empty is rejected. Any other
        // string, including padded or differently cased text, is passed on unchanged for native
        // resolution.
        if (arguments.TryGetProperty("targetType", out JsonElement targetElement) && targetElement.ValueKind != JsonValueKind.Null)
        {
            if (targetElement.ValueKind != JsonValueKind.String || string.IsNullOrEmpty(targetElement.GetString()))
            {
                error = new ArgumentValidationError
                {
                    Code = targetElement.ValueKind == JsonValueKind.String ? "empty" : "wrongType",
                    Path = "arguments.targetType",
                    Expected = "nonempty raw canonical target string or null",
                    Actual = targetElement.GetRawText(),
                    Message = "targetType must be an exact nonempty canonical target name or null.",
                    Hint = "Use a current native target name; resolution remains after active-domain readiness."
                };
                return false;
            }
            targetType = targetElement.GetString();
        }

        return true;
    }

    /// <summary>
    /// Returns null when the value is a nonempty string and an error otherwise. An Undefined
    /// element is reported as missing instead of being asked for raw text, which it cannot produce.
    /// </summary>
    public static ArgumentValidationError? ValidateTargetValue(JsonElement value)
        => value.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(value.GetString()) ? null : new ArgumentValidationError
        {
            Code = value.ValueKind == JsonValueKind.String ? "empty" : "wrongType",
            Path = "value",
            Expected = "exact nonempty canonical target string",
            Actual = value.ValueKind == JsonValueKind.Undefined ? "missing" : value.GetRawText(),
            Message = "currentTargetType must be an exact nonempty canonical target name.",
            Hint = "Supply a raw string from current availableTargetTypes. No wrapper, trimming, case normalization or primitive conversion applies."
        };

    /// <summary>
    /// The command flag selects both the expected value and the wording. True reports the only
    /// supported command, close, and false the only supported element, currentTargetType. The ID is
    /// JSON-encoded for Actual, so quotes and control characters stay escaped.
    /// </summary>
    public static ArgumentValidationError DescribeUnknownElement(string elementId, bool command) => new()
    {
        Code = "unknown",
        Path = "elementId",
        Actual = JsonSerializer.Serialize(elementId),
        Expected = command ? "close" : "currentTargetType",
        Message = $"Unsupported model Attributes {(command ? "command" : "element")} '{elementId}'.",
        Hint = "Read the current Model Attributes session and use its exact enabled elementId and SupportedCommands."
    };

    /// <summary>
    /// Expected lists the allowed names joined with a comma and a space. For example, domain water
    /// with names A and B gives "exact native water target name: A, B". Path and message come from
    /// the caller unchanged.
    /// </summary>
    public static ArgumentValidationError DescribeTargetFailure(string domain, string path, string target, IReadOnlyList<string> allowedNativeNames, string message) => new()
    {
        Code = "invalidValue",
        Path = path,
        Actual = JsonSerializer.Serialize(target),
        Expected = $"exact native {domain} target name: {string.Join(", ", allowedNativeNames)}",
        Message = message,
        Hint = "Use current availableTargetTypes with exact casing and no padding. Native target resolution owns the choices; numeric aliases are not accepted."
    };

    /// <summary>
    /// ambiguous true yields the code ambiguous and asks for a surfaceId. False yields unknown,
    /// with the wording that exactly one visible normal dialog must match.
    /// </summary>
    public static ArgumentValidationError DescribeSurfaceFailure(string surfaceId, bool ambiguous) => new()
    {
        Code = ambiguous ? "ambiguous" : "unknown",
        Path = "arguments.surfaceId",
        Actual = JsonSerializer.Serialize(surfaceId),
        Expected = "one current visible normal model Attributes dialog for the active domain",
        Message = ambiguous
            ? "Multiple normal model Attributes dialogs are visible for the active domain; provide surfaceId."
            : "surfaceId must identify exactly one visible normal model Attributes dialog for the active domain.",
        Hint = "Use a current returned Surface ID from the registry/session. Do not infer an ID prefix; normal launch and active-domain matching remain native-owned."
    };

    /// <summary>
    /// Only currentTargetType has a value schema. Every other element ID gets null.
    /// </summary>
    public static JsonElement? DescribeValue(string elementId) => elementId == "currentTargetType"
        ? JsonSerializer.SerializeToElement(new
        {
            type = "string",
            minLength = 1,
            description = "Raw exact nonempty canonical native target name from current availableTargetTypes. No value-wrapper conversion, whitespace trimming, case normalization or numeric forms. Syntactic validation precedes native target resolution, active-domain readiness checks, cancellation and awaited target refresh. Target names and current enabled/lifecycle state remain authoritative; the existing native target-control refresh is used."
        })
        : null;

    /// <summary>
    /// Only close yields a command list, with one entry whose CommandId is invoke and whose
    /// DisplayName is the command name. Any other name returns null. A new list and schema element
    /// are built on each call.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(string command) => command != "close"
        ? null
        : [new HostInteractionCommand { CommandId = "invoke", DisplayName = command, RequiresConfirmation = false, ArgumentSchema = JsonSerializer.SerializeToElement(new
        {
            argumentsDescription = "Arguments are ignored. View-mode close checks existing binding/command, then cancellation/UI dispatch and the native close method. Binding removal/lifecycle result retain their original order; no execution confirmation or extra mutation/validation is added."
        }) }];
}
