/*
 * Builds a self-contained frame payload that carries both the per-frame arrays and the geometry
 * arrays as base64 strings, passed through unchanged. Only the display mode and the timestamp are
 * transformed, by two internal helpers that the artifact builder also uses.
 */
namespace CyneTra.AquaView;

using System;
using System.Text;

public sealed record StandaloneFloodFramePayload(
    int frameIndex,
    string mode,
    int meshCount,
    string depths,
    string velocities,
    string angles,
    string maxDepths,
    string polygonCoords,
    string ringOffsets,
    string centroidCoords,
    string timestamp);

public static class StandaloneFloodFramePayloadBuilder
{
    public static StandaloneFloodFramePayload Build(
        int frameIndex,
        string? timestamp,
        int meshCount,
        string? depthsBase64,
        string? velocitiesBase64,
        string? anglesBase64,
        string? maxDepthsBase64,
        string? polygonCoordsBase64,
        string? ringOffsetsBase64,
        string? centroidCoordsBase64,
        string? displayMode,
        string fallbackTimestamp)
    {
        var normalizedMode = NormalizeDisplayMode(displayMode);

        return new StandaloneFloodFramePayload(
            frameIndex,
            normalizedMode,
            meshCount,
            depthsBase64,
            velocitiesBase64,
            anglesBase64,
            maxDepthsBase64,
            polygonCoordsBase64,
            ringOffsetsBase64,
            centroidCoordsBase64,
            EncodeTimestamp(timestamp, fallbackTimestamp));
    }

    /// <summary>
    /// Trims and lowercases first, so " Polygon3D " becomes "polygon3d"; null, empty or
    /// unrecognised values all fall back to "raster".
    /// </summary>
    internal static string NormalizeDisplayMode(string? displayMode)
    {
        return displayMode?.Trim().ToLowerInvariant() switch
        {
            "polygon2d" => "polygon2d",
            "polygon3d" => "polygon3d",
            "raster" => "raster",
            _ => "raster"
        };
    }

    /// <summary>
    /// A null or whitespace timestamp is replaced by the fallback. For example, "   " with fallback
    /// "t0" encodes to "dDA=", and a null fallback encodes to an empty string.
    /// </summary>
    internal static string EncodeTimestamp(string? timestamp, string fallbackTimestamp)
    {
        var effectiveTimestamp = string.IsNullOrWhiteSpace(timestamp)
            ? fallbackTimestamp
            : timestamp;

        return Convert.ToBase64String(Encoding.UTF8.GetBytes(effectiveTimestamp ?? string.Empty));
    }
}
