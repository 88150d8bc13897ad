/*
 * Defines the outcome of a read. ReadResult carries an outcome string ("success", "notSupported",
 * "invalidRequest" or "notReady"), a message, a payload, optional validation detail and
 * provenance, and is built through static factories. ReadImageAttachment holds one PNG image, is
 * kept out of JSON output, and copies its bytes on the way in and out so the stored image cannot
 * be changed from outside. ReadProvenance records the capability, source and handler behind a
 * result; the failure factories other than NotReady fill only the capability ID.
 */
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Read;

public sealed class ReadImageAttachment
{
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes, the largest accepted image.
    /// </summary>
    public const int MaximumByteLength = 10 * 1024 * 1024;
    private readonly byte[] _bytes;

    public ReadImageAttachment(byte[] bytes, string mediaType)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        // Empty arrays are rejected too, so every attachment holds 1 to 10,485,760 bytes.
        if (bytes.Length == 0 || bytes.Length > MaximumByteLength) throw new ArgumentOutOfRangeException(nameof(bytes), bytes.Length, $"Image attachment must contain 1..{MaximumByteLength} bytes.");
        // The comparison is ordinal, so "image/PNG" is rejected.
        if (!string.Equals(mediaType, "image/png", StringComparison.Ordinal)) throw new ArgumentException("Only bounded PNG read attachments are supported.", nameof(mediaType));
        _bytes = (byte[])bytes.Clone();
        MediaType = mediaType;
    }

    public string MediaType { get; }
    public int ByteLength => _bytes.Length;
    /// <summary>
    /// Every read allocates a fresh copy; ByteLength gives the size without copying.
    /// </summary>
    public byte[] Bytes => (byte[])_bytes.Clone();
}

public sealed class ReadResult
{
    /// <summary>
    /// The "success" default also applies to results built with an object initializer instead of a
    /// factory.
    /// </summary>
    public string Outcome { get; init; } = "success";

    public string? Message { get; init; }

    public object? Payload { get; init; }

    [JsonPropertyName("validation")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError? Validation { get; init; }

    [JsonIgnore]
    public ReadImageAttachment? ImageAttachment { get; init; }

    public ReadProvenance Provenance { get; init; } = new();

    public static ReadResult Success(
        object payload,
        ReadProvenance provenance,
        string? message = null,
        ReadImageAttachment? imageAttachment = null)
    {
        return new ReadResult
        {
            Outcome = "success",
            Message = message,
            Payload = payload,
            Provenance = provenance,
            ImageAttachment = imageAttachment,
        };
    }

    /// <summary>
    /// The ID is quoted as passed, so an empty ID yields "Read capability '' is not supported.".
    /// </summary>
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

    public static ReadResult InvalidRequest(
        string capabilityId,
        string message,
        AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError validation)
    {
        return new ReadResult
        {
            Outcome = "invalidRequest",
            Message = message,
            Validation = validation,
            Provenance = ReadProvenance.ForCapability(capabilityId),
        };
    }

    /// <summary>
    /// Unlike the other failure outcomes, NotReady keeps a payload and full provenance, so callers
    /// can report why a source is not ready.
    /// </summary>
    public static ReadResult NotReady(object payload, ReadProvenance provenance, string message)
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
    public static ReadProvenance ForCapability(string capabilityId)
    {
        return new ReadProvenance
        {
            CapabilityId = capabilityId,
        };
    }

    public string CapabilityId { get; init; } = string.Empty;

    public string Source { get; init; } = string.Empty;

    public string Handler { get; init; } = string.Empty;
}
