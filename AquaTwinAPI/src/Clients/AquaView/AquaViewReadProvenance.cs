/*
 * Records which capability ID a read result answers and which handler produced it; rejected
 * requests leave the handler empty.
 */
namespace AquaTwinAPI.Clients.AquaView;

public sealed class AquaViewReadProvenance
{
    public string CapabilityId { get; init; } = string.Empty;

    public string Handler { get; init; } = string.Empty;

    public static AquaViewReadProvenance ForCapability(string capabilityId, string handler)
    {
        return new AquaViewReadProvenance
        {
            CapabilityId = capabilityId,
            Handler = handler
        };
    }
}
