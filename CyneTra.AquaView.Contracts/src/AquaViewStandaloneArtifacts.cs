/*
 * Builds versioned flood-rendering artifacts: one static-geometry payload keyed by a content hash,
 * and per-frame payloads that carry only that hash plus the frame arrays. BuildGeometryId hashes
 * the mesh count and the three geometry fields, so identical geometry always yields the same id.
 * BuildStaticArtifacts embeds that id. BuildFrameArtifact takes the id exactly as the caller
 * passes it and does not check it against any geometry. Mode and timestamp handling reuse
 * StandaloneFloodFramePayloadBuilder, so artifact frames and self-contained frames normalize them
 * the same way.
 */
namespace CyneTra.AquaView;

using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

public sealed record StandaloneFloodFrameArtifactArrays(
    string Depths,
    string Velocities,
    string Angles,
    string MaxDepths);

public sealed record StandaloneFloodFrameArtifactPayload(
    int Version,
    int FrameIndex,
    string GeometryId,
    string Mode,
    int MeshCount,
    string Timestamp,
    StandaloneFloodFrameArtifactArrays Arrays);

public static class StandaloneFloodFrameArtifactPayloadBuilder
{
    public static StandaloneFloodRenderArtifactsPayload BuildStaticArtifacts(
        StandaloneStaticMeshPayload staticMesh)
    {
        ArgumentNullException.ThrowIfNull(staticMesh);

        return new StandaloneFloodRenderArtifactsPayload(
            Version: 1,
            MeshCount: staticMesh.MeshCount,
            GeometryId: BuildGeometryId(staticMesh),
            StaticGeometry: new StandaloneFloodStaticGeometryArtifact(
                staticMesh.PolygonCoords,
                staticMesh.RingOffsets,
                staticMesh.CentroidCoords));
    }

    public static string BuildGeometryId(StandaloneStaticMeshPayload staticMesh)
    {
        ArgumentNullException.ThrowIfNull(staticMesh);

        // The "v1" prefix and the invariant-culture count keep the text independent of locale and
        // tie the id to this layout; a count of 3 gives "v1|3|" followed by the polygon, ring and
        // centroid values joined by '|'.
        var canonical = string.Join(
            '|',
            "v1",
            staticMesh.MeshCount.ToString(CultureInfo.InvariantCulture),
            staticMesh.PolygonCoords,
            staticMesh.RingOffsets,
            staticMesh.CentroidCoords);

        // SHA-256 yields 32 bytes, which become a 64-character lowercase hex id.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(canonical));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    /// <summary>
    /// The four array strings pass through untouched and may be null; nothing is decoded or
    /// length-checked against meshCount.
    /// </summary>
    public static StandaloneFloodFrameArtifactPayload BuildFrameArtifact(
        int frameIndex,
        string? timestamp,
        int meshCount,
        string geometryId,
        string? depthsBase64,
        string? velocitiesBase64,
        string? anglesBase64,
        string? maxDepthsBase64,
        string? displayMode,
        string fallbackTimestamp)
    {
        return new StandaloneFloodFrameArtifactPayload(
            Version: 1,
            FrameIndex: frameIndex,
            GeometryId: geometryId,
            Mode: StandaloneFloodFramePayloadBuilder.NormalizeDisplayMode(displayMode),
            MeshCount: meshCount,
            Timestamp: StandaloneFloodFramePayloadBuilder.EncodeTimestamp(timestamp, fallbackTimestamp),
            Arrays: new StandaloneFloodFrameArtifactArrays(
                depthsBase64,
                velocitiesBase64,
                anglesBase64,
                maxDepthsBase64));
    }
}
