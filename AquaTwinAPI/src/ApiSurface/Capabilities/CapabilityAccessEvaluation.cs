/*
 * Carries the automation decision for a capability call, with an optional reason, approval key and
 * summary, resolved host and runtime gate version.
 */
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed record CapabilityAccessEvaluation(
    AutomationDecision Decision,
    string? Reason = null,
    string? ApprovalKey = null,
    string? ApprovalSummary = null,
    string? ResolvedHost = null,
    string? RuntimeGateVersion = null)
{
    /// <summary>
    /// Every optional field stays null.
    /// </summary>
    public static CapabilityAccessEvaluation Allow() => new(AutomationDecision.Allow);
}
