/*
 * Holds the fixed dashboard, setter and command ID lists for Dashboard interaction payloads, and
 * turns them into JSON Schema elements and ArgumentValidationError records. ReadDashboardId and
 * ReadDestinationFolder extract a raw string without throwing, and IsSupportedDashboardId checks
 * it ordinally. The Describe*Failure methods classify a rejected payload as missing, wrongType,
 * empty or invalidValue through DescribeStringFailure. GetValueSchema gives per-setter value
 * schemas, and DescribeCommand wraps a supported command as one "invoke" entry.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>Validates real Dashboard operation payloads outside physical commands.</summary>
public static class DashboardInteractionArguments
{
    /// <summary>
    /// Static initializers run in textual order, so this array must stay above OpenSchema, which
    /// copies it into its enum; moved below, the enum would serialize as null. The same list also
    /// backs IsSupportedDashboardId and the expected text in DescribeOpenFailure.
    /// </summary>
    private static readonly string[] DashboardIds =
    {
        "sewer-cctv-drilldown",
        "water-valve-criticality",
        "sewer-system-performance",
    };

    /// <summary>
    /// Only DescribeUnknownElement reads this list; GetValueSchema switches on the same nine names,
    /// so an ID added here without a matching case there gets a null value schema.
    /// </summary>
    private static readonly string[] Setters =
    {
        "cctvPipeScore",
        "cctvDefectScore",
        "valveSortField",
        "valvePounds",
        "valveOnlySelected",
        "sewerConduitMetric",
        "sewerPipeSize",
        "sewerPump",
        "sewerJunctionStatus",
    };

    /// <summary>
    /// DescribeCommand matches these ordinally; only exportPackage gets a schema with a required
    /// member, and the rest share IgnoredArguments.
    /// </summary>
    private static readonly string[] Commands = { "refresh", "captureScreenshot", "exportPackage", "close" };

    public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        required = new[] { "dashboardId" },
        properties = new { dashboardId = new { type = "string", @enum = DashboardIds } },
        description = "Exact-case dashboardId and raw, case-sensitive supported ID; no trimming or primitive conversion. Other members are ignored. Last exact duplicate dashboardId is the existing JSON lookup winner. This check precedes UI dispatch/cancellation/readiness. Native viewer attachment, load/operation polling and callbacks remain authoritative.",
    });

    /// <summary>
    /// JSON Schema patterns are unanchored, so this negated character class matches whenever at
    /// least one character lies outside the listed whitespace set; an empty or all-whitespace
    /// string fails, which is how the schema expresses nonblank.
    /// </summary>
    private static readonly JsonElement ExportSchema = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        required = new[] { "destinationFolder" },
        properties = new
            {
                destinationFolder = new
                {
                    type = "string",
                    pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]",
                },
            },
        description = "Exact-case nonblank raw string destinationFolder. Other members are ignored; last exact duplicate wins. Viewer/bridge state and authorized execution start precede this check. Native export owns path resolution, directory/file operations and output content; no new absolute-path or existence policy.",
    });

    /// <summary>
    /// Has a description and no constraints, so any arguments value validates against it.
    /// </summary>
    private static readonly JsonElement IgnoredArguments = JsonSerializer.SerializeToElement(new
    { description = "Arguments are ignored. Refresh dispatches its fixed operation; screenshot captures the native viewer; close closes it. Viewer/bridge readiness, current callbacks, cancellation and operation polling retain their existing behavior." });

    /// <summary>
    /// Yields an empty string when arguments is not an object or dashboardId is absent or not a
    /// JSON string; the empty string is not in DashboardIds, so IsSupportedDashboardId then rejects
    /// it.
    /// </summary>
    public static string ReadDashboardId(JsonElement arguments) => ReadString(arguments, "dashboardId") ?? string.Empty;
    /// <summary>
    /// Ordinal comparison: "Sewer-CCTV-Drilldown", or an ID with surrounding spaces, is rejected.
    /// </summary>
    public static bool IsSupportedDashboardId(string id) => DashboardIds.Contains(id, StringComparer.Ordinal);
    /// <summary>
    /// Returns null under the same conditions as ReadDashboardId but passes a blank string through
    /// unchanged.
    /// </summary>
    public static string? ReadDestinationFolder(JsonElement arguments) => ReadString(arguments, "destinationFolder");

    /// <summary>
    /// With invalidValue set, a nonblank string that is not a supported ID reports invalidValue
    /// rather than empty; the expected text lists every ID joined by ", ".
    /// </summary>
    public static ArgumentValidationError? DescribeOpenFailure(JsonElement arguments, string message) =>
        DescribeStringFailure(arguments, "dashboardId", string.Join(", ", DashboardIds), message,
            "Supply the exact dashboardId and one documented raw ID. Refresh current Dashboard state after opening; this selector is case-sensitive.",
            invalidValue: true);

    public static ArgumentValidationError? DescribeExportFailure(JsonElement arguments, string message) =>
        DescribeStringFailure(arguments, "destinationFolder", "nonblank raw destinationFolder string", message,
            "Supply destinationFolder after obtaining the required confirmation/authorization. Native export retains path and file checks.");

    /// <summary>
    /// Serializing elementId produces JSON string text, so Actual shows it quoted and escaped;
    /// Expected lists the command IDs when command is true and the setter IDs otherwise.
    /// </summary>
    public static ArgumentValidationError DescribeUnknownElement(string elementId, bool command, string message) => new()
    {
        Code = "unknown",
        Path = "elementId",
        Expected = string.Join(", ", command ? Commands : Setters),
        Actual = JsonSerializer.Serialize(elementId),
        Message = message,
        Hint = "Read the current session elements and use an exact supported element ID.",
    };

    /// <summary>
    /// Returns null for any ID outside the nine setter cases, including command IDs. Otherwise the
    /// description is the shared raw-forwarding prefix plus the per-element text. Constraints are
    /// added for six elements; valveSortField, valveOnlySelected and sewerConduitMetric get only a
    /// description and accept any JSON value.
    /// </summary>
    public static JsonElement? GetValueSchema(string elementId)
    {
        var description = elementId switch
        {
            "cctvPipeScore" or "cctvDefectScore" => "Prefer a JSON number from 1 through 5. Existing JavaScript compares <1/>5 using coercion and forwards the original value; fractions pass and no integer/type enforcement is added. Either setter toggles a strictly equal current value off and synchronizes both pipe/defect score selections. Callback availability and downstream comparisons remain native-owned.",
            "valveSortField" => "Prefer a string customerCount or customerType:<current customer type>. Unknown strings retain the model's existing customer-count fallback. Raw values are stored without validation and nonstrings can fail in downstream string operations; no fixed customer-type list is imposed.",
            "valvePounds" => "String array. Empty clears selection; native callbacks trim members, remove blanks and deduplicate case-sensitively. Unknown IDs are not rejected. Use current state for suggested pounds; native callbacks retain selection/map effects.",
            "valveOnlySelected" => "Prefer a JSON Boolean. Existing JavaScript stores the raw value and uses its truthiness; no Boolean-only transport check or coercion is introduced.",
            "sewerConduitMetric" => "Prefer minRemainingCapacity or maxFlow. Exactly minRemainingCapacity selects capacity data; every other raw value takes the existing max-flow branch while preserving the raw metric. Callback/data availability remains authoritative; no closed enum is introduced.",
            "sewerPipeSize" => "JSON number selected from current dashboard conduit pipeSizeDistribution. Native strict equality and callback availability decide whether it exists; no fixed range or membership registry is imposed.",
            "sewerPump" => "String, including a blank string as the existing no-op. Native callbacks trim text and retain their map effects; no membership check or fixed pump list is added.",
            "sewerJunctionStatus" => "String equal to a current dashboard junctionStatus key. Native strict lookup and callback availability remain authoritative; use current state, not a fixed enum.",
            _ => null,
        };
        if (description is null) return null;

        // A dictionary lets keys be added per element after construction, and it serializes as a
        // plain JSON object with these exact key names.
        var schema = new Dictionary<string, object?>
        {
            ["description"] = "Value is forwarded as raw JSON under a fixed command property, without value-wrapper unwrapping. " + description,
        };
        // Under if/then only numeric values are held to 1 through 5: 3.5 passes and 0 or 6 fail,
        // while a string such as "0" skips the range check because the if branch does not match.
        if (elementId is "cctvPipeScore" or "cctvDefectScore")
        {
            schema["if"] = new { type = "number" };
            schema["then"] = new { minimum = 1, maximum = 5 };
        }
        if (elementId == "valvePounds")
        {
            schema["type"] = "array";
            schema["items"] = new { type = "string" };
        }
        if (elementId == "sewerPipeSize") schema["type"] = "number";
        if (elementId is "sewerPump" or "sewerJunctionStatus") schema["type"] = "string";
        return JsonSerializer.SerializeToElement(schema);
    }

    /// <summary>
    /// Returns null for an ID not in Commands. A supported ID becomes one entry whose CommandId is
    /// always "invoke", with DisplayName carrying the actual command.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(string commandId, bool requiresConfirmation) =>
        !Commands.Contains(commandId, StringComparer.Ordinal)
            ? null
            : new[]
            {
                new HostInteractionCommand
                {
                    CommandId = "invoke",
                    DisplayName = commandId,
                    RequiresConfirmation = requiresConfirmation,
                    ArgumentSchema = commandId == "exportPackage" ? ExportSchema : IgnoredArguments,
                },
            };

    /// <summary>
    /// The object check comes first because JsonElement.TryGetProperty throws on non-object
    /// elements. A member that is present but not a string, such as a number or JSON null, yields
    /// null just like an absent one.
    /// </summary>
    private static string? ReadString(JsonElement arguments, string name) =>
        arguments.ValueKind == JsonValueKind.Object
            && arguments.TryGetProperty(name, out var value)
            && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;

    private static ArgumentValidationError? DescribeStringFailure(
        JsonElement arguments, string name, string expected, string message, string hint, bool invalidValue = false)
    {
        // A non-object payload is reported against the whole arguments path with its JSON type
        // name, before any member lookup that would throw.
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return new ArgumentValidationError
            {
                Code = "wrongType",
                Path = "arguments",
                Expected = "JSON object containing exact-case " + name,
                Actual = ArgumentReader.TypeName(arguments),
                Message = message,
                Hint = hint,
            };
        }
        // Codes are decided in order: absent or JSON null is missing, any other non-string is
        // wrongType, and a whitespace-only string is empty. A nonblank string is invalidValue only
        // when requested, otherwise empty. Actual is the member's raw JSON text (42 stays 42, a
        // string keeps its quotes), or the word missing when the member is absent.
        var exists = arguments.TryGetProperty(name, out var value);
        return new()
        {
            Code = !exists || value.ValueKind == JsonValueKind.Null
                ? "missing"
                : value.ValueKind != JsonValueKind.String
                    ? "wrongType"
                    : string.IsNullOrWhiteSpace(value.GetString())
                        ? "empty"
                        : invalidValue ? "invalidValue" : "empty",
            Path = ArgumentReader.PropertyPath("arguments", name),
            Expected = expected,
            Actual = exists ? value.GetRawText() : "missing",
            Message = message,
            Hint = hint,
        };
    }
}
