/*
 * Handles the Twin Builder INP import action by validating its arguments and delegating preview,
 * run, status and cancel to an optional host runner. Preview parses the arguments, asks the runner
 * for a preview and succeeds only when a TwinBuilderInpImportPreview payload comes back. Run
 * requires the authorization guard, a job context and a runner, in that order, then parses the
 * arguments again and passes the parsed request, preview and authorization to the runner. Without
 * a runner, Confirm, GetStatus and Cancel always return the NotReady result from Blocked, and
 * Preview and Run do so once their earlier checks pass.
 */
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.Model
{
    public sealed class TwinBuilderInpImportActionHandler : IActionJobHandler, IActionHandler
    {
        public const string CapabilityId = "model.twinBuilder.inp.import";

        private readonly ITwinBuilderInpImportActionRunner? _runner;
        public TwinBuilderInpImportActionHandler()
        {
        }

        public TwinBuilderInpImportActionHandler(
            ITwinBuilderInpImportActionRunner runner)
        {
            _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        }

        public bool CanHandle(string capabilityId)
            => string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

        public ActionResult Preview(ActionPreviewRequest request)
        {
            if (!CanHandle(request.CapabilityId))
                return ActionResult.NotSupported(request.CapabilityId);
            if (_runner is null)
                return Blocked();
            var parsed = TwinBuilderInpImportActionRequest.Parse(
                request.Arguments, request.CancellationToken);
            if (!parsed.IsValid)
                return ActionResult.InvalidRequest(
                    CapabilityId, parsed.ErrorMessage!, parsed.Validation);

            var result = _runner.Preview(parsed.Request!);
            // Runner outcomes other than "success", compared ordinally, are passed through
            // unchanged.
            if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
                return result;
            // A success whose payload is not a TwinBuilderInpImportPreview gives Run nothing to
            // authorize against, so it is downgraded to NotReady.
            if (result.Payload is not TwinBuilderInpImportPreview preview)
            {
                return ActionResult.NotReady(
                    CapabilityId,
                    "Twin Builder INP import preview did not resolve an executable target.",
                    null);
            }

            return ActionResult.Success(
                CapabilityId,
                "TwinBuilderInpImportActionHandler",
                preview,
                "Twin Builder INP import is ready. Use the returned short-lived confirmationToken with run_action.");
        }

        /// <summary>
        /// There is no separate confirm step for this action; it always returns the Blocked result.
        /// </summary>
        public ActionResult Confirm(ActionConfirmation request) => Blocked();

        public ActionResult Run(ActionRunRequest request)
        {
            if (!CanHandle(request.CapabilityId))
                return ActionResult.NotSupported(request.CapabilityId);
            // Runs before the runner check, so without a runner an unauthorized request still gets
            // the guard's result rather than Blocked.
            var guard = ActionExecutionAuthorizationGuard.Require<TwinBuilderInpImportPreview>(
                request, CapabilityId, out var preview, out var authorization);
            if (guard is not null)
                return guard;
            if (request.JobContext is null)
                return ActionResult.InvalidRequest(
                    CapabilityId,
                    "Twin Builder INP import requires an action job context.");
            if (_runner is null)
                return Blocked();
            // Arguments are parsed again from the run request instead of being reused from the
            // preview, so invalid run arguments are rejected even when the authorization is valid.
            var parsed = TwinBuilderInpImportActionRequest.Parse(
                request.Arguments, request.CancellationToken);
            if (!parsed.IsValid)
                return ActionResult.InvalidRequest(
                    CapabilityId, parsed.ErrorMessage!, parsed.Validation);

            // Last cancellation check before control passes to the runner.
            request.CancellationToken.ThrowIfCancellationRequested();
            return _runner.Run(parsed.Request!, preview!, authorization!, request.JobContext);
        }

        /// <summary>
        /// Neither GetStatus nor Cancel checks the capability id; both forward the request to the
        /// runner as it stands.
        /// </summary>
        public ActionResult GetStatus(ActionStatusRequest request)
            => _runner?.GetStatus(request) ?? Blocked();

        public ActionResult Cancel(ActionCancelRequest request)
            => _runner?.Cancel(request) ?? Blocked();

        private static ActionResult Blocked() => ActionResult.NotReady(
            CapabilityId,
            "Twin Builder INP import requires a host action runner.",
            new { writeExecuted = false, openedWizard = true });
    }
}
