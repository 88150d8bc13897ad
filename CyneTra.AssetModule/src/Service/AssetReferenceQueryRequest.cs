/*
 * Immutable records that name a domain, asset type and table for a metadata lookup or a paged row
 * query.
 */
namespace CyneTra.AssetModule.Service;

public sealed record AssetReferenceMetadataRequest(
 string AssetDomain,
 string AssetType,
 string Table,
 string? ScenarioName = null);

/// <summary>
/// Omitted arguments mean offset 0, limit 100, no metadata and view mode uiVisible.
/// </summary>
public sealed record AssetReferenceRowsRequest(
 string AssetDomain,
 string AssetType,
 string Table,
 IReadOnlyList<string>? Fields = null,
 IReadOnlyList<string>? AdditionalFields = null,
 IReadOnlyList<AssetDataFilter>? Filters = null,
 int Offset = 0,
 int Limit = 100,
 bool IncludeMetadata = false,
 string ViewMode = "uiVisible",
 string? ScenarioName = null);
