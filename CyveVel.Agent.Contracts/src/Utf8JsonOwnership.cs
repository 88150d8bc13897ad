/*
 * Copies a JSON byte buffer for the payload and result wrappers after checking that it is
 * non-null, non-empty and within the caller's limit. Neither UTF-8 encoding nor JSON syntax is
 * checked.
 */
using System;

namespace CyveVel.Agent.Contracts;

static class Utf8JsonOwnership
{
    internal static byte[] CopyBounded(byte[] utf8Json, int maximumByteLength, string parameterName)
    {
        ArgumentNullException.ThrowIfNull(utf8Json, parameterName);
        if (utf8Json.Length == 0)
        {
            throw new ArgumentException("UTF-8 JSON must not be empty.", parameterName);
        }

        if (utf8Json.Length > maximumByteLength)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                utf8Json.Length,
                $"UTF-8 JSON must not exceed {maximumByteLength} bytes.");
        }

        // The clone gives the wrapper sole ownership of its bytes. Oversized input, such as
        // 1,048,577 bytes against the payload limit, throws above before any copy is made.
        return (byte[])utf8Json.Clone();
    }
}
