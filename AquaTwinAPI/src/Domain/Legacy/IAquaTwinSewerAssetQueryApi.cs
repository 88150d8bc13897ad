/*
 * Declares a way to list the field definitions for an asset type and to query sewer assets with a
 * SewerAssetQuery.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace AquaTwinAPI.Domain.Legacy;

public interface IAquaTwinSewerAssetQueryApi
{
    IReadOnlyList<SewerAssetFieldDefinition> ListFields(string assetType);

    SewerAssetQueryResult QueryAssets(SewerAssetQuery request);
}
