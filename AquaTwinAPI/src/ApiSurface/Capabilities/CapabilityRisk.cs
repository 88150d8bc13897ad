/*
 * Capability risk levels, converted to and from JSON as member-name strings rather than numbers.
 */
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Capabilities;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum CapabilityRisk
{
    VerifiedRead,
    HostView,
    MutatingAction,
    AssistiveSuggestion,
    ExecuteWorkflow
}
