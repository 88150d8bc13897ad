/*
 * Runs the Water fire flow capacity curve action as preview then run, over an optional host runner
 * and a preview store. Preview validates the arguments, gets a preview from the runner and has the
 * store issue a short-lived token bound to the capability id, raw arguments and preview
 * fingerprint. Run parses and previews again, consumes the token with the new fingerprint, and
 * only then lets the runner execute. Confirm and Cancel always return the not-ready result, as do
 * Preview and Run for a matching id when no runner is set.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// In-process preview/run action handler for Water Fire Flow Capacity Curve.
/// Preview and Run require a host-provided runner; Run consumes the short-lived
/// token issued by Preview.
/// </summary>
public sealed class FireFlowCapacityCurveActionHandler : IActionHandler
{
    /// <summary>
    /// Compared ordinally and case-sensitively in CanHandle; any other id gets NotSupported from
    /// Preview and Run.
    /// </summary>
    public const string CapabilityId = "model.fireFlow.capacityCurve.run";
    /// <summary>
    /// Each token is issued with a five-minute lifetime.
    /// </summary>
    private static readonly TimeSpan PreviewTokenTtl = TimeSpan.FromMinutes(5);
    private readonly IFireFlowCapacityCurveActionRunner? _runner;
    private readonly IActionPreviewStore _previewStore;

    /// <summary>
    /// With no runner, every matching request is blocked, so this form cannot run anything.
    /// </summary>
    public FireFlowCapacityCurveActionHandler()
        : this(null, new InMemoryActionPreviewStore())
    {
    }

    public FireFlowCapacityCurveActionHandler(IFireFlowCapacityCurveActionRunner? runner)
        : this(runner, new InMemoryActionPreviewStore())
    {
    }

    /// <summary>
    /// Internal overload used to inject a store; a null store throws, a null runner is accepted.
    /// </summary>
    internal FireFlowCapacityCurveActionHandler(
        IFireFlowCapacityCurveActionRunner? runner,
        IActionPreviewStore previewStore)
    {
        _runner = runner;
        _previewStore = previewStore ?? throw new ArgumentNullException(nameof(previewStore));
    }

    public bool CanHandle(string capabilityId) =>
        string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

    public ActionResult Preview(ActionPreviewRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        if (_runner is null)
        {
            return Blocked();
        }

        var parsed = FireFlowCapacityCurveActionRequest.Parse(request.Arguments);
        if (!parsed.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage);
        }

        // Any runner outcome other than exactly "success" is returned unchanged, with no token
        // issued.
        var previewResult = _runner.Preview(parsed.Request);
        if (!string.Equals(previewResult.Outcome, "success", StringComparison.Ordinal))
        {
            return previewResult;
        }

        // A success whose payload is not a FireFlowCapacityCurveActionPreview is treated as not
        // ready, since there is no fingerprint to bind.
        if (previewResult.Payload is not FireFlowCapacityCurveActionPreview preview)
        {
            return ActionResult.NotReady(CapabilityId, "Fire Flow Capacity Curve preview did not resolve an executable target.");
        }

        // The token is bound to the raw arguments and the fingerprint, then copied onto the
        // preview so the caller can pass it to run_action.
        var token = _previewStore.Issue(CapabilityId, request.Arguments, preview.GetConfirmationFingerprint(), PreviewTokenTtl);
        preview.ConfirmationToken = token.ConfirmationToken;
        preview.ExpiresAt = token.ExpiresAt;
        return ActionResult.Success(
            CapabilityId,
            nameof(FireFlowCapacityCurveActionHandler),
            preview,
            "Fire Flow Capacity Curve is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    public ActionResult Confirm(ActionConfirmation request) => Blocked();

    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        if (_runner is null)
        {
            return Blocked();
        }

        var parsed = FireFlowCapacityCurveActionRequest.Parse(request.Arguments);
        if (!parsed.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage);
        }

        // Previewing again at run time means an invalid request or failed preview returns before
        // the token is consumed, and Consume gets a fingerprint of current state.
        var previewResult = _runner.Preview(parsed.Request);
        if (!string.Equals(previewResult.Outcome, "success", StringComparison.Ordinal))
        {
            return previewResult;
        }

        if (previewResult.Payload is not FireFlowCapacityCurveActionPreview preview)
        {
            return ActionResult.NotReady(CapabilityId, "Fire Flow Capacity Curve run did not resolve an executable target.");
        }

        var consumption = _previewStore.Consume(
            CapabilityId,
            request.ConfirmationToken,
            request.Arguments,
            preview.GetConfirmationFingerprint());
        if (!consumption.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, consumption.Message);
        }

        // Reached only when the store reports the consumption valid.
        return _runner.Run(parsed.Request);
    }

    /// <summary>
    /// No job is tracked, so every status query is rejected as invalid.
    /// </summary>
    public ActionResult GetStatus(ActionStatusRequest request) =>
        ActionResult.InvalidRequest(
            CapabilityId,
            "Fire Flow Capacity Curve runs synchronously; run_action returns the final result.");

    public ActionResult Cancel(ActionCancelRequest request) => Blocked();

    private static ActionResult Blocked() =>
        ActionResult.NotReady(
            CapabilityId,
            "Fire Flow Capacity Curve direct action execution requires a host action runner.",
            new
            {
                promptInjectionSafety = false,
                nativeArcGisState = true
            });
}
