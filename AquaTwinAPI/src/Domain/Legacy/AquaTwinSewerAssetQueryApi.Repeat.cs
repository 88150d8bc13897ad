/*
 * Answers sewer asset requests. ListFields goes straight to a field registry. QueryAssets first
 * checks, in order, for a request, a registered project, a sewer category and a loaded model, and
 * returns NotReady for the first check that fails. Only when all checks pass does it hand the
 * model info and request to the query engine.
 */
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.Application;
using CyneTra.Core.Common;

namespace AquaTwinAPI.Domain.Legacy;


public sealed class AquaTwinSewerAssetQueryApi : IAquaTwinSewerAssetQueryApi
{
    private readonly SewerAssetFieldRegistry _registry;
    private readonly SewerAssetQueryEngine _engine;

    public AquaTwinSewerAssetQueryApi()
    {
        _registry = new SewerAssetFieldRegistry();
        // The engine is given the same registry instance that ListFields reads, so both paths work
        // from one registry object.
        _engine = new SewerAssetQueryEngine(_registry);
    }

    /// <summary>
    /// No project or model checks happen here, so fields are listed even when QueryAssets would
    /// return NotReady.
    /// </summary>
    public IReadOnlyList<SewerAssetFieldDefinition> ListFields(string assetType)
    {
        return _registry.ListFields(assetType);
    }

    public SewerAssetQueryResult QueryAssets(
        SewerAssetQuery request)
    {
        if (request == null)
        {
            // With no request there is no AssetType to echo back, so an empty string is passed in
            // its place.
            return SewerAssetQueryResult.NotReady(
                "Sewer asset query request is required.",
                string.Empty);
        }

        // The ?. operator folds a missing service instance and a missing registration into the
        // same NotReady result.
        var assetRegInfo = AssetService.GetInstance()
            ?.AssetRegInfo;

        if (assetRegInfo == null)
        {
            return SewerAssetQueryResult.NotReady(
                "No AquaTwin project is registered for the current ArcGIS Pro project.",
                request.AssetType);
        }

        if (assetRegInfo.AssetCategory != AssetCategory.Sewer)
        {
            return SewerAssetQueryResult.NotReady(
                "The active AquaTwin project is not a sewer project.",
                request.AssetType);
        }

        var swmmInfo = CyneTra.Application.ModelService.GetInstance()
            ?.SWMMModelInfo;

        if (swmmInfo == null)
        {
            return SewerAssetQueryResult.NotReady(
                "No SWMM model is loaded for the active sewer project.",
                request.AssetType);
        }

        return _engine.Query(
            swmmInfo,
            request);
    }
}
