/*
 * Builds the row lists behind an asset's secondary-data tables: manhole inspections, their
 * conditions, draft rehab results, risk, LOF/COF and rehab data. Each table method reads from
 * _source or from an info object it is given, picks a branch by table name, and filters by asset,
 * inspection or condition id when the request supplies one. It caps the output at maxSourceRows
 * and maps each item to a string-keyed dictionary through a To…Row converter. Unsupported tables
 * and missing persisted data come back as an empty list plus an out error from NotReadyRowList, so
 * callers must check error to tell a failure from an empty result. The last two methods pass the
 * finished rows to RowsResultCore.
 */
using CyneTra.AssetModule.Service;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.Service
{
    public sealed partial class AssetSecondaryDataService : IAssetSecondaryDataService
    {
        /// <summary>
        /// Returns manhole rows for the "inspection", condition or draft rehab table, or an empty
        /// list with an error for any other table name.
        /// </summary>
        private List<IReadOnlyDictionary<string, object>> ManholeInspectionRowsForTable(
            AssetSecondaryRowsRequest request,
            string table,
            int maxSourceRows,
            out string error)
        {
            // Stays null on success; every rejecting branch overwrites it through NotReadyRowList.
            error = null;
            // activeOnly is rejected for the other tables before any source read happens.
            if (request.ActiveOnly && table != "inspection")
            {
                return NotReadyRowList("activeOnly is only supported for inspection table rows.", out error);
            }

            // When a filter will narrow the set after fetching, at least 1000 inspections are read
            // so that matches lying past maxSourceRows are still found. For example, maxSourceRows
            // 50 with an AssetId reads 1000, filters, then keeps 50. A maxSourceRows above 1000 is
            // kept as is, and with no filter the limit is unchanged.
            var sourceLimit = request.InspectionId.HasValue || request.ConditionId.HasValue || !string.IsNullOrWhiteSpace(request.AssetId)
                ? Math.Max(maxSourceRows, 1000)
                : maxSourceRows;
            var inspections = _source.GetManholeInspections(request.DatasetId, sourceLimit);
            if (!string.IsNullOrWhiteSpace(request.AssetId))
            {
                // Asset ids match case-insensitively; ToArray fixes the filtered set before the
                // next filter is applied.
                inspections = inspections.Where(item => string.Equals(item.AssetId, request.AssetId, StringComparison.OrdinalIgnoreCase)).ToArray();
            }
            if (request.InspectionId.HasValue)
            {
                inspections = inspections.Where(item => item.InspectionID == request.InspectionId.Value).ToArray();
            }

            if (table == "inspection")
            {
                if (request.ActiveOnly)
                {
                    inspections = inspections.Where(item => item.Active).ToArray();
                }

                // Math.Max clamps a negative limit to zero, which yields an empty list.
                return inspections.Take(Math.Max(0, maxSourceRows)).Select(ToPropertyRow).ToList();
            }

            if (table == ConditionTable)
            {
                // Conditions are flattened from the already filtered inspections, so the asset and
                // inspection filters carry over, and a null Conditions list counts as empty. The
                // row limit below counts conditions, not inspections.
                var conditions = inspections.SelectMany(item => item.Conditions ?? new List<ManholeCondition>());
                if (request.ConditionId.HasValue)
                {
                    conditions = conditions.Where(item => item.ConditionID == request.ConditionId.Value);
                }

                return conditions.Take(Math.Max(0, maxSourceRows)).Select(ToPropertyRow).ToList();
            }

            if (table == DraftRehabTable)
            {
                // Unlike inspections, draft rehab results are read with maxSourceRows alone, so
                // the asset and inspection filters only search that many rows.
                var draftRehabs = _source.GetManholeDraftRehabResults(request.DatasetId, maxSourceRows);
                if (!string.IsNullOrWhiteSpace(request.AssetId))
                {
                    draftRehabs = draftRehabs.Where(item => string.Equals(item.AssetID, request.AssetId, StringComparison.OrdinalIgnoreCase)).ToArray();
                }
                if (request.InspectionId.HasValue)
                {
                    draftRehabs = draftRehabs.Where(item => item.InspectionID == request.InspectionId.Value).ToArray();
                }

                return draftRehabs.Take(Math.Max(0, maxSourceRows)).Select(ToPropertyRow).ToList();
            }

            return NotReadyRowList(ManholeUnsupportedTableReason(table), out error);
        }

        /// <summary>
        /// Applies at most one filter, in the order asset id, inspection id, condition id. Only the
        /// asset id uses a dedicated source query; the other two filter in memory among the first
        /// maxSourceRows inspections returned.
        /// </summary>
        private IEnumerable<CyneTra.Core.Survey.Inspection> ResolveInspectionSources(AssetSecondaryRowsRequest request, int maxSourceRows)
        {
            if (!string.IsNullOrWhiteSpace(request.AssetId))
            {
                return _source.GetInspectionsByAssetId(request.AssetId, request.DatasetId, maxSourceRows);
            }

            if (request.InspectionId.HasValue)
            {
                return _source
                    .GetInspections(request.DatasetId, maxSourceRows)
                    .Where(item => item.InspectionID == request.InspectionId.Value);
            }

            if (request.ConditionId.HasValue)
            {
                return _source
                    .GetInspections(request.DatasetId, maxSourceRows)
                    .Where(item => item.Conditions?.Any(condition => condition.ConditionID == request.ConditionId.Value) == true);
            }

            return _source.GetInspections(request.DatasetId, maxSourceRows);
        }

        /// <summary>
        /// Sets error and returns a fresh empty list in one expression, so switch arms and early
        /// returns can report a reason without a separate statement.
        /// </summary>
        private static List<IReadOnlyDictionary<string, object>> NotReadyRowList(string reason, out string error)
        {
            error = reason;
            return new List<IReadOnlyDictionary<string, object>>();
        }

        /// <summary>
        /// With an assetId, returns at most one row (the first case-insensitive match) and ignores
        /// maxSourceRows. Without one, returns up to maxSourceRows results.
        /// </summary>
        private static List<IReadOnlyDictionary<string, object>> RiskRows(string assetId, RiskInfo riskInfo, int maxSourceRows)
        {
            if (!string.IsNullOrWhiteSpace(assetId))
            {
                var result = riskInfo.RiskResults?.FirstOrDefault(item => string.Equals(item.AssetId, assetId, StringComparison.OrdinalIgnoreCase));
                // Casting to object makes this a reference null test that bypasses any == operator
                // declared on RiskResult.
                return (object)result != null
                    ? new List<IReadOnlyDictionary<string, object>> { ToRiskRow(result) }
                    : new List<IReadOnlyDictionary<string, object>>();
            }

            return (riskInfo.RiskResults ?? new List<RiskResult>())
                .Take(Math.Max(0, maxSourceRows))
                .Select(ToRiskRow)
                .ToList();
        }

        /// <summary>
        /// Picks the risk table by name. Definition always yields one row, and matrix and component
        /// rows are capped by maxSourceRows. Only the build-up branch and the fallback branch can
        /// set error.
        /// </summary>
        private List<IReadOnlyDictionary<string, object>> RiskRowsForTable(
            AssetSecondarySourceContext context,
            string assetId,
            string datasetId,
            string table,
            RiskInfo riskInfo,
            int maxSourceRows,
            out string error)
        {
            error = null;
            return table switch
            {
                ResultTable => RiskRows(assetId, riskInfo, maxSourceRows),
                AssetBuildUpTable => RiskAssetBuildUpRows(context, assetId, datasetId, riskInfo, maxSourceRows, out error),
                DefinitionTable => new List<IReadOnlyDictionary<string, object>> { ToRiskDefinitionRow(riskInfo, ResolveRiskSelection(datasetId)) },
                MatrixTable => (riskInfo.RiskMatrices ?? new List<RiskMatrix>()).Take(Math.Max(0, maxSourceRows)).Select(ToRiskMatrixRow).ToList(),
                ComponentsTable => RiskComponentRows(context, riskInfo, maxSourceRows),
                _ => NotReadyRowList($"Unsupported risk table '{table}'.", out error)
            };
        }

        /// <summary>
        /// A missing assetId is reported as an error, while an asset with no risk result gives an
        /// empty list with a null error.
        /// </summary>
        private List<IReadOnlyDictionary<string, object>> RiskAssetBuildUpRows(
            AssetSecondarySourceContext context,
            string assetId,
            string datasetId,
            RiskInfo riskInfo,
            int maxSourceRows,
            out string error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(assetId))
            {
                return NotReadyRowList("risk table=assetBuildUp requires assetId.", out error);
            }

            var result = riskInfo.RiskResults?.FirstOrDefault(item => string.Equals(item.AssetId, assetId, StringComparison.OrdinalIgnoreCase));
            if ((object)result == null)
            {
                return new List<IReadOnlyDictionary<string, object>>();
            }

            var row = ToRiskAssetBuildUpRow(result, riskInfo, ResolveRiskSelection(datasetId));
            // The single row still goes through Take, so a maxSourceRows of zero or less returns
            // an empty list.
            return new List<IReadOnlyDictionary<string, object>> { row }
                .Take(Math.Max(0, maxSourceRows))
                .ToList();
        }

        /// <summary>
        /// No branch here applies a row limit, and every table except result always succeeds.
        /// </summary>
        private List<IReadOnlyDictionary<string, object>> LofCofRows(
            COFItemInfo item,
            string table,
            string assetId,
            out string error)
        {
            error = null;
            if (table == DefinitionTable)
            {
                return new List<IReadOnlyDictionary<string, object>> { ToLofCofDefinitionRow(item) };
            }

            if (table == ClassesTable)
            {
                return (item.Classes ?? new List<ClassInfo>())
                    .Select((classInfo, index) => ToClassRow(classInfo, item.Name, index + 1))
                    .ToList();
            }

            if (table == ResultTable)
            {
                var results = item.Results ?? new List<COFResult>();
                // An error is raised only when no results are stored at all. If results exist but
                // none match the asset, the list is empty and error stays null.
                if (results.Count == 0)
                {
                    return NotReadyRowList(
                        "LOF/COF result rows are not available from persisted source data. This read lane does not calculate LOF/COF results or touch the active UI layer.",
                        out error);
                }

                if (!string.IsNullOrWhiteSpace(assetId))
                {
                    // This asset comparison is ordinal and case-sensitive, unlike the other asset
                    // filters in this class.
                    results = results.Where(result => result.AssetId == assetId).ToList();
                }

                return results.Select(ToLofCofResultRow).ToList();
            }

            return NotReadyRowList($"Unsupported LOF/COF table '{table}'.", out error);
        }

        /// <summary>
        /// Picks the rehab table by name. Definition and diagram each yield exactly one row, nodes
        /// and connectors are capped by maxSourceRows, and the result, trace and path branches can
        /// set error.
        /// </summary>
        private List<IReadOnlyDictionary<string, object>> RehabRowsForTable(
            AssetSecondarySourceContext context,
            string assetId,
            string datasetId,
            string table,
            RehabInfo rehabInfo,
            int maxSourceRows,
            out string error)
        {
            error = null;
            return table switch
            {
                DefinitionTable => new List<IReadOnlyDictionary<string, object>> { ToRehabDefinitionRow(rehabInfo, ResolveRehabSelection(datasetId)) },
                NodesTable => (rehabInfo.RehabProcesses ?? new List<ProcessInfo>()).Take(Math.Max(0, maxSourceRows)).Select(ToRehabNodeRow).ToList(),
                ConnectorsTable => (rehabInfo.ConnectorInfos ?? new List<ConnectorInfo>()).Take(Math.Max(0, maxSourceRows)).Select(ToRehabConnectorRow).ToList(),
                DiagramTable => new List<IReadOnlyDictionary<string, object>> { ToRehabDiagramRow(rehabInfo, ResolveRehabSelection(datasetId)) },
                ResultTable => RehabResultRows(rehabInfo, assetId, maxSourceRows, out error),
                TraceTable => RehabTraceRows(context, datasetId, assetId, maxSourceRows, out error),
                PathTable => RehabPathRows(context, rehabInfo, datasetId, assetId, maxSourceRows, out error),
                _ => NotReadyRowList($"Unsupported rehab table '{table}'.", out error)
            };
        }

        /// <summary>
        /// Follows the same rule as LOF/COF results: no stored plans gives an error, while an asset
        /// filter with no match gives an empty list with no error.
        /// </summary>
        private static List<IReadOnlyDictionary<string, object>> RehabResultRows(
            RehabInfo rehabInfo,
            string assetId,
            int maxSourceRows,
            out string error)
        {
            error = null;
            var plans = rehabInfo.RehabPlans ?? new List<RehabPlan>();
            if (plans.Count == 0)
            {
                return NotReadyRowList(
                    "Rehab result rows require persisted RehabPlan data in the Rehab JSON. This read lane does not run R&R.",
                    out error);
            }

            if (!string.IsNullOrWhiteSpace(assetId))
            {
                plans = plans.Where(plan => string.Equals(plan.AssetId, assetId, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            return plans.Take(Math.Max(0, maxSourceRows)).Select(ToRehabResultRow).ToList();
        }

        private List<IReadOnlyDictionary<string, object>> RehabTraceRows(
            AssetSecondarySourceContext context,
            string datasetId,
            string assetId,
            int maxSourceRows,
            out string error)
        {
            error = null;
            // Traces are read for the whole dataset first and narrowed to the asset in memory
            // afterwards.
            IReadOnlyList<RehabDecisionTrace> traces = _source.GetRehabDecisionTraces(context, datasetId);
            if (traces.Count == 0)
            {
                return NotReadyRowList(
                    "Rehab trace rows require persisted RehabDecisionTrace JSON. This read lane does not run R&R.",
                    out error);
            }

            if (!string.IsNullOrWhiteSpace(assetId))
            {
                traces = traces.Where(trace => string.Equals(trace.AssetId, assetId, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            return traces.Take(Math.Max(0, maxSourceRows)).Select(ToRehabTraceRow).ToList();
        }

        /// <summary>
        /// Pairs each step of the asset's stored decision path with that step's trace. It needs an
        /// assetId, a plan for that asset (the first case-insensitive match) and a nonempty
        /// resolved path, and returns an error if any of these is missing.
        /// </summary>
        private List<IReadOnlyDictionary<string, object>> RehabPathRows(
            AssetSecondarySourceContext context,
            RehabInfo rehabInfo,
            string datasetId,
            string assetId,
            int maxSourceRows,
            out string error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(assetId))
            {
                return NotReadyRowList("rehab table=path requires assetId.", out error);
            }

            var plan = (rehabInfo.RehabPlans ?? new List<RehabPlan>())
                .FirstOrDefault(item => string.Equals(item.AssetId, assetId, StringComparison.OrdinalIgnoreCase));
            if ((object)plan == null)
            {
                return NotReadyRowList(
                    "Rehab path rows require a persisted RehabPlan for the requested asset. This read lane does not run R&R.",
                    out error);
            }

            // The plan's DecisionPath is resolved through rehabInfo into process nodes; a null
            // result is treated as an empty path and so reported as missing.
            var path = rehabInfo.GetDecisionPath(plan.DecisionPath) ?? new List<ProcessInfo>();
            if (path.Count == 0)
            {
                return NotReadyRowList(
                    "Rehab path rows require persisted RehabPlan.DecisionPath data. This read lane does not run R&R.",
                    out error);
            }

            // Keeps only this asset's traces that have a nonblank NodeId and keys them
            // case-insensitively. GroupBy comes first because ToDictionary throws on duplicate
            // keys; the first trace for each node wins.
            var tracesByNodeId = _source.GetRehabDecisionTraces(context, datasetId)
                .Where(trace => string.Equals(trace.AssetId, assetId, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(trace.NodeId))
                .GroupBy(trace => trace.NodeId, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

            // Rows are numbered from 1 in path order. A node with no matching trace, including one
            // whose ID is null, gets a null trace, because only nonblank NodeIds were made keys.
            return path
                .Take(Math.Max(0, maxSourceRows))
                .Select((node, index) => ToRehabPathRow(
                    assetId,
                    plan,
                    node,
                    index + 1,
                    tracesByNodeId.TryGetValue(node.ID ?? string.Empty, out var trace) ? trace : null))
                .ToList();
        }

        /// <summary>
        /// Differs from PrePagedRowsResult only in passing false and a null total to
        /// RowsResultCore.
        /// </summary>
        private AssetSecondaryRowsResult RowsResult(
            AssetSecondarySourceContext context,
            AssetSecondaryRowsRequest request,
            string datasetType,
            string table,
            string sourceName,
            List<AssetFieldMetadata> fields,
            List<IReadOnlyDictionary<string, object>> rows,
            int offset,
            int limit)
        {
            return RowsResultCore(context, request, datasetType, table, sourceName, fields, rows, offset, limit, false, null);
        }

        /// <summary>
        /// Passes true together with totalAvailable to RowsResultCore, for rows that the caller has
        /// already cut to one page and whose full count it knows.
        /// </summary>
        private AssetSecondaryRowsResult PrePagedRowsResult(
            AssetSecondarySourceContext context,
            AssetSecondaryRowsRequest request,
            string datasetType,
            string table,
            string sourceName,
            List<AssetFieldMetadata> fields,
            List<IReadOnlyDictionary<string, object>> rows,
            int offset,
            int limit,
            int totalAvailable)
        {
            return RowsResultCore(context, request, datasetType, table, sourceName, fields, rows, offset, limit, true, totalAvailable);
        }
    }
}
