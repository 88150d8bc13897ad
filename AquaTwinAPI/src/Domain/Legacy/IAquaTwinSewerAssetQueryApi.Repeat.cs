/*
 * Lists the queryable fields for an asset type and runs sewer asset queries.
 */
namespace AquaTwinAPI.Domain.Legacy;

public interface IAquaTwinSewerAssetQueryApi
{
    IReadOnlyList<SewerAssetFieldDefinition> ListFields(string assetType);

    SewerAssetQueryResult QueryAssets(SewerAssetQuery request);
}
