/*
 * Declares the request and result shapes for querying secondary datasets attached to an asset
 * domain and type: a dataset registry listing, field metadata, paged rows and grouped aggregates.
 * The four result classes share one base that adds dataset identity, source name and
 * Partial/Truncated flags to AssetDataResultBase. Registry items nest per-table and relationship
 * metadata. Two further records carry a resolved source's readiness with its reason, and an
 * all-optional registry request.
 */
using System.Collections.Generic;
using System.Data.Common;
using Newtonsoft.Json;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Only domain, asset type and dataset type are required. Filters, GroupBy and Metrics default to
/// null rather than empty, so consumers must handle null. ScanMode defaults to "bounded", MaxRows
/// to 0 and MaxGroups to 1000.
/// </summary>
public sealed record AssetSecondaryAggregateRequest(
    string AssetDomain,
    string AssetType,
    string DatasetType,
    string? DatasetId = null,
    IReadOnlyList<AssetDataFilter>? Filters = null,
    IReadOnlyList<string>? GroupBy = null,
    IReadOnlyList<AssetAggregateMetricRequest>? Metrics = null,
    string ScanMode = "bounded",
    int MaxRows = 0,
    int MaxGroups = 1000,
    string? Table = null);

/// <summary>
/// Partial and Truncated default to false. The string properties default to empty, while DatasetId
/// and Table stay null when unset.
/// </summary>
public class AssetSecondaryResultBase : AssetDataResultBase
{
    public string DatasetType { get; init; } = string.Empty;
    public string? DatasetId { get; init; }
    public string? Table { get; init; }
    public string SourceName { get; init; } = string.Empty;
    public bool Partial { get; init; }
    public bool Truncated { get; init; }
}

public sealed class AssetSecondaryRegistryResult : AssetSecondaryResultBase
{
    public List<AssetSecondaryDatasetRegistryItem> Datasets { get; init; } = [];
}

public sealed class AssetSecondaryMetadataResult : AssetSecondaryResultBase
{
    public List<AssetFieldMetadata> Fields { get; init; } = [];
    public List<AssetDataSection> Sections { get; init; } = [];
}

/// <summary>
/// Offset, Limit, TotalAvailable and Returned are set independently by whoever builds the result;
/// nothing here ties Returned to Rows.Count.
/// </summary>
public sealed class AssetSecondaryRowsResult : AssetSecondaryResultBase
{
    public List<AssetFieldMetadata> Fields { get; init; } = [];
    public List<IReadOnlyDictionary<string, object?>> Rows { get; init; } = [];
    public int Offset { get; init; }
    public int Limit { get; init; }
    public int TotalAvailable { get; init; }
    public int Returned { get; init; }
}

/// <summary>
/// Echoes the MaxRows, MaxGroups and ScanMode that applied, next to RowsScanned.
/// </summary>
public sealed class AssetSecondaryAggregateResult : AssetSecondaryResultBase
{
    public List<AssetAggregateGroupResult> Groups { get; init; } = [];
    public int MaxRows { get; init; }
    public int MaxGroups { get; init; }
    public int RowsScanned { get; init; }
    public string ScanMode { get; init; } = string.Empty;
}

/// <summary>
/// Readiness is reported twice: for the whole dataset here, and per table in Tables. AssetTypeId,
/// RowCount and Active are nullable, so "unknown" stays distinct from zero or false.
/// </summary>
public sealed class AssetSecondaryDatasetRegistryItem
{
    public string? DatasetId { get; init; }
    public string DatasetType { get; init; } = string.Empty;
    public string AssetDomain { get; init; } = string.Empty;
    public string AssetType { get; init; } = string.Empty;
    public string AssetTypeName { get; init; } = string.Empty;
    public int? AssetTypeId { get; init; }
    public bool QueryReady { get; init; }
    public string? NotReadyReason { get; init; }
    public int? RowCount { get; init; }
    public bool? Active { get; init; }
    public string SourceName { get; init; } = string.Empty;
    public List<AssetSecondaryTableMetadata> Tables { get; init; } = [];
    public List<AssetSecondaryRelationshipMetadata> Relationships { get; init; } = [];
}

public sealed class AssetSecondaryTableMetadata
{
    public string Name { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string SourceType { get; init; } = string.Empty;
    public List<string> PrimaryKey { get; init; } = [];
    /// <summary>
    /// Unlike a dataset item, whose QueryReady defaults to false, a table counts as ready unless
    /// set otherwise.
    /// </summary>
    public bool QueryReady { get; init; } = true;
    public string? NotReadyReason { get; init; }
}

public sealed class AssetSecondaryRelationshipMetadata
{
    public string FromTable { get; init; } = string.Empty;
    public string ToTable { get; init; } = string.Empty;
    public string FromKey { get; init; } = string.Empty;
    public string ToKey { get; init; } = string.Empty;
    public string RelationshipType { get; init; } = string.Empty;
    public string Source { get; init; } = string.Empty;
}

/// <summary>
/// AssetTypeId is non-nullable here, unlike on the registry item.
/// </summary>
public sealed record AssetSecondarySourceContext(
    bool Ready,
    string AssetDomain,
    int AssetTypeId,
    string AssetType,
    string AssetTypeName,
    string Reason);

/// <summary>
/// Every field is optional and defaults to null.
/// </summary>
public sealed record AssetReferenceRegistryRequest(
    string? AssetDomain = null,
    string? AssetType = null,
    string? Table = null,
    string? ScenarioName = null);
