/*
 * Runs an asset query or resolves it to a selection, both from one request type.
 */
namespace CyneTra.AssetModule.Service
{
    public interface IAssetQueryService
    {
        AssetQueryResult Query(AssetQueryRequest request);
        AssetQuerySelectionResult ResolveSelection(AssetQueryRequest request);
    }
}
