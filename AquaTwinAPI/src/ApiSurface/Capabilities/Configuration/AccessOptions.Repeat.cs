/*
 * Holds the host and automation settings the catalog consults. The risk overload maps the
 * automation mode to a decision: Off denies everything, ReadOnly allows only VerifiedRead and
 * HostView, Assisted allows those two and requires approval for other risks, FullAccess allows
 * all, and unknown modes deny. The lane overload maps each lane to a representative risk and
 * reuses that table.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities.Configuration;

public sealed class AccessOptions
{
    public string? HostKind { get; set; }

    public AiAutomationMode AutomationMode { get; set; } = AiAutomationMode.ReadOnly;

    public bool IncludeUnavailableCapabilitiesByDefault { get; set; }

    public bool IsLaneEnabled(CapabilityLane lane)
    {
        return GetDecision(lane) != AutomationDecision.Deny;
    }

    public AutomationDecision GetDecision(CapabilityLane lane)
    {
        return lane switch
        {
            CapabilityLane.Read => GetDecision(CapabilityRisk.VerifiedRead),
            CapabilityLane.HostInteraction => GetDecision(CapabilityRisk.HostView),
            CapabilityLane.Action => GetDecision(CapabilityRisk.MutatingAction),
            CapabilityLane.Assist => GetDecision(CapabilityRisk.AssistiveSuggestion),
            CapabilityLane.Execute => GetDecision(CapabilityRisk.ExecuteWorkflow),
            _ => GetDecision(CapabilityRisk.ExecuteWorkflow)
        };
    }

    public AutomationDecision GetDecision(CapabilityRisk risk)
    {
        return AutomationMode switch
        {
            AiAutomationMode.Off => AutomationDecision.Deny,
            AiAutomationMode.ReadOnly => risk is CapabilityRisk.VerifiedRead or CapabilityRisk.HostView
                ? AutomationDecision.Allow
                : AutomationDecision.Deny,
            AiAutomationMode.Assisted => risk is CapabilityRisk.VerifiedRead or CapabilityRisk.HostView
                ? AutomationDecision.Allow
                : AutomationDecision.RequireApproval,
            AiAutomationMode.FullAccess => AutomationDecision.Allow,
            _ => AutomationDecision.Deny
        };
    }
}
