/*
 * Declares capability lanes and risk levels, written to JSON as names rather than numbers by
 * JsonStringEnumConverter, plus providers for capability definitions, per-capability availability
 * with a version string, and exact-id resolution.
 */
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Capabilities;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum CapabilityLane
{
    Read,
    HostInteraction,
    Action,
    Assist,
    Execute
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum CapabilityRisk
{
    VerifiedRead,
    HostView,
    MutatingAction,
    AssistiveSuggestion,
    ExecuteWorkflow,
    StaticMetadata
}

public interface ICapabilityAvailabilityProvider
{
    CapabilityAvailability GetCapabilityAvailability(string capabilityId);

    string GetAvailabilityVersion();
}

public interface ICapabilityDefinitionProvider
{
    IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions();
}

public interface ICapabilityResolver
{
    CapabilityInfo ResolveExact(string capabilityId);
}
