/*
 * Serves secondary datasets for an asset type (inspection, LOF, COF, risk, rehab, and further
 * datasets described by AssetSecondaryDatasetCatalog) through three operations: a registry listing
 * of available datasets, field metadata for one table, and paged rows for one table. Each
 * operation first returns a not-ready result for a null request, resolves an asset context through
 * the injected source, and stops with a not-ready result when that context is not ready. Metadata
 * and rows then branch on the normalized dataset type, check the requested table, and build their
 * result from the same field helpers. The two public row methods share one core and differ only in
 * how they normalize the requested limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;

namespace CyneTra.AssetModule.Service
{
    public sealed partial class AssetSecondaryDataService : IAssetSecondaryDataService
    {
        /// <summary>
        /// The branches compare the normalized dataset type with ==, which is ordinal and
        /// case-sensitive, so a branch is taken only when NormalizeDatasetType yields exactly one
        /// of these values.
        /// </summary>
        private const string InspectionDataset = "inspection";
        private const string LofDataset = "lof";
        private const string CofDataset = "cof";
        private const string RiskDataset = "risk";
        private const string RehabDataset = "rehab";
        /// <summary>
        /// These are table names, not dataset types. "inspection" is used both as a dataset and as
        /// a table inside that dataset.
        /// </summary>
        private const string InspectionTable = "inspection";
        private const string ConditionTable = "condition";
        private const string DefectTable = "defect";
        private const string DraftRehabTable = "draftRehab";
        private const string ConditionMediaTable = "conditionMedia";
        private const string InspectionMediaTable = "inspectionMedia";
        private const string DefinitionTable = "definition";
        private const string ClassesTable = "classes";
        private const string ResultTable = "result";
        private const string MatrixTable = "matrix";
        private const string ComponentsTable = "components";
        private const string AssetBuildUpTable = "assetBuildUp";
        private const string NodesTable = "nodes";
        private const string ConnectorsTable = "connectors";
        private const string TraceTable = "trace";
        private const string PathTable = "path";
        /// <summary>
        /// The rehab branches accept diagram explicitly alongside IsRehabTable, so this name is a
        /// valid rehab table even when IsRehabTable rejects it.
        /// </summary>
        private const string DiagramTable = "diagram";

        /// <summary>
        /// This is the only external dependency. It resolves the asset context, answers the risk
        /// and rehab existence checks, and loads LOF/COF, risk and rehab info.
        /// </summary>
        private readonly IAssetSecondaryDataSource _source;

        /// <summary>
        /// Chains to the injecting constructor with the default AssetService-backed source.
        /// </summary>
        public AssetSecondaryDataService()
            : this(new AssetServiceSecondaryDataSource())
        {
        }

        public AssetSecondaryDataService(IAssetSecondaryDataSource source)
        {
            // Rejecting null here lets every method call _source without a null check.
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        /// <summary>
        /// Lists the datasets the source reports for the resolved asset type. It can narrow them by
        /// dataset type and id, and attaches table descriptions shaped by the requested table.
        /// </summary>
        public AssetSecondaryRegistryResult GetSecondaryRegistry(AssetSecondaryRegistryRequest request)
        {
            if (request == null)
            {
                // A null request has no domain or type to echo back, so all identifying fields
                // stay null.
                return NotReadyRegistry(null, null, null, "AssetSecondaryRegistryRequest is required.");
            }

            var context = _source.ResolveContext(request.AssetDomain, request.AssetType);
            if (!context.Ready)
            {
                // The context's own reason is preferred, and the generic message is used only when
                // the source gave none.
                return NotReadyRegistry(request.AssetDomain, request.AssetType, request.DatasetType, context.Reason ?? "Asset secondary source is not ready.");
            }

            // The table is normalized against the dataset type, so the same table text can resolve
            // differently for different dataset types.
            var datasetType = NormalizeDatasetType(request.DatasetType);
            var requestedDatasetId = NormalizeOptional(request.DatasetId);
            var requestedTable = NormalizeSecondaryTable(datasetType, request.Table);
            // An empty dataset type or id disables that filter, and both filters match
            // case-insensitively. The decoration steps below use ordinal ==, so an item gets
            // tables only when its DatasetType is stored in the exact constant form. Each step's
            // output feeds the next one, and the catalog step runs last on every item.
            var datasets = _source.GetRegistryItems(context)
                .Where(item => string.IsNullOrWhiteSpace(datasetType) || string.Equals(item.DatasetType, datasetType, StringComparison.OrdinalIgnoreCase))
                .Where(item => string.IsNullOrWhiteSpace(requestedDatasetId) || string.Equals(item.DatasetId, requestedDatasetId, StringComparison.OrdinalIgnoreCase))
                .Select(item => item.DatasetType == InspectionDataset ? WithInspectionTables(item, requestedTable) : item)
                .Select(item => item.DatasetType is LofDataset or CofDataset ? WithLofCofTables(item, requestedTable) : item)
                .Select(item => item.DatasetType == RiskDataset ? WithRiskTables(item, requestedTable) : item)
                .Select(item => item.DatasetType == RehabDataset ? WithRehabTables(item, requestedTable) : item)
                .Select(item => AssetSecondaryDatasetCatalog.IsDataset(item.DatasetType) ? AssetSecondaryDatasetCatalog.WithTables(item, requestedTable) : item)
                .ToList();

            // Four provenance sources are listed no matter which datasets survived the filters.
            return new AssetSecondaryRegistryResult
            {
                Ready = true,
                AssetDomain = context.AssetDomain,
                AssetType = context.AssetType,
                AssetTypeId = context.AssetTypeId,
                AssetTypeName = context.AssetTypeName,
                DatasetType = datasetType,
                SourceName = "AssetService secondary data sources",
                Datasets = datasets,
                Provenance = Provenance(IsManholeContext(context) ? "AssetService.GetManholeInspectionInfo" : "AssetService.GetPipeInspectionInfo", "Inspection catalog source")
                    .Concat(Provenance("AssetService.GetAssetAnalysisFiles", "LOF, COF, Risk, and Rehab catalog source"))
                    .Concat(Provenance("AssetService.GetRiskInfo", "Risk catalog source"))
                    .Concat(Provenance("AssetService.GetRehabInfo", "Rehab catalog source"))
                    .ToList()
            };
        }

        /// <summary>
        /// Describes the fields of one table in one dataset. The branches are tried in this order:
        /// inspection, LOF/COF, risk, rehab, catalog descriptor, and then an unsupported-type
        /// result.
        /// </summary>
        public AssetSecondaryMetadataResult GetSecondaryMetadata(AssetSecondaryMetadataRequest request)
        {
            if (request == null)
            {
                // With a null request the dataset type is reported as an empty string rather than
                // null, unlike the registry's not-ready result.
                return NotReadyMetadata(null, null, string.Empty, "AssetSecondaryMetadataRequest is required.");
            }

            // Here the dataset type is normalized before the context is resolved, so a not-ready
            // context still reports the normalized type.
            var datasetType = NormalizeDatasetType(request.DatasetType);
            var context = _source.ResolveContext(request.AssetDomain, request.AssetType);
            if (!context.Ready)
            {
                return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, context.Reason ?? "Asset secondary source is not ready.");
            }

            // The inspection checks run in this order: the table is known, the context supports
            // inspections at all, and the table is available for this context. Each check has its
            // own message.
            if (datasetType == InspectionDataset)
            {
                var table = ResolveInspectionTable(request.Table);
                if (!IsInspectionTable(table))
                {
                    // The raw request.Table is echoed, because the resolved value may be empty or
                    // altered.
                    return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, "Unsupported inspection table '" + request.Table + "'.");
                }

                if (!IsInspectionContext(context))
                {
                    return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, "Inspection rows are supported for Conduit and Junction assets.");
                }

                if (!IsInspectionTableSupported(context, table))
                {
                    // A known table can still be unavailable for a particular context, and
                    // ManholeUnsupportedTableReason supplies the message for that case.
                    return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, ManholeUnsupportedTableReason(table));
                }

                // Inspection fields depend on the dataset id as well as the table, so two datasets
                // can report different field lists for the same table.
                var fields = InspectionFieldsForTable(context, table, request.DatasetId);
                return ReadyMetadata(context, datasetType, table, InspectionSourceName(context, table), fields);
            }

            if (datasetType == LofDataset || datasetType == CofDataset)
            {
                var table = ResolveLofCofTable(request.Table);
                if (!IsLofCofTable(table))
                {
                    return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, $"Unsupported {datasetType} table '{request.Table}'.");
                }

                // classes maps to class fields and result maps to result fields. Any other table
                // that passed IsLofCofTable gets definition fields. Unlike the row path, metadata
                // does not require a datasetId for LOF/COF.
                var fields = table == ClassesTable ? ClassFields() : table == ResultTable ? LofCofResultFields() : LofCofDefinitionFields();
                return ReadyMetadata(context, datasetType, table, LofCofSourceName(datasetType, table), fields);
            }

            if (datasetType == RiskDataset)
            {
                var table = ResolveRiskTable(request.Table);
                if (!IsRiskTable(table))
                {
                    return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, "Unsupported risk table '" + request.Table + "'.");
                }

                // No risk info is loaded for metadata, so null is passed where the row path passes
                // the loaded risk object.
                var fields = RiskFieldsForTable(context, request.DatasetId, table, null);
                return ReadyMetadata(context, datasetType, table, RiskSourceName(table), fields);
            }

            if (datasetType == RehabDataset)
            {
                var table = ResolveRehabTable(request.Table);
                // diagram is admitted alongside IsRehabTable, and the same rule appears in the row
                // path.
                if (!IsRehabTable(table) && table != DiagramTable)
                {
                    return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, "Unsupported rehab table '" + request.Table + "'.");
                }

                var fields = RehabFieldsForTable(table);
                return ReadyMetadata(context, datasetType, table, RehabSourceName(table), fields);
            }

            // Datasets outside the built-in types are looked up by the context's asset domain
            // together with the dataset type.
            if (AssetSecondaryDatasetCatalog.TryGetDescriptor(context.AssetDomain, datasetType, out var descriptor))
            {
                var table = AssetSecondaryDatasetCatalog.ResolveTable(descriptor, request.Table);
                if (!AssetSecondaryDatasetCatalog.IsTable(descriptor, table))
                {
                    return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, $"Unsupported {datasetType} table '{request.Table}'.");
                }

                // A table can be listed in the descriptor and still not be query-ready. In that
                // case the catalog supplies the reason.
                if (!AssetSecondaryDatasetCatalog.IsTableQueryReady(descriptor, table))
                {
                    return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, AssetSecondaryDatasetCatalog.NotReadyReason(descriptor, table));
                }

                // Fields read from hydrated rows take precedence over the catalog's static field
                // list, and that path also supplies its own source name.
                if (AssetSecondaryRows.TryGetFields(descriptor, table, out var hydratedSourceName, out var hydratedFields))
                {
                    return ReadyMetadata(context, datasetType, table, hydratedSourceName, hydratedFields);
                }

                return ReadyMetadata(context, datasetType, table, descriptor.SourceName, AssetSecondaryDatasetCatalog.Fields(descriptor, table));
            }

            // The raw request.DatasetType is echoed, because the normalized value may be empty.
            return NotReadyMetadata(request.AssetDomain, request.AssetType, datasetType, "Unsupported secondary datasetType '" + request.DatasetType + "'.");
        }

        public AssetSecondaryRowsResult GetSecondaryRows(AssetSecondaryRowsRequest request)
        {
            // Both entry points use the same core logic and pass a different limit normalizer.
            return GetSecondaryRowsCore(request, NormalizeLimit);
        }

        public AssetSecondaryRowsResult GetQuerySecondaryRows(AssetSecondaryRowsRequest request)
        {
            return GetSecondaryRowsCore(request, NormalizeQueryLimit);
        }

        /// <summary>
        /// Returns a page of rows for one dataset table. Every failure becomes a not-ready result
        /// that carries the offset, limit, dataset id and, when known, the table. Each built-in
        /// branch loads or validates its dataset, builds rows through a branch helper, and hands
        /// them to RowsResult for paging.
        /// </summary>
        private AssetSecondaryRowsResult GetSecondaryRowsCore(
            AssetSecondaryRowsRequest? request,
            Func<int, int> normalizeLimit)
        {
            if (request == null)
            {
                // With no request there is no limit to normalize, so the reply reports offset 0
                // and limit 100.
                return NotReadyRows(null, null, string.Empty, null, 0, 100, "AssetSecondaryRowsRequest is required.", null, null);
            }

            var datasetType = NormalizeDatasetType(request.DatasetType);
            // A negative offset is clamped to zero, so -5 becomes 0.
            var offset = Math.Max(0, request.Offset);
            var limit = normalizeLimit(request.Limit);
            // Filters without an assetId are refused unless the caller opts in with
            // AllowSourceWideFilters. Null or empty filters pass. This check runs before the
            // source is touched.
            if (string.IsNullOrWhiteSpace(request.AssetId) &&
                request.Filters is { Count: > 0 } &&
                !request.AllowSourceWideFilters)
            {
                return NotReadyRows(
                    request.AssetDomain,
                    request.AssetType,
                    datasetType,
                    request.AssetId,
                    offset,
                    limit,
                    "Source-wide filtered secondary rows require assetId in this slice.",
                    request.DatasetId,
                    null);
            }

            var context = _source.ResolveContext(request.AssetDomain, request.AssetType);
            if (!context.Ready)
            {
                return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, context.Reason ?? "Asset secondary source is not ready.", request.DatasetId, null);
            }

            if (datasetType == InspectionDataset)
            {
                // When the table check fails, the raw request.Table is reported. After that point
                // the resolved table is reported.
                var table = ResolveInspectionTable(request.Table);
                if (!IsInspectionTable(table))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, "Unsupported inspection table '" + request.Table + "'.", request.DatasetId, request.Table);
                }

                if (!IsInspectionContext(context))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, "Inspection rows are supported for Conduit and Junction assets.", request.DatasetId, table);
                }
                if (!IsInspectionTableSupported(context, table))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, ManholeUnsupportedTableReason(table), request.DatasetId, table);
                }
                // Inspection adds a dataset existence check that the metadata path does not have.
                if (!InspectionDatasetExists(context, request.DatasetId))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId, table);
                }

                // The scan limit depends on the table as well as the offset and limit, and any
                // failure comes back through inspectionError instead of an exception.
                var inspectionRows = InspectionRowsForTable(
                    context,
                    request,
                    table,
                    InspectionScanLimitForRequest(request, table, offset, limit),
                    out var inspectionError);
                // The error is checked before the rows are used, so partial rows never reach a
                // result.
                if (inspectionError != null)
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, inspectionError, request.DatasetId, table);
                }
                return RowsResult(context, request, datasetType, table, InspectionSourceName(context, table), InspectionFieldsForTable(context, table, request.DatasetId), inspectionRows, offset, limit);
            }

            if (datasetType == LofDataset || datasetType == CofDataset)
            {
                var table = ResolveLofCofTable(request.Table);
                if (!IsLofCofTable(table))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, $"Unsupported {datasetType} table '{request.Table}'.", request.DatasetId, request.Table);
                }
                // LOF and COF have no default dataset, so a missing datasetId is rejected before
                // any load.
                if (string.IsNullOrWhiteSpace(request.DatasetId))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, datasetType.ToUpperInvariant() + " secondary reads require datasetId. LOF/COF have no active concept.", request.DatasetId, table);
                }

                // The boolean selects LOF when true and COF when false, and a null result means
                // the dataset could not be found.
                var lofCof = _source.GetLofCofInfo(context, datasetType == LofDataset, request.DatasetId);
                if (lofCof == null)
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId, table);
                }

                // LofCofRows narrows the rows by the asset id and reports failures through
                // lofCofError.
                var lofCofRows = LofCofRows(lofCof, table, request.AssetId, out var lofCofError);
                if (lofCofError != null)
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, lofCofError, request.DatasetId, table);
                }
                // The field choice here matches the metadata branch.
                var fields = table == ClassesTable ? ClassFields() : table == ResultTable ? LofCofResultFields() : LofCofDefinitionFields();
                return RowsResult(context, request, datasetType, table, LofCofSourceName(datasetType, table), fields, lofCofRows, offset, limit);
            }

            if (datasetType == RiskDataset)
            {
                var table = ResolveRiskTable(request.Table);
                if (!IsRiskTable(table))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, "Unsupported risk table '" + request.Table + "'.", request.DatasetId, request.Table);
                }
                // Both a failed existence check and a null load produce the same dataset-not-ready
                // reason.
                if (!_source.RiskDatasetExists(context, request.DatasetId))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId, table);
                }

                var risk = _source.GetRiskInfo(context, request.DatasetId);
                if (risk == null)
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId, table);
                }

                var fields = RiskFieldsForTable(context, request.DatasetId, table, risk);
                // Unfiltered result-table reads page the raw results before turning them into
                // rows, so only the rows on the page are converted. An empty assetId keeps every
                // result, and a non-empty one matches case-insensitively.
                if (table == ResultTable && (request.Filters == null || request.Filters.Count == 0))
                {
                    var filteredResults = (risk!.RiskResults ?? new List<RiskResult>())
                        .Where(result => string.IsNullOrWhiteSpace(request.AssetId) ||
                                         string.Equals(result.AssetId, request.AssetId, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                    // One extra row is taken so the result can tell whether more rows follow. For
                    // example, with 250 results, offset 200 and limit 100, Take(101) yields 50
                    // rows and the total of 250 is passed alongside them. An unlimited limit skips
                    // the offset and takes the rest.
                    var pagedResults = IsUnlimitedLimit(limit)
                        ? filteredResults.Skip(offset)
                        : filteredResults.Skip(offset).Take(limit + 1);
                    var prePagedRows = pagedResults.Select(ToRiskRow).ToList();
                    return PrePagedRowsResult(context, request, datasetType, table, RiskSourceName(table), fields, prePagedRows, offset, limit, filteredResults.Count);
                }

                // Other risk tables, and any filtered request, go through RiskRowsForTable, which
                // bounds its work with ScanLimitForRequest and then leaves paging to RowsResult.
                var rows = RiskRowsForTable(
                    context,
                    request.AssetId,
                    request.DatasetId,
                    table,
                    risk,
                    ScanLimitForRequest(request, offset, limit),
                    out var riskError);
                if (riskError != null)
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, riskError, request.DatasetId, table);
                }
                return RowsResult(context, request, datasetType, table, RiskSourceName(table), fields, rows, offset, limit);
            }

            if (datasetType == RehabDataset)
            {
                var table = ResolveRehabTable(request.Table);
                if (!IsRehabTable(table) && table != DiagramTable)
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, "Unsupported rehab table '" + request.Table + "'.", request.DatasetId, request.Table);
                }
                // Rehab uses the same existence check, load and scan-limit pattern as risk, but it
                // has no pre-paged shortcut.
                if (!_source.RehabDatasetExists(context, request.DatasetId))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId, table);
                }

                var rehab = _source.GetRehabInfo(context, request.DatasetId);
                if (rehab == null)
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId, table);
                }

                var rows = RehabRowsForTable(
                    context,
                    request.AssetId,
                    request.DatasetId,
                    table,
                    rehab,
                    ScanLimitForRequest(request, offset, limit),
                    out var rehabError);
                if (rehabError != null)
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, rehabError, request.DatasetId, table);
                }
                // Rehab fields depend only on the table, not on the context or dataset id.
                return RowsResult(context, request, datasetType, table, RehabSourceName(table), RehabFieldsForTable(table), rows, offset, limit);
            }

            // Catalog datasets are resolved by the context's asset domain, the same lookup the
            // metadata path uses.
            if (AssetSecondaryDatasetCatalog.TryGetDescriptor(context.AssetDomain, datasetType, out var descriptor))
            {
                var table = AssetSecondaryDatasetCatalog.ResolveTable(descriptor, request.Table);
                if (!AssetSecondaryDatasetCatalog.IsTable(descriptor, table))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, $"Unsupported {datasetType} table '{request.Table}'.", request.DatasetId, request.Table);
                }
                if (!AssetSecondaryDatasetCatalog.IsTableQueryReady(descriptor, table))
                {
                    return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, AssetSecondaryDatasetCatalog.NotReadyReason(descriptor, table), request.DatasetId, table);
                }

                // A true return means the read was handled. A null hydrated result is still
                // treated as not ready, and uses the reader's reason when one is given.
                if (AssetSecondaryRows.TryRead(request, context, descriptor, table, out var hydrated, out var reason))
                {
                    return hydrated == null
                        ? NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, reason ?? AssetSecondaryDatasetCatalog.NotReadyReason(descriptor, table), request.DatasetId, table)
                        : RowsResult(context, request, datasetType, table, hydrated.SourceName, hydrated.Fields, hydrated.Rows, offset, limit);
                }

                // A false return from TryRead also falls back to the catalog's not-ready reason.
                return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, AssetSecondaryDatasetCatalog.NotReadyReason(descriptor, table), request.DatasetId, table);
            }

            // No table is reported, because no branch resolved one.
            return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, "Unsupported secondary datasetType '" + request.DatasetType + "'.", request.DatasetId, null);
        }
    }
}
