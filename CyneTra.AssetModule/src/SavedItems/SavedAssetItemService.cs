/*
 * Reads the active project's saved selections and saved queries through the AssetService instance
 * and returns them as listing and resolve results wrapped in SavedAssetItemResult. Every public
 * entry point first calls ResolveContext, which picks water or sewer from AssetRegInfo and rejects
 * a request for the other domain. That context then decides which asset type ids are enumerated,
 * matched and named. Selections resolve from stored per-type asset lists, while queries are
 * evaluated through AssetModule.GetNestedQueryIDSet and then joined to layer object ids. Caller
 * mistakes come back as Invalid, missing state or data as NotReady, and per-item read problems
 * during listing as warnings inside a success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule.SavedItems;

public sealed class SavedAssetItemService : ISavedAssetItemService
{
    /// <summary>
    /// Lists every saved selection file as summary info. One unreadable selection becomes a warning
    /// rather than failing the whole listing.
    /// </summary>
    public SavedAssetItemResult<SavedAssetSelectionRegistry> ListSavedSelections(string? assetDomain)
    {
        var context = ResolveContext(assetDomain);
        if (!context.Ready)
        {
            return SavedAssetItemResult<SavedAssetSelectionRegistry>.NotReady(context.Reason);
        }

        var assetService = CyneTra.Application.AssetService.GetInstance();
        string[] selectationFiles;
        try
        {
            // A null file list is treated as no selections. A throwing call turns into NotReady
            // with the exception message.
            selectationFiles = assetService.GetSelectionFiles() ?? Array.Empty<string>();
        }
        catch (Exception ex)
        {
            return SavedAssetItemResult<SavedAssetSelectionRegistry>.NotReady(
                $"Saved selections could not be listed. {ex.Message}");
        }

        var selections = new List<SavedAssetSelectionInfo>();
        var warnings = new List<SavedAssetSelectionWarning>();
        foreach (var selectionPath in selectationFiles)
        {
            // The selection is addressed by its file name without directory or extension. For
            // example, a path ending in "Main.sel" yields "Main".
            var selectionName = Path.GetFileNameWithoutExtension(selectionPath);
            if (string.IsNullOrWhiteSpace(selectionName))
            {
                continue;
            }

            // The try covers a single selection, so an exception records a warning and the loop
            // moves on to the next file.
            try
            {
                var info = BuildSelectionInfo(assetService, context, selectionName);
                if (info is null)
                {
                    warnings.Add(new SavedAssetSelectionWarning(
                        selectionName,
                        "The saved selection is listed but could not be read."));
                    continue;
                }

                selections.Add(info);
            }
            catch (Exception ex)
            {
                warnings.Add(new SavedAssetSelectionWarning(
                    selectionName,
                    $"The saved selection could not be read. {ex.Message}"));
            }
        }

        // Sorting puts tagged selections first, because true sorts after false and the order is
        // descending. They follow by tag, then by name, both case-insensitive. For example, tags
        // "b", none and "A" come out as "A", "b", then the untagged one.
        return SavedAssetItemResult<SavedAssetSelectionRegistry>.Success(new SavedAssetSelectionRegistry(
            context.AssetDomain,
            selections
                .OrderByDescending(item => !string.IsNullOrEmpty(item.Tag))
                .ThenBy(item => item.Tag, StringComparer.OrdinalIgnoreCase)
                .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                .ToList(),
            warnings,
            Provenance(
                "AssetService.GetSelectionFiles",
                "AssetService.GetSelectionInfo")));
    }

    /// <summary>
    /// Resolves one saved selection into per-asset refs, optionally limited to one asset type.
    /// </summary>
    public SavedAssetItemResult<SavedAssetResolveResult> ResolveSavedSelection(
        string? assetDomain,
        string? selectionName,
        string? assetType = null)
    {
        // Name validation runs before the context check. A path-like name is reported as Invalid
        // even when the project is not ready.
        if (!IsSafeSavedSelectionName(selectionName))
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.Invalid(
                "selectionName must be a saved selection name, not a path.");
        }

        var context = ResolveContext(assetDomain);
        if (!context.Ready)
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.NotReady(context.Reason);
        }

        // Trim is applied here and again for the refs and the result name. The untrimmed value
        // only appears in the not-available message.
        var info = CyneTra.Application.AssetService.GetInstance().GetSelectionInfo(selectionName.Trim());
        if (info is null)
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.NotReady(
                $"Saved selection '{selectionName}' is not available.");
        }

        // A blank assetType passes with a null id, which BuildSelectionRefs reads as every type in
        // the domain.
        if (!TryResolveAssetType(context, assetType, out var assetTypeId, out var invalidReason))
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.Invalid(invalidReason ?? "Invalid assetType.");
        }

        var refs = BuildSelectionRefs(context, info, selectionName.Trim(), assetTypeId).ToList();
        return SavedAssetItemResult<SavedAssetResolveResult>.Success(new SavedAssetResolveResult(
            true,
            null,
            "savedSelection",
            selectionName.Trim(),
            context.AssetDomain,
            refs,
            Provenance("AssetService.GetSelectionInfo", "SelectionInfo.AssetSelection")));
    }

    /// <summary>
    /// Returns the raw SelectionInfo under the same name and context checks as
    /// ResolveSavedSelection, without building refs.
    /// </summary>
    public SavedAssetItemResult<CyneTra.Core.Info.SelectionInfo> ResolveSavedSelectionInfo(
        string? assetDomain,
        string? selectionName)
    {
        if (!IsSafeSavedSelectionName(selectionName))
        {
            return SavedAssetItemResult<CyneTra.Core.Info.SelectionInfo>.Invalid(
                "selectionName must be a saved selection name, not a path.");
        }

        var context = ResolveContext(assetDomain);
        if (!context.Ready)
        {
            return SavedAssetItemResult<CyneTra.Core.Info.SelectionInfo>.NotReady(context.Reason);
        }

        var info = CyneTra.Application.AssetService.GetInstance().GetSelectionInfo(selectionName.Trim());
        if (info is null)
        {
            return SavedAssetItemResult<CyneTra.Core.Info.SelectionInfo>.NotReady(
                $"Saved selection '{selectionName}' is not available.");
        }

        return SavedAssetItemResult<CyneTra.Core.Info.SelectionInfo>.Success(info);
    }

    /// <summary>
    /// Lists saved queries that belong to the active domain. Queries of the other domain are
    /// filtered out rather than reported.
    /// </summary>
    public SavedAssetItemResult<SavedAssetQueryRegistry> ListSavedQueries(string? assetDomain)
    {
        var context = ResolveContext(assetDomain);
        if (!context.Ready)
        {
            return SavedAssetItemResult<SavedAssetQueryRegistry>.NotReady(context.Reason);
        }

        var queries = CyneTra.Application.AssetService.GetInstance().GetQueryInfos();
        if (queries is null)
        {
            return SavedAssetItemResult<SavedAssetQueryRegistry>.NotReady(
                "Saved queries could not be read.");
        }

        // A null query name becomes an empty string. Ordering is by Parent and then Name,
        // case-insensitive. StringComparer places null parents before any text.
        var infos = queries
            .Where(query => MatchesAssetDomain(context, query.AssetType))
            .Select(query => new SavedAssetQueryInfo(
                query.Name ?? string.Empty,
                query.Parent,
                context.AssetDomain,
                AssetTypeName(context, query.AssetType),
                query.AssetType,
                query.DataSourceType.ToString(),
                query.Field1,
                query.FieldOperation1.ToString(),
                query.CompareValue1,
                query.IsAnd,
                query.Field2,
                query.FieldOperation2.ToString(),
                query.CompareValue2,
                query.ActiveOnly,
                query.UseExpression,
                query.Expression,
                query.Comment,
                true,
                ""))
            .OrderBy(item => item.Parent, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return SavedAssetItemResult<SavedAssetQueryRegistry>.Success(new SavedAssetQueryRegistry(
            context.AssetDomain,
            infos,
            Provenance("AssetService.GetQueryInfos", "QueryInfo")));
    }

    /// <summary>
    /// Blocks on the asynchronous version until it completes.
    /// </summary>
    public SavedAssetItemResult<SavedAssetResolveResult> ResolveSavedQuery(
        string? assetDomain,
        string? queryName)
    {
        return ResolveSavedQueryAsync(assetDomain, queryName).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Looks the query up by name, ignoring case, then hands it to the private overload. That
    /// overload re-runs ResolveContext and adds the domain check. A null queryName only matches a
    /// query whose Name is also null.
    /// </summary>
    public async Task<SavedAssetItemResult<SavedAssetResolveResult>> ResolveSavedQueryAsync(
        string? assetDomain,
        string? queryName)
    {
        var context = ResolveContext(assetDomain);
        if (!context.Ready)
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.NotReady(context.Reason);
        }

        var queries = CyneTra.Application.AssetService.GetInstance().GetQueryInfos();
        if (queries is null)
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.NotReady(
                "Saved queries could not be read.");
        }

        var query = queries.FirstOrDefault(candidate =>
            string.Equals(candidate.Name, queryName, StringComparison.OrdinalIgnoreCase));
        if (query is null)
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.NotReady(
                $"Saved query '{queryName}' is not available.");
        }

        // The caller's queryName, not the stored Name, is passed on for use in messages.
        return await ResolveSavedQueryAsync(assetDomain, query, queryName);
    }

    /// <summary>
    /// Takes a query object directly. A null query becomes NotReady in the private overload with an
    /// empty name in the message.
    /// </summary>
    public Task<SavedAssetItemResult<SavedAssetResolveResult>> ResolveSavedQueryAsync(
        string? assetDomain,
        CyneTra.Core.Info.QueryInfo query)
    {
        return ResolveSavedQueryAsync(assetDomain, query, query?.Name ?? string.Empty);
    }

    /// <summary>
    /// Shared core for both public query overloads. The domain must match before the query is
    /// evaluated.
    /// </summary>
    private async Task<SavedAssetItemResult<SavedAssetResolveResult>> ResolveSavedQueryAsync(
        string? assetDomain,
        CyneTra.Core.Info.QueryInfo? query,
        string? queryName)
    {
        var context = ResolveContext(assetDomain);
        if (!context.Ready)
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.NotReady(context.Reason);
        }

        if (query is null)
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.NotReady(
                $"Saved query '{queryName}' is not available.");
        }

        // This is needed because a query found by name may target the other domain's asset type
        // range.
        if (!MatchesAssetDomain(context, query.AssetType))
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.NotReady(
                $"Saved query '{queryName}' is not a {context.AssetDomain} query.");
        }

        // A null id set means evaluation failed. An empty set is not null, so it resolves to a
        // success with no refs.
        var ids = await AssetModule.GetNestedQueryIDSet(query, "");
        if (ids is null)
        {
            return SavedAssetItemResult<SavedAssetResolveResult>.NotReady(
                $"Saved query '{queryName}' could not be evaluated against the active {context.AssetDomain} model.");
        }

        return SavedAssetItemResult<SavedAssetResolveResult>.Success(
            BuildQueryResolveResult(context, query, queryName, ids));
    }

    /// <summary>
    /// Same lookup and domain check as ResolveSavedQueryAsync, but returns the QueryInfo without
    /// evaluating it.
    /// </summary>
    public SavedAssetItemResult<CyneTra.Core.Info.QueryInfo> ResolveSavedQueryInfo(
        string? assetDomain,
        string? queryName)
    {
        var context = ResolveContext(assetDomain);
        if (!context.Ready)
        {
            return SavedAssetItemResult<CyneTra.Core.Info.QueryInfo>.NotReady(context.Reason);
        }

        var queries = CyneTra.Application.AssetService.GetInstance().GetQueryInfos();
        if (queries is null)
        {
            return SavedAssetItemResult<CyneTra.Core.Info.QueryInfo>.NotReady(
                "Saved queries could not be read.");
        }

        var query = queries.FirstOrDefault(candidate =>
            string.Equals(candidate.Name, queryName, StringComparison.OrdinalIgnoreCase));
        if (query is null)
        {
            return SavedAssetItemResult<CyneTra.Core.Info.QueryInfo>.NotReady(
                $"Saved query '{queryName}' is not available.");
        }

        if (!MatchesAssetDomain(context, query.AssetType))
        {
            return SavedAssetItemResult<CyneTra.Core.Info.QueryInfo>.NotReady(
                $"Saved query '{queryName}' is not a {context.AssetDomain} query.");
        }

        return SavedAssetItemResult<CyneTra.Core.Info.QueryInfo>.Success(query);
    }

    /// <summary>
    /// Returns null when the service has no info for the name, and the caller turns that into a
    /// warning.
    /// </summary>
    private static SavedAssetSelectionInfo? BuildSelectionInfo(
        CyneTra.Application.AssetService service,
        SavedAssetContext context,
        string name)
    {
        var info = service.GetSelectionInfo(name);
        if (info is null)
        {
            return null;
        }

        // Counts assets per domain type and drops types with zero or no selection. The total is
        // the sum of what remains. For example, per-type counts 3, 0 and 2 keep two entries and
        // give a total of 5.
        var counts = AssetTypeIds(context)
            .Select(assetTypeId => new SavedAssetSelectionCount(
                AssetTypeName(context, assetTypeId),
                assetTypeId,
                info.GetAssetSelection(assetTypeId)?.Count ?? 0))
            .Where(count => count.Count > 0)
            .ToList();

        return new SavedAssetSelectionInfo(
            name,
            info.Comment ?? null,
            info.Tag ?? null,
            context.AssetDomain,
            counts.Sum(count => count.Count),
            counts);
    }

    /// <summary>
    /// Lazily yields one ref per selected asset, walking types in ascending id order. When
    /// requestedAssetTypeId is set, only that type contributes.
    /// </summary>
    private static IEnumerable<SavedAssetRef> BuildSelectionRefs(
        SavedAssetContext context,
        CyneTra.Core.Info.SelectionInfo info,
        string selectionName,
        int? requestedAssetTypeId)
    {
        foreach (var assetTypeId in AssetTypeIds(context))
        {
            var assetTypeName = AssetTypeName(context, assetTypeId);
            if (requestedAssetTypeId.HasValue && requestedAssetTypeId.Value != assetTypeId)
            {
                continue;
            }

            // A type with no stored selection is skipped instead of producing an empty group.
            var selected = info.GetAssetSelection(assetTypeId);
            if (selected is null)
            {
                continue;
            }

            foreach (var item in selected)
            {
                yield return new SavedAssetRef(
                    selectionName,
                    context.AssetDomain,
                    assetTypeName,
                    assetTypeId,
                    item.assetId,
                    item.objectId,
                    item.assetId,
                    info.Tag,
                    info.Comment,
                    "SelectionInfo.AssetSelection");
            }
        }
    }

    /// <summary>
    /// Turns an evaluated id set into refs, sorted case-insensitively. Every ref carries the
    /// query's single asset type.
    /// </summary>
    private static SavedAssetResolveResult BuildQueryResolveResult(
        SavedAssetContext context,
        CyneTra.Core.Info.QueryInfo query,
        string? queryName,
        IEnumerable<string> ids)
    {
        // The object id lookup is built once for the whole set. An id missing from it gets a null
        // object id in its ref.
        var objectIdsByAssetId = BuildObjectIdsByAssetId(context, query.AssetType, ids);
        var refs = ids
            .OrderBy(id => id, StringComparer.OrdinalIgnoreCase)
            .Select(id => new SavedAssetRef(
                query.Name ?? queryName,
                context.AssetDomain,
                AssetTypeName(context, query.AssetType),
                query.AssetType,
                id,
                objectIdsByAssetId.TryGetValue(id, out var objectId) ? objectId : null,
                id,
                null,
                query.Comment,
                QuerySource(query),
                query.DataSourceType.ToString()))
            .ToList();

        return new SavedAssetResolveResult(
            true,
            null,
            "savedQuery",
            query.Name ?? queryName,
            context.AssetDomain,
            refs,
            Provenance("AssetService.GetQueryInfos", "AssetModule.GetNestedQueryIDSet", QuerySource(query)));
    }

    /// <summary>
    /// Maps asset ids to layer object ids for the requested ids only. When the ids are blank or the
    /// mapping, ID field, layer or layer list is unavailable, it returns an empty dictionary, so
    /// refs still build.
    /// </summary>
    private static IReadOnlyDictionary<string, long> BuildObjectIdsByAssetId(
        SavedAssetContext context,
        int assetType,
        IEnumerable<string> ids)
    {
        // Blank ids are ignored, and matching is ordinal, so "A1" and "a1" are different keys.
        var requestedIds = ids.Where(id => !string.IsNullOrWhiteSpace(id)).ToHashSet(StringComparer.Ordinal);
        if (requestedIds.Count == 0)
        {
            return new Dictionary<string, long>(StringComparer.Ordinal);
        }

        var mapping = CyneTra.Application.AssetService.GetInstance().AssetRegInfo?.LayerMappingInfo(assetType);
        if (mapping is null || string.IsNullOrWhiteSpace(mapping.IDField))
        {
            return new Dictionary<string, long>(StringComparer.Ordinal);
        }

        var layer = AssetModule.GetAssetLayer(assetType);
        if (layer is null)
        {
            return new Dictionary<string, long>(StringComparer.Ordinal);
        }

        // Reads the layer's id list synchronously and blocks this call until it completes.
        var assetIds = LayerWrapper.GetAssetSelectionList(layer, mapping.IDField, true).GetAwaiter().GetResult();
        if (assetIds is null || assetIds.Count == 0)
        {
            return new Dictionary<string, long>(StringComparer.Ordinal);
        }

        // When one asset id appears on several features, the first ObjectID in the list is kept.
        return assetIds
            .Where(item => requestedIds.Contains(item.AssetID))
            .GroupBy(item => item.AssetID, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First().ObjectID, StringComparer.Ordinal);
    }

    /// <summary>
    /// Derives the domain from the active project rather than from the request. A blank requested
    /// domain accepts whichever domain is active. A different one fails, compared without case:
    /// with water active, "WATER" passes, while "sewer" yields NotReady with "Active project asset
    /// domain is water, not sewer."
    /// </summary>
    private static SavedAssetContext ResolveContext(string? requestedDomain)
    {
        var service = CyneTra.Application.AssetService.GetInstance();
        if (service?.AssetRegInfo is null)
        {
            return SavedAssetContext.NotReady("AssetService.AssetRegInfo is not available.");
        }

        var isWater = service.AssetRegInfo.IsWater();
        var assetDomain = isWater ? "water" : "sewer";
        if (!string.IsNullOrWhiteSpace(requestedDomain) &&
            !string.Equals(requestedDomain, assetDomain, StringComparison.OrdinalIgnoreCase))
        {
            return SavedAssetContext.NotReady(
                $"Active project asset domain is {assetDomain}, not {requestedDomain}.");
        }

        return SavedAssetContext.CreateReady(assetDomain, isWater);
    }

    /// <summary>
    /// Accepts either the numeric id or the enum name, ignoring case. Returns true with a null id
    /// for a blank input. For example, "7" matches id 7 only if 7 lies inside the domain's range.
    /// </summary>
    private static bool TryResolveAssetType(
        SavedAssetContext context,
        string? assetType,
        out int? assetTypeId,
        out string? invalidReason)
    {
        assetTypeId = null;
        invalidReason = null;
        if (string.IsNullOrWhiteSpace(assetType))
        {
            return true;
        }

        foreach (var candidate in AssetTypeIds(context))
        {
            if (string.Equals(assetType, candidate.ToString(), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(assetType, AssetTypeName(context, candidate), StringComparison.OrdinalIgnoreCase))
            {
                assetTypeId = candidate;
                return true;
            }
        }

        invalidReason = $"Unknown {context.AssetDomain} assetType '{assetType}'.";
        return false;
    }

    /// <summary>
    /// Accepts a bare name only. It rejects null or blank names, rooted paths, "." and "..", any
    /// directory or volume separator, and control characters. For example, "Main" passes and
    /// "sub/Main" fails.
    /// </summary>
    private static bool IsSafeSavedSelectionName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        var trimmed = name.Trim();
        return !Path.IsPathRooted(trimmed) &&
               !string.Equals(trimmed, ".", StringComparison.Ordinal) &&
               !string.Equals(trimmed, "..", StringComparison.Ordinal) &&
               !trimmed.Contains(Path.DirectorySeparatorChar) &&
               !trimmed.Contains(Path.AltDirectorySeparatorChar) &&
               !trimmed.Contains(Path.VolumeSeparatorChar) &&
               !trimmed.Any(char.IsControl);
    }

    /// <summary>
    /// Uses the same inclusive bounds as AssetTypeIds, so a type that passes here is also
    /// enumerated and named there.
    /// </summary>
    private static bool MatchesAssetDomain(SavedAssetContext context, int assetType)
    {
        return context.IsWater
            ? assetType is >= (int)CyneTra.Core.Common.WaterAssetType.DWTASS and <= (int)CyneTra.Core.Common.WaterAssetType.DWTTRMTP
            : assetType is >= (int)CyneTra.Core.Common.SewerAssetType.SWRGMH and <= (int)CyneTra.Core.Common.SewerAssetType.SWRSILTTRAP;
    }

    /// <summary>
    /// Yields every integer between the domain's first and last enum members inclusive, including
    /// values that have no enum name.
    /// </summary>
    private static IEnumerable<int> AssetTypeIds(SavedAssetContext context)
    {
        if (context.IsWater)
        {
            for (var assetType = (int)CyneTra.Core.Common.WaterAssetType.DWTASS;
                 assetType <= (int)CyneTra.Core.Common.WaterAssetType.DWTTRMTP;
                 assetType++)
            {
                yield return assetType;
            }

            yield break;
        }

        for (var assetType = (int)CyneTra.Core.Common.SewerAssetType.SWRGMH;
             assetType <= (int)CyneTra.Core.Common.SewerAssetType.SWRSILTTRAP;
             assetType++)
        {
            yield return assetType;
        }
    }

    /// <summary>
    /// Falls back to the number as text when the enum has no member for that value.
    /// </summary>
    private static string AssetTypeName(SavedAssetContext context, int assetTypeId)
    {
        return context.IsWater
            ? Enum.GetName(typeof(CyneTra.Core.Common.WaterAssetType), assetTypeId) ?? assetTypeId.ToString()
            : Enum.GetName(typeof(CyneTra.Core.Common.SewerAssetType), assetTypeId) ?? assetTypeId.ToString();
    }

    /// <summary>
    /// Drops blank sources and labels each remaining one with the same fixed description.
    /// </summary>
    private static IReadOnlyList<SavedAssetSourceProvenance> Provenance(params string[] sources)
    {
        return sources
            .Where(source => !string.IsNullOrWhiteSpace(source))
            .Select(source => new SavedAssetSourceProvenance(source, "Saved asset item source"))
            .ToList();
    }

    /// <summary>
    /// Maps the query's data source to the label used both in its refs and in the provenance list.
    /// Unlisted data source types fall back to their enum text.
    /// </summary>
    private static string QuerySource(CyneTra.Core.Info.QueryInfo query)
    {
        return query.DataSourceType switch
        {
            CyneTra.Core.Rehab.DataSourceType.AssetInfo => "LayerWrapper.GetSearchIDList",
            CyneTra.Core.Rehab.DataSourceType.Inspection => "AssetService inspection data",
            CyneTra.Core.Rehab.DataSourceType.RUL => "AssetService.GetRULResults",
            CyneTra.Core.Rehab.DataSourceType.Risk => "AssetService.GetRiskResults",
            _ => query.DataSourceType.ToString()
        };
    }
}
