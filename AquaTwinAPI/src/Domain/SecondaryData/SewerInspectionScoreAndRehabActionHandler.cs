/*
 * Guards the Score and Rehab workflow with the same token protocol as the other inspection
 * handlers. Preview gets a SewerInspectionScoreAndRehabActionPreview from the host runner and
 * issues a five-minute token bound to the arguments and that payload's fingerprint. Run builds the
 * preview again, consumes the token and hands the request to the runner. With no runner Preview
 * and Run answer Blocked, and Confirm, Cancel and GetStatus never reach a runner.
 */
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class SewerInspectionScoreAndRehabActionHandler : IActionHandler
{
    /// <summary>
    /// CanHandle matches this ordinally; the capability provider advertises the same constant.
    /// </summary>
    public const string CapabilityId = "asset.inspection.scoreAndRehab.run";
    private static readonly TimeSpan PreviewTokenTtl = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Optional host runner; null leaves the handler permanently in the Blocked state.
    /// </summary>
    private readonly ISewerInspectionScoreAndRehabActionRunner? _runner;
    private readonly IActionPreviewStore _previewStore;

    /// <summary>
    /// Both public constructors give the handler its own in-memory store, so tokens stay in this
    /// instance's store.
    /// </summary>
    public SewerInspectionScoreAndRehabActionHandler()
        : this(null, new InMemoryActionPreviewStore())
    {
    }

    public SewerInspectionScoreAndRehabActionHandler(ISewerInspectionScoreAndRehabActionRunner? runner)
        : this(runner, new InMemoryActionPreviewStore())
    {
    }

    /// <summary>
    /// Internal entry point for injecting a store; a null store throws, a null runner is allowed.
    /// </summary>
    internal SewerInspectionScoreAndRehabActionHandler(
        ISewerInspectionScoreAndRehabActionRunner? runner,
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

        // Runner failures pass through untouched and issue no token.
        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
        {
            return result;
        }

        // A success without this payload type, null included, returns NotReady instead of a token.
        if (result.Payload is not SewerInspectionScoreAndRehabActionPreview payload)
        {
            return ActionResult.NotReady(CapabilityId, "Score and Rehab preview did not resolve an executable target.");
        }

        // Binds the token to the capability id, the original arguments and the fingerprint,
        // expiring after the five-minute lifetime.
        var token = _previewStore.Issue(CapabilityId, request.Arguments, payload.GetConfirmationFingerprint(), PreviewTokenTtl);
        payload.ConfirmationToken = token.ConfirmationToken;
        payload.ExpiresAt = token.ExpiresAt;

        return ActionResult.Success(
            CapabilityId,
            "SewerInspectionScoreAndRehabActionHandler",
            payload,
            "Score and Rehab is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    /// <summary>
    /// There is no separate confirmation step; approval is given by presenting the token to Run.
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

        // Re-previewing means that a change since Preview, such as InspectionCount 40 becoming 42,
        // yields a different fingerprint before the token is checked.
        var result = _runner.Preview(new ActionPreviewRequest
        {
            CapabilityId = request.CapabilityId,
            Arguments = request.Arguments
        });

        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
        {
            return result;
        }

        if (result.Payload is not SewerInspectionScoreAndRehabActionPreview payload)
        {
            return ActionResult.NotReady(CapabilityId, "Score and Rehab run did not resolve an executable target.");
        }

        // The token is presented with the run's own arguments, so the store also sees whether they
        // match the ones it was issued for.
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
    /// There is no background job to poll, because Run returns the final result.
    /// </summary>
    public ActionResult GetStatus(ActionStatusRequest request)
    {
        return ActionResult.InvalidRequest(CapabilityId, "Score and Rehab runs synchronously; run_action returns the final result.");
    }

    public ActionResult Cancel(ActionCancelRequest request)
    {
        return Blocked();
    }

    private static ActionResult Blocked()
    {
        return ActionResult.NotReady(
            CapabilityId,
            "Score and Rehab direct action execution requires a host action runner.",
            new
            {
                hostExecutionImplemented = false,
                guardedByApproval = true
            });
    }
}

/// <summary>
/// Unlike the Draw Defects preview, AssetKind defaults to empty and there are no layer lists;
/// DraftRehabFile is in the fingerprint, so a different output path at run time gives a different
/// fingerprint.
/// </summary>
public sealed class SewerInspectionScoreAndRehabActionPreview
{
    public string Action { get; init; } = "scoreAndRehab";

    public string Domain { get; init; } = "sewer";

    public string UiRoot { get; init; } = "inspection";

    public string Source { get; init; } = "CyneTra.AssetModule.ServiceInspection.SewerInspectionWorkflow";

    public bool DirectRunAvailable { get; init; } = true;

    public string AssetKind { get; init; } = string.Empty;

    public string InspectionName { get; init; } = string.Empty;

    public int InspectionCount { get; init; }

    public string ProjectName { get; init; } = string.Empty;

    public string ActiveScenario { get; init; } = string.Empty;

    public string DraftRehabFile { get; init; } = string.Empty;

    public string Risk { get; init; } = "mutatingAction";

    public string[] SideEffects { get; init; } = new[]
    {
        "links pipe IDs for pipe inspections",
        "updates inspection score fields",
        "saves inspection DB records",
        "writes DraftRehab JSON"
    };

    public bool RequiresHostApproval { get; init; }

    /// <summary>
    /// Settable because the handler stamps it after the runner returns the payload.
    /// </summary>
    public string ConfirmationToken { get; set; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; set; }

    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>
    /// Property order fixes the JSON string; ConfirmationToken, ExpiresAt and
    /// ConfirmationFingerprint are left out, so the value is the same before and after stamping.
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
            DraftRehabFile,
            Risk,
            RequiresHostApproval,
            SideEffects
        });
    }
}
