/*
 * Declares AI automation modes and automation decisions, and a runtime gate that evaluates
 * capability availability and reports a context version.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities.Configuration;

public enum AiAutomationMode
{
    Off,
    ReadOnly,
    Assisted,
    FullAccess
}

public enum AutomationDecision
{
    Deny,
    Allow,
    RequireApproval
}

public interface ICapabilityRuntimeGate
{
    string GetContextVersion();

    CapabilityAvailability Evaluate(CapabilityRuntimeGateRequest request);
}
