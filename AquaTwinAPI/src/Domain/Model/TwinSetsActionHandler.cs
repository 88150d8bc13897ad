/*
 * Handles the four Twin Sets action IDs by passing validated requests to an ITwinSetsActionRunner.
 * When built without a runner, Preview and Run answer NotReady through Blocked. Preview parses the
 * arguments, asks the runner, and accepts only a successful TwinSetsActionPreview payload. Run
 * first needs the authorization guard to yield a preview, then parses the arguments again and runs
 * them with that preview and authorization.
 */
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.Model
{
    public sealed class TwinSetsActionHandler : IActionHandler
    {
        private readonly ITwinSetsActionRunner? _runner;
        public TwinSetsActionHandler() { }
        public TwinSetsActionHandler(ITwinSetsActionRunner runner) => _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        public bool CanHandle(string capabilityId) => TwinSetsActionIds.Contains(capabilityId);

        public ActionResult Preview(ActionPreviewRequest request)
        {
            if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
            if (_runner is null) return Blocked(request.CapabilityId);
            var parsed = TwinSetsActionRequest.Parse(request.CapabilityId, request.Arguments, request.CancellationToken);
            if (!parsed.IsValid) return ActionResult.InvalidRequest(request.CapabilityId, parsed.ErrorMessage, parsed.Validation);
            var outcome = _runner.Preview(parsed.Request!);
            // Any outcome other than the exact string "success" is passed through unchanged.
            if (!string.Equals(outcome.Outcome, "success", StringComparison.Ordinal)) return outcome;
            // A success without a TwinSetsActionPreview payload is turned into NotReady, since Run
            // later requires that payload type from the guard.
            if (outcome.Payload is not TwinSetsActionPreview preview) return ActionResult.NotReady(request.CapabilityId, "Twin Sets preview did not resolve an executable target.");
            return ActionResult.Success(request.CapabilityId, nameof(TwinSetsActionHandler), preview, "Twin Sets action is ready. Use the returned short-lived confirmationToken with run_action.");
        }

        /// <summary>
        /// Confirmation is never done here; Run relies on the authorization guard instead.
        /// </summary>
        public ActionResult Confirm(ActionConfirmation request) => Blocked(request.CapabilityId);

        public ActionResult Run(ActionRunRequest request)
        {
            if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
            // The guard runs before the runner check, so a missing authorization is reported even
            // when no runner exists.
            var confirmed = ActionExecutionAuthorizationGuard.Require<TwinSetsActionPreview>(request, request.CapabilityId, out var preview, out var authorization);
            if (confirmed is not null) return confirmed;
            if (_runner is null) return Blocked(request.CapabilityId);
            // Arguments are parsed again from the run request, not taken from the preview.
            var parsed = TwinSetsActionRequest.Parse(request.CapabilityId, request.Arguments, request.CancellationToken);
            if (!parsed.IsValid) return ActionResult.InvalidRequest(request.CapabilityId, parsed.ErrorMessage, parsed.Validation);
            // A last cancellation check before control passes to the runner.
            request.CancellationToken.ThrowIfCancellationRequested();
            return _runner.Run(parsed.Request!, preview, authorization);
        }

        private static ActionResult Blocked(string capabilityId) => ActionResult.NotReady(capabilityId, "Twin Sets direct action execution requires an ArcGIS host action runner.", new { actionRunnerAvailable = false, requiresActionRunner = true, otherActions = false });
    }
}
