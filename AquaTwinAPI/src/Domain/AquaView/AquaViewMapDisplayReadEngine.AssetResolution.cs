/*
 * Turns a snapshot's assets into keyed entries ordered by object type and then asset id, and stops
 * if any two entries share a key. It also builds an asset's coordinates from its own points and
 * the first coordinate of each endpoint asset found in _assetsByKey.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// Host에서만 접근하는 Map Display read projection 엔진이다.
/// </summary>
internal sealed partial class AquaViewMapDisplayReadEngine
{
    private static IReadOnlyList<ResolvedMapDisplayAsset> ResolveAssets(
        AquaViewMapDisplayModelSnapshot snapshot)
    {
        var resolved = snapshot.Assets
            .Select(asset => new ResolvedMapDisplayAsset(
                AquaViewMapDisplayAssetKey.Create(snapshot.ProjectId, snapshot.Domain, asset.ObjectTypeId, asset.AssetId),
                asset))
            .OrderBy(item => item.Source.ObjectTypeId)
            .ThenBy(item => item.Source.AssetId, StringComparer.Ordinal)
            .ToArray();

        // Keys are compared ordinally. A single repeated key stops the whole resolution, and the
        // error names that key and the geometry version.
        var duplicate = resolved.GroupBy(item => item.AssetKey, StringComparer.Ordinal)
            .FirstOrDefault(group => group.Count() > 1);
        if (duplicate is not null)
        {
            throw new InvalidOperationException(
                $"Duplicate Map Display assetKey '{duplicate.Key}' blocks geometry version '{snapshot.GeometryVersion}'.");
        }

        return resolved;
    }

    private IReadOnlyList<AquaViewMapDisplayPoint2D> ComposeCoordinates(
        ResolvedMapDisplayAsset item,
        string? fromKey,
        string? toKey) => AquaViewModelGeometry.ComposeCoordinates(
            item.Source.IsTopologyNode,
            item.Source.Coordinates,
            EndpointCoordinate(fromKey),
            EndpointCoordinate(toKey));

    /// <summary>
    /// Returns null when the key is null or not present in _assetsByKey.
    /// </summary>
    private AquaViewMapDisplayPoint2D? EndpointCoordinate(string? key) =>
        key is not null && _assetsByKey.TryGetValue(key, out var endpoint)
            ? endpoint.Source.Coordinates.FirstOrDefault()
            : null;
}
