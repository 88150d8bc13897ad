/*
 * Packs mesh geometry arrays into Base64 strings for a payload record. ReleaseStaticMeshGeometry
 * empties the arrays that BuildStaticMeshPayload reads, so building after a release yields empty
 * strings.
 */
namespace CyneTra.AquaView;

public static class AquaViewStandalonePayloadEncoding
{
    public static string EncodeFloatArray(float[]? values)
    {
        if (values is null || values.Length == 0)
        {
            return string.Empty;
        }

        // Raw bytes are copied in the machine's byte order, four per value: three floats give 12
        // bytes and a 16-character Base64 string.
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

        var bytes = new byte[values.Length * sizeof(uint)];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return Convert.ToBase64String(bytes);
    }

    public static StandaloneStaticMeshPayload BuildStaticMeshPayload(
        int meshCount,
        float[]? polygonCoordsFlat,
        uint[]? polygonRingOffsets,
        float[]? centroidCoordsFlat)
    {
        return new StandaloneStaticMeshPayload(
            meshCount,
            EncodeFloatArray(polygonCoordsFlat),
            EncodeUInt32Array(polygonRingOffsets),
            EncodeFloatArray(centroidCoordsFlat));
    }

    internal static StandaloneStaticMeshPayload BuildStaticMeshPayload(AquaViewStandaloneMesh mesh)
    {
        // MeshCount comes from MeshIds, not from the coordinate arrays, and is 0 when MeshIds is
        // null.
        return BuildStaticMeshPayload(
            mesh.MeshIds?.Length ?? 0,
            mesh.PolygonCoordsFlat,
            mesh.PolygonRingOffsets,
            mesh.CentroidCoordsFlat);
    }

    internal static void ReleaseStaticMeshGeometry(AquaViewStandaloneMesh mesh)
    {
        // Empty arrays rather than null keep later encoding calls valid, and they then yield empty
        // strings. MeshIds, and so the mesh count, is left as it was.
        mesh.PolygonCoordsFlat = Array.Empty<float>();
        mesh.PolygonRingOffsets = Array.Empty<uint>();
        mesh.CentroidCoordsFlat = Array.Empty<float>();
    }
}

public sealed record StandaloneStaticMeshPayload(
    int MeshCount,
    string PolygonCoords,
    string RingOffsets,
    string CentroidCoords);
