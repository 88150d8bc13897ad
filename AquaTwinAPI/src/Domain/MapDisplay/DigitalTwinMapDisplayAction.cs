/*
 * Turns a loosely shaped JSON arguments object into a map display request, then publishes a JSON
 * schema that describes the same alias names. Parse reads every setting first, taking strings
 * through ReadString and Booleans and integers through ActionArgumentReader, with each setting
 * trying its alias names in a fixed order. It then runs the bounds checks in a fixed sequence and
 * returns the first failure as a parse result, with an ArgumentValidationError built by
 * BoundsFailure. The preview type implements IExecutionAuthorizationTarget: it hands out a
 * snapshot of its settings and gets back the envelope, confirmation token and expiry.
 */
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using System.Text.Json;

namespace AquaTwinAPI.Domain.MapDisplay;

public sealed class DigitalTwinMapDisplayActionRequest
{
    /// <summary>
    /// Defaults to true, the same value Parse falls back to when createRender is absent or
    /// unreadable.
    /// </summary>
    public bool CreateRender { get; init; } = true;

    public string? NodeField { get; init; }

    public string? LinkField { get; init; }

    public string? SubcatchField { get; init; }

    /// <summary>
    /// The nullable settings use null to mean "not supplied", which is distinct from false or 0 and
    /// leaves the choice to later defaults.
    /// </summary>
    public bool? ShowFlowDirection { get; init; }

    public bool? ShowCurrentTimeStepOnly { get; init; }

    public bool? ShowNodeLabel { get; init; }

    public bool? ShowNodeUnit { get; init; }

    public int? NodeDecimalPlaces { get; init; }

    public bool? ShowLinkLabel { get; init; }

    public bool? ShowLinkUnit { get; init; }

    public int? LinkDecimalPlaces { get; init; }

    public bool? ShowSubcatchLabel { get; init; }

    public bool? ShowSubcatchUnit { get; init; }

    public int? SubcatchDecimalPlaces { get; init; }

    public int? FlowArrowSize { get; init; }

    public bool? DisplayHeatMap { get; init; }

    public string? NodeSymbology { get; init; }

    public string? LinkSymbology { get; init; }

    public string? SubcatchSymbology { get; init; }

    public string? SavedSelection { get; init; }

    public bool ForceAddField { get; init; }

    /// <summary>
    /// Excluded from JSON serialization, so the token never shows up in serialized requests.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public CancellationToken CancellationToken { get; init; }

    /// <summary>
    /// No check runs until all settings are read. The out variables hold the alias name chosen for
    /// each integer, so an error can point at the property the caller actually sent.
    /// </summary>
    internal static DigitalTwinMapDisplayActionRequestParseResult Parse(
        JsonElement arguments,
        CancellationToken cancellationToken = default)
    {
        // In each read the first listed alias is tried first, e.g. "nodes" before "nodeField". For
        // strings the first alias holding a JSON string wins even if it trims to empty, so
        // "nodes": " " yields "" and hides nodeField.
        var request = new DigitalTwinMapDisplayActionRequest
        {
            NodeField = ReadString(arguments, "nodes", "nodeField"),
            LinkField = ReadString(arguments, "links", "linkField"),
            SubcatchField = ReadString(arguments, "subcatchments", "subcatchField"),
            ShowFlowDirection = ReadBool(arguments, "flowDirections", "showFlowDirection"),
            ShowCurrentTimeStepOnly = ReadBool(arguments, "showCurrentTimeStepOnly", "currentTimeStepOnly"),
            ShowNodeLabel = ReadBool(arguments, "nodeLabels", "showNodeLabel"),
            ShowNodeUnit = ReadBool(arguments, "nodeUnits", "showNodeUnit"),
            NodeDecimalPlaces = ActionArgumentReader.Int32(arguments, out var nodeDecimalPath, "nodeDecimals", "nodeDecimalPlaces"),
            ShowLinkLabel = ReadBool(arguments, "linkLabels", "showLinkLabel"),
            ShowLinkUnit = ReadBool(arguments, "linkUnits", "showLinkUnit"),
            LinkDecimalPlaces = ActionArgumentReader.Int32(arguments, out var linkDecimalPath, "linkDecimals", "linkDecimalPlaces"),
            ShowSubcatchLabel = ReadBool(arguments, "subcatchLabels", "showSubcatchLabel"),
            ShowSubcatchUnit = ReadBool(arguments, "subcatchUnits", "showSubcatchUnit"),
            SubcatchDecimalPlaces = ActionArgumentReader.Int32(arguments, out var subcatchDecimalPath, "subcatchDecimals", "subcatchDecimalPlaces"),
            FlowArrowSize = ActionArgumentReader.Int32(arguments, out var flowArrowPath, "flowArrowSize"),
            DisplayHeatMap = ReadBool(arguments, "heatMap", "displayHeatMap"),
            NodeSymbology = ReadString(arguments, "nodeSymbology"),
            LinkSymbology = ReadString(arguments, "linkSymbology"),
            SubcatchSymbology = ReadString(arguments, "subcatchSymbology"),
            SavedSelection = ReadString(arguments, "savedSelection"),
            CreateRender = ReadBool(arguments, "createRender") ?? true,
            ForceAddField = ReadBool(arguments, "forceAddField") ?? false,
            CancellationToken = cancellationToken
        };

        // The checks run in the order node, link, subcatchment, arrow size. If nodeDecimals is 9
        // and flowArrowSize is 20, only the nodeDecimals error comes back.
        if (request.NodeDecimalPlaces.HasValue && !IsDecimalValid(request.NodeDecimalPlaces.Value))
        {
            return DigitalTwinMapDisplayActionRequestParseResult.Invalid(
                "nodeDecimals must be between 0 and 6.",
                DigitalTwinMapDisplayActionArguments.BoundsFailure(arguments, nodeDecimalPath, "nodeDecimals", 0, 6));
        }

        if (request.LinkDecimalPlaces.HasValue && !IsDecimalValid(request.LinkDecimalPlaces.Value))
        {
            return DigitalTwinMapDisplayActionRequestParseResult.Invalid(
                "linkDecimals must be between 0 and 6.",
                DigitalTwinMapDisplayActionArguments.BoundsFailure(arguments, linkDecimalPath, "linkDecimals", 0, 6));
        }

        if (request.SubcatchDecimalPlaces.HasValue && !IsDecimalValid(request.SubcatchDecimalPlaces.Value))
        {
            return DigitalTwinMapDisplayActionRequestParseResult.Invalid(
                "subcatchDecimals must be between 0 and 6.",
                DigitalTwinMapDisplayActionArguments.BoundsFailure(
                    arguments, subcatchDecimalPath, "subcatchDecimals", 0, 6));
        }

        // The pattern is false for null, so an omitted arrow size passes. A value of 0 or 16
        // fails, while 1 and 15 pass.
        if (request.FlowArrowSize is < 1 or > 15)
        {
            return DigitalTwinMapDisplayActionRequestParseResult.Invalid(
                "flowArrowSize must be between 1 and 15.",
                DigitalTwinMapDisplayActionArguments.BoundsFailure(
                    arguments, flowArrowPath, "flowArrowSize", 1, 15));
        }

        return DigitalTwinMapDisplayActionRequestParseResult.Valid(request);
    }

    /// <summary>
    /// The range is inclusive: 0 and 6 pass, -1 and 7 fail.
    /// </summary>
    private static bool IsDecimalValid(int value) => value is >= 0 and <= 6;

    /// <summary>
    /// A root that is not an object gives null for every name. Values that are not strings,
    /// including JSON null and numbers, are skipped so the next alias is tried. The first string
    /// found is trimmed, so "  Pressure " becomes "Pressure".
    /// </summary>
    private static string? ReadString(JsonElement arguments, params string[] names)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var name in names)
        {
            if (arguments.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
            {
                return value.GetString()?.Trim();
            }
        }

        return null;
    }

    /// <summary>
    /// Booleans go through the shared argument reader, so their alias and conversion rules are
    /// defined there rather than here.
    /// </summary>
    private static bool? ReadBool(JsonElement arguments, params string[] names) =>
        ActionArgumentReader.Boolean(arguments, names);
}

/// <summary>
/// On failure Request still holds a fresh default request, never null, so callers must check
/// IsValid before using it.
/// </summary>
internal sealed class DigitalTwinMapDisplayActionRequestParseResult
{
    public bool IsValid { get; init; }

    /// <summary>
    /// Only Valid sets this to the parsed request.
    /// </summary>
    public DigitalTwinMapDisplayActionRequest Request { get; init; } = new();

    public string ErrorMessage { get; init; } = string.Empty;

    public ArgumentValidationError? Validation { get; init; }

    public static DigitalTwinMapDisplayActionRequestParseResult Valid(DigitalTwinMapDisplayActionRequest request) =>
        new() { IsValid = true, Request = request };

    public static DigitalTwinMapDisplayActionRequestParseResult Invalid(
        string errorMessage,
        ArgumentValidationError? validation = null) =>
        new() { IsValid = false, ErrorMessage = errorMessage, Validation = validation };
}

public sealed class DigitalTwinMapDisplayActionPreview : IExecutionAuthorizationTarget
{
    public bool DirectRunAvailable { get; init; }

    public bool OpensDialog { get; init; }

    public string Domain { get; init; } = string.Empty;

    public string ActiveScenario { get; init; } = string.Empty;

    public string NodeField { get; init; } = string.Empty;

    public string LinkField { get; init; } = string.Empty;

    public string SubcatchField { get; init; } = string.Empty;

    public bool ShowCurrentTimeStepOnly { get; init; }

    public bool CreateRender { get; init; }

    public bool ForceAddField { get; init; }

    /// <summary>
    /// The default is a serialized empty object, so ValueKind is Object unless an initializer
    /// assigns an uninitialized JsonElement.
    /// </summary>
    public JsonElement EffectiveSettings { get; init; } = JsonSerializer.SerializeToElement(new { });

    /// <summary>
    /// These setters are public, and SetExecutionAuthorization also writes them.
    /// </summary>
    public string ConfirmationToken { get; set; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; set; }

    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }

    /// <summary>
    /// The snapshot holds only the settings that describe the action and leaves out
    /// ConfirmationToken, ExpiresAt and ExecutionPreview. An Undefined EffectiveSettings is
    /// reported as null instead of an undefined element.
    /// </summary>
    object IExecutionAuthorizationTarget.GetAuthorizationTarget() =>
        new
        {
            DirectRunAvailable,
            OpensDialog,
            Domain,
            ActiveScenario,
            NodeField,
            LinkField,
            SubcatchField,
            ShowCurrentTimeStepOnly,
            CreateRender,
            ForceAddField,
            EffectiveSettings = EffectiveSettings.ValueKind == JsonValueKind.Undefined
                ? (JsonElement?)null : EffectiveSettings
        };

    /// <summary>
    /// All three values are stored together. Because ExecutionPreview has a private setter, this
    /// method is the only place it is assigned.
    /// </summary>
    void IExecutionAuthorizationTarget.SetExecutionAuthorization(
        ExecutionPreviewEnvelope executionPreview,
        string confirmationToken,
        DateTimeOffset expiresAt)
    {
        ExecutionPreview = executionPreview;
        ConfirmationToken = confirmationToken;
        ExpiresAt = expiresAt;
    }
}

public sealed class DigitalTwinMapDisplayActionResult
{
    public string Domain { get; init; } = string.Empty;

    public string ActiveScenario { get; init; } = string.Empty;

    public bool Created { get; init; }

    public bool DirectRun { get; init; }

    public bool OpensDialog { get; init; }
}

public static class DigitalTwinMapDisplayActionArguments
{
    /// <summary>
    /// Builds the out-of-range error from the alias name that Parse selected, and reads that
    /// property's raw JSON for Actual. For example, "nodeDecimals": 9 gives Actual "9", an Expected
    /// text for 0 through 6, and a Path built from "arguments" and "nodeDecimals".
    /// </summary>
    internal static ArgumentValidationError BoundsFailure(
        JsonElement arguments,
        string selectedName,
        string canonicalName,
        int minimum,
        int maximum)
    {
        // The canonical name is used only when selectedName is null.
        var path = selectedName ?? canonicalName;
        return new ArgumentValidationError
        {
            Code = "outOfRange",
            Path = ArgumentReader.PropertyPath("arguments", path),
            Expected = $"effective Int32 from {minimum} through {maximum}",
            Actual = arguments.GetProperty(path).GetRawText(),
            Message = $"{canonicalName} must be between {minimum} and {maximum}.",
            Hint = $"Set the selected {path} alias to {minimum}..{maximum}. The first successfully parsed Int32 wins; null/wrong kinds/unparseable earlier aliases fall through."
        };
    }

    /// <summary>
    /// Builds a description entry for each alias under ordinal, case-sensitive keys. Each helper
    /// writes the same text under every name in its group, and that text lists the whole priority
    /// order. Entries are set through the indexer, so a name registered twice keeps only its last
    /// description.
    /// </summary>
    private static Dictionary<string, object?> Properties()
    {
        var properties = new Dictionary<string, object?>(StringComparer.Ordinal);
        void String(string detail, params string[] names)
        {
            // Every alias in the group gets an identical description object, so which alias the
            // caller sends does not change the schema text they see.
            foreach (var name in names) properties[name] = new
            {
                description = "First string alias in priority order " + string.Join(", ", names) +
                    ". Missing/null/nonstring falls through; selected string is trimmed using .NET Trim. " +
                    "Empty/whitespace string becomes empty and shadows later aliases. No JSON-text/primitive " +
                    "conversion or wrapper unwrapping. " + detail
            };
        }

        void Boolean(string detail, params string[] names)
        {
            foreach (var name in names) properties[name] = new
            {
                description = BooleanDescription(names) + " All unparseable/absent becomes unset and inherits registry defaults. " + detail
            };
        }

        void Integer(string detail, params string[] names)
        {
            foreach (var name in names) properties[name] = new
            {
                description = "First successfully parsed Int32 in priority order " + string.Join(", ", names) +
                    ". JSON numbers use TryGetInt32; strings use current-culture int.TryParse. Missing/null/wrong kinds/" +
                    "unparseable values fall through, then remain unset for registry defaults. JSON lexical " +
                    "decimals/exponents may fail although a schema engine decodes them as integers; " +
                    "no new coercion, truncation or rejection. " + detail
            };
        }

        String("Native node display field; omitted/unparseable inherits registry NodeField or Pressure.", "nodes", "nodeField");
        String("Native link display field; omitted/unparseable inherits registry LinkField or Flow.", "links", "linkField");
        String("Native subcatchment display field; omitted/unparseable inherits registry value or empty.", "subcatchments", "subcatchField");
        Boolean("Native flow-direction display flag.", "flowDirections", "showFlowDirection");
        Boolean("Native current-timestep display flag.", "showCurrentTimeStepOnly", "currentTimeStepOnly");
        Boolean("Native node-label display flag.", "nodeLabels", "showNodeLabel");
        Boolean("Native node-unit display flag.", "nodeUnits", "showNodeUnit");
        Integer("Effective node decimals must be 0..6; checked first among the four bounds branches.", "nodeDecimals", "nodeDecimalPlaces");
        Boolean("Native link-label display flag.", "linkLabels", "showLinkLabel");
        Boolean("Native link-unit display flag.", "linkUnits", "showLinkUnit");
        Integer("Effective link decimals must be 0..6; checked after node decimals.", "linkDecimals", "linkDecimalPlaces");
        Boolean("Native subcatchment-label display flag.", "subcatchLabels", "showSubcatchLabel");
        Boolean("Native subcatchment-unit display flag.", "subcatchUnits", "showSubcatchUnit");
        Integer("Effective subcatchment decimals must be 0..6; checked after link decimals.", "subcatchDecimals", "subcatchDecimalPlaces");
        Integer("Effective arrow size must be 1..15; checked last, after all decimal bounds.", "flowArrowSize");
        Boolean("Native heat-map display flag.", "heatMap", "displayHeatMap");
        String("Native node symbology name; omitted/unparseable inherits registry value or empty.", "nodeSymbology");
        String("Native link symbology name; omitted/unparseable inherits registry value or empty.", "linkSymbology");
        String("Native subcatchment symbology name; omitted/unparseable inherits registry value or empty.", "subcatchSymbology");
        String("Native saved-selection name; omitted/unparseable inherits registry value or empty. Existing availability lookup occurs only after native readiness; blank text bypasses that lookup.", "savedSelection");
        // The @ escape allows the keyword default as a member name, so the serialized entry
        // carries a "default" value beside its description.
        properties["createRender"] = new { @default = true,
            description = BooleanDescription(new[] { "createRender" }) + " Omission/null/unparseable defaults true; passed to the native output creator." };
        properties["forceAddField"] = new { @default = false,
            description = BooleanDescription(new[] { "forceAddField" }) + " Omission/null/unparseable defaults false; passed to the native output creator." };
        return properties;
    }

    /// <summary>
    /// Shared by the Boolean helper and by the two single-name entries, so every Boolean property
    /// states the same conversion rules.
    /// </summary>
    private static string BooleanDescription(string[] names) =>
        "First successfully parsed Boolean in priority order " + string.Join(", ", names) +
        ". Actual JSON true/false or bool.TryParse text is accepted; malformed text/null/numbers/objects fall through. " +
        "No numeric Boolean conversion or wrapper unwrapping.";

    /// <summary>
    /// Built once, when the class is first used: the property dictionary is serialized as a JSON
    /// object, and additionalProperties true leaves extra argument names allowed.
    /// </summary>
    public static JsonElement Schema { get; } = JsonSerializer.SerializeToElement(new
    {
        properties = Properties(),
        additionalProperties = true,
        description = "Every root shape is accepted by the existing optional readers; nonobjects use unset/default settings. " +
            "This flat envelope uses 37 exact-case names for 22 settings, ignores extra fields and uses the last exact duplicate. " +
            "Alias priority follows the first successful conversion, not first presence. Numeric bounds below are existing parser checks " +
            "on effective converted values, after all settings are read; the schema does not reparse culture-sensitive or lexical numeric " +
            "forms or restrict ignored aliases. Preview without a runner blocks before parsing; Run authorization precedes parsing. Native project/map " +
            "readiness, inherited registry defaults, saved-selection lookup, current-target approval binding and output/rendering remain with the runner."
    });
}
