/*
 * Defines the argument contract and command list for the Fire Flow System Safety dialog session,
 * and reads its open and close arguments. OpenSchema accepts a request when any one selector is a
 * nonblank string. The Read methods resolve the same selectors in a fixed order of precedence with
 * fallbacks. DescribeMissingId builds the rejection for a request with no usable zone name.
 * DescribeCommand turns each known command name into a single confirmed "invoke" command with its
 * own argument schema. Raw lookups go through FireFlowOptionsInteractionArguments, so handling of
 * missing, null and wrong-kind values follows that class.
 */
namespace AquaTwinAPI.Domain.Water;

using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;

/// <summary>Fire Flow System Safety argument and command contracts.</summary>
public static class FireFlowSystemSafetyInteractionArguments
{
    /// <summary>
    /// A character class that matches one character outside the listed whitespace set. JSON Schema
    /// patterns are not anchored, so a string passes when it contains at least one such character:
    /// " Z1 " passes and "   " fails.
    /// </summary>
    private const string NonBlankPattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]";

    /// <summary>
    /// Serialized once into a JsonElement when the class is first used; the member names of the
    /// anonymous object become the JSON property names.
    /// </summary>
    public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        properties = new
        {
            surfaceId = new
            {
                description = "Preferred raw string Fire Flow zone name. A string, including blank, shadows id; missing/null/nonstring falls through to id. Required nonblank only for creation after attachment fails. Native lookup/create/save keeps this name untrimmed.",
            },
            semanticKey = new
            {
                description = "Raw string alias used only when fireFlowId is not a string. Ignored alias content stays opaque; wrong kinds become absent.",
            },
            fireFlowId = new
            {
                description = "Optional raw string from current visible surfaces. Missing/null/nonstring becomes absent; native resolver owns attachment and selector precedence.",
            },
            id = new
            {
                description = "Optional raw string attachment key. Missing/null/nonstring falls back to the selected fireFlowId/id; blank string shadows that generated key for attachment. The selected ID can still permit creation after attachment fails.",
            },
            createIfMissing = new
            {
                description = "Used only after attachment fails. Actual JSON Boolean only; missing/null/wrong kind defaults false. Native zone lookup occurs before optional in-memory creation, and saved close retains native persistence/tree behavior.",
            },
            surfaceKind = new
            {
                description = "Ignored. This capability always uses the existing fireFlowSystemSafety surface kind.",
            },
        },
        anyOf = new object[]
        {
            new
            {
                // Each anyOf branch requires one selector as a nonblank string. The id branch
                // counts only when fireFlowId is absent or not a string, because of its not
                // clause; the @ prefix lets C# emit "not" as a member name. This matches
                // ReadFireFlowId, where a string fireFlowId shadows id.
                required = new[] { "surfaceId" },
                properties = new { surfaceId = new { type = "string", pattern = NonBlankPattern } },
            },
            new
            {
                required = new[] { "semanticKey" },
                properties = new { semanticKey = new { type = "string", pattern = NonBlankPattern } },
            },
            new
            {
                required = new[] { "fireFlowId" },
                properties = new { fireFlowId = new { type = "string", pattern = NonBlankPattern } },
            },
            new
            {
                required = new[] { "id" },
                properties = new
                {
                    id = new { type = "string", pattern = NonBlankPattern },
                },
                @not = new
                {
                    required = new[] { "fireFlowId" },
                    properties = new { fireFlowId = new { type = "string" } },
                },
            },
        },
        description = "Attach to an existing System Safety dialog first; otherwise selected fireFlowId/id must be nonblank to open or optionally create one. Successful attachment bypasses creation inputs. Support/cancellation and UI-dispatched attachment precede the required-name check. Exact-case raw string readers ignore nonstrings/nonobject roots, extra members are ignored, and last exact duplicates win. Native surface resolution, zone lookup, modal dispatcher/ownership and cancellation remain authoritative. No demands/options preloads or model run occurs during Open.",
    });

    /// <summary>
    /// The ?? chain falls through only on null, so the result is never null. A string returned for
    /// fireFlowId, even a blank one, stops id from being read: {"fireFlowId":"","id":"Z1"} yields
    /// "" when the reader returns blanks as given.
    /// </summary>
    public static string ReadFireFlowId(JsonElement arguments)
        => FireFlowOptionsInteractionArguments.OptionalString(arguments, "fireFlowId") ?? FireFlowOptionsInteractionArguments.OptionalString(arguments, "id") ?? string.Empty;

    /// <summary>
    /// semanticKey takes precedence; without it the fireFlowId/id result is used, so this also
    /// never returns null.
    /// </summary>
    public static string ReadSemanticKey(JsonElement arguments)
        => FireFlowOptionsInteractionArguments.OptionalString(arguments, "semanticKey") ?? ReadFireFlowId(arguments);

    /// <summary>
    /// Defaults to false, so a dialog is created only when the caller asks for it.
    /// </summary>
    public static bool ReadCreateIfMissing(JsonElement arguments)
        => FireFlowOptionsInteractionArguments.OptionalBooleanOrDefault(arguments, "createIfMissing", false);

    /// <summary>
    /// Defaults to true, the opposite of createIfMissing; only the close command's schema documents
    /// this argument.
    /// </summary>
    public static bool ReadSaveChanges(JsonElement arguments)
        => FireFlowOptionsInteractionArguments.OptionalBooleanOrDefault(arguments, "saveChanges", true);

    /// <summary>
    /// Builds, but does not throw, the error for an open request with no usable name, and points it
    /// at the selector the caller most likely meant.
    /// </summary>
    public static ArgumentValidationError DescribeMissingId(JsonElement arguments)
    {
        bool anObject = arguments.ValueKind == JsonValueKind.Object;
        // A string fireFlowId is blamed first because it shadows id. Otherwise an id of any kind
        // is blamed, and with neither present the path still names fireFlowId. For example,
        // {"id":5} selects id and {"fireFlowId":"  "} selects fireFlowId.
        string parent = anObject && arguments.TryGetProperty("fireFlowId", out var stringFire) && stringFire.ValueKind == JsonValueKind.String
            ? "fireFlowId"
            : anObject && arguments.TryGetProperty("id", out _)
                ? "id"
                : "fireFlowId";
        // Presence is checked again for the chosen name, because the fallback case names
        // fireFlowId even when that property does not exist.
        bool present = anObject && arguments.TryGetProperty(parent, out _);
        var actual = present ? arguments.GetProperty(parent) : default;
        // A nonobject root gives wrongType at path "arguments", with the root kind (for example
        // "Array") as Actual. A missing or null value gives missing, a nonstring gives wrongType
        // and a blank string gives empty. So {"id":5} yields wrongType with Actual 5, and
        // {"fireFlowId":"  "} yields empty.
        return new ArgumentValidationError
        {
            Code = !anObject ? "wrongType" : !present || actual.ValueKind == JsonValueKind.Null ? "missing" : actual.ValueKind != JsonValueKind.String ? "wrongType" : "empty",
            Path = anObject ? $"arguments.{parent}" : "arguments",
            Expected = anObject ? "a nonblank string Fire Flow zone name" : "a JSON object with surfaceId, semanticKey, fireFlowId, or id",
            Actual = present ? actual.GetRawText() : anObject ? "missing" : arguments.ValueKind.ToString(),
            Message = "fireFlowId is required to open a new Fire Flow System Safety dialog.",
            Hint = "Supply an object with a nonblank fireFlowId or id, or discover an existing surface and supply surfaceId/semanticKey. A blank string fireFlowId shadows id; native creation preserves the raw name. Attachment is attempted before this rejection.",
        };
    }

    /// <summary>
    /// Returned for any attempt to set an element. Serializing elementId gives a quoted, escaped
    /// JSON literal, or null for a null id.
    /// </summary>
    public static ArgumentValidationError DescribeReadOnly(string elementId)
        => new()
        {
            Code = "readOnly",
            Path = "elementId",
            Expected = "a command invocation; System Safety exposes no settable semantic elements",
            Actual = JsonSerializer.Serialize(elementId),
            Message = "Fire Flow System Safety dialog does not expose settable semantic elements yet.",
            Hint = "Read the current System Safety session and invoke an available command. Use fireFlow.options.open to edit Options; System Safety values are read-only.",
        };

    /// <summary>
    /// The eight command names that DescribeCommand accepts; the comparison is ordinal, so case
    /// must match exactly.
    /// </summary>
    private static readonly string[] Commands = { "run", "clear", "load", "allocateDemand", "rating", "map", "options", "close" };

    /// <summary>
    /// Returns null for an unknown name so callers can tell it apart from a known command; a known
    /// name always produces a one-item list.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(string command)
    {
        if (!Commands.Contains(command, System.StringComparer.Ordinal))
        {
            return null;
        }

        JsonElement argumentSchema;
        // Only close consumes arguments, so it alone gets a saveChanges property; the other
        // commands get a description-only schema.
        if (command == "close")
        {
            argumentSchema = JsonSerializer.SerializeToElement(new
            {
                properties = new
                {
                    saveChanges = new
                    {
                        description = "Actual JSON Boolean only; missing/null/wrong kind defaults true. Last exact duplicate wins. Extra fields and nonobject roots are ignored.",
                    },
                },
                description = "Execution authorization/start precedes argument consumption. True calls native SaveData and logging before close; save failure leaves the dialog open. False closes without saving. Existing close wait, modal ownership and registration cleanup remain unchanged.",
            });
        }
        else
        {
            // The discard arm only ever receives "options": the check above limits names to the
            // eight listed, and close takes the other branch.
            string behavior = command switch
            {
                "run" => "Invokes native RunSemanticAsync and awaits terminal completed/cancelled/failed progress; the result's suggestedPollAfterSeconds is zero. Native loaded-zone, progress initialization and busy checks precede ownership capture/show/start; in-flight state exposes progress, and reference-matched cleanup remains native-owned.",
                "clear" => "Invokes native Clear on the current zone's demand records and refreshes the grid; no argument-provided ID filtering.",
                "load" => "Invokes native Load using the current zone's target/options, layer/field/model checks and existing selection rules.",
                "allocateDemand" => "Opens the native demand allocation dialog using current demand-management/zone state; its modal editing and loading remain native-owned.",
                "rating" => "Invokes the existing native rating dialog/handler using current zone data.",
                "map" => "Invokes the native hydrant map dialog using current zone data. Current native btnMap.Enabled controls availability; no bridge availability prediction.",
                _ => "Awaits the native Options modal dialog through its close, then updates native map-button availability. It does not return an editable child session immediately. For an editable MCP Options session, call fireFlow.options.open with parentInteractionId equal to this System Safety session's InteractionId. Native initialization, modal editing and lifetime remain unchanged.",
            };
            argumentSchema = JsonSerializer.SerializeToElement(new
            {
                description = $"Arguments are ignored for {command}. {behavior} Existing lookup/UI dispatch/cancellation and execution authorization/start precede invocation. Native faults and workflow outcomes retain their original mapping.",
            });
        }

        // Every command shares the CommandId "invoke", uses its name as DisplayName, and requires
        // confirmation before it runs.
        return new[]
        {
            new HostInteractionCommand
            {
                CommandId = "invoke",
                DisplayName = command,
                RequiresConfirmation = true,
                ArgumentSchema = argumentSchema,
            },
        };
    }
}
