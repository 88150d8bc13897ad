/*
 * Builds one fixed catalog of secondary datasets, with the sewer descriptors first and then the
 * water descriptors, and answers lookups against it. Domain, dataset type and table names are
 * matched without regard to case. RegistryItems filters the catalog by domain and an optional
 * type, and asks the caller for the dataset ids of each descriptor. It then turns each id into a
 * registry item that carries the descriptor's tables. When a whole dataset is not ready, its
 * tables are marked not ready as well. The factory helpers build descriptors whose tables all use
 * datasetId and key as their primary key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Tables is ordered, because ResolveTable falls back to the first entry. DefaultQueryReady false
/// marks the whole dataset as not ready, and NotReadyReason explains why.
/// </summary>
internal sealed record AssetSecondaryDatasetDescriptor(
    string AssetDomain,
    string DatasetType,
    string DisplayName,
    string DefaultDatasetId,
    string SourceName,
    bool DefaultQueryReady,
    string? NotReadyReason,
    List<AssetSecondaryTableMetadata> Tables);

internal static class AssetSecondaryDatasetCatalog
{
    internal const string ConfigurationTable = "configuration";
    internal const string ResultTable = "result";
    internal const string RecordsTable = "records";
    internal const string OptionsTable = "options";
    internal const string DefinitionTable = "definition";
    /// <summary>
    /// The list is built once. Lookups take the first match, so if a domain and type pair appears
    /// in both source lists, the sewer entry wins.
    /// </summary>
    private static readonly IReadOnlyList<AssetSecondaryDatasetDescriptor> Descriptors =
        AssetSecondarySewerDatasets.Descriptors
            .Concat(AssetSecondaryWaterDatasets.Descriptors)
            .ToArray();

    /// <summary>
    /// Checks only the dataset type, so it returns true when any domain has that type.
    /// </summary>
    internal static bool IsDataset(string datasetType) =>
        Descriptors.Any(item => string.Equals(item.DatasetType, datasetType, StringComparison.OrdinalIgnoreCase));

    internal static bool TryGetDescriptor(string assetDomain, string datasetType, out AssetSecondaryDatasetDescriptor descriptor)
    {
        descriptor = Descriptors.FirstOrDefault(item => string.Equals(item.AssetDomain, assetDomain, StringComparison.OrdinalIgnoreCase)
            && string.Equals(item.DatasetType, datasetType, StringComparison.OrdinalIgnoreCase));
        return descriptor is not null;
    }

    /// <summary>
    /// A blank requested type selects every type in the context's domain. datasetIdsFor is called
    /// once for each matching descriptor. A descriptor with no ids still yields a placeholder item,
    /// so the result holds at least one item per matching descriptor.
    /// </summary>
    internal static IReadOnlyList<AssetSecondaryDatasetRegistryItem> RegistryItems(
        AssetSecondarySourceContext context,
        string requestedDatasetType,
        Func<AssetSecondaryDatasetDescriptor, IReadOnlyList<string>> datasetIdsFor) =>
        Descriptors
            .Where(item => string.Equals(item.AssetDomain, context.AssetDomain, StringComparison.OrdinalIgnoreCase))
            .Where(item => string.IsNullOrWhiteSpace(requestedDatasetType)
                || string.Equals(item.DatasetType, requestedDatasetType, StringComparison.OrdinalIgnoreCase))
            .SelectMany(item => RegistryItemsForDescriptor(context, item, datasetIdsFor(item)))
            .ToList();

    /// <summary>
    /// An item whose domain and type are not in the catalog comes back unchanged. Otherwise a copy
    /// is made, and any property not listed below gets its default value in that copy.
    /// </summary>
    internal static AssetSecondaryDatasetRegistryItem WithTables(AssetSecondaryDatasetRegistryItem item, string? requestedTable)
    {
        // Table filtering uses a plain case-insensitive name match, with no token normalization. A
        // requested table that matches nothing yields an empty Tables list. When the dataset is
        // not ready, every table is copied as not ready with the dataset's reason, which replaces
        // any per-table reason.
        if (!TryGetDescriptor(item.AssetDomain, item.DatasetType, out var descriptor)) return item;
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
            Tables = descriptor.Tables
                .Where(table => string.IsNullOrWhiteSpace(requestedTable) || string.Equals(table.Name, requestedTable, StringComparison.OrdinalIgnoreCase))
                .Select(table => descriptor.DefaultQueryReady ? table : NotReadyTable(table, descriptor.NotReadyReason))
                .ToList()
        };
    }

    /// <summary>
    /// A blank table resolves to the first table, and First throws if the descriptor has no tables.
    /// Otherwise names are compared ignoring case and every non-alphanumeric character, so "
    /// Re-Sult " resolves to "result". Input that matches nothing comes back trimmed but
    /// unresolved, so callers still need IsTable.
    /// </summary>
    internal static string ResolveTable(AssetSecondaryDatasetDescriptor descriptor, string table)
    {
        if (string.IsNullOrWhiteSpace(table)) return descriptor.Tables.First().Name;
        var token = NormalizeToken(table);
        var match = descriptor.Tables.FirstOrDefault(item => NormalizeToken(item.Name) == token);
        return match?.Name ?? table.Trim();
    }

    /// <summary>
    /// Uses the exact name compared without case, so pass the output of ResolveTable rather than
    /// raw input.
    /// </summary>
    internal static bool IsTable(AssetSecondaryDatasetDescriptor descriptor, string table) =>
        descriptor.Tables.Any(item => string.Equals(item.Name, table, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Both the dataset and the table must be ready. A table that is not found counts as not ready.
    /// </summary>
    internal static bool IsTableQueryReady(AssetSecondaryDatasetDescriptor descriptor, string table)
    {
        var match = descriptor.Tables.FirstOrDefault(item => string.Equals(item.Name, table, StringComparison.OrdinalIgnoreCase));
        return descriptor.DefaultQueryReady && (match?.QueryReady ?? false);
    }

    /// <summary>
    /// Every table shares the same eight-column key/value schema. The first three columns are
    /// grouped under "Dataset", and the rest are grouped under the table name.
    /// </summary>
    internal static List<AssetFieldMetadata> Fields(AssetSecondaryDatasetDescriptor descriptor, string table) =>
    [
        new("datasetType", "Dataset Type", "Dataset", true, null, descriptor.SourceName, true),
        new("datasetId", "Dataset ID", "Dataset", true, null, descriptor.SourceName, true),
        new("table", "Table", "Dataset", true, null, descriptor.SourceName, true),
        new("name", "Name", table, true, null, descriptor.SourceName, true),
        new("key", "Key", table, true, null, descriptor.SourceName, true),
        new("value", "Value", table, true, null, descriptor.SourceName, true),
        new("unit", "Unit", table, true, null, descriptor.SourceName, true),
        new("source", "Source", table, true, null, descriptor.SourceName, true)
    ];

    /// <summary>
    /// The reason is chosen in order. First comes the table's own text, if that table is marked not
    /// ready. Next comes the dataset's reason, or a generated one, when the dataset is not ready.
    /// Otherwise the dataset is ready but holds no data, for example "No persisted X data is
    /// available for table 'result'."
    /// </summary>
    internal static string NotReadyReason(AssetSecondaryDatasetDescriptor descriptor, string table)
    {
        var match = descriptor.Tables.FirstOrDefault(item => string.Equals(item.Name, table, StringComparison.OrdinalIgnoreCase));
        if (match?.QueryReady == false && !string.IsNullOrWhiteSpace(match.NotReadyReason)) return match.NotReadyReason!;
        return !descriptor.DefaultQueryReady
            ? descriptor.NotReadyReason ?? $"{descriptor.DisplayName} is not ready for read exposure."
            : $"No persisted {descriptor.DisplayName} data is available for table '{table}'.";
    }

    /// <summary>
    /// Both the descriptor's SourceName and each table's SourceType are set to the display name.
    /// </summary>
    internal static AssetSecondaryDatasetDescriptor NotReadyDescriptor(
        string assetDomain,
        string datasetType,
        string displayName,
        string defaultDatasetId,
        string reason,
        params string[] tables) =>
        new(
            assetDomain,
            datasetType,
            displayName,
            defaultDatasetId,
            displayName,
            false,
            reason,
            BuildTables(displayName, displayName, tables));

    /// <summary>
    /// Same shape as NotReadyDescriptor, but ready and with no reason.
    /// </summary>
    internal static AssetSecondaryDatasetDescriptor ReadyDescriptor(
        string assetDomain,
        string datasetType,
        string displayName,
        string defaultDatasetId,
        params string[] tables) =>
        new(
            assetDomain,
            datasetType,
            displayName,
            defaultDatasetId,
            displayName,
            true,
            null,
            BuildTables(displayName, displayName, tables));

    /// <summary>
    /// ToDictionary throws ArgumentException if two entries share a table name that differs only by
    /// case. Names that match no table are ignored. The result is a new record with a new Tables
    /// list.
    /// </summary>
    internal static AssetSecondaryDatasetDescriptor WithNotReadyTables(
        AssetSecondaryDatasetDescriptor descriptor,
        params (string Table, string Reason)[] notReadyTables)
    {
        var reasons = notReadyTables.ToDictionary(item => item.Table, item => item.Reason, StringComparer.OrdinalIgnoreCase);
        return descriptor with
        {
            Tables = descriptor.Tables
                .Select(table => reasons.TryGetValue(table.Name, out var reason) ? NotReadyTable(table, reason) : table)
                .ToList()
        };
    }

    /// <summary>
    /// PrimaryKey is copied into a new list, so the not-ready copy does not share that list with
    /// the source table.
    /// </summary>
    private static AssetSecondaryTableMetadata NotReadyTable(AssetSecondaryTableMetadata table, string? reason) =>
        new()
        {
            Name = table.Name,
            DisplayName = table.DisplayName,
            SourceType = table.SourceType,
            PrimaryKey = table.PrimaryKey.ToList(),
            QueryReady = false,
            NotReadyReason = reason
        };

    private static IReadOnlyList<AssetSecondaryDatasetRegistryItem> RegistryItemsForDescriptor(
        AssetSecondarySourceContext context,
        AssetSecondaryDatasetDescriptor descriptor,
        IReadOnlyList<string> datasetIds)
    {
        // Caller ids take priority. Otherwise the default id is used when it is not blank.
        // Otherwise there are no ids.
        var ids = datasetIds.Count > 0
            ? datasetIds
            : string.IsNullOrWhiteSpace(descriptor.DefaultDatasetId)
                ? Array.Empty<string>()
                : [descriptor.DefaultDatasetId];
        // With no ids at all, one item with a null id is returned, marked not ready as "No X
        // datasets are available."
        if (ids.Count == 0)
        {
            return
            [
                NewItem(context, descriptor, null, false, $"No {descriptor.DisplayName} datasets are available.")
            ];
        }
        return ids
            .Select(id => NewItem(
                context,
                descriptor,
                id,
                descriptor.DefaultQueryReady,
                descriptor.DefaultQueryReady ? null : descriptor.NotReadyReason))
            .ToArray();
    }

    /// <summary>
    /// Active is null when the descriptor has no default id. Otherwise it is true only for the item
    /// whose id equals the default id. Passing a null table to WithTables attaches every table, and
    /// RowCount keeps its default.
    /// </summary>
    private static AssetSecondaryDatasetRegistryItem NewItem(
        AssetSecondarySourceContext context,
        AssetSecondaryDatasetDescriptor descriptor,
        string? datasetId,
        bool queryReady,
        string? notReadyReason) =>
        WithTables(new AssetSecondaryDatasetRegistryItem
        {
            DatasetType = descriptor.DatasetType,
            DatasetId = datasetId,
            AssetDomain = context.AssetDomain,
            AssetType = context.AssetType,
            AssetTypeId = context.AssetTypeId,
            AssetTypeName = context.AssetTypeName,
            SourceName = descriptor.SourceName,
            QueryReady = queryReady,
            NotReadyReason = notReadyReason,
            Active = descriptor.DefaultDatasetId is null ? null : string.Equals(datasetId, descriptor.DefaultDatasetId, StringComparison.OrdinalIgnoreCase)
        }, null);

    /// <summary>
    /// Display names join the dataset name to ToDisplay of the table, so "X" plus "pipeRecords"
    /// gives "X Pipe Records". The collection initializer adds datasetId and key to the PrimaryKey
    /// list the metadata type creates.
    /// </summary>
    private static List<AssetSecondaryTableMetadata> BuildTables(string displayName, string sourceName, IReadOnlyList<string> tables) =>
        tables.Select(table => new AssetSecondaryTableMetadata
        {
            Name = table,
            DisplayName = displayName + " " + ToDisplay(table),
            SourceType = sourceName,
            PrimaryKey = { "datasetId", "key" }
        }).ToList();

    /// <summary>
    /// Capitalizes the first character and puts a space before every later upper-case letter. So
    /// "resultTable" becomes "Result Table", and "pumpID" becomes "Pump I D". Blank input gives an
    /// empty string.
    /// </summary>
    internal static string ToDisplay(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;
        var chars = new List<char> { char.ToUpperInvariant(value[0]) };
        foreach (var item in value.Skip(1))
        {
            if (char.IsUpper(item)) chars.Add(' ');
            chars.Add(item);
        }
        return new string(chars.ToArray());
    }

    /// <summary>
    /// Null is treated as empty. Only letters and digits are kept, lower-cased invariantly.
    /// </summary>
    private static string NormalizeToken(string? value) =>
        new((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
}
