/*
 * Immutable records that hold the parameters, with defaults, for three kinds of secondary asset
 * requests; they carry no logic of their own.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Only AssetDomain is required; every other selector defaults to null or false.
/// </summary>
public sealed record AssetSecondaryRegistryRequest(
    string AssetDomain,
    string? AssetType = null,
    string? DatasetType = null,
    bool IncludeInactive = false,
    string? DatasetId = null,
    string? Table = null
);

/// <summary>
/// Unlike the registry request, AssetType and DatasetType are required here.
/// </summary>
public sealed record AssetSecondaryMetadataRequest(
    string AssetDomain,
    string AssetType,
    string DatasetType,
    bool IncludeInactive = false,
    string? DatasetId = null,
    string? Table = null
);

/// <summary>
/// Adds paging, filters and field selection; Offset and Limit both default to 0, and ViewMode
/// defaults to uiVisible.
/// </summary>
public sealed record AssetSecondaryRowsRequest(
    string AssetDomain,
    string AssetType,
    string DatasetType,
    string? AssetId = null,
    string? DatasetId = null,
    bool ActiveOnly = false,
    bool IncludeInactive = false,
    IReadOnlyList<AssetDataFilter>? Filters = null,
    IReadOnlyList<string>? Fields = null,
    int Offset = 0,
    int Limit = 0,
    bool IncludeMetadata = false,
    IReadOnlyList<string>? AdditionalFields = null,
    string ViewMode = "uiVisible",
    string? Table = null,
    long? InspectionId = null,
    long? ConditionId = null,
    string? MediaType = null,
    bool AllowSourceWideFilters = false
);
