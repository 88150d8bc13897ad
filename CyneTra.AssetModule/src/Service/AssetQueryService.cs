/*
 * Answers filtered, sorted and paged asset queries over one domain and type by joining primary
 * attribute rows with optional digital-twin rows, secondary dataset rows and computed numeric
 * fields. Query and ResolveSelection both call ResolveMatches, which validates the request, reads
 * primary rows with eligible criteria pushed down, and preloads source-wide digital-twin and
 * secondary rows when criteria, sort or computed fields need them. It then evaluates the boolean
 * expression in memory and sorts. Each primary row becomes a CandidateAsset that caches its
 * fetched values, warnings, provenance and partial flag, so each source is loaded at most once per
 * asset. Query then loads projections only for its page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyneTra.AssetModule.Service
{
    public sealed class AssetQueryService : IAssetQueryService
    {
        /// <summary>
        /// Page size used when the request's Limit is zero or negative. Query also clamps the
        /// result to 1..MaxLimit, while ResolveSelection applies only this default.
        /// </summary>
        private const int DefaultLimit = 100;
        private const int MaxLimit = 1000;
        /// <summary>
        /// Default and ceiling for how many primary rows one query reads: a request of 0 or less
        /// gets 50000, and a request of 400000 is clamped to 250000. The same bound is passed to
        /// the source-wide digital-twin and secondary reads and to each per-asset secondary read.
        /// </summary>
        private const int DefaultMaxRowsScanned = 50000;
        private const int MaxRowsScannedCap = 250000;
        /// <summary>
        /// Passed by ResolveSelection as maxRowsScannedOverride, which skips the
        /// DefaultMaxRowsScanned/MaxRowsScannedCap clamp entirely.
        /// </summary>
        private const int UnboundedSelectionScanLimit = int.MaxValue - 1;
        /// <summary>
        /// Join field name. It is always requested from the primary source and from source-wide
        /// secondary reads, used to group and scope secondary rows by asset, and filled into
        /// projected primary rows when asked for.
        /// </summary>
        private const string CanonicalSecondaryAssetIdField = "assetId";
        /// <summary>
        /// Attached to a candidate, once (see AddWarning), when a Valve asset type's
        /// valvecriticality/valves secondary rows come back as missing for the asset, instead of
        /// failing the query.
        /// </summary>
        private const string ValveCriticalityValveJoinMismatchWarning =
            "Valve Criticality valves rows use analysis valve IDs that do not match the primary Valve asset registry ID field.";
        /// <summary>
        /// Fallback asset id field names in priority order: ResolveAssetIdField takes the first one
        /// present in a row. This list alone keys source-wide digital-twin rows, and a name
        /// matching one of these scores 80 in ScoreAssetIdField.
        /// </summary>
        private static readonly string[] AssetIdFieldCandidates =
        {
            "assetId",
            "AssetId",
            "AssetID",
            "FACILITYID",
            "FacilityID",
            "PipeID",
            "ConduitID",
            "LinkID"
        };

        private readonly IAssetDataService _primaryDataService;
        private readonly IAssetSecondaryDataService _secondaryDataService;

        /// <summary>
        /// Both data services are required; a null argument throws here rather than on the first
        /// query.
        /// </summary>
        public AssetQueryService(
            IAssetDataService primaryDataService,
            IAssetSecondaryDataService secondaryDataService)
        {
            _primaryDataService = primaryDataService ?? throw new ArgumentNullException(nameof(primaryDataService));
            _secondaryDataService = secondaryDataService ?? throw new ArgumentNullException(nameof(secondaryDataService));
        }

        /// <summary>
        /// Returns one page of matching assets with their projected fields. An Offset below zero
        /// becomes 0. A Limit of 0 or less becomes 100, and anything above 1000 becomes 1000.
        /// Matching uses the early-stop page probe and the requested sort.
        /// </summary>
        public AssetQueryResult Query(AssetQueryRequest request)
        {
            if (request == null)
            {
                return NotReady(null, string.Empty, 0, DefaultLimit, "AssetQueryRequest is required.");
            }

            var offset = Math.Max(0, request.Offset);
            var limit = Math.Clamp(request.Limit <= 0 ? DefaultLimit : request.Limit, 1, MaxLimit);
            // Passing offset and limit lets ResolveMatches stop scanning once it holds
            // offset+limit+1 matches, when no sort is requested.
            var matchResult = ResolveMatches(request, offset, limit, true, true);
            if (!matchResult.Ready)
            {
                return new AssetQueryResult
                {
                    Ready = false,
                    Reason = matchResult.Reason,
                    AssetDomain = matchResult.AssetDomain,
                    AssetType = matchResult.AssetType,
                    AssetTypeId = matchResult.AssetTypeId,
                    AssetTypeName = matchResult.AssetTypeName,
                    LayerName = matchResult.LayerName,
                    Offset = offset,
                    Limit = limit,
                    Provenance = matchResult.Provenance,
                    Warnings = matchResult.Warnings
                };
            }

            // Digital-twin, secondary and computed projections are loaded only for the rows on
            // this page, so per-asset fetches grow with the page size rather than the match count.
            // A failure on any page row fails the whole query.
            var pageCandidates = matchResult.Matched.Skip(offset).Take(limit).ToList();
            foreach (var candidate in pageCandidates)
            {
                if (!ApplyRequestedProjections(candidate, out var projectionFatalReason))
                {
                    return NotReady(
                        request.AssetDomain,
                        request.AssetType,
                        offset,
                        limit,
                        projectionFatalReason ?? "Asset query projection failed.");
                }
            }

            // ToQueryRow reads only the candidate's cached values, so it must run after
            // ApplyRequestedProjections has filled them.
            var rows = pageCandidates.Select(candidate => candidate.ToQueryRow()).ToList();

            var sourcePartial = matchResult.SourcePartial;
            // More matches than this page reaches means another page exists. Example: offset 20
            // and limit 10, with the probe stopping at 31 matches, gives 31 > 30, so Truncated is
            // true. With only 25 matches, 25 > 25 is false. A partial source also forces
            // Truncated.
            var truncated = matchResult.Matched.Count > offset + rows.Count || sourcePartial;
            var warnings = BuildMatchWarnings(matchResult);
            return new AssetQueryResult
            {
                Ready = true,
                AssetDomain = matchResult.AssetDomain,
                AssetType = matchResult.AssetType,
                AssetTypeId = matchResult.AssetTypeId,
                AssetTypeName = matchResult.AssetTypeName,
                LayerName = matchResult.LayerName,
                Offset = offset,
                Limit = limit,
                Returned = rows.Count,
                Truncated = truncated,
                Partial = sourcePartial,
                Rows = rows,
                Provenance = BuildMatchProvenance(matchResult),
                Warnings = warnings
            };
        }

        /// <summary>
        /// Returns the distinct asset ids of every match, in primary scan order, paged by Offset
        /// and Limit. Sorting and the page probe are off and the scan cap is lifted, so the whole
        /// source is evaluated before paging.
        /// </summary>
        public AssetQuerySelectionResult ResolveSelection(AssetQueryRequest request)
        {
            if (request == null)
            {
                return SelectionNotReady(null, string.Empty, "AssetQueryRequest is required.");
            }

            // Offset and limit of 0 have no effect here because useReadPagingProbe is false.
            var matchResult = ResolveMatches(request, 0, 0, false, false, UnboundedSelectionScanLimit);
            if (!matchResult.Ready)
            {
                return new AssetQuerySelectionResult
                {
                    Ready = false,
                    Reason = matchResult.Reason,
                    AssetDomain = matchResult.AssetDomain,
                    AssetType = matchResult.AssetType,
                    AssetTypeId = matchResult.AssetTypeId,
                    AssetTypeName = matchResult.AssetTypeName,
                    LayerName = matchResult.LayerName,
                    Provenance = matchResult.Provenance,
                    Warnings = matchResult.Warnings
                };
            }

            // Ids are trimmed, blank ids are dropped, and duplicates are removed
            // case-insensitively keeping the first occurrence, so "A1", " a1 " and "B2" give
            // ["A1", "B2"]. MatchedCount reports this distinct count, not the number of matched
            // candidates.
            var orderedAssetIds = matchResult.Matched
                .Select(candidate => candidate.AssetId?.Trim())
                .Where(assetId => !string.IsNullOrWhiteSpace(assetId))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(assetId => assetId!)
                .ToList();
            var offset = Math.Max(0, request.Offset);
            // Only the default is applied here; the 1000 ceiling that Query uses does not apply to
            // selections.
            var limit = request.Limit <= 0 ? DefaultLimit : request.Limit;
            var selectedAssetIds = orderedAssetIds.Skip(offset).Take(limit).ToList();
            var sourcePartial = matchResult.SourcePartial;
            var selectedTruncated = sourcePartial || orderedAssetIds.Count > offset + selectedAssetIds.Count;

            return new AssetQuerySelectionResult
            {
                Ready = true,
                AssetDomain = matchResult.AssetDomain,
                AssetType = matchResult.AssetType,
                AssetTypeId = matchResult.AssetTypeId,
                AssetTypeName = matchResult.AssetTypeName,
                LayerName = matchResult.LayerName,
                MatchedCount = orderedAssetIds.Count,
                Truncated = selectedTruncated,
                Partial = sourcePartial,
                AssetIds = selectedAssetIds,
                Provenance = BuildMatchProvenance(matchResult),
                Warnings = BuildMatchWarnings(matchResult)
            };
        }

        /// <summary>
        /// Shared matching pipeline, run in a fixed order: validate, read primary rows, preload
        /// source-wide digital-twin rows, preload source-wide secondary rows, evaluate, sort.
        /// Preloading comes before evaluation so that criteria read in-memory values instead of
        /// fetching per asset. A fatal reason from any step returns NotReady with that reason.
        /// </summary>
        private AssetQueryMatchResult ResolveMatches(
            AssetQueryRequest request,
            int offset,
            int limit,
            bool useReadPagingProbe,
            bool useSort,
            int? maxRowsScannedOverride = null)
        {
            // An override from ResolveSelection is used as-is; otherwise the request value is
            // defaulted and clamped.
            var maxRowsScanned = maxRowsScannedOverride
                ?? Math.Clamp(request.MaxRowsScanned <= 0 ? DefaultMaxRowsScanned : request.MaxRowsScanned, 1, MaxRowsScannedCap);
            // A Where expression takes precedence. Criteria alone are wrapped by
            // AssetQueryExpression.All, and an all group with no children matches every candidate
            // in Evaluate.
            var body = request.Where ?? ExpressionFromCriteria(request.Criteria);
            var flattenedCriteria = FlattenCriteria(body).ToList();
            var computedDefinitions = BuildComputedDefinitions(request);
            // Validations run in this order and the first failure wins. ValidateSort checks the
            // sort's shape even when useSort is false; only the computed-definition check for the
            // sort is skipped then.
            var fatalValidation = ValidateCriteria(flattenedCriteria)
                ?? ValidateSort(request.Sort)
                ?? ValidateComputedFields(request.ComputedFields)
                ?? ValidateComputedUsage(flattenedCriteria, useSort ? request.Sort : null, request.ComputedProjectionFields, computedDefinitions);
            if (fatalValidation != null)
            {
                return AssetQueryMatchResult.NotReady(request.AssetDomain, request.AssetType, fatalValidation);
            }

            // Only criteria that every match must satisfy are pushed to the data service. The full
            // expression is still evaluated in memory later, so pushdown only narrows the rows
            // read.
            var primaryCriteria = ExtractPushdownPrimaryCriteria(body);
            var hasDigitalTwinCriterion = flattenedCriteria.Any(IsDigitalTwinCriterion);
            var requestedDigitalTwinFields = request.DigitalTwinFields;
            var hasDigitalTwinProjection = requestedDigitalTwinFields != null && requestedDigitalTwinFields.Count > 0;
            var hasDigitalTwinSort = useSort && IsDigitalTwinSort(request.Sort);
            var hasComputedDigitalTwinCriterion = flattenedCriteria.Any(criterion => ComputedCriterionDependsOn(criterion, computedDefinitions, IsDigitalTwinComputedReference));
            var hasComputedDigitalTwinSort = useSort && ComputedSortDependsOn(request.Sort, computedDefinitions, IsDigitalTwinComputedReference);
            var hasComputedDigitalTwinProjection = ComputedProjectionDependsOn(request.ComputedProjectionFields, computedDefinitions, IsDigitalTwinComputedReference);
            // needsDigitalTwinLoad counts plain digital-twin projection too, and it is consulted
            // only by the pushdown retry below.
            var needsDigitalTwinLoad = hasDigitalTwinCriterion
                || hasDigitalTwinProjection
                || hasDigitalTwinSort
                || hasComputedDigitalTwinCriterion
                || hasComputedDigitalTwinSort
                || hasComputedDigitalTwinProjection;
            var hasSecondaryCriterion = flattenedCriteria.Any(IsSecondaryCriterion);
            var hasSecondarySort = useSort && IsSecondarySort(request.Sort);
            var hasComputedSecondaryCriterion = flattenedCriteria.Any(criterion => ComputedCriterionDependsOn(criterion, computedDefinitions, IsSecondaryComputedReference));
            var hasComputedSecondarySort = useSort && ComputedSortDependsOn(request.Sort, computedDefinitions, IsSecondaryComputedReference);
            var hasComputedSecondaryProjection = ComputedProjectionDependsOn(request.ComputedProjectionFields, computedDefinitions, IsSecondaryComputedReference);
            var hasPushdownPrimaryCriteria = primaryCriteria.Count > 0;
            // Resolved once per call and handed to every CandidateAsset, so each candidate
            // extracts its id with the same field priority.
            var assetIdFieldCandidates = GetAssetIdFieldCandidates(request);
            // Primary fields always start with assetId. They also cover the requested projections
            // and every field that a criterion, primary computed reference or primary sort needs,
            // so in-memory evaluation finds those columns in each row.
            var primaryFields = BuildPrimaryFields(
                request.PrimaryFields,
                flattenedCriteria,
                useSort ? request.Sort : null,
                request.ComputedFields,
                request.ComputedProjectionFields);
            var primaryFilters = primaryCriteria
                .Select(criterion => new AssetDataFilter(criterion.Field, criterion.Operator, criterion.Value))
                .ToList();
            var primaryResult = _primaryDataService.GetQueryAttributes(new AssetAttributesRequest(
                request.AssetDomain,
                request.AssetType,
                null,
                primaryFilters,
                primaryFields,
                0,
                maxRowsScanned,
                true));
            // When the pushed-down filter fails with a mapped feature layer "returned no cursor"
            // reason, the primary read is retried without filters and the criteria apply in memory
            // instead. The retry happens only when filters were pushed and no digital-twin data is
            // needed. On success the original reason is kept as a warning.
            if (!primaryResult.Ready
                && !needsDigitalTwinLoad
                && hasPushdownPrimaryCriteria
                && IsFeatureLayerCursorSearchFailure(primaryResult.Reason))
            {
                var originalReason = primaryResult.Reason;
                primaryResult = _primaryDataService.GetQueryAttributes(new AssetAttributesRequest(
                    request.AssetDomain,
                    request.AssetType,
                    null,
                    Array.Empty<AssetDataFilter>(),
                    primaryFields,
                    0,
                    maxRowsScanned,
                    true));
                if (primaryResult.Ready)
                {
                    primaryResult.Warnings.Add(
                        "Primary asset filter pushdown failed; query evaluated primary criteria in memory. Original reason: " + originalReason);
                }
            }
            if (!primaryResult.Ready)
            {
                return AssetQueryMatchResult.NotReady(primaryResult);
            }

            // Every primary row becomes a candidate, including rows the expression will later
            // reject. All of them stay in Scanned for provenance, warnings and the partial flag.
            var candidates = primaryResult.Rows
                .Select(row => new CandidateAsset(request, row, maxRowsScanned, assetIdFieldCandidates))
                .ToList();
            // Source-wide digital-twin rows are preloaded when criteria, sort or computed fields
            // depend on them. A plain digital-twin projection is left to per-asset loading for the
            // returned page only.
            if ((hasDigitalTwinCriterion
                    || hasDigitalTwinSort
                    || hasComputedDigitalTwinCriterion
                    || hasComputedDigitalTwinSort
                    || hasComputedDigitalTwinProjection)
                && !TryPreloadSourceWideDigitalTwinRows(candidates, request, maxRowsScanned, out var digitalTwinPreloadFatalReason))
            {
                return AssetQueryMatchResult.NotReady(
                    request.AssetDomain,
                    request.AssetType,
                    digitalTwinPreloadFatalReason ?? "Asset query digital twin preload failed.");
            }

            // The same applies to secondary data: one source-wide read per dataset/table replaces
            // a read per candidate during evaluation.
            if ((hasSecondaryCriterion
                    || hasSecondarySort
                    || hasComputedSecondaryCriterion
                    || hasComputedSecondarySort
                    || hasComputedSecondaryProjection)
                && !TryPreloadSourceWideSecondaryRows(candidates, request, maxRowsScanned, out var preloadFatalReason))
            {
                return AssetQueryMatchResult.NotReady(
                    request.AssetDomain,
                    request.AssetType,
                    preloadFatalReason ?? "Asset query secondary preload failed.");
            }

            var matched = new List<CandidateAsset>();
            bool stoppedAfterPageProbe = false;
            // Computed as long so an offset near int.MaxValue cannot overflow. Example: offset 20
            // and limit 10 require 31 matches, one beyond the page, which is enough to show that
            // another page exists.
            var requiredMatchingRows = (long)offset + limit + 1;
            foreach (var candidate in candidates)
            {
                var isMatch = Evaluate(body, candidate, out var evaluationFatalReason);
                if (evaluationFatalReason != null)
                {
                    return AssetQueryMatchResult.NotReady(request.AssetDomain, request.AssetType, evaluationFatalReason);
                }

                if (!isMatch)
                {
                    continue;
                }

                matched.Add(candidate);
                // The early stop applies only without a sort, because sorting needs every match
                // before the page can be cut. The stop is recorded so the result is flagged
                // partial.
                if (useReadPagingProbe && request.Sort == null && matched.Count >= requiredMatchingRows)
                {
                    stoppedAfterPageProbe = true;
                    break;
                }
            }

            // ResolveSelection passes useSort false, so its matches stay in primary scan order.
            if (useSort && request.Sort != null && !ApplySort(matched, request.Sort, out var sortFatalReason))
            {
                return AssetQueryMatchResult.NotReady(request.AssetDomain, request.AssetType, sortFatalReason ?? "Asset query sort failed.");
            }

            // Both lists are kept: Scanned feeds provenance, warnings and SourcePartial, while
            // Matched feeds paging.
            return AssetQueryMatchResult.FromAttributes(primaryResult, candidates, matched, stoppedAfterPageProbe);
        }

        /// <summary>
        /// Wraps a flat criteria list as an all-expression; a null list is treated as empty.
        /// </summary>
        private static AssetQueryExpression ExpressionFromCriteria(IReadOnlyList<AssetQueryCriterion> criteria)
        {
            return AssetQueryExpression.All(
                (criteria ?? Array.Empty<AssetQueryCriterion>())
                .Select(AssetQueryExpression.Criterion)
                .ToArray());
        }

        /// <summary>
        /// Returns the primary criteria that can be pushed to the primary read. Only a lone
        /// criterion, or the direct criterion children of a top-level all, qualifies, because each
        /// of these must hold for every match. Criteria under any or not, and nested groups, are
        /// left to in-memory evaluation, and in/notin are excluded.
        /// </summary>
        private static List<AssetQueryCriterion> ExtractPushdownPrimaryCriteria(AssetQueryExpression expression)
        {
            if (expression.CriterionValue != null)
            {
                return IsPrimaryCriterion(expression.CriterionValue)
                    && IsPushdownSupportedCriterion(expression.CriterionValue)
                    ? new List<AssetQueryCriterion> { expression.CriterionValue }
                    : new List<AssetQueryCriterion>();
            }

            if (!string.Equals(expression.Operator, "all", StringComparison.OrdinalIgnoreCase))
            {
                return new List<AssetQueryCriterion>();
            }

            return expression.Children
                .Where(child => child.CriterionValue != null
                    && IsPrimaryCriterion(child.CriterionValue)
                    && IsPushdownSupportedCriterion(child.CriterionValue))
                .Select(child => child.CriterionValue!)
                .ToList();
        }

        private bool HasSelectivePrimaryIdentityCriterion(
            IReadOnlyList<AssetQueryCriterion> primaryCriteria,
            IReadOnlyList<string> assetIdFieldCandidates)
        {
            if (primaryCriteria.Count == 0)
            {
                return false;
            }

            var normalizedAssetIdFields = assetIdFieldCandidates
                .Select(NormalizeToken)
                .Where(field => field.Length > 0)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            return primaryCriteria.Any(criterion =>
                NormalizeToken(criterion.Operator) is "equals" or "eq"
                && criterion.Value != null
                && !string.IsNullOrWhiteSpace(Convert.ToString(criterion.Value, CultureInfo.InvariantCulture))
                && normalizedAssetIdFields.Contains(NormalizeToken(criterion.Field)));
        }

        /// <summary>
        /// Builds the ordered field names tried for an asset id: registry-declared asset id fields
        /// first, then the static AssetIdFieldCandidates, then "id" and "asset id". Blank names are
        /// dropped, and case-insensitive duplicates keep their first position, so a registry field
        /// outranks the same name in the static list.
        /// </summary>
        private IReadOnlyList<string> GetAssetIdFieldCandidates(AssetQueryRequest request)
        {
            var candidates = new List<string>();
            AddRegistryAssetIdFieldCandidates(request, candidates);
            candidates.AddRange(AssetIdFieldCandidates);
            candidates.Add("id");
            candidates.Add("asset id");
            return candidates
                .Where(candidate => !string.IsNullOrWhiteSpace(candidate))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Adds the registered, resolved and alias names of every registry field, for the requested
        /// asset type, whose semantic name normalizes to assetid. The type is matched
        /// case-insensitively against asset type, type name, layer name or any alias. An unready
        /// registry, a blank type or no match adds nothing.
        /// </summary>
        private void AddRegistryAssetIdFieldCandidates(AssetQueryRequest request, List<string> candidates)
        {
            var registry = _primaryDataService.GetRegistryStatus(new AssetRegistryStatusRequest(request.AssetDomain, false, 1));
            if (!registry.Ready)
            {
                return;
            }

            var requestedAssetType = request.AssetType?.Trim();
            if (string.IsNullOrWhiteSpace(requestedAssetType))
            {
                return;
            }

            var status = registry.AssetTypes.FirstOrDefault(status =>
                string.Equals(status.AssetType, requestedAssetType, StringComparison.OrdinalIgnoreCase)
                || string.Equals(status.AssetTypeName, requestedAssetType, StringComparison.OrdinalIgnoreCase)
                || string.Equals(status.LayerName ?? string.Empty, requestedAssetType, StringComparison.OrdinalIgnoreCase)
                || status.Aliases.Any(alias => string.Equals(alias, requestedAssetType, StringComparison.OrdinalIgnoreCase)));
            if (status == null)
            {
                return;
            }

            var assetIdFields = status.RegisteredFields
                .Where(field => NormalizeToken(field.SemanticName) == "assetid");
            foreach (var field in assetIdFields)
            {
                AddCandidate(candidates, field.RegisteredFieldName);
                AddCandidate(candidates, field.ResolvedFieldName);
                foreach (var alias in field.Aliases)
                {
                    AddCandidate(candidates, alias);
                }
            }
        }

        private static void AddCandidate(List<string> candidates, string? fieldName)
        {
            if (!string.IsNullOrWhiteSpace(fieldName))
            {
                candidates.Add(fieldName);
            }
        }

        /// <summary>
        /// Checks every flattened criterion. The operator must be supported, in/notin need a list
        /// value, and the normalized source must be primary, digitaltwin, computed, or secondary
        /// with a datasetType. Returns the first failure message, or null.
        /// </summary>
        private static string? ValidateCriteria(IReadOnlyList<AssetQueryCriterion> criteria)
        {
            foreach (var criterion in criteria)
            {
                var source = NormalizeToken(criterion.Source);
                if (!IsSupportedCriterionOperator(criterion.Operator))
                {
                    return $"Asset query operator '{criterion.Operator}' is not supported.";
                }

                if (IsMembershipOperator(criterion.Operator) && !TryGetMembershipValues(criterion.Value, out _))
                {
                    return $"Asset query operator '{criterion.Operator}' requires an array value.";
                }

                switch (source)
                {
                    case "primary":
                    case "digitaltwin":
                    case "computed":
                        continue;
                    case "secondary" when string.IsNullOrWhiteSpace(criterion.DatasetType):
                        return "Secondary asset query criteria require datasetType.";
                    case "secondary":
                        continue;
                    default:
                        return $"Asset query source '{criterion.Source}' is not supported.";
                }
            }

            return null;
        }

        /// <summary>
        /// A null sort is valid. Source and direction are normalized first, so "Digital Twin" and
        /// "DESC" pass, and a secondary sort also needs datasetType.
        /// </summary>
        private static string? ValidateSort(AssetQuerySort? sort)
        {
            if (sort == null)
            {
                return null;
            }

            var source = NormalizeToken(sort.Source);
            if (source is not ("primary" or "digitaltwin" or "secondary" or "computed"))
            {
                return $"Asset query sort source '{sort.Source}' is not supported.";
            }

            if (string.IsNullOrWhiteSpace(sort.Field))
            {
                return "Asset query sort requires field.";
            }

            if (NormalizeToken(sort.Direction) is not ("asc" or "ascending" or "desc" or "descending"))
            {
                return $"Asset query sort direction '{sort.Direction}' is not supported.";
            }

            return source == "secondary" && string.IsNullOrWhiteSpace(sort.DatasetType)
                ? "Secondary asset query sort requires datasetType."
                : null;
        }

        /// <summary>
        /// Names must be non-blank and unique after trimming, compared case-insensitively, so
        /// "Cost" and " cost " collide. Each expression tree is then validated, and the first
        /// failure is returned.
        /// </summary>
        private static string? ValidateComputedFields(IReadOnlyList<AssetQueryComputedFieldDefinition>? computedFields)
        {
            if (computedFields == null || computedFields.Count == 0)
            {
                return null;
            }

            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var definition in computedFields)
            {
                if (string.IsNullOrWhiteSpace(definition.Name))
                {
                    return "Computed field name is required.";
                }

                if (!names.Add(definition.Name.Trim()))
                {
                    return $"Computed field '{definition.Name}' is defined more than once.";
                }

                var expressionFailure = ValidateComputedExpression(definition.Expression, definition.Name);
                if (expressionFailure != null)
                {
                    return expressionFailure;
                }
            }

            return null;
        }

        /// <summary>
        /// Every computed name used by a criterion, by the sort or by a projection must have a
        /// definition. Lookups go through the case-insensitive definitions map keyed by trimmed
        /// name.
        /// </summary>
        private static string? ValidateComputedUsage(
            IReadOnlyList<AssetQueryCriterion> criteria,
            AssetQuerySort? sort,
            IReadOnlyList<string>? projectedFields,
            IReadOnlyDictionary<string, AssetQueryComputedFieldDefinition> definitions)
        {
            foreach (var criterion in criteria.Where(IsComputedCriterion))
            {
                if (!definitions.ContainsKey(criterion.Field))
                {
                    return $"Computed asset query field '{criterion.Field}' is not defined.";
                }
            }

            if (IsComputedSort(sort) && !definitions.ContainsKey(sort!.Field))
            {
                return $"Computed asset query field '{sort.Field}' is not defined.";
            }

            foreach (var field in projectedFields ?? Array.Empty<string>())
            {
                if (!definitions.ContainsKey(field))
                {
                    return $"Computed asset query field '{field}' is not defined.";
                }
            }

            return null;
        }

        /// <summary>
        /// A literal node is always valid and wins over any field or arguments on the same node. A
        /// field reference may name only primary, digitaltwin or secondary sources, so a computed
        /// field cannot refer to another computed field. Operator nodes need exact arity (two for
        /// add, subtract, multiply and divide, one for negate and abs, at least one for min and
        /// max) and valid children.
        /// </summary>
        private static string? ValidateComputedExpression(AssetQueryComputedExpression expression, string computedName)
        {
            if (expression.Literal != null)
            {
                return null;
            }

            if (expression.Field != null)
            {
                var source = NormalizeToken(expression.Field.Source);
                if (source is not ("primary" or "digitaltwin" or "secondary"))
                {
                    return $"Computed field '{computedName}' reference source '{expression.Field.Source}' is not supported.";
                }

                if (string.IsNullOrWhiteSpace(expression.Field.Field))
                {
                    return $"Computed field '{computedName}' reference requires field.";
                }

                return source == "secondary" && string.IsNullOrWhiteSpace(expression.Field.DatasetType)
                    ? $"Computed field '{computedName}' secondary reference requires datasetType."
                    : null;
            }

            var op = NormalizeToken(expression.Operator);
            var argCount = expression.Args.Count;
            var hasValidArity = op switch
            {
                "add" or "subtract" or "multiply" or "divide" => argCount == 2,
                "negate" or "abs" => argCount == 1,
                "min" or "max" => argCount >= 1,
                _ => false
            };
            if (!hasValidArity)
            {
                return $"Computed field '{computedName}' operator '{expression.Operator}' has invalid arity or is not supported.";
            }

            foreach (var arg in expression.Args)
            {
                var validationFailure = ValidateComputedExpression(arg, computedName);
                if (validationFailure != null)
                {
                    return validationFailure;
                }
            }

            return null;
        }

        /// <summary>
        /// Operators are compared after NormalizeToken, so "Greater Than", "greater_than" and "GT"
        /// all pass.
        /// </summary>
        private static bool IsSupportedCriterionOperator(string op)
        {
            return NormalizeToken(op) is
                "equals" or "eq" or
                "notequals" or "ne" or
                "in" or
                "notin" or
                "contains" or
                "startswith" or
                "greaterthan" or "gt" or
                "greaterthanorequal" or "gte" or
                "lessthan" or "lt" or
                "lessthanorequal" or "lte" or
                "isnull" or "isnotnull";
        }

        /// <summary>
        /// Recognizes the primary service's cursor-search failure by message text only: the reason
        /// must contain "Mapped feature layer" and "returned no cursor".
        /// </summary>
        private static bool IsFeatureLayerCursorSearchFailure(string? reason)
        {
            return !string.IsNullOrWhiteSpace(reason)
                && reason.Contains("Mapped feature layer", StringComparison.OrdinalIgnoreCase)
                && (reason.Contains("search returned no cursor", StringComparison.OrdinalIgnoreCase)
                    || reason.Contains("returned no cursor", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Evaluates the expression tree for one candidate. A non-null fatalReason means the whole
        /// query must stop, whatever the boolean result.
        /// </summary>
        private bool Evaluate(AssetQueryExpression expression, CandidateAsset candidate, out string? fatalReason)
        {
            fatalReason = null;
            if (expression.CriterionValue != null)
            {
                return MatchesCriterion(expression.CriterionValue, candidate, out fatalReason);
            }

            var op = NormalizeToken(expression.Operator);
            switch (op)
            {
                case "all":
                    // Children containing a digital-twin criterion are evaluated last, and OrderBy
                    // keeps the others in order, so other checks can reject a candidate before
                    // EnsureDigitalTwin fetches for it. The first false child, or a fatal one,
                    // ends the group.
                    foreach (var child in expression.Children.OrderBy(child => ContainsDigitalTwinCriterion(child) ? 1 : 0))
                    {
                        if (!Evaluate(child, candidate, out fatalReason))
                        {
                            return false;
                        }
                    }

                    return true;
                // A failure inside one branch is held back. If a later branch matches, the
                // candidate still matches, and only when no branch matches is the first such
                // failure reported. Example: any(a fails, b true) matches, while any(a fails, b
                // false) returns a's reason.
                case "any":
                    string? softFailure = null;
                    foreach (var child in expression.Children)
                    {
                        if (Evaluate(child, candidate, out fatalReason))
                        {
                            return fatalReason == null;
                        }

                        softFailure ??= fatalReason;
                        fatalReason = null;
                    }

                    fatalReason = softFailure;
                    return false;
                // An empty not group evaluates to true. A failure inside the operand is passed up
                // as false rather than negated into a match.
                case "not":
                    var inner = expression.Children.FirstOrDefault();
                    if (inner == null)
                    {
                        return true;
                    }

                    var innerResult = Evaluate(inner, candidate, out var innerFatalReason);
                    if (innerFatalReason != null)
                    {
                        fatalReason = innerFatalReason;
                        return false;
                    }

                    return !innerResult;
            }

            // Any other operator, after normalization, is fatal.
            fatalReason = $"Unsupported asset query boolean operator '{expression.Operator}'.";
            return false;
        }

        /// <summary>
        /// True when the subtree has a digital-twin criterion at any depth; used only to order the
        /// children of an all group.
        /// </summary>
        private static bool ContainsDigitalTwinCriterion(AssetQueryExpression expression)
        {
            if (expression.CriterionValue != null)
            {
                return IsDigitalTwinCriterion(expression.CriterionValue);
            }

            return expression.Children.Any(ContainsDigitalTwinCriterion);
        }

        /// <summary>
        /// A criterion whose field is absent never matches, even with isnull or notin, because
        /// TryGetValue must succeed before Matches runs. A secondary criterion matches when any row
        /// of its dataset/table matches, and a missing row list means no match.
        /// </summary>
        private bool MatchesCriterion(AssetQueryCriterion criterion, CandidateAsset candidate, out string? fatalReason)
        {
            fatalReason = null;
            var source = NormalizeToken(criterion.Source);

            if (source == "primary")
            {
                return TryGetValue(candidate.Primary, criterion.Field, out var value) && Matches(value, criterion.Operator, criterion.Value);
            }

            if (source == "digitaltwin")
            {
                if (!EnsureDigitalTwin(candidate, out fatalReason))
                {
                    return false;
                }

                return TryGetValue(candidate.DigitalTwin, criterion.Field, out var value) && Matches(value, criterion.Operator, criterion.Value);
            }

            if (source == "secondary")
            {
                if (!EnsureSecondary(candidate, criterion, out fatalReason))
                {
                    return false;
                }

                var key = SecondaryKey(criterion.DatasetType, criterion.DatasetId, criterion.Table);
                if (!candidate.SecondaryRows.TryGetValue(key, out var rows))
                {
                    return false;
                }

                return rows.Any(row => TryGetValue(row, criterion.Field, out var value) && Matches(value, criterion.Operator, criterion.Value));
            }

            if (source == "computed")
            {
                return TryGetComputedValue(candidate, criterion.Field, out var value, out fatalReason) && Matches(value, criterion.Operator, criterion.Value);
            }

            fatalReason = $"Asset query source '{criterion.Source}' is not supported.";
            return false;
        }

        /// <summary>
        /// Loads what the page rows will project: digital-twin values when any are requested, each
        /// requested secondary selection, and each requested computed field. Sources already loaded
        /// by preload or evaluation are skipped by the caches in the Ensure methods.
        /// </summary>
        private bool ApplyRequestedProjections(CandidateAsset candidate, out string? fatalReason)
        {
            fatalReason = null;
            if (candidate.Request.DigitalTwinFields?.Count > 0 && !EnsureDigitalTwin(candidate, out fatalReason))
            {
                return false;
            }

            if (candidate.Request.SecondaryFields != null)
            {
                foreach (var selection in candidate.Request.SecondaryFields)
                {
                    if (!EnsureSecondary(candidate, selection, out fatalReason))
                    {
                        return false;
                    }
                }
            }

            if (candidate.Request.ComputedProjectionFields?.Count > 0)
            {
                foreach (var field in candidate.Request.ComputedProjectionFields)
                {
                    if (!TryGetComputedValue(candidate, field, out _, out fatalReason))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Every candidate's sort value is loaded first, so the comparer only reads cached values
        /// and never fetches or fails in the middle of the sort.
        /// </summary>
        private bool ApplySort(List<CandidateAsset> candidates, AssetQuerySort sort, out string? fatalReason)
        {
            fatalReason = null;
            foreach (var candidate in candidates)
            {
                if (!EnsureSortValueLoaded(candidate, sort, out fatalReason))
                {
                    return false;
                }
            }

            candidates.Sort((left, right) => CompareForSort(left, right, sort));
            return true;
        }

        /// <summary>
        /// Primary values are already on the candidate, so only the other sources need loading. A
        /// secondary sort builds a selection for its own field.
        /// </summary>
        private bool EnsureSortValueLoaded(CandidateAsset candidate, AssetQuerySort sort, out string? fatalReason)
        {
            fatalReason = null;
            var source = NormalizeToken(sort.Source);
            if (source == "digitaltwin")
            {
                return EnsureDigitalTwin(candidate, out fatalReason);
            }

            if (source == "secondary")
            {
                return EnsureSecondary(
                    candidate,
                    new AssetQuerySecondaryFieldSelection(sort.DatasetType ?? string.Empty, sort.DatasetId, sort.Table, new[] { sort.Field }),
                    out fatalReason);
            }

            if (source == "computed")
            {
                return TryGetComputedValue(candidate, sort.Field, out _, out fatalReason);
            }

            return true;
        }

        /// <summary>
        /// Candidates without a value, or with a null value, go last in both directions. Ties and
        /// doubly missing values fall back to AssetId ascending. Example: descending values 5,
        /// null, 9 order as 9, 5, null. Only the value comparison is negated for descending, not
        /// the AssetId tie-break.
        /// </summary>
        private static int CompareForSort(CandidateAsset left, CandidateAsset right, AssetQuerySort sort)
        {
            var leftHasValue = TryGetSortValue(left, sort, out var leftValue) && leftValue != null;
            var rightHasValue = TryGetSortValue(right, sort, out var rightValue) && rightValue != null;
            if (!leftHasValue && !rightHasValue)
            {
                return string.Compare(left.AssetId, right.AssetId, StringComparison.OrdinalIgnoreCase);
            }

            if (!leftHasValue)
            {
                return 1;
            }

            if (!rightHasValue)
            {
                return -1;
            }

            var result = Compare(leftValue, rightValue);
            if (IsDescendingSort(sort))
            {
                result *= -1;
            }

            return result != 0 ? result : string.Compare(left.AssetId, right.AssetId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A secondary sort uses the first row stored for its key, and a computed sort reads only
        /// the cache filled by EnsureSortValueLoaded. A secondary source with no stored row returns
        /// false.
        /// </summary>
        private static bool TryGetSortValue(CandidateAsset candidate, AssetQuerySort sort, out object? value)
        {
            var source = NormalizeToken(sort.Source);
            if (source == "primary")
            {
                return TryGetValue(candidate.Primary, sort.Field, out value);
            }

            if (source == "digitaltwin")
            {
                return TryGetValue(candidate.DigitalTwin, sort.Field, out value);
            }

            if (source == "secondary")
            {
                var key = SecondaryKey(sort.DatasetType, sort.DatasetId, sort.Table);
                if (candidate.SecondaryRows.TryGetValue(key, out var rows))
                {
                    var row = rows.FirstOrDefault();
                    if (row != null)
                    {
                        return TryGetValue(row, sort.Field, out value);
                    }
                }
            }

            if (source == "computed")
            {
                return candidate.Computed.TryGetValue(sort.Field, out value);
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Returns the cached value when present. Otherwise it evaluates the definition and caches
        /// the result under the definition's name, even when the result is null. A blank name or an
        /// unknown definition is fatal. A true result with a null value means the expression
        /// produced no number, not a failure.
        /// </summary>
        private bool TryGetComputedValue(CandidateAsset candidate, string name, out object? value, out string? fatalReason)
        {
            fatalReason = null;
            value = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                fatalReason = "Computed asset query field name is required.";
                return false;
            }

            if (candidate.Computed.TryGetValue(name, out value))
            {
                return true;
            }

            var definition = candidate.Request.ComputedFields?.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
            if (definition == null)
            {
                fatalReason = $"Computed asset query field '{name}' is not defined.";
                return false;
            }

            value = EvaluateComputedExpression(candidate, definition.Expression, out fatalReason);
            candidate.Computed[definition.Name] = value;
            return fatalReason == null;
        }

        /// <summary>
        /// Computes one expression node as a decimal. Literals are returned unchanged, and field
        /// references become a decimal or null via TryComputedDecimal. For operators, a non-numeric
        /// argument makes the whole result null without an error, while a fatal reason from any
        /// argument stops at once. Example: add("12 psi", 3) gives 15, and add("n/a", 3) gives
        /// null.
        /// </summary>
        private object? EvaluateComputedExpression(
            CandidateAsset candidate,
            AssetQueryComputedExpression expression,
            out string? fatalReason)
        {
            fatalReason = null;
            if (expression.Literal != null)
            {
                return expression.Literal.Value;
            }

            if (expression.Field != null)
            {
                var value = ReadComputedFieldReference(candidate, expression.Field, out fatalReason);
                return TryComputedDecimal(value, out var number) ? number : null;
            }

            var values = new List<decimal>();
            foreach (var argument in expression.Args)
            {
                var argumentValue = EvaluateComputedExpression(candidate, argument, out fatalReason);
                if (fatalReason != null)
                {
                    return null;
                }

                if (!TryComputedDecimal(argumentValue, out var number))
                {
                    return null;
                }

                values.Add(number);
            }

            // Division by zero, negate or abs of decimal.MinValue, and any decimal overflow all
            // yield null instead of throwing.
            try
            {
                return NormalizeToken(expression.Operator) switch
                {
                    "add" => values[0] + values[1],
                    "subtract" => values[0] - values[1],
                    "multiply" => values[0] * values[1],
                    "divide" => values[1] == 0m ? null : values[0] / values[1],
                    "negate" => values[0] == decimal.MinValue ? null : -values[0],
                    "abs" => values[0] == decimal.MinValue ? null : Math.Abs(values[0]),
                    "min" => values.Min(),
                    "max" => values.Max(),
                    _ => null
                };
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves one field reference for a computed expression. Missing primary or digital-twin
        /// fields give null. A secondary reference needs exactly one row for the asset: none gives
        /// null, and more than one is fatal, since a single value cannot be chosen.
        /// </summary>
        private object? ReadComputedFieldReference(
            CandidateAsset candidate,
            AssetQueryComputedFieldReference reference,
            out string? fatalReason)
        {
            fatalReason = null;
            var source = NormalizeToken(reference.Source);
            if (source == "primary")
            {
                return TryGetValue(candidate.Primary, reference.Field, out var value) ? value : null;
            }

            if (source == "digitaltwin")
            {
                if (!EnsureDigitalTwin(candidate, out fatalReason))
                {
                    return null;
                }

                return TryGetValue(candidate.DigitalTwin, reference.Field, out var value) ? value : null;
            }

            if (source == "secondary")
            {
                var selection = new AssetQuerySecondaryFieldSelection(reference.DatasetType ?? string.Empty, reference.DatasetId, reference.Table, new[] { reference.Field });
                if (!EnsureSecondary(candidate, selection, out fatalReason))
                {
                    return null;
                }

                var key = SecondaryKey(selection.DatasetType, selection.DatasetId, selection.Table);
                if (!candidate.SecondaryRows.TryGetValue(key, out var rows) || rows.Count == 0)
                {
                    return null;
                }

                if (rows.Count > 1)
                {
                    fatalReason = $"Computed field secondary reference '{key}.{reference.Field}' matched {rows.Count} rows for asset '{candidate.AssetId}'; exactly one row is required.";
                    return null;
                }

                return TryGetValue(rows[0], reference.Field, out var secondaryValue) ? secondaryValue : null;
            }

            fatalReason = $"Computed asset query source '{reference.Source}' is not supported.";
            return null;
        }

        /// <summary>
        /// Fetches digital-twin values for one candidate at most once. The loaded flag is set
        /// before the fetch, so a blank asset id, a failed fetch or an empty result is never
        /// retried for that candidate. Provenance, warnings and truncation are recorded even when
        /// the fetch fails, and only the first returned row is copied.
        /// </summary>
        private bool EnsureDigitalTwin(CandidateAsset candidate, out string? fatalReason)
        {
            fatalReason = null;
            if (candidate.DigitalTwinLoaded)
            {
                return true;
            }

            candidate.DigitalTwinLoaded = true;
            if (string.IsNullOrWhiteSpace(candidate.AssetId))
            {
                return true;
            }

            var dtFields = BuildDigitalTwinFields(candidate.Request);
            var result = _primaryDataService.GetDigitalTwinRows(new AssetDigitalTwinRowsRequest(
                candidate.Request.AssetDomain,
                candidate.Request.AssetType,
                candidate.AssetId,
                dtFields,
                null,
                0,
                1,
                true,
                candidate.Request.ScenarioName,
                candidate.Request.TimeStep,
                candidate.Request.IncludeOutputSummary,
                true));

            candidate.Provenance.AddRange(result.Provenance);
            candidate.Warnings.AddRange(result.Warnings);
            candidate.Partial |= result.Truncated;

            if (!result.Ready)
            {
                fatalReason = result.Reason ?? "Digital twin rows are not ready.";
                return false;
            }

            var row = result.Rows.FirstOrDefault();
            if (row != null)
            {
                foreach (var item in row)
                {
                    candidate.DigitalTwin[item.Key] = item.Value;
                }
            }

            return true;
        }

        /// <summary>
        /// Loads digital-twin rows for the whole asset type in one read, filtered by the
        /// digital-twin criteria that every match must meet, and attaches each row to the candidate
        /// with the same asset id. Every candidate is marked loaded, so one without a row keeps an
        /// empty value set and EnsureDigitalTwin will not fetch for it; such candidates fail
        /// digital-twin criteria and sort last.
        /// </summary>
        private bool TryPreloadSourceWideDigitalTwinRows(
            IReadOnlyList<CandidateAsset> candidates,
            AssetQueryRequest request,
            int maxRowsScanned,
            out string? fatalReason)
        {
            fatalReason = null;
            if (candidates.Count == 0)
            {
                return true;
            }

            var dtFields = BuildDigitalTwinFields(request);
            var filters = ExtractPushdownDigitalTwinCriteria(request.Where ?? ExpressionFromCriteria(request.Criteria))
                .Select(criterion => new AssetDataFilter(criterion.Field, criterion.Operator, criterion.Value))
                .ToList();
            var result = _primaryDataService.GetQueryDigitalTwinRows(new AssetDigitalTwinRowsRequest(
                request.AssetDomain,
                request.AssetType,
                null,
                dtFields,
                filters,
                0,
                maxRowsScanned,
                true,
                request.ScenarioName,
                request.TimeStep,
                request.IncludeOutputSummary,
                false));
            if (!result.Ready)
            {
                fatalReason = result.Reason ?? "Source-wide Digital Twin rows are not ready for broad digital twin sort.";
                return false;
            }

            // Zero rows are acceptable when a digital-twin criterion exists, since nothing then
            // matches. They are fatal for a digital-twin sort, or a computed sort on digital-twin
            // values, with no such criterion, where every candidate would lack a sort value.
            var hasDigitalTwinCriterion = FlattenCriteria(request.Where ?? ExpressionFromCriteria(request.Criteria)).Any(IsDigitalTwinCriterion);
            var computedDefinitions = BuildComputedDefinitions(request);
            var broadSortRequiresRows = !hasDigitalTwinCriterion
                && (IsDigitalTwinSort(request.Sort)
                    || ComputedSortDependsOn(request.Sort, computedDefinitions, IsDigitalTwinComputedReference));
            if (result.Rows.Count == 0 && broadSortRequiresRows)
            {
                fatalReason = "Source-wide Digital Twin rows returned no rows for broad digital twin sort.";
                return false;
            }

            // Rows are keyed by asset id using only the static AssetIdFieldCandidates, not the
            // registry fields. Rows without an id are dropped, and a duplicated id keeps its first
            // row. Rows that exist but yield no id at all are fatal.
            var rowsByAssetId = result.Rows
                .Select(row => new { Row = row, AssetId = ExtractAssetId(row, AssetIdFieldCandidates) })
                .Where(item => !string.IsNullOrWhiteSpace(item.AssetId))
                .GroupBy(item => item.AssetId, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First().Row, StringComparer.OrdinalIgnoreCase);
            if (rowsByAssetId.Count == 0 && result.Rows.Count > 0)
            {
                fatalReason = "Source-wide Digital Twin rows returned no usable asset ids for broad digital twin sort.";
                return false;
            }

            foreach (var candidate in candidates)
            {
                candidate.DigitalTwinLoaded = true;
                candidate.Provenance.AddRange(result.Provenance);
                candidate.Warnings.AddRange(result.Warnings);
                candidate.Partial |= result.Truncated;
                if (string.IsNullOrWhiteSpace(candidate.AssetId) || !rowsByAssetId.TryGetValue(candidate.AssetId, out var row))
                {
                    continue;
                }

                foreach (var item in row)
                {
                    candidate.DigitalTwin[item.Key] = item.Value;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads each distinct secondary dataset/table once for the whole asset type, requesting
        /// the assetId join field and pushing down that source's top-level criteria, then gives
        /// each candidate its own row list. A failure on any key fails the whole preload, even
        /// after earlier keys succeeded, except the two recoverable reasons handled below.
        /// </summary>
        private bool TryPreloadSourceWideSecondaryRows(
            IReadOnlyList<CandidateAsset> candidates,
            AssetQueryRequest request,
            int maxRowsScanned,
            out string? fatalReason)
        {
            fatalReason = null;
            if (candidates.Count == 0)
            {
                return true;
            }

            foreach (var selection in BuildSourceWideSecondarySelections(request))
            {
                var key = SecondaryKey(selection.DatasetType, selection.DatasetId, selection.Table);
                var filters = ExtractPushdownSecondaryCriteria(request.Where ?? ExpressionFromCriteria(request.Criteria), selection)
                    .Select(criterion => new AssetDataFilter(criterion.Field, criterion.Operator, criterion.Value))
                    .ToList();
                var result = _secondaryDataService.GetQuerySecondaryRows(new AssetSecondaryRowsRequest(
                    request.AssetDomain,
                    request.AssetType,
                    selection.DatasetType,
                    null,
                    selection.DatasetId,
                    false,
                    false,
                    filters,
                    BuildSecondaryFields(request, selection, includeCanonicalAssetId: true),
                    0,
                    maxRowsScanned,
                    false,
                    null,
                    "raw",
                    selection.Table,
                    null,
                    null,
                    null,
                    true));
                if (!result.Ready)
                {
                    if (IsMissingAssetSecondaryRows(result))
                    {
                        foreach (var candidate in candidates)
                        {
                            // A missing-asset reason stores an empty list, which marks the key as
                            // loaded, so EnsureSecondary will not fetch it for any candidate.
                            candidate.SecondaryRows[key] = new List<IReadOnlyDictionary<string, object?>>();
                            if (IsValveCriticalityValveRowsMismatch(request, selection))
                            {
                                AddWarning(candidate, ValveCriticalityValveJoinMismatchWarning);
                            }
                        }

                        continue;
                    }

                    // A reason asking for asset-scoped reads removes the key instead of storing an
                    // empty list, which makes EnsureSecondary fetch this source per asset later.
                    if (IsAssetScopedSecondaryRowsRequired(result))
                    {
                        foreach (var candidate in candidates)
                        {
                            candidate.SecondaryRows.Remove(key);
                        }

                        continue;
                    }

                    fatalReason = result.Reason ?? $"Source-wide secondary rows are not ready for '{key}'.";
                    return false;
                }

                // Rows from a successful read must carry assetId to be grouped; see
                // TryBuildSourceWideSecondaryRowsByAssetId.
                if (!TryBuildSourceWideSecondaryRowsByAssetId(result.Rows, key, out var rowsByAssetId, out fatalReason))
                {
                    return false;
                }

                foreach (var candidate in candidates)
                {
                    // Candidates without an id, or without rows, get an empty list, which still
                    // counts as loaded. Source-wide provenance and warnings are copied to each
                    // candidate and are de-duplicated when the result is built.
                    candidate.SecondaryRows[key] = !string.IsNullOrWhiteSpace(candidate.AssetId)
                        && rowsByAssetId.TryGetValue(candidate.AssetId, out var rows)
                            ? rows
                            : new List<IReadOnlyDictionary<string, object?>>();
                    candidate.Provenance.AddRange(result.Provenance);
                    candidate.Warnings.AddRange(result.Warnings);
                    candidate.Partial |= result.Partial || result.Truncated;
                }
            }

            return true;
        }

        /// <summary>
        /// Criterion overload: builds a selection without a field list for the criterion's
        /// dataset/table.
        /// </summary>
        private bool EnsureSecondary(CandidateAsset candidate, AssetQueryCriterion criterion, out string? fatalReason)
        {
            return EnsureSecondary(
                candidate,
                new AssetQuerySecondaryFieldSelection(criterion.DatasetType ?? string.Empty, criterion.DatasetId, criterion.Table),
                out fatalReason);
        }

        /// <summary>
        /// Loads one secondary dataset/table for one candidate at most once. The key is set to an
        /// empty list before fetching, so a blank asset id, a missing-asset reason or any other
        /// failure leaves it marked loaded, and a later call returns true without fetching. A
        /// missing-asset reason is not fatal and only adds the valve warning where it applies.
        /// </summary>
        private bool EnsureSecondary(CandidateAsset candidate, AssetQuerySecondaryFieldSelection selection, out string? fatalReason)
        {
            fatalReason = null;
            if (string.IsNullOrWhiteSpace(selection.DatasetType))
            {
                fatalReason = "Secondary asset query criteria require datasetType.";
                return false;
            }

            var key = SecondaryKey(selection.DatasetType, selection.DatasetId, selection.Table);
            if (candidate.SecondaryRows.ContainsKey(key))
            {
                return true;
            }

            candidate.SecondaryRows[key] = new List<IReadOnlyDictionary<string, object?>>();

            if (string.IsNullOrWhiteSpace(candidate.AssetId))
            {
                return true;
            }

            var fields = BuildSecondaryFields(candidate.Request, selection);
            var result = _secondaryDataService.GetSecondaryRows(new AssetSecondaryRowsRequest(
                candidate.Request.AssetDomain,
                candidate.Request.AssetType,
                selection.DatasetType,
                candidate.AssetId,
                selection.DatasetId,
                false,
                false,
                null,
                fields,
                0,
                candidate.MaxRowsScanned,
                false,
                null,
                "raw",
                selection.Table,
                null,
                null,
                null,
                false));
            candidate.Provenance.AddRange(result.Provenance);
            candidate.Warnings.AddRange(result.Warnings);
            candidate.Partial |= result.Partial || result.Truncated;

            if (!result.Ready)
            {
                if (IsMissingAssetSecondaryRows(result))
                {
                    if (IsValveCriticalityValveRowsMismatch(candidate.Request, selection))
                    {
                        AddWarning(candidate, ValveCriticalityValveJoinMismatchWarning);
                    }

                    return true;
                }

                fatalReason = result.Reason ?? "Secondary rows are not ready.";
                return false;
            }

            candidate.SecondaryRows[key] = ScopeSecondaryRowsToCandidate(result.Rows, candidate.AssetId);
            return true;
        }

        /// <summary>
        /// Treats a not-ready result as no rows for this asset when the result names an asset and
        /// its reason contains the phrase checked here; callers then keep empty rows instead of
        /// failing.
        /// </summary>
        private static bool IsMissingAssetSecondaryRows(AssetSecondaryRowsResult result)
        {
            return !string.IsNullOrWhiteSpace(result.AssetId)
                && result.Reason?.IndexOf("data is available for asset", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// A not-ready result without an asset id, whose reason mentions assetId, is read as a
        /// demand for per-asset reads.
        /// </summary>
        private static bool IsAssetScopedSecondaryRowsRequired(AssetSecondaryRowsResult result)
        {
            return string.IsNullOrWhiteSpace(result.AssetId)
                && result.Reason?.IndexOf(CanonicalSecondaryAssetIdField, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Compares normalized tokens, so "Valve Criticality" and "VALVES" also count.
        /// </summary>
        private static bool IsValveCriticalityValveRowsMismatch(
            AssetQueryRequest request,
            AssetQuerySecondaryFieldSelection selection)
        {
            return NormalizeToken(request.AssetType) == "valve"
                && NormalizeToken(selection.DatasetType) == "valvecriticality"
                && NormalizeToken(selection.Table) == "valves";
        }

        /// <summary>
        /// The case-insensitive check keeps a fixed warning from repeating on one candidate across
        /// several calls.
        /// </summary>
        private static void AddWarning(CandidateAsset candidate, string warning)
        {
            if (!candidate.Warnings.Contains(warning, StringComparer.OrdinalIgnoreCase))
            {
                candidate.Warnings.Add(warning);
            }
        }

        /// <summary>
        /// Union of the fields needed from the digital twin: requested projections, active computed
        /// references, criterion fields and the sort field, with blanks and case-insensitive
        /// duplicates removed. The same list serves per-asset and source-wide reads.
        /// </summary>
        private static IReadOnlyList<string> BuildDigitalTwinFields(AssetQueryRequest request)
        {
            var fields = new List<string>();
            if (request.DigitalTwinFields != null)
            {
                fields.AddRange(request.DigitalTwinFields);
            }

            fields.AddRange(EnumerateActiveComputedReferences(request)
                .Where(IsDigitalTwinComputedReference)
                .Select(reference => reference.Field));
            fields.AddRange(FlattenCriteria(request.Where ?? ExpressionFromCriteria(request.Criteria))
                .Where(IsDigitalTwinCriterion)
                .Select(criterion => criterion.Field));
            if (IsDigitalTwinSort(request.Sort))
            {
                fields.Add(request.Sort!.Field);
            }

            return fields
                .Where(field => !string.IsNullOrWhiteSpace(field))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Union of the fields needed from one secondary dataset/table: its own field list plus
        /// every active computed reference, requested projection, criterion and sort naming the
        /// same source. Because all same-source needs are gathered here, keeping only the first
        /// selection per key elsewhere loses no fields. Returns null instead of an empty list; with
        /// includeCanonicalAssetId the list is never empty.
        /// </summary>
        private static IReadOnlyList<string>? BuildSecondaryFields(
            AssetQueryRequest request,
            AssetQuerySecondaryFieldSelection selection,
            bool includeCanonicalAssetId = false)
        {
            var fields = new List<string>();
            if (includeCanonicalAssetId)
            {
                fields.Add(CanonicalSecondaryAssetIdField);
            }

            if (selection.Fields != null)
            {
                fields.AddRange(selection.Fields);
            }

            fields.AddRange(EnumerateActiveComputedReferences(request)
                .Where(reference => IsSameSecondarySource(reference, selection))
                .Select(reference => reference.Field));
            if (request.SecondaryFields != null)
            {
                fields.AddRange(request.SecondaryFields
                    .Where(requestedSelection => IsSameSecondarySource(requestedSelection, selection))
                    .SelectMany(requestedSelection => requestedSelection.Fields ?? Array.Empty<string>()));
            }

            fields.AddRange(FlattenCriteria(request.Where ?? ExpressionFromCriteria(request.Criteria))
                .Where(criterion => IsSameSecondarySource(criterion, selection))
                .Select(criterion => criterion.Field));
            if (request.Sort != null && IsSameSecondarySource(request.Sort, selection))
            {
                fields.Add(request.Sort.Field);
            }

            var distinctFields = fields
                .Where(field => !string.IsNullOrWhiteSpace(field))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            return distinctFields.Count == 0 ? null : distinctFields;
        }

        /// <summary>
        /// assetId comes first and is always present, so the returned list is never null or empty,
        /// despite the nullable return type.
        /// </summary>
        private static IReadOnlyList<string>? BuildPrimaryFields(
            IReadOnlyList<string>? requestedFields,
            IReadOnlyList<AssetQueryCriterion> criteria,
            AssetQuerySort? sort,
            IReadOnlyList<AssetQueryComputedFieldDefinition>? computedFields,
            IReadOnlyList<string>? computedProjectionFields)
        {
            var fields = new List<string> { CanonicalSecondaryAssetIdField };

            if (requestedFields != null)
            {
                fields.AddRange(requestedFields);
            }

            fields.AddRange(criteria
                .Where(IsPrimaryCriterion)
                .Select(criterion => criterion.Field));
            fields.AddRange(EnumerateActiveComputedReferences(criteria, sort, computedFields, computedProjectionFields)
                .Where(IsPrimaryComputedReference)
                .Select(reference => reference.Field));

            if (IsPrimarySort(sort))
            {
                fields.Add(sort!.Field);
            }

            return fields
                .Where(field => !string.IsNullOrWhiteSpace(field))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Depth-first; yields a node's own criterion before those of its children, regardless of
        /// all, any or not. Callers use it only to learn which sources and fields occur, not
        /// whether they must hold.
        /// </summary>
        private static IEnumerable<AssetQueryCriterion> FlattenCriteria(AssetQueryExpression expression)
        {
            if (expression.CriterionValue != null)
            {
                yield return expression.CriterionValue;
            }

            foreach (var child in expression.Children)
            {
                foreach (var criterion in FlattenCriteria(child))
                {
                    yield return criterion;
                }
            }
        }

        /// <summary>
        /// Digital-twin criteria eligible for the source-wide filter, by the same top-level-all
        /// rule used for primary pushdown.
        /// </summary>
        private static List<AssetQueryCriterion> ExtractPushdownDigitalTwinCriteria(AssetQueryExpression expression)
        {
            return ExtractTopLevelAllCriteria(expression, IsDigitalTwinCriterion);
        }

        private static List<AssetQueryCriterion> ExtractPushdownSecondaryCriteria(
            AssetQueryExpression expression,
            AssetQuerySecondaryFieldSelection selection)
        {
            return ExtractTopLevelAllCriteria(expression, criterion => IsSameSecondarySource(criterion, selection));
        }

        /// <summary>
        /// Definitions keyed by trimmed name, case-insensitively; a duplicated name keeps its first
        /// definition, and ValidateComputedFields rejects duplicates before ResolveMatches relies
        /// on this map.
        /// </summary>
        private static Dictionary<string, AssetQueryComputedFieldDefinition> BuildComputedDefinitions(AssetQueryRequest request)
        {
            return (request.ComputedFields ?? Array.Empty<AssetQueryComputedFieldDefinition>())
                .Where(definition => !string.IsNullOrWhiteSpace(definition.Name))
                .GroupBy(definition => definition.Name.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The three DependsOn helpers report whether a computed criterion, sort or projection uses
        /// a definition that references a source chosen by the predicate; an undefined name counts
        /// as no dependency.
        /// </summary>
        private static bool ComputedCriterionDependsOn(
            AssetQueryCriterion criterion,
            IReadOnlyDictionary<string, AssetQueryComputedFieldDefinition> definitions,
            Func<AssetQueryComputedFieldReference, bool> predicate)
        {
            return IsComputedCriterion(criterion)
                && definitions.TryGetValue(criterion.Field, out var definition)
                && EnumerateComputedReferences(definition.Expression).Any(predicate);
        }

        private static bool ComputedSortDependsOn(
            AssetQuerySort? sort,
            IReadOnlyDictionary<string, AssetQueryComputedFieldDefinition> definitions,
            Func<AssetQueryComputedFieldReference, bool> predicate)
        {
            return IsComputedSort(sort)
                && definitions.TryGetValue(sort!.Field, out var definition)
                && EnumerateComputedReferences(definition.Expression).Any(predicate);
        }

        private static bool ComputedProjectionDependsOn(
            IReadOnlyList<string>? projectionFields,
            IReadOnlyDictionary<string, AssetQueryComputedFieldDefinition> definitions,
            Func<AssetQueryComputedFieldReference, bool> predicate)
        {
            return (projectionFields ?? Array.Empty<string>()).Any(field =>
                !string.IsNullOrWhiteSpace(field)
                && definitions.TryGetValue(field.Trim(), out var definition)
                && EnumerateComputedReferences(definition.Expression).Any(predicate));
        }

        private static IEnumerable<AssetQueryComputedFieldReference> EnumerateActiveComputedReferences(AssetQueryRequest request)
        {
            return EnumerateActiveComputedReferences(
                FlattenCriteria(request.Where ?? ExpressionFromCriteria(request.Criteria)).ToList(),
                request.Sort,
                request.ComputedFields,
                request.ComputedProjectionFields);
        }

        /// <summary>
        /// Yields field references only from definitions used by a computed criterion, the sort or
        /// a projection, so unused definitions cause no extra fetches. References are not followed
        /// into other computed fields, which validation already forbids.
        /// </summary>
        private static IEnumerable<AssetQueryComputedFieldReference> EnumerateActiveComputedReferences(
            IReadOnlyList<AssetQueryCriterion> criteria,
            AssetQuerySort? sort,
            IReadOnlyList<AssetQueryComputedFieldDefinition>? computedFields,
            IReadOnlyList<string>? computedProjectionFields)
        {
            var definitions = (computedFields ?? Array.Empty<AssetQueryComputedFieldDefinition>())
                .Where(definition => !string.IsNullOrWhiteSpace(definition.Name))
                .GroupBy(definition => definition.Name.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
            var activeNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var criterion in criteria.Where(IsComputedCriterion))
            {
                activeNames.Add(criterion.Field);
            }

            if (IsComputedSort(sort))
            {
                activeNames.Add(sort!.Field);
            }

            foreach (var field in computedProjectionFields ?? Array.Empty<string>())
            {
                if (!string.IsNullOrWhiteSpace(field))
                {
                    activeNames.Add(field.Trim());
                }
            }

            foreach (var name in activeNames)
            {
                if (!definitions.TryGetValue(name, out var definition))
                {
                    continue;
                }

                foreach (var reference in EnumerateComputedReferences(definition.Expression))
                {
                    yield return reference;
                }
            }
        }

        private static IEnumerable<AssetQueryComputedFieldReference> EnumerateComputedReferences(IReadOnlyList<AssetQueryComputedFieldDefinition>? definitions)
        {
            return (definitions ?? Array.Empty<AssetQueryComputedFieldDefinition>())
                .SelectMany(definition => EnumerateComputedReferences(definition.Expression));
        }

        /// <summary>
        /// Walks the expression tree, yielding a node's own field reference before the references
        /// of its arguments.
        /// </summary>
        private static IEnumerable<AssetQueryComputedFieldReference> EnumerateComputedReferences(AssetQueryComputedExpression expression)
        {
            if (expression.Field != null)
            {
                yield return expression.Field;
            }

            foreach (var arg in expression.Args)
            {
                foreach (var reference in EnumerateComputedReferences(arg))
                {
                    yield return reference;
                }
            }
        }

        /// <summary>
        /// Returns the criteria matching the predicate that every match must satisfy: the
        /// expression itself if it is a single criterion, or the direct criterion children of a
        /// top-level all. Nested groups and in/notin criteria are excluded and left to in-memory
        /// evaluation.
        /// </summary>
        private static List<AssetQueryCriterion> ExtractTopLevelAllCriteria(
            AssetQueryExpression expression,
            Func<AssetQueryCriterion, bool> predicate)
        {
            if (expression.CriterionValue != null)
            {
                return predicate(expression.CriterionValue)
                    && IsPushdownSupportedCriterion(expression.CriterionValue)
                    ? new List<AssetQueryCriterion> { expression.CriterionValue }
                    : new List<AssetQueryCriterion>();
            }

            if (!string.Equals(expression.Operator, "all", StringComparison.OrdinalIgnoreCase))
            {
                return new List<AssetQueryCriterion>();
            }

            return expression.Children
                .Where(child => child.CriterionValue != null
                    && predicate(child.CriterionValue)
                    && IsPushdownSupportedCriterion(child.CriterionValue))
                .Select(child => child.CriterionValue!)
                .ToList();
        }

        /// <summary>
        /// Gathers the secondary dataset/tables that evaluation or sorting will read: secondary
        /// criteria, secondary references of computed criteria, the secondary sort, the computed
        /// sort and computed projections. Blank dataset types are dropped, and one selection is
        /// kept per SecondaryKey.
        /// </summary>
        private static List<AssetQuerySecondaryFieldSelection> BuildSourceWideSecondarySelections(AssetQueryRequest request)
        {
            var body = request.Where ?? ExpressionFromCriteria(request.Criteria);
            var selections = new List<AssetQuerySecondaryFieldSelection>();
            selections.AddRange(FlattenCriteria(body)
                .Where(IsSecondaryCriterion)
                .Select(criterion => new AssetQuerySecondaryFieldSelection(criterion.DatasetType ?? string.Empty, criterion.DatasetId, criterion.Table)));
            selections.AddRange(FlattenCriteria(body)
                .Where(IsComputedCriterion)
                .SelectMany(criterion => EnumerateComputedReferencesForComputedField(criterion.Field, request.ComputedFields))
                .Where(IsSecondaryComputedReference)
                .Select(reference => new AssetQuerySecondaryFieldSelection(reference.DatasetType ?? string.Empty, reference.DatasetId, reference.Table, new[] { reference.Field })));
            if (IsSecondarySort(request.Sort))
            {
                selections.Add(new AssetQuerySecondaryFieldSelection(request.Sort!.DatasetType ?? string.Empty, request.Sort.DatasetId, request.Sort.Table, new[] { request.Sort.Field }));
            }

            if (IsComputedSort(request.Sort))
            {
                selections.AddRange(EnumerateComputedReferencesForComputedField(request.Sort!.Field, request.ComputedFields)
                    .Where(IsSecondaryComputedReference)
                    .Select(reference => new AssetQuerySecondaryFieldSelection(reference.DatasetType ?? string.Empty, reference.DatasetId, reference.Table, new[] { reference.Field })));
            }

            selections.AddRange((request.ComputedProjectionFields ?? Array.Empty<string>())
                .SelectMany(field => EnumerateComputedReferencesForComputedField(field, request.ComputedFields))
                .Where(IsSecondaryComputedReference)
                .Select(reference => new AssetQuerySecondaryFieldSelection(reference.DatasetType ?? string.Empty, reference.DatasetId, reference.Table, new[] { reference.Field })));

            return selections
                .Where(selection => !string.IsNullOrWhiteSpace(selection.DatasetType))
                .GroupBy(selection => SecondaryKey(selection.DatasetType, selection.DatasetId, selection.Table), StringComparer.OrdinalIgnoreCase)
                .Select(group => group.First())
                .ToList();
        }

        /// <summary>
        /// Uses the first definition whose name equals the field case-insensitively, without
        /// trimming; no such definition gives no references.
        /// </summary>
        private static IEnumerable<AssetQueryComputedFieldReference> EnumerateComputedReferencesForComputedField(
            string field,
            IReadOnlyList<AssetQueryComputedFieldDefinition>? definitions)
        {
            var definition = definitions?.FirstOrDefault(item => string.Equals(item.Name, field, StringComparison.OrdinalIgnoreCase));
            return definition == null ? Array.Empty<AssetQueryComputedFieldReference>() : EnumerateComputedReferences(definition.Expression);
        }

        /// <summary>
        /// The IsSameSecondarySource overloads compare datasetType, datasetId and table
        /// case-insensitively and treat a null datasetId or table as empty, so null and "" name the
        /// same source.
        /// </summary>
        private static bool IsSameSecondarySource(
            AssetQueryCriterion criterion,
            AssetQuerySecondaryFieldSelection selection)
        {
            return IsSecondaryCriterion(criterion)
                && string.Equals(criterion.DatasetType, selection.DatasetType, StringComparison.OrdinalIgnoreCase)
                && string.Equals(criterion.DatasetId ?? string.Empty, selection.DatasetId ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(criterion.Table ?? string.Empty, selection.Table ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSameSecondarySource(
            AssetQuerySecondaryFieldSelection left,
            AssetQuerySecondaryFieldSelection right)
        {
            return string.Equals(left.DatasetType, right.DatasetType, StringComparison.OrdinalIgnoreCase)
                && string.Equals(left.DatasetId ?? string.Empty, right.DatasetId ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(left.Table ?? string.Empty, right.Table ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSameSecondarySource(
            AssetQuerySort? sort,
            AssetQuerySecondaryFieldSelection selection)
        {
            return IsSecondarySort(sort)
                && string.Equals(sort!.DatasetType, selection.DatasetType, StringComparison.OrdinalIgnoreCase)
                && string.Equals(sort.DatasetId ?? string.Empty, selection.DatasetId ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(sort.Table ?? string.Empty, selection.Table ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSameSecondarySource(
            AssetQueryComputedFieldReference reference,
            AssetQuerySecondaryFieldSelection selection)
        {
            return IsSecondaryComputedReference(reference)
                && string.Equals(reference.DatasetType, selection.DatasetType, StringComparison.OrdinalIgnoreCase)
                && string.Equals(reference.DatasetId ?? string.Empty, selection.DatasetId ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(reference.Table ?? string.Empty, selection.Table ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// These predicates compare the trimmed source case-insensitively against one exact word,
        /// so " Primary " qualifies; they do not apply NormalizeToken.
        /// </summary>
        private static bool IsPrimaryCriterion(AssetQueryCriterion criterion)
            => string.Equals(criterion.Source?.Trim(), "primary", StringComparison.OrdinalIgnoreCase);

        private static bool IsDigitalTwinCriterion(AssetQueryCriterion criterion)
            => string.Equals(criterion.Source?.Trim(), "digitalTwin", StringComparison.OrdinalIgnoreCase);

        private static bool IsSecondaryCriterion(AssetQueryCriterion criterion)
            => string.Equals(criterion.Source?.Trim(), "secondary", StringComparison.OrdinalIgnoreCase);

        private static bool IsComputedCriterion(AssetQueryCriterion criterion)
            => string.Equals(criterion.Source?.Trim(), "computed", StringComparison.OrdinalIgnoreCase);

        private static bool IsPrimarySort(AssetQuerySort? sort)
            => string.Equals(sort?.Source?.Trim(), "primary", StringComparison.OrdinalIgnoreCase);

        private static bool IsDigitalTwinSort(AssetQuerySort? sort)
            => string.Equals(sort?.Source?.Trim(), "digitalTwin", StringComparison.OrdinalIgnoreCase);

        private static bool IsSecondarySort(AssetQuerySort? sort)
            => string.Equals(sort?.Source?.Trim(), "secondary", StringComparison.OrdinalIgnoreCase);

        private static bool IsComputedSort(AssetQuerySort? sort)
            => string.Equals(sort?.Source?.Trim(), "computed", StringComparison.OrdinalIgnoreCase);

        private static bool IsPrimaryComputedReference(AssetQueryComputedFieldReference reference)
            => string.Equals(reference.Source?.Trim(), "primary", StringComparison.OrdinalIgnoreCase);

        private static bool IsDigitalTwinComputedReference(AssetQueryComputedFieldReference reference)
            => string.Equals(reference.Source?.Trim(), "digitalTwin", StringComparison.OrdinalIgnoreCase);

        private static bool IsSecondaryComputedReference(AssetQueryComputedFieldReference reference)
            => string.Equals(reference.Source?.Trim(), "secondary", StringComparison.OrdinalIgnoreCase);

        private static bool IsDescendingSort(AssetQuerySort sort)
        {
            return NormalizeToken(sort.Direction) is "desc" or "descending";
        }

        /// <summary>
        /// Builds a failure result that echoes only the request's domain, type and paging, with no
        /// rows, provenance or warnings.
        /// </summary>
        private static AssetQueryResult NotReady(string? assetDomain, string? assetType, int offset, int limit, string reason)
        {
            return new AssetQueryResult
            {
                Ready = false,
                Reason = reason,
                AssetDomain = assetDomain ?? string.Empty,
                AssetType = assetType,
                Offset = offset,
                Limit = limit
            };
        }

        private static AssetQuerySelectionResult SelectionNotReady(string? assetDomain, string? assetType, string reason)
        {
            return new AssetQuerySelectionResult
            {
                Ready = false,
                Reason = reason,
                AssetDomain = assetDomain ?? string.Empty,
                AssetType = assetType
            };
        }

        /// <summary>
        /// Combines the primary read's provenance with that of every scanned candidate, including
        /// non-matches, and removes duplicates by Source and Detail, so source-wide entries copied
        /// to each candidate appear once.
        /// </summary>
        private static List<AssetDataProvenance> BuildMatchProvenance(AssetQueryMatchResult matchResult)
        {
            return matchResult.Provenance
                .Concat(matchResult.Scanned.SelectMany(candidate => candidate.Provenance))
                .DistinctBy(item => item.Source + "|" + item.Detail)
                .ToList();
        }

        /// <summary>
        /// Warnings from the primary read and from all scanned candidates, de-duplicated
        /// case-insensitively. The two fixed partial-result warnings are then added when the
        /// primary read was truncated or matching stopped early.
        /// </summary>
        private static List<string> BuildMatchWarnings(AssetQueryMatchResult matchResult)
        {
            var warnings = matchResult.Warnings
                .Concat(matchResult.Scanned.SelectMany(candidate => candidate.Warnings))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (matchResult.PrimaryTruncated)
            {
                warnings.Add("Primary asset scan reached maxRowsScanned; query result may be partial.");
            }

            if (matchResult.StoppedAfterPageProbe)
            {
                warnings.Add("Asset query stopped after collecting the requested page and truncation probe; query result may be partial.");
            }

            return warnings;
        }

        /// <summary>
        /// Returns the invariant string of the resolved id field's value, or empty when no field
        /// resolves or the value is null.
        /// </summary>
        private static string ExtractAssetId(IReadOnlyDictionary<string, object?> row, IReadOnlyList<string>? assetIdFieldCandidates)
        {
            var field = ResolveAssetIdField(row, assetIdFieldCandidates);
            return field != null && TryGetValue(row, field, out var value) && value != null
                ? Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty
                : string.Empty;
        }

        /// <summary>
        /// When any row carries an assetId key, keeps only rows whose assetId equals the candidate
        /// id case-insensitively; rows lacking that field are then dropped. If no row carries it,
        /// or the id is blank, all rows are kept as returned.
        /// </summary>
        private static List<IReadOnlyDictionary<string, object?>> ScopeSecondaryRowsToCandidate(
            IReadOnlyList<IReadOnlyDictionary<string, object?>> rows,
            string assetId)
        {
            if (string.IsNullOrWhiteSpace(assetId) || rows.Count == 0)
            {
                return rows.ToList();
            }

            if (!HasCanonicalSecondaryAssetIdField(rows))
            {
                return rows.ToList();
            }

            return rows
                .Where(row => TryGetValue(row, CanonicalSecondaryAssetIdField, out var value)
                    && string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), assetId, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// Groups source-wide secondary rows by their assetId value, case-insensitively, keeping
        /// each asset's rows in read order. No rows at all is fine. Rows where none has an assetId
        /// key are fatal, since they cannot be joined. Individual rows with a null or blank id are
        /// skipped.
        /// </summary>
        private static bool TryBuildSourceWideSecondaryRowsByAssetId(
            IReadOnlyList<IReadOnlyDictionary<string, object?>> rows,
            string key,
            out Dictionary<string, List<IReadOnlyDictionary<string, object?>>> rowsByAssetId,
            out string? fatalReason)
        {
            rowsByAssetId = new Dictionary<string, List<IReadOnlyDictionary<string, object?>>>(StringComparer.OrdinalIgnoreCase);
            fatalReason = null;
            if (rows.Count == 0)
            {
                return true;
            }

            if (!HasCanonicalSecondaryAssetIdField(rows))
            {
                fatalReason = $"Source-wide secondary rows for '{key}' did not include canonical {CanonicalSecondaryAssetIdField} join field.";
                return false;
            }

            foreach (var row in rows)
            {
                if (!TryGetValue(row, CanonicalSecondaryAssetIdField, out var value) || value == null)
                {
                    continue;
                }

                var assetId = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (string.IsNullOrWhiteSpace(assetId))
                {
                    continue;
                }

                if (!rowsByAssetId.TryGetValue(assetId, out var assetRows))
                {
                    assetRows = new List<IReadOnlyDictionary<string, object?>>();
                    rowsByAssetId[assetId] = assetRows;
                }

                assetRows.Add(row);
            }

            return true;
        }

        /// <summary>
        /// Exact case-insensitive key match only; a key like "asset_id" does not count here.
        /// </summary>
        private static bool HasCanonicalSecondaryAssetIdField(IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
        {
            return rows.Any(row => row.Keys.Any(key => string.Equals(key, CanonicalSecondaryAssetIdField, StringComparison.OrdinalIgnoreCase)));
        }

        private static string? ResolveAssetIdField(IReadOnlyDictionary<string, object?> row, IReadOnlyList<string>? assetIdFieldCandidates = null)
        {
            return ResolveAssetIdField(new[] { row }, assetIdFieldCandidates);
        }

        /// <summary>
        /// Picks the id column for a set of rows. Candidate names are tried in their given order,
        /// and the first one present (case-insensitive) wins. Otherwise the name with the highest
        /// ScoreAssetIdField wins, ties broken alphabetically. Example: with only keys "OBJECTID"
        /// and "ValveID", both score 40 and "OBJECTID" wins.
        /// </summary>
        private static string? ResolveAssetIdField(IReadOnlyList<IReadOnlyDictionary<string, object?>> rows, IReadOnlyList<string>? assetIdFieldCandidates = null)
        {
            var fieldNames = rows
                .SelectMany(row => row.Keys)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            var preferred = (assetIdFieldCandidates ?? AssetIdFieldCandidates)
                .Select(candidate => fieldNames.FirstOrDefault(name => string.Equals(name, candidate, StringComparison.OrdinalIgnoreCase)))
                .FirstOrDefault(name => name != null);
            if (preferred != null)
            {
                return preferred;
            }

            return fieldNames
                .Select(name => new { Name = name, Score = ScoreAssetIdField(name) })
                .Where(item => item.Score > 0)
                .OrderByDescending(item => item.Score)
                .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                .Select(item => item.Name)
                .FirstOrDefault();
        }

        /// <summary>
        /// Heuristic score on the normalized name: exactly assetid scores 100; ending in assetid
        /// scores 90 (e.g. "ParentAssetId"); a static candidate scores 80 (e.g. "PipeID"). Any
        /// other name ending in id scores 40 unless it mentions inspection, condition or media, and
        /// everything else scores 0. "Asset_ID" normalizes to assetid and scores 100.
        /// </summary>
        private static int ScoreAssetIdField(string name)
        {
            var normalized = NormalizeToken(name);
            if (normalized == "assetid")
            {
                return 100;
            }

            if (normalized.EndsWith("assetid", StringComparison.OrdinalIgnoreCase))
            {
                return 90;
            }

            if (AssetIdFieldCandidates.Any(candidate => NormalizeToken(candidate) == normalized))
            {
                return 80;
            }

            if (normalized.EndsWith("id", StringComparison.OrdinalIgnoreCase)
                && !normalized.Contains("inspection", StringComparison.OrdinalIgnoreCase)
                && !normalized.Contains("condition", StringComparison.OrdinalIgnoreCase)
                && !normalized.Contains("media", StringComparison.OrdinalIgnoreCase))
            {
                return 40;
            }

            return 0;
        }

        /// <summary>
        /// Looks up a field by exact key first, using the dictionary's own comparer, then by
        /// NormalizeToken, so "asset_id" finds "AssetID". With several normalized matches, the
        /// first in enumeration order wins. A present key with a null value still returns true.
        /// </summary>
        private static bool TryGetValue(IReadOnlyDictionary<string, object?> row, string field, out object? value)
        {
            if (row.TryGetValue(field, out value))
            {
                return true;
            }

            var normalized = NormalizeToken(field);
            foreach (var pair in row)
            {
                if (NormalizeToken(pair.Key) == normalized)
                {
                    value = pair.Value;
                    return true;
                }
            }

            value = null;
            return false;
        }

        /// <summary>
        /// isnull and isnotnull test the value itself. in and notin test membership through
        /// MatchesEquality; a non-list expected value makes in false and notin true. Every other
        /// operator is false when the expected value is null, notequals included. Comparison
        /// operators use Compare, so numeric text compares as numbers: "10 kg" equals 10, and "9"
        /// is less than "10".
        /// </summary>
        private static bool Matches(object? candidate, string op, object? expected)
        {
            var normalizedOp = NormalizeToken(op);
            if (normalizedOp == "isnull")
            {
                return candidate == null;
            }

            if (normalizedOp == "isnotnull")
            {
                return candidate != null;
            }

            if (normalizedOp is "in" or "notin")
            {
                var membershipMatched = TryGetMembershipValues(expected, out var values)
                    && values.Any(value => MatchesEquality(candidate, value));
                return normalizedOp == "in" ? membershipMatched : !membershipMatched;
            }

            if (expected == null)
            {
                return false;
            }

            var compareResult = Compare(candidate, expected);
            return normalizedOp switch
            {
                "equals" or "eq" => compareResult == 0,
                "notequals" or "ne" => compareResult != 0,
                "contains" => Convert.ToString(candidate, CultureInfo.InvariantCulture)?.Contains(Convert.ToString(expected, CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) == true,
                "startswith" => Convert.ToString(candidate, CultureInfo.InvariantCulture)?.StartsWith(Convert.ToString(expected, CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) == true,
                "greaterthan" or "gt" => compareResult > 0,
                "greaterthanorequal" or "gte" => compareResult >= 0,
                "lessthan" or "lt" => compareResult < 0,
                "lessthanorequal" or "lte" => compareResult <= 0,
                _ => false
            };
        }

        /// <summary>
        /// A null expected element matches only a null candidate; otherwise Compare decides.
        /// </summary>
        private static bool MatchesEquality(object? candidate, object? expected)
        {
            return expected == null ? candidate == null : Compare(candidate, expected) == 0;
        }

        private static bool IsMembershipOperator(string op)
        {
            return NormalizeToken(op) is "in" or "notin";
        }

        /// <summary>
        /// in and notin are never pushed down and are always evaluated in memory.
        /// </summary>
        private static bool IsPushdownSupportedCriterion(AssetQueryCriterion criterion)
        {
            return !IsMembershipOperator(criterion.Operator);
        }

        /// <summary>
        /// Accepts any non-string sequence as a value list; a string is rejected so that "abc" is
        /// not read as three characters.
        /// </summary>
        private static bool TryGetMembershipValues(object? value, out IReadOnlyList<object?> values)
        {
            if (value is IReadOnlyList<object?> readOnlyValues)
            {
                values = readOnlyValues;
                return true;
            }

            if (value is IEnumerable enumerable and not string)
            {
                values = enumerable.Cast<object?>().ToList();
                return true;
            }

            values = Array.Empty<object?>();
            return false;
        }

        /// <summary>
        /// Compares numerically when both sides parse as decimals. Otherwise it compares their
        /// invariant strings ordinally and case-insensitively, where null sorts before any text, so
        /// "a" comes before "B".
        /// </summary>
        private static int Compare(object? left, object? right)
        {
            if (TryDecimal(left, out var leftNumber) && TryDecimal(right, out var rightNumber))
            {
                return leftNumber.CompareTo(rightNumber);
            }

            return string.Compare(
                Convert.ToString(left, CultureInfo.InvariantCulture),
                Convert.ToString(right, CultureInfo.InvariantCulture),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Numeric CLR values go through their invariant string, so every integer and floating type
        /// ends as a decimal. A value that cannot parse, such as NaN or a double beyond decimal
        /// range, returns false and falls back to text comparison. Strings use their leading
        /// numeric part.
        /// </summary>
        private static bool TryDecimal(object? value, out decimal number)
        {
            switch (value)
            {
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal:
                    return decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out number);
                case string text:
                    return TryParseLeadingDecimal(text, out number);
                default:
                    number = 0m;
                    return false;
            }
        }

        /// <summary>
        /// Same as TryDecimal, except that strings use the stricter TryParseComputedDecimal.
        /// </summary>
        private static bool TryComputedDecimal(object? value, out decimal number)
        {
            switch (value)
            {
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal:
                    return decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out number);
                case string text:
                    return TryParseComputedDecimal(text, out number);
                default:
                    number = 0m;
                    return false;
            }
        }

        /// <summary>
        /// Accepts a sign, then digits, dots and commas, then optionally whitespace, a letter other
        /// than E or e, or %, and parses only the numeric prefix with thousands separators allowed.
        /// Examples: "12.5 psi" gives 12.5, "40%" gives 40 and "1,200" gives 1200, while "1e5",
        /// "3-4" and "abc" are rejected.
        /// </summary>
        private static bool TryParseComputedDecimal(string? value, out decimal number)
        {
            number = 0m;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var candidate = value.Trim();
            var index = 0;
            if (index < candidate.Length && (candidate[index] == '-' || candidate[index] == '+'))
            {
                index++;
            }

            var hasDigit = false;
            while (index < candidate.Length && (char.IsDigit(candidate[index]) || candidate[index] == '.' || candidate[index] == ','))
            {
                hasDigit |= char.IsDigit(candidate[index]);
                index++;
            }

            if (!hasDigit)
            {
                return false;
            }

            if (index < candidate.Length)
            {
                var next = candidate[index];
                if ((!char.IsWhiteSpace(next)
                        && !char.IsLetter(next)
                        && next != '%')
                    || next == 'E'
                    || next == 'e')
                {
                    return false;
                }
            }

            return decimal.TryParse(candidate.Substring(0, index), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Looser than TryParseComputedDecimal: whatever follows the numeric prefix is ignored, so
        /// "1e5" gives 1 and "3-4" gives 3. Blank text, or text with no digit before other
        /// characters, fails.
        /// </summary>
        private static bool TryParseLeadingDecimal(string? value, out decimal number)
        {
            number = 0m;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var text = value.Trim();
            var index = 0;
            if (index < text.Length && (text[index] == '-' || text[index] == '+'))
            {
                index++;
            }

            var hasDigit = false;
            while (index < text.Length && (char.IsDigit(text[index]) || text[index] == '.' || text[index] == ','))
            {
                hasDigit |= char.IsDigit(text[index]);
                index++;
            }

            if (!hasDigit)
            {
                return false;
            }

            return decimal.TryParse(text.Substring(0, index), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Joins the non-blank trimmed parts with dots, so ("Inspections", null, "main") gives
        /// "Inspections.main". Used as the case-insensitive key for a candidate's secondary row
        /// lists.
        /// </summary>
        private static string SecondaryKey(string? datasetType, string? datasetId, string? table)
        {
            return string.Join(".", new[] { datasetType, datasetId, table }
                .Where(part => !string.IsNullOrWhiteSpace(part))
                .Select(part => part!.Trim()));
        }

        /// <summary>
        /// Keeps only letters and digits, lowercased invariantly; null becomes empty. Example:
        /// "Greater-Than Or Equal" becomes "greaterthanorequal".
        /// </summary>
        private static string NormalizeToken(string? value)
        {
            return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }

        /// <summary>
        /// Per-asset working state for one query. It holds the primary row and caches of
        /// digital-twin values, secondary rows by SecondaryKey and computed values. It also
        /// collects warnings, provenance and a partial flag from every fetch made for it. The
        /// Ensure methods fill these caches lazily and only once, and ToQueryRow projects them for
        /// output.
        /// </summary>
        private sealed class CandidateAsset
        {
            public CandidateAsset(
                AssetQueryRequest request,
                IReadOnlyDictionary<string, object?> primary,
                int maxRowsScanned,
                IReadOnlyList<string> assetIdFieldCandidates)
            {
                Request = request;
                // Copied into a case-insensitive dictionary, so exact-key lookups in TryGetValue
                // ignore case whatever comparer the source row uses.
                Primary = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                foreach (var pair in primary)
                {
                    Primary[pair.Key] = pair.Value;
                }

                // The id is resolved from the request-specific candidate list. It is empty when no
                // field resolves, and an empty id makes every per-asset fetch for this candidate
                // return without loading anything.
                AssetId = ExtractAssetId(primary, assetIdFieldCandidates);
                MaxRowsScanned = maxRowsScanned;
            }

            public AssetQueryRequest Request { get; }
            public Dictionary<string, object?> Primary { get; }
            public Dictionary<string, object?> DigitalTwin { get; } = new(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, List<IReadOnlyDictionary<string, object?>>> SecondaryRows { get; } = new(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, object?> Computed { get; } = new(StringComparer.OrdinalIgnoreCase);
            public List<string> Warnings { get; } = new();
            public List<AssetDataProvenance> Provenance { get; } = new();
            public string AssetId { get; }
            /// <summary>
            /// Row cap for this candidate's own secondary reads.
            /// </summary>
            public int MaxRowsScanned { get; }
            /// <summary>
            /// Set by EnsureDigitalTwin or by the source-wide preload; once true, no further
            /// digital-twin fetch happens for this candidate.
            /// </summary>
            public bool DigitalTwinLoaded { get; set; }
            /// <summary>
            /// Raised when any fetch for this asset reports partial or truncated data; one partial
            /// scanned candidate makes the whole result partial.
            /// </summary>
            public bool Partial { get; set; }

            /// <summary>
            /// Projects only requested fields, so values fetched just for criteria or sort are left
            /// out. Secondary output is empty unless SecondaryFields is set, and it includes only
            /// keys that have rows and are named by a requested selection.
            /// </summary>
            public AssetQueryRow ToQueryRow()
            {
                return new AssetQueryRow
                {
                    AssetId = AssetId,
                    Primary = ProjectPrimary(),
                    DigitalTwin = ProjectFields(DigitalTwin, Request.DigitalTwinFields),
                    Secondary = Request.SecondaryFields == null
                        ? new Dictionary<string, IReadOnlyList<IReadOnlyDictionary<string, object?>>>(StringComparer.OrdinalIgnoreCase)
                        : SecondaryRows
                            .Where(pair => pair.Value.Count > 0 && HasSecondaryProjection(pair.Key))
                            .ToDictionary(
                                pair => pair.Key,
                                pair => (IReadOnlyList<IReadOnlyDictionary<string, object?>>)pair.Value.Select(row => ProjectSecondaryRow(pair.Key, row)).ToList(),
                                StringComparer.OrdinalIgnoreCase),
                    Computed = ProjectFields(Computed, Request.ComputedProjectionFields)
                };
            }

            /// <summary>
            /// With PrimaryFields null or empty the output is empty. If assetId was requested but
            /// the row had only another id column, such as FACILITYID, the resolved AssetId is
            /// filled in under assetId.
            /// </summary>
            private Dictionary<string, object?> ProjectPrimary()
            {
                var projected = ProjectFields(Primary, Request.PrimaryFields);
                if (IsRequested(Request.PrimaryFields, CanonicalSecondaryAssetIdField)
                    && !projected.ContainsKey(CanonicalSecondaryAssetIdField))
                {
                    projected[CanonicalSecondaryAssetIdField] = AssetId;
                }

                return projected;
            }

            /// <summary>
            /// Projects a row to the union of the field lists of every requested selection with
            /// this key; a selection without fields contributes nothing, so such a row projects
            /// empty.
            /// </summary>
            private Dictionary<string, object?> ProjectSecondaryRow(string key, IReadOnlyDictionary<string, object?> row)
            {
                var fields = Request.SecondaryFields!
                    .Where(selection => string.Equals(SecondaryKey(selection.DatasetType, selection.DatasetId, selection.Table), key, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(selection => selection.Fields ?? Array.Empty<string>())
                    .ToList();
                return ProjectFields(row, fields);
            }

            private bool HasSecondaryProjection(string key)
            {
                return Request.SecondaryFields?.Any(selection =>
                    string.Equals(SecondaryKey(selection.DatasetType, selection.DatasetId, selection.Table), key, StringComparison.OrdinalIgnoreCase)) == true;
            }

            /// <summary>
            /// Output keys use the source's own spelling when found by normalized match, so a
            /// request for "asset_id" returns the key "AssetID". Missing fields are simply absent.
            /// </summary>
            private static Dictionary<string, object?> ProjectFields(IReadOnlyDictionary<string, object?> source, IReadOnlyList<string>? fields)
            {
                var projected = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                if (fields == null || fields.Count == 0)
                {
                    return projected;
                }

                foreach (var field in fields.Where(field => !string.IsNullOrWhiteSpace(field)))
                {
                    if (TryGetPair(source, field, out var key, out var value))
                    {
                        projected[key] = value;
                    }
                }

                return projected;
            }

            private static bool IsRequested(IReadOnlyList<string>? fields, string field)
            {
                return fields?.Any(requested => string.Equals(requested, field, StringComparison.OrdinalIgnoreCase)) == true;
            }

            private static bool TryGetPair(IReadOnlyDictionary<string, object?> source, string field, out string key, out object? value)
            {
                if (source.TryGetValue(field, out value))
                {
                    key = field;
                    return true;
                }

                var normalized = NormalizeToken(field);
                foreach (var pair in source)
                {
                    if (NormalizeToken(pair.Key) == normalized)
                    {
                        key = pair.Key;
                        value = pair.Value;
                        return true;
                    }
                }

                key = string.Empty;
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Outcome of ResolveMatches, shared by Query and ResolveSelection: identity from the
        /// primary read, all scanned candidates, the ordered matches and the flags that make a
        /// result partial.
        /// </summary>
        private sealed class AssetQueryMatchResult
        {
            public bool Ready { get; init; }
            public string? Reason { get; init; }
            public string AssetDomain { get; init; } = string.Empty;
            public string AssetType { get; init; } = string.Empty;
            public int? AssetTypeId { get; init; }
            public string AssetTypeName { get; init; } = string.Empty;
            public string? LayerName { get; init; }
            public List<CandidateAsset> Scanned { get; init; } = new();
            public List<CandidateAsset> Matched { get; init; } = new();
            public List<AssetDataProvenance> Provenance { get; init; } = new();
            public List<string> Warnings { get; init; } = new();
            public bool PrimaryTruncated { get; init; }
            public bool StoppedAfterPageProbe { get; init; }
            /// <summary>
            /// Partial when the primary read hit its cap, when matching stopped after the page
            /// probe, or when any scanned candidate saw partial data.
            /// </summary>
            public bool SourcePartial
                => PrimaryTruncated
                    || StoppedAfterPageProbe
                    || Scanned.Any(candidate => candidate.Partial);

            public static AssetQueryMatchResult FromAttributes(AssetAttributesResult attributes, List<CandidateAsset> scanned, List<CandidateAsset> matched, bool stoppedAfterPageProbe)
            {
                return new AssetQueryMatchResult
                {
                    Ready = true,
                    AssetDomain = attributes.AssetDomain,
                    AssetType = attributes.AssetType,
                    AssetTypeId = attributes.AssetTypeId,
                    AssetTypeName = attributes.AssetTypeName,
                    LayerName = attributes.LayerName,
                    PrimaryTruncated = attributes.Truncated,
                    StoppedAfterPageProbe = stoppedAfterPageProbe,
                    Scanned = scanned,
                    Matched = matched,
                    Provenance = attributes.Provenance,
                    Warnings = attributes.Warnings
                };
            }

            /// <summary>
            /// Failure without primary metadata, used for validation, preload, evaluation and sort
            /// failures.
            /// </summary>
            public static AssetQueryMatchResult NotReady(string? assetDomain, string? assetType, string reason)
            {
                return new AssetQueryMatchResult
                {
                    Ready = false,
                    Reason = reason,
                    AssetDomain = assetDomain ?? string.Empty,
                    AssetType = assetType
                };
            }

            /// <summary>
            /// Failure that keeps the primary read's metadata, provenance and warnings.
            /// </summary>
            public static AssetQueryMatchResult NotReady(AssetAttributesResult attributes)
            {
                return new AssetQueryMatchResult
                {
                    Ready = false,
                    Reason = attributes.Reason,
                    AssetDomain = attributes.AssetDomain,
                    AssetType = attributes.AssetType,
                    AssetTypeId = attributes.AssetTypeId,
                    AssetTypeName = attributes.AssetTypeName,
                    LayerName = attributes.LayerName,
                    Provenance = attributes.Provenance,
                    Warnings = attributes.Warnings
                };
            }
        }
    }
}
