/*
 * Validates host interaction requests, applies per-capability automation and host policy, and
 * routes each call to the first registered adapter that accepts it. Open is keyed by capability ID
 * and host kind. The follow-up calls GetState, SetElement and InvokeElement are keyed by an
 * interaction ID and proceed only for sessions seen in an earlier success or notReady result.
 * RememberSession keeps those sessions in a bounded, lock-guarded map. Each follow-up re-runs the
 * policy check against the capability and host kind stored with the session, so a denied or
 * unavailable capability is blocked at every step, not just at open.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

namespace AquaTwinAPI.ApiSurface.HostInteraction;

/// <summary>
/// Routes API-owned open host interaction capabilities to registered native adapters.
/// The gateway validates the stable request and DTO envelope; native adapters own the
/// backing host state.
/// </summary>
public sealed class HostInteractionGateway
{
    /// <summary>
    /// Upper bound on remembered sessions. Once it is exceeded, the earliest first-seen interaction
    /// IDs are dropped, and follow-up calls on them return notSupported.
    /// </summary>
    private const int MaxRememberedSessions = 256;
    /// <summary>
    /// Order matters: FindAdapter and FindAdapterByInteractionId pick the first adapter that
    /// accepts, so earlier adapters win.
    /// </summary>
    private readonly IReadOnlyList<IHostInteractionAdapter> _adapters;
    /// <summary>
    /// Policy lookup keyed by trimmed capability ID. Capabilities missing here pass policy
    /// unchecked and go straight to adapter routing.
    /// </summary>
    private readonly IReadOnlyDictionary<string, CapabilityInfo> _capabilities;
    private readonly AccessOptions _options;
    /// <summary>
    /// Guards both _sessions and _sessionOrder, which must change together to keep the eviction
    /// queue in step with the map.
    /// </summary>
    private readonly object _sessionGate = new();
    private readonly Dictionary<string, HostInteractionSession> _sessions = new(StringComparer.Ordinal);
    /// <summary>
    /// Interaction IDs in the order they were first remembered. An ID already in the map is not
    /// enqueued again, so updating a session does not move it later in eviction order.
    /// </summary>
    private readonly Queue<string> _sessionOrder = new();

    /// <summary>
    /// With no capability list, ApplyCapabilityPolicy finds nothing, and every request goes
    /// straight to adapter routing with default AccessOptions.
    /// </summary>
    public HostInteractionGateway(IEnumerable<IHostInteractionAdapter> adapters)
        : this(adapters, Array.Empty<CapabilityInfo>(), null)
    {
    }

    public HostInteractionGateway(
        IEnumerable<IHostInteractionAdapter> adapters,
        IEnumerable<CapabilityInfo> capabilities,
        AccessOptions? options = null)
    {
        _adapters = adapters?.ToList() ?? throw new ArgumentNullException(nameof(adapters));
        // Blank IDs are skipped; IDs that collide after trimming make ToDictionary throw here.
        _capabilities = (capabilities ?? throw new ArgumentNullException(nameof(capabilities)))
            .Where((capability) => !string.IsNullOrWhiteSpace(capability.CapabilityId))
            .ToDictionary((capability) => Normalize(capability.CapabilityId), (capability) => capability, StringComparer.Ordinal);
        // A null options argument falls back to a default AccessOptions, whose decisions and host
        // kind then govern ApplyCapabilityPolicy and EffectiveHostKind.
        _options = options ?? new AccessOptions();
    }

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var capabilityId = Normalize(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return HostInteractionResult.InvalidRequest(string.Empty, "Host interaction capability ID is required.");
        }

        // Checked on the raw request even when AccessOptions supplies a host kind that will
        // override it.
        if (string.IsNullOrWhiteSpace(request.HostKind))
        {
            return HostInteractionResult.InvalidRequest(capabilityId, "Host kind is required.");
        }

        var effectiveHostKind = EffectiveHostKind(request.HostKind);
        // Policy runs before adapter lookup, so a denied or approval-gated capability returns
        // notReady without any adapter being asked.
        var policyResult = ApplyCapabilityPolicy(capabilityId, effectiveHostKind);
        if (policyResult is not null)
        {
            return policyResult;
        }

        var adapter = FindAdapter(capabilityId, effectiveHostKind);
        // The original request is forwarded untouched when trimming and the host override changed
        // nothing. Otherwise a copy carries the trimmed ID, the effective host kind and the same
        // Arguments.
        var effectiveRequest = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal) &&
                               string.Equals(request.HostKind, effectiveHostKind, StringComparison.Ordinal)
            ? request
            : new HostInteractionOpenRequest
            {
                CapabilityId = capabilityId,
                HostKind = effectiveHostKind,
                Arguments = request.Arguments,
            };
        // If no adapter accepts, the result is notSupported; RememberSession ignores that outcome,
        // so no session is stored.
        var result = adapter?.Open(effectiveRequest) ?? HostInteractionResult.NotSupported(capabilityId);
        RememberSession(result);
        return result;
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var interactionId = Normalize(request.InteractionId);
        if (interactionId.Length == 0)
        {
            return HostInteractionResult.InvalidRequest(string.Empty, "Host interaction ID is required.");
        }

        // Only interaction IDs seen in an earlier success or notReady payload are routed. Unknown
        // ones get notSupported with an empty capability ID, because no capability is known at
        // this point.
        if (!TryGetSession(interactionId, out var session))
        {
            return HostInteractionResult.NotSupported(string.Empty);
        }

        // Re-checks policy with the capability and host kind recorded on the session, not with
        // anything from this request.
        var policyResult = ApplyCapabilityPolicy(session.CapabilityId, session.HostKind);
        if (policyResult is not null)
        {
            return policyResult;
        }

        // The adapter is chosen by interaction ID through CanHandleInteraction, not by the
        // session's capability, so it can differ from the adapter that answered Open.
        var adapter = FindAdapterByInteractionId(interactionId);
        var effectiveRequest = string.Equals(request.InteractionId, interactionId, StringComparison.Ordinal)
            ? request
            : new HostInteractionStateRequest
            {
                InteractionId = interactionId,
            };
        return adapter?.GetState(effectiveRequest) ?? HostInteractionResult.NotSupported(string.Empty);
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Validation runs on the raw strings before trimming, so whitespace-only IDs are rejected
        // here as invalidRequest.
        var validationResult = ValidateElementRequest(request.InteractionId, request.ElementId);
        if (validationResult is not null)
        {
            return validationResult;
        }

        var interactionId = Normalize(request.InteractionId);
        if (!TryGetSession(interactionId, out var session))
        {
            return HostInteractionResult.NotSupported(string.Empty);
        }

        var policyResult = ApplyCapabilityPolicy(session.CapabilityId, session.HostKind);
        if (policyResult is not null)
        {
            return policyResult;
        }

        var adapter = FindAdapterByInteractionId(interactionId);
        var effectiveRequest = string.Equals(request.InteractionId, interactionId, StringComparison.Ordinal)
            ? request
            : new HostInteractionSetElementRequest
            {
                InteractionId = interactionId,
                ElementId = request.ElementId,
                Value = request.Value,
            };
        // The adapter's result is remembered, so a session snapshot in its payload replaces the
        // stored one under the same ID.
        var result = adapter?.SetElement(effectiveRequest) ?? HostInteractionResult.NotSupported(string.Empty);
        RememberSession(result);
        return result;
    }

    /// <summary>
    /// Same flow as SetElement, but it forwards Arguments instead of Value.
    /// </summary>
    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var validationResult = ValidateElementRequest(request.InteractionId, request.ElementId);
        if (validationResult is not null)
        {
            return validationResult;
        }

        var interactionId = Normalize(request.InteractionId);
        if (!TryGetSession(interactionId, out var session))
        {
            return HostInteractionResult.NotSupported(string.Empty);
        }

        var policyResult = ApplyCapabilityPolicy(session.CapabilityId, session.HostKind);
        if (policyResult is not null)
        {
            return policyResult;
        }

        var adapter = FindAdapterByInteractionId(interactionId);
        var effectiveRequest = string.Equals(request.InteractionId, interactionId, StringComparison.Ordinal)
            ? request
            : new HostInteractionInvokeElementRequest
            {
                InteractionId = interactionId,
                ElementId = request.ElementId,
                Arguments = request.Arguments,
            };
        var result = adapter?.InvokeElement(effectiveRequest) ?? HostInteractionResult.NotSupported(string.Empty);
        RememberSession(result);
        return result;
    }

    private IHostInteractionAdapter? FindAdapter(string capabilityId, string hostKind)
    {
        return _adapters.FirstOrDefault((adapter) => adapter.CanOpen(capabilityId, hostKind));
    }

    private IHostInteractionAdapter? FindAdapterByInteractionId(string interactionId)
    {
        return _adapters.FirstOrDefault((adapter) => adapter.CanHandleInteraction(interactionId));
    }

    /// <summary>
    /// Stores every session carried by a success or notReady result. The policy checks and
    /// ApiOnlyHostInteractionAdapter return anonymous payload objects, so EnumerateSessions yields
    /// nothing for them and nothing is stored.
    /// </summary>
    private void RememberSession(HostInteractionResult result)
    {
        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal) &&
            !string.Equals(result.Outcome, "notReady", StringComparison.Ordinal))
        {
            return;
        }

        // Sessions with blank interaction IDs are filtered out before the lock is taken, so the
        // locked section only updates the map.
        var sessions = EnumerateSessions(result.Payload)
            .Where((session) => !string.IsNullOrWhiteSpace(session.InteractionId))
            .ToList();
        if (sessions.Count == 0)
        {
            return;
        }

        lock (_sessionGate)
        {
            foreach (var session in sessions)
            {
                var interactionId = Normalize(session.InteractionId);
                if (!_sessions.ContainsKey(interactionId))
                {
                    _sessionOrder.Enqueue(interactionId);
                }

                // Last write wins: a later session with the same trimmed ID, even within one
                // payload, replaces the earlier one.
                _sessions[interactionId] = session;
            }

            // For example, with 256 remembered IDs, adding a 257th new ID dequeues and removes the
            // oldest first-seen ID, bringing the count back to 256.
            TrimRememberedSessions();
        }
    }

    /// <summary>
    /// Any payload other than a session or a child-session payload, including null, yields an empty
    /// sequence. For a child payload the order is Session, then ChildSession, then each entry of
    /// ChildSessions.
    /// </summary>
    private static IEnumerable<HostInteractionSession> EnumerateSessions(object? payload)
    {
        switch (payload)
        {
            case HostInteractionSession session:
                yield return session;
                yield break;

            case HostInteractionChildSessionPayload childPayload:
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

                yield break;
        }
    }

    private bool TryGetSession(string interactionId, out HostInteractionSession session)
    {
        lock (_sessionGate)
        {
            // Normalizes again, so callers may pass an untrimmed ID.
            return _sessions.TryGetValue(Normalize(interactionId), out session!);
        }
    }

    /// <summary>
    /// Returns null when the call may proceed. Otherwise it returns the first failing check as
    /// notReady, in this order: automation denial, approval requirement, host match, availability.
    /// An unknown capability ID returns null, leaving the decision to the adapters.
    /// </summary>
    private HostInteractionResult? ApplyCapabilityPolicy(string capabilityId, string hostKind)
    {
        if (!_capabilities.TryGetValue(Normalize(capabilityId), out var capability))
        {
            return null;
        }

        var currentHostKind = hostKind;
        // The decision depends only on the capability's Risk and the configured options; the
        // request itself plays no part.
        var decision = _options.GetDecision(capability.Risk);
        if (decision == AutomationDecision.Deny)
        {
            return HostInteractionResult.NotReady(
                capabilityId,
                $"{capability.Risk} host interaction is disabled by AI automation mode {_options.AutomationMode}.",
                new
                {
                    reason = "automationModeDenied",
                    automationMode = _options.AutomationMode.ToString(),
                    requiredRisk = capability.Risk.ToString(),
                });
        }

        if (decision == AutomationDecision.RequireApproval)
        {
            return HostInteractionResult.NotReady(
                capabilityId,
                $"{capability.Risk} host interaction requires approval before execution.",
                new
                {
                    reason = "approvalRequired",
                    automationMode = _options.AutomationMode.ToString(),
                    requiredRisk = capability.Risk.ToString(),
                });
        }

        if (!SupportsHost(capability, currentHostKind))
        {
            return HostInteractionResult.NotReady(
                capabilityId,
                $"Capability requires host mode {string.Join(", ", capability.HostMode)}; current host is {currentHostKind}.",
                new
                {
                    reason = "hostNotSupported",
                    requiredHosts = capability.HostMode,
                    currentHost = currentHostKind,
                });
        }

        // Checked last, so a capability that is both denied and unavailable reports the denial.
        if (!capability.Availability.IsAvailable)
        {
            return HostInteractionResult.NotReady(
                capabilityId,
                capability.Availability.UnavailableReason ?? "Host interaction capability is not ready.",
                new { reason = "capabilityNotReady", availabilityReason = capability.Availability.UnavailableReason });
        }

        return null;
    }

    /// <summary>
    /// A configured host kind overrides whatever the request sends; for example, options HostKind "
    /// ArcGIS " with request "Standalone" gives "ArcGIS". The trimmed request value is used only
    /// when no host kind is configured.
    /// </summary>
    private string EffectiveHostKind(string requestHostKind)
    {
        return string.IsNullOrWhiteSpace(_options.HostKind) ? Normalize(requestHostKind) : _options.HostKind.Trim();
    }

    private void TrimRememberedSessions()
    {
        // The second condition stops the loop if the queue runs dry before the map shrinks.
        while (_sessions.Count > MaxRememberedSessions && _sessionOrder.Count > 0)
        {
            var interactionId = _sessionOrder.Dequeue();
            _sessions.Remove(interactionId);
        }
    }

    /// <summary>
    /// No HostMode entries means any host is accepted; otherwise one entry must equal the host kind
    /// ignoring case. ApiOnlyHostInteractionAdapter applies the same rule, so both report
    /// hostNotSupported for the same cases.
    /// </summary>
    private static bool SupportsHost(CapabilityInfo capability, string hostKind)
    {
        if (capability.HostMode.Count == 0)
        {
            return true;
        }

        return capability.HostMode.Any((hostMode) => string.Equals(hostMode, hostKind, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns null when both IDs are present. The invalidRequest results carry an empty capability
    /// ID because none is known for element calls.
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

    private static string Normalize(string? value)
    {
        return value?.Trim() ?? string.Empty;
    }
}
