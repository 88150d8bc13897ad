/*
 * Uniform reply envelope for host interaction calls, built through named factories that set the
 * outcome string, message, optional payload and provenance.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

public sealed class HostInteractionResult
{
    /// <summary>
    /// The gateway compares these exact outcome strings when deciding which results to read
    /// sessions from, so renaming one changes session tracking.
    /// </summary>
    public string Outcome { get; init; } = "success";

    public string? Message { get; init; }

    public object? Payload { get; init; }

    public HostInteractionProvenance Provenance { get; init; } = new();

    /// <summary>
    /// Only Success records the adapter name in provenance; the other factories use ForCapability
    /// with just the capability ID.
    /// </summary>
    public static HostInteractionResult Success(string capabilityId, string adapter, object? payload, string? message = null)
    {
        return new HostInteractionResult
        {
            Outcome = "success",
            Message = message,
            Payload = payload,
            Provenance = new HostInteractionProvenance
            {
                CapabilityId = capabilityId,
                Adapter = adapter,
            },
        };
    }

    /// <summary>
    /// Carries no payload, so the gateway never stores a session from this outcome.
    /// </summary>
    public static HostInteractionResult NotSupported(string capabilityId)
    {
        return new HostInteractionResult
        {
            Outcome = "notSupported",
            Message = $"Host interaction capability '{capabilityId}' is not supported.",
            Provenance = HostInteractionProvenance.ForCapability(capabilityId),
        };
    }

    public static HostInteractionResult InvalidRequest(string capabilityId, string message)
    {
        return new HostInteractionResult
        {
            Outcome = "invalidRequest",
            Message = message,
            Provenance = HostInteractionProvenance.ForCapability(capabilityId),
        };
    }

    /// <summary>
    /// The payload is optional; the gateway's policy checks pass anonymous objects with a reason
    /// field.
    /// </summary>
    public static HostInteractionResult NotReady(string capabilityId, string message, object? payload = null)
    {
        return new HostInteractionResult
        {
            Outcome = "notReady",
            Message = message,
            Payload = payload,
            Provenance = HostInteractionProvenance.ForCapability(capabilityId),
        };
    }
}
