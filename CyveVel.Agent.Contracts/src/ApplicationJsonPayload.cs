/*
 * Wraps caller-supplied UTF-8 JSON of 1 byte to 1 MiB in a private copy, so later writes to the
 * caller's array do not reach it. Only the length is checked; the bytes are not parsed as JSON.
 */
using System;

namespace CyveVel.Agent.Contracts;

public sealed class ApplicationJsonPayload
{
    public const int MaximumByteLength = 1048576; // 1 MiB

    readonly byte[] _utf8Json;

    public ApplicationJsonPayload(byte[] utf8Json)
    {
        _utf8Json = Utf8JsonOwnership.CopyBounded(
            utf8Json, MaximumByteLength, nameof(utf8Json));
    }

    public int ByteLength => _utf8Json.Length;

    /// <summary>
    /// Exposes the private copy as read-only memory instead of returning the array.
    /// </summary>
    public ReadOnlyMemory<byte> Utf8Json => _utf8Json;
}
