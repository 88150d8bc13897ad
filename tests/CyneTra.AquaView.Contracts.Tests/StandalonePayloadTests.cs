/*
 * Checks the standalone payload encoders. Mesh arrays become Base64 strings of their raw element
 * bytes, the geometry can be released once encoded, and frame artifacts carry an id computed from
 * the static mesh.
 */
using CyneTra.AquaView;
using Xunit;

namespace CyneTra.AquaView.Contracts.Tests;

public class StandalonePayloadTests
{
    [Fact]
    public void StaticMeshPayloadEncodesArraysAsBase64AndReleaseDropsGeometry()
    {
        var mesh = new AquaViewStandaloneMesh
        {
            MeshIds = [1, 2],
            PolygonCoordsFlat = [1.5f, -2f, 3f],
            PolygonRingOffsets = [0u, 3u],
            CentroidCoordsFlat = []
        };

        // The payload has to be built before the release, which empties the polygon coordinates
        // but leaves MeshIds.
        var payload = AquaViewStandalonePayloadEncoding.BuildStaticMeshPayload(mesh);
        AquaViewStandalonePayloadEncoding.ReleaseStaticMeshGeometry(mesh);

        Assert.Equal(2, payload.MeshCount);
        var bytes = Convert.FromBase64String(payload.PolygonCoords);
        // Each float takes four bytes, so value i is read at offset i*4; in the same way the
        // second ring offset, 3, starts at byte 4. An empty array gives an empty string.
        Assert.Equal(new[] { 1.5f, -2f, 3f }, Enumerable.Range(0, 3).Select(i => BitConverter.ToSingle(bytes, i * 4)));
        Assert.Equal(3u, BitConverter.ToUInt32(Convert.FromBase64String(payload.RingOffsets), 4));
        Assert.Equal(string.Empty, payload.CentroidCoords);
        Assert.Empty(mesh.PolygonCoordsFlat);
        Assert.Equal(new[] { 1, 2 }, mesh.MeshIds);
    }

    [Fact]
    public void FrameArtifactsCarryMeshHashNormalizedModeAndEncodedTimestamp()
    {
        var mesh = AquaViewStandalonePayloadEncoding.BuildStaticMeshPayload(1, [1f, 2f], [0u], [1f, 2f]);
        var artifacts = StandaloneFloodFrameArtifactPayloadBuilder.BuildStaticArtifacts(mesh);
        var frame = StandaloneFloodFrameArtifactPayloadBuilder.BuildFrameArtifact(
            3, " ", 1, artifacts.GeometryId, "AAAA", null, null, null, " Polygon3D ", "ab");
        var legacy = StandaloneFloodFramePayloadBuilder.Build(0, "t", 1, null, null, null, null, null, null, null, "hexagon", "x");

        // The geometry id is 64 lowercase hex characters. It is the same for the same mesh and
        // changes when a field such as MeshCount changes.
        Assert.Matches("^[0-9a-f]{64}$", artifacts.GeometryId);
        Assert.Equal(artifacts.GeometryId, StandaloneFloodFrameArtifactPayloadBuilder.BuildGeometryId(mesh));
        Assert.NotEqual(artifacts.GeometryId, StandaloneFloodFrameArtifactPayloadBuilder.BuildGeometryId(mesh with { MeshCount = 2 }));
        // The mode is trimmed and lowercased, and the timestamp comes back encoded rather than as
        // given. The older builder turns the "hexagon" mode into "raster".
        Assert.Equal("polygon3d", frame.Mode);
        Assert.Equal("YWI=", frame.Timestamp);
        Assert.Equal("AAAA", frame.Arrays.Depths);
        Assert.Equal("raster", legacy.mode);
        Assert.Equal("dA==", legacy.timestamp);
    }
}
