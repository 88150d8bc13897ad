/*
 * Assembles one flood-frame payload from mesh buffers that arrive already base64-encoded, passing
 * them through unchanged. Build normalizes the display mode via NormalizeDisplayMode, then picks
 * the timestamp and encodes it as UTF-8 base64, so every string field of the payload is returned
 * in the same encoded form.
 */
using System;

namespace CyneTra.AquaView
{
    public static class StandaloneFloodFramePayloadBuilder
    {
        public static StandaloneFloodFramePayload Build(
            int frameIndex,
            string? timestamp,
            int meshCount,
            string depthsBase64,
            string velocitiesBase64,
            string anglesBase64,
            string maxDepthsBase64,
            string polygonCoordsBase64,
            string ringOffsetsBase64,
            string centroidCoordsBase64,
            string? displayMode,
            string fallbackTimestamp)
        {
            var normalizedMode = NormalizeDisplayMode(displayMode);
            var resolvedTimestamp = string.IsNullOrWhiteSpace(timestamp) ? fallbackTimestamp : timestamp;
            // A null fallback used in place of a blank timestamp becomes empty text here rather
            // than throwing from GetBytes.
            var resolvedTimestampBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(resolvedTimestamp ?? string.Empty));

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
                resolvedTimestampBase64);
        }

        private static string NormalizeDisplayMode(string? displayMode)
        {
            // Trimming and lowercasing make " Polygon3D " match "polygon3d"; null or unrecognized
            // modes yield "raster".
            var normalized = displayMode?.Trim().ToLowerInvariant();
            return normalized switch
            {
                "polygon2d" => "polygon2d",
                "polygon3d" => "polygon3d",
                "raster" => "raster",
                _ => "raster"
            };
        }
    }
}
