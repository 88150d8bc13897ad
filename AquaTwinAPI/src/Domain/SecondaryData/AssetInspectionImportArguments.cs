/*
 * Builds the JSON Schema documents and structured validation errors that describe the arguments
 * accepted by asset-inspection import capabilities, PACP and survey-data import dialogs, their
 * commands and their settable elements. The schemas are serialized once into static JsonElement
 * fields and handed out by GetSchema, GetValueSchema and DescribeCommand, while the Describe
 * methods turn a caller's failed check into an ArgumentValidationError whose path points at the
 * member the caller actually sent. Member lookups for errors are first-match and case-insensitive
 * through Find, and Text converts each value to the string that blank checks use.
 */
using System.Globalization;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Static initializers run in textual order, so BlockedActions must stay declared before
/// BlockedSchemas, whose BuildBlockedSchema calls read BlockedActions.
/// </summary>
public static class AssetInspectionImportArguments
{
    private static readonly JsonElement PacpRun = BuildPacpRun(), PacpOpen = BuildPacpOpen(), SurveyOpen = BuildSurveyOpen();
    /// <summary>
    /// Each of these run IDs gets a schema that says the action is blocked; IsBlockedAction and
    /// BuildBlockedSchema both match against this list with ordinal comparison.
    /// </summary>
    private static readonly string[] BlockedActions = ["asset.inspection.surveyData.import.run", "asset.inspection.euCctv.import.run", "asset.inspection.itPipes.import.run", "asset.inspection.t4Vault.import.run"];
    /// <summary>
    /// Seven IDs in total: the four blocked runs plus three unsupported opens, each mapped to its
    /// own BuildBlockedSchema result; ToDictionary would throw if an ID were listed twice.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, JsonElement> BlockedSchemas = BlockedActions.Concat(["asset.inspection.euCctv.import.open", "asset.inspection.itPipes.import.open", "asset.inspection.t4Vault.import.open"]).ToDictionary(id => id, BuildBlockedSchema, StringComparer.Ordinal);
    /// <summary>
    /// Exact ordinal match: the three supported IDs return their prebuilt schemas, blocked IDs
    /// return their blocked schema, and every other ID, including one with surrounding spaces,
    /// yields null.
    /// </summary>
    internal static JsonElement? GetSchema(string capabilityId) => capabilityId switch { "asset.inspection.pacpMdb.import.run" => PacpRun, "asset.inspection.pacpMdb.import.open" => PacpOpen, "asset.inspection.surveyData.import.open" => SurveyOpen, _ when BlockedSchemas.TryGetValue(capabilityId, out var schema) => schema, _ => null };
    /// <summary>
    /// Unlike GetSchema, this trims the ID first, so " asset.inspection.pacpMdb.import.open " still
    /// counts as owned here.
    /// </summary>
    public static bool OwnsOpen(string capabilityId) => capabilityId.Trim() is "asset.inspection.pacpMdb.import.open" or "asset.inspection.surveyData.import.open";
    internal static bool IsBlockedAction(string capabilityId) => BlockedActions.Contains(capabilityId, StringComparer.Ordinal);
    /// <summary>
    /// Delegates to ArgumentReader.WrongType to report a non-object root at path "arguments"; the
    /// expected text records that omitting arguments altogether is handled by the native checks.
    /// </summary>
    public static ArgumentValidationError? DescribeRunRoot(JsonElement arguments) => ArgumentReader.WrongType("arguments", "JSON object; omitted arguments retain native readiness/required-input checks", arguments, null);
    public static ArgumentValidationError? DescribeNameFailure(JsonElement arguments, string message, bool missing)
    {
        // Picks the first case-insensitive inspectionName; if it is absent or its Text is blank,
        // name replaces it only when name exists. For {"inspectionName":null,"Name":"x"}, Text of
        // null is empty, so the error points at "Name".
        var primary = Find(arguments, "inspectionName"); if (primary is not { } selected || string.IsNullOrWhiteSpace(Text(selected.Value))) { var fallback = Find(arguments, "name"); primary = fallback ?? primary; }
        // The code is "missing" only when the caller reports a missing value and neither member
        // exists, "empty" when a blank member was found, and "invalidValue" otherwise; the path
        // keeps the caller's spelling of the chosen member.
        return new() { Code = missing ? primary is null ? "missing" : "empty" : "invalidValue", Path = ArgumentReader.PropertyPath("arguments", primary?.Name ?? "inspectionName"), Expected = "nonblank safe analysis name using existing JSON ToString conversion", Actual = primary?.Value.GetRawText() ?? "missing", Message = message, Hint = "Supply inspectionName or name as a nonblank safe name. First case-insensitive matches are used; blank inspectionName falls back to name. DatasetId is not an alias here." };
    }
    public static ArgumentValidationError? DescribeMdbFailure(JsonElement arguments, bool usedList, int sourceIndex, string? path, string code, string message)
    {
        // Prefers the member the caller actually used (mdbPaths for list input, mdbPath otherwise)
        // and falls back to mdbPaths, so the path names some member even when both are absent.
        var property = Find(arguments, usedList ? "mdbPaths" : "mdbPath") ?? Find(arguments, "mdbPaths"); var actualPath = ArgumentReader.PropertyPath("arguments", property?.Name ?? "mdbPaths");
        // sourceIndex counts only nonblank entries, so the loop maps it back to the raw array
        // position. For ["", "a.mdb", " ", "b.mdb"] and sourceIndex 1 the match is at [3]; if no
        // entry matches, the path gets no index.
        if (usedList && sourceIndex >= 0 && property is { Value.ValueKind: JsonValueKind.Array })
        { var accepted = 0; var pathIndex = 0; foreach (var member in property.Value.Value.EnumerateArray()) { if (!string.IsNullOrWhiteSpace(Text(member)) && accepted++ == sourceIndex) { actualPath += $"[{pathIndex}]"; break; } pathIndex++; } }
        // With a specific failing path the Actual field is that path serialized as a JSON string;
        // without one it is the raw member text, or "missing".
        return new() { Code = code, Path = actualPath, Expected = "at least one existing absolute local .mdb file path", Actual = path is null ? property?.Value.GetRawText() ?? "missing" : JsonSerializer.Serialize(path), Message = message, Hint = "Use an existing absolute .mdb path in mdbPaths or mdbPath. Array entries keep their spelling; delimited text trims entries. Empty parsed mdbPaths falls back to mdbPath. Preview the exact files before confirming import." };
    }
    public static ArgumentValidationError? DescribeRequiredOpenName(JsonElement arguments, string message, string capabilityId = "asset.inspection.pacpMdb.import.open")
    {
        // TryGetProperty is case-sensitive, so "name" is chosen whenever an exact-case name member
        // exists, even alongside inspectionName.
        var name = arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty("name", out _) ? "name" : "inspectionName";
        // Code, path, expected and actual come from the shared name check; only the message and
        // hint are replaced, and the hint's last sentence differs between Survey Open and PACP
        // Open.
        var failure = AssetLofInteractionArguments.DescribeRequiredNameFailure(arguments, name, message); return new() { Code = failure.Code, Path = failure.Path, Expected = failure.Expected, Actual = failure.Actual, Message = message, Hint = "Supply a nonblank actual string in exact-case inspectionName or name. Open trims the selected name; action primitive conversion does not apply. " + (capabilityId == "asset.inspection.surveyData.import.open" ? "Survey Open does not attach through surfaceId; existing parent-dialog ownership remains native." : "An attachable PACP surfaceId or semanticKey may select an existing dialog instead.") };
    }
    public static ArgumentValidationError? DescribeSurfaceFailure(JsonElement arguments, string message, string capabilityId = "asset.inspection.pacpMdb.import.open")
    {
        // GetProperty throws when surfaceId is missing or the root is not an object, so callers
        // must only use this once a surfaceId member is known to exist. A non-string gives
        // "wrongType", a blank string "empty", anything else "invalidValue".
        var surfaceId = arguments.GetProperty("surfaceId"); return new() { Code = surfaceId.ValueKind != JsonValueKind.String ? "wrongType" : string.IsNullOrWhiteSpace(surfaceId.GetString()) ? "empty" : "invalidValue", Path = "arguments.surfaceId", Expected = capabilityId == "asset.inspection.surveyData.import.open" ? "omitted/null surfaceId on Survey Open" : "omitted/null or a nonblank exact attachable PACP surface ID", Actual = surfaceId.GetRawText(), Message = message, Hint = capabilityId == "asset.inspection.surveyData.import.open" ? "Omit surfaceId and supply inspectionName/name. Survey Open retains native parent lookup and child ownership." : "Refresh the visible-surface registry and use an attachable pipe/manhole PACP surfaceId, or omit it and supply inspectionName/name." };
    }
    /// <summary>
    /// Returns a one-item list with a generic "invoke" command named after commandId when the
    /// surface kind allows it, else null. drawDefects is pipe-only on PACP surfaces and save is
    /// pipe-only on survey surfaces; only exportCsv gets a real argument schema.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(string surfaceKind, string commandId, bool requiresConfirmation) => surfaceKind switch
    { "pipePacpMdbImport" or "manholePacpMdbImport" => commandId is "import" or "openSurveyDataImport" or "exportCsv" or "validate" or "save" or "close" or "cancel" || (surfaceKind == "pipePacpMdbImport" && commandId == "drawDefects"), "pipeSurveyDataImport" or "manholeSurveyDataImport" => commandId is "autoMapInspections" or "autoMapConditions" or "import" or "close" or "cancel" || (surfaceKind == "pipeSurveyDataImport" && commandId == "save"), _ => false } ? [new() { CommandId = "invoke", DisplayName = commandId, RequiresConfirmation = requiresConfirmation, ArgumentSchema = commandId == "exportCsv" ? ExportCommandArguments : IgnoredCommandArguments }] : null;
    /// <summary>
    /// Copies every field of the failure except Path, which is reset to the given argument name, so
    /// a directory error reported under one argument can point at the argument the caller actually
    /// used.
    /// </summary>
    public static ArgumentValidationError RebaseDirectoryFailure(ArgumentValidationError failure, string argumentName) => new()
    {
        Code = failure.Code, Path = ArgumentReader.PropertyPath("arguments", argumentName), Expected = failure.Expected, Actual = failure.Actual, Message = failure.Message, Hint = failure.Hint
    };

    /// <summary>
    /// Survey surfaces are handled by SurveyValueSchema, other non-PACP kinds give null, and for
    /// PACP surfaces only mdbPath, mdbPaths, defectCodeStandardId and exportDirectory have a
    /// description to wrap; any other element ID yields null.
    /// </summary>
    public static JsonElement? GetValueSchema(string surfaceKind, string elementId) =>
        surfaceKind is "pipeSurveyDataImport" or "manholeSurveyDataImport" ? SurveyValueSchema(elementId) :
        surfaceKind is not ("pipePacpMdbImport" or "manholePacpMdbImport") ? null : elementId switch
        { "mdbPath" or "mdbPaths" => "Native paths accept null/blank clearing, enumerable members using ToString with blank filtering, or semicolon/CR/LF text. JSON-looking array text tries List<string>, then deliberately falls back to delimiter text on any deserialization failure. Enumerable spellings/duplicates are retained. Native import owns file availability/format checks.",
        "defectCodeStandardId" => "Native Convert.ToString selects a current defect standard or its existing blank/default behavior. Native initialization and read-only checks precede current option resolution; use current defectCodeStandardId options.",
        "exportDirectory" => "Native Convert.ToString then trim requires a nonblank absolute directory, then Path.GetFullPath. Assignment follows those checks; export content and directory creation remain native-owned.", _ => null } is { } description ? AssetLofInteractionArguments.DescribeWrappedValue(new { description = "Existing numeric-aware transport recursively unwraps exact value members, preserves scalar numbers/Booleans, and stringifies other objects/arrays before native conversion." }, description) : null;
    /// <summary>
    /// Only the two mapping elements get an explicit type list (object, string or null);
    /// datasourceType and the two source elements receive description-only schemas, and unknown IDs
    /// yield null.
    /// </summary>
    private static JsonElement? SurveyValueSchema(string elementId) => elementId is "inspectionMappings" or "conditionMappings" ? AssetLofInteractionArguments.DescribeWrappedValue(new { type = new[] { "object", "string", "null" }, description = "Null/blank clears mappings. Otherwise native conversion parses a JSON object or an object in one exact inner value member. Only string-valued members are retained; nonstrings are ignored before case-insensitive duplicate-key detection. Keys/source spellings are retained, including blank source values. Direct native readonly dictionaries keep their own comparer." }, "Native completion flag resets before parsing. Existing current target fields, available source fields and source uniqueness are checked before replacing mapping rows. Use inspectionTargetFields/conditionTargetFields for valid keys, inspectionSourceFields/conditionSourceFields plus existing mapped sources for valid values; no fixed GIS field list is imposed. Empty mappings clear existing rows. Malformed JSON/root/retained duplicate exceptions preserve their native outcomes.") : elementId switch
    {
        "datasourceType" => "Native completion flag resets, then remove underscores/hyphens, trim/lowercase and select table/featureLayer; other text rejects. Native combo reset follows successful selection.",
        "inspectionSource" or "conditionSource" => "Native completion flag resets, combo text is assigned, current mappings clear, then native fields refresh asynchronously. Use current source options; resolution and faults remain native-owned.",
        _ => null
    } is { } description ? AssetLofInteractionArguments.DescribeWrappedValue(new { description = "Existing transport unwraps exact value recursively, retains scalar numbers/Booleans and stringifies remaining objects/arrays; native Convert.ToString uses empty text for null." }, description) : null;

    /// <summary>
    /// Open for the survey import needs only a nonblank inspectionName or name; the other listed
    /// properties are documented as ignored so that callers do not expect them to apply.
    /// </summary>
    private static JsonElement BuildSurveyOpen()
    {
        // The pattern is unanchored and matches any single character outside the listed whitespace
        // set, so a string passes only if it contains at least one non-whitespace character.
        var nonblankString = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" };
        return JsonSerializer.SerializeToElement(new
        {
            type = "object", additionalProperties = true,
            properties = new { inspectionName = new { description = "Required exact-case actual string or name fallback; selected nonblank text is trimmed. Missing/nonstring/blank canonical uses name." }, name = new { description = "Exact-case actual-string fallback when inspectionName is unavailable." }, assetKind = new { description = "Exact-case actual string, default pipe. Removes underscores/hyphens, trims and recognizes manhole/junction ignoring case; other values select pipe." }, surfaceId = new { type = "null", description = "Survey Open does not attach through surfaceId. Omit/null retains existing parent-dialog lookup and native child ownership." }, semanticKey = new { description = "Ignored on Survey Open." }, datasourceType = new { description = "Not applied by Open; set the returned session element to choose native table/featureLayer." }, inspectionSource = new { description = "Not applied by Open; set the returned session element using current source options." }, conditionSource = new { description = "Not applied by Open; set the returned session element using current source options." }, inspectionMappings = new { description = "Not applied by Open; set the returned session element using its native dynamic mapping grammar." }, conditionMappings = new { description = "Not applied by Open; set the returned session element using its native dynamic mapping grammar." } },
            anyOf = new object[] { new { properties = new { inspectionName = nonblankString }, required = new[] { "inspectionName" } }, new { properties = new { name = nonblankString }, required = new[] { "name" } } },
            description = "Survey Open resolves/reuses the native pipe/manhole inspection parent by name, initializes it if necessary, then opens its owned child. Only selectors/name are consumed; advertised source/mapping/ID-field example members and other extras are ignored. Native read-only, initialization, parent callbacks and completion remain authoritative."
        }, new JsonSerializerOptions());
    }
    /// <summary>
    /// Blocked run IDs and unsupported open IDs share this builder; the description text is chosen
    /// by which list the ID came from.
    /// </summary>
    private static JsonElement BuildBlockedSchema(string capabilityId)
    {
        var runner = BlockedActions.Contains(capabilityId, StringComparer.Ordinal);
        Dictionary<string, object> schema = new()
        {
            ["additionalProperties"] = true,
            ["description"] = runner
                ? "This import action has no registered direct runner. The existing handler accepts object/omitted arguments, then returns its blocked NotReady result before reading import fields. No file/credential/mapping grammar or native import is implemented here; advertised example fields are not consumed. Use an available native session workflow where registered; supplying arguments cannot activate this runner."
                : "This advertised import Open has no registered GIS adapter or session tuples. It returns NotSupported before consuming any arguments. No JSON field/default/credential/file contract is inferred from dormant native dialogs; advertised example fields are not consumed. Availability remains authoritative."
        };
        // Only blocked runs constrain the root to an object; the unsupported-open schemas carry no
        // type, so any root is accepted by the schema.
        if (runner) schema["type"] = "object";
        return JsonSerializer.SerializeToElement(schema, new JsonSerializerOptions());
    }
    /// <summary>
    /// Property descriptions are collected in a dictionary so that the same entries can be reused
    /// as patternProperties below.
    /// </summary>
    private static JsonElement BuildPacpRun()
    {
        Dictionary<string, object> properties = new()
        {
            ["inspectionName"] = new { description = "Nonblank safe target name after arbitrary JSON ToString. First case-insensitive match is read; missing/null/blank falls back to name. String spelling/whitespace is preserved. Use a quoted safe inspection name." },
            ["name"] = new { description = "Fallback target name, with the same JSON ToString conversion; ignored when inspectionName is nonblank. DatasetId is not consumed." },
            ["assetKind"] = new { description = "Optional arbitrary JSON text; removes all nonalphanumerics and lowercases. Manhole/junction selects manholes; every other value, missing and null selects pipes." },
            ["mdbPaths"] = new { description = "Array members use arbitrary JSON ToString and drop blanks while retaining spelling/order/duplicates. Semicolon/CR/LF string text is trimmed into paths. Other kinds produce an empty list; an empty result falls back to mdbPath. The existing owner requires absolute existing .mdb files." },
            ["mdbPath"] = new { description = "Singular arbitrary JSON ToString fallback only when the parsed mdbPaths list is empty. Null becomes an empty path and reaches the existing path error." },
            ["importMedia"] = new { description = "Currently ignored. The registered importer uses its existing media-table behavior; this field does not change it." }
        };
        // Long and short forms get identical descriptions; as the text states, a parseable short
        // alias is applied after the long form and so wins.
        foreach (var name in new[] { "deactivateOldInspectionRecords", "deactivateOldInspRec", "deactivateUsePipeSegmentReference", "deactivateUsePipeSegRef" })
            properties[name] = new { description = "Optional Boolean or Boolean text patch; missing/null/unparseable retains inherited settings. Parseable short alias applies after the long form and wins. No new Boolean coercion is added." };
        // Same pairing as the Boolean aliases: deactivateBuffer is applied after
        // deactivateBufferDays and wins when both parse.
        foreach (var name in new[] { "deactivateBufferDays", "deactivateBuffer" })
            properties[name] = new { description = "Optional number or invariant NumberStyles.Float text patch, including nonfinite values. Missing/null/unparseable retains inherited settings. Parseable deactivateBuffer applies after deactivateBufferDays and wins; no bridge bounds." };
        // patternProperties repeats each description under AssetAnalysisNameArguments.CasePattern
        // of its key, and allOf requires one of inspectionName/name and one of mdbPaths/mdbPath,
        // checked by CasePresence instead of exact-case required lists.
        return JsonSerializer.SerializeToElement(new
        {
            type = "object", additionalProperties = true, properties, patternProperties = properties.ToDictionary(pair => AssetAnalysisNameArguments.CasePattern(pair.Key), pair => pair.Value), allOf = new object[] { new { anyOf = new object[] { CasePresence("inspectionName"), CasePresence("name") } }, new { anyOf = new object[] { CasePresence("mdbPaths"), CasePresence("mdbPath") } } },
            description = "PACP/MACP direct import: required effective inspectionName/name and nonempty effective MDB path list. Owners validate readiness/sewer, target name, paths, then target resolution in that order; preview pins exact source/target files before approved execution. Properties describe first case-insensitive selection and native conversions instead of constraining ignored later variants. Extras stay ignored. No dataset import occurs during preview."
        }, new JsonSerializerOptions());
    }
    /// <summary>
    /// PACP Open can attach to an existing dialog as well as create one, so its anyOf also accepts
    /// a nonblank semanticKey or surfaceId in place of a name.
    /// </summary>
    private static JsonElement BuildPacpOpen()
    {
        // Same unanchored one-non-whitespace-character pattern as in BuildSurveyOpen; here it also
        // backs the if/then rule that a string surfaceId must be nonblank.
        var nonblankString = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" };
        return JsonSerializer.SerializeToElement(new
        {
            type = "object", additionalProperties = true,
            properties = new { inspectionName = new { description = "Exact-case actual string. Creation requires this or name nonblank, selected text trimmed. Successful surface/key attachment may bypass creation's required name." }, name = new { description = "Exact-case actual-string fallback when inspectionName is missing/nonstring/blank." }, kind = new { description = "Exact-case actual string; missing/nonstring defaults pipe. Attachment may infer kind from semanticKey. Native open removes underscores/hyphens and trims; manhole/junction ignores case, every other kind selects pipe." }, semanticKey = new { description = "Exact-case actual string for existing PACP attachment; nonstrings ignored. Missing/null derives the key from kind and name when no surfaceId is supplied. Native surface registry remains authoritative." }, surfaceId = new { type = new[] { "string", "null" }, @if = new { type = "string" }, then = nonblankString, description = "Exact-case optional trimmed nonblank visible-surface ID. Current pipe/manhole PACP registry decides attachment. Checked before name/attachment/creation." }, mdbPaths = new { description = "Exact presence shadows mdbPath, including null. Value is applied after Show/Activate through existing numeric-aware transport and native permissive path parser; missing leaves current paths." }, mdbPath = new { description = "Exact-case initial singular-path value, applied only when mdbPaths is absent, after Show/Activate. Native path conversion remains authoritative." } },
            anyOf = new object[] { new { properties = new { inspectionName = nonblankString }, required = new[] { "inspectionName" } }, new { properties = new { name = nonblankString }, required = new[] { "name" } }, new { properties = new { semanticKey = nonblankString }, required = new[] { "semanticKey" } }, new { properties = new { surfaceId = nonblankString }, required = new[] { "surfaceId" } } },
            description = "Existing PACP dialog Open/attachment, not the direct action grammar. Exact-case actual strings and native registry/creation checks remain authoritative. A semanticKey attachment miss falls back to required-name creation. Extras are ignored. Initialization, Show/Activate, initial paths and registration retain native order."
        }, new JsonSerializerOptions());
    }
    /// <summary>
    /// A false subschema under patternProperties fails whenever some member name matches the
    /// pattern, so negating it succeeds only when at least one matching member is present.
    /// </summary>
    private static object CasePresence(string key) => new { not = new { patternProperties = new Dictionary<string, object> { [AssetAnalysisNameArguments.CasePattern(key)] = false } } };
    /// <summary>
    /// Only exportCsv uses this schema; it sets no root type, and the descriptions give the
    /// outputDirectory-then-exportDirectory fallback order.
    /// </summary>
    private static JsonElement ExportCommandArguments { get; } = JsonSerializer.SerializeToElement(new
    {
        properties = new { outputDirectory = new { description = "Optional exact-case actual string. Nonstring/null/missing falls back to exportDirectory. A blank string shadows that alias and skips assignment, retaining the current native directory." }, exportDirectory = new { description = "Exact-case actual-string fallback. A selected nonblank string goes through native exportDirectory conversion/checks before current command state/guard checks; native path and export behavior remain authoritative." } },
        description = "PACP exportCsv consumes outputDirectory then exportDirectory using actual strings only. Nonobject roots and other members are ignored. Omission/blank selected text uses current native state. Confirmation and native execution order remain unchanged."
    }, new JsonSerializerOptions());
    /// <summary>
    /// Every permitted command other than exportCsv gets this description-only schema.
    /// </summary>
    private static JsonElement IgnoredCommandArguments { get; } = JsonSerializer.SerializeToElement(new { description = "Command arguments are ignored. Native current state, command modes, authorization, confirmation and child-dialog ownership control execution." }, new JsonSerializerOptions());
    /// <summary>
    /// Returns the first member, in document order, whose name equals key under OrdinalIgnoreCase;
    /// a non-object root or no match gives null.
    /// </summary>
    private static JsonProperty? Find(JsonElement arguments, string key) { if (arguments.ValueKind != JsonValueKind.Object) return null; foreach (var property in arguments.EnumerateObject()) if (string.Equals(property.Name, key, StringComparison.OrdinalIgnoreCase)) return property; return null; }
    /// <summary>
    /// Strings yield their unescaped value; other kinds use JsonElement.ToString, which gives empty
    /// text for null and raw JSON for numbers, objects and arrays, so a null member counts as
    /// blank.
    /// </summary>
    private static string Text(JsonElement value) => value.ValueKind == JsonValueKind.String ? value.GetString() ?? string.Empty : value.ToString();
}
