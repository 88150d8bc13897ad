/*
 * Builds a WGS84 GeoJSON line layer of the pounded areas for the Valve Criticality view, reporting
 * progress after each pound. Pipes and nodes are indexed by asset id first, then each pound's pipe
 * ids are turned into features.
 */
using System.Text.Json;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Info;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// Builds the Valve Criticality pounded-area layer: one WGS84 line feature per pipe of each pound,
/// running from its start node through its vertices to its end node, tagged with the pound id.
/// Pipes whose coordinates cannot be projected are left out.
/// </summary>
internal static class ValveCriticalityPoundLayerGeoJsonBuilder
{
    internal static string? Build(ValveCriticalityInfo dataInfo, IProgress<ValveCriticalityPoundLayerProgress>? progress = null)
    {
        var model = dataInfo.ModelInfo;
        if (model?.Pipes is null) return null;
        // Pipe ids are matched without regard to case; when two pipes share an id, the first one
        // wins.
        var pipes = model.Pipes.Where(pipe => pipe.AssetId is not null)
            .GroupBy(pipe => pipe.AssetId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        var nodes = new Dictionary<string, NodePoint>(StringComparer.OrdinalIgnoreCase);
        // Nodes come from junctions, tanks and reservoirs, with AssetId read by reflection; a
        // later node with the same id overwrites an earlier one.
        foreach (var node in (model.Junctions ?? new()).Cast<object>().Concat(model.Tanks ?? new()).Concat(model.Reservoirs ?? new()))
        {
            var id = node.GetType().GetProperty("AssetId")?.GetValue(node) as string;
            var point = AquaViewModelGeometry.ReadCoordinates(node, false, out _).FirstOrDefault();
            if (id is not null && point is not null) nodes[id] = new(point.X, point.Y);
        }
        var pounds = dataInfo.PoundInfos ?? new List<PoundInfo>();
        // The total counts both pipe and valve ids, although only pipes become features, so
        // progress advances by both.
        int totalAssets = pounds.Sum(pound => (pound.PipeIDs?.Count ?? 0) + (pound.ValveIDs?.Count ?? 0)), completedAssets = 0;
        var features = new List<object>();
        for (int index = 0; index < pounds.Count; index++)
        {
            var pound = pounds[index];
            foreach (var pipeId in pound.PipeIDs ?? new HashSet<string>())
            {
                if (!pipes.TryGetValue(pipeId, out var pipe)) continue;
                var path = new List<MapDisplayCoordinatePoint>();
                // A missing end node is simply left out of the path rather than causing the pipe
                // to be skipped.
                if (pipe.FromNodeId is not null && nodes.TryGetValue(pipe.FromNodeId, out var from)) path.Add(new(from.X, from.Y));
                path.AddRange((pipe.Points ?? new()).Select(point => new MapDisplayCoordinatePoint(point.X, point.Y)));
                if (pipe.ToNodeId is not null && nodes.TryGetValue(pipe.ToNodeId, out var to)) path.Add(new(to.X, to.Y));
                // Paths with fewer than two points are skipped; WKID 4326 paths are used as they
                // are, and any other WKID must project or the pipe is skipped.
                var projected = path.Count < 2 ? null : model.WKid == 4326 ? path
                    : MapDisplayCoordinateProjectionService.TryProjectToWgs84(model.WKid, path, false)?.Coordinates;
                if (projected is null) continue;
                features.Add(new
                {
                    type = "Feature",
                    geometry = new { type = "LineString", coordinates = projected.Select(point => new[] { point.X, point.Y }) },
                    properties = new { poundId = pound.PoundID, assetId = pipe.AssetId, assetType = "pipe", length = pipe.Length }
                });
            }
            // Progress is counted per pound, including ids that had no matching pipe.
            completedAssets += (pound.PipeIDs?.Count ?? 0) + (pound.ValveIDs?.Count ?? 0);
            progress?.Report(new(completedAssets, totalAssets, index + 1, pounds.Count, pound.PoundID));
        }
        return JsonSerializer.Serialize(new { type = "FeatureCollection", features });
    }

    private sealed record NodePoint(double X, double Y);
}
