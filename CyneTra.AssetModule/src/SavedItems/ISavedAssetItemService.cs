/*
 * Looks up saved asset selections and queries within an asset domain: each kind can be listed as a
 * registry or resolved by name into a SavedAssetResolveResult, with an optional asset type for
 * selections and an async variant for queries. All results come wrapped in SavedAssetItemResult.
 */
using System.Threading.Tasks;

namespace CyneTra.AssetModule.SavedItems
{
    public interface ISavedAssetItemService
    {
        SavedAssetItemResult<SavedAssetSelectionRegistry> ListSavedSelections(string assetDomain);

        SavedAssetItemResult<SavedAssetResolveResult> ResolveSavedSelection(string assetDomain, string selectionName, string assetType = null);

        SavedAssetItemResult<SavedAssetQueryRegistry> ListSavedQueries(string assetDomain);

        SavedAssetItemResult<SavedAssetResolveResult> ResolveSavedQuery(string assetDomain, string queryName);

        Task<SavedAssetItemResult<SavedAssetResolveResult>> ResolveSavedQueryAsync(string assetDomain, string queryName);
    }

    /// <summary>
    /// String tags that name which kind of saved source an item came from.
    /// </summary>
    public static class SavedAssetSourceKind
    {
        public const string SavedSelection = "savedSelection";
        public const string SavedQuery = "savedQuery";
    }
}
