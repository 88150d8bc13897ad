/*
 * Round-trips FloodFrameValues through Newtonsoft JSON for a frame cache. A private DTO with
 * nullable arrays is used so that a missing or null property in stored JSON can be detected.
 * Serialization copies every field into the DTO. Deserialization accepts a payload only when it
 * parses to an object whose Index matches the requested frame and all eight arrays are present.
 */
using Newtonsoft.Json;

namespace CyneTra.ModelModule
{
    public sealed class FloodViewerTypedFrameCacheSerializer
    {
        public string SerializePayload(FloodFrameValues frame)
        {
            var payload = new CachedFrameValuesPayload
            {
                Index = frame.Index,
                Depths = frame.Depths,
                Velocities = frame.Velocities,
                Angles = frame.Angles,
                Outflows = frame.Outflows,
                Infiltrations = frame.Infiltrations,
                Rainfalls = frame.Rainfalls,
                Evaporations = frame.Evaporations,
                MaxDepths = frame.MaxDepths,
                Timestamp = frame.Timestamp
            };

            // Newtonsoft defaults apply, so property names stay PascalCase, unlike the camelCase
            // System.Text.Json output of the artifact host.
            return JsonConvert.SerializeObject(payload);
        }

        public bool TryDeserializePayload(string payload, int expectedFrameIndex, out FloodFrameValues? frame)
        {
            // Set first so that every false return leaves frame null.
            frame = null;
            // Malformed JSON throws from Newtonsoft rather than returning false; the literal
            // "null" yields null and is rejected below.
            var cached = JsonConvert.DeserializeObject<CachedFrameValuesPayload>(payload);
            // The Index check rejects an entry written for another frame; e.g. expected 7 with
            // stored 6 returns false. Timestamp may be absent and is not checked.
            if (cached == null
                || cached.Index != expectedFrameIndex
                || cached.Depths == null
                || cached.Velocities == null
                || cached.Angles == null
                || cached.Outflows == null
                || cached.Infiltrations == null
                || cached.Rainfalls == null
                || cached.Evaporations == null
                || cached.MaxDepths == null)
            {
                return false;
            }

            frame = new FloodFrameValues
            {
                Index = cached.Index,
                Depths = cached.Depths,
                Velocities = cached.Velocities,
                Angles = cached.Angles,
                Outflows = cached.Outflows,
                Infiltrations = cached.Infiltrations,
                Rainfalls = cached.Rainfalls,
                Evaporations = cached.Evaporations,
                MaxDepths = cached.MaxDepths,
                Timestamp = cached.Timestamp
            };
            return true;
        }

        /// <summary>
        /// Kept separate from FloodFrameValues because that type defaults its arrays to empty,
        /// which would hide an absent property.
        /// </summary>
        private sealed class CachedFrameValuesPayload
        {
            public int Index { get; set; }
            public float[]? Depths { get; set; }
            public float[]? Velocities { get; set; }
            public float[]? Angles { get; set; }
            public float[]? Outflows { get; set; }
            public float[]? Infiltrations { get; set; }
            public float[]? Rainfalls { get; set; }
            public float[]? Evaporations { get; set; }
            public float[]? MaxDepths { get; set; }
            public string? Timestamp { get; set; }
        }
    }
}
