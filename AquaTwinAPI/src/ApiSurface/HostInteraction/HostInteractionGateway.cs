/*
 * Routes host interaction requests (open, read state, set an element, invoke an element) to the
 * first adapter that claims the capability or interaction id, after checking each request against
 * capability policy from the resolver and the automation options. Results whose payload carries
 * sessions are remembered per caller and trimmed interaction id, and later calls must find their
 * session in that store. Set and invoke first re-read live state from the adapter and check the
 * element's mode. Invoking an "execute" element needs a confirmation token, then queues the work
 * with the approval coordinator. The queued delegate rebuilds the preview and runs only if its
 * digest still matches. GetState attaches the status of any operation queued for that session.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

/// <summary>
/// All mutable state lives in three collections guarded by _sessionGate, so callers on different
/// threads share one remembered-session store and one record of active operations.
/// </summary>
public sealed class HostInteractionGateway
{
    /// <summary>
    /// Upper bound on remembered sessions, enforced by TrimRememberedSessions after every
    /// RememberSession; the earliest-inserted keys are evicted first.
    /// </summary>
    private const int MaxRememberedSessions = 256;
    /// <summary>
    /// Lifetime handed to the token service when a confirmation token is issued for an execute
    /// invoke.
    /// </summary>
    private static readonly TimeSpan AuthorizationTokenTtl = TimeSpan.FromMinutes(5);
    /// <summary>
    /// The same scope string goes into the authorization binding, the queued approval request and
    /// every approval lookup, so operations recorded by this gateway can be found again.
    /// </summary>
    private const string AuthorizationScope = "hostInteraction";
    /// <summary>
    /// The public overloads all use this caller id, so every public call shares one session
    /// namespace, separate from sessions remembered under other caller ids.
    /// </summary>
    private const string TrustedInProcessCallerId = "trusted-in-process";
    /// <summary>
    /// Guards _sessions, _sessionOperations and _sessionOrder, and is also held while an execute
    /// request checks for an active operation, consumes its token and queues, so those steps act as
    /// one unit.
    /// </summary>
    private readonly object _sessionGate = new();
    /// <summary>
    /// Keyed by caller and trimmed interaction id; a newer session object for the same key replaces
    /// the older one.
    /// </summary>
    private readonly Dictionary<InteractionSessionKey, HostInteractionSession> _sessions = new();
    /// <summary>
    /// Operation id of the most recently queued execution for a session key; entries are dropped
    /// once the approval coordinator no longer returns that operation.
    /// </summary>
    private readonly Dictionary<InteractionSessionKey, string> _sessionOperations = new();
    /// <summary>
    /// Holds each key once, in the order it was first added to _sessions; updating an existing
    /// session does not re-enqueue it, so eviction follows first insertion, not recent use.
    /// </summary>
    private readonly Queue<InteractionSessionKey> _sessionOrder = new();
    /// <summary>
    /// Copied to a list once; adapter lookups take the first match in this order.
    /// </summary>
    private readonly IReadOnlyList<IHostInteractionAdapter> _adapters;
    private readonly ICapabilityResolver _capabilityResolver;
    private readonly AccessOptions _options;
    private readonly ExecutionAuthorizationTokenService _authorizationTokens;
    private readonly ExecutionApprovalCoordinator _approvals;
    private readonly IExecutionContextAuthority _executionContext;

    /// <summary>
    /// Public entry point that always creates its own token service and passes everything else
    /// through unchanged.
    /// </summary>
    public HostInteractionGateway(
        IEnumerable<IHostInteractionAdapter> adapters,
        ICapabilityResolver capabilityResolver,
        AccessOptions? options = null,
        IHostApprovalPort? hostApprovalPort = null,
        Func<string>? getAuthorizationContextStamp = null,
        ExecutionApprovalCoordinator? approvalCoordinator = null,
        IExecutionContextAuthority? executionContextAuthority = null,
        string? generationId = null)
        : this(
            adapters,
            capabilityResolver,
            options,
            hostApprovalPort,
            getAuthorizationContextStamp,
            new ExecutionAuthorizationTokenService(),
            approvalCoordinator,
            executionContextAuthority,
            generationId)
    {
    }

    /// <summary>
    /// Lets the token service be supplied; other missing collaborators get defaults, and only
    /// adapters, resolver and token service are required.
    /// </summary>
    internal HostInteractionGateway(
        IEnumerable<IHostInteractionAdapter> adapters,
        ICapabilityResolver capabilityResolver,
        AccessOptions? options,
        IHostApprovalPort? hostApprovalPort,
        Func<string>? getAuthorizationContextStamp,
        ExecutionAuthorizationTokenService authorizationTokens,
        ExecutionApprovalCoordinator? approvalCoordinator = null,
        IExecutionContextAuthority? executionContextAuthority = null,
        string? generationId = null)
    {
        _adapters = adapters?.ToList() ?? throw new ArgumentNullException(nameof(adapters));
        _capabilityResolver = capabilityResolver ?? throw new ArgumentNullException(nameof(capabilityResolver));
        _options = options ?? new AccessOptions();
        _authorizationTokens = authorizationTokens ?? throw new ArgumentNullException(nameof(authorizationTokens));
        // With no coordinator and no approval port supplied, the coordinator is built around
        // DenyHostApprovalPort.Instance.
        _approvals = approvalCoordinator ?? new ExecutionApprovalCoordinator(
            hostApprovalPort ?? DenyHostApprovalPort.Instance);
        // The default authority gets a random generation id unless one is given, and reads the
        // host kind, runtime gate context version and external stamp through lambdas, so each
        // capture sees current option values; missing parts become empty strings.
        _executionContext = executionContextAuthority ?? new DelegatingExecutionContextAuthority(
            generationId ?? $"interaction-gateway-{Guid.NewGuid():N}",
            () => _options.HostKind?.Trim() ?? string.Empty,
            () => _options.RuntimeGate.GetContextVersion() ?? string.Empty,
            () => getAuthorizationContextStamp?.Invoke() ?? string.Empty);
    }

    /// <summary>
    /// Uses the shared trusted caller id; internal callers pass their own id to keep sessions
    /// apart.
    /// </summary>
    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        return Open(request, TrustedInProcessCallerId);
    }

    /// <summary>
    /// Validates ids, applies capability policy, then forwards a rebuilt request to the first
    /// adapter whose CanOpen accepts it; with no such adapter the result is NotSupported, and any
    /// sessions in the result are remembered for this caller.
    /// </summary>
    internal HostInteractionResult Open(HostInteractionOpenRequest request, string callerId)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }
        // A blank caller id throws ArgumentException before cancellation is checked.
        callerId = NormalizeCallerId(callerId);
        request.CancellationToken.ThrowIfCancellationRequested();

        var capabilityId = Normalize(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            // The capability id is unknown at this point, so the result carries an empty one.
            return HostInteractionResult.InvalidRequest(string.Empty, "Host interaction capability ID is required.");
        }
        // A host kind must be supplied even when the configured host kind later overrides it.
        if (string.IsNullOrWhiteSpace(request.HostKind))
        {
            return HostInteractionResult.InvalidRequest(capabilityId, "Host kind is required.");
        }
        // Example: with options.HostKind set to " desktop ", the effective host kind is "desktop"
        // whatever the request sent.
        var hostKind = EffectiveHostKind(request.HostKind);

        // A non-null result is a refusal to return as-is; when it is null, capability holds the
        // resolved entry that is passed to the adapter.
        var policyResult = ApplyCapabilityPolicy(capabilityId, hostKind, out var capability);
        if (policyResult is not null)
        {
            return policyResult;
        }

        var adapter = FindAdapter(capabilityId, hostKind);
        // The adapter receives the trimmed capability id, the effective host kind and the resolved
        // capability rather than the caller's raw values.
        var openRequest = new HostInteractionOpenRequest
        {
            CapabilityId = capabilityId,
            HostKind = hostKind,
            Arguments = request.Arguments,
            CancellationToken = request.CancellationToken,
            ResolvedCapability = capability
        };
        // Checked again just before the adapter call, since resolution and lookup ran in between.
        request.CancellationToken.ThrowIfCancellationRequested();
        var result = adapter?.Open(openRequest) ?? HostInteractionResult.NotSupported(capabilityId);
        // Sessions are recorded under this caller, so later calls for them must use the same
        // caller id.
        RememberSession(result, callerId);
        return result;
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        return GetState(request, TrustedInProcessCallerId);
    }

    /// <summary>
    /// Requires a session remembered for this caller, re-applies policy against its remembered
    /// capability and host kind, asks the adapter that now claims the interaction id, then merges
    /// any queued execution status into the result.
    /// </summary>
    internal HostInteractionResult GetState(HostInteractionStateRequest request, string callerId)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }
        callerId = NormalizeCallerId(callerId);
        request.CancellationToken.ThrowIfCancellationRequested();

        var interactionId = Normalize(request.InteractionId);
        if (interactionId.Length == 0)
        {
            return HostInteractionResult.InvalidRequest(string.Empty, "Host interaction ID is required.");
        }
        // Even when no session is remembered, any operation recorded under this key is still
        // attached, so polling can report a finished execution.
        if (!TryGetSession(callerId, interactionId, out var session))
        {
            return AttachExecutionStatus(
                callerId,
                interactionId,
                HostInteractionResult.NotSupported(string.Empty));
        }

        var policyResult = ApplyCapabilityPolicy(session.CapabilityId, session.HostKind, out _);
        if (policyResult is not null)
        {
            return AttachExecutionStatus(callerId, interactionId, policyResult);
        }

        // The adapter is chosen again by interaction id, not stored with the session.
        var adapter = FindAdapterByInteractionId(interactionId);
        if (adapter is null)
        {
            return AttachExecutionStatus(
                callerId,
                interactionId,
                HostInteractionResult.NotSupported(session.CapabilityId));
        }

        // The caller's request is reused only when its id was already trimmed; otherwise a copy
        // carries the trimmed id.
        var adapterRequest = string.Equals(request.InteractionId, interactionId, StringComparison.Ordinal)
            ? request
            : new HostInteractionStateRequest
            {
                InteractionId = interactionId,
                CancellationToken = request.CancellationToken
            };
        request.CancellationToken.ThrowIfCancellationRequested();
        var result = adapter.GetState(adapterRequest);
        // The remembered session is refreshed from the adapter's state before execution status is
        // merged in.
        RememberSession(result, callerId);
        return AttachExecutionStatus(callerId, interactionId, result);
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        return SetElement(request, TrustedInProcessCallerId);
    }

    /// <summary>
    /// Sets a value only on an element whose live mode is exactly "assist"; other known modes are
    /// refused with ElementModeDenied.
    /// </summary>
    internal HostInteractionResult SetElement(HostInteractionSetElementRequest request, string callerId)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }
        callerId = NormalizeCallerId(callerId);
        request.CancellationToken.ThrowIfCancellationRequested();

        // Whitespace-only ids are rejected here, before any session lookup.
        var validation = ValidateElementRequest(request.InteractionId, request.ElementId);
        if (validation is not null)
        {
            return validation;
        }

        var interactionId = Normalize(request.InteractionId);
        if (!TryGetSession(callerId, interactionId, out var session))
        {
            return HostInteractionResult.NotSupported(string.Empty);
        }

        var policyResult = ApplyCapabilityPolicy(session.CapabilityId, session.HostKind, out _);
        if (policyResult is not null)
        {
            return policyResult;
        }

        var adapter = FindAdapterByInteractionId(interactionId);
        if (adapter is null)
        {
            return HostInteractionResult.NotSupported(session.CapabilityId);
        }

        // The element is checked against live state fetched from the adapter now, not the
        // remembered snapshot.
        var elementLookup = ResolveLiveElement(
            adapter,
            session,
            callerId,
            interactionId,
            Normalize(request.ElementId),
            request.CancellationToken,
            requireInvokeCommand: false,
            out _,
            out var element);
        if (elementLookup is not null)
        {
            return elementLookup;
        }
        // The null-forgiving access holds because ResolveLiveElement sets element whenever it
        // returns null.
        if (!string.Equals(element!.Mode, "assist", StringComparison.Ordinal))
        {
            return ElementModeDenied(session.CapabilityId, element, "set");
        }

        var adapterRequest = new HostInteractionSetElementRequest
        {
            InteractionId = interactionId,
            ElementId = Normalize(request.ElementId),
            Value = request.Value,
            CancellationToken = request.CancellationToken
        };
        request.CancellationToken.ThrowIfCancellationRequested();
        var result = adapter.SetElement(adapterRequest);
        RememberSession(result, callerId);
        return result;
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        return InvokeElement(request, TrustedInProcessCallerId);
    }

    /// <summary>
    /// After the live element checks, "manualOnly" is refused, "execute" goes through the
    /// confirmation and approval flow, and any other known mode is invoked directly without
    /// confirmation.
    /// </summary>
    internal HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request, string callerId)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }
        callerId = NormalizeCallerId(callerId);
        request.CancellationToken.ThrowIfCancellationRequested();

        var validation = ValidateElementRequest(request.InteractionId, request.ElementId);
        if (validation is not null)
        {
            return validation;
        }

        var interactionId = Normalize(request.InteractionId);
        if (!TryGetSession(callerId, interactionId, out var session))
        {
            return HostInteractionResult.NotSupported(string.Empty);
        }

        var policyResult = ApplyCapabilityPolicy(session.CapabilityId, session.HostKind, out var capability);
        if (policyResult is not null)
        {
            return policyResult;
        }

        var adapter = FindAdapterByInteractionId(interactionId);
        if (adapter is null)
        {
            return HostInteractionResult.NotSupported(session.CapabilityId);
        }

        var elementId = Normalize(request.ElementId);
        // Invoking needs the element to register an "invoke" command, unlike setting.
        var elementLookup = ResolveLiveElement(
            adapter,
            session,
            callerId,
            interactionId,
            elementId,
            request.CancellationToken,
            requireInvokeCommand: true,
            out var liveSession,
            out var element);
        if (elementLookup is not null)
        {
            return elementLookup;
        }
        if (string.Equals(element!.Mode, "manualOnly", StringComparison.Ordinal))
        {
            return ElementModeDenied(session.CapabilityId, element, "invoke");
        }
        if (string.Equals(element.Mode, "execute", StringComparison.Ordinal))
        {
            // capability and liveSession are non-null here, because both the policy check and the
            // live lookup returned null.
            return AuthorizeExecute(adapter, capability!, liveSession!, element, callerId, request);
        }

        var adapterRequest = new HostInteractionInvokeElementRequest
        {
            InteractionId = interactionId,
            ElementId = elementId,
            Arguments = request.Arguments,
            CancellationToken = request.CancellationToken
        };
        request.CancellationToken.ThrowIfCancellationRequested();
        var result = adapter.InvokeElement(adapterRequest);
        RememberSession(result, callerId);
        return result;
    }

    /// <summary>
    /// Returns null and sets both outputs only when every check passes; otherwise returns the
    /// result to hand back. Checks, in order: a successful state read, a live session with the same
    /// id, unchanged capability and host kind, a registered element, a known mode, visible and
    /// enabled, and, when requested, an invoke command.
    /// </summary>
    private HostInteractionResult ResolveLiveElement(
        IHostInteractionAdapter adapter,
        HostInteractionSession rememberedSession,
        string callerId,
        string interactionId,
        string elementId,
        System.Threading.CancellationToken cancellationToken,
        bool requireInvokeCommand,
        out HostInteractionSession? liveSession,
        out HostInteractionElement? element)
    {
        liveSession = null;
        element = null;
        cancellationToken.ThrowIfCancellationRequested();
        var stateResult = adapter.GetState(new HostInteractionStateRequest
        {
            InteractionId = interactionId,
            CancellationToken = cancellationToken
        });
        // A failed state read is returned unchanged, and both outputs stay null.
        if (!string.Equals(stateResult.Outcome, "success", StringComparison.Ordinal))
        {
            return stateResult;
        }

        // A state payload can list child sessions as well, so the one whose trimmed id matches is
        // picked.
        liveSession = EnumerateSessions(stateResult.Payload)
            .FirstOrDefault(candidate => string.Equals(
                Normalize(candidate.InteractionId),
                interactionId,
                StringComparison.Ordinal));
        if (liveSession is null)
        {
            return HostInteractionResult.NotReady(
                rememberedSession.CapabilityId,
                "The host adapter did not return authoritative live state for this interaction.",
                new { reason = "interactionStateUnavailable", interactionId });
        }
        // Capability ids must match exactly, while host kinds match case-insensitively.
        if (!string.Equals(
            liveSession.CapabilityId,
            rememberedSession.CapabilityId,
            StringComparison.Ordinal)
            || !string.Equals(
                liveSession.HostKind,
                rememberedSession.HostKind,
                StringComparison.OrdinalIgnoreCase))
        {
            return HostInteractionResult.NotReady(
                rememberedSession.CapabilityId,
                "The host interaction changed ownership while the command was being prepared.",
                new { reason = "staleInteractionContext", interactionId });
        }

        // The fresh state is remembered only after the ownership check, so a mismatched snapshot
        // never replaces the remembered one.
        RememberSession(stateResult, callerId);
        element = liveSession.Elements.FirstOrDefault(candidate => string.Equals(
            Normalize(candidate.ElementId),
            elementId,
            StringComparison.Ordinal));
        if (element is null)
        {
            return HostInteractionResult.InvalidRequest(
                rememberedSession.CapabilityId,
                $"Semantic element '{elementId}' is not registered in the current interaction state.");
        }
        if (!HostInteractionModes.IsKnown(element.Mode))
        {
            return HostInteractionResult.NotReady(
                rememberedSession.CapabilityId,
                $"Semantic element '{element.ElementId}' has no valid interaction permission mode.",
                new { reason = "interactionModeInvalid", elementId = element.ElementId });
        }
        if (!element.IsVisible || !element.IsEnabled)
        {
            return HostInteractionResult.NotReady(
                rememberedSession.CapabilityId,
                $"Semantic element '{element.ElementId}' is not currently visible and enabled.",
                new
                {
                    reason = "interactionElementUnavailable",
                    elementId = element.ElementId,
                    element.IsVisible,
                    element.IsEnabled
                });
        }
        // Commands are matched exactly, so "Invoke" would not count.
        if (requireInvokeCommand && !element.SupportedCommands.Any(command => string.Equals(
            command,
            "invoke",
            StringComparison.Ordinal)))
        {
            return HostInteractionResult.InvalidRequest(
                rememberedSession.CapabilityId,
                $"Semantic element '{element.ElementId}' does not register the invoke command.");
        }

        return null;
    }

    /// <summary>
    /// Two-step flow: a call without a token gets one issued and, under RequireApproval, returns it
    /// with the preview for confirmation. Any other decision that is not Deny uses the issued token
    /// at once. With a valid token, the call checks for an active operation, consumes the token and
    /// queues the execution, all under the session lock.
    /// </summary>
    private HostInteractionResult AuthorizeExecute(
        IHostInteractionAdapter adapter,
        CapabilityInfo capability,
        HostInteractionSession liveSession,
        HostInteractionElement element,
        string callerId,
        HostInteractionInvokeElementRequest request)
    {
        // This uses the ExecuteWorkflow risk regardless of the capability's own risk, which
        // ApplyCapabilityPolicy has already checked.
        var executeDecision = _options.GetDecision(CapabilityRisk.ExecuteWorkflow);
        if (executeDecision == AutomationDecision.Deny)
        {
            return HostInteractionResult.NotReady(capability.CapabilityId, $"Interactive execute is disabled by AI automation mode {_options.AutomationMode}.", new { reason = "automationModeDenied", mode = _options.AutomationMode.ToString(), risk = CapabilityRisk.ExecuteWorkflow.ToString() });
        }
        // The token is stripped so the preview and the queued arguments are the same on the
        // issuing and confirming calls; for example {"a":1,"confirmationToken":"t"} becomes
        // {"a":1}.
        var authorizedArguments = WithoutConfirmationToken(request.Arguments);
        var context = _executionContext.Capture();
        // The same binding and preview are passed to both Issue and Consume, and the binding
        // includes the captured context stamp and caller id.
        var binding = CreateAuthorizationBinding(capability, element, executeDecision, context.Stamp, callerId);
        ExecutionPreviewEnvelope preview;
        try
        {
            preview = ExecutionPreviewEnvelope.Create(
                binding,
                context,
                authorizedArguments,
                CreateInteractionAuthorizationTarget(liveSession, element));
        }
        catch (ExecutionPreviewTooLargeException ex)
        {
            return HostInteractionResult.NotReady(capability.CapabilityId, ex.Message, new { reason = "exactPreviewTooLarge" });
        }

        // A non-string token is rejected outright; otherwise ReadConfirmationToken would read it
        // as absent and a new token would be issued instead.
        if (request.Arguments.ValueKind == JsonValueKind.Object
            && request.Arguments.TryGetProperty("confirmationToken", out var tokenElement)
            && tokenElement.ValueKind != JsonValueKind.String)
        {
            return HostInteractionResult.InvalidRequest(capability.CapabilityId, "confirmationToken must be a string when supplied.");
        }
        // Trimmed, so a whitespace-only token counts as absent and leads to issuing a new one.
        var confirmationToken = ReadConfirmationToken(request.Arguments);
        if (confirmationToken.Length == 0)
        {
            ExecutionAuthorizationToken issued;
            try
            {
                issued = _authorizationTokens.Issue(binding, preview, AuthorizationTokenTtl);
            }
            catch (ExecutionAuthorizationCapacityException ex)
            {
                return HostInteractionResult.NotReady(capability.CapabilityId, ex.Message, new { reason = "authorizationCapacityReached" });
            }
            // The caller must call again with this token and the same arguments; nothing is queued
            // yet.
            if (executeDecision == AutomationDecision.RequireApproval)
            {
                return HostInteractionResult.NotReady(
                    capability.CapabilityId,
                    $"Semantic execute command '{element.ElementId}' requires exact preview confirmation and host approval.",
                    new
                    {
                        reason = "approvalRequired",
                        interactionId = liveSession.InteractionId,
                        elementId = element.ElementId,
                        elementMode = element.Mode,
                        confirmationToken = issued.ConfirmationToken,
                        confirmationExpiresAt = issued.ExpiresAt,
                        preview
                    });
            }

            // For decisions other than RequireApproval, the freshly issued token is consumed below
            // in the same call.
            confirmationToken = issued.ConfirmationToken;
        }

        try
        {
            var interactionId = Normalize(liveSession.InteractionId);
            var elementId = Normalize(element.ElementId);
            var sessionKey = new InteractionSessionKey(callerId, interactionId);
            ExecutionApprovalSnapshot queued;
            // The active check, token consumption, queueing and recording happen under one lock,
            // so two concurrent invokes on a session cannot both queue.
            lock (_sessionGate)
            {
                // A new execution is blocked only while the recorded operation is still known to
                // the coordinator and not terminal.
                if (_sessionOperations.TryGetValue(sessionKey, out var active)
                    && _approvals.TryGet(AuthorizationScope, callerId, interactionId, active, out var activeSnapshot)
                    && !ExecutionApprovalStatus.IsTerminal(activeSnapshot.Status))
                {
                    return new HostInteractionResult
                    {
                        Outcome = "notReady",
                        Message = "This interaction already has an active execution approval. Poll get_interaction_state before starting another execution.",
                        Payload = new
                        {
                            reason = "interactionExecutionAlreadyActive",
                            interactionId,
                            elementId,
                            operationId = activeSnapshot.OperationId,
                            approvalStatus = activeSnapshot.Status,
                            approvalExpiresAt = activeSnapshot.ExpiresAt
                        },
                        Provenance = HostInteractionProvenance.ForCapability(capability.CapabilityId),
                        ExecutionOperationId = activeSnapshot.OperationId,
                        ExecutionStatus = activeSnapshot.Status,
                        ExecutionPreview = activeSnapshot.ExecutionPreview
                    };
                }
                // Consume runs only after the active-operation check passes; an invalid result
                // returns its message as InvalidRequest.
                var consumed = _authorizationTokens.Consume(binding, confirmationToken, preview);
                if (!consumed.IsValid)
                {
                    return HostInteractionResult.InvalidRequest(capability.CapabilityId, consumed.Message);
                }

                // Cloned so the queued delegate holds arguments that do not depend on the
                // request's JsonDocument.
                var retainedArguments = authorizedArguments.Clone();
                // The Execute delegate runs later through the coordinator with a mutation lease,
                // and ClassifyResult turns its returned object into the operation's completion.
                queued = _approvals.Queue(new ExecutionApprovalRequest
                {
                    AuthorizationScope = AuthorizationScope,
                    CallerId = callerId,
                    ResourceKey = interactionId,
                    ExecutionPreview = preview,
                    ExpiresAt = consumed.ExpiresAt,
                    RequiresHostApproval = executeDecision == AutomationDecision.RequireApproval,
                    ClassifyResult = ClassifyInteractionExecutionResult,
                    Execute = mutationLease => ExecuteAuthorizedInteractionAndDrainAsync(
                        adapter,
                        capability.CapabilityId,
                        callerId,
                        interactionId,
                        elementId,
                        retainedArguments,
                        preview,
                        mutationLease.CancellationToken,
                        mutationLease)
                });
                // Recording the id lets the active check above and AttachExecutionStatus in
                // GetState find this operation.
                _sessionOperations[sessionKey] = queued.OperationId;
            }

            // Both branches report success for queueing only; the outcome of the execution itself
            // arrives through GetState.
            var waitingForHost = executeDecision == AutomationDecision.RequireApproval;
            return new HostInteractionResult
            {
                Outcome = "success",
                Message = waitingForHost
                    ? "Waiting for host approval. Poll get_interaction_state with the same interactionId."
                    : "Execution automatically approved by FullAccess automation policy. Poll get_interaction_state with the same interactionId.",
                Payload = new
                {
                    reason = waitingForHost ? "waitingForUserApproval" : "executionAutomaticallyApproved",
                    interactionId,
                    elementId,
                    operationId = queued.OperationId,
                    expiresAt = queued.ExpiresAt
                },
                Provenance = new HostInteractionProvenance
                {
                    CapabilityId = capability.CapabilityId,
                    Adapter = nameof(HostInteractionGateway)
                },
                ExecutionOperationId = queued.OperationId,
                ExecutionStatus = queued.Status,
                ExecutionPreview = preview
            };
        }
        catch (ExecutionApprovalCapacityException ex)
        {
            // Thrown by Queue when the coordinator is full; nothing has been recorded for the
            // session in that case.
            return HostInteractionResult.NotReady(capability.CapabilityId, ex.Message, new { reason = "approvalCapacityReached" });
        }
    }

    /// <summary>
    /// Builds the binding shared by token issue, consumption and preview. Example: capability "c1"
    /// and element " run " give the target "c1:run", and the risk field pairs the capability's risk
    /// with ExecuteWorkflow.
    /// </summary>
    private ExecutionAuthorizationBinding CreateAuthorizationBinding(
        CapabilityInfo capability,
        HostInteractionElement element,
        AutomationDecision executeDecision,
        string contextStamp,
        string callerId)
    {
        return new ExecutionAuthorizationBinding(
            callerId,
            AuthorizationScope,
            $"{capability.CapabilityId}:{Normalize(element.ElementId)}",
            capability.SchemaVersion ?? string.Empty,
            $"{capability.Risk}->{CapabilityRisk.ExecuteWorkflow}",
            executeDecision.ToString(),
            executeDecision == AutomationDecision.RequireApproval,
            capability.Availability.IsAvailable,
            capability.Availability.UnavailableReason ?? string.Empty,
            contextStamp);
    }

    /// <summary>
    /// Runs later from the approval coordinator. It repeats the session, policy, live element and
    /// mode checks, rebuilds the preview from current state and compares its digest with the
    /// authorized one; any mismatch returns StaleExecuteContext rather than invoking.
    /// </summary>
    private HostInteractionResult ExecuteAuthorizedInteraction(
        IHostInteractionAdapter adapter,
        string capabilityId,
        string callerId,
        string interactionId,
        string elementId,
        JsonElement arguments,
        ExecutionPreviewEnvelope authorizedPreview,
        System.Threading.CancellationToken cancellationToken,
        IExecutionMutationLease mutationLease)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The session may have been evicted from the remembered store since the execution was
        // queued.
        if (!TryGetSession(callerId, interactionId, out var session))
        {
            return StaleExecuteContext(capabilityId, elementId);
        }
        var policy = ApplyCapabilityPolicy(session.CapabilityId, session.HostKind, out var capability);
        if (policy is not null || capability is null)
        {
            return StaleExecuteContext(capabilityId, elementId);
        }
        var elementLookup = ResolveLiveElement(
            adapter,
            session,
            callerId,
            interactionId,
            elementId,
            cancellationToken,
            requireInvokeCommand: true,
            out var liveSession,
            out var element);
        if (elementLookup is not null || liveSession is null || element is null)
        {
            return elementLookup ?? StaleExecuteContext(capabilityId, elementId);
        }

        // The decision is read again, so switching to Deny or changing the element's mode after
        // approval stops execution.
        var decision = _options.GetDecision(CapabilityRisk.ExecuteWorkflow);
        if (decision == AutomationDecision.Deny
            || !string.Equals(element.Mode, "execute", StringComparison.Ordinal))
        {
            return StaleExecuteContext(capabilityId, elementId);
        }

        // A fresh context capture feeds the rebuilt preview; if the digest then differs from the
        // approved one, the run stops.
        var context = _executionContext.Capture();
        var binding = CreateAuthorizationBinding(capability, element, decision, context.Stamp, callerId);
        ExecutionPreviewEnvelope preview;
        try
        {
            preview = ExecutionPreviewEnvelope.Create(
                binding,
                context,
                arguments,
                CreateInteractionAuthorizationTarget(liveSession, element));
        }
        catch (ExecutionPreviewTooLargeException)
        {
            return StaleExecuteContext(capabilityId, elementId);
        }
        if (!string.Equals(preview.Digest, authorizedPreview.Digest, StringComparison.Ordinal))
        {
            return StaleExecuteContext(capabilityId, elementId);
        }

        // Handed to the adapter so it can mark the execution started at its mutation boundary;
        // HasStarted is read after the call.
        var start = new ExecutionStartAuthorization(
            _executionContext,
            authorizedPreview,
            cancellationToken,
            mutationLease);

        var invokeRequest = new HostInteractionInvokeElementRequest
        {
            InteractionId = interactionId,
            ElementId = elementId,
            Arguments = arguments,
            CancellationToken = cancellationToken,
            ExecutionStart = start,
            ApprovedExecutionPreview = authorizedPreview
        };
        var result = adapter.InvokeElement(invokeRequest);
        // If the adapter never marked the start, its result is discarded and NotReady is returned
        // instead.
        if (!start.HasStarted)
        {
            return HostInteractionResult.NotReady(
                capabilityId,
                "The host adapter did not claim the authorized execution at its mutation boundary.",
                new { reason = "authorizedExecutionNotStarted" });
        }
        RememberSession(result, callerId);
        return result;
    }

    /// <summary>
    /// When the result carries a MutationCompletion, it publishes the running result through the
    /// lease and then awaits the completion, so the delegate finishes only after the mutation does.
    /// </summary>
    private async Task<object> ExecuteAuthorizedInteractionAndDrainAsync(
        IHostInteractionAdapter adapter,
        string capabilityId,
        string callerId,
        string interactionId,
        string elementId,
        JsonElement arguments,
        ExecutionPreviewEnvelope authorizedPreview,
        System.Threading.CancellationToken cancellationToken,
        IExecutionMutationLease mutationLease)
    {
        var result = ExecuteAuthorizedInteraction(
            adapter,
            capabilityId,
            callerId,
            interactionId,
            elementId,
            arguments,
            authorizedPreview,
            cancellationToken,
            mutationLease);
        if (result.MutationCompletion is not null)
        {
            mutationLease.PublishRunningResult(result);
            await result.MutationCompletion.ConfigureAwait(false);
        }
        return result;
    }

    /// <summary>
    /// Target object passed to ExecutionPreviewEnvelope.Create by both AuthorizeExecute and
    /// ExecuteAuthorizedInteraction, so live state is built the same way on both calls.
    /// </summary>
    internal static object CreateInteractionAuthorizationTarget(
        HostInteractionSession session,
        HostInteractionElement element)
    {
        return new
        {
            interactionId = session.InteractionId,
            capabilityId = session.CapabilityId,
            hostKind = session.HostKind,
            validationMessages = session.ValidationMessages,
            liveState = HostInteractionDescriptionSerialization.SerializeAuthorizationElement(element),
            elementId = element.ElementId,
            elementMode = element.Mode
        };
    }

    /// <summary>
    /// Non-object arguments become an empty object, so the preview always receives a JSON object.
    /// </summary>
    private static JsonElement WithoutConfirmationToken(JsonElement arguments)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return JsonSerializer.SerializeToElement(new { });
        }
        // Every property except "confirmationToken" is kept, each cloned, with names compared
        // ordinally.
        var retained = arguments
            .EnumerateObject()
            .Where(property => !string.Equals(
                property.Name,
                "confirmationToken",
                StringComparison.Ordinal))
            .ToDictionary(
                property => property.Name,
                property => property.Value.Clone(),
                StringComparer.Ordinal);
        return JsonSerializer.SerializeToElement(retained);
    }

    /// <summary>
    /// Returns the trimmed string token, or empty when arguments are not an object, the property is
    /// missing or it is not a string.
    /// </summary>
    private static string ReadConfirmationToken(JsonElement arguments)
    {
        if (arguments.ValueKind != JsonValueKind.Object
            || !arguments.TryGetProperty("confirmationToken", out var token)
            || token.ValueKind != JsonValueKind.String)
        {
            return string.Empty;
        }

        return token.GetString()?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Shared refusal for a mode that forbids the operation; operation is "set" or "invoke".
    /// </summary>
    private static HostInteractionResult ElementModeDenied(
        string capabilityId,
        HostInteractionElement element,
        string operation)
    {
        return HostInteractionResult.NotReady(
            capabilityId,
            $"Semantic element '{element.ElementId}' mode '{element.Mode}' does not allow {operation}.",
            new { reason = "interactionModeDenied", elementId = element.ElementId, elementMode = element.Mode, operation });
    }

    /// <summary>
    /// Every reason a queued execution no longer matches its approval maps to this one notReady
    /// result.
    /// </summary>
    private static HostInteractionResult StaleExecuteContext(string capabilityId, string elementId)
    {
        return HostInteractionResult.NotReady(
            capabilityId,
            "The host interaction, project, license, policy, or semantic target changed after preview.",
            new { reason = "staleExecutionContext", elementId });
    }

    /// <summary>
    /// Maps "success" to Completed, "cancelled" to Cancelled, and any other outcome or a non-result
    /// value to Failed.
    /// </summary>
    private static ExecutionApprovalCompletion ClassifyInteractionExecutionResult(object? value)
    {
        if (value is not HostInteractionResult result)
        {
            return ExecutionApprovalCompletion.Failed("Host interaction execution did not return a HostInteractionResult.");
        }

        if (string.Equals(result.Outcome, "success", StringComparison.Ordinal))
        {
            return ExecutionApprovalCompletion.Completed(result.Message);
        }
        if (string.Equals(result.Outcome, "cancelled", StringComparison.Ordinal))
        {
            return ExecutionApprovalCompletion.Cancelled(result.Message);
        }
        return ExecutionApprovalCompletion.Failed(result.Message);
    }

    /// <summary>
    /// First adapter in constructor order whose CanOpen accepts the pair, or null.
    /// </summary>
    private IHostInteractionAdapter? FindAdapter(string capabilityId, string hostKind)
    {
        return _adapters.FirstOrDefault(adapter => adapter.CanOpen(capabilityId, hostKind));
    }

    /// <summary>
    /// First adapter in constructor order that claims the interaction id, or null.
    /// </summary>
    private IHostInteractionAdapter? FindAdapterByInteractionId(string interactionId)
    {
        return _adapters.FirstOrDefault(adapter => adapter.CanHandleInteraction(interactionId));
    }

    /// <summary>
    /// Records sessions only from "success", "notReady" or "cancelled" results; other outcomes,
    /// payloads without sessions and sessions with blank ids change nothing.
    /// </summary>
    private void RememberSession(HostInteractionResult result, string callerId)
    {
        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal)
            && !string.Equals(result.Outcome, "notReady", StringComparison.Ordinal)
            && !string.Equals(result.Outcome, "cancelled", StringComparison.Ordinal))
        {
            return;
        }

        var sessions = EnumerateSessions(result.Payload)
            .Where(session => !string.IsNullOrWhiteSpace(session.InteractionId))
            .ToList();
        if (sessions.Count == 0)
        {
            return;
        }

        lock (_sessionGate)
        {
            foreach (var session in sessions)
            {
                // Keys use the trimmed id, matching TryGetSession and the other lookups.
                var normalizedInteractionId = Normalize(session.InteractionId);
                var remembered = new InteractionSessionKey(callerId, normalizedInteractionId);
                // Only a new key is enqueued, so the order queue holds each live key once.
                if (!_sessions.ContainsKey(remembered))
                {
                    _sessionOrder.Enqueue(remembered);
                }

                _sessions[remembered] = session;
            }

            // Trimmed inside the same lock, so the count limit holds when the lock is released.
            TrimRememberedSessions();
        }
    }

    /// <summary>
    /// Merges the recorded operation into a result. While the operation is not terminal, the result
    /// keeps its own outcome, payload and validation. Once terminal, the execution's own result
    /// takes over and the live state moves to LiveStatePayload.
    /// </summary>
    private HostInteractionResult AttachExecutionStatus(
        string callerId,
        string interactionId,
        HostInteractionResult result)
    {
        var key = new InteractionSessionKey(callerId, interactionId);
        string? operationId;
        lock (_sessionGate)
        {
            _sessionOperations.TryGetValue(key, out operationId);
        }
        // No recorded id, or the coordinator no longer returns that operation: the result is
        // returned unchanged.
        if (string.IsNullOrWhiteSpace(operationId)
            || !_approvals.TryGet(AuthorizationScope, callerId, interactionId, operationId, out var snapshot))
        {
            // The mapping is removed only if it still names the same operation, since another
            // execution may have been queued between the two locks.
            if (!string.IsNullOrWhiteSpace(operationId))
            {
                lock (_sessionGate)
                {
                    if (_sessionOperations.TryGetValue(key, out var active)
                        && string.Equals(active, operationId, StringComparison.Ordinal))
                    {
                        _sessionOperations.Remove(key);
                    }
                }
            }
            return result;
        }

        // The completion is used only when the stored result is a HostInteractionResult.
        var completion = snapshot.Result as HostInteractionResult;
        var terminal = ExecutionApprovalStatus.IsTerminal(snapshot.Status);
        // Without a completion: Cancelled maps to cancelled, Completed keeps the incoming outcome,
        // and any other status becomes notReady.
        var outcome = completion?.Outcome ?? snapshot.Status switch
        {
            ExecutionApprovalStatus.Cancelled => HostInteractionOutcome.Cancelled,
            ExecutionApprovalStatus.Completed => result.Outcome,
            _ => HostInteractionOutcome.NotReady
        };
        // With no completion, a terminal status gets a small payload naming the operation and its
        // status.
        var payload = completion?.Payload ?? (terminal
            ? new { reason = "executionTerminal", operationId = snapshot.OperationId, approvalStatus = snapshot.Status }
            : result.Payload);
        return new HostInteractionResult
        {
            Outcome = terminal ? outcome : result.Outcome,
            Message = terminal
                ? (completion?.Message ?? snapshot.Message ?? result.Message)
                : result.Message ?? snapshot.Message,
            Payload = terminal ? payload : result.Payload,
            Validation = terminal ? completion?.Validation : result.Validation,
            LiveStatePayload = terminal ? result.Payload : null,
            Provenance = completion?.Provenance ?? result.Provenance,
            ExecutionOperationId = snapshot.OperationId,
            ExecutionStatus = snapshot.Status,
            ExecutionPreview = snapshot.ExecutionPreview
        };
    }

    /// <summary>
    /// A single session payload yields itself. A child-session payload yields Session, ChildSession
    /// and then each of ChildSessions. Any other payload yields nothing.
    /// </summary>
    private static IEnumerable<HostInteractionSession> EnumerateSessions(object? payload)
    {
        if (payload is HostInteractionSession session)
        {
            yield return session;
            yield break;
        }

        if (payload is not HostInteractionChildSessionPayload childPayload)
        {
            yield break;
        }

        if (childPayload.Session is not null)
        {
            yield return childPayload.Session;
        }

        if (childPayload.ChildSession is not null)
        {
            yield return childPayload.ChildSession;
        }

        foreach (var childSession in childPayload.ChildSessions)
        {
            yield return childSession;
        }
    }

    /// <summary>
    /// Trims the id before the lookup, so callers may pass raw ids.
    /// </summary>
    private bool TryGetSession(string callerId, string interactionId, out HostInteractionSession session)
    {
        lock (_sessionGate)
        {
            return _sessions.TryGetValue(new InteractionSessionKey(callerId, Normalize(interactionId)), out session!);
        }
    }

    /// <summary>
    /// Returns null when allowed, setting capability. Otherwise returns a refusal, checking in
    /// order: unknown capability, wrong lane, automation denial for the capability's risk,
    /// unsupported host, unavailable capability. Capability stays set even when a later check
    /// fails.
    /// </summary>
    private HostInteractionResult? ApplyCapabilityPolicy(
        string capabilityId,
        string hostKind,
        out CapabilityInfo? capability)
    {
        // Looked up by exact trimmed id, not by search.
        capability = _capabilityResolver.ResolveExact(Normalize(capabilityId));
        if (capability is null)
        {
            return HostInteractionResult.NotSupported(capabilityId);
        }

        // Capabilities in any other lane are reported as not supported.
        if (capability.Lane != CapabilityLane.HostInteraction)
        {
            return HostInteractionResult.NotSupported(capabilityId);
        }

        var risk = capability.Risk;
        var requestedHostKind = hostKind;
        var automationDecision = _options.GetDecision(risk);
        if (automationDecision == AutomationDecision.Deny)
        {
            return HostInteractionResult.NotReady(capabilityId, $"{risk} host interaction is disabled by AI automation mode {_options.AutomationMode}.", new { reason = "automationModeDenied", mode = _options.AutomationMode.ToString(), risk = risk.ToString() });
        }

        // The host check compares against the effective host kind passed in by the caller.
        if (!SupportsHost(capability, requestedHostKind))
        {
            return HostInteractionResult.NotReady(
                capabilityId,
                $"Capability requires host mode {string.Join(", ", capability.HostMode)}; current host is {requestedHostKind}.",
                new { reason = "hostNotSupported", supportedHostModes = capability.HostMode, hostKind = requestedHostKind });
        }

        if (!capability.Availability.IsAvailable)
        {
            return HostInteractionResult.NotReady(
                capabilityId,
                capability.Availability.UnavailableReason ?? "Host interaction capability is not ready.",
                new { reason = "capabilityNotReady", unavailableReason = capability.Availability.UnavailableReason });
        }

        return null;
    }

    /// <summary>
    /// A configured host kind overrides the request's value; the request's value is used only when
    /// none is configured.
    /// </summary>
    private string EffectiveHostKind(string requestHostKind)
    {
        return string.IsNullOrWhiteSpace(_options.HostKind)
            ? Normalize(requestHostKind)
            : _options.HostKind.Trim();
    }

    /// <summary>
    /// First drops operation records the coordinator no longer returns, then evicts the
    /// earliest-inserted sessions until at most MaxRememberedSessions remain; for example 257
    /// sessions lose exactly the oldest one.
    /// </summary>
    private void TrimRememberedSessions()
    {
        // Iterates a copy, because entries are removed during the loop.
        foreach (var operation in _sessionOperations.ToArray())
        {
            if (!_approvals.TryGet(AuthorizationScope, operation.Key.CallerId, operation.Key.InteractionId, operation.Value, out _))
            {
                _sessionOperations.Remove(operation.Key);
            }
        }
        while (_sessions.Count > MaxRememberedSessions && _sessionOrder.Count > 0)
        {
            var interactionId = _sessionOrder.Dequeue();
            _sessions.Remove(interactionId);
        }
    }

    private static bool SupportsHost(CapabilityInfo capability, string hostKind)
    {
        // An empty host mode list accepts every host kind.
        if (capability.HostMode.Count == 0)
        {
            return true;
        }

        return capability.HostMode.Any(hostMode => string.Equals(hostMode, hostKind, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Rejects null or whitespace ids, checking the interaction id first.
    /// </summary>
    private static HostInteractionResult? ValidateElementRequest(string interactionId, string elementId)
    {
        if (string.IsNullOrWhiteSpace(interactionId))
        {
            return HostInteractionResult.InvalidRequest(string.Empty, "Host interaction ID is required.");
        }

        if (string.IsNullOrWhiteSpace(elementId))
        {
            return HostInteractionResult.InvalidRequest(string.Empty, "Host interaction element ID is required.");
        }

        return null;
    }

    /// <summary>
    /// Null becomes empty, so callers can test Length instead of checking for null.
    /// </summary>
    private static string Normalize(string? value)
    {
        return value?.Trim() ?? string.Empty;
    }

    private static string NormalizeCallerId(string? callerId)
    {
        var normalized = callerId?.Trim() ?? string.Empty;
        return normalized.Length == 0
            ? throw new ArgumentException("Caller ID is required.", nameof(callerId))
            : normalized;
    }

    /// <summary>
    /// Record struct equality compares both strings ordinally, so keys differing only in case are
    /// distinct.
    /// </summary>
    private readonly record struct InteractionSessionKey(string CallerId, string InteractionId);
}
