/*
 * Builds bounded, grouped aggregates over the secondary datasets of an asset type (inspection,
 * LOF/COF, risk, rehab, or datasets described by AssetSecondaryDatasetCatalog), and turns
 * inspection data into dictionary rows. GetSecondaryAggregate works in stages: it normalizes the
 * request, resolves the source context and checks the table for the dataset type. It then checks
 * the requested group and metric fields and confirms the dataset exists, and it returns a
 * not-ready result at the first failure. Once those pass, it reads rows up to a scan limit,
 * filters them in memory, caps them at maxRows and groups them. Inspection reads go through
 * InspectionRowsForTable, which sends manhole contexts elsewhere and otherwise projects
 * inspections into rows for one of several tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.AssetModule.Service.Inspection;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule.Service
{
    public sealed partial class AssetSecondaryDataService : IAssetSecondaryDataService
    {
        /// <summary>
        /// The shown checks report every rejection as a Ready = false result with a reason string,
        /// not as an exception. The order of the checks decides which reason a caller sees when
        /// several things are wrong.
        /// </summary>
        public AssetSecondaryAggregateResult GetSecondaryAggregate(AssetSecondaryAggregateRequest request)
        {
            if (request is null)
            {
                // With no request nothing is normalized, so the result just reports scan mode
                // "bounded", maxRows 50000 and maxGroups 1000 alongside the error.
                return NotReadyAggregate(null, null, string.Empty, "bounded", 50000, 1000, "AssetSecondaryAggregateRequest is required.");
            }

            // A null or blank ScanMode becomes "bounded", and trimming lets a value like " Bounded
            // " pass the case-insensitive check below. Any other mode is rejected.
            var scanMode = string.IsNullOrWhiteSpace(request.ScanMode) ? "bounded" : request.ScanMode.Trim();
            var maxRows = NormalizeMaxRows(request.MaxRows);
            var maxGroups = NormalizeMaxGroups(request.MaxGroups);
            // The dataset branches below compare with ordinal ==, so they depend on this
            // normalized value. The raw request.DatasetType only shows up in the unsupported-type
            // message.
            var datasetType = NormalizeDatasetType(request.DatasetType);

            if (!string.Equals(scanMode, "bounded", StringComparison.OrdinalIgnoreCase))
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, "Secondary aggregate supports bounded scanMode only.");
            }

            // Every later read and existence check takes this context. A context that is not ready
            // stops the aggregate, and the source's own reason is used when it gives one.
            var context = _source.ResolveContext(request.AssetDomain, request.AssetType);
            if (!context.Ready)
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, context.Reason ?? "Asset secondary source is not ready.");
            }

            // These stay null when no dataset branch matches, and a null fields list is what later
            // signals an unsupported datasetType.
            List<AssetFieldMetadata>? fields = null;
            string? table = null;
            string? aggregateSourceName = null;

            if (datasetType == "inspection")
            {
                // Inspection requests pass three gates in order: the table name must be a known
                // inspection table, the context must allow inspections, and the table must be
                // supported for that context. The last gate produces the manhole-specific reason.
                table = ResolveInspectionTable(request.Table);
                if (!IsInspectionTable(table))
                {
                    return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, $"Unsupported inspection table '{request.Table}'.", request.DatasetId);
                }

                if (!IsInspectionContext(context))
                {
                    return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, "Inspection aggregate is supported for Conduit and Junction assets.", request.DatasetId);
                }

                if (!IsInspectionTableSupported(context, table))
                {
                    return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, ManholeUnsupportedTableReason(table), request.DatasetId);
                }

                fields = InspectionFieldsForTable(context, table, request.DatasetId);
            }
            else if (datasetType == LofDataset || datasetType == CofDataset)
            {
                table = ResolveLofCofTable(request.Table);
                if (!IsLofCofTable(table))
                {
                    return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, $"Unsupported {datasetType} table '{request.Table}'.", request.DatasetId);
                }

                // The table picks the field schema: ClassesTable gives class fields, ResultTable
                // gives result fields, and any other valid LOF/COF table gives definition fields.
                fields = table == ClassesTable ? ClassFields() : table == ResultTable ? LofCofResultFields() : LofCofDefinitionFields();
            }
            else if (datasetType == RiskDataset)
            {
                table = ResolveRiskTable(request.Table);
                if (!IsRiskTable(table))
                {
                    return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, $"Unsupported risk table '{request.Table}'.", request.DatasetId);
                }

                fields = RiskFieldsForTable(context, request.DatasetId, table, null);
            }
            else if (datasetType == RehabDataset)
            {
                table = ResolveRehabTable(request.Table);
                if (!IsRehabTable(table))
                {
                    return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, $"Unsupported rehab table '{request.Table}'.", request.DatasetId);
                }

                // The path table is a valid rehab table but is rejected here for aggregates only.
                if (table == PathTable)
                {
                    return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, $"Rehab path aggregate requires asset-specific path explanation and is not aggregate-ready.", request.DatasetId);
                }

                fields = RehabFieldsForTable(table);
            }
            else if (AssetSecondaryDatasetCatalog.TryGetDescriptor(context.AssetDomain, datasetType, out var descriptor))
            {
                table = AssetSecondaryDatasetCatalog.ResolveTable(descriptor, request.Table);
                if (!AssetSecondaryDatasetCatalog.IsTable(descriptor, table))
                {
                    return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, $"Unsupported {datasetType} table '{request.Table}'.", request.DatasetId);
                }

                if (!AssetSecondaryDatasetCatalog.IsTableQueryReady(descriptor, table))
                {
                    return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, AssetSecondaryDatasetCatalog.NotReadyReason(descriptor, table), request.DatasetId);
                }

                // When AssetSecondaryRows has a reader for this table, its field list wins.
                // Otherwise the catalog's declared fields are used.
                fields = AssetSecondaryRows.TryGetFields(descriptor, table, out var _, out var supportedFields)
                    ? supportedFields
                    : AssetSecondaryDatasetCatalog.Fields(descriptor, table);
            }

            if (fields is null)
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, $"Unsupported secondary datasetType '{request.DatasetType}'.");
            }

            // Field names are matched case-insensitively, so grouping on "assetid" matches a field
            // named "AssetID". Group-by is checked first, and only the first failing validation's
            // message is returned.
            var supportedFieldNames = fields.Select(field => field.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (!ValidateRequestedFields(request.GroupBy, supportedFieldNames, out var fieldValidationError) ||
                !ValidateRequestedMetricFields(request.Metrics, supportedFieldNames, out fieldValidationError))
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, fieldValidationError!);
            }

            // The existence checks run after field validation, so a request with both a bad field
            // and a missing dataset reports the field error.
            if (datasetType == "inspection" && !InspectionDatasetExists(context, request.DatasetId))
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId);
            }

            // LOF and COF require an explicit datasetId. Risk and rehab may leave it blank and
            // have one resolved for the result.
            if ((datasetType == LofDataset || datasetType == CofDataset) && string.IsNullOrWhiteSpace(request.DatasetId))
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, datasetType.ToUpperInvariant() + " secondary reads require datasetId. LOF/COF have no active concept.", request.DatasetId);
            }

            // The LOF/COF info is fetched again when the rows are read below, so this call only
            // decides readiness.
            if ((datasetType == LofDataset || datasetType == CofDataset) && _source.GetLofCofInfo(context, datasetType == LofDataset, request.DatasetId) is null)
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId);
            }

            if (datasetType == RiskDataset && !_source.RiskDatasetExists(context, request.DatasetId))
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId);
            }

            if (datasetType == RehabDataset && !_source.RehabDatasetExists(context, request.DatasetId))
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, DatasetNotReadyReason(datasetType, request.DatasetId), request.DatasetId);
            }

            string? sourceError = null;
            // Every read below starts at offset 0 and is bounded by this limit, so the aggregate
            // only sees the first scan window of the source.
            var scanLimit = ScanLimitForPage(0, maxRows);
            List<IReadOnlyDictionary<string, object>> rows;

            if (datasetType == "inspection")
            {
                // The rows request asks for raw rows from offset 0 with the scan limit and the
                // resolved table.
                rows = InspectionRowsForTable(
                    context,
                    new AssetSecondaryRowsRequest(request.AssetDomain, request.AssetType, request.DatasetType, null, request.DatasetId, false, false, request.Filters, null, 0, scanLimit, false, null, "raw", table),
                    table!,
                    scanLimit,
                    out sourceError);
            }
            else if (datasetType == LofDataset || datasetType == CofDataset)
            {
                var info = _source.GetLofCofInfo(context, datasetType == LofDataset, request.DatasetId);
                rows = info is null ? new List<IReadOnlyDictionary<string, object>>() : LofCofRows(info, table!, null, out sourceError);
            }
            else if (datasetType == RiskDataset)
            {
                var info = _source.GetRiskInfo(context, request.DatasetId);
                rows = info is null ? new List<IReadOnlyDictionary<string, object>>() : RiskRowsForTable(context, null, request.DatasetId, table!, info, scanLimit, out sourceError);
            }
            else if (datasetType == RehabDataset)
            {
                var info = _source.GetRehabInfo(context, request.DatasetId);
                rows = info is null ? new List<IReadOnlyDictionary<string, object>>() : RehabRowsForTable(context, null, request.DatasetId, table!, info, scanLimit, out sourceError);
            }
            else if (AssetSecondaryDatasetCatalog.TryGetDescriptor(context.AssetDomain, datasetType, out var descriptor))
            {
                var rowsRequest = new AssetSecondaryRowsRequest(request.AssetDomain, request.AssetType, request.DatasetType, null, request.DatasetId, false, false, request.Filters, null, 0, scanLimit, false, null, "raw", table);
                // If the reader fails outright, the catalog's not-ready reason replaces any error
                // it returned. If it succeeds with no result, its own error is kept when it set
                // one. Only a successful read supplies the source name used in the result.
                if (!AssetSecondaryRows.TryRead(rowsRequest, context, descriptor, table!, out var read, out sourceError))
                {
                    sourceError = AssetSecondaryDatasetCatalog.NotReadyReason(descriptor, table);
                    rows = new List<IReadOnlyDictionary<string, object>>();
                }
                else if (read is null)
                {
                    sourceError ??= AssetSecondaryDatasetCatalog.NotReadyReason(descriptor, table);
                    rows = new List<IReadOnlyDictionary<string, object>>();
                }
                else
                {
                    aggregateSourceName = read.SourceName;
                    rows = read.Rows;
                }
            }
            else
            {
                rows = new List<IReadOnlyDictionary<string, object>>();
            }

            // Any source error aborts the whole aggregate, so no partial groups are returned from
            // a failed read.
            if (sourceError is not null)
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, sourceError, request.DatasetId);
            }

            // Filters are checked against the same supported field set as group-by and metrics,
            // and an invalid filter yields a not-ready result.
            var filtered = ApplyInMemoryFilters(rows, supportedFieldNames, request.Filters, out var filterError);
            if (filterError is not null)
            {
                return NotReadyAggregate(request.AssetDomain, request.AssetType, datasetType, scanMode, maxRows, maxGroups, filterError);
            }

            // Taking one row beyond maxRows shows whether more rows exist without counting them
            // all. With maxRows 100 and 150 filtered rows, 101 are taken, truncated becomes true,
            // and 100 are kept for grouping.
            var grouped = IsUnlimitedLimit(maxRows) ? filtered.ToList() : filtered.Take(maxRows + 1).ToList();
            var truncated = !IsUnlimitedLimit(maxRows) && grouped.Count > maxRows;
            if (truncated)
            {
                grouped = grouped.Take(maxRows).ToList();
            }

            // BuildGroups applies maxGroups itself and reports its own truncation. The result's
            // Partial flag combines that with row truncation.
            var groups = BuildGroups(grouped, request.GroupBy, request.Metrics, maxGroups, out var groupsTruncated);
            // For risk and rehab with a blank DatasetId, the result reports the id the source
            // resolves. Other types echo the request value, even when it is blank. Provenance
            // below still receives the request's DatasetId.
            var resolvedDatasetId = (datasetType == RiskDataset || datasetType == RehabDataset) && string.IsNullOrWhiteSpace(request.DatasetId)
                ? _source.GetResolvedDatasetId(context, datasetType, null)
                : request.DatasetId;
            // Inspection, risk and rehab names come from their own helpers. Catalog datasets use
            // the name from their successful read, and anything else uses the LOF/COF name.
            var sourceName = datasetType == "inspection"
                ? InspectionSourceName(context, table)
                : datasetType == RiskDataset
                    ? RiskSourceName(table)
                    : datasetType == RehabDataset
                        ? RehabSourceName(table)
                        : aggregateSourceName ?? LofCofSourceName(datasetType, table);

            // RowsScanned counts the rows handed to grouping after the maxRows cap, not the rows
            // the source read before filtering.
            return new AssetSecondaryAggregateResult
            {
                Ready = true,
                AssetDomain = context.AssetDomain,
                AssetType = context.AssetType,
                AssetTypeId = context.AssetTypeId,
                AssetTypeName = context.AssetTypeName,
                DatasetType = datasetType,
                DatasetId = resolvedDatasetId,
                Table = table!,
                SourceName = sourceName,
                ScanMode = scanMode,
                MaxRows = maxRows,
                MaxGroups = maxGroups,
                RowsScanned = grouped.Count,
                Truncated = truncated,
                Partial = truncated || groupsTruncated,
                Groups = groups,
                Provenance = BuildAggregateProvenance(datasetType, table!, request.DatasetId, sourceName)
            };
        }

        /// <summary>
        /// Without an assetId this lists dataset inspections up to maxSourceRows. With one it makes
        /// a single lookup, drops a null result and ignores maxSourceRows. The activeOnly filter
        /// runs after fetching, so fewer rows than the limit may come back.
        /// </summary>
        private List<IReadOnlyDictionary<string, object>> InspectionRows(string? assetId, string? datasetId, bool activeOnly, int maxSourceRows)
        {
            IEnumerable<CyneTra.Core.Survey.Inspection> inspections = string.IsNullOrWhiteSpace(assetId)
                ? _source.GetInspections(datasetId, maxSourceRows)
                : new[] { _source.GetInspectionByAssetId(assetId!, datasetId) }.Where(item => item is not null)!;

            if (activeOnly)
            {
                inspections = inspections.Where(item => item.Active);
            }

            return inspections.Select(ToInspectionRow).ToList();
        }

        /// <summary>
        /// On success error is null. On failure an empty row list comes back with error set through
        /// NotReadyRowList. Manhole contexts are handled by a separate reader with the same
        /// contract.
        /// </summary>
        private List<IReadOnlyDictionary<string, object>> InspectionRowsForTable(AssetSecondarySourceContext context, AssetSecondaryRowsRequest request, string table, int maxSourceRows, out string? error)
        {
            if (IsManholeContext(context))
            {
                return ManholeInspectionRowsForTable(request, table, maxSourceRows, out error);
            }

            error = null;
            // activeOnly is rejected for every table except inspection, because only inspection
            // rows are filtered on Active below.
            if (!string.Equals(table, "inspection", StringComparison.OrdinalIgnoreCase) && request.ActiveOnly)
            {
                return NotReadyRowList("activeOnly is only supported for inspection table rows.", out error);
            }

            // When a request narrows by inspection, condition or asset, the filtering happens
            // after the fetch, so at least 1000 source rows are fetched to widen the search. A
            // limit of 50 with an InspectionId set fetches up to 1000, and the table branches
            // below still cap their output at maxSourceRows.
            var sourceRowLimit = request.InspectionId.HasValue || request.ConditionId.HasValue || !string.IsNullOrWhiteSpace(request.AssetId)
                ? Math.Max(maxSourceRows, 1000)
                : maxSourceRows;
            var inspections = ResolveInspectionSources(request, sourceRowLimit).ToList();

            if (table == "inspection")
            {
                if (request.ActiveOnly)
                {
                    inspections = inspections.Where(item => item.Active).ToList();
                }

                return inspections.Select(ToInspectionRow).ToList();
            }

            if (table == ConditionTable)
            {
                // Conditions are flattened from every fetched inspection, and a null Conditions
                // list counts as empty. Math.Max turns a negative limit into zero rows rather than
                // an error.
                IEnumerable<Condition> conditions = inspections.SelectMany(item => item.Conditions ?? new List<Condition>());
                if (request.InspectionId.HasValue)
                {
                    conditions = conditions.Where(item => item.InspectionID == request.InspectionId.Value);
                }
                if (request.ConditionId.HasValue)
                {
                    conditions = conditions.Where(item => item.ConditionID == request.ConditionId.Value);
                }

                return conditions.Take(Math.Max(0, maxSourceRows)).Select(ToConditionRow).ToList();
            }

            // Defects take only the InspectionId filter before projection; a requested ConditionId
            // is not applied to this table.
            if (table == DefectTable)
            {
                if (request.InspectionId.HasValue)
                {
                    inspections = inspections.Where(item => item.InspectionID == request.InspectionId.Value).ToList();
                }

                return PipeInspectionDefectProjection.Project(inspections)
                    .Take(Math.Max(0, maxSourceRows))
                    .Select(ToPropertyRow)
                    .ToList();
            }

            if (table == DraftRehabTable)
            {
                // Draft rehab results come from the dataset directly, not from the fetched
                // inspections. They are then narrowed by asset, matched case-insensitively, and by
                // inspection.
                var draftResults = _source.GetDraftRehabResults(request.DatasetId, maxSourceRows);
                if (!string.IsNullOrWhiteSpace(request.AssetId))
                {
                    draftResults = draftResults.Where(item => string.Equals(item.AssetID, request.AssetId, StringComparison.OrdinalIgnoreCase)).ToArray();
                }
                if (request.InspectionId.HasValue)
                {
                    draftResults = draftResults.Where(item => item.InspectionID == request.InspectionId.Value).ToArray();
                }

                return draftResults.Take(Math.Max(0, maxSourceRows)).Select(ToPropertyRow).ToList();
            }

            if (table == ConditionMediaTable)
            {
                // A blank mediaType means no media filter. Any other value must be one
                // IsSupportedConditionMediaType accepts.
                if (!string.IsNullOrWhiteSpace(request.MediaType) && !IsSupportedConditionMediaType(request.MediaType))
                {
                    return NotReadyRowList("conditionMedia supports mediaType image or video.", out error);
                }

                IEnumerable<Condition> conditions = inspections.SelectMany(item => item.Conditions ?? new List<Condition>());
                if (request.InspectionId.HasValue)
                {
                    conditions = conditions.Where(item => item.InspectionID == request.InspectionId.Value);
                }
                if (request.ConditionId.HasValue)
                {
                    conditions = conditions.Where(item => item.ConditionID == request.ConditionId.Value);
                }

                var rows = conditions
                    .SelectMany(condition => ToConditionMediaRows(condition, request.MediaType))
                    .Take(Math.Max(0, maxSourceRows))
                    .ToList();
                // An empty conditionMedia result counts as an error, not an empty table. The
                // message names the conditionId when one was requested.
                if (rows.Count == 0 && request.ConditionId.HasValue)
                {
                    return NotReadyRowList($"No conditionMedia rows are available for conditionId '{request.ConditionId.Value}'.", out error);
                }

                return rows.Count == 0
                    ? NotReadyRowList("No source-backed conditionMedia rows are available for this inspection dataset.", out error)
                    : rows;
            }

            if (table == InspectionMediaTable)
            {
                // inspectionMedia accepts only a blank mediaType or "video", in any letter case.
                if (!string.IsNullOrWhiteSpace(request.MediaType) && !string.Equals(request.MediaType, "video", StringComparison.OrdinalIgnoreCase))
                {
                    return NotReadyRowList("inspectionMedia supports mediaType video.", out error);
                }

                if (request.InspectionId.HasValue)
                {
                    inspections = inspections.Where(item => item.InspectionID == request.InspectionId.Value).ToList();
                }

                var rows = inspections.SelectMany(ToInspectionMediaRows)
                    .Take(Math.Max(0, maxSourceRows))
                    .ToList();
                // As with conditionMedia, having no rows is an error, and the message names the
                // inspectionId when one was given.
                if (rows.Count == 0 && request.InspectionId.HasValue)
                {
                    return NotReadyRowList($"No inspectionMedia rows are available for inspectionId '{request.InspectionId.Value}'.", out error);
                }

                return rows.Count == 0
                    ? NotReadyRowList("No source-backed inspectionMedia rows are available for this inspection dataset.", out error)
                    : rows;
            }

            // Any table name not matched above ends here as an error with no rows.
            return NotReadyRowList($"Unsupported inspection table '{table}'.", out error);
        }
    }
}
