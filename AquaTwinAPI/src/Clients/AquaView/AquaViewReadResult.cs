/*
 * Holds the outcome of a viewer read as one of four lowercase outcome strings, with an optional
 * message, the provenance, and a payload only on success. A bare object initializer defaults to
 * success with empty provenance, so the factories are what set a meaningful handler and
 * capability.
 */
namespace AquaTwinAPI.Clients.AquaView;

public sealed class AquaViewReadResult
{
    public string Outcome { get; init; } = "success";

    public string? Message { get; init; }

    public AquaViewReadProvenance Provenance { get; init; } = new();

    public object? Payload { get; init; }

    public static AquaViewReadResult Success(string capabilityId, string handler, object payload, string? message = null)
    {
        return new AquaViewReadResult
        {
            Outcome = "success",
            Message = message,
            Payload = payload,
            Provenance = AquaViewReadProvenance.ForCapability(capabilityId, handler)
        };
    }

    public static AquaViewReadResult NotReady(string capabilityId, string handler, string message)
    {
        return new AquaViewReadResult
        {
            Outcome = "notReady",
            Message = message,
            Provenance = AquaViewReadProvenance.ForCapability(capabilityId, handler)
        };
    }

    /// <summary>
    /// notSupported and invalidRequest record an empty handler and no payload; the message names
    /// the ID as given.
    /// </summary>
    public static AquaViewReadResult NotSupported(string capabilityId)
    {
        return new AquaViewReadResult
        {
            Outcome = "notSupported",
            Message = $"AquaView viewer capability '{capabilityId}' is not supported.",
            Provenance = AquaViewReadProvenance.ForCapability(capabilityId, string.Empty)
        };
    }

    public static AquaViewReadResult InvalidRequest(string capabilityId, string message)
    {
        return new AquaViewReadResult
        {
            Outcome = "invalidRequest",
            Message = message,
            Provenance = AquaViewReadProvenance.ForCapability(capabilityId, string.Empty)
        };
    }
}
