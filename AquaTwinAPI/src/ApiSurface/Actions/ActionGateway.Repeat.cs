/*
 * Routes action requests (preview, confirm, run, status, cancel) to the first registered handler
 * that accepts the capability ID, after a shared set of validation and policy checks. Each public
 * method trims the capability ID and rejects it when empty, then checks its own required fields.
 * It then asks ApplyCapabilityPolicy whether the automation mode, current host and availability
 * allow the call. Capabilities missing from the catalogue given to the constructor skip policy
 * entirely. Handlers receive the trimmed ID, and a missing handler or a null result becomes a
 * notSupported result.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

namespace AquaTwinAPI.ApiSurface.Actions;

public sealed class ActionGateway
{
    /// <summary>
    /// Kept in the given order; FindHandler picks the first match, so an earlier handler wins when
    /// two accept the same ID.
    /// </summary>
    private readonly IReadOnlyList<IActionHandler> _handlers;
    /// <summary>
    /// Keyed by trimmed ID and compared case-sensitively; capabilities with blank IDs are dropped
    /// at construction.
    /// </summary>
    private readonly IReadOnlyDictionary<string, CapabilityInfo> _capabilities;
    private readonly AccessOptions _options;

    /// <summary>
    /// Builds a gateway with an empty capability catalogue, so ApplyCapabilityPolicy finds nothing
    /// and every call goes straight to handler lookup.
    /// </summary>
    public ActionGateway(IEnumerable<IActionHandler> handlers)
        : this(handlers, Array.Empty<CapabilityInfo>())
    {
    }

    public ActionGateway(
        IEnumerable<IActionHandler> handlers,
        IEnumerable<CapabilityInfo> capabilities,
        AccessOptions? options = null)
    {
        _handlers = handlers?.ToList() ?? throw new ArgumentNullException(nameof(handlers));
        // Two capabilities whose IDs trim to the same string make ToDictionary throw
        // ArgumentException, so duplicates fail construction.
        _capabilities = (capabilities ?? throw new ArgumentNullException(nameof(capabilities)))
            .Where(capability => !string.IsNullOrWhiteSpace(capability.CapabilityId))
            .ToDictionary(
                capability => NormalizeCapabilityId(capability.CapabilityId),
                capability => capability,
                StringComparer.Ordinal);
        // Without options, a default AccessOptions decides risk handling and the host kind.
        _options = options ?? new AccessOptions();
    }

    public ActionResult Preview(ActionPreviewRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // An ID of "  fire.flow " becomes "fire.flow"; null or whitespace becomes empty and is
        // rejected just below with an empty provenance ID.
        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        // Preview is not an execution, so the approval step never applies here; only a mode
        // denial, the host check or availability can stop it.
        var policyDenial = ApplyCapabilityPolicy(capabilityId);
        if (policyDenial is not null)
        {
            return policyDenial;
        }

        var handler = FindHandler(capabilityId);
        // The original request object is forwarded when trimming changed nothing; otherwise a copy
        // carrying the trimmed ID and the same Arguments is built.
        var normalized = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal)
            ? request
            : new ActionPreviewRequest
            {
                CapabilityId = capabilityId,
                Arguments = request.Arguments
            };
        var result = handler?.Preview(normalized);
        // Covers both the case of no matching handler and a handler that returns null.
        return result ?? ActionResult.NotSupported(capabilityId);
    }

    public ActionResult Confirm(ActionConfirmation request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        // Checked before policy, so a missing preview ID is reported as invalidRequest even for a
        // capability the policy would deny.
        if (string.IsNullOrWhiteSpace(request.PreviewId))
        {
            return ActionResult.InvalidRequest(capabilityId, "Action preview ID is required.");
        }

        // Only the presence of a non-blank token counts as approval here; the gateway does not
        // check the token's value.
        var hasApproval = !string.IsNullOrWhiteSpace(request.ConfirmationToken);
        var policyDenial = ApplyCapabilityPolicy(capabilityId, isExecution: true, hasApproval);
        if (policyDenial is not null)
        {
            return policyDenial;
        }

        var handler = FindHandler(capabilityId);
        var normalized = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal)
            ? request
            : new ActionConfirmation
            {
                CapabilityId = capabilityId,
                PreviewId = request.PreviewId,
                ConfirmationToken = request.ConfirmationToken,
                Arguments = request.Arguments
            };
        var result = handler?.Confirm(normalized);
        return result ?? ActionResult.NotSupported(capabilityId);
    }

    public ActionResult Run(ActionRunRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        // Run needs no preview ID; when the decision is RequireApproval, a call without a token is
        // stopped with approvalRequired.
        var hasApproval = !string.IsNullOrWhiteSpace(request.ConfirmationToken);
        var policyDenial = ApplyCapabilityPolicy(capabilityId, isExecution: true, hasApproval);
        if (policyDenial is not null)
        {
            return policyDenial;
        }

        var handler = FindHandler(capabilityId);
        var normalized = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal)
            ? request
            : new ActionRunRequest
            {
                CapabilityId = capabilityId,
                ConfirmationToken = request.ConfirmationToken,
                Arguments = request.Arguments
            };
        var result = handler?.Run(normalized);
        return result ?? ActionResult.NotSupported(capabilityId);
    }

    public ActionResult GetStatus(ActionStatusRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        // The action ID is required before policy is consulted.
        if (string.IsNullOrWhiteSpace(request.ActionId))
        {
            return ActionResult.InvalidRequest(capabilityId, "Action ID is required.");
        }

        // Non-execution check, so reading status never needs approval.
        var policyDenial = ApplyCapabilityPolicy(capabilityId);
        if (policyDenial is not null)
        {
            return policyDenial;
        }

        var handler = FindHandler(capabilityId);
        var normalized = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal)
            ? request
            : new ActionStatusRequest
            {
                CapabilityId = capabilityId,
                ActionId = request.ActionId
            };
        var result = handler?.GetStatus(normalized);
        return result ?? ActionResult.NotSupported(capabilityId);
    }

    public ActionResult Cancel(ActionCancelRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var capabilityId = NormalizeCapabilityId(request.CapabilityId);
        if (capabilityId.Length == 0)
        {
            return ActionResult.InvalidRequest(string.Empty, "Action capability ID is required.");
        }

        if (string.IsNullOrWhiteSpace(request.ActionId))
        {
            return ActionResult.InvalidRequest(capabilityId, "Action ID is required.");
        }

        // Cancel counts as execution but never carries approval, so a registered capability whose
        // decision is RequireApproval always gets approvalRequired here.
        var policyDenial = ApplyCapabilityPolicy(capabilityId, isExecution: true, hasApproval: false);
        if (policyDenial is not null)
        {
            return policyDenial;
        }

        var handler = FindHandler(capabilityId);
        var normalized = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal)
            ? request
            : new ActionCancelRequest
            {
                CapabilityId = capabilityId,
                ActionId = request.ActionId
            };
        var result = handler?.Cancel(normalized);
        return result ?? ActionResult.NotSupported(capabilityId);
    }

    private IActionHandler? FindHandler(string capabilityId)
    {
        // Scans in registration order, calling CanHandle on each handler until one returns true.
        return _handlers.FirstOrDefault(handler => handler.CanHandle(capabilityId));
    }

    /// <summary>
    /// Returns null to allow the call, or a notReady result for the first failed check in this
    /// order: automation mode denial, host mode, availability, then approval for executions. A
    /// capability not in the catalogue returns null.
    /// </summary>
    private ActionResult? ApplyCapabilityPolicy(string capabilityId, bool isExecution = false, bool hasApproval = false)
    {
        if (!_capabilities.TryGetValue(NormalizeCapabilityId(capabilityId), out var capability))
        {
            return null;
        }

        var decision = _options.GetDecision(capability.Risk);
        if (decision == AutomationDecision.Deny)
        {
            return ActionResult.NotReady(
                capabilityId,
                $"{capability.Risk} action is disabled by AI automation mode {_options.AutomationMode}.",
                new { reason = "automationModeDenied", mode = _options.AutomationMode.ToString(), risk = capability.Risk.ToString() });
        }

        // A null HostKind becomes empty, so a capability that lists host modes is rejected when no
        // host kind is configured.
        var hostKind = _options.HostKind?.Trim() ?? string.Empty;
        if (!SupportsHost(capability, hostKind))
        {
            return ActionResult.NotReady(
                capabilityId,
                $"Capability requires host mode {string.Join(", ", capability.HostMode)}; current host is {hostKind}.",
                new { reason = "hostNotSupported", requiredHostModes = capability.HostMode, hostKind });
        }

        // Availability is tested before approval, so an unavailable capability reports
        // capabilityNotReady even when a token is missing.
        if (!capability.Availability.IsAvailable)
        {
            return ActionResult.NotReady(
                capabilityId,
                capability.Availability.UnavailableReason ?? "Action capability is not ready.",
                new { reason = "capabilityNotReady", unavailableReason = capability.Availability.UnavailableReason });
        }

        // The decision here is not Deny, because Deny returned above; RequireApproval still blocks
        // executions that carry no token.
        if (isExecution
            && !hasApproval
            && decision == AutomationDecision.RequireApproval)
        {
            return ActionResult.NotReady(
                capabilityId,
                $"{capability.Risk} action requires approval before execution.",
                new { reason = "approvalRequired", mode = _options.AutomationMode.ToString(), risk = capability.Risk.ToString() });
        }

        return null;
    }

    private static bool SupportsHost(CapabilityInfo capability, string hostKind)
    {
        // An empty HostMode list accepts any host; otherwise the match ignores case, so HostMode
        // ["Desktop"] accepts a host kind of "desktop".
        return capability.HostMode.Count == 0
               || capability.HostMode.Any(hostMode => string.Equals(hostMode, hostKind, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Null and whitespace become the empty string, which callers treat as a missing ID.
    /// </summary>
    private static string NormalizeCapabilityId(string? capabilityId)
    {
        return capabilityId?.Trim() ?? string.Empty;
    }
}
