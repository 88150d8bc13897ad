/*
 * Plain data shapes for a sewer asset query: a field definition with aliases, unit family and
 * allowed operators, a filter whose operand stays raw JSON, the query itself and its result. Query
 * and result are immutable after initialization, and the result carries rows as name-to-value
 * dictionaries together with the fields returned and the names it did not recognize.
 */
using AquaTwinAPI.ApiSurface.Arguments;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace AquaTwinAPI.Domain.Legacy;

/// <summary>
/// Declarative description of a domain asset property.
/// </summary>
public sealed class SewerAssetFieldDefinition
{
    public string Name { get; init; } = string.Empty;

    public IReadOnlyList<string> Aliases { get; init; } = Array.Empty<string>();

    public string Type { get; init; } = string.Empty;

    public string? UnitFamily { get; init; }

    public bool ZeroIsMissing { get; init; }

    public IReadOnlyList<string> Operators { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Presets { get; init; } = Array.Empty<string>();
}

public sealed class SewerAssetFilter
{
    public string Field { get; init; } = string.Empty;

    public string Op { get; init; } = string.Empty;

    /// <summary>
    /// Kept as a raw JsonElement so the operand's type is not fixed here; if it is never set, its
    /// ValueKind is Undefined.
    /// </summary>
    public JsonElement Value { get; init; }

    public string? Unit { get; init; }
}

public sealed class SewerAssetQuery
{
    public string AssetType { get; init; } = string.Empty;

    public string? Preset { get; init; }

    /// <summary>
    /// The init accessor replaces null with an empty array, so Fields is never null even when an
    /// initializer or deserializer passes null.
    /// </summary>
    public IReadOnlyList<string> Fields { get => _fields; init => _fields = value ?? Array.Empty<string>(); }

    /// <summary>
    /// Same null-to-empty rule as Fields.
    /// </summary>
    public IReadOnlyList<SewerAssetFilter> Filters { get => _filters; init => _filters = value ?? Array.Empty<SewerAssetFilter>(); }

    public int? Limit { get; init; }

    private IReadOnlyList<string> _fields = Array.Empty<string>();
    private IReadOnlyList<SewerAssetFilter> _filters = Array.Empty<SewerAssetFilter>();
}

public sealed class SewerAssetQueryResult
{
    public bool Ready { get; init; }

    public string? Reason { get; init; }

    /// <summary>
    /// A not-ready result always reports Limit 100 and keeps the defaults Preset "summary", Count 0
    /// and no rows, whatever the caller's query asked for.
    /// </summary>
    public static SewerAssetQueryResult NotReady(string reason, string assetType = "") =>
        new() { Ready = false, Reason = reason, AssetType = assetType, Limit = 100 };

    public string AssetType { get; init; } = string.Empty;

    public string Preset { get; init; } = "summary";

    public int Count { get; init; }

    public int Limit { get; init; }

    public bool Truncated { get; init; }

    public IReadOnlyList<string> FieldsReturned { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> UnknownFields { get; init; } = Array.Empty<string>();

    public IReadOnlyList<IReadOnlyDictionary<string, object?>> Rows { get; init; } =
        Array.Empty<IReadOnlyDictionary<string, object?>>();
}
