/*
 * Parses and validates the arguments of the INP import action and carries the preview that
 * confirmation is bound to. Parse checks each argument's shape in schema order, then checks the
 * allowed values and the mode-dependent requirements, returning the first problem as a parse
 * result. The preview exposes its authorization target for the confirmation step and hands its
 * prepared execution to exactly one run.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Model;

/// <summary>
/// Parsed arguments of model.twinBuilder.inp.import: the INP file, how its spatial reference is
/// chosen, and what happens to an existing twin.
/// </summary>
public sealed class TwinBuilderInpImportActionRequest
{
    /// <summary>
    /// The only property names accepted; the object check rejects any other property.
    /// </summary>
    private static readonly string[] Fields =
    [
        "inpPath", "spatialReferenceMode", "spatialReferenceWkid", "spatialReferenceArcGisJson", "existingTwinPolicy"
    ];

    private static readonly string[] Modes =
    [
        TwinBuilderInpSpatialReferenceModes.ActiveMap,
        TwinBuilderInpSpatialReferenceModes.Wkid,
        TwinBuilderInpSpatialReferenceModes.ArcGisJson,
        TwinBuilderInpSpatialReferenceModes.Undefined
    ];

    private static readonly string[] Policies =
    [
        TwinBuilderInpExistingTwinPolicies.Unset,
        TwinBuilderInpExistingTwinPolicies.Overwrite,
        TwinBuilderInpExistingTwinPolicies.Append
    ];

    /// <summary>
    /// The token is kept out of serialized output.
    /// </summary>
    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }

    public string InpPath { get; init; } = string.Empty;

    public string SpatialReferenceMode { get; init; } = TwinBuilderInpSpatialReferenceModes.ActiveMap;

    public int? SpatialReferenceWkid { get; init; }

    public string? SpatialReferenceArcGisJson { get; init; }

    public string ExistingTwinPolicy { get; init; } = TwinBuilderInpExistingTwinPolicies.Unset;

    /// <summary>
    /// Only inpPath is required, and additionalProperties false matches the field list used by
    /// Parse.
    /// </summary>
    internal static JsonElement ArgumentSchema() => JsonSerializer.SerializeToElement(new
    {
        type = "object",
        additionalProperties = false,
        required = new[] { "inpPath" },
        properties = new Dictionary<string, object>
        {
            ["inpPath"] = new { type = "string", description = "Full path of the EPANET or EPA SWMM .inp file." },
            ["spatialReferenceMode"] = new { type = "string", @enum = Modes, @default = TwinBuilderInpSpatialReferenceModes.ActiveMap },
            ["spatialReferenceWkid"] = new { type = new[] { "integer", "null" }, description = "Required when spatialReferenceMode is wkid." },
            ["spatialReferenceArcGisJson"] = new { type = new[] { "string", "null" }, description = "Required when spatialReferenceMode is arcgisJson." },
            ["existingTwinPolicy"] = new { type = "string", @enum = Policies, @default = TwinBuilderInpExistingTwinPolicies.Unset }
        }
    });

    /// <summary>
    /// Reports the first problem only, in schema order.
    /// </summary>
    internal static TwinBuilderInpImportActionRequestParseResult Parse(
        JsonElement arguments,
        CancellationToken cancellationToken = default)
    {
        // The checks are chained with ??, so validation stops at the first error in this order.
        var error = ArgumentReader.Object(arguments, "arguments", Fields)
            ?? ArgumentReader.String(arguments, "inpPath", "arguments", required: true)
            ?? ArgumentReader.String(arguments, "spatialReferenceMode", "arguments")
            ?? ArgumentReader.OptionalInt32(arguments, "spatialReferenceWkid", "arguments")
            ?? ArgumentReader.String(arguments, "spatialReferenceArcGisJson", "arguments")
            ?? ArgumentReader.String(arguments, "existingTwinPolicy", "arguments");
        if (error is not null)
            return TwinBuilderInpImportActionRequestParseResult.Invalid(error.Message, error);

        // An absent mode defaults to the active map; values are compared ordinally, so a
        // differently cased mode is rejected.
        var mode = Text(arguments, "spatialReferenceMode") ?? TwinBuilderInpSpatialReferenceModes.ActiveMap;
        if (!Modes.Contains(mode, StringComparer.Ordinal))
            return Invalid("arguments.spatialReferenceMode", string.Join(", ", Modes), mode);
        var policy = Text(arguments, "existingTwinPolicy") ?? TwinBuilderInpExistingTwinPolicies.Unset;
        if (!Policies.Contains(policy, StringComparer.Ordinal))
            return Invalid("arguments.existingTwinPolicy", string.Join(", ", Policies), policy);

        // The WKID is taken only from a JSON number; a null or absent value gives null.
        int? wkid = arguments.TryGetProperty("spatialReferenceWkid", out var wkidValue) && wkidValue.ValueKind == JsonValueKind.Number
            ? wkidValue.GetInt32()
            : null;
        var json = Text(arguments, "spatialReferenceArcGisJson");
        // A missing, zero or negative WKID fails in wkid mode; for example, 0 is reported as "0"
        // and an absent value as "missing".
        if (mode == TwinBuilderInpSpatialReferenceModes.Wkid && wkid is not > 0)
            return Invalid("arguments.spatialReferenceWkid", "positive WKID when spatialReferenceMode is wkid", wkid?.ToString() ?? "missing");
        // Whitespace-only JSON counts as missing in arcgisJson mode; in other modes, a WKID or
        // JSON value is kept as given.
        if (mode == TwinBuilderInpSpatialReferenceModes.ArcGisJson && string.IsNullOrWhiteSpace(json))
            return Invalid("arguments.spatialReferenceArcGisJson", "ArcGIS spatial reference JSON when spatialReferenceMode is arcgisJson", "missing");

        return TwinBuilderInpImportActionRequestParseResult.Valid(new TwinBuilderInpImportActionRequest
        {
            CancellationToken = cancellationToken,
            InpPath = Text(arguments, "inpPath")!.Trim(),
            SpatialReferenceMode = mode,
            SpatialReferenceWkid = wkid,
            SpatialReferenceArcGisJson = json,
            ExistingTwinPolicy = policy
        });
    }

    private static string? Text(JsonElement arguments, string name) =>
        arguments.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private static TwinBuilderInpImportActionRequestParseResult Invalid(string path, string expected, string actual)
    {
        // For example, this produces "arguments.existingTwinPolicy must be " followed by the
        // allowed values joined with commas.
        var message = path + " must be " + expected + ".";
        return TwinBuilderInpImportActionRequestParseResult.Invalid(message, new ArgumentValidationError
        {
            Code = "invalidValue",
            Path = path,
            Expected = expected,
            Actual = actual,
            Message = message
        });
    }
}

/// <summary>
/// Exactly one outcome is set: a valid result carries a request, and an invalid one carries a
/// message and a validation error with IsValid left false.
/// </summary>
public sealed class TwinBuilderInpImportActionRequestParseResult
{
    public bool IsValid { get; private init; }

    public TwinBuilderInpImportActionRequest? Request { get; private init; }

    public string? ErrorMessage { get; private init; }

    public ArgumentValidationError? Validation { get; private init; }

    internal static TwinBuilderInpImportActionRequestParseResult Valid(TwinBuilderInpImportActionRequest request) =>
        new() { IsValid = true, Request = request };

    internal static TwinBuilderInpImportActionRequestParseResult Invalid(string message, ArgumentValidationError validation) =>
        new() { ErrorMessage = message, Validation = validation };
}

/// <summary>
/// What the import will do, shown before run_action. The host's prepared import travels with it
/// and is taken once by the run.
/// </summary>
public sealed class TwinBuilderInpImportPreview : IExecutionAuthorizationTarget
{
    public string CapabilityId { get; init; } = "model.twinBuilder.inp.import";
    /// <summary>
    /// Display-only fields such as ProjectDisplayName, SpatialReferenceName, ActiveMapName,
    /// SideEffects and the rollback fields are left out of the authorization target, so they can
    /// change without voiding a confirmation.
    /// </summary>
    public string ProjectDisplayName { get; init; } = string.Empty;
    public string ProjectKey { get; init; } = string.Empty;
    public string Scenario { get; init; } = string.Empty;
    public string Domain { get; init; } = string.Empty;
    public string InpImplementation { get; init; } = string.Empty;
    public string SourceDisplayPath { get; init; } = string.Empty;
    public long SourceLength { get; init; }
    public string SourceSha256 { get; init; } = string.Empty;
    public string SpatialReferenceMode { get; init; } = string.Empty;
    public string SpatialReferenceName { get; init; } = string.Empty;
    public int? SpatialReferenceWkid { get; init; }
    public string SpatialReferenceUnit { get; init; } = string.Empty;
    public int? SpatialReferenceVcsWkid { get; init; }
    public string SpatialReferenceVerticalUnit { get; init; } = string.Empty;
    public string SpatialReferenceDefinitionIdentity { get; init; } = string.Empty;
    public string TargetMapMode { get; init; } = string.Empty;
    public string ActiveMapName { get; init; } = string.Empty;
    public string ActiveMapIdentity { get; init; } = string.Empty;
    public bool ModelGdbExists { get; init; }
    public string EffectivePolicy { get; init; } = string.Empty;
    public string[] SideEffects { get; init; } = [];
    public bool RollbackAvailable { get; init; }
    public string RollbackStatement { get; init; } = string.Empty;
    /// <summary>
    /// These three fields are written only through SetExecutionAuthorization.
    /// </summary>
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }
    public string ConfirmationToken { get; private set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; private set; }

    /// <summary>
    /// Kept out of serialized output; only TakePreparedExecution hands it out.
    /// </summary>
    [JsonIgnore]
    public object? PreparedExecution { get; init; }

    private object? _taken;
    private bool _isTaken;

    /// <summary>
    /// Hands the prepared import to the run once; a second call gets null.
    /// </summary>
    public object? TakePreparedExecution()
    {
        // Locking on the instance makes the check-and-set atomic, so among concurrent callers only
        // one receives the prepared object.
        lock (this)
        {
            if (_isTaken) return null;
            _isTaken = true;
            _taken = PreparedExecution;
            return _taken;
        }
    }

    /// <summary>
    /// The confirmed target: the source file's identity and hash, the spatial reference and map,
    /// and the policy, so a changed file or choice needs a new preview.
    /// </summary>
    object IExecutionAuthorizationTarget.GetAuthorizationTarget() => new
    {
        CapabilityId, ProjectKey, Scenario, Domain, InpImplementation, SourceDisplayPath, SourceLength, SourceSha256,
        SpatialReferenceMode, SpatialReferenceWkid, SpatialReferenceVcsWkid, SpatialReferenceDefinitionIdentity,
        TargetMapMode, ActiveMapIdentity, ModelGdbExists, EffectivePolicy
    };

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
