/*
 * Port result counterpart of ApplicationJsonPayload. It takes a private copy of 1 byte to 4 MiB,
 * checks only the length, and exposes the bytes as read-only memory.
 */
using System;

namespace CyveVel.Agent.Contracts;

public sealed class ApplicationJsonResult
{
    public const int MaximumByteLength = 4194304; // 4 MiB

    readonly byte[] _utf8Json;

    public ApplicationJsonResult(byte[] utf8Json)
    {
        _utf8Json = Utf8JsonOwnership.CopyBounded(
            utf8Json, MaximumByteLength, nameof(utf8Json));
    }

    public int ByteLength => _utf8Json.Length;

    public ReadOnlyMemory<byte> Utf8Json => _utf8Json;
}
