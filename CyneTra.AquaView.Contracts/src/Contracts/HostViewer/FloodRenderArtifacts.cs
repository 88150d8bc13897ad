/*
 * Immutable records describing flood render data as strings: a split artifact form, where static
 * geometry and per-frame value arrays sit in separate payloads that each carry a GeometryId, and a
 * flat frame form carrying both together.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed record AquaViewFloodStaticGeometryArtifact(
    string PolygonCoords,
    string RingOffsets,
    string CentroidCoords);

public sealed record AquaViewFloodRenderArtifactsPayload(
    int Version,
    int MeshCount,
    string GeometryId,
    AquaViewFloodStaticGeometryArtifact StaticGeometry);

public sealed record AquaViewFloodFrameArtifactArrays(
    string Depths,
    string Velocities,
    string Angles,
    string MaxDepths);

public sealed record AquaViewFloodFrameArtifactPayload(
    int Version,
    int FrameIndex,
    string GeometryId,
    string Mode,
    int MeshCount,
    string Timestamp,
    AquaViewFloodFrameArtifactArrays Arrays);

/// <summary>
/// Unlike the artifact pair, this holds the frame arrays and the polygon geometry in one record,
/// with no GeometryId or Version.
/// </summary>
public sealed record AquaViewFloodFramePayload(
    int FrameIndex,
    string Mode,
    int MeshCount,
    string Depths,
    string Velocities,
    string Angles,
    string MaxDepths,
    string PolygonCoords,
    string RingOffsets,
    string CentroidCoords,
    string Timestamp);
