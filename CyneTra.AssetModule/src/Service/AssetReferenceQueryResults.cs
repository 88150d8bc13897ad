/*
 * Result shapes for reference-table queries: a shared base adds table, source, scenario and status
 * fields to AssetDataResultBase, and subclasses extend it for registry, metadata and row-page
 * results.
 */
namespace CyneTra.AssetModule.Service;

/// <summary>
/// Properties are init-only, and strings default to empty instead of null.
/// </summary>
public class AssetReferenceResultBase : AssetDataResultBase
{
    public string Table { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public string SourceName { get; init; } = string.Empty;

    public string ScenarioName { get; init; } = string.Empty;

    public bool ScenarioSensitive { get; init; }

    public bool Partial { get; init; }

    public bool Truncated { get; init; }

    public bool UsedActiveAssetTypeDefault { get; init; }
}

public sealed class AssetReferenceRegistryResult : AssetReferenceResultBase
{
    public List<AssetReferenceTableRegistryItem> Tables { get; init; } = new();
}

public sealed class AssetReferenceMetadataResult : AssetReferenceResultBase
{
    public List<AssetFieldMetadata> Fields { get; init; } = new();

    public List<string> DefaultProjectionFields { get; init; } = new();

    public List<string> VisibleFields { get; init; } = new();

    public List<string> RawFields { get; init; } = new();
}

public sealed class AssetReferenceRowsResult : AssetReferenceResultBase
{
    public List<AssetFieldMetadata> Fields { get; init; } = new();

    /// <summary>
    /// Each row maps field names to possibly null values; the outer list itself stays mutable.
    /// </summary>
    public List<IReadOnlyDictionary<string, object?>> Rows { get; init; } = new();

    public int Offset { get; init; }

    public int Limit { get; init; }

    /// <summary>
    /// Returned is a stored value, not computed from Rows.
    /// </summary>
    public int Returned { get; init; }

    public int TotalAvailable { get; init; }
}
