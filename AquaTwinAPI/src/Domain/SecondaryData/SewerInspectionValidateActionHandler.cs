/*
 * Guards the CCTV Validate workflow with a preview, a short-lived token and a run. Preview takes a
 * SewerInspectionValidateActionPreview from the host runner and records a token in the preview
 * store. The token is tied to the capability id, the arguments and the payload's fingerprint, and
 * lasts five minutes. Run repeats the runner's preview, consumes the token against the new
 * fingerprint and only then calls the runner's Run. With no runner Preview and Run return Blocked;
 * Confirm and Cancel always do, and GetStatus always returns InvalidRequest.
 */
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class SewerInspectionValidateActionHandler : IActionHandler
{
    /// <summary>
    /// Ordinal id checked by CanHandle and advertised by the capability provider.
    /// </summary>
    public const string CapabilityId = "asset.inspection.validate.run";
    private static readonly TimeSpan PreviewTokenTtl = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Null when constructed without a host runner, which blocks Preview and Run.
    /// </summary>
    private readonly ISewerInspectionValidateActionRunner? _runner;
    private readonly IActionPreviewStore _previewStore;

    /// <summary>
    /// Public constructors each create a separate in-memory store for this instance's tokens.
    /// </summary>
    public SewerInspectionValidateActionHandler()
        : this(null, new InMemoryActionPreviewStore())
    {
    }

    public SewerInspectionValidateActionHandler(ISewerInspectionValidateActionRunner? runner)
        : this(runner, new InMemoryActionPreviewStore())
    {
    }

    /// <summary>
    /// Injection point for the store; the store must be non-null, the runner may be null.
    /// </summary>
    internal SewerInspectionValidateActionHandler(
        ISewerInspectionValidateActionRunner? runner,
        IActionPreviewStore previewStore)
    {
        _runner = runner;
        _previewStore = previewStore ?? throw new ArgumentNullException(nameof(previewStore));
    }

    public bool CanHandle(string capabilityId)
    {
        return string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);
    }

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

        var result = _runner.Preview(new ActionPreviewRequest
        {
            CapabilityId = request.CapabilityId,
            Arguments = request.Arguments
        });

        // Anything other than an exact success outcome from the runner is returned as is, with no
        // token.
        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
        {
            return result;
        }

        // A success carrying some other payload, or none, becomes NotReady, so no token exists for
        // it.
        if (result.Payload is not SewerInspectionValidateActionPreview payload)
        {
            return ActionResult.NotReady(CapabilityId, "CCTV inspection validation preview did not resolve an executable target.");
        }

        // Fingerprint first, then the token fields: the fingerprint omits ConfirmationToken and
        // ExpiresAt, so setting them afterwards keeps the bound value intact.
        var token = _previewStore.Issue(CapabilityId, request.Arguments, payload.GetConfirmationFingerprint(), PreviewTokenTtl);
        payload.ConfirmationToken = token.ConfirmationToken;
        payload.ExpiresAt = token.ExpiresAt;

        return ActionResult.Success(
            CapabilityId,
            "SewerInspectionValidateActionHandler",
            payload,
            "CCTV inspection validation is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    /// <summary>
    /// Approval is given by passing the token to Run, so Confirm only reports Blocked.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request)
    {
        return Blocked();
    }

    public ActionResult Run(ActionRunRequest request)
    {
        if (_runner == null)
        {
            return Blocked();
        }

        // Previews afresh instead of trusting preview-time data, so a change such as
        // InspectionCount 15 becoming 16 alters the fingerprint the store receives.
        var result = _runner.Preview(new ActionPreviewRequest
        {
            CapabilityId = request.CapabilityId,
            Arguments = request.Arguments
        });

        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
        {
            return result;
        }

        if (result.Payload is not SewerInspectionValidateActionPreview payload)
        {
            return ActionResult.NotReady(CapabilityId, "CCTV inspection validation run did not resolve an executable target.");
        }

        // The store receives token, run arguments and new fingerprint together; an invalid
        // consumption becomes InvalidRequest with its message.
        var consumption = _previewStore.Consume(
            CapabilityId,
            request.ConfirmationToken,
            request.Arguments,
            payload.GetConfirmationFingerprint());

        if (!consumption.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, consumption.Message);
        }

        return _runner.Run(request);
    }

    /// <summary>
    /// Validation runs synchronously, so there is never a status to report.
    /// </summary>
    public ActionResult GetStatus(ActionStatusRequest request)
    {
        return ActionResult.InvalidRequest(CapabilityId, "CCTV inspection validation runs synchronously; run_action returns the final result.");
    }

    public ActionResult Cancel(ActionCancelRequest request)
    {
        return Blocked();
    }

    /// <summary>
    /// Shared NotReady reply with fixed details for every path that lacks a runner.
    /// </summary>
    private static ActionResult Blocked()
    {
        return ActionResult.NotReady(
            CapabilityId,
            "CCTV inspection validation direct action execution requires a host action runner.",
            new
            {
                hostExecutionImplemented = false,
                guardedByApproval = true
            });
    }
}

/// <summary>
/// Preview payload filled by the runner; only ConfirmationToken and ExpiresAt are written by the
/// handler, and the other properties make up the fingerprint.
/// </summary>
public sealed class SewerInspectionValidateActionPreview
{
    public string Action { get; init; } = "validate";

    public string Domain { get; init; } = "sewer";

    public string UiRoot { get; init; } = "inspection";

    public string Source { get; init; } = "CyneTra.AssetModule.Pipe.frmPipeInspection Validate / PipeInspectionValidationService";

    public bool DirectRunAvailable { get; init; } = true;

    public string AssetKind { get; init; } = "pipe";

    public string InspectionName { get; init; } = string.Empty;

    public int InspectionCount { get; init; }

    public string ProjectName { get; init; } = string.Empty;

    public string ActiveScenario { get; init; } = string.Empty;

    public string Risk { get; init; } = "mutatingAction";

    /// <summary>
    /// Both flags default to true and are fingerprinted, so a runner that flips either one between
    /// preview and run produces a different fingerprint.
    /// </summary>
    public bool PublishVerificationMessages { get; init; } = true;

    public bool SaveInspectionRecords { get; init; } = true;

    public string[] SideEffects { get; init; } = new[]
    {
        "links pipe IDs for pipe inspections",
        "publishes inspection warnings to the Verification tab",
        "saves inspection DB records"
    };

    public bool RequiresHostApproval { get; init; }

    /// <summary>
    /// Settable because the handler stamps it after the runner has built the payload.
    /// </summary>
    public string ConfirmationToken { get; set; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; set; }

    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>
    /// Serializes the listed properties in this fixed order with System.Text.Json; SideEffects is
    /// compared element by element, so reordering its entries changes the result.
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
            Risk,
            RequiresHostApproval,
            PublishVerificationMessages,
            SaveInspectionRecords,
            SideEffects
        });
    }
}
