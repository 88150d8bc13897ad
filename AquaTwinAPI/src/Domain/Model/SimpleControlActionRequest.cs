/*
 * Validates the arguments of a Simple Control action, builds the JSON Schema that describes the
 * same rules, and holds the preview and result data for that action. The operation comes from
 * SimpleControlActionIds.Operation(capabilityId). "delete" accepts only controlUid, "edit" accepts
 * the definition fields plus controlUid, and any other operation accepts only the definition
 * fields. ArgumentSchema and Parse encode the same required and conditional fields, so a change to
 * one needs the same change in the other. Parse reports failure through
 * SimpleControlActionRequestParseResult rather than by throwing. A preview hands its authorization
 * snapshot out through IExecutionAuthorizationTarget, then receives the confirmation token, expiry
 * and envelope back through SetExecutionAuthorization.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Model;

public sealed class SimpleControlActionRequest
{
    /// <summary>
    /// Names are compared ordinally, so case matters: "AssetType" is not an accepted property.
    /// </summary>
    private static readonly IReadOnlySet<string> DefinitionProperties = new HashSet<string>(new[]
    {
        "assetType", "assetId", "status", "setting", "controlType", "nodeId", "level", "time", "clockTime"
    }, StringComparer.Ordinal);

    /// <summary>
    /// The schema is built per call from the operation string. Each property is a nonempty string
    /// with no CR or LF.
    /// </summary>
    internal static JsonElement ArgumentSchema(string operation)
    {
        // For "delete" the only property is controlUid. For "edit" there are ten properties (nine
        // definition fields plus controlUid), and any other operation gets the nine definition
        // fields.
        var properties = (operation == "delete" ? new[] { "controlUid" } : DefinitionProperties.Concat(operation == "edit" ? new[] { "controlUid" } : Array.Empty<string>()).ToArray())
            .ToDictionary(name => name, name => (name == "controlUid"
                ? new Dictionary<string, object?>
                {
                    ["type"] = "string", ["minLength"] = 1, ["not"] = new { pattern = @"[\r\n]" },
                    ["description"] = "Current nonzero native GUID from model.simpleControl.list. The existing parser uses Guid.TryParse (D/N/B/P/X forms and padding); native lookup remains authoritative. Refresh UIDs after native saves."
                }
                : new Dictionary<string, object?>
                {
                    ["type"] = "string", ["minLength"] = 1, ["not"] = new { pattern = @"[\r\n]" },
                    ["description"] = "Exact nonempty single-line native form text, without trimming. Native asset/node resolution and numeric/time validation remain authoritative."
                }), StringComparer.Ordinal);
        // The required list holds controlUid alone for "delete", five names for "edit", and four
        // for any other operation, matching the first required-field checks in Parse.
        var required = operation == "delete" ? new[] { "controlUid" } : new[] { "assetType", "assetId", "status", "controlType" }.Concat(operation == "edit" ? new[] { "controlUid" } : Array.Empty<string>()).ToArray();
        var schema = new Dictionary<string, object?> { ["type"] = "object", ["additionalProperties"] = false, ["properties"] = properties, ["required"] = required };
        // The casts hold because every value in properties was created as a Dictionary<string,
        // object?>. The enum lists repeat the case-sensitive checks in Parse.
        if (operation != "delete")
        {
            ((Dictionary<string, object?>)properties["status"])["enum"] = new[] { "Open", "Closed", "Setting" };
            ((Dictionary<string, object?>)properties["controlType"])["enum"] = new[] { "Below", "Above", "Timer", "TimeOfDay" };
            // Each Conditional requires its fields when the selector matches and forbids them
            // otherwise, mirroring the include/exclude loop in Parse.
            schema["allOf"] = new object[]
            {
                Conditional("status", new[] { "Setting" }, new[] { "setting" }), Conditional("controlType", new[] { "Below", "Above" }, new[] { "nodeId", "level" }),
                Conditional("controlType", new[] { "Timer" }, new[] { "time" }), Conditional("controlType", new[] { "TimeOfDay" }, new[] { "clockTime" })
            };
        }
        // Anonymous-type members serialize under their declared names; the verbatim identifier
        // @enum is written as "enum".
        return JsonSerializer.SerializeToElement(schema);
    }

    /// <summary>
    /// Conditional("controlType", ["Below","Above"], ["nodeId","level"]) yields: if controlType is
    /// Below or Above, both fields are required; else "not anyOf required" forbids each of them
    /// from appearing.
    /// </summary>
    private static object Conditional(string selector, string[] choices, string[] fields) => new Dictionary<string, object?>
    {
        ["if"] = new { properties = new Dictionary<string, object?> { [selector] = new { @enum = choices } } },
        ["then"] = new { required = fields },
        ["else"] = new { not = new { anyOf = fields.Select(name => new { required = new[] { name } }).ToArray() } }
    };

    /// <summary>
    /// The string properties hold the raw argument text exactly as supplied, untrimmed. They are
    /// null when the argument was omitted.
    /// </summary>
    public string CapabilityId { get; init; } = string.Empty;
    public string? AssetType { get; init; }
    public string? AssetId { get; init; }
    public string? Status { get; init; }
    public string Operation { get; init; } = string.Empty;
    public string? Setting { get; init; }
    public string? ControlType { get; init; }
    public string? NodeId { get; init; }
    public string? Level { get; init; }
    public string? Time { get; init; }
    public string? ClockTime { get; init; }
    /// <summary>
    /// Parsed only for "edit" and "delete"; null for every other operation.
    /// </summary>
    public Guid? ControlUid { get; init; }
    /// <summary>
    /// JsonIgnore keeps the token out of serialized output, including the copy of Request inside
    /// ConfirmationFingerprint.
    /// </summary>
    [JsonIgnore] public CancellationToken CancellationToken { get; init; } = default;
    /// <summary>
    /// Returns the first error it finds. The checks run in this order: unknown capability,
    /// non-object arguments, per-property checks in document order, controlUid, base required
    /// fields, enums, then conditional fields.
    /// </summary>
    internal static SimpleControlActionRequestParseResult Parse(
        string capabilityId,
        JsonElement arguments,
        CancellationToken cancellationToken = default)
    {
        var operation = SimpleControlActionIds.Operation(capabilityId);
        // An empty operation string means the capability ID did not map to a known Simple Control
        // operation.
        if (operation.Length == 0) return Invalid("Unknown Simple Control action capability.");
        if (arguments.ValueKind != JsonValueKind.Object) return Invalid("Simple Control action arguments must be a JSON object.", ArgumentReader.WrongType("arguments", "JSON object", arguments));
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var property in arguments.EnumerateObject())
        {
            // controlUid is applicable only to edit and delete. Definition fields are never
            // applicable to delete.
            var applicable = property.Name == "controlUid" ? operation is "edit" or "delete" : operation != "delete" && DefinitionProperties.Contains(property.Name);
            if (!applicable) return InvalidField($"Unknown or inapplicable Simple Control argument '{property.Name}'.", property.Name, "unknown", "an applicable owned field", ArgumentReader.TypeName(property.Value));
            // EnumerateObject yields repeated names separately, so {"assetId":"a","assetId":"b"}
            // is rejected here instead of one value silently winning.
            if (values.ContainsKey(property.Name)) return InvalidField($"Duplicate Simple Control argument '{property.Name}'.", property.Name, "duplicate", "one property with this name", "duplicate property");
            // Non-strings get code "wrongType" and "" gets "empty". A whitespace-only value such
            // as " " passes, because nothing is trimmed.
            if (property.Value.ValueKind != JsonValueKind.String || string.IsNullOrEmpty(property.Value.GetString())) return InvalidField($"{property.Name} must be a nonempty string.", property.Name, property.Value.ValueKind == JsonValueKind.String ? "empty" : "wrongType", "nonempty string", property.Value.ValueKind == JsonValueKind.String ? "empty string" : ArgumentReader.TypeName(property.Value));
            var raw = property.Value.GetString()!;
            // Only CR and LF are rejected; other control characters, such as tab, pass through.
            if (raw.IndexOfAny(new[] { '\r', '\n' }) >= 0) return InvalidField($"{property.Name} must be a single-line value without CR or LF.", property.Name, "invalidValue", "single-line string without CR or LF", "string containing CR or LF");
            values.Add(property.Name, raw);
        }
        Guid? controlUid = null;
        if (operation is "edit" or "delete")
        {
            // The code is "missing" when the property is absent and "invalidValue" when
            // Guid.TryParse fails or yields Guid.Empty.
            if (!values.TryGetValue("controlUid", out var rawUid) || !Guid.TryParse(rawUid, out var parsedUid) || parsedUid == Guid.Empty)
                return InvalidField("controlUid must be a nonempty current native GUID from model.simpleControl.list.", "controlUid", values.ContainsKey("controlUid") ? "invalidValue" : "missing", "nonzero GUID accepted by Guid.TryParse, from model.simpleControl.list", values.ContainsKey("controlUid") ? "string that is not a nonzero GUID" : "missing");
            controlUid = parsedUid;
        }
        if (operation != "delete")
        {
            // Checked before the enum lookups below, so the values["status"] and
            // values["controlType"] indexers cannot throw.
            foreach (var field in new[] { "assetType", "assetId", "status", "controlType" })
            {
                if (!values.ContainsKey(field)) return InvalidField($"{field} is required.", field, "missing", "nonempty string", "missing");
            }
            // The match is case-sensitive, so "open" fails. Actual serializes the value as JSON,
            // which shows it quoted and escaped.
            if (values["status"] is not ("Open" or "Closed" or "Setting")) return InvalidField("status must be Open, Closed, or Setting.", "status", "invalidValue", "Open, Closed, or Setting", JsonSerializer.Serialize(values["status"]));
            if (values["controlType"] is not ("Below" or "Above" or "Timer" or "TimeOfDay")) return InvalidField("controlType must be Below, Above, Timer, or TimeOfDay.", "controlType", "invalidValue", "Below, Above, Timer, or TimeOfDay", JsonSerializer.Serialize(values["controlType"]));
            // Each tuple pairs a field with whether the chosen status/controlType requires it. For
            // example, status "Setting" with controlType "Timer" requires setting and time and
            // forbids nodeId, level and clockTime.
            var required = new[] { ("setting", values["status"] == "Setting"), ("nodeId", values["controlType"] is "Below" or "Above"), ("level", values["controlType"] is "Below" or "Above"), ("time", values["controlType"] == "Timer"), ("clockTime", values["controlType"] == "TimeOfDay") };
            foreach (var (name, include) in required)
            {
                if (include && !values.ContainsKey(name)) return InvalidField($"{name} is required for the selected status/controlType.", name, "missing", "nonempty string for the selected status/controlType", "missing");
                if (!include && values.ContainsKey(name)) return InvalidField($"{name} is not applicable to the selected status/controlType.", name, "invalidValue", "field omitted for the selected status/controlType", "supplied field");
            }
        }
        // Only reached once every check has passed. Omitted fields become null through Value.
        return SimpleControlActionRequestParseResult.Valid(new SimpleControlActionRequest
        {
            CapabilityId = capabilityId, Operation = operation,
            AssetType = Value("assetType"), AssetId = Value("assetId"), Status = Value("status"), Setting = Value("setting"),
            ControlType = Value("controlType"), NodeId = Value("nodeId"), Level = Value("level"), Time = Value("time"), ClockTime = Value("clockTime"),
            ControlUid = controlUid,
            CancellationToken = cancellationToken
        });

        // A local function over the values dictionary that returns null for absent names.
        string? Value(string name) => values.TryGetValue(name, out var value) ? value : null;
    }

    private static SimpleControlActionRequestParseResult Invalid(string message, ArgumentValidationError? validation = null) =>
        SimpleControlActionRequestParseResult.Invalid(message, validation);

    /// <summary>
    /// Builds the validation path from ArgumentReader.PropertyPath("arguments", name) and repeats
    /// message as the error's Message.
    /// </summary>
    private static SimpleControlActionRequestParseResult InvalidField(string message, string name, string code, string expected, string actual) => Invalid(message, new ArgumentValidationError
    {
        Code = code, Path = ArgumentReader.PropertyPath("arguments", name), Expected = expected, Actual = actual, Message = message
    });
}

/// <summary>
/// Invalid results still carry a new empty request, so Request is never null and callers must check
/// IsValid first.
/// </summary>
internal sealed class SimpleControlActionRequestParseResult
{
    private SimpleControlActionRequestParseResult(bool isValid, SimpleControlActionRequest request, string errorMessage, ArgumentValidationError? validation = null)
    {
        IsValid = isValid;
        Request = request;
        ErrorMessage = errorMessage;
        Validation = validation;
    }

    public bool IsValid { get; }
    public SimpleControlActionRequest Request { get; }
    public string ErrorMessage { get; }
    public ArgumentValidationError? Validation { get; }

    public static SimpleControlActionRequestParseResult Valid(SimpleControlActionRequest request)
        => new(true, request, string.Empty);

    public static SimpleControlActionRequestParseResult Invalid(string message, ArgumentValidationError? validation = null)
        => new(false, new SimpleControlActionRequest(), message, validation);
}

/// <summary>
/// The preview of one Simple Control action. Its authorization snapshot is what the confirmation
/// must match.
/// </summary>
public sealed class SimpleControlActionPreview : IExecutionAuthorizationTarget
{
    public SimpleControlActionRequest Request { get; init; } = new();
    public string Operation { get; init; } = string.Empty;
    public string HostKind { get; init; } = "arcgis";
    public string ProjectIdentity { get; init; } = string.Empty;
    public string ProjectDisplayName { get; init; } = string.Empty;
    public string ActiveScenario { get; init; } = string.Empty;
    public string Domain { get; init; } = "water";
    public string ContextVersion { get; init; } = string.Empty;
    public string CollectionFingerprint { get; init; } = string.Empty;
    public string PreparedDefinitionFingerprint { get; init; } = string.Empty;
    public int? AffectedOrdinal { get; init; }
    public Guid? AffectedUid { get; init; }
    public int BeforeCount { get; init; }
    public int AfterCount { get; init; }
    public string? DefinitionBefore { get; init; }
    public string? DefinitionAfter { get; init; }
    public string SaveScope { get; init; } = "fullCollection";
    public bool NativeSaveMayReplaceAllUids { get; init; } = true;
    public bool NativeSaveMayResetEnable { get; init; } = true;
    public bool RollbackAvailable { get; init; }
    public string Risk { get; init; } = "mutatingAction";
    public string[] SideEffects { get; init; } = Array.Empty<string>();
    public DateTimeOffset ExpiresAt { get; set; }
    public string ConfirmationToken { get; set; } = string.Empty;
    /// <summary>
    /// Settable only through SetExecutionAuthorization.
    /// </summary>
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }
    /// <summary>
    /// Serializes the same snapshot as GetAuthorizationTarget. ExpiresAt, ConfirmationToken and
    /// ExecutionPreview are not part of it, so SetExecutionAuthorization leaves the fingerprint
    /// unchanged.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string ConfirmationFingerprint => System.Text.Json.JsonSerializer.Serialize(GetAuthorizationTargetCore());

    object IExecutionAuthorizationTarget.GetAuthorizationTarget() => GetAuthorizationTargetCore();

    /// <summary>
    /// An explicit interface implementation, so it is callable only through
    /// IExecutionAuthorizationTarget.
    /// </summary>
    void IExecutionAuthorizationTarget.SetExecutionAuthorization(ExecutionPreviewEnvelope executionPreview, string confirmationToken, DateTimeOffset expiresAt)
    {
        ExecutionPreview = executionPreview;
        ConfirmationToken = confirmationToken;
        ExpiresAt = expiresAt;
    }

    /// <summary>
    /// Any property added to the preview must also be listed here, or it is left out of both the
    /// authorization target and ConfirmationFingerprint.
    /// </summary>
    private object GetAuthorizationTargetCore() => new
    {
        Request,
        Operation,
        HostKind,
        ProjectIdentity,
        ProjectDisplayName,
        ActiveScenario,
        Domain,
        ContextVersion,
        CollectionFingerprint,
        PreparedDefinitionFingerprint,
        AffectedOrdinal,
        AffectedUid,
        BeforeCount,
        AfterCount,
        DefinitionBefore,
        DefinitionAfter,
        SaveScope,
        NativeSaveMayReplaceAllUids,
        NativeSaveMayResetEnable,
        Risk,
        RollbackAvailable,
        SideEffects
    };
}

/// <summary>
/// Reports the outcome of an executed action. ReadCapabilityId names the list capability used to
/// read controls back.
/// </summary>
public sealed class SimpleControlActionResult
{
    public string Status { get; init; } = "unknown";
    public string Operation { get; init; } = string.Empty;
    public string ProjectDisplayName { get; init; } = string.Empty;
    public string ActiveScenario { get; init; } = string.Empty;
    public string Domain { get; init; } = "water";
    public Guid? RequestedControlUid { get; init; }
    public Guid? AffectedControlUid { get; init; }
    public Guid? ResultingControlUid { get; init; }
    public string ReadCapabilityId { get; init; } = "model.simpleControl.list";
    public string? ResultingDefinition { get; init; }
    public bool Applied { get; init; }
    public bool Completed { get; init; }
    public bool Changed { get; init; }
}
