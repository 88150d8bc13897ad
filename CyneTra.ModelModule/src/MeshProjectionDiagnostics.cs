namespace CyneTra.ModelModule {
    /// <summary>Static Mesh 좌표 투영 계산 지표입니다.</summary>
    internal readonly record struct MeshProjectionDiagnostics(
        int MeshCount,
        int RawVertexCount,
        int UniqueCoordinateCount,
        long ProjectionRequests,
        long ProjectionCalls,
        long ProjectionCacheHits);
}
