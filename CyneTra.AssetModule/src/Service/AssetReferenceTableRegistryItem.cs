/*
 * Describes one reference table in a registry listing: its source, domain and asset type, a
 * readiness flag, and the arguments, filters, sorts and field lists it exposes, each list
 * defaulting to empty.
 */
namespace CyneTra.AssetModule.Service;

public sealed class AssetReferenceTableRegistryItem
{
    public string Table { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public string SourceName { get; init; } = string.Empty;

    public string AssetDomain { get; init; } = string.Empty;

    public string AssetType { get; init; } = string.Empty;

    public string AssetTypeName { get; init; } = string.Empty;

    /// <summary>
    /// Null when no numeric type id is set, which stays distinct from zero.
    /// </summary>
    public int? AssetTypeId { get; init; }

    public bool QueryReady { get; init; }

    /// <summary>
    /// The only string here without an empty default, so it is null unless set.
    /// </summary>
    public string? NotReadyReason { get; init; }

    public List<string> RequiredArguments { get; init; } = new();

    public List<string> SupportedFilters { get; init; } = new();

    public List<string> SupportedSorts { get; init; } = new();

    public List<string> DefaultProjectionFields { get; init; } = new();

    public List<string> VisibleFields { get; init; } = new();

    public List<string> RawFields { get; init; } = new();

    public List<string> ProjectableFields { get; init; } = new();
}
