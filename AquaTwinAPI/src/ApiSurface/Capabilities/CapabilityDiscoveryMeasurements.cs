/*
 * Byte sizes of serialized discovery pages and of the largest single capability on the returned
 * page.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityDiscoveryMeasurements
{
    public int ReturnedPayloadBytes { get; set; }

    public int IndexPayloadBytes { get; set; }

    public int FullDetailPayloadBytes { get; set; }

    public string? LargestCapabilityId { get; set; }

    public int LargestCapabilityPayloadBytes { get; set; }
}
