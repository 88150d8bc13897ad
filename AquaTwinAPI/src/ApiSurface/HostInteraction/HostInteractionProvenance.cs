/*
 * Records which capability and adapter a host interaction is attributed to; ForCapability fills
 * only CapabilityId, leaving Adapter empty.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

public sealed class HostInteractionProvenance
{
    public string CapabilityId { get; init; } = string.Empty;

    public string Adapter { get; init; } = string.Empty;

    public static HostInteractionProvenance ForCapability(string capabilityId)
    {
        return new HostInteractionProvenance { CapabilityId = capabilityId };
    }
}
