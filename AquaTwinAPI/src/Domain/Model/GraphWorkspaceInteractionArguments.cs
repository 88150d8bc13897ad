/*
 * Decodes members of a command's JSON arguments object into typed values and builds the JSON
 * Schema entries that advertise each graph workspace command. The readers locate a member through
 * TryProperty or Property and then call the matching System.Text.Json getter, or Newtonsoft for
 * graph and point DTOs. On failure they store an ArgumentValidationError (code, path, expected,
 * actual, message, hint) in the exception's Data under the key typeof(ArgumentValidationError) and
 * rethrow the original exception, while InputFailure creates a new annotated ArgumentException.
 * DescribeCommand maps a command name to a schema assembled by the private schema helpers. The
 * only shared state is constants and the OpenSchema value, which is built once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using Newtonsoft.Json;
using System.IO;
using System;

namespace AquaTwinAPI.Domain.Model;
/// <summary>Argument decoding and the workspace command catalog for the graph workspace interaction.</summary>
public static class GraphWorkspaceInteractionArguments
{
    /// <summary>
    /// Suffix appended to the description of every object-shaped command schema through
    /// CommandObjectSchema, SelectGraphSchema and SourceDataSchema. It starts with a space because
    /// it is concatenated directly after the command-specific sentence. The description-only
    /// schemas of the ignored-argument commands and OpenSchema do not include it.
    /// </summary>
    private const string CommandEnvelopeDescription =
        " Exact-case keys; extra members are ignored and the last exact duplicate wins. " +
        "Consumed commands require an object root, including an empty object when no optional field is supplied. " +
        "UI dispatch/cancellation, current-project session lookup and applicable execution authorization precede argument consumption. " +
        "Native workspace/document readiness, active domain/license, selection, persistence and model-output authority remain unchanged.";

    /// <summary>
    /// JSON Schema pattern used by RawTextSchema and the saveAs/openSaved name: a negated character
    /// class of whitespace code points. A schema pattern is not anchored, so a string matches when
    /// at least one character falls outside the class. An empty or all-whitespace string fails,
    /// which is the schema-side counterpart of the nonblank check in Text.
    /// </summary>
    private const string InvariantUnicodeWhiteSpacePattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]";

    /// <summary>Reads <paramref name="key"/> with TryGetProperty (case-sensitive ordinal) and annotates a wrong-ValueKind root as wrongType.</summary>
    public static bool TryProperty(JsonElement arguments, string key, out JsonElement value)
    {
        // TryGetProperty throws InvalidOperationException when the root is not a JSON object, for
        // example an array or a number. That case is annotated with path "arguments", and "throw;"
        // rethrows the same exception so the stack trace is kept. A missing key only returns
        // false, with value left as a default, Undefined element.
        try { return arguments.TryGetProperty(key, out value); }
        catch (InvalidOperationException ex) { Annotate(ex, "wrongType", "arguments", "JSON object", Raw(arguments), "Supply the selected command's arguments object."); throw; }
    }

    /// <summary>Mandatory-member text: non-blank JSON string, returned unchanged (no trimming), else a <c>key is required.</c> failure naming the member with its real
    /// actual kind (missing / wrong JSON kind / empty).</summary>
    public static string Text(JsonElement arguments, string key)
    {
        // present is false only when the key is absent. An explicit null counts as present here,
        // but it is still reported as missing below.
        bool present = TryProperty(arguments, key, out var value);
        // Validation is a plain check rather than a try/catch because GetString returns null for a
        // JSON null instead of throwing. The string is returned exactly as written, so surrounding
        // whitespace reaches the caller.
        if (present
            && value.ValueKind == JsonValueKind.String
            && !string.IsNullOrWhiteSpace(value.GetString()))
            return value.GetString()!;
        // The failure code is chosen in order: absent or explicit null gives "missing", any other
        // non-string kind gives "wrongType", and a whitespace-only string gives "empty". For
        // example, {"name":"  "} yields code "empty" with actual "\"  \"", {"name":5} yields
        // "wrongType" with actual "5", and {} yields "missing" with actual "missing".
        throw InputFailure($"arguments.{key}", "nonblank raw string", present ? Raw(value) : "missing",
            $"{key} is required.", "Supply an actual string. Workspace text is not trimmed or converted from primitives.",
            !(present && value.ValueKind != JsonValueKind.Null) ? "missing" : value.ValueKind != JsonValueKind.String ? "wrongType" : "empty");
    }

    /// <summary>Optional-or-omitted JSON integer: a present 32-bit integer is decoded; omission ONLY lets the caller pass its documented fallback (explicit null is NOT omission, and
    /// native digits parsing of the actual JsonElement is unchanged).</summary>
    public static int Number(JsonElement arguments, string key, int fallback)
        => TryProperty(arguments, key, out var value) ? ReadInt32(value, $"arguments.{key}") : fallback;

    /// <summary>
    /// Required Int32 member. Property reports an absent key as "missing", and ReadInt32 reports a
    /// present value that is not an in-range whole number as "wrongType".
    /// </summary>
    public static int Int32(JsonElement arguments, string key) => ReadInt32(Property(arguments, key), $"arguments.{key}");

    /// <summary>
    /// Required Int64 member read with the native GetInt64 getter, with no default and no
    /// conversion from strings.
    /// </summary>
    public static long Int64(JsonElement arguments, string key)
    {
        // Property throws KeyNotFoundException, annotated "missing", before any numeric parsing is
        // tried.
        var value = Property(arguments, key);
        // GetInt64 throws InvalidOperationException when the token is not a JSON number, including
        // null and quoted digits. It throws FormatException when the number is fractional or
        // outside the Int64 range. Both cases are annotated "wrongType" and rethrown unchanged.
        try { return value.GetInt64(); }
        catch (Exception ex) when (ex is InvalidOperationException or FormatException) { Annotate(ex, "wrongType", $"arguments.{key}", "64-bit JSON integer using native GetInt64", Raw(value), "Use an unquoted whole JSON integer in Int64 range; native numeric lexical parsing is retained."); throw; }
    }

    /// <summary>JsonElement.GetBoolean contract: a true or false JSON token is decoded; any other ValueKind (missing/null/string/number) fails without fallback.</summary>
    public static bool Boolean(JsonElement arguments, string key)
    {
        // A missing key fails in Property with code "missing", so only a present member reaches
        // GetBoolean.
        var value = Property(arguments, key);
        // GetBoolean throws InvalidOperationException for every ValueKind other than True and
        // False, so "true" in quotes, 1 and null all become "wrongType".
        try { return value.GetBoolean(); }
        catch (InvalidOperationException ex) { Annotate(ex, "wrongType", $"arguments.{key}", "JSON Boolean", Raw(value), "Use true or false without quotes."); throw; }
    }

    /// <summary>
    /// Decodes a value already extracted by the caller, with the full error path supplied by that
    /// caller. An explicit JSON null returns null rather than failing.
    /// </summary>
    public static string? StringValue(JsonElement value, string path)
    {
        // Only a kind that is neither String nor Null makes GetString throw, for example a number
        // or an object. That case is annotated "wrongType" at the given path.
        try { return value.GetString(); }
        catch (InvalidOperationException ex) { Annotate(ex, "wrongType", path, "JSON string or null", Raw(value), "Use a raw string or the existing null behavior; no primitive conversion."); throw; }
    }

    /// <summary>Graph DTO for the openGraph command: Newtonsoft decodes the native DTO; afterwards the defined type and the AssetList/MeshList/Points bounds
    /// (at most 100/100/1000 entries) are checked. No semantic graph validator is added.</summary>
    public static GraphInfo DecodeGraph(JsonElement arguments)
    {
        // Checks presence before shape so that a missing graph gets code "missing" rather than a
        // deserialization error.
        if (!TryProperty(arguments, "graph", out var node))
            throw InputFailure("arguments.graph", "GraphInfo object", "missing", "graph is required.", "Supply graph with an explicit GraphType.", "missing");
        // Newtonsoft would silently default GraphType when the member is absent, so its presence
        // is checked first with an ordinal case-insensitive name match. "graphtype" and
        // "GRAPHTYPE" both pass. The failure code is "wrongType" when graph is not an object and
        // "missing" when it is an object without the member.
        if (node.ValueKind != JsonValueKind.Object || !node.EnumerateObject().Any(p => p.Name.Equals(nameof(GraphInfo.GraphType), StringComparison.OrdinalIgnoreCase)))
            throw InputFailure("arguments.graph", "object with a case-insensitive GraphType member", Raw(node), "graph.GraphType is required.", "Use the native GraphInfo DTO shape. Other members/conversions remain delegated to Newtonsoft deserialization.", node.ValueKind == JsonValueKind.Object ? "missing" : "wrongType");
        // The raw JSON text of the graph member is handed to Newtonsoft, so System.Text.Json does
        // no member binding for the DTO.
        GraphInfo graph;
        // A null deserialization result is turned into an "invalidValue" ArgumentException. That
        // exception is not a Newtonsoft JsonException, so the catch below does not intercept it
        // and it propagates as thrown. Newtonsoft conversion failures keep their own exception
        // type and message and receive only the annotation.
        try { graph = JsonConvert.DeserializeObject<GraphInfo>(node.GetRawText()) ?? throw InputFailure("arguments.graph", "native GraphInfo object", Raw(node), "Graph definition is invalid.", "Supply a native graph definition.", "invalidValue"); }
        catch (Newtonsoft.Json.JsonException ex) { Annotate(ex, "invalidValue", "arguments.graph", "native GraphInfo JSON DTO", Raw(node), "Correct the reported native DTO field/conversion. Newtonsoft owns case-insensitive properties and nested values; no parallel decoder is used."); throw; }
        // Enum.IsDefined rejects numeric values that Newtonsoft accepted but that name no
        // GraphType member. The list checks use lifted comparisons: a null list makes "?.Count >
        // 100" false, so absent lists pass. For example, 101 AssetList entries fail, while 100
        // entries or a null AssetList pass.
        if (!Enum.IsDefined(typeof(GraphType), graph.GraphType) || graph.AssetList?.Count > 100 || graph.MeshList?.Count > 100 || graph.Points?.Count > 1000)
            throw InputFailure("arguments.graph", "defined native GraphType; AssetList/MeshList <=100 and Points <=1000", Raw(node), "Unsupported graph type or oversized graph definition.", "Reduce the native lists or use a defined GraphType; readiness/license/count checks still follow.", "invalidValue");
        // The returned graph has passed only the presence, defined-type and list-size checks made
        // here.
        return graph;
    }

    /// <summary>Native list DTO for the selection path branch (List&lt;Vertix&gt; via Newtonsoft): a 1000-point count guard runs after that native list deserialization.
    /// No coordinate conversion is applied to the decoded points.</summary>
    public static List<Vertix> DecodePoints(JsonElement value)
    {
        // A JSON null is not an array, so a present "points": null fails here as "wrongType"
        // instead of being treated as omitted. The caller has already chosen the path branch by
        // the member's presence.
        if (value.ValueKind != JsonValueKind.Array)
            throw InputFailure("arguments.points", "native Vertix array", Raw(value), "points must be an array.", "points presence selects the path branch even when null. Omit points for asset selection.", "wrongType");
        // Declared nullable because Newtonsoft can return null, and that result is replaced before
        // use.
        List<Vertix>? points;
        try
        {
            // The raw array text is deserialized by Newtonsoft, and a null result becomes an empty
            // list so the count check below always has a list. An empty array [] decodes to zero
            // points and passes this method.
            points = JsonConvert.DeserializeObject<List<Vertix>>(value.GetRawText()) ?? new List<Vertix>();
        }
        catch (Newtonsoft.Json.JsonException ex)
        {
            // Only Newtonsoft JsonException is caught, for example an element that cannot be
            // converted to Vertix. It is annotated "invalidValue" and the original exception and
            // message are kept.
            Annotate(ex, "invalidValue", "arguments.points", "native Vertix DTO array", Raw(value), "Correct the native point DTO conversion; coordinates remain native-owned.");
            // A bare rethrow keeps the Newtonsoft exception type and stack trace, and the
            // annotation travels with it in Data.
            throw;
        }
        // The upper bound is checked here only after full deserialization, so a very long array is
        // parsed before it is rejected. For example, 1001 points fail, while exactly 1000 pass. No
        // lower bound is applied in this method.
        if (points.Count > 1000) throw InputFailure("arguments.points", "at most 1000 native points", Raw(value), "A selection path cannot exceed 1000 points.", "Reduce path points. Native minimum-point/geometry/selection checks remain at their original later phases.", "invalidValue");
        // Points are returned as decoded, with no coordinate change.
        return points;
    }

    /// <summary>
    /// Name reader for openSaved. It runs the nonblank Text check first and then checks the name
    /// against filename rules.
    /// </summary>
    public static string WorkspaceName(JsonElement arguments)
    {
        // Any missing, null, non-string or blank name fails inside Text with its own code before
        // the filename checks run.
        string name = Text(arguments, "name");
        // A .NET Length count, not a terminal/glyph-width measurement.
        if (name.Length > 100 || name == "." || name == ".." || name.AsSpan().IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            throw InputFailure("arguments.name", "raw saved workspace name <=100 UTF-16 units without native invalid filename characters, . or ..", System.Text.Json.JsonSerializer.Serialize(name), "Invalid saved workspace name.", "Use an existing saved workspace name. This guard belongs only to openSaved; other commands retain their own native persistence checks.", "invalidValue");
        // The returned name is the raw string with no trimming. For example, " a" passes and keeps
        // its leading space, because space is a valid filename character.
        return name;
    }

    /// <summary>Unknown-command projection.</summary>
    public static ArgumentValidationError DescribeUnknownElement(string id, string message) => new()
    {
        Code = "unknown", Path = "elementId", Expected = "an advertised workspace command invoked with invoke_interaction_element",
        Actual = System.Text.Json.JsonSerializer.Serialize(id), Message = message, Hint = "Read the current workspace session; it exposes commands and no setters."
    };


    /// <summary>Element-specific typed input failure carried as the shared per-element structured projection exception data.</summary>
    public static ArgumentException InputFailure(string path, string expected, string actual, string message, string hint, string code = "invalidValue")
    {
        // The message is set on the exception before Annotate runs, because Annotate copies
        // ex.Message into the error record.
        var ex = new ArgumentException(message);
        // The code defaults to "invalidValue" unless the caller passes another one, such as
        // "missing", "wrongType" or "empty".
        Annotate(ex, code, path, expected, actual, hint);
        // Returned rather than thrown, so callers write "throw InputFailure(...)" and the throw
        // site stays in the caller's stack trace.
        return ex;
    }

    /// <summary>
    /// Shared by Int32 and Number, so required and optional integers report the same code and hint.
    /// </summary>
    private static int ReadInt32(JsonElement value, string path)
    {
        // GetInt32 throws InvalidOperationException for non-number kinds, including null. It
        // throws FormatException for numbers that are fractional or outside the Int32 range, such
        // as 3000000000 or 1.5. Both become "wrongType" at the given path.
        try { return value.GetInt32(); } catch (Exception ex) when (ex is InvalidOperationException or FormatException) { Annotate(ex, "wrongType", path, "32-bit JSON integer using native GetInt32", Raw(value), "Use an unquoted whole JSON integer in Int32 range. Omission keeps an advertised default; explicit null is not omission. Numeric lexical parsing remains native."); throw; }
    }

    /// <summary>
    /// Strict lookup used by the required readers, unlike TryProperty, which reports absence
    /// through its return value.
    /// </summary>
    private static JsonElement Property(JsonElement arguments, string key)
    {
        // GetProperty throws InvalidOperationException when the root is not an object, reported as
        // "wrongType" at "arguments". It throws KeyNotFoundException when the key is absent,
        // reported as "missing" at "arguments.{key}". The two catches thus separate a bad root
        // from a missing member.
        try { return arguments.GetProperty(key); } catch (InvalidOperationException ex) { Annotate(ex, "wrongType", "arguments", "JSON object", Raw(arguments), "Supply the selected command's arguments object."); throw; } catch (KeyNotFoundException ex) { Annotate(ex, "missing", $"arguments.{key}", $"required {key} member", "missing", "Supply the selected command's exact-case member."); throw; }
    }

    /// <summary>
    /// The record is stored in Data under the Type object typeof(ArgumentValidationError), which is
    /// the key a consumer must use to read it back. A later Annotate on the same exception replaces
    /// the earlier record. Message comes from the exception itself, so a rethrown library exception
    /// keeps its own message text.
    /// </summary>
    private static void Annotate(Exception ex, string code, string path, string expected, string actual, string hint)
        => ex.Data[typeof(ArgumentValidationError)] = new ArgumentValidationError { Code = code, Path = path, Expected = expected, Actual = actual, Message = ex.Message, Hint = hint };

    /// <summary>
    /// Returns the literal "missing" for an Undefined element instead of calling GetRawText on it.
    /// Every other element yields its exact JSON source text, for example "\"abc\"" or "12".
    /// </summary>
    private static string Raw(JsonElement value) => value.ValueKind == JsonValueKind.Undefined ? "missing" : value.GetRawText();

    /// <summary>Workspace command entries. Workspace-wide commands are declared once; document commands continue to select by the existing exact <c>documentId</c>.</summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(string command, bool requiresConfirmation)
    {
        // Selects a schema by exact, case-sensitive command name. The five ignored-argument
        // commands get a description-only schema with no "type", so any root is acceptable. The
        // other names get object schemas, and saveAs and openSaved share one schema with different
        // descriptions. An unlisted name yields null.
        JsonElement? schema = command switch
        {
            "newWorkspace" or "refreshAll" or "screenshot" or "save" or "close" => System.Text.Json.JsonSerializer.SerializeToElement(new { description = IgnoredCommandDescription(command) }, (System.Text.Json.JsonSerializerOptions?)null),
            "activate" or "float" or "dock" or "closeGraph" => CommandObjectSchema(new
            {
                documentId = RawTextSchema("Use the exact documentId from current workspace.documents; only that document is activated, floated, docked or closed.")
            }, new[] { "documentId" }, "Native document lookup/controller and close behavior remain authoritative."),
            "createGraph" => CommandObjectSchema(new
            {
                graphType = RawTextSchema("Read modelContext.availableGraphTypes from Open/GetState for the native current-project creation list. Native case-insensitive Enum.TryParse plus IsDefined accepts names or numeric strings. Water: Single, Scatter, Multiple, Profile, PumpOperations, Surge, SurgeMultiple, SurgeProfile. Sewer: Single, Scatter, Multiple, Profile, TwoD, TwoDProfile. Licenses remain checked separately; list membership does not guarantee license eligibility.")
            }, new[] { "graphType" }, "Creates an empty graph, then returns its documentId. Type availability and license precede the 32-document check and native creation; no simulation is run."),
            "selectGraph" => SelectGraphSchema(),
            "openGraph" => CommandObjectSchema(new
            {
                graph = NativeGraphDefinitionSchema()
            }, new[] { "graph" }, "Native GraphInfo deserialization and defined-type/list-size checks precede license and the 32-document check, then native restore. Configuration determines an empty or configured graph. It does not run a simulation; active-domain restoration/loading remains native-owned."),
            "layout" => CommandObjectSchema(new
            {
                layout = RawTextSchema("Native case-insensitive Enum.TryParse plus IsDefined accepts Tabs, SideBySide, Stacked, Grid or corresponding numeric strings 0..3. Applies the layout to all workspace graphs.")
            }, new[] { "layout" }, "Native layout application may fail independently of valid input."),
            "controls" => CommandObjectSchema(new
            {
                visible = new { type = "boolean", description = "Required actual JSON Boolean via GetBoolean; missing/null/string/number has no fallback. Native control visibility applies to all graphs." }
            }, new[] { "visible" }, "Shows or hides the workspace controls using the existing native toggle."),
            "chart" => CommandObjectSchema(new
            {
                documentId = RawTextSchema("Exact current workspace.documents documentId; native chart lookup remains authoritative."),
                seriesIndex = Int32Schema(0, "Optional; defaults to 0 only when absent. Native chart validates >=0 and current series bounds.", 0),
                offset = Int32Schema(0, "Optional; defaults to 0 only when absent.", 0),
                limit = Int32Schema(128, "Optional; defaults to 128 only when absent.", 1, 512)
            }, new[] { "documentId" }, "Reads bounded plotted points, series metadata and axis labels. documentId is read before seriesIndex, offset and limit; native paging validation precedes native chart lookup. Does not change graph data."),
            "sourceData" => SourceDataSchema(),
            "saveAs" or "openSaved" => CommandObjectSchema(new
            {
                name = new
                {
                    type = "string",
                    @pattern = InvariantUnicodeWhiteSpacePattern,
                    description = "Required raw nonblank string; no trimming in the bridge or native saved-name lookup/persistence. The existing limit is 100 UTF-16 code units via .NET string.Length; invalid Windows filename characters and exactly '.' or '..' are rejected. saveAs uses native SaveWorkspaceNamed validation; openSaved uses the bridge's existing WorkspaceName guard. Use a discovered saved workspace name for openSaved."
                }
            }, new[] { "name" }, command == "saveAs"
                ? "Creates a saved workspace, refusing overwrite and requiring at least one graph; this name becomes eligible for this adapter instance's deleteSaved command in the same project."
                : "Requires an empty workspace before name consumption. Loads an existing saved workspace with at most 32 nonnull graph documents, checks each graph license, then restores under the current scenario. Inspect workspace.restoreErrors for partial native restoration failures."),
            "deleteSaved" => CommandObjectSchema(new
            {
                name = RawTextSchema("Exact name previously created by this adapter instance in the same active project; no trimming. This bridge performs no new file/name policy beyond the existing created-name authority.")
            }, new[] { "name" }, "Only a workspace created by this adapter instance in this project may be deleted. Native deletion/read-back and saved-workspace explorer updates remain authoritative."),
            "context" => CommandObjectSchema(new
            {
                scenario = new
                {
                    type = new[] { "string", "null" },
                    description = "Optional raw scenario string; no trimming. Explicit null becomes empty string and is passed to native SetScenarioID, rather than meaning omission. Use an existing current-project scenario."
                },
                timeStep = Int32Schema(null, "Optional index in the native current context's 0..timeStepCount-1 range. Absent leaves timestep unchanged; explicit null/wrong kind has no fallback.", 0)
            }, Array.Empty<string>(), "Requires Data Explorer and clean Digital Twin edits before reading fields. Applies scenario first, then reads/validates timeStep against the resulting context. A later timeStep failure does not roll back an already applied scenario. Does not refresh graphs or run simulations."),
            _ => null
        };
        // A known command produces exactly one "invoke" entry whose display name is the command
        // and whose confirmation flag is passed through. An unknown command returns null, not an
        // empty list.
        return schema.HasValue
            ? new[] { new HostInteractionCommand { CommandId = "invoke", DisplayName = command, RequiresConfirmation = requiresConfirmation, ArgumentSchema = schema } }
            : null;
    }

    /// <summary>
    /// Description text for the commands whose arguments are ignored. DescribeCommand calls it only
    /// with the five names handled here, and any other name throws ArgumentOutOfRangeException.
    /// </summary>
    private static string IgnoredCommandDescription(string command) => command switch
    {
        "newWorkspace" => "All arguments/roots ignored. Requires an empty workspace; resets it to a new unnamed workspace without discarding open graphs. Existing authorization and native open failure remain authoritative.",
        "refreshAll" => "All arguments/roots ignored. Reloads actual graph data using the current scenario/timestep through native graph refresh; does not run a simulation.",
        "screenshot" => "All arguments/roots ignored. Exports native windowRender PNGs for the workspace and floating windows below the project's mcpExport/graph-workspace folder after execution authorization. No caller-supplied path. This is window rendering, not desktop/z-order evidence.",
        "save" => "All arguments/roots ignored. Updates the current saved workspace after execution authorization; use saveAs first for an unnamed workspace. Existing native capture/persistence and project dirtying remain authoritative.",
        "close" => "All arguments/roots ignored. Closes the workspace and its documents through existing native close behavior; returns whether the workspace is disposed.",
        _ => throw new ArgumentOutOfRangeException(nameof(command))
    };

    private static JsonElement SelectGraphSchema() => System.Text.Json.JsonSerializer.SerializeToElement(new
    {
        type = "object", required = new[] { "documentId" },
        properties = new
        {
            documentId = RawTextSchema("Exact current workspace.documents documentId, read before selection fields."),
            points = new { type = "array", minItems = 2, maxItems = 1000, items = NativePointSchema(), description = "Presence takes precedence over assetType/assetId, even when malformed. An array is deserialized by native Newtonsoft into List<Vertix>; no added coordinate converter or map policy. The bridge's 1000-point check precedes the native minimum-two-point/geometry/graph selection checks." },
            assetType = new { description = "Required actual native Int32 code only without points. Ignored, with any JSON value allowed, when points is present." },
            assetId = new { description = "Required raw nonblank string only without points. Ignored, with any JSON value allowed, when points is present." }
        },
        allOf = new object[]
        {
            new
            {
                // Applies when the object has no "points" member at all: the "then" branch makes
                // assetType and assetId required and typed. When points is present, the condition
                // is false and those two members are left unconstrained.
                @if = new { not = new { required = new[] { "points" } } },
                then = new
                {
                    required = new[] { "assetType", "assetId" },
                    properties = new
                    {
                        assetType = Int32Schema(null, "Native asset type code; asset/map membership remains native-owned."),
                        assetId = RawTextSchema("Raw exact asset ID used by native geometry lookup. No trimming.")
                    }
                }
            }
        },
        description = "Invokes the existing graph Select workflow, completes live map selection and waits for rendered data. With points, assetType/assetId are ignored. Without points, reads assetType before assetId. Native graph/button availability, geometry creation, selection completion and timeouts remain authoritative." + CommandEnvelopeDescription
    }, (System.Text.Json.JsonSerializerOptions?)null)!;

    /// <summary>
    /// Schema for sourceData. family, scenario and parameter are always required, and family is
    /// limited to three exact-case values. Paging members reuse Int32Schema with default 0 for
    /// offset and default 128 within 1..512 for limit.
    /// </summary>
    private static JsonElement SourceDataSchema() => System.Text.Json.JsonSerializer.SerializeToElement(new
    {
        type = "object", required = new[] { "family", "scenario", "parameter" },
        properties = new
        {
            family = new { type = "string", @enum = new[] { "TimeSeries", "Surge", "TwoD" }, description = "Exact-case raw text; no trimming. TwoD is sewer-only, Surge is water-only; TimeSeries uses the native active-domain reader." },
            scenario = RawTextSchema("Current-project scenario; native invalid filename-character and scenario-existence checks remain authoritative."),
            parameter = RawTextSchema("Exact existing output row key. TwoD rejects Head after output loading because independent reads lack mesh elevation; prefer Depth, Outflow or Velocity."),
            assetType = new { description = "Required actual native Int32 code for TimeSeries/Surge; ignored, with any JSON value allowed, for TwoD." },
            assetId = new { description = "Required raw nonblank string for TimeSeries/Surge; ignored, with any JSON value allowed, for TwoD." },
            meshId = new { description = "Required actual native Int64 for TwoD; ignored, with any JSON value allowed, for TimeSeries/Surge." },
            offset = Int32Schema(0, "Optional; defaults to 0 only when absent.", 0),
            limit = Int32Schema(128, "Optional; defaults to 128 only when absent.", 1, 512)
        },
        allOf = new object[]
        {
            new
            {
                // The condition holds only when family is present and equal to "TwoD". Without the
                // inner "required", an absent family would satisfy the const check vacuously and
                // select the TwoD branch. For example, family "Surge" takes the "else" branch and
                // requires assetType and assetId, while "TwoD" requires meshId.
                @if = new { properties = new { family = new { @const = "TwoD" } }, required = new[] { "family" } },
                then = new
                {
                    required = new[] { "meshId" },
                    properties = new
                    {
                        meshId = new { type = "integer", minimum = long.MinValue, maximum = long.MaxValue, description = "Actual GetInt64-compatible integer token; null/string/fractional or overflow values have no fallback." }
                    }
                },
                @else = new
                {
                    required = new[] { "assetType", "assetId" },
                    properties = new
                    {
                        assetType = Int32Schema(null, "Actual native asset type code."),
                        assetId = RawTextSchema("Raw asset ID; native index/output resolution remains authoritative.")
                    }
                }
            }
        },
        description = "Reopens existing simulation output independently of a graph instance. Consumes offset then limit and validates paging before family/scenario/parameter. Checks current scenario before native domain/license and family-specific IDs/output loading. Empty output, missing parameter and native reader failures retain their existing phases. Returns total/offset/hasMore and bounded values, converting nonfinite output numbers to null. No simulation is run." + CommandEnvelopeDescription
    }, (System.Text.Json.JsonSerializerOptions?)null)!;

    private static JsonElement NativeGraphDefinitionSchema() => System.Text.Json.JsonSerializer.SerializeToElement(new
    {
        type = "object",
        not = new { propertyNames = new { not = new { pattern = "^[Gg][Rr][Aa][Pp][Hh][Tt][Yy][Pp][Ee](?![\\s\\S])" } } },
        properties = new
        {
            GraphType = new { description = "Explicit native GraphType member required, with any letter casing. Prefer a native name: Single, Multiple, Profile, Surge, SurgeProfile, SurgeMultiple, TwoD, TwoDProfile, PumpOperations, Scatter; Newtonsoft native enum conversion and IsDefined remain authoritative." },
            AssetType = new { description = "Native asset type code; converted by Newtonsoft into Int32." },
            ID = new { description = "Native asset ID, used by single/pump/scatter and family-specific restoration." },
            AssetList = new { description = "Optional List<string>, maximum 100 retained entries. Native Newtonsoft string conversions/null/defaults remain authoritative." },
            MeshList = new { description = "Optional native MeshObject list for 2D, maximum 100 entries; prefer each mesh's ID (native Int64) and Z (Double). Reuse native graph definitions from workspace state; no transport reinterpretation." },
            Points = new { description = "Optional native Vertix list for 2D Profile, maximum 1000 entries. Prefer objects with X/Y/Z; native Newtonsoft coordinate conversion/defaults are authoritative." },
            Parameter = new { description = "Native parameter string; graph-family initialization owns membership/defaults." },
            Node1 = new { description = "Native profile start-node identity." },
            Node2 = new { description = "Native profile end-node identity." },
            ScenarioList = new { description = "Native List<string> scenario names; current graph-family initialization owns available files/defaults." },
            TimeStep = new { description = "Nullable native Int32 timestep; native graph-family initialization owns context." },
            BaseSelectedAsset = new { description = "Native comparison Int32 asset type." },
            BaseSelectedID = new { description = "Native comparison asset ID string." },
            BaseSelectedParameter = new { description = "Native comparison parameter string." },
            BaseSelectFullScenario = new { description = "Native Boolean comparison option, default false." },
            Name = new { description = "Native graph name string." },
            Comment = new { description = "Native graph comment string." },
            Tag = new { description = "Native graph tag string." },
            NodeLabelField = new { description = "Native node-label field string." },
            ShowLinkLabels = new { description = "Native surge-profile Boolean link-label option." },
            LinkLabelField = new { description = "Native link-label field string." },
            ShowNodeLabels = new { description = "Native Boolean option, default true." },
            ShowMapBackground = new { description = "Native Boolean option." },
            InterpolateLinks = new { description = "Native Boolean option, default false." },
            ShowLegend = new { description = "Native Boolean option, default false." },
            ShowAssetLabels = new { description = "Native Boolean option, default false." },
            ShowMarkers = new { description = "Native Boolean option, default false." },
            ShowMap = new { description = "Native Boolean selection option, default false." },
            ShowMap2 = new { description = "Native Boolean pump option, default false." },
            ShowAxis2 = new { description = "Native Boolean pump option, default false." },
            Range = new { description = "Native Double option, default 0.8." },
            Range2 = new { description = "Native Double option, default 1.2." },
            ShowPipeLabels = new { description = "Native Boolean pump option, default false." },
            CommonOptions = new { description = "Native GraphOptionInfo object; reuse captured graph.Options rather than inventing host-specific keys." },
            ChartLayoutType = new { description = "Native chart layout string." },
            Links = new { description = "Native Link list, default null; native graph restoration owns its meaning." }
        },
        description = "GraphInfo is deserialized by the existing native Newtonsoft owner: case-insensitive DTO members, coercions, defaults, unknown members and conversion failures are preserved. Prefer a graph object captured from current workspace.documents. Only the explicit GraphType-presence check, defined type, AssetList/MeshList<=100 and Points<=1000 are bridge checks; no new graph semantic validator is imposed."
    }, (System.Text.Json.JsonSerializerOptions?)null)!;

    /// <summary>
    /// Point item schema with no "type" or "required" keyword, so it documents X, Y and Z without
    /// restricting what the array items may contain.
    /// </summary>
    private static JsonElement NativePointSchema() => System.Text.Json.JsonSerializer.SerializeToElement(new
    {
        properties = new { X = new { description = "Prefer a numeric X coordinate in the current native map's coordinates." }, Y = new { description = "Prefer a numeric Y coordinate in the current native map's coordinates." }, Z = new { description = "Optional native numeric Z coordinate, default 0." } },
        description = "Native Vertix via Newtonsoft; case-insensitive members, constructor/defaults and conversion failures remain authoritative. This schema supplies preferred field documentation, without imposing a new numeric-only/null/required-member policy."
    }, (System.Text.Json.JsonSerializerOptions?)null)!;

    /// <summary>
    /// Every raw-text field gets the nonblank pattern and a fixed leading sentence, and the
    /// caller's description is appended after it.
    /// </summary>
    private static JsonElement RawTextSchema(string description) => System.Text.Json.JsonSerializer.SerializeToElement(new { type = "string", @pattern = InvariantUnicodeWhiteSpacePattern, description = "Required actual nonblank string; raw text is returned without trimming. " + description }, (System.Text.Json.JsonSerializerOptions?)null)!;

    /// <summary>
    /// Builds an integer schema whose bounds default to the full Int32 range, so every generated
    /// integer schema states an explicit minimum and maximum.
    /// </summary>
    private static JsonElement Int32Schema(int? fallback, string description, int? minimum = null, int? maximum = null)
    {
        // A dictionary is used instead of an anonymous type so that the "default" key can be added
        // only when a fallback exists. With null serializer options, the keys are written exactly
        // as given.
        var value = new Dictionary<string, object?> { ["type"] = "integer", ["minimum"] = minimum ?? int.MinValue, ["maximum"] = maximum ?? int.MaxValue, ["description"] = "Actual GetInt32-compatible integer token; quoted numbers, null, decimal/exponent spellings, fractional numbers and overflow have no coercion. " + description };
        // For example, Int32Schema(128, d, 1, 512) yields minimum 1, maximum 512 and default 128.
        // Int32Schema(null, d, 0) yields minimum 0, maximum 2147483647 and no default.
        if (fallback.HasValue) value["default"] = fallback.Value;
        // Serializes the dictionary into a standalone JsonElement that can be embedded in the
        // anonymous-object schemas.
        return System.Text.Json.JsonSerializer.SerializeToElement(value, (System.Text.Json.JsonSerializerOptions?)null)!;
    }

    /// <summary>
    /// Wraps the given properties and required names in an object schema and appends the shared
    /// envelope text to the description. An empty required array, as used by context, makes every
    /// member optional.
    /// </summary>
    private static JsonElement CommandObjectSchema(object properties, string[] required, string description)
        => System.Text.Json.JsonSerializer.SerializeToElement(new { type = "object", properties, required, description = description + CommandEnvelopeDescription }, (System.Text.Json.JsonSerializerOptions?)null)!;

    /// <summary>
    /// Schema for the open entry point: a description only, with no "type", so any root is
    /// accepted. The static initializer runs once, and every read returns the same element.
    /// </summary>
    public static JsonElement OpenSchema { get; } = System.Text.Json.JsonSerializer.SerializeToElement(new
    {
        description = "Arguments are ignored, including selectors and nonobject roots. Open or attach to the current native Graph Workspace after UI dispatch/cancellation and active-project readiness; it does not create a graph or run a simulation. Read the returned workspace.documents for document IDs and graph definitions."
    }, (System.Text.Json.JsonSerializerOptions?)null)!;
}
