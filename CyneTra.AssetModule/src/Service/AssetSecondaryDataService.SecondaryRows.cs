/*
 * Builds the paged row result for one asset's secondary data and the field metadata that describes
 * those rows. RowsResultCore runs the rows through asset scoping, in-memory filters, projection
 * and paging in that order, and returns a not-ready result from the first step that reports an
 * error. Asset scoping picks an identity column, first by alias and then by a name score, and
 * keeps rows whose value matches the asset id as a case-insensitive invariant-culture string.
 * Field metadata comes from reflecting a source type's public properties, merged with display-card
 * entries: card fields come first and the remaining properties are appended as hidden.
 */
using CyneTra.Core;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CyneTra.AssetModule.Service;

public sealed partial class AssetSecondaryDataService
{
    /// <summary>
    /// The steps run in a fixed order: scope, filter, project, then page. Filters and projection
    /// therefore only see rows belonging to the requested asset, and the offset and limit apply to
    /// rows that have already been filtered.
    /// </summary>
    private AssetSecondaryRowsResult RowsResultCore(
        AssetSecondarySourceContext context,
        AssetSecondaryRowsRequest request,
        string datasetType,
        string table,
        string sourceName,
        List<AssetFieldMetadata> fields,
        List<IReadOnlyDictionary<string, object>> rows,
        int offset,
        int limit,
        bool rowsAlreadyPaged,
        int? totalAvailableOverride)
    {
        // Only a scoping error passes the table name through to the not-ready result; the later
        // error paths pass null.
        var scopedRows = ScopeRowsToAsset(datasetType, table, rows, fields, request.AssetId, out var scopeError);
        if (scopeError != null)
            return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, scopeError, request.DatasetId, table);

        // The set is built case-insensitively from the metadata names only, not from row keys, and
        // is handed to the filter step.
        var fieldSet = fields.Select(field => field.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var matchedRows = ApplyInMemoryFilters(scopedRows, fieldSet, request.Filters, out var filterError);
        if (filterError != null)
            return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, filterError, request.DatasetId, null);

        // The projection is resolved against both the metadata and the rows that survived
        // filtering. It is then applied in a separate step that reuses the same error variable, so
        // each error check covers only the call just before it.
        var selectedFields = ResolveProjection(request, fields, matchedRows, out var projectionError);
        if (projectionError != null)
            return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, projectionError, request.DatasetId, null);

        var projectedRows = ProjectFields(matchedRows, selectedFields, out projectionError);
        if (projectionError != null)
            return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit, projectionError, request.DatasetId, null);

        // When the source has already applied the offset, skipping again here would drop a second
        // page's worth of rows.
        var pagedRows = rowsAlreadyPaged ? projectedRows : projectedRows.Skip(offset);
        // One extra row is taken to detect whether more exist. For example, with limit 10 and 11
        // rows left after the offset, 11 are read, truncated becomes true, and the list is cut
        // back to 10. With exactly 10 rows left, truncated stays false.
        var returnedRows = IsUnlimitedLimit(limit)
            ? pagedRows.ToList()
            : pagedRows.Take(limit + 1).ToList();
        var truncated = !IsUnlimitedLimit(limit) && returnedRows.Count > limit;
        if (truncated)
            returnedRows = returnedRows.Take(limit).ToList();

        // An empty page for a named asset is reported as not ready rather than as an empty
        // success. This also happens when filters remove every row or when the offset lies past
        // the last row.
        if (returnedRows.Count == 0 && !string.IsNullOrWhiteSpace(request.AssetId))
        {
            return NotReadyRows(request.AssetDomain, request.AssetType, datasetType, request.AssetId, offset, limit,
                $"No {datasetType} secondary data is available for asset '{request.AssetId}'.", request.DatasetId, null);
        }

        // For risk and rehab datasets with a blank requested dataset id, the id is resolved from
        // the source; every other case echoes the request's value. Without an override,
        // TotalAvailable counts the projected rows before the offset was skipped. Partial always
        // mirrors Truncated, and the warning text depends on whether the total came from an
        // override.
        var result = new AssetSecondaryRowsResult
        {
            Ready = true,
            AssetDomain = context.AssetDomain,
            AssetType = context.AssetType,
            AssetTypeId = context.AssetTypeId,
            AssetTypeName = context.AssetTypeName,
            AssetId = request.AssetId,
            DatasetType = datasetType,
            DatasetId = datasetType is RiskDataset or RehabDataset && string.IsNullOrWhiteSpace(request.DatasetId)
                ? _source.GetResolvedDatasetId(context, datasetType, null)
                : request.DatasetId,
            Table = table,
            SourceName = sourceName,
            Offset = offset,
            Limit = limit,
            TotalAvailable = totalAvailableOverride ?? projectedRows.Count,
            Returned = returnedRows.Count,
            Truncated = truncated,
            Partial = truncated,
            Rows = returnedRows,
            Fields = SelectFieldMetadata(fields, selectedFields),
            Provenance = BuildRowsProvenance(datasetType, table, request.DatasetId, sourceName),
            Warnings = truncated
                ? totalAvailableOverride.HasValue
                    ? new List<string> { "partial=true means more source rows exist." }
                    : new List<string> { "totalAvailable is the bounded rows scanned before pagination; partial=true means more source rows may exist." }
                : new List<string>()
        };
        return result;
    }

    /// <summary>
    /// A blank asset id, or a dataset/table pair that is not scoped, returns the input list itself.
    /// The error path with an empty list can only be reached for the inspection, LOF, COF, risk and
    /// rehab branches. That is because the default branch of ShouldScopeRowsToAsset already
    /// requires an identity field.
    /// </summary>
    private static List<IReadOnlyDictionary<string, object>> ScopeRowsToAsset(
        string datasetType,
        string table,
        List<IReadOnlyDictionary<string, object>> rows,
        IReadOnlyList<AssetFieldMetadata> fields,
        string assetId,
        out string error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(assetId))
            return rows;

        var assetIdField = ResolveAssetIdField(rows, fields);
        if (!ShouldScopeRowsToAsset(datasetType, table, assetIdField))
            return rows;

        if (assetIdField == null)
        {
            error = $"Secondary rows cannot be scoped to asset '{assetId}' because the source does not expose an asset identity field.";
            return new List<IReadOnlyDictionary<string, object>>();
        }

        // Values are converted with the invariant culture and compared ignoring case, so a numeric
        // 42 matches "42". A row without the identity field is dropped.
        return rows.Where(row =>
                TryGetRowValue(row, assetIdField, out var value) &&
                string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), assetId, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// The table is first normalized with the resolver for its dataset type, then checked against
    /// that dataset's asset-level tables. Datasets not named here are scoped whenever the table is
    /// not in the source-wide list and an identity field was found.
    /// </summary>
    private static bool ShouldScopeRowsToAsset(string datasetType, string table, string assetIdField)
    {
        var normalizedDataset = NormalizeDatasetType(datasetType);
        var normalizedTable = normalizedDataset switch
        {
            "inspection" => ResolveInspectionTable(table),
            LofDataset or CofDataset => ResolveLofCofTable(table),
            RiskDataset => ResolveRiskTable(table),
            RehabDataset => ResolveRehabTable(table),
            _ => NormalizeSecondaryTable(normalizedDataset, table)
        };

        return normalizedDataset switch
        {
            "inspection" => normalizedTable == "inspection",
            LofDataset or CofDataset => normalizedTable == ResultTable,
            RiskDataset => normalizedTable is ResultTable or AssetBuildUpTable,
            RehabDataset => normalizedTable is ResultTable or TraceTable or PathTable,
            _ => !IsSourceWideSecondaryTable(normalizedTable) && assetIdField != null
        };
    }

    /// <summary>
    /// The table name is normalized before it is compared. A match means the default branch of
    /// ShouldScopeRowsToAsset never filters this table by asset.
    /// </summary>
    private static bool IsSourceWideSecondaryTable(string table)
    {
        return NormalizeToken(table) switch
        {
            "configuration" or DefinitionTable or ClassesTable or ComponentsTable or MatrixTable or NodesTable
                or ConnectorsTable or DiagramTable or "options" => true,
            _ => false
        };
    }

    /// <summary>
    /// Candidates are the metadata names followed by every key of every row, deduplicated ignoring
    /// case. The first spelling seen is kept, so metadata spelling wins over row spelling. An exact
    /// alias match is tried first, in alias order, so the alias list order sets priority.
    /// </summary>
    private static string ResolveAssetIdField(
        IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
        IReadOnlyList<AssetFieldMetadata> fields)
    {
        var candidateFields = fields.Select(field => field.Name)
            .Concat(rows.SelectMany(row => row.Keys))
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        foreach (var candidate in AssetIdentityFieldAliases)
        {
            var exact = candidateFields.FirstOrDefault(name => string.Equals(name, candidate, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
                return exact;
        }

        // Grouping before ToDictionary keeps duplicate metadata names from throwing; the first
        // entry per name is used.
        var metadataByName = fields
            .GroupBy(field => field.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        // In the fallback, the highest score wins and ties are broken by name in ascending order.
        // Null is returned when no candidate scores above zero.
        return candidateFields
            .Select(name => new
            {
                Name = name,
                Score = metadataByName.TryGetValue(name, out var metadata)
                    ? ScoreAssetIdentityField(name, metadata)
                    : ScoreAssetIdentityField(name, null)
            })
            .Where(item => item.Score > 0)
            .OrderByDescending(item => item.Score)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .Select(item => item.Name)
            .FirstOrDefault();
    }

    /// <summary>
    /// Scores fall in fixed bands. A name that normalizes exactly to "assetid" scores 100, and one
    /// whose normalized token ends in "assetid" scores 90. A display name doing either scores 85,
    /// and a match against any normalized alias scores 80. Everything else scores 0 and is excluded
    /// by the caller.
    /// </summary>
    private static int ScoreAssetIdentityField(string name, AssetFieldMetadata metadata)
    {
        var normalizedName = NormalizeToken(name);
        if (normalizedName == "assetid")
            return 100;
        if (normalizedName.EndsWith("assetid", StringComparison.OrdinalIgnoreCase))
            return 90;

        var normalizedDisplay = NormalizeToken(metadata?.DisplayName);
        if (normalizedDisplay == "assetid" || normalizedDisplay.EndsWith("assetid", StringComparison.OrdinalIgnoreCase))
            return 85;

        if (AssetIdentityFieldAliases.Any(alias => NormalizeToken(alias) == normalizedName))
            return 80;

        return 0;
    }

    /// <summary>
    /// The direct lookup uses the row dictionary's own key comparer. If it misses, a linear scan
    /// compares normalized tokens, so keys differing only in what NormalizeToken strips still
    /// match. The first such key in enumeration order wins.
    /// </summary>
    private static bool TryGetRowValue(IReadOnlyDictionary<string, object> row, string field, out object value)
    {
        if (row.TryGetValue(field, out value))
            return true;

        var normalizedField = NormalizeToken(field);
        foreach (var pair in row)
        {
            if (NormalizeToken(pair.Key) == normalizedField)
            {
                value = pair.Value;
                return true;
            }
        }

        // The out value is reset here because the failed TryGetValue above may already have
        // assigned it.
        value = null;
        return false;
    }

    /// <summary>
    /// Card values come from the source for the given dataset, and the UID property is kept out of
    /// the reflected fields.
    /// </summary>
    private List<AssetFieldMetadata> InspectionFields(string datasetId)
    {
        var cardValues = _source.GetInspectionFields(datasetId);
        return BuildFieldMetadata(
            typeof(CyneTra.Core.Survey.Inspection),
            cardValues,
            "frmPipeInspection layout / AssetRegInfo.PipeInspFldInfos",
            new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "UID" });
    }

    /// <summary>
    /// Manhole contexts map only the inspection, condition and draft-rehab tables to manhole types.
    /// Any other table, for either context kind, yields an empty field list.
    /// </summary>
    private List<AssetFieldMetadata> InspectionFieldsForTable(
        AssetSecondarySourceContext context,
        string table,
        string datasetId)
    {
        if (IsManholeContext(context))
        {
            return table switch
            {
                "inspection" => BuildFieldMetadata(typeof(ManholeInspection), ManholeInspection.GetDefaultFieldInfos(), "frmManholeScore / AssetService.GetManholeInspectionInfo"),
                ConditionTable => BuildFieldMetadata(typeof(ManholeCondition), null, "ManholeInspection.Conditions"),
                DraftRehabTable => BuildFieldMetadata(typeof(CyneTra.Core.Rehab.DraftRehabResult), DraftRehabDefaultFields(), "Manhole Inspection DraftRehab JSON"),
                _ => new List<AssetFieldMetadata>()
            };
        }

        return table switch
        {
            "inspection" => InspectionFields(datasetId),
            ConditionTable => BuildFieldMetadata(typeof(CyneTra.Core.Survey.Condition), ConditionDefaultFields(), "Inspection.Conditions"),
            DefectTable => DefectFields(),
            DraftRehabTable => BuildFieldMetadata(typeof(CyneTra.Core.Rehab.DraftRehabResult), DraftRehabDefaultFields(), "Inspection DraftRehab JSON"),
            ConditionMediaTable => BuildFieldMetadata(typeof(ConditionMedia), ConditionMediaDefaultFields(), "ConditionMedia / Condition.Image fields"),
            InspectionMediaTable => BuildFieldMetadata(typeof(InspectionMedia), InspectionMediaDefaultFields(), "InspectionMedia / Inspection.Video fields", new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "UID" }),
            _ => new List<AssetFieldMetadata>()
        };
    }

    /// <summary>
    /// No display cards are passed, so every property comes from the second loop of
    /// BuildFieldMetadata: hidden, with an empty category and the type name as its source.
    /// </summary>
    private static List<AssetFieldMetadata> DefectFields()
    {
        return BuildFieldMetadata(
            typeof(CyneTra.AssetModule.Service.Inspection.PipeInspectionDefectRow),
            null,
            "PipeInspectionDefectProjection");
    }

    /// <summary>
    /// Field order follows this array, because BuildFieldMetadata emits card entries in sequence.
    /// Names without a matching property on the source type are skipped there.
    /// </summary>
    private static IReadOnlyList<FieldDisplayInfo> DraftRehabDefaultFields()
    {
        return new[]
        {
            new FieldDisplayInfo("AssetID", "Asset ID", true, "(ID)"),
            new FieldDisplayInfo("InspectionName", "Inspection Name", true, "(ID)"),
            new FieldDisplayInfo("InspectionID", "Inspection ID", true, "(ID)"),
            new FieldDisplayInfo("ConditionIDs", "Condition IDs", true, "(ID)"),
            new FieldDisplayInfo("ComponentIDs", "Component IDs", true, "(ID)"),
            new FieldDisplayInfo("Distance", "Distance", true, "Draft Rehab"),
            new FieldDisplayInfo("Length", "Length", true, "Draft Rehab"),
            new FieldDisplayInfo("Code", "Code", true, "Draft Rehab"),
            new FieldDisplayInfo("DraftRehabMethod", "Draft Rehab Method", true, "Draft Rehab"),
            new FieldDisplayInfo("Cost", "Cost", true, "Draft Rehab"),
            new FieldDisplayInfo("isConnection", "Is Connection", true, "Draft Rehab")
        };
    }

    private static IReadOnlyList<FieldDisplayInfo> ConditionDefaultFields()
    {
        return new[]
        {
            new FieldDisplayInfo("ConditionID", "Condition ID", true, "(ID)"),
            new FieldDisplayInfo("InspectionID", "Inspection ID", true, "(ID)"),
            new FieldDisplayInfo("Distance", "Distance", true, "Condition"),
            new FieldDisplayInfo("PACP_Code", "PACP Code", true, "Condition"),
            new FieldDisplayInfo("Score", "Score", true, "Score"),
            new FieldDisplayInfo("Cost", "Cost", true, "Cost"),
            new FieldDisplayInfo("Image", "Image", true, "Media"),
            new FieldDisplayInfo("Image_Loc", "Image Location", true, "Media")
        };
    }

    private static IReadOnlyList<FieldDisplayInfo> ConditionMediaDefaultFields()
    {
        return new[]
        {
            new FieldDisplayInfo("MediaCondID", "Condition Media ID", true, "(ID)"),
            new FieldDisplayInfo("ConditionID", "Condition ID", true, "(ID)"),
            new FieldDisplayInfo("Image_Reference", "Image Reference", true, "Media"),
            new FieldDisplayInfo("Image_Path", "Image Path", true, "Media"),
            new FieldDisplayInfo("Video_File", "Video File", true, "Media"),
            new FieldDisplayInfo("Video_File_Path", "Video File Path", true, "Media")
        };
    }

    private static IReadOnlyList<FieldDisplayInfo> InspectionMediaDefaultFields()
    {
        return new[]
        {
            new FieldDisplayInfo("MediaID", "Inspection Media ID", true, "(ID)"),
            new FieldDisplayInfo("InspectionID", "Inspection ID", true, "(ID)"),
            new FieldDisplayInfo("Video_Name", "Video Name", true, "Media"),
            new FieldDisplayInfo("Video_Location", "Video Location", true, "Media")
        };
    }

    /// <summary>
    /// Fixed result columns come first, then LOF1..n and COF1..n built from the label lists. Any
    /// remaining RiskResult properties are appended last as hidden. A null RiskInfo or a null list
    /// just skips those numbered columns.
    /// </summary>
    private static List<AssetFieldMetadata> RiskFields(RiskInfo riskInfo)
    {
        var cof = riskInfo?.COFList;
        var lof = riskInfo?.LOFList;
        var fields = new List<AssetFieldMetadata>
        {
            Field("AssetId", "Asset ID", "(ID)", "RiskResult"),
            Field("TotalLOF", "Total LOF", "LOF", "RiskResult"),
            Field("COF", "Total COF", "COF", "RiskResult"),
            Field("RiskScore", "Risk Score", "Risk", "RiskResult"),
            Field("LOFLevel", "LOF Level", "Risk", "RiskResult"),
            Field("COFLevel", "COF Level", "Risk", "RiskResult"),
            Field("RiskLevel", "Risk Level", "Risk", "RiskResult")
        };

        AddRiskComponentFields(fields, "LOF", lof, "RiskInfo.LOFList");
        AddRiskComponentFields(fields, "COF", cof, "RiskInfo.COFList");
        return MergeSourceFields(fields, typeof(RiskResult), "RiskResult");
    }

    /// <summary>
    /// Numbering is one-based, and a blank label falls back to the generated name. For example, LOF
    /// labels ["Age", ""] give LOF1 captioned "Age" and LOF2 captioned "LOF2".
    /// </summary>
    private static void AddRiskComponentFields(IList<AssetFieldMetadata> fields, string prefix, IReadOnlyList<string> labels, string source)
    {
        if (labels == null)
            return;

        for (var i = 0; i < labels.Count; i++)
        {
            var name = $"{prefix}{i + 1}";
            var displayName = string.IsNullOrWhiteSpace(labels[i]) ? name : labels[i];
            fields.Add(Field(name, displayName, prefix, source));
        }
    }

    private static AssetFieldMetadata Field(string name, string displayName, string category, string source)
    {
        return new AssetFieldMetadata(name, displayName, category, true, source: source);
    }

    /// <summary>
    /// Card entries with blank names are dropped, and duplicates keep the first entry. Properties
    /// are limited to public instance non-indexers that are not excluded. The emitted name always
    /// uses the property's casing, and card entries with no matching property are discarded.
    /// </summary>
    private static List<AssetFieldMetadata> BuildFieldMetadata(
        Type sourceType,
        IReadOnlyList<FieldDisplayInfo> displayFields,
        string displaySource,
        ISet<string> excludeNames = null)
    {
        var cardValues = (displayFields ?? Array.Empty<FieldDisplayInfo>())
            .Where(field => !string.IsNullOrWhiteSpace(field.Name))
            .GroupBy(field => field.Name, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .ToList();

        var properties = sourceType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(property => property.GetIndexParameters().Length == 0)
            .Where(property => excludeNames == null || !excludeNames.Contains(property.Name))
            .ToDictionary(property => property.Name, StringComparer.OrdinalIgnoreCase);

        // Default captions are only looked up for the survey Inspection type. Every other type
        // gets an empty map, so defaultField stays null for them.
        var defaultCaptions = sourceType == typeof(CyneTra.Core.Survey.Inspection)
            ? CyneTra.Core.Survey.Inspection.GetDefaultFieldInfos()
                .Where(field => !string.IsNullOrWhiteSpace(field.Name))
                .GroupBy(field => field.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, FieldDisplayInfo>(StringComparer.OrdinalIgnoreCase);

        var fields = new List<AssetFieldMetadata>();
        foreach (var cardField in cardValues)
        {
            if (!properties.TryGetValue(cardField.Name, out var property))
                continue;

            defaultCaptions.TryGetValue(property.Name, out var defaultField);
            // Inspection captions are resolved from the card and its default entry together. Other
            // types use the card caption, or the property name when that caption is blank.
            fields.Add(new AssetFieldMetadata(
                property.Name,
                sourceType == typeof(CyneTra.Core.Survey.Inspection)
                    ? AssetFieldDisplay.ResolveCaption(property.Name, cardField, defaultField)
                    : string.IsNullOrWhiteSpace(cardField.Caption) ? property.Name : cardField.Caption,
                cardField.Category ?? string.Empty,
                cardField.Visible,
                source: displaySource));
        }

        // Properties that no card named are appended as hidden fields with an empty category. For
        // Inspection they get a humanized caption and for other types the raw name, with the type
        // name recorded as the source.
        var seen = fields.Select(field => field.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var property in properties.Values)
        {
            if (seen.Contains(property.Name))
                continue;

            fields.Add(new AssetFieldMetadata(
                property.Name,
                sourceType == typeof(CyneTra.Core.Survey.Inspection) ? AssetFieldDisplay.HumanizeFieldName(property.Name) : property.Name,
                string.Empty,
                false,
                source: sourceType.Name));
        }

        return fields;
    }

    /// <summary>
    /// The passed list is modified in place and returned. Only properties whose names are not
    /// already present, ignoring case, are added, as hidden fields whose caption equals the name.
    /// </summary>
    private static List<AssetFieldMetadata> MergeSourceFields(List<AssetFieldMetadata> fields, Type sourceType, string source)
    {
        var seen = fields.Select(field => field.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var property in sourceType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            if (property.GetIndexParameters().Length != 0)
                continue;
            if (seen.Contains(property.Name))
                continue;
            fields.Add(new AssetFieldMetadata(property.Name, property.Name, string.Empty, false, source: source));
        }

        return fields;
    }
}
