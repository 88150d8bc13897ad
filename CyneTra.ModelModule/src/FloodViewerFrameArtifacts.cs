/*
 * Builds the JavaScript snippets, JSON payloads and perf log lines that a host uses to pass flood
 * render artifacts to a web viewer, and reads the two environment flags that gate that path.
 * FloodFrameValues carries one timestep of per-mesh result arrays. Static mesh coordinates are
 * narrowed from double to float and handed to AquaViewStandalonePayloadEncoding, then wrapped by
 * StandaloneFloodFrameArtifactPayloadBuilder. Static and frame payloads are each serialized with
 * one shared camelCase option set and embedded in a guarded window call. Sizes and timings for
 * each step can be formatted into invariant-culture log lines.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using CyneTra.AquaView;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// One timestep of per-mesh results. Every array defaults to empty rather than null, so readers
    /// can check Length without a null test, while Timestamp stays nullable.
    /// </summary>
    public sealed class FloodFrameValues
    {
        public int Index { get; set; }
        public float[] Depths { get; set; } = Array.Empty<float>();
        public float[] Velocities { get; set; } = Array.Empty<float>();
        public float[] Angles { get; set; } = Array.Empty<float>();
        public float[] Outflows { get; set; } = Array.Empty<float>();
        public float[] Infiltrations { get; set; } = Array.Empty<float>();
        public float[] Rainfalls { get; set; } = Array.Empty<float>();
        public float[] Evaporations { get; set; } = Array.Empty<float>();
        public float[] MaxDepths { get; set; } = Array.Empty<float>();
        public string? Timestamp { get; set; }
    }

    public static class FloodViewerFrameArtifactHost
    {
        /// <summary>
        /// Both flags are read as opt-out: only the values matched by IsDisabledFlagValue turn a
        /// feature off, so an unset variable leaves it on.
        /// </summary>
        public const string FrameArtifactsFlag = "AQUAVIEW_ARCGIS_FRAME_ARTIFACTS";
        public const string FrameArtifactsOnlyFlag = "AQUAVIEW_ARCGIS_FRAME_ARTIFACTS_ONLY";

        /// <summary>
        /// Shared by every serialization here so capability, static and frame JSON all use
        /// camelCase names; the anonymous capability object's names are already camelCase and pass
        /// through unchanged.
        /// </summary>
        private static readonly JsonSerializerOptions SerializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        public static bool ShouldSendArtifactCapability()
        {
            // Returns true when the variable is unset, empty or any value other than "0" or
            // "false"; e.g. "no" still leaves the capability enabled.
            return !IsDisabledFlagValue(Environment.GetEnvironmentVariable(FrameArtifactsFlag));
        }

        public static bool ShouldUseArtifactOnly()
        {
            return !IsDisabledFlagValue(Environment.GetEnvironmentVariable(FrameArtifactsOnlyFlag));
        }

        public static bool IsEnabledFlagValue(string? value)
        {
            // The match ignores case, so "TRUE" and "True" both count, and null never matches.
            return string.Equals(value, "1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsDisabledFlagValue(string? value)
        {
            // The match ignores case, so "FALSE" disables. Null and empty return false, which is
            // what makes an unset flag count as enabled in the two Should methods.
            return string.Equals(value, "0", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase);
        }

        public static bool ShouldSuppressLegacyFrameSend(
            bool frameArtifactsEnabled,
            bool artifactOnlyEnabled,
            bool staticMeshAvailable)
        {
            // Legacy sends are dropped only when all three hold; without a static mesh the frames
            // keep the legacy path even with both flags on.
            return frameArtifactsEnabled && artifactOnlyEnabled && staticMeshAvailable;
        }

        public static string BuildCapabilityScript()
        {
            // canSuppressLegacyFrameSends is reported as a fixed false whatever the environment
            // flags say.
            var capability = new
            {
                apiVersion = 1,
                supportsStaticArtifacts = true,
                supportsFrameArtifacts = true,
                canSuppressLegacyFrameSends = false,
                frameActorEntrypoint = "loadFloodFrame"
            };

            var json = JsonSerializer.Serialize(capability, SerializerOptions);
            // The && guard turns the script into a no-op when the page has not defined the
            // callback, instead of throwing a TypeError.
            return $"window.setFloodFrameArtifactCapability && window.setFloodFrameArtifactCapability({json});";
        }

        public static string BuildFlagPerfLog(string? value, bool enabled)
        {
            // A null or empty value prints as <unset>; e.g. (null, true) gives "[FloodViewer Perf]
            // frameArtifacts flag <unset> enabled=true".
            return string.Format(
                CultureInfo.InvariantCulture,
                "[FloodViewer Perf] frameArtifacts flag {0} enabled={1}",
                string.IsNullOrEmpty(value) ? "<unset>" : value,
                enabled ? "true" : "false");
        }

        public static string BuildCallbackProbeScript()
        {
            // Logs the typeof of each of the three page callbacks, so the console shows "function"
            // or "undefined" for each one.
            return "console.debug('[FloodViewer Perf] artifact callbacks " +
                "capability=' + typeof window.setFloodFrameArtifactCapability + " +
                "' static=' + typeof window.setFloodRenderArtifacts + " +
                "' frame=' + typeof window.loadFloodFrameArtifact);";
        }

        public static StandaloneStaticMeshPayload BuildStaticMeshPayload(
            int meshCount,
            double[] polygonCoordsFlat,
            uint[] polygonRingOffsets,
            double[] centroidCoordsFlat)
        {
            // Polygon and centroid coordinates are narrowed to float first; ring offsets pass
            // through unchanged.
            return AquaViewStandalonePayloadEncoding.BuildStaticMeshPayload(
                meshCount,
                ToFloatArray(polygonCoordsFlat),
                polygonRingOffsets,
                ToFloatArray(centroidCoordsFlat));
        }

        public static string BuildStaticArtifactsScript(StandaloneStaticMeshPayload staticMesh)
        {
            var payload = StandaloneFloodFrameArtifactPayloadBuilder.BuildStaticArtifacts(staticMesh);
            var json = JsonSerializer.Serialize(payload, SerializerOptions);
            return BuildStaticArtifactsInvocationScript(json);
        }

        public static string BuildStaticArtifactsInvocationScript(string payloadJson)
        {
            return $"window.setFloodRenderArtifacts && window.setFloodRenderArtifacts({payloadJson});";
        }

        public static string BuildStaticArtifactsPerfLog(
            string geometryId,
            int payloadBytes,
            double serializeMs,
            double scriptMs)
        {
            // F2 under the invariant culture always prints two decimals with a dot, so serializeMs
            // 3.14159 logs as 3.14 on any machine locale.
            return string.Format(
                CultureInfo.InvariantCulture,
                "[FloodViewer Perf] setFloodRenderArtifacts " +
                "geometryId={0} payloadBytes={1} serializeMs={2:F2} scriptMs={3:F2}",
                geometryId,
                payloadBytes,
                serializeMs,
                scriptMs);
        }

        public static StandaloneFloodFrameArtifactPayload BuildFrameArtifact(
            int frameIndex,
            string? timestamp,
            int meshCount,
            string geometryId,
            string depthsBase64,
            string velocitiesBase64,
            string anglesBase64,
            string maxDepthsBase64,
            string displayMode,
            string fallbackTimestamp)
        {
            return StandaloneFloodFrameArtifactPayloadBuilder.BuildFrameArtifact(
                frameIndex,
                timestamp,
                meshCount,
                geometryId,
                depthsBase64,
                velocitiesBase64,
                anglesBase64,
                maxDepthsBase64,
                displayMode,
                fallbackTimestamp);
        }

        public static string BuildFrameArtifactScript(StandaloneFloodFrameArtifactPayload payload)
        {
            var json = JsonSerializer.Serialize(payload, SerializerOptions);
            return BuildFrameArtifactInvocationScript(json);
        }

        public static string BuildFrameArtifactInvocationScript(string payloadJson)
        {
            // Same guard pattern as the static script, aimed at the per-frame callback that the
            // probe script also checks.
            return $"window.loadFloodFrameArtifact && window.loadFloodFrameArtifact({payloadJson});";
        }

        public static string BuildFrameArtifactPerfLog(
            int frameIndex,
            string geometryId,
            int payloadBytes,
            double serializeMs,
            double scriptMs)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "[FloodViewer Perf] loadFloodFrameArtifact " +
                "frame={0} geometryId={1} payloadBytes={2} " +
                "serializeMs={3:F2} scriptMs={4:F2}",
                frameIndex,
                geometryId,
                payloadBytes,
                serializeMs,
                scriptMs);
        }

        /// <summary>
        /// Lets callers serialize other values with the same camelCase options, so their JSON
        /// matches the payloads built here.
        /// </summary>
        public static string SerializeJson<T>(T value)
        {
            return JsonSerializer.Serialize(value, SerializerOptions);
        }

        private static float[] ToFloatArray(double[] values)
        {
            // Empty input returns the shared empty array instead of allocating a new one.
            if (values.Length == 0)
            {
                return Array.Empty<float>();
            }

            var result = new float[values.Length];
            for (var index = 0; index < values.Length; index++)
            {
                // The explicit cast rounds to the nearest float and turns values beyond float
                // range into infinity; e.g. 0.1 becomes about 0.100000001.
                result[index] = (float)values[index];
            }

            return result;
        }
    }
}
