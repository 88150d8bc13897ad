/*
 * Defines the settable model for a standalone flood view: format, mesh, timeline, per-frame
 * arrays, and optional network and terrain. Helpers turn the mesh geometry into Base64 strings for
 * a JSON payload. BuildStaticMeshPayload reads the mesh's polygon, ring-offset and centroid
 * arrays, and ReleaseStaticMeshGeometry empties them, so the payload has to be built before the
 * release. The records carry the resulting encoded strings.
 */
using System.Text.Json;

namespace CyneTra.AquaView;

public sealed class AquaViewStandaloneModel
{
    public string Format { get; set; }

    public int Version { get; set; }

    public AquaViewStandaloneMetadata Metadata { get; set; }

    public AquaViewStandaloneMesh Mesh { get; set; }

    public AquaViewStandaloneTimeline Timeline { get; set; }

    public List<AquaViewStandaloneFrame> Frames { get; set; }

    public AquaViewStandaloneNetwork? Network { get; set; }

    public AquaViewStandaloneTerrain? Terrain { get; set; }
}

public sealed class AquaViewStandaloneMetadata
{
    public int TotalFrames { get; set; }

    public float GlobalMaxDepth { get; set; }

    /// <summary>
    /// Bounds, Config and Manifest are JsonElement values. Left unset, they hold a default
    /// JsonElement whose ValueKind is Undefined.
    /// </summary>
    public JsonElement Bounds { get; set; }

    public AquaViewStandaloneParameterUnits? ParameterUnits { get; set; }

    /// <summary>
    /// Both precisions are 2 unless assigned.
    /// </summary>
    public int OutputPrecision { get; set; } = 2;

    public int FlowPrecision { get; set; } = 2;
}

public sealed class AquaViewStandaloneMesh
{
    public int[] MeshIds { get; set; } = [];

    public float[] Elevations { get; set; } = [];

    public float[] PolygonCoordsFlat { get; set; } = [];

    public uint[] PolygonRingOffsets { get; set; } = [];

    public float[] CentroidCoordsFlat { get; set; } = [];
}

public sealed class AquaViewStandaloneTimeline
{
    public string[] Labels { get; set; } = [];

    public double[] ElapsedHours { get; set; } = [];

    public string[] ClockLabels { get; set; } = [];

    public string[] DateTimeLabels { get; set; } = [];
}

public sealed class AquaViewStandaloneFrame
{
    public int Index { get; set; }

    public string? Timestamp { get; set; }

    public float[] Depths { get; set; } = [];

    public float[] Velocities { get; set; } = [];

    public float[] Angles { get; set; } = [];

    public float[] Outflows { get; set; } = [];

    public float[] Infiltrations { get; set; } = [];

    public float[] Rainfalls { get; set; } = [];

    public float[] Evaporations { get; set; } = [];

    public float[] MaxDepths { get; set; } = [];
}

public sealed class AquaViewStandaloneParameterUnits
{
    public string? Depth { get; set; }

    public string? Velocity { get; set; }

    public string? Head { get; set; }

    public string? Outflow { get; set; }

    public string? Infiltration { get; set; }

    public string? Rainfall { get; set; }

    public string? Evaporation { get; set; }

    public string? MaxDepth { get; set; }
}

public sealed class AquaViewStandaloneNetwork
{
    public JsonElement Config { get; set; }
}

public sealed class AquaViewStandaloneTerrain
{
    public string? CacheStatus { get; set; }

    public string? TilePath { get; set; }

    public JsonElement Manifest { get; set; }
}

public static class AquaViewStandalonePayloadEncoding
{
    /// <summary>
    /// Standalone payloads still travel inside a JSON boundary. The binary float32
    /// array is therefore encoded as Base64 text, which is JSON-safe, deterministic,
    /// and lossless for float32 data.
    /// </summary>
    public static string EncodeFloatArray(float[]? values)
    {
        // Null and empty arrays both encode as an empty string, so the encoded form does not tell
        // them apart.
        if (values is null || values.Length == 0)
        {
            return string.Empty;
        }

        // Each float takes 4 bytes: 3 values give a 12-byte buffer and a 16-character Base64
        // string. Buffer.BlockCopy copies the values in the machine's native byte order.
        var bytes = new byte[values.Length * sizeof(float)];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return Convert.ToBase64String(bytes);
    }

    public static string EncodeUInt32Array(uint[]? values)
    {
        if (values is null || values.Length == 0)
        {
            return string.Empty;
        }

        // Uses the same layout as the float encoder, 4 bytes per uint, so ring offsets and
        // coordinates follow the same encoding rules.
        var bytes = new byte[values.Length * sizeof(uint)];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return Convert.ToBase64String(bytes);
    }

    public static StandaloneStaticMeshPayload BuildStaticMeshPayload(
        int meshCount,
        float[] polygonCoordsFlat,
        uint[] polygonRingOffsets,
        float[] centroidCoordsFlat)
    {
        return new StandaloneStaticMeshPayload(
            meshCount,
            EncodeFloatArray(polygonCoordsFlat),
            EncodeUInt32Array(polygonRingOffsets),
            EncodeFloatArray(centroidCoordsFlat));
    }

    public static StandaloneStaticMeshPayload BuildStaticMeshPayload(AquaViewStandaloneMesh mesh)
    {
        // MeshCount comes from the length of MeshIds, or 0 if MeshIds is null. It is not checked
        // against the lengths of the geometry arrays.
        return BuildStaticMeshPayload(
            mesh.MeshIds?.Length ?? 0,
            mesh.PolygonCoordsFlat,
            mesh.PolygonRingOffsets,
            mesh.CentroidCoordsFlat);
    }

    /// <summary>
    /// Replaces the three geometry arrays with empty ones and leaves MeshIds and Elevations as they
    /// are. A later BuildStaticMeshPayload on the same mesh still reports the MeshIds count but
    /// yields empty geometry strings.
    /// </summary>
    public static void ReleaseStaticMeshGeometry(AquaViewStandaloneMesh mesh)
    {
        mesh.PolygonCoordsFlat = [];
        mesh.PolygonRingOffsets = [];
        mesh.CentroidCoordsFlat = [];
    }
}

public sealed record StandaloneStaticMeshPayload(
    int MeshCount,
    string PolygonCoords,
    string RingOffsets,
    string CentroidCoords);

/// <summary>
/// Holds the same three encoded strings as StandaloneStaticMeshPayload but no mesh count.
/// StandaloneFloodRenderArtifactsPayload carries the count, together with a GeometryId and a
/// Version.
/// </summary>
public sealed record StandaloneFloodStaticGeometryArtifact(
    string PolygonCoords,
    string RingOffsets,
    string CentroidCoords);

public sealed record StandaloneFloodRenderArtifactsPayload(
    int Version,
    int MeshCount,
    string GeometryId,
    StandaloneFloodStaticGeometryArtifact StaticGeometry);
