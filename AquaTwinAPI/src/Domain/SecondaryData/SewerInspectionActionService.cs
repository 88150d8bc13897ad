using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Handles migrated Sewer Inspection workflow actions.
/// </summary>
public sealed class SewerInspectionScoreAndRehabActionHandler : IActionHandler
{
    /// <summary>
    /// Public action capability identifier.
    /// </summary>
    public const string CapabilityId = "asset.inspection.scoreAndRehab.run";

    /// <summary>
    /// Null only when built with the parameterless constructor. Preview and Run then return the
    /// Blocked result instead of throwing.
    /// </summary>
    private readonly ISewerInspectionScoreAndRehabActionRunner? _runner;

    /// <summary>
    /// Initializes a handler for host-supplied Score and Rehab execution.
    /// </summary>
    public SewerInspectionScoreAndRehabActionHandler()
    {
    }

    /// <summary>
    /// Initializes a handler with an explicit runner.
    /// </summary>
    /// <param name="runner">Concrete runner that can preview and execute the action.</param>
    public SewerInspectionScoreAndRehabActionHandler(ISewerInspectionScoreAndRehabActionRunner runner)
    {
        // Null is rejected, so a handler built with a runner never takes the Blocked path.
        _runner = runner ?? throw new System.ArgumentNullException(nameof(runner));
    }

    /// <inheritdoc />
    public bool CanHandle(string capabilityId)
    {
        // Ordinal, case-sensitive match: an id differing only in case gets NotSupported.
        return string.Equals(capabilityId, CapabilityId, System.StringComparison.Ordinal);
    }

    /// <inheritdoc />
    public ActionResult Preview(ActionPreviewRequest request)
    {
        // The id check comes before the runner check, so an unrelated capability gets NotSupported
        // even on a handler with no runner.
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        if (_runner == null)
        {
            return Blocked();
        }

        // A fresh request carries only the id, arguments and cancellation token to the runner. Any
        // other members of the incoming request take their defaults.
        var runnerResult = _runner.Preview(new ActionPreviewRequest
        {
            CapabilityId = request.CapabilityId,
            Arguments = request.Arguments,
            CancellationToken = request.CancellationToken
        });
        // Any non-success outcome from the runner is passed through as-is. The comparison is
        // ordinal, so "Success" with a capital is passed through too.
        if (!string.Equals(runnerResult.Outcome, "success", System.StringComparison.Ordinal))
        {
            return runnerResult;
        }

        // A success without this preview type is turned into NotReady, because Run's authorization
        // guard requires SewerInspectionScoreAndRehabActionPreview as the target type.
        if (runnerResult.Payload is not SewerInspectionScoreAndRehabActionPreview preview)
        {
            return ActionResult.NotReady(
                CapabilityId,
                "Score and Rehab preview did not resolve an executable target.");
        }

        // The preview object itself is the payload, and the message points the caller at its
        // ConfirmationToken for run_action.
        return ActionResult.Success(
            CapabilityId,
            nameof(SewerInspectionScoreAndRehabActionHandler),
            preview,
            "Score and Rehab is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    /// <inheritdoc />
    public ActionResult Confirm(ActionConfirmation request)
    {
        // Always Blocked, even with a runner. Execution is authorized through the preview's
        // confirmation token in Run, never through Confirm.
        return Blocked();
    }

    /// <inheritdoc />
    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        // Authorization is checked before the runner, so a request the guard refuses gets the
        // guard's result even when no runner exists.
        var authorizationResult = ActionExecutionAuthorizationGuard.Require<SewerInspectionScoreAndRehabActionPreview>(
            request,
            CapabilityId,
            out var previewTarget,
            out var authorizationContext);
        // A non-null result means the request was refused. The out values are relied on only when
        // it is null, hence the null-forgiving operators below.
        if (authorizationResult != null)
        {
            return authorizationResult;
        }

        if (_runner == null)
        {
            return Blocked();
        }

        // Last check before handing off to the runner. Cancellation here throws
        // OperationCanceledException rather than returning an ActionResult.
        request.CancellationToken.ThrowIfCancellationRequested();
        // The runner receives the original request plus the guard's preview target and context,
        // not a rebuilt request as in Preview.
        return _runner.Run(request, previewTarget!, authorizationContext!);
    }

    /// <summary>
    /// The payload flags accepted=false and blocked=true, so callers can tell a missing runner from
    /// other NotReady results.
    /// </summary>
    private static ActionResult Blocked()
    {
        return ActionResult.NotReady(
            CapabilityId,
            "Score and Rehab direct action execution requires a host action runner.",
            new { accepted = false, blocked = true });
    }
}

/// <summary>
/// Handles the migrated CCTV validation action.
/// </summary>
public sealed class SewerInspectionValidateActionHandler : IActionHandler
{
    /// <summary>
    /// Public action capability identifier.
    /// </summary>
    public const string CapabilityId = "asset.inspection.validate.run";

    /// <summary>
    /// Same preview/run flow as the Score and Rehab handler. Only the id, preview type and messages
    /// differ.
    /// </summary>
    private readonly ISewerInspectionValidateActionRunner? _runner;

    /// <summary>
    /// Initializes a handler for host-supplied validation execution.
    /// </summary>
    public SewerInspectionValidateActionHandler()
    {
    }

    /// <summary>
    /// Initializes a handler with an explicit runner.
    /// </summary>
    /// <param name="runner">Concrete runner that can preview and execute validation.</param>
    public SewerInspectionValidateActionHandler(ISewerInspectionValidateActionRunner runner)
    {
        _runner = runner ?? throw new System.ArgumentNullException(nameof(runner));
    }

    /// <inheritdoc />
    public bool CanHandle(string capabilityId)
    {
        return string.Equals(capabilityId, CapabilityId, System.StringComparison.Ordinal);
    }

    /// <inheritdoc />
    public ActionResult Preview(ActionPreviewRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        if (_runner == null)
        {
            return Blocked();
        }

        var runnerResult = _runner.Preview(new ActionPreviewRequest
        {
            CapabilityId = request.CapabilityId,
            Arguments = request.Arguments,
            CancellationToken = request.CancellationToken
        });
        if (!string.Equals(runnerResult.Outcome, "success", System.StringComparison.Ordinal))
        {
            return runnerResult;
        }

        // Run authorizes against SewerInspectionValidateActionPreview, so any other payload type
        // stops here as NotReady.
        if (runnerResult.Payload is not SewerInspectionValidateActionPreview preview)
        {
            return ActionResult.NotReady(
                CapabilityId,
                "CCTV inspection validation preview did not resolve an executable target.");
        }

        return ActionResult.Success(
            CapabilityId,
            nameof(SewerInspectionValidateActionHandler),
            preview,
            "CCTV inspection validation is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    /// <inheritdoc />
    public ActionResult Confirm(ActionConfirmation request)
    {
        // Always Blocked. Execution goes through the preview's token and Run.
        return Blocked();
    }

    /// <inheritdoc />
    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        var authorizationResult = ActionExecutionAuthorizationGuard.Require<SewerInspectionValidateActionPreview>(
            request,
            CapabilityId,
            out var previewTarget,
            out var authorizationContext);
        if (authorizationResult != null)
        {
            return authorizationResult;
        }

        if (_runner == null)
        {
            return Blocked();
        }

        request.CancellationToken.ThrowIfCancellationRequested();
        return _runner.Run(request, previewTarget!, authorizationContext!);
    }

    private static ActionResult Blocked()
    {
        return ActionResult.NotReady(
            CapabilityId,
            "CCTV inspection validation direct action execution requires a host action runner.",
            new { accepted = false, blocked = true });
    }
}

/// <summary>
/// Handles the migrated CCTV defect drawing action.
/// </summary>
public sealed class SewerInspectionDrawDefectsActionHandler : IActionHandler
{
    /// <summary>
    /// Public action capability identifier.
    /// </summary>
    public const string CapabilityId = "asset.inspection.drawDefects.run";

    /// <summary>
    /// Same preview/run flow as the other two handlers, keyed to the draw-defects id and preview
    /// type.
    /// </summary>
    private readonly ISewerInspectionDrawDefectsActionRunner? _runner;

    /// <summary>
    /// Initializes a handler for host-supplied defect drawing execution.
    /// </summary>
    public SewerInspectionDrawDefectsActionHandler()
    {
    }

    /// <summary>
    /// Initializes a handler with an explicit runner.
    /// </summary>
    /// <param name="runner">Concrete runner that can preview and execute defect drawing.</param>
    public SewerInspectionDrawDefectsActionHandler(ISewerInspectionDrawDefectsActionRunner runner)
    {
        _runner = runner ?? throw new System.ArgumentNullException(nameof(runner));
    }

    /// <inheritdoc />
    public bool CanHandle(string capabilityId)
    {
        return string.Equals(capabilityId, CapabilityId, System.StringComparison.Ordinal);
    }

    /// <inheritdoc />
    public ActionResult Preview(ActionPreviewRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        if (_runner == null)
        {
            return Blocked();
        }

        // Scope and selection reach the runner only inside Arguments. This handler never reads
        // them.
        var runnerResult = _runner.Preview(new ActionPreviewRequest
        {
            CapabilityId = request.CapabilityId,
            Arguments = request.Arguments,
            CancellationToken = request.CancellationToken
        });
        if (!string.Equals(runnerResult.Outcome, "success", System.StringComparison.Ordinal))
        {
            return runnerResult;
        }

        if (runnerResult.Payload is not SewerInspectionDrawDefectsActionPreview preview)
        {
            return ActionResult.NotReady(
                CapabilityId,
                "CCTV defect drawing preview did not resolve an executable target.");
        }

        return ActionResult.Success(
            CapabilityId,
            nameof(SewerInspectionDrawDefectsActionHandler),
            preview,
            "CCTV defect drawing is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    /// <inheritdoc />
    public ActionResult Confirm(ActionConfirmation request)
    {
        return Blocked();
    }

    /// <inheritdoc />
    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        var authorizationResult = ActionExecutionAuthorizationGuard.Require<SewerInspectionDrawDefectsActionPreview>(
            request,
            CapabilityId,
            out var previewTarget,
            out var authorizationContext);
        if (authorizationResult != null)
        {
            return authorizationResult;
        }

        if (_runner == null)
        {
            return Blocked();
        }

        request.CancellationToken.ThrowIfCancellationRequested();
        return _runner.Run(request, previewTarget!, authorizationContext!);
    }

    private static ActionResult Blocked()
    {
        return ActionResult.NotReady(
            CapabilityId,
            "CCTV defect drawing direct action execution requires a host action runner.",
            new { accepted = false, blocked = true });
    }
}

/// <summary>
/// Confirmation target returned by Score and Rehab preview.
/// </summary>
public sealed class SewerInspectionScoreAndRehabActionPreview :
    IExecutionAuthorizationTarget
{
    /// <summary>Action name selected by the caller.</summary>
    public string Action { get; init; } = "scoreAndRehab";
    /// <summary>Selected action domain.</summary>
    public string Domain { get; init; } = "sewer";
    /// <summary>Owning UI root.</summary>
    public string UiRoot { get; init; } = "inspection";
    /// <summary>Canonical service source class.</summary>
    public string Source { get; init; } = "CyneTra.AssetModule.ServiceInspection.SewerInspectionWorkflow";
    /// <summary>Whether this action directly modifies host data.</summary>
    public bool DirectRunAvailable { get; init; } = true;
    /// <summary>Selected asset kind.</summary>
    public string AssetKind { get; init; } = string.Empty;
    /// <summary>Inspection name whose rows will be scored.</summary>
    public string InspectionName { get; init; } = string.Empty;
    /// <summary>Inspection rows included in the prepared Score and Rehab dataset.</summary>
    public int InspectionCount { get; init; }
    /// <summary>Project name from the host environment.</summary>
    public string ProjectName { get; init; } = string.Empty;
    /// <summary>Active scenario from the host environment.</summary>
    public string ActiveScenario { get; init; } = string.Empty;
    /// <summary>DraftRehab JSON file that will be updated.</summary>
    public string DraftRehabFile { get; init; } = string.Empty;
    /// <summary>Digest of the prepared inspection dataset.</summary>
    public string DatasetDigest { get; init; } = string.Empty;
    /// <summary>Action risk classification.</summary>
    public string Risk { get; init; } = "mutatingAction";
    /// <summary>Whether host approval is required before execution.</summary>
    public bool RequiresHostApproval { get; init; }
    /// <summary>Side effects disclosed to approvers and logs.</summary>
    public string[] SideEffects { get; init; } =
    [
        "links pipe IDs for pipe inspections",
        "updates inspection score fields",
        "saves inspection DB records",
        "writes DraftRehab JSON"
    ];

    /// <summary>Short-lived confirmation token returned from preview.</summary>
    public string ConfirmationToken { get; set; } = string.Empty;
    /// <summary>Projection expiry timestamp.</summary>
    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// Kept out of serialized output and out of the fingerprint. DatasetDigest is the fingerprinted
    /// field that ties approval to this dataset.
    /// </summary>
    [JsonIgnore]
    /// <summary>Prepared dataset JSON captured during preview for deterministic execution.</summary>
    public string PreparedDatasetJson { get; init; } = string.Empty;

    /// <summary>Structured execution preview captured by authorization service.</summary>
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }

    /// <summary>Deterministic JSON of the fields that affect execution safety.</summary>
    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>Computes the fingerprint from stable action safety fields.</summary>
    public string GetConfirmationFingerprint()
    {
        // Anonymous-type member order fixes the JSON property order, so reordering, adding or
        // removing a member changes the fingerprint string. SideEffects is included, so editing
        // the disclosed list also changes it. ConfirmationToken, ExpiresAt, ExecutionPreview and
        // PreparedDatasetJson are left out, so setting the authorization after preview leaves it
        // unchanged.
        return JsonSerializer.Serialize(new
        {
            Action,
            Domain,
            UiRoot,
            Source,
            DirectRunAvailable,
            AssetKind,
            InspectionName,
            InspectionCount,
            ProjectName,
            ActiveScenario,
            DraftRehabFile,
            DatasetDigest,
            Risk,
            RequiresHostApproval,
            SideEffects
        });
    }

    /// <summary>
    /// The authorization target is the fingerprint parsed back into a JsonElement, so it holds
    /// exactly the fingerprinted fields.
    /// </summary>
    object? IExecutionAuthorizationTarget.GetAuthorizationTarget() =>
        JsonSerializer.Deserialize<JsonElement>(GetConfirmationFingerprint());

    /// <summary>
    /// Explicit implementation: only code holding the interface can call this, and it is the only
    /// writer of ExecutionPreview.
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

/// <summary>
/// Confirmation target returned by CCTV validation preview.
/// </summary>
public sealed class SewerInspectionValidateActionPreview :
    IExecutionAuthorizationTarget
{
    /// <summary>Action name selected by the caller.</summary>
    public string Action { get; init; } = "validate";
    /// <summary>Selected action domain.</summary>
    public string Domain { get; init; } = "sewer";
    /// <summary>Owning UI root.</summary>
    public string UiRoot { get; init; } = "inspection";
    /// <summary>Canonical service source class.</summary>
    public string Source { get; init; } = "CyneTra.AssetModule.Pipe.frmPipeInspection Validate / PipeInspectionValidationService";
    /// <summary>Whether this action directly modifies host data.</summary>
    public bool DirectRunAvailable { get; init; } = true;
    /// <summary>Selected asset kind.</summary>
    public string AssetKind { get; init; } = "pipe";
    /// <summary>Inspection name whose loaded pipe rows will be validated.</summary>
    public string InspectionName { get; init; } = string.Empty;
    /// <summary>Inspection rows included in the prepared validation dataset.</summary>
    public int InspectionCount { get; init; }
    /// <summary>Project name from the host environment.</summary>
    public string ProjectName { get; init; } = string.Empty;
    /// <summary>Active scenario from the host environment.</summary>
    public string ActiveScenario { get; init; } = string.Empty;
    /// <summary>Digest of the prepared inspection dataset.</summary>
    public string DatasetDigest { get; init; } = string.Empty;
    /// <summary>Action risk classification.</summary>
    public string Risk { get; init; } = "mutatingAction";
    /// <summary>Whether host approval is required before execution.</summary>
    public bool RequiresHostApproval { get; init; }
    /// <summary>Whether validation publishes results to the verification message surface.</summary>
    public bool PublishVerificationMessages { get; init; } = true;
    /// <summary>Whether validation saves inspection DB records.</summary>
    public bool SaveInspectionRecords { get; init; } = true;
    /// <summary>Side effects disclosed to approvers and logs.</summary>
    public string[] SideEffects { get; init; } =
    [
        "links pipe IDs for pipe inspections",
        "publishes inspection warnings to the Verification tab",
        "saves inspection DB records"
    ];

    /// <summary>Short-lived confirmation token returned from preview.</summary>
    public string ConfirmationToken { get; set; } = string.Empty;
    /// <summary>Projection expiry timestamp.</summary>
    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// Excluded from serialization and from the fingerprint, as in Score and Rehab. DatasetDigest
    /// binds it.
    /// </summary>
    [JsonIgnore]
    /// <summary>Prepared dataset JSON captured during preview for deterministic execution.</summary>
    public string PreparedDatasetJson { get; init; } = string.Empty;

    /// <summary>Structured execution preview captured by authorization service.</summary>
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }

    /// <summary>Deterministic JSON of the fields that affect execution safety.</summary>
    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>Computes the fingerprint from stable action safety fields.</summary>
    public string GetConfirmationFingerprint()
    {
        // Unlike Score and Rehab, the publish and save flags are fingerprinted, so changing either
        // one yields a different fingerprint. There is no DraftRehabFile here.
        return JsonSerializer.Serialize(new
        {
            Action,
            Domain,
            UiRoot,
            Source,
            DirectRunAvailable,
            AssetKind,
            InspectionName,
            InspectionCount,
            ProjectName,
            ActiveScenario,
            DatasetDigest,
            Risk,
            RequiresHostApproval,
            PublishVerificationMessages,
            SaveInspectionRecords,
            SideEffects
        });
    }

    object? IExecutionAuthorizationTarget.GetAuthorizationTarget() =>
        JsonSerializer.Deserialize<JsonElement>(GetConfirmationFingerprint());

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

/// <summary>
/// Confirmation target returned by CCTV defect drawing preview.
/// </summary>
public sealed class SewerInspectionDrawDefectsActionPreview :
    IExecutionAuthorizationTarget
{
    /// <summary>Action name selected by the caller.</summary>
    public string Action { get; init; } = "drawDefects";
    /// <summary>Selected action domain.</summary>
    public string Domain { get; init; } = "sewer";
    /// <summary>Owning UI root.</summary>
    public string UiRoot { get; init; } = "inspection";
    /// <summary>Canonical service source class.</summary>
    public string Source { get; init; } = "CyneTra.AssetModule.Pipe.frmPipeInspection Draw Defects / InspectionUtl.CreatePipeDefectsAsync";
    /// <summary>Whether this action directly modifies host data.</summary>
    public bool DirectRunAvailable { get; init; } = true;
    /// <summary>Selected asset kind.</summary>
    public string AssetKind { get; init; } = "pipe";
    /// <summary>Inspection name whose loaded rows will drive defect drawing.</summary>
    public string InspectionName { get; init; } = string.Empty;
    /// <summary>Inspection rows included in the prepared defect dataset.</summary>
    public int InspectionCount { get; init; }
    /// <summary>Project name from the host environment.</summary>
    public string ProjectName { get; init; } = string.Empty;
    /// <summary>Active scenario from the host environment.</summary>
    public string ActiveScenario { get; init; } = string.Empty;
    public const string AllPipesScope = "allPipes";
    public const string SelectedPipesScope = "selectedPipes";
    /// <summary>Defect drawing scope selected by the caller.</summary>
    public string Scope { get; init; } = AllPipesScope;
    /// <summary>Whether selected pipes should be honored by defect drawing.</summary>
    public bool UseSelection { get; init; } = true;
    /// <summary>Total asset rows visible to the workflow before target resolution.</summary>
    public int AssetCount { get; init; }
    /// <summary>Number of current selected asset rows seen by target resolution.</summary>
    public int SelectedAssetCount { get; init; }
    /// <summary>Pipe layer used by the host workflow for map feature matching.</summary>
    public string PipeLayer { get; init; } = string.Empty;
    /// <summary>Identifier field used by the host workflow for map feature matching.</summary>
    public string PipeIdField { get; init; } = string.Empty;
    /// <summary>Digest of the prepared inspection dataset.</summary>
    public string DatasetDigest { get; init; } = string.Empty;
    /// <summary>Pipe IDs whose inspection/line joins will be used for defect drawing.</summary>
    public IReadOnlyList<string> TargetAssetIds { get; init; } = [];
    /// <summary>Target rows resolved for defect drawing.</summary>
    [JsonIgnore]
    public IReadOnlyList<SewerInspectionDrawDefectsTarget> TargetRows { get; init; } = [];
    /// <summary>Action risk classification.</summary>
    public string Risk { get; init; } = "mutatingAction";
    /// <summary>Whether host approval is required before execution.</summary>
    public bool RequiresHostApproval { get; init; }
    /// <summary>Map layers that may be replaced live by defect drawing.</summary>
    public string[] MapLayers { get; init; } =
    [
        "Pipe Inspections",
        "Pipe Defects",
        "Connections",
        "Continous"
    ];
    /// <summary>Feature classes that may be created or recreated by defect drawing.</summary>
    public string[] FeatureClasses { get; init; } =
    [
        "DefectPoint",
        "DefectConnection",
        "DefectContinous"
    ];
    /// <summary>Side effects disclosed to approvers and logs.</summary>
    public string[] SideEffects { get; init; } =
    [
        "creates or updates Pipe Inspections map layers",
        "deletes and recreates pipe defect map features",
        "writes DefectPoint, DefectConnection, and DefectContinous feature classes"
    ];

    /// <summary>Short-lived confirmation token returned from preview.</summary>
    public string ConfirmationToken { get; set; } = string.Empty;
    /// <summary>Projection expiry timestamp.</summary>
    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// Excluded like the other prepared datasets. DatasetDigest, TargetAssetIds and TargetRows
    /// carry the fingerprinted identity.
    /// </summary>
    [JsonIgnore]
    /// <summary>Prepared dataset JSON captured during preview for deterministic execution.</summary>
    public string PreparedDatasetJson { get; init; } = string.Empty;

    /// <summary>Structured execution preview captured by authorization service.</summary>
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }

    /// <summary>Deterministic JSON of the fields that affect execution safety.</summary>
    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>Computes the fingerprint from stable action safety fields.</summary>
    public string GetConfirmationFingerprint()
    {
        // TargetRows is included even though its property is JsonIgnore. The attribute does not
        // carry over to the anonymous member, so the rows are serialized into the fingerprint
        // while staying out of the preview JSON. Selection counts, pipe layer and id field, and
        // the map-layer and feature-class lists are fingerprinted as well, so any change to them
        // alters the fingerprint.
        return JsonSerializer.Serialize(new
        {
            Action,
            Domain,
            UiRoot,
            Source,
            DirectRunAvailable,
            AssetKind,
            InspectionName,
            InspectionCount,
            ProjectName,
            ActiveScenario,
            Scope,
            UseSelection,
            AssetCount,
            SelectedAssetCount,
            PipeLayer,
            PipeIdField,
            DatasetDigest,
            TargetAssetIds,
            TargetRows,
            Risk,
            RequiresHostApproval,
            MapLayers,
            FeatureClasses,
            SideEffects
        });
    }

    /// <summary>
    /// Parsed from the same fingerprint, so TargetRows also appears in the authorization target.
    /// </summary>
    object? IExecutionAuthorizationTarget.GetAuthorizationTarget() =>
        JsonSerializer.Deserialize<JsonElement>(GetConfirmationFingerprint());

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
