using System.Text.Json.Serialization;
using CyneTra.Application.Domain.Services.CloudWork;
using CyneTra.AssetModule.Domain;
using CyneTra.AssetModule.Domain.Services;
using CyneTra.ModelModule.Domain;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RALNELIA.AquaTwin.ModelPostprocessors;

namespace AquaTwinAPI.Domain.Legacy;

/// <summary>
/// ListFields returns the fields for one asset type; QueryAssets runs a query against those assets.
/// </summary>
public interface IAquaTwinSewerAssetQueryApi
{
    IReadOnlyList<SewerAssetFieldDefinition> ListFields(string assetType);

    SewerAssetQueryResult QueryAssets(SewerAssetQuery request);
}
