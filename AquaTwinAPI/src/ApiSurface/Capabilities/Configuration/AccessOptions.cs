namespace AquaTwinAPI.ApiSurface.Capabilities.Configuration;

public sealed class AccessOptions
{
    /// <summary>
    /// Defaults to read-only, so an unconfigured options object allows only metadata and verified
    /// reads.
    /// </summary>
    public AiAutomationMode AutomationMode { get; set; } = AiAutomationMode.ReadOnly;

    /// <summary>
    /// Required direct host context (Environment.HostKind), e.g. "environment",
    /// "asset", "water", "sewer", "surge", "hms", or "waterpro".
    /// Standalone hosts must pass their concrete host explicitly; the tool host
    /// must not assume that a mode also means every other host capability.
    /// </summary>
    public string? HostKind { get; set; }

    /// <summary>
    /// UI-only flag for host renderers; it never changes public capability visibility.
    /// Catalog responses remain planner-first and omit unavailable capabilities.
    /// </summary>
    public bool IncludeUnavailableCapabilitiesByDefault { get; set; }

    /// <summary>
    /// Runtime gate used by Asset composition to project global registrations into a real host.
    /// Defaults to an all-allow gate for standalone and test catalogs.
    /// </summary>
    public ICapabilityRuntimeGate RuntimeGate { get; set; } = AllowAllCapabilityRuntimeGate.Instance;

    /// <summary>
    /// RequireApproval still counts as enabled. Only Deny disables a lane.
    /// </summary>
    public bool IsLaneEnabled(CapabilityLane lane)
    {
        return GetDecision(lane) != AutomationDecision.Deny;
    }

    public AutomationDecision GetDecision(CapabilityLane lane)
    {
        // An undefined lane value falls back to ExecuteWorkflow. That is denied under ReadOnly and
        // needs approval under Assisted.
        var risk = lane switch
        {
            CapabilityLane.Read => CapabilityRisk.VerifiedRead,
            CapabilityLane.HostInteraction => CapabilityRisk.HostView,
            CapabilityLane.Action => CapabilityRisk.MutatingAction,
            CapabilityLane.Assist => CapabilityRisk.AssistiveSuggestion,
            CapabilityLane.Execute => CapabilityRisk.ExecuteWorkflow,
            _ => CapabilityRisk.ExecuteWorkflow
        };
        return GetDecision(risk);
    }

    public AutomationDecision GetDecision(CapabilityRisk risk)
    {
        // Off denies everything and FullAccess allows everything. ReadOnly and Assisted both allow
        // StaticMetadata and VerifiedRead, but for other risks ReadOnly denies and Assisted
        // requires approval. An undefined mode denies.
        return AutomationMode switch
        {
            AiAutomationMode.Off => AutomationDecision.Deny,
            AiAutomationMode.ReadOnly => risk is CapabilityRisk.StaticMetadata
                or CapabilityRisk.VerifiedRead
                ? AutomationDecision.Allow
                : AutomationDecision.Deny,
            AiAutomationMode.Assisted => risk is CapabilityRisk.StaticMetadata
                or CapabilityRisk.VerifiedRead
                ? AutomationDecision.Allow
                : AutomationDecision.RequireApproval,
            AiAutomationMode.FullAccess => AutomationDecision.Allow,
            _ => AutomationDecision.Deny
        };
    }
}
