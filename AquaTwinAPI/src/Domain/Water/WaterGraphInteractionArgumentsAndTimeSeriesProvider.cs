/*
 * Reads and describes the JSON arguments that host-interaction callers pass to the water graph
 * dialogs. The two static argument classes each pull surface selectors, creation inputs and setter
 * values out of a raw JsonElement, handing the parsing and error building to
 * WaterGraphArgumentReader. They also publish JSON schemas for opening a dialog, for each settable
 * element and for each command, all serialized from anonymous objects. Unknown element ids get an
 * ArgumentValidationError that lists the supported ids. The provider class registers one Time
 * Series graph capability; its live availability comes from an optional resolver, while its
 * definitions always report Available.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text.Json;
using AquaTwinAPI;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using CyneTra.Core.Common;

namespace AquaTwinAPI.Domain.Water
{
    /// <summary>Adapter-local preservation of Multiple Graph's exact live/stable argument and control semantics.</summary>
    public static class WaterMultipleGraphInteractionArguments
    {
        /// <summary>
        /// Regex character class for one character outside the listed whitespace set. JSON Schema
        /// patterns are not anchored, so a string matches when it holds at least one such
        /// character, that is, when it is not entirely blank.
        /// </summary>
        private const string NonBlankPattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]";

        public static string ReadSurfaceId(JsonElement arguments) => WaterGraphArgumentReader.OptionalString(arguments, "surfaceId");

        /// <summary>
        /// An explicit semanticKey wins whenever it is a string, even a blank one, because only
        /// null falls through. Otherwise the key is generated from the trimmed asset type and the
        /// retained IDs; for example assetType " Tank " with assetIds ["T1","T2"] gives
        /// "Tank:T1,T2". A blank type or an empty ID list gives null, so there is no key to match.
        /// </summary>
        public static string ReadSemanticKey(JsonElement arguments)
        {
            var key = WaterGraphArgumentReader.OptionalString(arguments, "semanticKey");
            if (key is not null) return key;
            var type = WaterGraphArgumentReader.OptionalString(arguments, "assetType");
            var ids = WaterGraphArgumentReader.OptionalStringArray(arguments, "assetIds");
            return string.IsNullOrWhiteSpace(type) || ids.Count == 0 ? null : type.Trim() + ":" + string.Join(",", ids);
        }

        /// <summary>
        /// Creation requires assetType. It is read as a required string, and the two hint texts
        /// describe a bad value and a bad root. It is then parsed into WaterAssetType, with errors
        /// reported at arguments.assetType.
        /// </summary>
        public static WaterAssetType ReadOpenAssetType(JsonElement arguments) => WaterGraphArgumentReader.ParseWaterAssetType(
            WaterGraphArgumentReader.RequiredString(arguments, "assetType", "arguments", "Supply a native water asset type string. Creation parses it before current-selection/model loading.", "Supply an object with assetType for creation, or selectors from current attachable surfaces."), "assetType", "arguments.assetType");
        public static List<string> ReadOpenAssetIds(JsonElement arguments) => WaterGraphArgumentReader.OptionalStringArray(arguments, "assetIds");
        /// <summary>
        /// A missing or non-string parameter becomes an empty string rather than null, so later
        /// steps always receive a string.
        /// </summary>
        public static string ReadOpenParameter(JsonElement arguments) => WaterGraphArgumentReader.OptionalString(arguments, "parameter") ?? string.Empty;
        /// <summary>
        /// Only a literal JSON true counts; a string "true", a number, null or an absent member all
        /// give false. The object check comes first because TryGetProperty throws on non-object
        /// elements.
        /// </summary>
        public static bool ReadOpenAbsoluteValue(JsonElement arguments) => arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty("absoluteValue", out var value) && value.ValueKind == JsonValueKind.True;

        /// <summary>
        /// The setter form reads the element value itself instead of an arguments object, so
        /// failures are reported at the path "value".
        /// </summary>
        public static WaterAssetType ReadAssetTypeValue(JsonElement value) => WaterGraphArgumentReader.ParseWaterAssetType(
            WaterGraphArgumentReader.RequiredStringValue(value, "assetType", "Supply a native water asset type string. Changing type reloads native current selection and parameters."), "assetType", "value");
        public static string ReadParameterValue(JsonElement value) => WaterGraphArgumentReader.RequiredStringValue(value, "parameter", "Prefer an availableParameters string. Native Multiple Graph falls back to its first combo item for unavailable text and refreshes.");
        /// <summary>
        /// Strings are pulled from the value array, and the hint explains that membership matching
        /// and series limits happen after this read.
        /// </summary>
        public static List<string> ReadCheckedAssetIds(JsonElement value) => WaterGraphArgumentReader.StringArrayValue(value, "checkedAssetIds", "asset ID array",
            "Use current assetIds. Native membership is case-insensitive and ignores unknown IDs; series limits and warnings remain native.");
        public static string ReadExportPath(JsonElement arguments) => WaterGraphArgumentReader.ReadExportPath(arguments);

        /// <summary>
        /// Strict Boolean read with no default. Any other kind raises a wrongType failure.
        /// Undefined is reported as "missing" because GetRawText throws on an undefined element;
        /// other kinds show their raw JSON, for example "\"true\"" for a quoted string.
        /// </summary>
        public static bool ReadAbsoluteValue(JsonElement value)
        {
            if (value.ValueKind == JsonValueKind.True) return true;
            if (value.ValueKind == JsonValueKind.False) return false;
            throw WaterGraphArgumentReader.Failure(new ArgumentValidationError { Code = "wrongType", Path = "value", Expected = "JSON Boolean", Actual = value.ValueKind == JsonValueKind.Undefined ? "missing" : value.GetRawText(), Message = "absoluteValue value must be a boolean.", Hint = "Use true or false without quotes. The setter has no Open-style default." });
        }

        /// <summary>
        /// Expected lists the command ids or setter ids depending on the flag, for example
        /// "exportImage, close". Actual is the JSON-serialized id, so a null id shows as null and a
        /// string id keeps its quotes.
        /// </summary>
        public static ArgumentValidationError DescribeUnknownElement(string id, bool command, string message) => new()
        {
            Code = "unknown", Path = "elementId", Expected = string.Join(", ", command ? Commands : Setters),
            Actual = JsonSerializer.Serialize(id), Message = message, Hint = "Read the current Multiple Graph session and use an exact supported elementId; other fields are view-only."
        };

        /// <summary>
        /// Returns the value schema for each id in Setters and null for any other id, so a null
        /// result marks an element that cannot be set.
        /// </summary>
        public static JsonElement? GetValueSchema(string id) => id switch
        {
            "assetType" => JsonSerializer.SerializeToElement(new { type = "string", pattern = NonBlankPattern, description = "Raw nonblank string, trimmed without wrapper unwrapping; native supported Enum.TryParse names/numeric/combined syntax for Junction/Tank/Reservoir/Pump/Valve/Pipe. Type change reloads native current selection/parameters; model loading/series warnings remain authoritative." }),
            "checkedAssetIds" => JsonSerializer.SerializeToElement(new { type = "array", items = new { description = "Prefer a current asset ID string. Nonstrings/blanks are dropped; retained strings trimmed." }, description = "Raw array; reader preserves retained order/duplicates. Native membership is case-insensitive, unknown IDs ignored, empty clears checks. Existing requested/displayed warnings and native series cap remain; no added array limit." }),
            "parameter" => JsonSerializer.SerializeToElement(new { type = "string", pattern = NonBlankPattern, description = "Raw trimmed nonblank string. Prefer current availableParameters; native unavailable text falls back to the first combo item and refreshes. No added membership validator." }),
            "absoluteValue" => JsonSerializer.SerializeToElement(new { type = "boolean", description = "Raw actual JSON Boolean only; no wrapper/primitive conversion or optional Open fallback. Native setter stores it and refreshes." }),
            _ => null
        };

        /// <summary>
        /// These arrays feed the Expected text of unknown-element errors, so they must stay in step
        /// with the cases in GetValueSchema and the check in DescribeCommand.
        /// </summary>
        private static readonly string[] Setters = { "assetType", "checkedAssetIds", "parameter", "absoluteValue" };
        private static readonly string[] Commands = { "exportImage", "close" };

        /// <summary>
        /// Returns null for any id other than the two commands. Otherwise it returns a single
        /// "invoke" command named after the id, and only exportImage requires confirmation.
        /// </summary>
        public static IReadOnlyList<HostInteractionCommand> DescribeCommand(string id)
        {
            if (id is not ("exportImage" or "close")) return null;
            var schema = id == "exportImage"
                ? JsonSerializer.SerializeToElement(new { properties = new { exportPath = new { description = "Optional raw string; nonstrings/null fall through to filePath. Blank string shadows alias and uses native temporary PNG path." }, filePath = new { description = "Optional raw string used only without string path. Wrong kind/null defaults empty; ignored alias opaque." } }, description = "Any root; nonobjects use native temporary PNG path. Execute authorization/start precedes parsing/export. Native chart readiness, path normalization, directory/PNG writing and returned path remain authoritative. State/file faults are not input diagnostics." })
                : JsonSerializer.SerializeToElement(new { description = "Arguments ignored. View-mode close unregisters/removes form, export path and validation messages after lookup/UI dispatch; no execute confirmation added." });
            return new[] { new HostInteractionCommand { CommandId = "invoke", DisplayName = id, RequiresConfirmation = id == "exportImage", ArgumentSchema = schema } };
        }

        /// <summary>
        /// Built once when the class is initialized. The anyOf requires at least one of three
        /// members: assetType, which must match the shared asset type schema, or surfaceId, or
        /// semanticKey, each of which must be a string containing a nonblank character. The
        /// property descriptions explain how each member is read.
        /// </summary>
        public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
        {
            type = "object",
            properties = new
            {
                surfaceId = new { description = "Optional raw string from current visible surfaces; nonstrings ignored. Native resolver trims and gives a nonblank surfaceId precedence." },
                semanticKey = new { description = "Optional raw string, including blank shadowing of auto-generation. Nonstring/absent generates trimmed assetType:id1,id2 only with nonblank type and retained IDs. Native resolver trims/compares case-insensitively without nonblank surfaceId." },
                assetType = new { description = "Creation-only required trimmed string using native supported enum syntax: Junction, Tank, Reservoir, Pump, Valve or Pipe, including numeric/combined-name strings. Successful attachment bypasses it." },
                assetIds = new { description = "Prefer string array of existing IDs. Nonarrays/omission become empty; members drop nonstrings/blanks, trim retained strings and keep order/duplicates. Empty uses native current selection for the chosen type. Native displayed-series cap20/warnings are not a transport array limit." },
                parameter = new { description = "Optional raw string; nonstrings become empty. Native parameter selection retains unavailable/blank fallback to its first item." },
                absoluteValue = new { description = "Optional actual Boolean on Open. Missing/null/wrong kinds default false, preserving existing behavior; setter differs and is strict Boolean." }
            },
            anyOf = new object[]
            {
                new { required = new[] { "assetType" }, properties = new { assetType = WaterGraphArgumentReader.AssetTypeSchema } },
                new { required = new[] { "surfaceId" }, properties = new { surfaceId = new { type = "string", pattern = NonBlankPattern } } },
                new { required = new[] { "semanticKey" }, properties = new { semanticKey = new { type = "string", pattern = NonBlankPattern } } }
            },
            description = "UI dispatch/cancellation precedes attachment then creation. Successful current-surface attachment bypasses all creation fields; unresolved selectors fall through. Creation requires/parses assetType before IDs/current native selection, raw parameter and optional Boolean. Exact-case keys/extras/last duplicates retain native behavior. This adapter does not change map selection before Init; initialization/model output, selection loading, displayed-count warnings and graph refresh remain native-owned."
        });
    }

    /// <summary>Adapter-local preservation of Profile Graph's exact endpoint, selection and control semantics.</summary>
    public static class WaterProfileGraphInteractionArguments
    {
        /// <summary>
        /// Same nonblank pattern as the Multiple Graph class: unanchored, so it matches any string
        /// with at least one non-whitespace character.
        /// </summary>
        private const string NonBlankPattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]";

        public static string ReadSurfaceId(JsonElement arguments) => WaterGraphArgumentReader.OptionalString(arguments, "surfaceId");

        /// <summary>
        /// Key precedence: an explicit semanticKey string (blank included) comes first. Next, if
        /// either endpoint is nonblank, the key is "start:end" with a missing side left empty; for
        /// example startJunctionId " J1 " alone gives "J1:". Otherwise the retained assetIds are
        /// joined with commas and carry no type prefix. With none of these the result is null.
        /// </summary>
        public static string ReadSemanticKey(JsonElement arguments)
        {
            var key = WaterGraphArgumentReader.OptionalString(arguments, "semanticKey");
            if (key is not null) return key;
            var start = WaterGraphArgumentReader.OptionalString(arguments, "startJunctionId");
            var end = WaterGraphArgumentReader.OptionalString(arguments, "endJunctionId");
            if (!string.IsNullOrWhiteSpace(start) || !string.IsNullOrWhiteSpace(end)) return (start?.Trim() ?? string.Empty) + ":" + (end?.Trim() ?? string.Empty);
            var ids = WaterGraphArgumentReader.OptionalStringArray(arguments, "assetIds");
            return ids.Count == 0 ? null : string.Join(",", ids);
        }

        /// <summary>
        /// Explicit IDs win whenever at least one survives filtering. Otherwise both endpoints must
        /// be nonblank to become a two-item preload; for example assetIds [] with start "J1" and
        /// end "J9" gives ["J1","J9"]. A single endpoint returns the empty explicit list. Unlike
        /// the semantic key, the endpoints are not trimmed here.
        /// </summary>
        public static List<string> ReadOpenAssetIds(JsonElement arguments)
        {
            var explicitIds = WaterGraphArgumentReader.OptionalStringArray(arguments, "assetIds");
            if (explicitIds.Count > 0) return explicitIds;
            var start = ReadStartJunctionId(arguments);
            var end = ReadEndJunctionId(arguments);
            return string.IsNullOrWhiteSpace(start) || string.IsNullOrWhiteSpace(end) ? explicitIds : new List<string> { start, end };
        }

        /// <summary>
        /// Missing or non-string endpoints become empty strings, so the blank checks in
        /// ReadOpenAssetIds never see null.
        /// </summary>
        public static string ReadStartJunctionId(JsonElement arguments) => WaterGraphArgumentReader.OptionalString(arguments, "startJunctionId") ?? string.Empty;
        public static string ReadEndJunctionId(JsonElement arguments) => WaterGraphArgumentReader.OptionalString(arguments, "endJunctionId") ?? string.Empty;
        public static string ReadOpenParameter(JsonElement arguments) => WaterGraphArgumentReader.OptionalString(arguments, "parameter") ?? string.Empty;
        public static string ReadExportPath(JsonElement arguments) => WaterGraphArgumentReader.ReadExportPath(arguments);
        /// <summary>
        /// Unlike the Open readers, the findPath command requires both endpoints. They are read
        /// through one helper so that each error names the member that is missing.
        /// </summary>
        public static string ReadFindPathStart(JsonElement arguments) => ReadFindPathEndpoint(arguments, "startJunctionId");
        public static string ReadFindPathEnd(JsonElement arguments) => ReadFindPathEndpoint(arguments, "endJunctionId");

        /// <summary>
        /// The name argument is used as both the member to read and the path in the error, and the
        /// two hints cover a bad endpoint value and a non-object root.
        /// </summary>
        private static string ReadFindPathEndpoint(JsonElement arguments, string name) => WaterGraphArgumentReader.RequiredString(arguments, name,
            "arguments", "Supply the exact junction ID as a string. Find Path trims command endpoints; native search owns connected-path and model-output readiness.",
            "Supply a JSON object with startJunctionId and endJunctionId strings. The existing live-element/start guard precedes argument parsing.");

        /// <summary>
        /// Same required-string read as the Multiple Graph setter; only the hint differs.
        /// </summary>
        public static string ReadParameterValue(JsonElement value) => WaterGraphArgumentReader.RequiredStringValue(value, "parameter",
            "Prefer an availableParameters string. Native profile selection falls back to its first combo item for unavailable text and refreshes the chart.");
        public static List<string> ReadCheckedAssetIds(JsonElement value) => WaterGraphArgumentReader.StringArrayValue(value, "checkedAssetIds",
            "asset ID array", "Use an array of current assetIds. Native check selection matches case-insensitively and ignores unknown IDs.");

        /// <summary>
        /// Same shape as the Multiple Graph version, but Expected is built from this class's own
        /// arrays, for example "findPath, exportImage, close" for commands.
        /// </summary>
        public static ArgumentValidationError DescribeUnknownElement(string id, bool command, string message) => new()
        {
            Code = "unknown", Path = "elementId", Expected = string.Join(", ", command ? Commands : Setters),
            Actual = JsonSerializer.Serialize(id), Message = message, Hint = "Read the current profile graph session and use an exact supported elementId; other fields are view-only."
        };

        /// <summary>
        /// Only parameter and checkedAssetIds have value schemas here, matching Setters; any other
        /// id returns null.
        /// </summary>
        public static JsonElement? GetValueSchema(string id) => id switch
        {
            "parameter" => JsonSerializer.SerializeToElement(new { type = "string", pattern = NonBlankPattern, description = "Raw nonblank string, without wrapper unwrapping; transport trims it. Prefer current availableParameters. Native profile selection falls back to its first combo item for unavailable text, then refreshes; no new membership rejection." }),
            "checkedAssetIds" => JsonSerializer.SerializeToElement(new { type = "array", items = new { description = "Prefer a current asset ID string. Nonstrings/blanks are dropped; retained strings trimmed." }, description = "Raw array, without wrapper unwrapping. Transport preserves retained order/duplicates. Native checked-list membership is case-insensitive, ignores unknown IDs, and refreshes; empty clears checks." }),
            _ => null
        };

        private static readonly string[] Setters = { "parameter", "checkedAssetIds" };
        private static readonly string[] Commands = { "findPath", "exportImage", "close" };

        public static IReadOnlyList<HostInteractionCommand> DescribeCommand(string id)
        {
            // Each branch builds an anonymous object that is serialized only after the null check
            // below, so an unknown id never reaches JsonSerializer. The findPath schema requires
            // both endpoints as nonblank strings.
            object schema = id switch
            {
                "findPath" => new { type = "object", required = new[] { "startJunctionId", "endJunctionId" }, properties = new { startJunctionId = new { type = "string", pattern = NonBlankPattern }, endJunctionId = new { type = "string", pattern = NonBlankPattern } },
                    description = "Exact-case trimmed nonblank strings, start then end. Extra members are ignored; last exact duplicate wins. Existing live-element/start guard precedes parsing. Find Path retains Assist mode with no execute confirmation requirement. Native endpoint controls are updated before search; disconnected-path/model-output failures remain NotReady and are not input diagnostics." },
                "exportImage" => new { properties = new { exportPath = new { description = "Optional raw string; wrong kind/null falls through to filePath. Blank string shadows filePath and selects the native temporary PNG path." }, filePath = new { description = "Optional raw string used only without a string path; nonstrings/null become empty/default. Ignored alias values are opaque." } }, description = "Any root; nonobjects use the native temporary PNG path. Existing Execute authorization/start guard precedes parsing/export. Native chart readiness, path normalization, directory creation and PNG writing remain unchanged; no absolute-path or existence policy is added." },
                "close" => new { description = "Arguments ignored. Existing View-mode command closes/unregisters/removes the graph and remembered export path after form lookup/UI dispatch. No execute confirmation requirement." },
                _ => null
            };
            // Unknown ids give null. Known ids give one "invoke" command; exportImage requires
            // confirmation, while findPath and close do not.
            return schema is null ? null : new[] { new HostInteractionCommand { CommandId = "invoke", DisplayName = id, RequiresConfirmation = id == "exportImage", ArgumentSchema = JsonSerializer.SerializeToElement(schema) } };
        }

        /// <summary>
        /// Unlike the Multiple Graph schema, this one has no anyOf or required list, so an empty
        /// object or a non-object root still passes. The descriptions explain how endpoints, IDs
        /// and keys interact.
        /// </summary>
        public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
        {
            properties = new
            {
                surfaceId = new { description = "Optional raw string from current visible surfaces. Nonstrings are ignored. Native resolver trims it and gives a nonblank surfaceId precedence." },
                semanticKey = new { description = "Optional raw string; explicit blank shadows generated keys. Nonstrings/omission generate start:end if either endpoint is nonblank, otherwise filtered assetIds joined with commas. Native resolver trims and compares keys case-insensitively without a nonblank surfaceId." },
                assetIds = new { description = "Prefer an array of existing junction ID strings. Nonarrays become empty; nonstrings/blanks are dropped and retained strings trimmed, preserving order/duplicates. Explicit retained IDs win preload over endpoints." },
                startJunctionId = new { description = "Optional raw endpoint string; wrong kinds become empty. Both nonblank endpoints become raw preload IDs when no explicit IDs survive, and trigger native Find Path after initialization even when explicit IDs were supplied." },
                endJunctionId = new { description = "Optional raw endpoint string, with the same behavior as startJunctionId. A single endpoint can form an attachment key but does not trigger creation Find Path or endpoint preload." },
                parameter = new { description = "Optional raw string; wrong kinds become empty. Native initialization uses its existing parameter selection/default and may reapply after successful Find Path. No new available-parameter rejection." }
            },
            description = "All creation fields are optional. Nonobject/omitted arguments retain the native current-map-selection route. UI dispatch/cancellation precedes existing-surface attachment; successful attachment bypasses preloads. After attachment misses, effective IDs update map selection before form initialization, with empty IDs using native current map selection. Both endpoints then invoke native Find Path; initialization/path failure disposes the form and returns the existing NotReady outcome. Exact-case lookup/extras/last duplicate behavior and native loading/search/refresh remain unchanged."
        });
    }

    /// <summary>Adapter-owned invocation registration for a water asset Time Series graph dialog workflow session.</summary>
    public sealed class WaterTimeSeriesGraphInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
    {
        /// <summary>
        /// Fixed identifier published as the CapabilityId of the single capability this provider
        /// returns.
        /// </summary>
        public const string CapabilityId = "asset.water.timeSeriesGraph.dialog.session";
        /// <summary>
        /// Stays null when the parameterless constructor is used, which makes GetCapabilities
        /// report Available.
        /// </summary>
        private readonly Func<CapabilityAvailability> _availabilityResolver;

        public WaterTimeSeriesGraphInteractionCapabilityProvider()
        {
        }

        /// <summary>
        /// A null resolver is rejected here so that it cannot be mistaken for the parameterless,
        /// always-available form.
        /// </summary>
        public WaterTimeSeriesGraphInteractionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
        {
            _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
        }

        /// <summary>
        /// The resolver is invoked on every call, and a null result also falls back to Available.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilities() => CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());
        /// <summary>
        /// Definitions never consult the resolver, so they describe the capability as if it were
        /// always available.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() =>
            CreateCapabilities(CapabilityAvailability.Available());

        /// <summary>
        /// Builds a new one-element array on every call. The CapabilityInfo takes its Open argument
        /// schema from the Time Series argument class. Domain, Licenses, HostMode and Examples use
        /// collection initializers, which add items to the collections the object already holds.
        /// The attach example shows the "type:id" key form.
        /// </summary>
        private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability) => new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = CapabilityId,
                DisplayName = "Water Time Series Graph dialog",
                Description = "Attach to a current visible water Time Series graph using surfaceId or semanticKey, or create it using assetType/assetId after attachment misses. Read the session for available parameters/scenarios and comparison state. The GIS adapter reuses frmAssetGraph and its existing loading and graph-refresh behavior.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "asset", "water", "graph", "ui" },
                ObjectType = "waterAssetTimeSeriesGraphDialog",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                InteractionKind = "semanticUi",
                Risk = CapabilityRisk.HostView,
                Availability = availability,
                ArgumentSchema = WaterTimeSeriesGraphInteractionArguments.OpenSchema,
                Examples =
                {
                    new CapabilityExample { Label = "Open water Time Series graph dialog", ArgumentsJson = "{\"assetType\":\"Junction\",\"assetId\":\"J-100\",\"parameter\":\"Pressure\",\"scenarios\":[\"Fire Flow WDD\"],\"otherNetworkElements\":{\"assetType\":\"Junction\",\"assetIds\":[\"J-200\",\"J-300\"],\"parameter\":\"Pressure\"}}" },
                    new CapabilityExample { Label = "Attach using a semanticKey from current visible surfaces", ArgumentsJson = "{\"semanticKey\":\"Junction:J-100\"}" },
                }
            }
        };
    }
}
