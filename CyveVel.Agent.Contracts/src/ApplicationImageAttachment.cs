using System;

namespace CyveVel.Agent.Contracts;

/// <summary>
/// Bounded exact-byte application attachment. It carries no source text.
/// </summary>
public sealed class ApplicationImageAttachment
{
    /// <summary>
    /// 10 MiB = 10,485,760 bytes, inclusive upper bound.
    /// </summary>
    public const int MaximumByteLength = 10 * 1024 * 1024;
    readonly byte[] _bytes;

    public ApplicationImageAttachment(byte[] bytes, string mediaType)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        if (bytes.Length == 0 || bytes.Length > MaximumByteLength)
            throw new ArgumentOutOfRangeException(nameof(bytes), bytes.Length,
                $"Image attachment must contain 1..{MaximumByteLength} bytes.");
        // An exact ordinal match, so "IMAGE/PNG" or "image/png; x" is rejected. The bytes
        // themselves are not inspected.
        if (!string.Equals(mediaType, "image/png", StringComparison.Ordinal))
            throw new ArgumentException(
                "Only bounded PNG application attachments are supported.", nameof(mediaType));
        // Copied in so that later writes to the caller's array cannot change the attachment.
        _bytes = (byte[])bytes.Clone();
        MediaType = mediaType;
    }

    public string MediaType { get; }

    public int ByteLength => _bytes.Length;

    /// <summary>
    /// Every read allocates a fresh copy; use ByteLength to get the size without copying.
    /// </summary>
    public byte[] Bytes => (byte[])_bytes.Clone();
}

/// <summary>
/// A chat-accessory read result: one bounded schema-stable summary plus at most
/// one bounded opaque image. Source text is deliberately absent from the type.
/// </summary>
public sealed class ApplicationReadResult
{
    /// <summary>
    /// Json is required; the image is optional and there is at most one.
    /// </summary>
    public ApplicationReadResult(
        ApplicationJsonResult json,
        ApplicationImageAttachment? imageAttachment = null)
    {
        Json = json ?? throw new ArgumentNullException(nameof(json));
        ImageAttachment = imageAttachment;
    }

    public ApplicationJsonResult Json { get; }

    public ApplicationImageAttachment? ImageAttachment { get; }
}
