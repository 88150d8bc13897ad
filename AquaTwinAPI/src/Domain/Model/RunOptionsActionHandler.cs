/*
 * Dispatches the run-options capability to an optional native runner. Arguments are parsed before
 * the runner is looked at, and a missing runner turns valid calls into not-ready results. Runs
 * must first pass the shared execution-authorization guard.
 */
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.Model
{
    public sealed class RunOptionsActionHandler:IActionHandler
    {
        public const string CapabilityId="model.runOptions";
        private readonly IRunOptionsActionRunner? _runner;
        public RunOptionsActionHandler(){}
        public RunOptionsActionHandler(IRunOptionsActionRunner runner)=>_runner=runner;
        public bool CanHandle(string capabilityId)=>capabilityId==CapabilityId;
        /// <summary>
        /// Parsing happens before the runner check, so invalid arguments are reported even when no
        /// runner is present. Valid arguments with no runner produce Blocked.
        /// </summary>
        public ActionResult Preview(ActionPreviewRequest request){if(!CanHandle(request.CapabilityId))return ActionResult.NotSupported(request.CapabilityId);var parsed=RunOptionsActionRequest.Parse(request.Arguments,request.CancellationToken);return parsed.IsValid?_runner?.Preview(parsed.Request)??Blocked():ActionResult.InvalidRequest(CapabilityId,parsed.ErrorMessage,parsed.Validation);}
        /// <summary>
        /// Confirmation is never carried out. This handler's own id gets not-ready and any other id
        /// gets not-supported.
        /// </summary>
        public ActionResult Confirm(ActionConfirmation request)=>CanHandle(request.CapabilityId) ? Blocked() : ActionResult.NotSupported(request.CapabilityId);
        /// <summary>
        /// Order is capability check, authorization guard, parse, then runner, so an unauthorized
        /// run is stopped before its arguments are validated.
        /// </summary>
        public ActionResult Run(ActionRunRequest request)
        {if(!CanHandle(request.CapabilityId))return ActionResult.NotSupported(request.CapabilityId);var authorization=ActionExecutionAuthorizationGuard.Require<RunOptionsActionPreview>(request,CapabilityId,out var preview,out var startAuthorization);if(authorization is not null)return authorization;var parsed=RunOptionsActionRequest.Parse(request.Arguments,request.CancellationToken);return parsed.IsValid?_runner?.Run(parsed.Request,preview,startAuthorization)??Blocked():ActionResult.InvalidRequest(CapabilityId,parsed.ErrorMessage,parsed.Validation);}
        private static ActionResult Blocked()=>ActionResult.NotReady(CapabilityId,"Run Options requires an active native Water host runner.",null);
    }
}
