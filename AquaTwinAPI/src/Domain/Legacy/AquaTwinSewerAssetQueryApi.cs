/*
 * Answers sewer asset queries for the registered AquaTwin project. Field listings come straight
 * from a field registry. Queries pass through readiness gates before they reach the query engine,
 * which shares that registry.
 */
using CyneTra.Application;

namespace AquaTwinAPI.Domain.Legacy
{
    public sealed class AquaTwinSewerAssetQueryApi : IAquaTwinSewerAssetQueryApi
    {
        private readonly SewerAssetFieldRegistry _registry;
        private readonly SewerAssetQueryEngine _engine;

        public AquaTwinSewerAssetQueryApi()
        {
            _registry = new SewerAssetFieldRegistry();
            // The engine is built on the same registry instance that ListFields reads.
            _engine = new SewerAssetQueryEngine(_registry);
        }

        public System.Collections.Generic.IReadOnlyList<SewerAssetFieldDefinition> ListFields(string assetType)
        {
            return _registry.ListFields(assetType);
        }

        public SewerAssetQueryResult QueryAssets(SewerAssetQuery request)
        {
            if (request == null)
            {
                return SewerAssetQueryResult.NotReady("Sewer asset query request is required.", string.Empty);
            }

            // The gates run in order: a request, a registered project, a SWMM sewer category, then
            // a loaded SWMM model. The first one that fails returns NotReady with the requested
            // asset type.
            var projectInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (projectInfo == null)
            {
                return SewerAssetQueryResult.NotReady("No AquaTwin project is registered for the current ArcGIS Pro project.", request.AssetType);
            }

            if (projectInfo.AssetCategory != CyneTra.Core.Common.AssetCategory.SWMM)
            {
                return SewerAssetQueryResult.NotReady("The active AquaTwin project is not a sewer project.", request.AssetType);
            }

            var swmmModelInfo = ModelService.GetInstance()?.SWMMModelInfo;
            if (swmmModelInfo == null)
            {
                return SewerAssetQueryResult.NotReady("No SWMM model is loaded for the active sewer project.", request.AssetType);
            }

            return _engine.Query(swmmModelInfo, request);
        }
    }
}
