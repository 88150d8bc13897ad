/*
 * Supplies the stateless, static helpers that the secondary data service uses to turn a request
 * into table names, source labels, not-ready results and table catalogs for inspection, LOF/COF,
 * risk and rehab datasets. A table name given by a caller is first mapped through a Normalize
 * method, defaulted by the matching Resolve method, checked with an Is...Table or support test,
 * and then labelled through a SourceName method and BuildRowsProvenance. Registry items are copied
 * through a With...Tables method, which attaches that dataset type's table catalog and join
 * relationships. When a request cannot be served, the NotReady builders return a result that
 * carries the reason both in Reason and in a one-entry provenance list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Read-only host for the AssetService secondary data registry.
/// </summary>
public sealed partial class AssetSecondaryDataService : IAssetSecondaryDataService
{
    /// <summary>
    /// Reduces one field across rows to a sum, average, min or max, and returns a boxed decimal, or
    /// null when there is nothing numeric to reduce or the operation name is unknown.
    /// </summary>
    private static object NumericMetric(IReadOnlyList<IReadOnlyDictionary<string, object>> rows, string field, string op)
    {
        // Each value is turned into an invariant-culture string and parsed with NumberStyles.Any.
        // Missing fields, nulls and unparseable text are dropped rather than counted as zero. For
        // example, the values "3", 4.5, "abc" and null leave [3, 4.5], which gives sum 7.5 and avg
        // 3.75. A blank field name drops every row.
        var values = rows
            .Select(row => !string.IsNullOrWhiteSpace(field) && row.TryGetValue(field, out var value) ? value : null)
            .Select(value => decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed) ? (decimal?)parsed : null)
            .Where(value => value.HasValue)
            .Select(value => value!.Value)
            .ToList();
        // With no parseable values, every operation returns null, including sum, so callers cannot
        // tell an empty set from a true zero.
        if (values.Count == 0)
        {
            return null;
        }

        // Matching is exact and case-sensitive, so "Sum" falls through to null. The names "avg"
        // and "average" are synonyms.
        return op switch
        {
            "sum" => values.Sum(),
            "avg" or "average" => values.Average(),
            "min" => values.Min(),
            "max" => values.Max(),
            _ => null,
        };
    }

    /// <summary>
    /// Builds a successful metadata result by copying the asset identity from the source context.
    /// Its provenance names the source that the fields were read from.
    /// </summary>
    private static AssetSecondaryMetadataResult ReadyMetadata(
        AssetSecondarySourceContext context,
        string datasetType,
        string table,
        string sourceName,
        List<AssetFieldMetadata> fields)
    {
        return new AssetSecondaryMetadataResult
        {
            Ready = true,
            AssetDomain = context.AssetDomain,
            AssetType = context.AssetType,
            AssetTypeId = context.AssetTypeId,
            AssetTypeName = context.AssetTypeName,
            DatasetType = datasetType,
            Table = table,
            SourceName = sourceName,
            Fields = fields,
            Provenance = Provenance(sourceName, "Secondary metadata source"),
        };
    }

    private static AssetSecondaryRegistryResult NotReadyRegistry(
        string? assetDomain,
        string? assetType,
        string datasetType,
        string reason)
    {
        // Null domain, type and dataset type become empty strings, so a not-ready registry reply
        // never carries nulls in these fields. The reason string serves both as Reason and as the
        // provenance detail.
        return new AssetSecondaryRegistryResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain ?? string.Empty,
            AssetType = assetType ?? string.Empty,
            DatasetType = datasetType ?? string.Empty,
            Provenance = Provenance("AssetService secondary data sources", reason),
        };
    }

    /// <summary>
    /// Same shape as the registry failure, except that datasetType is passed through as given
    /// rather than replaced with an empty string.
    /// </summary>
    private static AssetSecondaryMetadataResult NotReadyMetadata(
        string? assetDomain,
        string? assetType,
        string datasetType,
        string reason)
    {
        return new AssetSecondaryMetadataResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain ?? string.Empty,
            AssetType = assetType ?? string.Empty,
            DatasetType = datasetType,
            Provenance = Provenance("AssetService secondary data sources", reason),
        };
    }

    /// <summary>
    /// The requested offset and limit, and the dataset id and table when known, are echoed back so
    /// the caller can see which page request failed.
    /// </summary>
    private static AssetSecondaryRowsResult NotReadyRows(
        string? assetDomain,
        string? assetType,
        string datasetType,
        string? assetId,
        int offset,
        int limit,
        string reason,
        string? datasetId = null,
        string? table = null)
    {
        return new AssetSecondaryRowsResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain ?? string.Empty,
            AssetType = assetType ?? string.Empty,
            AssetId = assetId,
            DatasetType = datasetType,
            DatasetId = datasetId,
            Table = table,
            Offset = offset,
            Limit = limit,
            Provenance = Provenance("AssetService secondary data sources", reason),
        };
    }

    /// <summary>
    /// Echoes the scan mode and the row and group caps that were requested, so a failed aggregate
    /// still reports the limits it was asked to run under.
    /// </summary>
    private static AssetSecondaryAggregateResult NotReadyAggregate(
        string? assetDomain,
        string? assetType,
        string datasetType,
        string scanMode,
        int maxRows,
        int maxGroups,
        string reason,
        string? datasetId = null)
    {
        return new AssetSecondaryAggregateResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain ?? string.Empty,
            AssetType = assetType ?? string.Empty,
            DatasetType = datasetType,
            DatasetId = datasetId,
            ScanMode = scanMode,
            MaxRows = maxRows,
            MaxGroups = maxGroups,
            Provenance = Provenance("AssetService secondary data sources", reason),
        };
    }

    /// <summary>
    /// Wraps a single provenance entry in a new list, so every result gets its own list instance.
    /// </summary>
    private static List<AssetDataProvenance> Provenance(string source, string detail)
    {
        return new List<AssetDataProvenance> { new(source, detail) };
    }

    /// <summary>
    /// A blank id reports that no active dataset exists. A named id reports that that particular
    /// dataset is missing. For example, type "risk" with id "R1" gives "No risk secondary dataset
    /// named 'R1' is available."
    /// </summary>
    private static string DatasetNotReadyReason(string datasetType, string? datasetId)
    {
        return string.IsNullOrWhiteSpace(datasetId)
            ? $"No active {datasetType} secondary dataset is available."
            : $"No {datasetType} secondary dataset named '{datasetId}' is available.";
    }

    /// <summary>
    /// Returns a new registry item rather than changing the one passed in. It copies every scalar
    /// field and replaces Tables with the inspection catalog, filtered to the requested table.
    /// </summary>
    private static AssetSecondaryDatasetRegistryItem WithInspectionTables(AssetSecondaryDatasetRegistryItem item, string? requestedTable)
    {
        // The filter is case-insensitive and matches the catalog name exactly. A blank request
        // keeps all six tables, and a name that is not in the catalog leaves Tables empty.
        var tables = InspectionTables(item.AssetTypeId)
            .Where(table => string.IsNullOrWhiteSpace(requestedTable)
                || string.Equals(table.Name, requestedTable, StringComparison.OrdinalIgnoreCase))
            .ToList();

        return new AssetSecondaryDatasetRegistryItem
        {
            DatasetType = item.DatasetType,
            DatasetId = item.DatasetId,
            AssetDomain = item.AssetDomain,
            AssetType = item.AssetType,
            AssetTypeId = item.AssetTypeId,
            AssetTypeName = item.AssetTypeName,
            SourceName = item.SourceName,
            QueryReady = item.QueryReady,
            NotReadyReason = item.NotReadyReason,
            RowCount = item.RowCount,
            Active = item.Active,
            Tables = tables,
            Relationships = InspectionRelationships(),
        };
    }

    /// <summary>
    /// Builds the six-table inspection catalog. Each SourceType prefers the CLR full type name and
    /// falls back to a short literal if FullName is null.
    /// </summary>
    private static List<AssetSecondaryTableMetadata> InspectionTables(int? assetTypeId)
    {
        // Asset type id 0 selects the manhole variants. A null id or any other id gets the pipe
        // variants.
        var isManhole = assetTypeId == 0;
        return new List<AssetSecondaryTableMetadata>
        {
            new()
            {
                Name = "inspection",
                DisplayName = "Inspection",
                SourceType = isManhole
                    ? typeof(CyneTra.Core.Survey.ManholeInspection).FullName ?? "ManholeInspection"
                    : typeof(CyneTra.Core.Survey.Inspection).FullName ?? "SurveyInspection",
                PrimaryKey = { "InspectionID" },
            },
            new()
            {
                Name = ConditionTable,
                DisplayName = "Condition",
                SourceType = isManhole
                    ? typeof(CyneTra.Core.Survey.ManholeCondition).FullName ?? "ManholeCondition"
                    : typeof(CyneTra.Core.Survey.Condition).FullName ?? "Condition",
                PrimaryKey = { "ConditionID" },
            },
            new()
            {
                Name = DefectTable,
                DisplayName = "Normalized Defect",
                SourceType = typeof(CyneTra.AssetModule.Service.Inspection.PipeInspectionDefectRow).FullName
                    ?? "PipeInspectionDefectRow",
                PrimaryKey = { "InspectionID", "ConditionID" },
                QueryReady = !isManhole,
                NotReadyReason = isManhole
                    ? ManholeUnsupportedTableReason(DefectTable)
                    : null,
            },
            new()
            {
                Name = DraftRehabTable,
                DisplayName = "Draft Rehab",
                SourceType = typeof(CyneTra.Core.Rehab.DraftRehabResult).FullName ?? "DraftRehabResult",
                PrimaryKey = { "AssetID", "InspectionID", "ConditionIDs" },
            },
            new()
            {
                Name = ConditionMediaTable,
                DisplayName = "Condition Media",
                SourceType = typeof(CyneTra.Core.Survey.ConditionMedia).FullName ?? "ConditionMedia",
                PrimaryKey = { "MediaCondID" },
                QueryReady = !isManhole,
                NotReadyReason = isManhole
                    ? ManholeUnsupportedTableReason(ConditionMediaTable)
                    : null,
            },
            new()
            {
                Name = InspectionMediaTable,
                DisplayName = "Inspection Media",
                SourceType = typeof(CyneTra.Core.Survey.InspectionMedia).FullName ?? "InspectionMedia",
                PrimaryKey = { "MediaID" },
                QueryReady = !isManhole,
                NotReadyReason = isManhole
                    ? ManholeUnsupportedTableReason(InspectionMediaTable)
                    : null,
            },
        };
    }

    /// <summary>
    /// Copies the item with the LOF/COF catalog. Active is forced to null because these datasets
    /// are chosen by explicit id only, as BuildRowsProvenance also records.
    /// </summary>
    private static AssetSecondaryDatasetRegistryItem WithLofCofTables(AssetSecondaryDatasetRegistryItem item, string? requestedTable)
    {
        return new AssetSecondaryDatasetRegistryItem
        {
            DatasetType = item.DatasetType,
            DatasetId = item.DatasetId,
            AssetDomain = item.AssetDomain,
            AssetType = item.AssetType,
            AssetTypeId = item.AssetTypeId,
            AssetTypeName = item.AssetTypeName,
            SourceName = item.SourceName,
            QueryReady = item.QueryReady,
            NotReadyReason = item.NotReadyReason,
            RowCount = item.RowCount,
            Active = null,
            Tables = LofCofTables(item.DatasetType)
                .Where(table => string.IsNullOrWhiteSpace(requestedTable)
                    || string.Equals(table.Name, requestedTable, StringComparison.OrdinalIgnoreCase))
                .ToList(),
            Relationships =
            {
                new AssetSecondaryRelationshipMetadata
                {
                    // Each class row points back to its definition through the shared DatasetId.
                    FromTable = ClassesTable,
                    ToTable = DefinitionTable,
                    FromKey = "DatasetId",
                    ToKey = "DatasetId",
                    RelationshipType = "manyToOne",
                    Source = "COFItemInfo.Classes",
                },
            },
        };
    }

    /// <summary>
    /// Copies the item with the five-table risk catalog, filtered by requested name in the same way
    /// as the other copy helpers, and with two fixed joins.
    /// </summary>
    private static AssetSecondaryDatasetRegistryItem WithRiskTables(AssetSecondaryDatasetRegistryItem item, string? requestedTable)
    {
        return new AssetSecondaryDatasetRegistryItem
        {
            DatasetType = item.DatasetType,
            DatasetId = item.DatasetId,
            AssetDomain = item.AssetDomain,
            AssetType = item.AssetType,
            AssetTypeId = item.AssetTypeId,
            AssetTypeName = item.AssetTypeName,
            SourceName = item.SourceName,
            QueryReady = item.QueryReady,
            NotReadyReason = item.NotReadyReason,
            RowCount = item.RowCount,
            Active = item.Active,
            Tables = RiskTables()
                .Where(table => string.IsNullOrWhiteSpace(requestedTable)
                    || string.Equals(table.Name, requestedTable, StringComparison.OrdinalIgnoreCase))
                .ToList(),
            Relationships =
            {
                new AssetSecondaryRelationshipMetadata
                {
                    FromTable = ComponentsTable,
                    ToTable = DefinitionTable,
                    FromKey = "DatasetId",
                    ToKey = "DatasetId",
                    RelationshipType = "manyToOne",
                    Source = "RiskInfo.LOFList / RiskInfo.COFList",
                },
                new AssetSecondaryRelationshipMetadata
                {
                    FromTable = AssetBuildUpTable,
                    ToTable = ComponentsTable,
                    FromKey = "SourceField",
                    ToKey = "SourceField",
                    RelationshipType = "manyToOne",
                    Source = "RiskResult.LOF1..LOF40 / RiskResult.COF1..COF60",
                },
            },
        };
    }

    /// <summary>
    /// Copies the item with the rehab diagram catalog and its three joins.
    /// </summary>
    private static AssetSecondaryDatasetRegistryItem WithRehabTables(AssetSecondaryDatasetRegistryItem item, string? requestedTable)
    {
        return new AssetSecondaryDatasetRegistryItem
        {
            DatasetType = item.DatasetType,
            DatasetId = item.DatasetId,
            AssetDomain = item.AssetDomain,
            AssetType = item.AssetType,
            AssetTypeId = item.AssetTypeId,
            AssetTypeName = item.AssetTypeName,
            SourceName = item.SourceName,
            QueryReady = item.QueryReady,
            NotReadyReason = item.NotReadyReason,
            RowCount = item.RowCount,
            Active = item.Active,
            Tables = RehabTables()
                .Where(table => string.IsNullOrWhiteSpace(requestedTable)
                    || string.Equals(table.Name, requestedTable, StringComparison.OrdinalIgnoreCase))
                .ToList(),
            Relationships =
            {
                new AssetSecondaryRelationshipMetadata
                {
                    // Connectors join to nodes twice, once by FromID and once by ToID, because
                    // each connector references two node rows.
                    FromTable = ConnectorsTable,
                    ToTable = NodesTable,
                    FromKey = "FromID",
                    ToKey = "ID",
                    RelationshipType = "manyToOne",
                    Source = "RehabInfo.ConnectorInfos",
                },
                new AssetSecondaryRelationshipMetadata
                {
                    FromTable = ConnectorsTable,
                    ToTable = NodesTable,
                    FromKey = "ToID",
                    ToKey = "ID",
                    RelationshipType = "manyToOne",
                    Source = "RehabInfo.ConnectorInfos",
                },
                    new AssetSecondaryRelationshipMetadata
                    {
                        FromTable = PathTable,
                        ToTable = TraceTable,
                        FromKey = "NodeId",
                        ToKey = "NodeId",
                        RelationshipType = "manyToOne",
                        Source = "RehabPlan.DecisionPath / RehabDecisionTrace",
                    },
            },
        };
    }

    /// <summary>
    /// The display names are derived from the dataset type. For example, "cof" gives "COF
    /// Definition", "COF Classes" and "COF Result". The source types are the same for both LOF and
    /// COF.
    /// </summary>
    private static List<AssetSecondaryTableMetadata> LofCofTables(string datasetType)
    {
        return new List<AssetSecondaryTableMetadata>
        {
            new()
            {
                Name = DefinitionTable,
                DisplayName = $"{datasetType.ToUpperInvariant()} Definition",
                SourceType = typeof(CyneTra.Core.Risk.COFItemInfo).FullName ?? "COFItemInfo",
                PrimaryKey = { "DatasetId" },
            },
            new()
            {
                Name = ClassesTable,
                DisplayName = $"{datasetType.ToUpperInvariant()} Classes",
                SourceType = typeof(CyneTra.Core.Risk.ClassInfo).FullName ?? "ClassInfo",
                PrimaryKey = { "DatasetId", "Index" },
            },
            new()
            {
                Name = ResultTable,
                DisplayName = $"{datasetType.ToUpperInvariant()} Result",
                SourceType = typeof(CyneTra.Core.Risk.COFResult).FullName ?? "COFResult",
                PrimaryKey = { "AssetId" },
                QueryReady = false,
                NotReadyReason = "LOF/COF result rows require existing persisted result data; this read lane does not calculate LOF/COF results.",
            },
        };
    }

    /// <summary>
    /// The Result table and the AssetBuildUp table share the RiskResult source type but are keyed
    /// separately. The build-up table exposes per-asset component values.
    /// </summary>
    private static List<AssetSecondaryTableMetadata> RiskTables()
    {
        return new List<AssetSecondaryTableMetadata>
        {
            new()
            {
                Name = DefinitionTable,
                DisplayName = "Risk Definition",
                SourceType = typeof(CyneTra.Core.Risk.RiskInfo).FullName ?? "RiskInfo",
                PrimaryKey = { "DatasetId" },
            },
            new()
            {
                Name = MatrixTable,
                DisplayName = "Risk Matrix",
                SourceType = typeof(CyneTra.Core.Risk.RiskMatrix).FullName ?? "RiskMatrix",
                PrimaryKey = { "ID" },
            },
            new()
            {
                Name = ComponentsTable,
                DisplayName = "Risk LOF/COF Components",
                SourceType = typeof(CyneTra.Core.Risk.COFItemInfo).FullName ?? "COFItemInfo",
                PrimaryKey = { "ComponentType", "Index" },
            },
            new()
            {
                Name = ResultTable,
                DisplayName = "Risk Result",
                SourceType = typeof(CyneTra.Core.Risk.RiskResult).FullName ?? "RiskResult",
                PrimaryKey = { "AssetId" },
            },
            new()
            {
                Name = AssetBuildUpTable,
                DisplayName = "Risk Asset Build-Up",
                SourceType = typeof(CyneTra.Core.Risk.RiskResult).FullName ?? "RiskResult",
                PrimaryKey = { "AssetId" },
            },
        };
    }

    /// <summary>
    /// Of the six rehab tables, only Trace and Path are flagged not query-ready, because they
    /// depend on persisted trace or plan JSON.
    /// </summary>
    private static List<AssetSecondaryTableMetadata> RehabTables()
    {
        return new List<AssetSecondaryTableMetadata>
        {
            new()
            {
                Name = DefinitionTable,
                DisplayName = "R&R Diagram Definition",
                SourceType = typeof(CyneTra.Core.Rehab.RehabInfo).FullName ?? "RehabInfo",
                PrimaryKey = { "DatasetId" },
            },
            new()
            {
                Name = NodesTable,
                DisplayName = "R&R Diagram Nodes",
                SourceType = typeof(CyneTra.Core.Rehab.ProcessInfo).FullName ?? "ProcessInfo",
                PrimaryKey = { "ID" },
            },
            new()
            {
                Name = ConnectorsTable,
                DisplayName = "R&R Diagram Connectors",
                SourceType = typeof(CyneTra.Core.Rehab.ConnectorInfo).FullName ?? "ConnectorInfo",
                PrimaryKey = { "FromID", "ToID" },
            },
            new()
            {
                Name = ResultTable,
                DisplayName = "R&R Result",
                SourceType = typeof(CyneTra.Core.Rehab.RehabPlan).FullName ?? "RehabPlan",
                PrimaryKey = { "AssetId" },
            },
            new()
            {
                Name = TraceTable,
                DisplayName = "R&R Decision Trace",
                SourceType = typeof(CyneTra.Core.Rehab.RehabDecisionTrace).FullName ?? "RehabDecisionTrace",
                PrimaryKey = { "AssetId", "NodeId" },
                QueryReady = false,
                NotReadyReason = "Rehab trace rows require persisted RehabDecisionTrace JSON. This read lane does not run R&R.",
            },
            new()
            {
                Name = PathTable,
                DisplayName = "R&R Path Explanation",
                SourceType = typeof(CyneTra.Core.Rehab.RehabPlan).FullName ?? "RehabPlan",
                PrimaryKey = { "AssetId", "PathIndex" },
                QueryReady = false,
                NotReadyReason = "Rehab path rows require persisted RehabPlan.DecisionPath and optional RehabDecisionTrace JSON. This read lane does not run R&R.",
            },
        };
    }

    /// <summary>
    /// Lists the joins among the inspection tables. Every join is many-to-one and ends at the
    /// inspection table, directly or, for condition media, through the condition table.
    /// </summary>
    private static List<AssetSecondaryRelationshipMetadata> InspectionRelationships()
    {
        return new List<AssetSecondaryRelationshipMetadata>
        {
            new()
            {
                FromTable = ConditionTable,
                ToTable = "inspection",
                FromKey = "InspectionID",
                ToKey = "InspectionID",
                RelationshipType = "manyToOne",
                Source = "Inspection.Conditions",
            },
            new()
            {
                FromTable = ConditionMediaTable,
                ToTable = ConditionTable,
                FromKey = "ConditionID",
                ToKey = "ConditionID",
                RelationshipType = "manyToOne",
                Source = "Condition.Image / Condition.Image_Loc",
            },
            new()
            {
                FromTable = DefectTable,
                ToTable = "inspection",
                FromKey = "InspectionID",
                ToKey = "InspectionID",
                RelationshipType = "manyToOne",
                Source = "PipeInspectionDefectProjection",
            },
            new()
            {
                FromTable = DraftRehabTable,
                ToTable = "inspection",
                FromKey = "InspectionID",
                ToKey = "InspectionID",
                RelationshipType = "manyToOne",
                Source = "DraftRehab JSON",
            },
            new()
            {
                FromTable = InspectionMediaTable,
                ToTable = "inspection",
                FromKey = "InspectionID",
                ToKey = "InspectionID",
                RelationshipType = "manyToOne",
                Source = "Inspection.VideoName / Inspection.VideoLocation",
            },
        };
    }

    /// <summary>
    /// Defaults a blank or unset table to "inspection". Any other input is normalized, and an
    /// unrecognized name is passed through trimmed.
    /// </summary>
    private static string ResolveInspectionTable(string? table)
    {
        var normalized = NormalizeInspectionTable(table);
        return string.IsNullOrWhiteSpace(normalized) ? "inspection" : normalized!;
    }

    /// <summary>
    /// A blank table defaults to the definition table. LofDataset is passed only to avoid the
    /// inspection branch, so COF requests get the same mapping.
    /// </summary>
    private static string ResolveLofCofTable(string? table)
    {
        var normalized = NormalizeSecondaryTable(LofDataset, table);
        return string.IsNullOrWhiteSpace(normalized) ? DefinitionTable : normalized!;
    }

    /// <summary>
    /// Risk is the only dataset type that defaults to the result table when no table is named.
    /// </summary>
    private static string ResolveRiskTable(string? table)
    {
        var normalized = NormalizeSecondaryTable(RiskDataset, table);
        return string.IsNullOrWhiteSpace(normalized) ? ResultTable : normalized!;
    }

    /// <summary>
    /// Rehab defaults to the diagram definition table when no table is named.
    /// </summary>
    private static string ResolveRehabTable(string? table)
    {
        var normalized = NormalizeSecondaryTable(RehabDataset, table);
        return string.IsNullOrWhiteSpace(normalized) ? DefinitionTable : normalized!;
    }

    /// <summary>
    /// Maps a user-supplied table name or alias to a canonical table constant, so that later
    /// exact-match checks can be used.
    /// </summary>
    private static string? NormalizeSecondaryTable(string datasetType, string? table)
    {
        // The dataset type is compared case-insensitively here. Inspection uses its own alias set.
        if (string.Equals(datasetType, "inspection", StringComparison.OrdinalIgnoreCase))
        {
            return NormalizeInspectionTable(table);
        }

        if (string.IsNullOrWhiteSpace(table))
        {
            return null;
        }

        // The alias set is shared by LOF/COF, risk and rehab. For example, "results" maps to the
        // result table whatever the dataset type. Each arm must be a distinct compile-time
        // constant, because a repeated or subsumed pattern does not compile.
        return NormalizeToken(table) switch
        {
            DefinitionTable => DefinitionTable,
            ClassesTable => ClassesTable,
            "class" => ClassesTable,
            ResultTable => ResultTable,
            "results" => ResultTable,
            MatrixTable => MatrixTable,
            "riskmatrix" => MatrixTable,
            ComponentsTable => ComponentsTable,
            "component" => ComponentsTable,
            "assetbuildup" => AssetBuildUpTable,
            "buildup" => AssetBuildUpTable,
            "rubric" => AssetBuildUpTable,
            NodesTable => NodesTable,
            "node" => NodesTable,
            ConnectorsTable => ConnectorsTable,
            "connector" => ConnectorsTable,
            "connection" => ConnectorsTable,
            "connections" => ConnectorsTable,
            TraceTable => TraceTable,
            "traces" => TraceTable,
            PathTable => PathTable,
            "explain" => PathTable,
            "explanation" => PathTable,
            DiagramTable => DiagramTable,
            _ => table.Trim(),
        };
    }

    /// <summary>
    /// Returns null for a blank name, so that Resolve can apply the default. It maps plural, image,
    /// video and rehab aliases to the six inspection table names.
    /// </summary>
    private static string? NormalizeInspectionTable(string? table)
    {
        if (string.IsNullOrWhiteSpace(table))
        {
            return null;
        }

        return NormalizeToken(table) switch
        {
            "inspection" => "inspection",
            ConditionTable => ConditionTable,
            "conditions" => ConditionTable,
            DefectTable => DefectTable,
            "defects" => DefectTable,
            "normalizeddefect" => DefectTable,
            "normalizeddefects" => DefectTable,
            "draftrehab" => DraftRehabTable,
            "draftrehabs" => DraftRehabTable,
            "piperehab" => DraftRehabTable,
            "pipedraftrehab" => DraftRehabTable,
            "conditionmedia" => ConditionMediaTable,
            "conditionimage" => ConditionMediaTable,
            "conditionimages" => ConditionMediaTable,
            "inspectionmedia" => InspectionMediaTable,
            "inspectionvideo" => InspectionMediaTable,
            "inspectionvideos" => InspectionMediaTable,
            _ => table.Trim(),
        };
    }

    /// <summary>
    /// Labels where inspection rows come from. Manhole and pipe contexts read from different
    /// service calls.
    /// </summary>
    private static string InspectionSourceName(AssetSecondarySourceContext context, string table)
    {
        var isManhole = IsManholeContext(context);
        // Arm order matters. Manhole tables other than inspection, condition and draft rehab hit
        // "_ when isManhole" before the pipe-only arms. For example, a manhole defect request is
        // labelled "AssetService.GetManholeInspectionInfo".
        return table switch
        {
            "inspection" when isManhole => "AssetService.GetManholeInspectionInfo.Inspections",
            "inspection" => "AssetService.GetInspectionByPipeID",
            ConditionTable when isManhole => "AssetService.GetManholeInspectionInfo.Inspections.Conditions",
            ConditionTable => "AssetService.GetPipeInspectionInfo.Inspections.Conditions",
            DraftRehabTable when isManhole => "AssetService active manhole inspection DraftRehab JSON",
            DraftRehabTable => "AssetService active inspection DraftRehab JSON",
            _ when isManhole => "AssetService.GetManholeInspectionInfo",
            DefectTable => "PipeInspectionDefectProjection over AssetService.GetPipeInspectionInfo.Inspections.Conditions",
            ConditionMediaTable => "AssetService.GetPipeInspectionInfo.Inspections.Conditions media fields",
            InspectionMediaTable => "AssetService.GetPipeInspectionInfo.Inspections media fields",
            _ => "AssetService.GetPipeInspectionInfo",
        };
    }

    /// <summary>
    /// An exact, case-sensitive test against the six canonical names, so it expects input already
    /// passed through NormalizeInspectionTable.
    /// </summary>
    private static bool IsInspectionTable(string table)
    {
        return table switch
        {
            "inspection" => true,
            ConditionTable => true,
            DefectTable => true,
            DraftRehabTable => true,
            ConditionMediaTable => true,
            InspectionMediaTable => true,
            _ => false,
        };
    }

    /// <summary>
    /// For non-manhole contexts this returns true for any name, so table validity must still be
    /// checked with IsInspectionTable.
    /// </summary>
    private static bool IsInspectionTableSupported(AssetSecondarySourceContext context, string table)
    {
        return !IsManholeContext(context)
            || table switch
            {
                "inspection" => true,
                ConditionTable => true,
                DraftRehabTable => true,
                _ => false,
            };
    }

    /// <summary>
    /// Lists the three manhole tables that IsInspectionTableSupported accepts. The catalog uses the
    /// same text for the tables it marks not query-ready.
    /// </summary>
    private static string ManholeUnsupportedTableReason(string table)
    {
        return $"Manhole inspection table '{table}' is not source-backed; supported tables are inspection, condition, and draftRehab.";
    }

    /// <summary>
    /// Only the definition, classes and result tables are valid for LOF/COF, so names such as the
    /// matrix table are rejected here even though they normalize successfully.
    /// </summary>
    private static bool IsLofCofTable(string table)
    {
        return table switch
        {
            DefinitionTable => true,
            ClassesTable => true,
            ResultTable => true,
            _ => false,
        };
    }

    /// <summary>
    /// Five tables are valid for risk. The definition and result constants are shared with the
    /// other dataset types.
    /// </summary>
    private static bool IsRiskTable(string table)
    {
        return table switch
        {
            DefinitionTable => true,
            MatrixTable => true,
            ComponentsTable => true,
            ResultTable => true,
            AssetBuildUpTable => true,
            _ => false,
        };
    }

    /// <summary>
    /// Six tables are valid for rehab. The diagram table is not among them, although
    /// NormalizeSecondaryTable and RehabSourceName recognize it.
    /// </summary>
    private static bool IsRehabTable(string table)
    {
        return table switch
        {
            DefinitionTable => true,
            NodesTable => true,
            ConnectorsTable => true,
            ResultTable => true,
            TraceTable => true,
            PathTable => true,
            _ => false,
        };
    }

    /// <summary>
    /// Builds the source label from the LOF or COF getter, with a suffix for the classes or result
    /// table. For example, the LOF classes table gives "AssetService.GetLOFInfo.Classes".
    /// </summary>
    private static string LofCofSourceName(string datasetType, string table)
    {
        // The comparison is exact and ordinal, so any dataset type other than LofDataset,
        // including a differently cased one, selects the COF getter.
        var selectedSource = datasetType == LofDataset
            ? "AssetService.GetLOFInfo"
            : "AssetService.GetCOFInfo";
        return table switch
        {
            ClassesTable => $"{selectedSource}.Classes",
            ResultTable => $"{selectedSource}.Results",
            _ => selectedSource,
        };
    }

    /// <summary>
    /// The result table and any unrecognized table both fall to the default arm, which names the
    /// risk result getter.
    /// </summary>
    private static string RiskSourceName(string table)
    {
        return table switch
        {
            DefinitionTable => "AssetService.GetRiskInfo",
            MatrixTable => "AssetService.GetRiskInfo.RiskMatrices",
            ComponentsTable => "AssetService.GetRiskInfo.LOFList/COFList",
            AssetBuildUpTable => "AssetService.GetRiskInfo + RiskResult + LOF/COF components",
            _ => "AssetService.GetRiskResult",
        };
    }

    /// <summary>
    /// The trace and path tables name persisted JSON rather than a service getter, because these
    /// rows are read back and not computed.
    /// </summary>
    private static string RehabSourceName(string table)
    {
        return table switch
        {
            DefinitionTable => "AssetService.GetRehabInfo",
            NodesTable => "AssetService.GetRehabInfo.RehabProcesses",
            ConnectorsTable => "AssetService.GetRehabInfo.ConnectorInfos",
            ResultTable => "AssetService.GetRehabInfo.RehabPlans",
            TraceTable => "RehabTrace persisted JSON",
            PathTable => "RehabPlan.DecisionPath + RehabTrace persisted JSON",
            DiagramTable => "AssetService.GetRehabInfo.RehabProcesses/ConnectorInfos",
            _ => "AssetService.GetRehabInfo",
        };
    }

    /// <summary>
    /// Produces the selection label "active" when no dataset id is given, otherwise
    /// "explicitDatasetId".
    /// </summary>
    private static string ResolveRiskSelection(string? datasetId)
    {
        return string.IsNullOrWhiteSpace(datasetId) ? "active" : "explicitDatasetId";
    }

    private static string ResolveRehabSelection(string? datasetId)
    {
        return string.IsNullOrWhiteSpace(datasetId) ? "active" : "explicitDatasetId";
    }

    /// <summary>
    /// Builds the ordered provenance for a row query. The row source comes first, followed by
    /// entries that depend on the dataset type and record how the dataset was chosen.
    /// </summary>
    private static List<AssetDataProvenance> BuildRowsProvenance(string datasetType, string table, string? datasetId, string sourceName)
    {
        // Inspection datasets, and any dataset type not matched below, end with just this single
        // entry.
        var provenance = new List<AssetDataProvenance> { new(sourceName, "Secondary row source") };
        // The dataset type checks use ordinal ==, so the type must exactly equal one of the
        // dataset constants. For example, a risk components query with no id yields three entries:
        // the row source, "risk selected by active", and the LOF/COF inference note.
        if (datasetType == RiskDataset)
        {
            provenance.Add(new("AssetRegInfo.GetActiveAssetAnalysis", string.IsNullOrWhiteSpace(datasetId) ? "risk selected by active" : "risk selected by explicit datasetId"));
            if (table == ComponentsTable || table == AssetBuildUpTable)
            {
                provenance.Add(new("RiskInfo.LOFList / RiskInfo.COFList", "LOF/COF selected by inferredFromRisk"));
            }
        }
        else if (datasetType == RehabDataset)
        {
            provenance.Add(new("AssetRegInfo.GetActiveAssetAnalysis", string.IsNullOrWhiteSpace(datasetId) ? "rehab selected by active" : "rehab selected by explicit datasetId"));
            // The second rehab entry names trace JSON for the trace and path tables and definition
            // JSON otherwise. In both cases it states that no R&R calculation ran.
            provenance.Add(new(table == TraceTable || table == PathTable ? "RehabTrace persisted JSON" : "RehabInfo persisted JSON", "No R&R calculation was run"));
        }
        else if (datasetType == LofDataset || datasetType == CofDataset)
        {
            // LOF/COF always records explicit-id selection, which matches the Active = null set by
            // WithLofCofTables.
            provenance.Add(new("AssetService.GetAssetAnalysisFiles", "LOF/COF selected by explicit datasetId; no active LOF/COF concept is used"));
        }

        return provenance;
    }
}
