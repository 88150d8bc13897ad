/*
 * Turns numeric arrays and strings into Base64 or hex text for a runtime payload. Float and uint
 * arrays are Base64-encoded from their raw in-memory bytes, doubles are first narrowed to float,
 * and an empty array yields an empty string. BuildGeometryId hashes already-encoded pieces into a
 * lowercase SHA-256 hex id, and NormalizeDisplayMode maps free text onto one of three modes.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace AquaTwinAPI.Domain.AquaView;

internal static class AquaViewRuntimePayloadEncoding
{
    public static string EncodeFloats(float[] values)
    {
        if (values.Length == 0)
            return string.Empty;

        var existingBuffer = new byte[values.Length * sizeof(float)];
        // BlockCopy copies raw memory in the host's byte order; for example, 3 floats give 12
        // bytes, which become 16 Base64 characters.
        Buffer.BlockCopy(values, 0, existingBuffer, 0, existingBuffer.Length);
        return Convert.ToBase64String(existingBuffer);
    }

    public static string EncodeDoublesAsFloats(double[] values)
    {
        if (values.Length == 0)
            return string.Empty;

        var floats = new float[values.Length];
        for (var i = 0; i < values.Length; i++)
        {
            // Narrowing loses precision, and magnitudes beyond float range become infinity.
            floats[i] = (float)values[i];
        }

        return EncodeFloats(floats);
    }

    public static string EncodeUInts(uint[] values)
    {
        if (values.Length == 0)
            return string.Empty;

        var existingBuffer = new byte[values.Length * sizeof(uint)];
        Buffer.BlockCopy(values, 0, existingBuffer, 0, existingBuffer.Length);
        return Convert.ToBase64String(existingBuffer);
    }

    public static string EncodeTimestamp(string? timestamp, string fallbackTimestamp)
    {
        // Whitespace-only input falls back; if the fallback is null too, an empty string is
        // encoded.
        var value = string.IsNullOrWhiteSpace(timestamp) ? fallbackTimestamp : timestamp;
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
    }

    public static string BuildGeometryId(
        int meshCount,
        string polygonCoords,
        string ringOffsets,
        string centroidCoords)
    {
        // The "v1" prefix, the '|' separators and the argument order all feed the hash, so
        // changing any of them changes every id.
        var payload = string.Join(
            "|",
            "v1",
            meshCount.ToString(CultureInfo.InvariantCulture),
            polygonCoords,
            ringOffsets,
            centroidCoords);

        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(payload));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static string NormalizeDisplayMode(string? displayMode)
    {
        // Matching ignores case and surrounding whitespace, so " Polygon2D " gives polygon2d;
        // null, empty or unknown input becomes raster.
        return displayMode?.Trim().ToLowerInvariant() switch
        {
            "polygon2d" => "polygon2d",
            "polygon3d" => "polygon3d",
            "raster" => "raster",
            _ => "raster"
        };
    }
}
