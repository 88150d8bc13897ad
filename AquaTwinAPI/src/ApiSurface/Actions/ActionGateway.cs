/*
 * Routes action capability requests (preview, confirm, run, status, cancel) to the first handler
 * that claims the capability, after resolving the capability and checking lane, automation
 * decision, host mode and availability. Preview asks the handler for a preview and, for authorized
 * capabilities, binds it to a captured execution-context stamp and caller, builds a preview
 * envelope and attaches a time-limited confirmation token to the payload. Run consumes that token
 * and queues the work with the approval coordinator, whose Execute callback later re-checks
 * policy, re-previews and compares digests before handing the handler a single-use receipt. Status
 * and cancel look in the approval coordinator first, then fall back to the action job registry.
 */
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using System.Text.Json;

namespace AquaTwinAPI.ApiSurface.Actions;

public sealed class ActionGateway
{
    /// <summary>
    /// Lifetime given to each confirmation token issued by Preview; the expiry that consumption
    /// reports is also the expiry of the queued approval in Run.
    /// </summary>
    private static readonly TimeSpan AuthorizationTokenTtl = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Scope string shared by authorization bindings, queued approvals and the approval lookups in
    /// GetStatus and Cancel; a queued entry is looked up under this same value.
    /// </summary>
    private const string AuthorizationScope = "action";
    /// <summary>
    /// Handlers in the order the constructor received them; FindHandler returns the first match, so
    /// earlier handlers win when several claim one capability ID.
    /// </summary>
    private readonly IReadOnlyList<IActionHandler> _handlers;
    private readonly ICapabilityResolver _capabilityResolver;
    private readonly ActionJobRegistry _actionJobs;
    private readonly AccessOptions _options;
    /// <summary>
    /// Issues confirmation tokens in Preview and consumes them in Run; Run can only consume tokens
    /// this same service issued.
    /// </summary>
    private readonly ExecutionAuthorizationTokenService _authorizationTokens;
    /// <summary>
    /// Holds queued executions keyed by scope, caller, capability and operation ID, and runs each
    /// one's Execute callback with a mutation lease.
    /// </summary>
    private readonly ExecutionApprovalCoordinator _approvals;
    /// <summary>
    /// Produces the snapshot whose stamp goes into every authorization binding, so a change in the
    /// host or context between preview and execution yields a different binding.
    /// </summary>
    private readonly IExecutionContextAuthority _executionContext;

    /// <summary>
    /// Public entry point; each gateway built here gets its own new
    /// ExecutionAuthorizationTokenService instance.
    /// </summary>
    public ActionGateway(
        IEnumerable<IActionHandler> handlers,
        ICapabilityResolver capabilityResolver,
        ActionJobRegistry actionJobs,
        AccessOptions? options = null,
        IHostApprovalPort? hostApprovalPort = null,
        Func<string?>? getAuthorizationContextStamp = null,
        ExecutionApprovalCoordinator? approvalCoordinator = null,
        IExecutionContextAuthority? executionContextAuthority = null,
        string? generationId = null)
        : this(handlers, capabilityResolver, actionJobs, options, hostApprovalPort,
            getAuthorizationContextStamp, new ExecutionAuthorizationTokenService(),
            approvalCoordinator, executionContextAuthority, generationId)
    {
    }

    /// <summary>
    /// Takes the token service explicitly so callers of this constructor can supply the instance;
    /// the other dependencies are null-checked or defaulted.
    /// </summary>
    internal ActionGateway(
        IEnumerable<IActionHandler> handlers,
        ICapabilityResolver capabilityResolver,
        ActionJobRegistry actionJobs,
        AccessOptions? options,
        IHostApprovalPort? hostApprovalPort,
        Func<string?>? getAuthorizationContextStamp,
        ExecutionAuthorizationTokenService authorizationTokens,
        ExecutionApprovalCoordinator? approvalCoordinator = null,
        IExecutionContextAuthority? executionContextAuthority = null,
        string? generationId = null)
    {
        // Materializes the sequence once so FindHandler does not re-enumerate it; a null sequence
        // yields null here and throws on the next line.
        var handlerList = handlers?.ToList();
        _handlers = handlerList ?? throw new ArgumentNullException(nameof(handlers));
        _capabilityResolver = capabilityResolver ?? throw new ArgumentNullException(nameof(capabilityResolver));
        _actionJobs = actionJobs ?? throw new ArgumentNullException(nameof(actionJobs));
        _options = options ?? new AccessOptions();
        _authorizationTokens = authorizationTokens ?? throw new ArgumentNullException(nameof(authorizationTokens));
        // Without an injected coordinator, one is built around the given host approval port, or
        // DenyHostApprovalPort.Instance when none is given.
        _approvals = approvalCoordinator ?? new ExecutionApprovalCoordinator(hostApprovalPort ?? DenyHostApprovalPort.Instance);
        // The default authority gets a generation ID (a random GUID in 32-digit form when none is
        // supplied) and three delegates, so host kind, runtime context version and authorization
        // stamp are read when the authority uses them rather than fixed here; each null maps to an
        // empty string.
        _executionContext = executionContextAuthority
            ?? new DelegatingExecutionContextAuthority(
                generationId ?? "action-gateway-" + Guid.NewGuid().ToString("N"),
                () => _options.HostKind?.Trim() ?? string.Empty,
                () => _options.RuntimeGate.GetContextVersion() ?? string.Empty,
                () => getAuthorizationContextStamp?.Invoke() ?? string.Empty);
    }

    /// <summary>
    /// A null request passes a default token here and then fails with ArgumentNullException in the
    /// overload below.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        return Preview(request, ActionInvocationContext.CreateDirect(request?.CancellationToken ?? default));
    }

    internal ActionResult Preview(ActionPreviewRequest request, ActionInvocationContext invocationContext)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(invocationContext);
        invocationContext.CancellationToken.ThrowIfCancellationRequested();
        // Trimming makes " x " and "x" the same ID; null or whitespace-only becomes empty and is
        // rejected.
        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        var policyResult = ApplyCapabilityPolicy(capabilityId, out var capability);
        if (policyResult is not null) return policyResult;
        var handler = FindHandler(capabilityId);
        // The handler sees the caller ID, host scope and cancellation token from the invocation
        // context, not from the incoming request, plus the trimmed capability ID.
        var canonicalRequest = new ActionPreviewRequest
        {
            CapabilityId = capabilityId,
            Arguments = request.Arguments,
            TrustedCallerId = invocationContext.CallerId,
            HostExecutionScope = invocationContext.HostExecutionScope,
            CancellationToken = invocationContext.CancellationToken
        };
        if (handler is null)
        {
            return ActionResult.NotSupported(capabilityId);
        }

        var preview = handler.Preview(canonicalRequest);
        // Failed previews go back unchanged and no token is issued.
        if (!string.Equals(preview.Outcome, "success", StringComparison.Ordinal)) return preview;
        // A successful payload must implement IExecutionAuthorizationTarget because the token and
        // envelope are written back onto it.
        if (preview.Payload is not IExecutionAuthorizationTarget authorizationTarget) return MissingAuthorizationTarget(capabilityId);
        if (RequiresAuthorization(capability!))
        {
            // Tracks whether the token reached the payload; if any step below throws or returns
            // early, the finally block disposes the target instead of leaving a half-authorized
            // preview.
            var committed = false;
            try
            {
                // The snapshot stamp ties the token to the current context; Run recomputes the
                // binding from a fresh snapshot, so a stamp change between the two calls makes the
                // binding differ.
                var executionSnapshot = _executionContext.Capture();
                var binding = CreateAuthorizationBinding(capability!, executionSnapshot.Stamp, invocationContext.CallerId);
                var executionPreview = ExecutionPreviewEnvelope.Create(
                    binding, executionSnapshot, canonicalRequest.Arguments, authorizationTarget.GetAuthorizationTarget());
                var authorization = _authorizationTokens.Issue(binding, executionPreview, AuthorizationTokenTtl);
                // On success the payload carries the envelope, token and expiry and is returned to
                // the caller undisposed.
                authorizationTarget.SetExecutionAuthorization(executionPreview, authorization.ConfirmationToken, authorization.ExpiresAt);
                committed = true;
            }
            catch (ExecutionPreviewTooLargeException exception)
            {
                // An envelope too large to build is reported as not ready with a stage marker
                // rather than thrown.
                return ActionResult.NotReady(capabilityId, exception.Message,
                    new { stage = "exactPreviewTooLarge" });
            }
            catch (ExecutionAuthorizationCapacityException exception)
            {
                return ActionResult.NotReady(capabilityId, exception.Message,
                    new { stage = "authorizationCapacityReached" });
            }
            finally
            {
                // Only runs disposal when the payload did not receive an authorization and the
                // target supports IDisposable.
                if (!committed && authorizationTarget is IDisposable disposable)
                    disposable.Dispose();
            }
        }

        return preview;
    }

    /// <summary>
    /// Unlike the other operations, confirmation takes no invocation context and no cancellation
    /// check; the handler's Confirm produces the result.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        if (string.IsNullOrWhiteSpace(request.PreviewId))
        {
            return ActionResult.InvalidRequest(capabilityId, "Action preview ID is required.");
        }

        // Only the policy verdict matters here; the resolved capability is discarded.
        var policyResult = ApplyCapabilityPolicy(capabilityId, out _);
        if (policyResult is not null) return policyResult;
        var handler = FindHandler(capabilityId);
        // The caller's object is passed through when its ID was already trimmed; otherwise a copy
        // with the trimmed ID is built.
        var canonicalRequest = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal)
            ? request
            : new ActionConfirmation
            {
                CapabilityId = capabilityId,
                PreviewId = request.PreviewId,
                ConfirmationToken = request.ConfirmationToken,
                Arguments = request.Arguments
            };
        return handler?.Confirm(canonicalRequest) ?? ActionResult.NotSupported(capabilityId);
    }

    public ActionResult Run(ActionRunRequest request)
    {
        return Run(request, ActionInvocationContext.CreateDirect(request?.CancellationToken ?? default));
    }

    /// <summary>
    /// Two paths: capabilities that need authorization are queued for approval after their token is
    /// consumed; any others are previewed and executed immediately on the caller's token with no
    /// mutation lease.
    /// </summary>
    internal ActionResult Run(ActionRunRequest request, ActionInvocationContext invocationContext)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(invocationContext);
        invocationContext.CancellationToken.ThrowIfCancellationRequested();
        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        var policyResult = ApplyCapabilityPolicy(capabilityId, out var capability);
        if (policyResult is not null) return policyResult;
        var handler = FindHandler(capabilityId);
        if (handler is null)
        {
            return ActionResult.NotSupported(capabilityId);
        }

        // Snapshot and binding are built before branching so both paths bind to the same context
        // stamp and caller.
        var executionSnapshot = _executionContext.Capture();
        var executionBinding = CreateAuthorizationBinding(capability!, executionSnapshot.Stamp, invocationContext.CallerId);
        if (RequiresAuthorization(capability!))
        {
            // The token is checked against the current binding and the run's arguments; if any of
            // them differ from what Preview bound, the run is rejected as an invalid request with
            // the service's message.
            var consumption = _authorizationTokens.ConsumePrepared(executionBinding, request.ConfirmationToken, request.Arguments);
            if (!consumption.IsValid) return ActionResult.InvalidRequest(capabilityId, consumption.Message);
            // A valid consumption must carry the envelope approved at preview time; its absence is
            // treated as a broken invariant, not a user error.
            var approvedPreview = consumption.ExecutionPreview
                ?? throw new InvalidOperationException("A valid execution confirmation token did not retain its approved preview.");

            try
            {
                // The arguments must outlive this request because Execute may run later; Clone
                // detaches the element from its parent JsonDocument, and absent arguments become
                // an empty JSON object.
                var approvedArguments = request.Arguments.ValueKind == JsonValueKind.Undefined
                    ? JsonSerializer.SerializeToElement(new { })
                    : request.Arguments.Clone();
                var hostApprovalRequired = RequiresHostApproval(capability!);
                // Execute runs later under the coordinator with the lease's cancellation token,
                // and its return value goes through ClassifyActionExecutionResult to set the
                // approval's final state.
                var queued = _approvals.Queue(new ExecutionApprovalRequest
                {
                    AuthorizationScope = AuthorizationScope,
                    CallerId = invocationContext.CallerId,
                    ResourceKey = capabilityId,
                    ExecutionPreview = approvedPreview,
                    ExpiresAt = consumption.ExpiresAt,
                    RequiresHostApproval = hostApprovalRequired,
                    ClassifyResult = ClassifyActionExecutionResult,
                    Execute = mutationLease => ExecuteAuthorizedAndDrainAsync(
                        handler, capabilityId, approvedArguments, approvedPreview, invocationContext,
                        mutationLease.CancellationToken, mutationLease)
                });
                // When the automation decision needs no host approval, the status reflects
                // whatever state the coordinator reports for the queued entry.
                if (!hostApprovalRequired) return ToActionApprovalStatus(capabilityId, queued);
                // Host approval pending: the operation ID returned here is the action ID the
                // caller must poll with GetStatus.
                return ActionResult.JobStatus(
                    capabilityId,
                    "ActionGateway",
                    queued.OperationId,
                    "waitingForUserApproval",
                    new
                    {
                        status = "waitingForUserApproval",
                        operationId = queued.OperationId,
                        expiresAt = queued.ExpiresAt,
                        executionPreview = approvedPreview
                    },
                    "Waiting for host approval. Poll get_action_status with the returned actionId.");
            }
            catch (ExecutionApprovalCapacityException exception)
            {
                return ActionResult.NotReady(capabilityId, exception.Message,
                    new { stage = "approvalCapacityReached" });
            }
        }

        // Direct path: preview and envelope use the same binding and snapshot as above, and
        // ExecuteAuthorized then re-previews and compares digests before running.
        var requestForPreview = new ActionPreviewRequest
        {
            CapabilityId = capabilityId,
            Arguments = request.Arguments,
            TrustedCallerId = invocationContext.CallerId,
            HostExecutionScope = invocationContext.HostExecutionScope,
            CancellationToken = invocationContext.CancellationToken
        };
        var preview = handler.Preview(requestForPreview);
        if (!string.Equals(preview.Outcome, "success", StringComparison.Ordinal))
        {
            return preview;
        }
        if (preview.Payload is not IExecutionAuthorizationTarget executionTarget)
        {
            return MissingAuthorizationTarget(capabilityId);
        }
        ExecutionPreviewEnvelope executionPreview;
        try
        {
            executionPreview = ExecutionPreviewEnvelope.Create(
                executionBinding, executionSnapshot, request.Arguments, executionTarget.GetAuthorizationTarget());
        }
        catch (ExecutionPreviewTooLargeException exception)
        {
            return ActionResult.NotReady(capabilityId, exception.Message,
                new { stage = "exactPreviewTooLarge" });
        }
        return ExecuteAuthorized(
            handler, capabilityId, request.Arguments, executionPreview, invocationContext,
            invocationContext.CancellationToken, null);
    }

    public ActionResult GetStatus(ActionStatusRequest request)
    {
        // No cancellation token is available on the request, so the direct context uses its
        // default.
        return GetStatus(request, ActionInvocationContext.CreateDirect());
    }

    internal ActionResult GetStatus(ActionStatusRequest request, ActionInvocationContext invocationContext)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(invocationContext);
        invocationContext.CancellationToken.ThrowIfCancellationRequested();
        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        if (string.IsNullOrWhiteSpace(request.ActionId))
        {
            return ActionResult.InvalidRequest(capabilityId, "Action ID is required.");
        }

        // Reuses the caller's object when the ID is already trimmed, as in Confirm.
        var canonicalRequest = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal)
            ? request
            : new ActionStatusRequest { CapabilityId = capabilityId, ActionId = request.ActionId };
        // Queued approvals are checked first; if the ID is not an approval operation it is treated
        // as an action job ID belonging to the same caller.
        if (_approvals.TryGet(AuthorizationScope, invocationContext.CallerId, capabilityId, canonicalRequest.ActionId, out var approval))
        {
            return ToActionApprovalStatus(capabilityId, approval);
        }

        return _actionJobs.GetStatus(canonicalRequest, invocationContext.CallerId);
    }

    public ActionResult Cancel(ActionCancelRequest request)
    {
        return Cancel(request, ActionInvocationContext.CreateDirect());
    }

    internal ActionResult Cancel(ActionCancelRequest request, ActionInvocationContext invocationContext)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(invocationContext);
        invocationContext.CancellationToken.ThrowIfCancellationRequested();
        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        if (string.IsNullOrWhiteSpace(request.ActionId))
        {
            return ActionResult.InvalidRequest(capabilityId, "Action ID is required.");
        }

        var canonicalRequest = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal)
            ? request
            : new ActionCancelRequest { CapabilityId = capabilityId, ActionId = request.ActionId };
        // TryCancel reports the approval's snapshot after the attempt, so an entry that was
        // already executing may still be returned.
        if (_approvals.TryCancel(AuthorizationScope, invocationContext.CallerId, capabilityId, canonicalRequest.ActionId, out var approval))
        {
            // Once execution has registered an action job, cancelling the approval is not enough;
            // the job is cancelled by its own action ID, which differs from the approval's
            // operation ID.
            if (string.Equals(approval.Status, "executing", StringComparison.Ordinal)
                && approval.Result is ActionResult { RegistersActionJob: true, ActionId.Length: > 0 } execution)
            {
                return _actionJobs.Cancel(new ActionCancelRequest
                {
                    CapabilityId = capabilityId,
                    ActionId = execution.ActionId
                }, invocationContext.CallerId);
            }
            return ToActionApprovalStatus(capabilityId, approval);
        }

        // No matching approval: the ID is handed to the job registry for this caller.
        return _actionJobs.Cancel(canonicalRequest, invocationContext.CallerId);
    }

    private IActionHandler? FindHandler(string capabilityId)
    {
        // Linear scan; null when no handler claims the ID, which callers turn into NotSupported.
        return _handlers.FirstOrDefault(handler => handler.CanHandle(capabilityId));
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure wins: unknown capability, non-action lane,
    /// automation decision Deny, unsupported host mode, then unavailability. A null return means
    /// every check passed and the out value holds the resolved capability.
    /// </summary>
    private ActionResult? ApplyCapabilityPolicy(string capabilityId, out CapabilityInfo? capability)
    {
        // Trims again so the method gives the same answer when called with an untrimmed ID, as
        // from ExecuteAuthorized.
        capability = _capabilityResolver.ResolveExact(NormalizeCapabilityId(capabilityId));
        if (capability is null)
        {
            return ActionResult.NotSupported(capabilityId);
        }

        if (capability.Lane != CapabilityLane.Action)
        {
            return ActionResult.NotSupported(capabilityId);
        }

        var automationDecision = _options.GetDecision(capability.Risk);
        if (automationDecision == AutomationDecision.Deny)
        {
            return ActionResult.NotReady(
                capabilityId,
                $"{capability.Risk} action is disabled by AI automation mode {_options.AutomationMode}.",
                new
                {
                    reason = "automationModeDenied",
                    automationMode = _options.AutomationMode.ToString(),
                    risk = capability.Risk.ToString()
                });
        }

        // Host kind is trimmed here and matched case-insensitively in SupportsHost.
        var hostKind = _options.HostKind?.Trim() ?? string.Empty;
        if (!SupportsHost(capability, hostKind))
        {
            return ActionResult.NotReady(
                capabilityId,
                $"Capability requires host mode {string.Join(", ", capability.HostMode)}; current host is {hostKind}.",
                new
                {
                    reason = "hostNotSupported",
                    expectedHostModes = capability.HostMode,
                    actualHostMode = hostKind
                });
        }

        if (!capability.Availability.IsAvailable)
        {
            return ActionResult.NotReady(
                capabilityId,
                capability.Availability.UnavailableReason ?? "Action capability is not ready.",
                new
                {
                    reason = "capabilityNotReady",
                    unavailableReason = capability.Availability.UnavailableReason
                });
        }

        return null;
    }

    private static bool RequiresAuthorization(CapabilityInfo capability)
    {
        // Decided purely by lane.
        return capability.Lane == CapabilityLane.Action;
    }

    private bool RequiresHostApproval(CapabilityInfo capability)
    {
        // RequireApproval means a host must approve before the queued execution runs; other
        // non-Deny decisions run without waiting for the host.
        return _options.GetDecision(capability.Risk) == AutomationDecision.RequireApproval;
    }

    private ExecutionAuthorizationBinding CreateAuthorizationBinding(
        CapabilityInfo capability,
        string contextStamp,
        string callerId)
    {
        // Binds every value that would change the meaning of an approval (caller, schema version,
        // risk, current automation decision, host-approval flag, availability and context stamp),
        // so a change in any of them between preview and execution produces a different binding.
        return new ExecutionAuthorizationBinding(
            callerId,
            AuthorizationScope,
            capability.CapabilityId,
            capability.SchemaVersion ?? string.Empty,
            capability.Risk.ToString(),
            _options.GetDecision(capability.Risk).ToString(),
            RequiresHostApproval(capability),
            capability.Availability.IsAvailable,
            capability.Availability.UnavailableReason ?? string.Empty,
            contextStamp);
    }

    /// <summary>
    /// Final gate before the handler mutates anything, used both by the queued approval callback
    /// (with a lease) and the direct path (lease null). It re-applies policy, re-previews with
    /// IsExecutionRevalidation and requires the rebuilt envelope's digest to equal the authorized
    /// one; any mismatch returns a stale-context result instead of running.
    /// </summary>
    private ActionResult ExecuteAuthorized(
        IActionHandler handler,
        string capabilityId,
        JsonElement arguments,
        ExecutionPreviewEnvelope authorizedPreview,
        ActionInvocationContext invocationContext,
        CancellationToken executionCancellationToken,
        IExecutionMutationLease? mutationLease)
    {
        executionCancellationToken.ThrowIfCancellationRequested();
        // A policy failure at execution time is not reported as such; it is collapsed into the
        // stale-context result.
        var ignored = ApplyCapabilityPolicy(capabilityId, out var capabilityBeforeExecution);
        if (ignored is not null || capabilityBeforeExecution is null)
        {
            return StaleExecutionContext(capabilityId);
        }
        // A fresh snapshot means a context change since preview changes the binding, which is
        // expected to change the envelope digest compared below.
        var executionSnapshot = _executionContext.Capture();
        var executionBinding = CreateAuthorizationBinding(
            capabilityBeforeExecution, executionSnapshot.Stamp, invocationContext.CallerId);
        // This revalidation preview's target is the one passed to the handler and is disposed in
        // the outer finally; the preview-time target is not reused.
        var preview = handler.Preview(new ActionPreviewRequest
        {
            CapabilityId = capabilityId,
            Arguments = arguments,
            TrustedCallerId = invocationContext.CallerId,
            HostExecutionScope = invocationContext.HostExecutionScope,
            IsExecutionRevalidation = true,
            CancellationToken = executionCancellationToken
        });
        if (!string.Equals(preview.Outcome, "success", StringComparison.Ordinal)
            || preview.Payload is not IExecutionAuthorizationTarget authorizationTarget)
        {
            return StaleExecutionContext(capabilityId);
        }

        try
        {
            ExecutionPreviewEnvelope executionPreview;
            try
            {
                executionPreview = ExecutionPreviewEnvelope.Create(
                    executionBinding, executionSnapshot, arguments, authorizationTarget.GetAuthorizationTarget());
            }
            catch (ExecutionPreviewTooLargeException)
            {
                return StaleExecutionContext(capabilityId);
            }
            // Example: if an argument or the handler's authorization target differs from what was
            // approved, the digests differ and nothing runs.
            if (!string.Equals(executionPreview.Digest, authorizedPreview.Digest, StringComparison.Ordinal))
            {
                return StaleExecutionContext(capabilityId);
            }

            // The handler must mark this as started at its mutation boundary;
            // RequireStartedExecution rejects success results where it did not.
            var executionStart = new ExecutionStartAuthorization(
                _executionContext, authorizedPreview, executionCancellationToken, mutationLease);
            // The receipt lets the handler claim the prepared target and start authorization once,
            // for this capability ID and argument set only.
            var authorizationReceipt = new ActionExecutionAuthorizationReceipt(
                capabilityId,
                arguments,
                authorizationTarget,
                executionStart);
            // The handler sees the execution token (the lease's token when queued) in place of the
            // caller's.
            var handlerInvocationContext = new ActionInvocationContext(
                invocationContext.CorrelationId,
                invocationContext.CallerId,
                invocationContext.DeadlineUtc,
                executionCancellationToken,
                invocationContext.DispatchReleased);
            // Handlers that do not create jobs run synchronously and their result is returned
            // after the start check.
            if (handler is not IActionJobHandler actionJobHandler)
            {
                var directResult = handler.Run(new ActionRunRequest
                {
                    CapabilityId = capabilityId,
                    Arguments = arguments,
                    CancellationToken = executionCancellationToken,
                    AuthorizationReceipt = authorizationReceipt
                });
                return RequireStartedExecution(capabilityId, executionStart, directResult);
            }

            // A launch slot is reserved before the handler runs; when none is free, the handler is
            // not called at all.
            if (!_actionJobs.TryBeginLaunch(capabilityId, handler, handlerInvocationContext, out var reservation))
            {
                return ActionResult.NotReady(capabilityId, "Action job capacity is occupied by active jobs.",
                    new { stage = "actionJobCapacityReached" });
            }
            // Disposing the reservation releases the slot unless Commit registered the job first.
            using (reservation)
            {
                var launchRequest = new ActionRunRequest
                {
                    CapabilityId = capabilityId,
                    Arguments = arguments,
                    CancellationToken = executionCancellationToken,
                    JobContext = reservation.Context,
                    AuthorizationReceipt = authorizationReceipt
                };
                var jobResult = handler.Run(launchRequest);
                // Captured before the result is replaced below, so the handler's own workflow
                // launch is the one failed if it is not committed.
                var workflow = jobResult.WorkflowLaunch;
                var committed = false;
                try
                {
                    jobResult = RequireStartedExecution(capabilityId, executionStart, jobResult);
                    if (!jobResult.RegistersActionJob)
                    {
                        // A result that does not register a job passes through only when it has no
                        // workflow attached; a workflow with no job to own it is refused.
                        return jobResult.WorkflowLaunch is null
                            ? jobResult
                            : ActionResult.NotReady(capabilityId,
                                "The prepared workflow was not accepted as an authorized action job.",
                                new { stage = "actionJobNotRegistered" });
                    }
                    var committedResult = reservation.Commit(jobResult);
                    committed = true;
                    return committedResult;
                }
                finally
                {
                    // Reached with committed false after any early return or exception, so an
                    // uncommitted workflow is failed and disposed rather than left pending.
                    if (!committed && workflow is not null)
                        FailWorkflow(workflow, new InvalidOperationException(
                            "The prepared workflow was not accepted as an authorized action job."));
                }
            }
        }
        finally
        {
            // The revalidation target is always disposed here, whatever path the method took.
            if (authorizationTarget is IDisposable disposable)
                disposable.Dispose();
        }
    }

    /// <summary>
    /// Passes through every non-success result; a success only passes when the handler marked the
    /// execution as started. Example: a handler returning success without claiming the receipt
    /// yields NotReady with stage authorizedExecutionNotStarted.
    /// </summary>
    private static ActionResult RequireStartedExecution(
        string capabilityId,
        ExecutionStartAuthorization executionStart,
        ActionResult result)
    {
        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal)
            || executionStart.HasStarted)
        {
            return result;
        }

        return ActionResult.NotReady(
            capabilityId,
            "The action handler did not claim the authorized execution at its mutation boundary.",
            new { stage = "authorizedExecutionNotStarted" });
    }

    /// <summary>
    /// Body of the queued Execute callback; its return value is what ClassifyActionExecutionResult
    /// sees, so for job-backed results it waits for the job's terminal result rather than returning
    /// the launch result.
    /// </summary>
    private async Task<object?> ExecuteAuthorizedAndDrainAsync(
        IActionHandler handler,
        string capabilityId,
        JsonElement arguments,
        ExecutionPreviewEnvelope authorizedPreview,
        ActionInvocationContext invocationContext,
        CancellationToken executionCancellationToken,
        IExecutionMutationLease? mutationLease)
    {
        var result = ExecuteAuthorized(
            handler, capabilityId, arguments, authorizedPreview, invocationContext,
            executionCancellationToken, mutationLease);
        var workflow = result.WorkflowLaunch;
        if (workflow is not null)
        {
            try
            {
                // Publishing the running result first lets status polls report the job's action ID
                // while it runs; admission is then released before waiting for dispatch.
                mutationLease?.PublishRunningResult(result);
                mutationLease?.ReleaseAdmission();
                await invocationContext.DispatchReleased.ConfigureAwait(false);
                // A cancellation requested on the lease before start cancels the registered job
                // instead of starting the workflow.
                if (mutationLease?.IsCancellationRequested == true)
                    _actionJobs.Cancel(new ActionCancelRequest { CapabilityId = capabilityId, ActionId = result.ActionId! },
                        invocationContext.CallerId);
                else await workflow.StartAsync(executionCancellationToken).ConfigureAwait(false);
            }
            catch (Exception error)
            {
                // Any failure during publish, wait, cancel or start is reported to the workflow;
                // the workflow is disposed in every case.
                workflow.FailBeforeStart(error);
            }
            finally
            {
                workflow.Dispose();
            }
            // Awaits the registry's terminal result for the job ID returned by the handler.
            return await _actionJobs.WaitForTerminalAsync(capabilityId, result.ActionId!).ConfigureAwait(false);
        }

        // Handlers that finish their mutation asynchronously expose a completion task; the running
        // result is published before awaiting it.
        if (result.MutationCompletion is not null)
        {
            mutationLease?.PublishRunningResult(result);
            await result.MutationCompletion.ConfigureAwait(false);
        }
        // A registered job without a workflow is still awaited to its terminal state, after
        // forwarding any lease cancellation.
        if (result.RegistersActionJob && !string.IsNullOrWhiteSpace(result.ActionId))
        {
            mutationLease?.PublishRunningResult(result);
            if (mutationLease?.IsCancellationRequested == true)
                _actionJobs.Cancel(new ActionCancelRequest { CapabilityId = capabilityId, ActionId = result.ActionId },
                    invocationContext.CallerId);
            return await _actionJobs.WaitForTerminalAsync(capabilityId, result.ActionId).ConfigureAwait(false);
        }
        return result;
    }

    private static void FailWorkflow(IAcceptedWorkflowLaunch workflow, Exception error)
    {
        // Dispose runs even when FailBeforeStart throws.
        try { workflow.FailBeforeStart(error); } finally { workflow.Dispose(); }
    }

    private static ActionResult StaleExecutionContext(string capabilityId)
    {
        return ActionResult.NotReady(
            capabilityId,
            "Action context changed while host approval was pending. Preview and approve the action again.",
            new { stage = "staleExecutionContext" });
    }

    /// <summary>
    /// Order matters: non-ActionResult and non-success both fail, a "cancelled" status cancels, any
    /// other terminal status except "completed" fails, and everything else completes. Example: a
    /// success result with status "cancelled" becomes Cancelled, not Completed.
    /// </summary>
    private static ExecutionApprovalCompletion ClassifyActionExecutionResult(object? value)
    {
        if (value is not ActionResult result)
        {
            return ExecutionApprovalCompletion.Failed("Action execution did not return an ActionResult.");
        }
        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
        {
            return ExecutionApprovalCompletion.Failed(result.Message);
        }
        if (string.Equals(result.Status, "cancelled", StringComparison.Ordinal))
        {
            return ExecutionApprovalCompletion.Cancelled(result.Message);
        }
        if (!string.IsNullOrWhiteSpace(result.Status)
            && ActionJobStatus.IsTerminal(result.Status)
            && !string.Equals(result.Status, "completed", StringComparison.Ordinal))
            return ExecutionApprovalCompletion.Failed(result.Message);
        return ExecutionApprovalCompletion.Completed(result.Message);
    }

    private static ActionResult ToActionApprovalStatus(string capabilityId, ExecutionApprovalSnapshot approval)
    {
        // Maps coordinator states onto job-style statuses; a completed approval whose result was
        // not a success is shown as failed, and unknown states also become failed.
        var status = approval.Status switch
        {
            "waitingForUserApproval" => "waitingForUserApproval",
            "waitingForExecution" => "queued",
            "executing" => "running",
            "completed" when approval.Result is ActionResult { Outcome: not "success" } => "failed",
            "completed" => "completed",
            "denied" => "denied",
            "expired" => "expired",
            "cancelled" => "cancelled",
            _ => "failed"
        };
        var actionResult = approval.Result as ActionResult;
        if (!string.IsNullOrWhiteSpace(actionResult?.ActionId)
            && !string.IsNullOrWhiteSpace(actionResult.Status))
        {
            // Once execution produced a job with its own status, that status replaces the
            // approval-derived one.
            status = actionResult.Status;
        }
        // Example: approval "waitingForExecution" with no result reports "queued" under the
        // operation ID; after a job is registered, the job's action ID is reported instead.
        var actionId = !string.IsNullOrWhiteSpace(actionResult?.ActionId)
            ? actionResult!.ActionId
            : approval.OperationId;
        return ActionResult.JobStatus(
            capabilityId,
            nameof(ActionGateway),
            actionId,
            status,
            new
            {
                operationId = approval.OperationId,
                approvalStatus = approval.Status,
                executionPreview = approval.ExecutionPreview?.Digest,
                originalOutcome = actionResult?.Outcome,
                originalActionId = actionResult?.ActionId,
                originalActionStatus = actionResult?.Status,
                result = actionResult?.Payload
            },
            actionResult?.Message ?? approval.Message,
            actionResult?.Validation);
    }

    /// <summary>
    /// Returned when a successful preview's payload cannot carry an execution authorization.
    /// </summary>
    private static ActionResult MissingAuthorizationTarget(string capabilityId)
    {
        return ActionResult.NotReady(
            capabilityId,
            "Action preview did not provide the execution authorization target required by the gateway.",
            new { stage = "authorizationTargetMissing" });
    }

    /// <summary>
    /// Single-use receipt given to the handler; it stores the argument hash at creation so later
    /// changes to the arguments passed back are detected.
    /// </summary>
    private sealed class ActionExecutionAuthorizationReceipt : IActionExecutionAuthorizationReceipt
    {
        private readonly string _capabilityId;
        private readonly string _argumentHash;
        private readonly IExecutionAuthorizationTarget _preparedTarget;
        private readonly ExecutionStartAuthorization _executionStart;
        private int _consumed;

        public ActionExecutionAuthorizationReceipt(
            string capabilityId,
            JsonElement arguments,
            IExecutionAuthorizationTarget preparedTarget,
            ExecutionStartAuthorization executionStart)
        {
            _capabilityId = capabilityId;
            _argumentHash = ExecutionAuthorizationCanonicalizer.HashArguments(arguments);
            _preparedTarget = preparedTarget;
            _executionStart = executionStart;
        }

        bool IActionExecutionAuthorizationReceipt.TryConsume(
            string capabilityId,
            JsonElement arguments,
            out IExecutionAuthorizationTarget preparedTarget,
            out ExecutionStartAuthorization executionStart)
        {
            preparedTarget = null!;
            executionStart = null!;
            // The flag is set before matching, so even a mismatching attempt uses up the receipt
            // and every later call returns false.
            if (Interlocked.CompareExchange(ref _consumed, 1, 0) != 0) return false;
            // Both the capability ID (ordinal) and the canonical argument hash must match what was
            // authorized.
            var matches = string.Equals(_capabilityId, capabilityId, StringComparison.Ordinal)
                && string.Equals(_argumentHash, ExecutionAuthorizationCanonicalizer.HashArguments(arguments), StringComparison.Ordinal);
            if (!matches) return false;
            preparedTarget = _preparedTarget;
            executionStart = _executionStart;
            return true;
        }
    }

    private static bool SupportsHost(CapabilityInfo capability, string hostKind)
    {
        // An empty host-mode list means the capability runs on any host.
        if (capability.HostMode.Count == 0)
        {
            return true;
        }

        // Case-insensitive, so host kind "editor" satisfies a host mode of "Editor".
        return capability.HostMode.Any(hostMode =>
            string.Equals(hostMode, hostKind, StringComparison.OrdinalIgnoreCase));
    }

    private static string NormalizeCapabilityId(string? capabilityId)
    {
        // Null becomes empty and surrounding whitespace is removed, so "  foo " becomes "foo".
        return capabilityId?.Trim() ?? string.Empty;
    }
}
