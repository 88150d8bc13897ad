/*
 * Routes preview and run calls for the simulation capability to an optional host runner. Without a
 * runner every preview and run returns not-ready. Runs must first pass the shared
 * execution-authorization guard, which yields the previously issued preview. Arguments are parsed
 * again on each call before anything reaches the runner.
 */
using AquaTwinAPI.ApiSurface.Actions;
using System;
using System.Text.Json;

namespace AquaTwinAPI.Domain.Model
{
    public sealed class ModelSimulationActionHandler : IActionHandler
    {
        public const string CapabilityId = "model.simulation.run";
        private readonly IModelSimulationActionRunner? _runner;
        public ModelSimulationActionHandler() { }
        public ModelSimulationActionHandler(IModelSimulationActionRunner runner) => _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        public bool CanHandle(string capabilityId) => string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

        public ActionResult Preview(ActionPreviewRequest request)
        {
            if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
            // The runner check comes before parsing, so argument errors are not reported when no
            // runner is present.
            if (_runner is null) return Blocked();
            var parsed = ModelSimulationActionRequest.Parse(request.Arguments, request.CancellationToken);
            return parsed.IsValid?_runner.Preview(parsed.Request!):ActionResult.InvalidRequest(CapabilityId,parsed.ErrorMessage,parsed.Validation);
        }
        /// <summary>
        /// Any confirmation, whatever its capability id, is answered with an invalid-request result
        /// pointing to the token-based run flow.
        /// </summary>
        public ActionResult Confirm(ActionConfirmation request) => ActionResult.InvalidRequest(CapabilityId,"Model simulation runs synchronously; use preview_action and then run_action with the returned confirmationToken.");

        public ActionResult Run(ActionRunRequest request)
        {
            if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
            // Authorization is checked before the runner and the arguments. An unauthorized run
            // therefore gets the guard's result even when no runner exists.
            var authorization=ActionExecutionAuthorizationGuard.Require<ModelSimulationActionPreview>(request,CapabilityId,out var preview,out var startAuthorization);
            if(authorization is not null) return authorization;
            if (_runner is null) return Blocked();
            var parsed = ModelSimulationActionRequest.Parse(request.Arguments, request.CancellationToken);
            return parsed.IsValid?_runner.Run(parsed.Request!,preview,startAuthorization):ActionResult.InvalidRequest(CapabilityId,parsed.ErrorMessage,parsed.Validation);
        }

        private static ActionResult Blocked()
            => ActionResult.NotReady(CapabilityId,
                "Model simulation direct execution requires an ArcGIS host action runner.",
                new { opensDialog = false, requiresOpenProject = true, directRunAvailable = false });
    }
}
