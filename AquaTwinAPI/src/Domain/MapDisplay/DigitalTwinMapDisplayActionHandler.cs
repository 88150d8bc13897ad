/*
 * Routes one capability ID to an optional host runner for preview and run. Unsupported IDs, a
 * missing runner and unparseable arguments all come back as structured results rather than
 * exceptions. Run first passes through an execution-authorization guard, which yields the preview
 * object that is handed to the runner along with the authorization. Confirm is not a step of this
 * action.
 */
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.MapDisplay;

public sealed class DigitalTwinMapDisplayActionHandler : IActionHandler
{
    public const string CapabilityId = "digitalTwin.mapDisplay.run";

    /// <summary>
    /// Null when constructed without a runner; Preview and Run then answer with the NotReady result
    /// from Blocked.
    /// </summary>
    private readonly IDigitalTwinMapDisplayActionRunner? _runner;

    public DigitalTwinMapDisplayActionHandler()
    {
    }

    public DigitalTwinMapDisplayActionHandler(IDigitalTwinMapDisplayActionRunner runner)
    {
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
    }

    public bool CanHandle(string capabilityId)
    {
        // Exact, case-sensitive match, so "digitalTwin.MapDisplay.run" is not handled.
        return string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);
    }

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

        // Arguments are parsed on each call; an invalid parse yields InvalidRequest carrying the
        // parse's message and validation details instead of reaching the runner.
        var parse = DigitalTwinMapDisplayActionRequest.Parse(request.Arguments, request.CancellationToken);
        return parse.IsValid
            ? _runner.Preview(parse.Request!)
            : ActionResult.InvalidRequest(CapabilityId, parse.ErrorMessage!, parse.Validation);
    }

    /// <summary>
    /// Returns InvalidRequest for every request, without checking the capability ID first.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request)
    {
        return ActionResult.InvalidRequest(
            CapabilityId,
            "Digital Twin Map Display runs synchronously; use preview_action to inspect the target and run_action to execute it.");
    }

    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        // The guard runs before the runner check, so a request without valid authorization is
        // rejected by the guard even when no runner is configured. A non-null return
        // short-circuits the run.
        var authorization = ActionExecutionAuthorizationGuard.Require<DigitalTwinMapDisplayActionPreview>(request, CapabilityId, out var preview, out var executionAuthorization);
        if (authorization is not null)
        {
            return authorization;
        }

        if (_runner is null)
        {
            return Blocked();
        }

        // Arguments are parsed again here, independently of whatever Preview parsed earlier.
        var parse = DigitalTwinMapDisplayActionRequest.Parse(request.Arguments, request.CancellationToken);
        return parse.IsValid
            ? _runner.Run(parse.Request!, preview, executionAuthorization)
            : ActionResult.InvalidRequest(CapabilityId, parse.ErrorMessage!, parse.Validation);
    }

    private static ActionResult Blocked()
    {
        return ActionResult.NotReady(
            CapabilityId,
            "Digital Twin Map Display direct action execution requires a host action runner.",
            new { apiInvoked = false, documentRequired = true, modelModuleRequired = false });
    }
}
