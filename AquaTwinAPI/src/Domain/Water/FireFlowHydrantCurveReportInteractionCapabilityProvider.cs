/*
 * Publishes one host-interaction capability for attaching to a visible Hydrant Curve Report,
 * together with stateless helpers that read junction, key and export-path arguments, convert
 * element values for JSON readback, and build the JSON schemas and validation errors for Capacity
 * Curve and report sessions. The provider uses the helper's ReportOpenSchema as its argument
 * schema, so both types describe the same attach contract. All lists and schemas in the helper are
 * static read-only values built once when the type is first used. Because each describe method
 * returns null for names outside its fixed lists, callers can tell known names from unknown ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.Water
{
    /// <summary>
    /// Serves the same descriptor through two views. The runtime view carries live availability,
    /// while the definition view always reports it as available.
    /// </summary>
    public sealed class FireFlowHydrantCurveReportInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
    {
        public const string CapabilityId = "model.fireFlow.capacityCurve.hydrantCurveReport.session";
        /// <summary>
        /// Stays null when the parameterless constructor is used, and GetCapabilities then treats
        /// the capability as available.
        /// </summary>
        private readonly System.Func<CapabilityAvailability>? _availabilityResolver;

        public FireFlowHydrantCurveReportInteractionCapabilityProvider() {}
        public FireFlowHydrantCurveReportInteractionCapabilityProvider(System.Func<CapabilityAvailability> availabilityResolver)
        {
            // A resolver supplied through this constructor must be non-null, so only the
            // parameterless constructor can leave availability unresolved.
            _availabilityResolver = availabilityResolver ?? throw new System.ArgumentNullException(nameof(availabilityResolver));
        }

        /// <summary>
        /// The resolver runs on every call, and each call builds a new one-element array.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilities() => CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());
        /// <summary>
        /// Ignores the resolver so that static definition listings never depend on the current host
        /// state.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => CreateCapabilities(CapabilityAvailability.Available());

        /// <summary>
        /// Builds exactly one CapabilityInfo. Only its Availability varies between the two public
        /// entry points.
        /// </summary>
        private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability) => new CapabilityInfo[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = CapabilityId,
                DisplayName = "Hydrant Curve Report session",
                Description = "Attach to the visible native Hydrant Curve Report opened from Fire Flow Capacity Curve, read semantic report state, export the current report to PDF, and close the modal report.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "water", "fireFlow", "ui", "report" },
                ObjectType = "hydrantCurveReport",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                InteractionKind = "semanticUi",
                Risk = CapabilityRisk.HostView,
                RequiresApproval = true,
                Availability = availability,
                ArgumentSchema = FireFlowCapacityCurveInteractionArguments.ReportOpenSchema,
                Examples =
                {
                    new CapabilityExample { Label = "Attach to visible Hydrant Curve Report by junction", ArgumentsJson = "{\"surfaceKind\":\"hydrantCurveReport\",\"semanticKey\":\"J-100\"}" },
                    new CapabilityExample { Label = "Attach to visible Hydrant Curve Report by surface", ArgumentsJson = "{\"surfaceKind\":\"hydrantCurveReport\",\"surfaceId\":\"hydrantCurveReport:...\"}" },
                },
            },
        };
    }
    /// <summary>
    /// Argument readers, value converters and schema or error builders shared by the Capacity Curve
    /// session and its child report session.
    /// </summary>
    public static class FireFlowCapacityCurveInteractionArguments
    {
        /// <summary>
        /// This is a single-character regex class that excludes the listed whitespace characters.
        /// JSON Schema patterns are unanchored, so a string matches if it contains at least one
        /// character outside that set. For example, "J-1" matches, while "  " and "" do not.
        /// </summary>
        private const string NonBlankStringPattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]";

        /// <summary>
        /// Tries the keys junctionId, then targetJunction, then junctionID, and takes the first
        /// non-null result. If none of them yields a value, it returns string.Empty, so the result
        /// is never null.
        /// </summary>
        public static string ReadJunctionId(JsonElement arguments) => FireFlowOptionsInteractionArguments.OptionalString(arguments, "junctionId") ?? FireFlowOptionsInteractionArguments.OptionalString(arguments, "targetJunction") ?? FireFlowOptionsInteractionArguments.OptionalString(arguments, "junctionID") ?? string.Empty;
        /// <summary>
        /// The fallback chain ends in ReadJunctionId, which returns string.Empty rather than null.
        /// As a result, this method returns null only if nothing in the chain does, and with the
        /// current code it never does.
        /// </summary>
        public static string? ReadSemanticKey(JsonElement arguments) => FireFlowOptionsInteractionArguments.OptionalString(arguments, "semanticKey") ?? ReadJunctionId(arguments);

        public static string ReadExportPath(JsonElement arguments) => WaterGraphArgumentReader.ReadExportPath(arguments);

        /// <summary>
        /// JSON has no numeric form for NaN or infinities. Finite values are boxed as numbers, and
        /// nonfinite ones become invariant text such as "NaN" or "-Infinity".
        /// </summary>
        public static object FlowIncrementStateValue(float value) => float.IsFinite(value)
            ? (object)value
            : value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// A number that fits Int32 becomes an int, so 3 becomes 3. Otherwise it becomes a double,
        /// so 2.5 stays 2.5 and 3000000000 becomes a double. Objects, arrays and numbers that
        /// TryGetDouble rejects fall through to ToString, which yields the raw JSON text.
        /// </summary>
        public static object? ToSemanticValue(JsonElement value) => value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number when value.TryGetInt32(out var integerValue) => integerValue,
            JsonValueKind.Number when value.TryGetDouble(out var number) => number,
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            _ => value.ToString(),
        };

        /// <summary>
        /// These are the settable Capacity Curve element IDs. DescribeUnknown also joins them into
        /// its Expected text.
        /// </summary>
        private static readonly string[] CapacityValues = { "junctionId", "intervalMode", "intervalCount", "flowIncrement" };
        /// <summary>
        /// These are the command names accepted by DescribeCapacityCommand, and this order is the
        /// order listed in error hints.
        /// </summary>
        private static readonly string[] CapacityCommands = { "run", "exportImage", "openHydrantCurveReport", "exportHydrantCurveReport", "close" };
        /// <summary>
        /// The report session exposes commands only and has no settable elements, so it has no
        /// matching values list.
        /// </summary>
        private static readonly string[] ReportCommands = { "exportPdf", "close" };

        /// <summary>
        /// Returns a semantics object that joins a prefix common to every value with a detail for
        /// the one element. It returns null for names outside CapacityValues.
        /// </summary>
        public static JsonElement? DescribeCapacityValue(string elementId)
        {
            // The comparison is ordinal, so case matters: "JunctionId" is unknown and yields null.
            if (!CapacityValues.Contains(elementId, System.StringComparer.Ordinal)) return null;
            // Only the four names in CapacityValues can reach this switch, so the discard arm
            // describes flowIncrement alone.
            var detail = elementId switch
            {
                "junctionId" => "Raw text is assigned without trimming or new membership checks. Native run/report lookup uses current model data and remains authoritative.",
                "intervalMode" => "Only flowIncrement ignoring case, without trimming, selects increment mode. Every other text (including blank, arbitrary strings or JSON text) selects numberOfIntervals. Existing native control callbacks are preserved.",
                "intervalCount" => "Native current-culture Double.TryParse then Convert.ToInt32 rounding checks representability before text assignment; malformed/empty text defaults zero and remains accepted, while unrepresentable/nonfinite parsed numbers retain OverflowException with an input diagnostic. Native state/save uses the same conversion. Native SaveData checks count >=1 only when interval mode is active; dropdown suggestions are not a transport limit. If native UI already contains an overflowing value, correct it in that native dialog because state-read guards precede MCP setters.",
                _ => "Assigned as text. Native state/save uses invariant NumberStyles.Any Single parsing with malformed/empty fallback zero. Session readback returns finite values as JSON numbers and nonfinite values as invariant named text (NaN, Infinity, -Infinity), preserving native acceptance. Native SaveData checks positive Double-parsed increment only when increment mode is active; no new finite-number/range policy.",
            };
            // The shared conversion text comes first, and the element-specific detail is appended
            // after it.
            return System.Text.Json.JsonSerializer.SerializeToElement(new { semantics = "Any JSON uses existing numeric-aware conversion then native Convert.ToString; converted null becomes empty at the adapter. Objects/arrays become JSON text, without value-wrapper unwrapping. " + detail });
        }

        /// <summary>
        /// Picks one of two schema shapes. The two export commands take path and filePath
        /// arguments. Every other known command gets a schema that states its arguments are
        /// ignored.
        /// </summary>
        public static IReadOnlyList<HostInteractionCommand>? DescribeCapacityCommand(string command, bool requiresConfirmation)
        {
            // An unknown or differently cased command returns null before any schema is built.
            if (!CapacityCommands.Contains(command, System.StringComparer.Ordinal)) return null;
            // Both export commands share ExportSchema and differ only in the behavior text added
            // to it. The inner switch covers run and openHydrantCurveReport, and its discard arm
            // covers close.
            var schema = command is "exportImage" or "exportHydrantCurveReport"
                ? ExportSchema(command == "exportImage"
                    ? "Native chart-size readiness precedes path normalization/directory creation and PNG drawing. Authorization/start precedes export."
                    : "Dispatcher/background-caller checks and authorization/start precede native current-junction/curve/model/zone readiness and child report creation. The callback owns/registers the report, attempts PDF export and publishes the child session before modal display. Failed export returns the still-open child/reportInteractionId for recovery; native modal close cleanup remains unchanged.")
                : System.Text.Json.JsonSerializer.SerializeToElement(new { semantics = "Arguments are ignored for " + command + ". " + command switch
                {
                    "run" => "After authorization/start, native SaveData validates current controls before the awaited model run. Success refreshes/logs the chart; failed native validation/run keeps the existing NotReady outcome. No new async or cancellation policy.",
                    "openHydrantCurveReport" => "View-mode native report launch checks dispatcher/background-caller context, then current junction/curve/model/zone readiness. It owns/registers and publishes a child report session before ShowDialog, and unregisters after modal close. No execute confirmation is added.",
                    _ => "View-mode UI-dispatched close removes form registration and last export state; it adds no execute confirmation.",
                } });
            // The caller decides requiresConfirmation, which passes through unchanged.
            return Command(command, requiresConfirmation, schema);
        }

        /// <summary>
        /// Covers the two report commands: exportPdf reuses ExportSchema, and close gets a schema
        /// that ignores its arguments.
        /// </summary>
        public static IReadOnlyList<HostInteractionCommand>? DescribeReportCommand(string command, bool requiresConfirmation)
        {
            // Names outside ReportCommands return null, using the same ordinal match as the
            // capacity lists.
            if (!ReportCommands.Contains(command, System.StringComparer.Ordinal)) return null;
            var schema = command == "exportPdf" ? ExportSchema("Existing applicable authorization/start precedes PDF export. Native path normalization and directory creation precede document-source readiness and writing; file/document faults retain existing outcomes. The adapter's legacy export alias remains accepted without advertising another session element.") : System.Text.Json.JsonSerializer.SerializeToElement(new { semantics = "Arguments ignored. View-mode UI-dispatched close removes report registration and last export state; existing modal ownership and applicable execution guard remain unchanged." });
            // Each known report command produces a single invoke entry, just as capacity commands
            // do.
            return Command(command, requiresConfirmation, schema);
        }

        /// <summary>
        /// Has no type or anyOf constraint, so a root of any JSON shape passes this schema. The
        /// dictionary keys are written out verbatim, which keeps the three junction aliases
        /// distinct by case.
        /// </summary>
        public static JsonElement CapacityOpenSchema { get; } = System.Text.Json.JsonSerializer.SerializeToElement(new
        {
            properties = new Dictionary<string, object?>
            {
                ["junctionId"] = new { semantics = "Preferred raw junction ID string. Missing/null/nonstring falls through to targetJunction then junctionID; a string including blank shadows later aliases. No primitive asset-ID conversion or trimming." },
                ["targetJunction"] = new { semantics = "Raw string alias used only when junctionId is not a string. Blank shadows junctionID; ignored values remain opaque." },
                ["junctionID"] = new { semantics = "Last raw string alias, used only when neither earlier alias is a string. Otherwise ignored; missing/nonstring defaults empty." },
                ["surfaceId"] = new { semantics = "Optional raw string from current visible surfaces; wrong kinds become absent. Native surface resolution owns attachment and selector precedence." },
                ["semanticKey"] = new { semantics = "Optional raw string for attachment; missing/null/nonstring falls back to selected junction ID. A blank string shadows the generated key." },
                ["surfaceKind"] = new { semantics = "Ignored; this capability always uses the native fireFlowCapacityCurve surface kind." },
            },
            semantics = "All fields are optional; every root shape is accepted by the readers. UI dispatch/cancellation precedes attachment, which bypasses native creation when successful. After attachment misses, native Init uses the selected raw ID; empty ID retains active-junction/current-option defaults. Exact-case last duplicates win and extra fields are ignored. No interval preloads. Native model/junction readiness, option defaults, form registration/ownership and lifetime are unchanged.",
        });

        /// <summary>
        /// The command flag chooses which list goes into Expected. Command errors list report or
        /// capacity commands. Value errors list capacity values, or state that the report has no
        /// settable elements. Actual holds the element ID serialized as a JSON string literal,
        /// quotes included.
        /// </summary>
        public static AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError DescribeUnknown(string elementId, bool command, bool report, string message) => new()
        {
            Code = "unknown",
            Path = "elementId",
            Actual = System.Text.Json.JsonSerializer.Serialize(elementId),
            Message = message,
            Expected = command
                ? string.Join(", ", report ? ReportCommands : CapacityCommands)
                : report ? "no settable report elements" : string.Join(", ", CapacityValues),
            Hint = "Read the current " + (report ? "Hydrant Curve Report" : "Capacity Curve") + " session and use an exact available elementId; native state and SupportedCommands remain authoritative.",
        };

        /// <summary>
        /// Used when a value is set on a report session. The error message points the caller to
        /// exportPdf, close or the parent session instead.
        /// </summary>
        public static AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError DescribeReportReadOnly(string elementId) => new()
        {
            Code = "readOnly",
            Path = "elementId",
            Actual = System.Text.Json.JsonSerializer.Serialize(elementId),
            Expected = "a report command invocation; there are no settable report elements",
            Message = "Hydrant Curve Report has no settable semantic elements.",
            Hint = "Read the current report session, then invoke exportPdf or close. Change Capacity Curve inputs on the parent session.",
        };

        /// <summary>
        /// Picks one property to blame for a failed attach, then maps what the arguments contain to
        /// an error code.
        /// </summary>
        public static AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError DescribeReportAttachFailure(JsonElement arguments)
        {
            // Every property lookup below is guarded by this flag, because TryGetProperty and
            // GetProperty throw when the root is not an object.
            var objectRoot = arguments.ValueKind == JsonValueKind.Object;
            // The order is: a nonblank surfaceId, then a nonblank semanticKey, then a surfaceId
            // that is merely present, and semanticKey otherwise. For example, {"surfaceId":"  "}
            // blames surfaceId, while {} blames semanticKey.
            var propertyName = !string.IsNullOrWhiteSpace(FireFlowOptionsInteractionArguments.OptionalString(arguments, "surfaceId")) ? "surfaceId"
                : !string.IsNullOrWhiteSpace(FireFlowOptionsInteractionArguments.OptionalString(arguments, "semanticKey")) ? "semanticKey"
                : objectRoot && arguments.TryGetProperty("surfaceId", out _) ? "surfaceId" : "semanticKey";
            // A non-object root is never treated as present, so no later step reads a property
            // from an array or primitive.
            var present = objectRoot && arguments.TryGetProperty(propertyName, out _);
            // When the property is absent, value keeps its default, and the short-circuit in Code
            // keeps it from being inspected.
            var value = present ? arguments.GetProperty(propertyName) : default;
            // Codes are wrongType for a non-object root, missing for an absent or null property,
            // wrongType for a nonstring, empty for a blank string, and invalidValue for a nonblank
            // string that matched no report. For example, {"semanticKey":"J-100"} gives
            // invalidValue with Actual "\"J-100\"", and an array root gives wrongType with Actual
            // "Array".
            return new()
            {
                Code = !objectRoot ? "wrongType" : !present || value.ValueKind == JsonValueKind.Null ? "missing" : value.ValueKind != JsonValueKind.String ? "wrongType" : string.IsNullOrWhiteSpace(value.GetString()) ? "empty" : "invalidValue",
                Path = objectRoot ? "arguments." + propertyName : "arguments",
                Expected = objectRoot ? "a nonblank string referencing a visible Hydrant Curve Report" : "a JSON object with nonblank surfaceId or semanticKey",
                Actual = present ? value.GetRawText() : objectRoot ? "missing" : arguments.ValueKind.ToString(),
                Message = "surfaceId or semanticKey must reference a visible Hydrant Curve Report.",
                Hint = "Supply an object with a current report surfaceId/semanticKey, or invoke openHydrantCurveReport on a Capacity Curve session and use its returned child interaction. This route only attaches existing reports.",
            };
        }
        /// <summary>
        /// Unlike CapacityOpenSchema, this schema requires an object. Through anyOf, at least one
        /// of surfaceId or semanticKey must be a string that NonBlankStringPattern accepts. For
        /// example, {"surfaceId":"x","semanticKey":""} passes, while {"semanticKey":" "} fails both
        /// branches.
        /// </summary>
        public static JsonElement ReportOpenSchema { get; } = System.Text.Json.JsonSerializer.SerializeToElement(new
        {
            type = "object",
            properties = new
            {
                surfaceId = new { semantics = "Optional raw string referencing a current visible Hydrant Curve Report. Missing/null/nonstring becomes absent; native resolver owns precedence and resolution." },
                semanticKey = new { semantics = "Optional raw string report key, typically its junction ID; no generated key or ID alias. Wrong kinds become absent and ignored/shadowed values remain opaque." },
                surfaceKind = new { semantics = "Ignored; this route only attaches native hydrantCurveReport surfaces." },
            },
            anyOf = new object[]
            {
                new { required = new[] { "surfaceId" }, properties = new { surfaceId = new { type = "string", pattern = NonBlankStringPattern } } },
                new { required = new[] { "semanticKey" }, properties = new { semanticKey = new { type = "string", pattern = NonBlankStringPattern } } },
            },
            semantics = "Attach only, after UI dispatch/cancellation, to a visible report whose native report type is HydrantCurve. It does not launch/create reports. Invoke openHydrantCurveReport on a Capacity Curve session to obtain a child report, or discover an existing report surface. Exact-case raw optional strings, ignored extras and last exact duplicates retain native behavior. Native report readiness, registration and modal lifetime remain authoritative.",
        });

        /// <summary>
        /// Always wraps the command in a one-entry list whose CommandId is the fixed value "invoke"
        /// and whose DisplayName is the command's own name.
        /// </summary>
        private static IReadOnlyList<HostInteractionCommand> Command(string command, bool confirmation, JsonElement schema) => new[]
        {
            new HostInteractionCommand { CommandId = "invoke", DisplayName = command, RequiresConfirmation = confirmation, ArgumentSchema = schema },
        };

        /// <summary>
        /// Builds the shared path and filePath argument description. The command-specific behavior
        /// text is added after the common sentence.
        /// </summary>
        private static JsonElement ExportSchema(string behavior) => System.Text.Json.JsonSerializer.SerializeToElement(new
        {
            properties = new
            {
                path = new { semantics = "Preferred raw string path. Missing/null/nonstring falls through to filePath; blank string shadows the alias and uses a native temporary output path." },
                filePath = new { semantics = "Raw string alias used only when path is not a string. Ignored alias content is opaque; missing/nonstring defaults empty. Native path normalization/directory/file operations remain authoritative." },
            },
            semantics = "Every root shape is accepted by the optional readers. Exact-case lookup, last duplicate and ignored extra-field behavior is preserved. " + behavior,
        });
    }
}
