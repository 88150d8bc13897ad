/*
 * Turns query results into compact text for a runtime payload. Float and uint arrays become Base64
 * of their raw bytes, and double arrays are narrowed to float first. Timestamps become Base64 of
 * their UTF-8 text. Geometry gets a lowercase SHA-256 hex id built from its encoded parts, and the
 * display mode is reduced to one of three known values. Empty arrays yield an empty string rather
 * than any encoded bytes.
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
        {
            return string.Empty;
        }

        // Buffer.BlockCopy copies the array's in-memory bytes, so byte order follows the running
        // machine. For example, 3 floats give 12 bytes, which encode to 16 Base64 characters.
        var bytes = new byte[values.Length * sizeof(float)];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return Convert.ToBase64String(bytes);
    }

    public static string EncodeDoublesAsFloats(double[] values)
    {
        if (values.Length == 0)
        {
            return string.Empty;
        }

        var floats = new float[values.Length];
        for (var i = 0; i < values.Length; i++)
        {
            // The narrowing cast drops precision, and doubles beyond float range become infinity.
            floats[i] = (float)values[i];
        }

        return EncodeFloats(floats);
    }

    public static string EncodeUInts(uint[] values)
    {
        if (values.Length == 0)
        {
            return string.Empty;
        }

        var bytes = new byte[values.Length * sizeof(uint)];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return Convert.ToBase64String(bytes);
    }

    public static string EncodeTimestamp(string timestamp, string fallbackTimestamp)
    {
        // A blank timestamp falls back to the second argument, and a null fallback is replaced by
        // empty text before encoding.
        var text = string.IsNullOrWhiteSpace(timestamp) ? fallbackTimestamp : timestamp;
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
    }

    public static string BuildGeometryId(int meshCount, string polygonCoords, string ringOffsets, string centroidCoords)
    {
        // The mesh count is formatted with the invariant culture so the id does not change with
        // the server locale; a change to any part gives a different id.
        var key = string.Join("|", "v1", meshCount.ToString(CultureInfo.InvariantCulture), polygonCoords, ringOffsets, centroidCoords);
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        // The 32-byte hash becomes 64 lowercase hex characters.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    // Supported display modes are raster, polygon2d, and polygon3d.
    // Unknown modes deliberately fall back to raster.
    public static string NormalizeDisplayMode(string displayMode)
    {
        // Input is trimmed and lowercased first, so " Polygon3D " maps to "polygon3d", and null
        // input reaches the discard arm and becomes "raster".
        return displayMode?.Trim().ToLowerInvariant() switch
        {
            "polygon2d" => "polygon2d",
            "polygon3d" => "polygon3d",
            "raster" => "raster",
            _ => "raster"
        };
    }
}
