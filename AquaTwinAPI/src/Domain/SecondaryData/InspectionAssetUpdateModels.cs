/*
 * Turns a JSON arguments object for copying inspection fields onto asset fields into an immutable
 * InspectionUpdateArguments, and defines the row shape for update results. Parse hands each
 * property to the strict readers in UpdateJson. It fills in a default for each optional setting,
 * then checks the rules that span several fields. The first problem found is thrown as an
 * ArgumentException, so a returned object has passed every check.
 */
using System.Text.Json;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Factor is 1 when the request omits it or sends null. Otherwise it is a finite number above zero.
/// </summary>
public sealed record InspectionUpdateMapping(string InspectionField, string AssetField, double Factor);
/// <summary>
/// Value holds a JSON scalar or null, cloned so it stays readable after the parsed document is
/// gone.
/// </summary>
public sealed record InspectionUpdateResolution(string RowKey, JsonElement Value);

/// <summary>
/// The property defaults match the fallbacks Parse uses for missing JSON properties.
/// </summary>
public sealed class InspectionUpdateArguments
{
    public string InspectionKind { get; init; } = "CCTV";
    public string DatasetId { get; init; } = "";
    public string Scope { get; init; } = "allActive";
    public IReadOnlyList<long> InspectionIds { get; init; } = [];
    public string ExistingValues { get; init; } = "updateEmptyOnly";
    public string BlankValues { get; init; } = "ignore";
    public IReadOnlyList<InspectionUpdateMapping> Mappings { get; init; } = [];
    public string? BasePreviewId { get; init; }
    public IReadOnlyList<InspectionUpdateResolution> Resolutions { get; init; } = [];

    public static InspectionUpdateArguments Parse(JsonElement arguments)
    {
        UpdateJson.Object(arguments, "inspectionKind", "datasetId", "scope", "inspectionIds", "existingValues", "blankValues", "mappings", "basePreviewId", "resolutions");
        var inspectionKind = UpdateJson.Kind(arguments);
        var datasetId = UpdateJson.String(arguments, "datasetId", true)!;
        // Rejects a datasetId that could reach another location when used as a file name. For
        // example "..", "a/b" (where '/' is an invalid file-name character) and "name." all throw.
        if (datasetId is "." or ".." || datasetId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || datasetId.EndsWith('.') || datasetId.EndsWith(' '))
            throw new ArgumentException("datasetId must be an inspection dataset name, without path components.");
        var scope = UpdateJson.Enum(arguments, "scope", "allActive", "allActive", "inspectionIds");
        var existing = UpdateJson.Enum(arguments, "existingValues", "updateEmptyOnly", "updateEmptyOnly", "overwrite");
        var blank = UpdateJson.Enum(arguments, "blankValues", "ignore", "ignore", "overwriteWithEmptyValues");
        // Blank values can only replace existing ones, so this pairing can never take effect and
        // is refused.
        if (existing == "updateEmptyOnly" && blank == "overwriteWithEmptyValues") throw new ArgumentException("Overwriting with empty values requires existingValues=overwrite.");
        // Each ID must be a JSON number that fits in a long and is above zero. So 3.5, 0 and "7"
        // all throw.
        var ids = UpdateJson.Array(arguments, "inspectionIds", 10_000).Select(id => id.ValueKind == JsonValueKind.Number && id.TryGetInt64(out var v) && v > 0 ? v : throw new ArgumentException("inspectionIds must contain positive integer IDs.")).ToArray();
        if (ids.Length != ids.Distinct().Count()) throw new ArgumentException("inspectionIds must be unique.");
        // With scope=inspectionIds the list must be nonempty. With scope=allActive it must be
        // empty, so [5] with allActive throws.
        if (scope == "inspectionIds" ? ids.Length == 0 : ids.Length != 0) throw new ArgumentException("Supply inspectionIds only with scope=inspectionIds, with at least one ID.");
        var mappings = UpdateJson.Array(arguments, "mappings", 100).Select(m =>
        {
            UpdateJson.Object(m, "inspectionField", "assetField", "factor");
            var factor = 1d;
            // Absent or null factor leaves factor at 1. Any other value must parse as a finite
            // double above zero, so 0, -2 and "2" throw.
            if (m.TryGetProperty("factor", out var f) && f.ValueKind != JsonValueKind.Null && (f.ValueKind != JsonValueKind.Number || !f.TryGetDouble(out factor) || !double.IsFinite(factor) || factor <= 0))
                throw new ArgumentException("factor must be a finite positive number.");
            return new InspectionUpdateMapping(UpdateJson.String(m, "inspectionField", true)!, UpdateJson.String(m, "assetField", true)!, factor);
        }).ToArray();
        if (mappings.Length == 0) throw new ArgumentException("Supply at least one explicit field mapping; discover suggested mappings with metadata.read.");
        // Two mappings may read the same inspection field, but "Diameter" and "diameter" count as
        // the same asset field and throw.
        if (mappings.Select(m => m.AssetField).Distinct(StringComparer.OrdinalIgnoreCase).Count() != mappings.Length) throw new ArgumentException("Map each asset field only once.");
        var resolutions = UpdateJson.Array(arguments, "resolutions", 10_000).Select(r =>
        {
            UpdateJson.Object(r, "rowKey", "value");
            // The value property must be present, though it may be null. Arrays and objects are
            // refused.
            if (!r.TryGetProperty("value", out var value) || value.ValueKind is JsonValueKind.Array or JsonValueKind.Object) throw new ArgumentException("Resolution value must be a scalar or null.");
            return new InspectionUpdateResolution(UpdateJson.String(r, "rowKey", true)!, value.Clone());
        }).ToArray();
        // Row keys are compared case-sensitively, so "r1" and "R1" may each have a resolution.
        if (resolutions.Select(r => r.RowKey).Distinct(StringComparer.Ordinal).Count() != resolutions.Length) throw new ArgumentException("Each row may have only one resolution.");
        var basePreviewId = UpdateJson.String(arguments, "basePreviewId", false);
        if (resolutions.Length > 0 && basePreviewId is null) throw new ArgumentException("Resolutions require basePreviewId from the reviewed preview.");
        return new InspectionUpdateArguments { InspectionKind = inspectionKind, DatasetId = datasetId, Scope = scope, InspectionIds = ids, ExistingValues = existing, BlankValues = blank, Mappings = mappings, BasePreviewId = basePreviewId, Resolutions = resolutions };
    }
}

internal static class UpdateJson
{
    /// <summary>
    /// Checks that json is an object and that each property name is allowed and appears only once.
    /// It does not require any of the allowed names to be present.
    /// </summary>
    public static void Object(JsonElement json, params string[] names)
    {
        if (json.ValueKind != JsonValueKind.Object) throw new ArgumentException("Arguments must be a JSON object.");
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var p in json.EnumerateObject()) if (!seen.Add(p.Name) || !names.Contains(p.Name, StringComparer.Ordinal)) throw new ArgumentException("Unknown or duplicate argument: " + p.Name);
    }
    /// <summary>
    /// A missing property gives null, or throws when required. An explicit JSON null throws because
    /// its kind is not String. Strings must have a non-whitespace character and at most 1024
    /// characters.
    /// </summary>
    public static string? String(JsonElement json, string name, bool required = false)
    {
        if (!json.TryGetProperty(name, out var v)) return required ? throw new ArgumentException(name + " is required.") : null;
        if (v.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(v.GetString()) || v.GetString()!.Length > 1024) throw new ArgumentException(name + " must be a nonempty string of at most 1024 characters.");
        return v.GetString();
    }
    /// <summary>
    /// The fallback is checked against allowed like a supplied value, and the comparison is
    /// case-sensitive, so "cctv" throws.
    /// </summary>
    public static string Enum(JsonElement json, string name, string fallback, params string[] allowed)
    {
        var value = String(json, name) ?? fallback;
        if (!allowed.Contains(value, StringComparer.Ordinal)) throw new ArgumentException(name + " must be one of: " + string.Join(", ", allowed));
        return value;
    }
    public static string Kind(JsonElement json) => Enum(json, "inspectionKind", "CCTV", "CCTV", "MACP");
    /// <summary>
    /// A missing property gives an empty array. A null or oversized array throws, for example 10001
    /// inspectionIds against a max of 10000.
    /// </summary>
    public static JsonElement[] Array(JsonElement json, string name, int max)
    {
        if (!json.TryGetProperty(name, out var v)) return [];
        if (v.ValueKind != JsonValueKind.Array || v.GetArrayLength() > max) throw new ArgumentException($"{name} must be an array with at most {max} items.");
        return v.EnumerateArray().ToArray();
    }
    /// <summary>
    /// A missing property gives the fallback. Otherwise the value must be an Int32 from 0 to max
    /// inclusive.
    /// </summary>
    public static int Integer(JsonElement json, string name, int fallback, int max = int.MaxValue)
    {
        if (!json.TryGetProperty(name, out var v)) return fallback;
        if (v.ValueKind != JsonValueKind.Number || !v.TryGetInt32(out var i) || i < 0 || i > max) throw new ArgumentException($"{name} must be an integer between 0 and {max}.");
        return i;
    }
    /// <summary>
    /// The property is required, must parse as a UUID and must not be the all-zero UUID.
    /// </summary>
    public static Guid Guid(JsonElement json, string name) => System.Guid.TryParse(String(json, name, true), out var id) && id != System.Guid.Empty ? id : throw new ArgumentException(name + " must be a valid nonempty UUID.");
}

/// <summary>
/// Holds one result row with init-only values. The asset and inspection values sit next to the
/// conversion factor, the converted, resolved and update values, and a status and description.
/// </summary>
public sealed class InspectionUpdateRow
{
    public string RowKey { get; init; } = "";
    public string Asset { get; init; } = "";
    public long Inspection { get; init; }
    public object? AssetValue { get; init; }
    public object? PreviousValue { get; init; }
    public object? OriginalInspectionValue { get; init; }
    public double? ConversionFactor { get; init; }
    public object? ConvertedInspectionValue { get; init; }
    public string InspectionField { get; init; } = "";
    public string AssetField { get; init; } = "";
    public bool HasResolution { get; init; }
    public object? ResolvedValue { get; init; }
    public object? UpdateValue { get; init; }
    public string Status { get; init; } = "";
    public string Description { get; init; } = "";
}
