/*
 * Declares the data-source seams the asset services read from: a feature source for layer schemas
 * and queries, a reference source for defect codes, rehab costs and model reference tables, a
 * router that picks a secondary data service route, and a secondary source for inspections,
 * manhole inspections, draft rehab, risk and rehab results. The reference and secondary sources
 * each resolve a context from an asset domain and type, which several of their other calls then
 * take.
 */
using System.Collections.Generic;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule.Service
{
    public interface IAssetFeatureSource
    {
        AssetFeatureSchemaResult GetSchema(string layerName);
        AssetFeatureQueryResult Query(AssetFeatureQuery request);
    }

    public interface IAssetReferenceDataSource
    {
        AssetReferenceSourceContext ResolveContext(string assetDomain, string assetType);
        IReadOnlyList<DefectCode> GetDefectCodes(AssetReferenceSourceContext context);
        IReadOnlyList<RehabCost> GetRehabCosts(AssetReferenceSourceContext context);
        IReadOnlyList<object> GetModelReferenceRows(string table, AssetReferenceSourceContext context);
    }

    /// <summary>
    /// Every parameter is optional and nullable, so Resolve() with no arguments is a valid call.
    /// </summary>
    public interface IAssetSecondaryDataServiceRouter
    {
        AssetSecondaryDataServiceRoute Resolve(string? hostKind = null, string? projectPath = null, string? assetCategory = null, string? activeInspectionName = null);
    }

    public interface IAssetSecondaryDataSource
    {
        AssetSecondarySourceContext ResolveContext(string assetDomain, string assetType);
        IReadOnlyList<AssetSecondaryDatasetRegistryItem> GetRegistryItems(AssetSecondarySourceContext context);
        IReadOnlyList<FieldDisplayInfo> GetInspectionFields(string datasetId);

        CyneTra.Core.Survey.Inspection GetInspectionByAssetId(string assetId, string datasetId);
        /// <summary>
        /// List reads take a maxRows argument with the dataset id, while single-asset reads key by
        /// asset id instead.
        /// </summary>
        IReadOnlyList<CyneTra.Core.Survey.Inspection> GetInspectionsByAssetId(string assetId, string datasetId, int maxRows);
        IReadOnlyList<CyneTra.Core.Survey.Inspection> GetInspections(string datasetId, int maxRows);
        IReadOnlyList<ManholeInspection> GetManholeInspections(string datasetId, int maxRows);
        IReadOnlyList<DraftRehabResult> GetDraftRehabResults(string datasetId, int maxRows);
        IReadOnlyList<DraftRehabResult> GetManholeDraftRehabResults(string datasetId, int maxRows);
        /// <summary>
        /// Besides the result, hands back the cofLabels and lofLabels lists through out parameters.
        /// </summary>
        RiskResult GetRiskResult(AssetSecondarySourceContext context, string assetId, string datasetId, out IReadOnlyList<string> cofLabels, out IReadOnlyList<string> lofLabels);
        IReadOnlyList<RiskResult> GetRiskResults(AssetSecondarySourceContext context, string datasetId, int maxRows);
        RiskInfo GetRiskInfo(AssetSecondarySourceContext context, string datasetId);
        /// <summary>
        /// One call serves both kinds, chosen by isLof.
        /// </summary>
        COFItemInfo GetLofCofInfo(AssetSecondarySourceContext context, bool isLof, string datasetId);

        RehabInfo GetRehabInfo(AssetSecondarySourceContext context, string datasetId);
        IReadOnlyList<RehabDecisionTrace> GetRehabDecisionTraces(AssetSecondarySourceContext context, string datasetId);

        /// <summary>
        /// Maps a dataset type and id to the dataset id resolved under the given context.
        /// </summary>
        string GetResolvedDatasetId(AssetSecondarySourceContext context, string datasetType, string datasetId);
        /// <summary>
        /// Inspection existence checks need only a dataset id, while risk and rehab checks also
        /// take a context.
        /// </summary>
        bool InspectionDatasetExists(string datasetId);
        bool ManholeInspectionDatasetExists(string datasetId);
        bool RiskDatasetExists(AssetSecondarySourceContext context, string datasetId);
        bool RehabDatasetExists(AssetSecondarySourceContext context, string datasetId);
    }
}
