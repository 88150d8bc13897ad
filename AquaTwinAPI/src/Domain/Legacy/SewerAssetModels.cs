/*
 * Plain data shapes for sewer asset queries: field metadata that describes what can be asked, a
 * query made of fields and filters, and a result that holds either rows or the reason it could not
 * run. They hold no logic beyond defaults and setters that accept null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.Domain.Legacy;

/// <summary>
/// Public field metadata for a sewer asset type.
/// </summary>
public sealed class SewerAssetFieldDefinition
{
    public string Name { get; init; } = string.Empty;
    public IReadOnlyList<string> Aliases { get; init; } = Array.Empty<string>();
    public string Type { get; init; } = string.Empty;
    public string? UnitFamily { get; init; }
    public IReadOnlyList<string> Operators { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Presets { get; init; } = Array.Empty<string>();
    public bool ZeroIsMissing { get; init; }
}

/// <summary>
/// One structured filter condition. Numeric conditions can include a unit.
/// </summary>
public sealed class SewerAssetFilter
{
    public string Field { get; init; } = string.Empty;
    public string Op { get; init; } = string.Empty;
    /// <summary>
    /// Kept as raw JSON so one filter can hold a string, a number or a boolean; an unset value is a
    /// default JsonElement whose ValueKind is Undefined.
    /// </summary>
    public JsonElement Value { get; init; }
    public string? Unit { get; init; }
}

public sealed class SewerAssetQuery
{
    private IReadOnlyList<string> _fields = Array.Empty<string>();
    private IReadOnlyList<SewerAssetFilter> _filters = Array.Empty<SewerAssetFilter>();

    public string AssetType { get; init; } = string.Empty;
    public string? Preset { get; init; }
    public IReadOnlyList<string> Fields
    {
        get => _fields;
        // A null assigned at initialisation becomes an empty list, so readers of Fields and
        // Filters never see null.
        init => _fields = value ?? Array.Empty<string>();
    }
    public IReadOnlyList<SewerAssetFilter> Filters
    {
        get => _filters;
        init => _filters = value ?? Array.Empty<SewerAssetFilter>();
    }
    public int? Limit { get; init; }
}

public sealed class SewerAssetQueryResult
{
    public bool Ready { get; init; }
    public string? Reason { get; init; }
    public string AssetType { get; init; } = string.Empty;
    public string Preset { get; init; } = "summary";
    public IReadOnlyList<string> FieldsReturned { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> UnknownFields { get; init; } = Array.Empty<string>();
    public int Count { get; init; }
    public int Limit { get; init; }
    public bool Truncated { get; init; }
    public IReadOnlyList<IReadOnlyDictionary<string, object?>> Rows { get; init; } = Array.Empty<IReadOnlyDictionary<string, object?>>();

    /// <summary>
    /// Failure result with no rows: Count stays 0, Truncated stays false, Preset keeps its
    /// "summary" default and Limit is reported as 100.
    /// </summary>
    public static SewerAssetQueryResult NotReady(string reason, string assetType = "")
    {
        return new SewerAssetQueryResult
        {
            Ready = false,
            Reason = reason,
            AssetType = assetType,
            Limit = 100
        };
    }
}
