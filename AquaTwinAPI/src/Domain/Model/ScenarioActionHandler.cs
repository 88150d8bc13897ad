/*
 * Routes Scenario action capabilities to an injected runner in two phases. Preview parses the
 * arguments and asks the runner for a ScenarioActionPreview. Run first passes the authorization
 * guard, then parses the arguments again and hands both the parsed request and the authorized
 * preview to the runner. With no runner, built through the parameterless constructor, both phases
 * end in the same not-ready result. Confirm returns that result unconditionally.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
namespace AquaTwinAPI.Domain.Model;
public sealed class ScenarioActionHandler : IActionHandler {
    /// <summary>
    /// Null only after the parameterless constructor, in which case every supported Preview and Run
    /// ends in Blocked.
    /// </summary>
    private readonly IScenarioActionRunner? _runner;
    public ScenarioActionHandler() {
    }
    public ScenarioActionHandler(IScenarioActionRunner runner) => _runner = runner ?? throw new ArgumentNullException(nameof(runner));
    public bool CanHandle(string capabilityId) => ScenarioActionIds.Contains(capabilityId);
    public ActionResult Preview(ActionPreviewRequest request) {
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        if (_runner is null) return Blocked(request.CapabilityId);
        var parsed = ScenarioActionRequest.Parse(request.CapabilityId, request.Arguments, request.CancellationToken);
        if (!parsed.IsValid) return ActionResult.InvalidRequest(request.CapabilityId, parsed.ErrorMessage, validation: parsed.Validation);
        var result = _runner.Preview(parsed.Request);
        // Any non-success outcome from the runner is returned untouched; only success results are
        // inspected further.
        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal)) return result;
        // A success whose payload is not a ScenarioActionPreview is downgraded to not-ready
        // instead of being reported as ready.
        if (result.Payload is not ScenarioActionPreview preview) return ActionResult.NotReady(request.CapabilityId, "Scenario preview did not resolve an executable target.");
        return ActionResult.Success(request.CapabilityId, nameof(ScenarioActionHandler), preview, "Scenario action is ready. Use the returned short-lived confirmationToken with run_action.");
    }
    public ActionResult Confirm(ActionConfirmation request) => Blocked(request.CapabilityId);
    public ActionResult Run(ActionRunRequest request) {
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        // The guard runs before the runner check, so an unauthorized call is rejected even when no
        // runner is configured; a null return means the previewed target and its authorization
        // were produced.
        var authorization = ActionExecutionAuthorizationGuard.Require<ScenarioActionPreview>(request, request.CapabilityId, out var trusted, out var executionAuthorization);
        if (authorization is not null) return authorization;
        if (_runner is null) return Blocked(request.CapabilityId);
        // The request is rebuilt from the Run arguments themselves, not copied from the preview.
        var parsed = ScenarioActionRequest.Parse(request.CapabilityId, request.Arguments, request.CancellationToken);
        if (!parsed.IsValid) return ActionResult.InvalidRequest(request.CapabilityId, parsed.ErrorMessage, validation: parsed.Validation);
        return _runner.Run(parsed.Request, trusted!, executionAuthorization);
    }
    /// <summary>
    /// The payload flags tell the caller that approval is needed and no direct run exists in this
    /// state.
    /// </summary>
    private static ActionResult Blocked(string capabilityId) => ActionResult.NotReady(capabilityId,
        "Scenario direct action execution requires an ArcGIS host action runner.", new {
            ready = false,
            requiresApproval = true,
            directRunAvailable = false,
        });
}
