/*
 * Three results of an automation check: deny, allow, or require approval.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities.Configuration;

public enum AutomationDecision
{
    Deny,
    Allow,
    RequireApproval
}
