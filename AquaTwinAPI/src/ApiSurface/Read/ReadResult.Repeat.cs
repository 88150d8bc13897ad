/*
 * Reply envelope for read calls with an outcome string, optional message and payload, and
 * provenance naming capability, source and handler. The factories fix the outcome values.
 */
namespace AquaTwinAPI.ApiSurface.Read;

public sealed class ReadResult
{
    public string Outcome { get; init; } = "success";

    public string? Message { get; init; }

    public object? Payload { get; init; }

    public ReadProvenance Provenance { get; init; } = new();

    /// <summary>
    /// Callers supply the full provenance, as ProbeStandalonePrimaryDataSource does with source and
    /// handler set.
    /// </summary>
    public static ReadResult Success(
        object payload,
        ReadProvenance provenance,
        string? message = null)
    {
        return new ReadResult
        {
            Outcome = "success",
            Message = message,
            Payload = payload,
            Provenance = provenance,
        };
    }

    public static ReadResult NotSupported(string capabilityId)
    {
        return new ReadResult
        {
            Outcome = "notSupported",
            Message = $"Read capability '{capabilityId}' is not supported.",
            Provenance = ReadProvenance.ForCapability(capabilityId),
        };
    }

    public static ReadResult InvalidRequest(string capabilityId, string message)
    {
        return new ReadResult
        {
            Outcome = "invalidRequest",
            Message = message,
            Provenance = ReadProvenance.ForCapability(capabilityId),
        };
    }

    /// <summary>
    /// Unlike the host interaction variant, a message is required and provenance is passed in
    /// whole.
    /// </summary>
    public static ReadResult NotReady(object? payload, ReadProvenance provenance, string message)
    {
        return new ReadResult
        {
            Outcome = "notReady",
            Message = message,
            Payload = payload,
            Provenance = provenance,
        };
    }
}

public sealed class ReadProvenance
{
    public string CapabilityId { get; init; } = string.Empty;

    public string Source { get; init; } = string.Empty;

    public string Handler { get; init; } = string.Empty;

    /// <summary>
    /// Fills only the capability ID; Source and Handler stay empty, as in the gateway's own
    /// invalidRequest and notSupported replies.
    /// </summary>
    public static ReadProvenance ForCapability(string capabilityId)
    {
        return new ReadProvenance
        {
            CapabilityId = capabilityId,
        };
    }
}
