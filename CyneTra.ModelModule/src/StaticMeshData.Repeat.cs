using System;
using System.Collections.Generic;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule {
    /// <summary>
    /// 2D Static Mesh 메모리 캐시 엔트리.
    /// </summary>
    public class StaticMeshData {
        /// <summary>유효한 Static Mesh(폴리건) 수</summary>
        public int MeshCount => PolygonCoords.Count;

        /// <summary>폴리건 꼭짓점 좌표 [meshIndex][vertexIndex][0=lng,1=lat]</summary>
        public List<double[][]> PolygonCoords { get; set; } = new();

        /// <summary>첫 꼭짓점으로 닫힌 링 형태의 폴리건 꼭짓점 좌표</summary>
        public List<double[][]> ClosedPolygonCoords { get; set; } = new();

        /// <summary>폴리곤 중심 좌표 [meshIndex][0=lng,1=lat]</summary>
        public List<double[]> CentroidCoords { get; set; } = new();

        /// <summary>Mesh ID 목록</summary>
        public int[] MeshIds { get; set; } = Array.Empty<int>();

        /// <summary>DEM 고도값 (m)</summary>
        public float[] Elevations { get; set; } = Array.Empty<float>();
    }
}
