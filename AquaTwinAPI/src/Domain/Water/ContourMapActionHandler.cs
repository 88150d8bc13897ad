/*
 * Routes contour map action requests to an injected runner, parsing the JSON arguments into a
 * typed request first. Preview checks the capability ID, blocks when no runner is injected,
 * parses, and asks the runner for a preview. It passes a success through only when the payload is
 * a contour preview. Run checks the capability ID, then requires an execution authorization bound
 * to an earlier preview before it checks the runner or parses. It then hands the runner the
 * request, that preview and the authorization. Confirm always returns the not-ready block.
 */
using System.Text.Json;
using System.Threading;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// Parses Contour Map action requests and routes preview/run through <see cref="IContourMapActionRunner"/>.
/// When no runner is registered, returns notReady with executionEnabled false.
/// </summary>
public sealed class ContourMapActionHandler : IActionHandler
{
    public const string CapabilityId = "model.contourMap.create";

    /// <summary>
    /// Null when the parameterless constructor is used; Preview and Run then return the not-ready
    /// block.
    /// </summary>
    private readonly IContourMapActionRunner? _runner;

    public ContourMapActionHandler()
    {
    }

    public ContourMapActionHandler(IContourMapActionRunner runner)
    {
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
    }

    public bool CanHandle(string capabilityId) =>
        string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

    public ActionResult Preview(ActionPreviewRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        // Checked before parsing, so without a runner even malformed arguments get the not-ready
        // block rather than a validation error.
        if (_runner is null)
        {
            return Blocked();
        }

        var parsed = ContourMapActionRequest.Parse(request.Arguments, request.CancellationToken);
        if (!parsed.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage, parsed.Validation);
        }

        var previewResult = _runner.Preview(parsed.Request!);
        // Any non-success outcome from the runner is returned unchanged.
        if (!string.Equals(previewResult.Outcome, "success", StringComparison.Ordinal))
        {
            return previewResult;
        }

        if (previewResult.Payload is not ContourMapActionPreview preview)
        {
            return ActionResult.NotReady(
                CapabilityId,
                "Contour Map preview did not resolve an executable target.",
                null);
        }

        return ActionResult.Success(
            CapabilityId,
            "ContourMapActionHandler",
            payload: preview,
            message: "Contour Map is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    public ActionResult Confirm(ActionConfirmation request) => Blocked();

    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        // Runs before the runner check and before parsing, so an unauthorized call is refused even
        // when no runner exists. When it passes, it yields the stored preview and authorization
        // that are handed to the runner.
        var authorizationBlock = ActionExecutionAuthorizationGuard.Require<ContourMapActionPreview>(
            request,
            CapabilityId,
            out var preview,
            out var authorization);

        if (authorizationBlock is not null)
        {
            return authorizationBlock;
        }

        if (_runner is null)
        {
            return Blocked();
        }

        // Arguments are parsed again here rather than taken from the preview, so they must still
        // be valid at run time.
        var parsed = ContourMapActionRequest.Parse(request.Arguments, request.CancellationToken);
        if (!parsed.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage, parsed.Validation);
        }

        // This is the last cancellation check before the runner starts the mutating run.
        request.CancellationToken.ThrowIfCancellationRequested();
        return _runner.Run(parsed.Request!, preview, authorization);
    }

    private static ActionResult Blocked() =>
        ActionResult.NotReady(
            CapabilityId,
            "Contour Map direct action execution requires a host action runner.",
            new
            {
                executionEnabled = false,
                dryRunSupported = true
            });
}
