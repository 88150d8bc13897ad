/*
 * Guards the Draw Defects action behind a preview-then-run protocol that uses a confirmation
 * token. Preview asks the host runner for a SewerInspectionDrawDefectsActionPreview. It then
 * issues a token from the preview store, bound to the capability id, the arguments and the
 * payload's fingerprint, and stamps the token and its expiry on the returned payload. Run previews
 * again, has the store consume the token against the fresh fingerprint, and only then calls the
 * runner's Run. Without a runner Preview and Run return Blocked; Confirm and Cancel always do, and
 * GetStatus always answers InvalidRequest.
 */
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class SewerInspectionDrawDefectsActionHandler : IActionHandler
{
    /// <summary>
    /// Must equal the id the capability provider advertises; CanHandle compares ordinally, so a
    /// case difference is rejected.
    /// </summary>
    public const string CapabilityId = "asset.inspection.drawDefects.run";
    /// <summary>
    /// Passed to the store as the lifetime of each token issued by Preview.
    /// </summary>
    private static readonly TimeSpan PreviewTokenTtl = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Null when no host runner is supplied, which turns Preview and Run into the Blocked result.
    /// </summary>
    private readonly ISewerInspectionDrawDefectsActionRunner? _runner;
    private readonly IActionPreviewStore _previewStore;

    /// <summary>
    /// Each public constructor creates its own in-memory store, so tokens live in a store owned by
    /// this handler instance.
    /// </summary>
    public SewerInspectionDrawDefectsActionHandler()
        : this(null, new InMemoryActionPreviewStore())
    {
    }

    public SewerInspectionDrawDefectsActionHandler(ISewerInspectionDrawDefectsActionRunner? runner)
        : this(runner, new InMemoryActionPreviewStore())
    {
    }

    /// <summary>
    /// Internal so another store can be injected; the store is required, the runner may be null.
    /// </summary>
    internal SewerInspectionDrawDefectsActionHandler(
        ISewerInspectionDrawDefectsActionRunner? runner,
        IActionPreviewStore previewStore)
    {
        _runner = runner;
        _previewStore = previewStore ?? throw new ArgumentNullException(nameof(previewStore));
    }

    public bool CanHandle(string capabilityId)
    {
        return string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Runner failures are returned unchanged, so the host's outcome and message reach the caller
    /// as produced.
    /// </summary>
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

        // Forwards only the capability id and arguments in a new request object.
        var result = _runner.Preview(new ActionPreviewRequest
        {
            CapabilityId = request.CapabilityId,
            Arguments = request.Arguments
        });

        // Any outcome other than the exact string success ends here, and no token is issued.
        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
        {
            return result;
        }

        // A success whose payload is not this preview type, including a null payload, becomes
        // NotReady, so no token is issued for an unknown target.
        if (result.Payload is not SewerInspectionDrawDefectsActionPreview payload)
        {
            return ActionResult.NotReady(CapabilityId, "CCTV defect drawing preview did not resolve an executable target.");
        }

        // The fingerprint is taken before the token fields are set, and it leaves out
        // ConfirmationToken and ExpiresAt, so stamping them does not change what the token is
        // bound to.
        var token = _previewStore.Issue(CapabilityId, request.Arguments, payload.GetConfirmationFingerprint(), PreviewTokenTtl);
        payload.ConfirmationToken = token.ConfirmationToken;
        payload.ExpiresAt = token.ExpiresAt;

        return ActionResult.Success(
            CapabilityId,
            "SewerInspectionDrawDefectsActionHandler",
            payload,
            "CCTV defect drawing is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    public ActionResult Confirm(ActionConfirmation request)
    {
        return Blocked();
    }

    /// <summary>
    /// Does not rely on the payload from preview time; the runner previews again so the token is
    /// checked against current state.
    /// </summary>
    public ActionResult Run(ActionRunRequest request)
    {
        if (_runner == null)
        {
            return Blocked();
        }

        var result = _runner.Preview(new ActionPreviewRequest
        {
            CapabilityId = request.CapabilityId,
            Arguments = request.Arguments
        });

        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
        {
            return result;
        }

        if (result.Payload is not SewerInspectionDrawDefectsActionPreview payload)
        {
            return ActionResult.NotReady(CapabilityId, "CCTV defect drawing run did not resolve an executable target.");
        }

        // Consume gets the recomputed fingerprint: if AssetCount was 120 at preview and 121 now,
        // the serialized string differs from the one bound to the token. An invalid result becomes
        // InvalidRequest with the store's message.
        var consumption = _previewStore.Consume(
            CapabilityId,
            request.ConfirmationToken,
            request.Arguments,
            payload.GetConfirmationFingerprint());

        if (!consumption.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, consumption.Message);
        }

        // The caller's run request, token included, goes to the runner as is.
        return _runner.Run(request);
    }

    public ActionResult GetStatus(ActionStatusRequest request)
    {
        return ActionResult.InvalidRequest(CapabilityId, "CCTV defect drawing runs synchronously; run_action returns the final result.");
    }

    public ActionResult Cancel(ActionCancelRequest request)
    {
        return Blocked();
    }

    /// <summary>
    /// Static and argument-free, so every blocked path returns the same NotReady details.
    /// </summary>
    private static ActionResult Blocked()
    {
        return ActionResult.NotReady(
            CapabilityId,
            "CCTV defect drawing direct action execution requires a host action runner.",
            new
            {
                hostExecutionImplemented = false,
                guardedByApproval = true
            });
    }
}

/// <summary>
/// Payload produced by the runner's preview; the handler fills ConfirmationToken and ExpiresAt, and
/// the remaining properties feed the fingerprint.
/// </summary>
public sealed class SewerInspectionDrawDefectsActionPreview
{
    public string Action { get; init; } = "drawDefects";

    public string Domain { get; init; } = "sewer";

    public string UiRoot { get; init; } = "inspection";

    public string Source { get; init; } = "CyneTra.AssetModule.Pipe.frmPipeInspection Draw Defects / InspectionUtl.CreatePipeDefectsAsync";

    public bool DirectRunAvailable { get; init; } = true;

    public string AssetKind { get; init; } = "pipe";

    public string InspectionName { get; init; } = string.Empty;

    public int InspectionCount { get; init; }

    public string ProjectName { get; init; } = string.Empty;

    public string ActiveScenario { get; init; } = string.Empty;

    public string Scope { get; init; } = "allPipes";

    public bool UseSelection { get; init; } = true;

    public int AssetCount { get; init; }

    public int SelectedAssetCount { get; init; }

    public string PipeLayer { get; init; } = string.Empty;

    public string PipeIdField { get; init; } = string.Empty;

    public string Risk { get; init; } = "mutatingAction";

    /// <summary>
    /// These default arrays are part of the fingerprint, so changing the literals changes the
    /// fingerprint of every preview.
    /// </summary>
    public string[] MapLayers { get; init; } = new[]
    {
        "Pipe Inspections",
        "Pipe Defects",
        "Connections",
        "Continous"
    };

    public string[] FeatureClasses { get; init; } = new[]
    {
        "DefectPoint",
        "DefectConnection",
        "DefectContinous"
    };

    public string[] SideEffects { get; init; } = new[]
    {
        "creates or updates Pipe Inspections map layers",
        "deletes and recreates pipe defect map features",
        "writes DefectPoint, DefectConnection, and DefectContinous feature classes"
    };

    public bool RequiresHostApproval { get; init; }

    /// <summary>
    /// Settable, unlike the init-only properties, because the handler fills it after the runner
    /// builds the payload.
    /// </summary>
    public string ConfirmationToken { get; set; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// JsonIgnore keeps this computed value out of the serialized payload.
    /// </summary>
    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>
    /// Serializes an anonymous object with System.Text.Json. Property order follows this
    /// initializer and arrays serialize element by element, so reordering properties or array items
    /// changes the string even when the values are equal.
    /// </summary>
    public string GetConfirmationFingerprint()
    {
        return System.Text.Json.JsonSerializer.Serialize(new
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
            Risk,
            RequiresHostApproval,
            MapLayers,
            FeatureClasses,
            SideEffects
        });
    }
}
