/*
 * Defines the contour map action's request, preview and result shapes and turns loosely typed JSON
 * arguments into a validated request. Parse reads each argument with lenient helpers, resolves the
 * field through ContourMapService and canonicalises the scope, reporting problems as a result
 * object. The preview's fingerprint serialises its target details, junction ids and side effects,
 * which the handlers hand to the preview store at issue and consume time.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CyneTra.ModelModule.ContourMap;

namespace AquaTwinAPI.Domain.Water;

public sealed class ContourMapActionRequest
{
    public string Field { get; init; } = string.Empty;

    /// <summary>all, selection, or junctionIds.</summary>
    public string Scope { get; init; } = "all";

    public IReadOnlyList<string> JunctionIds { get; init; } = Array.Empty<string>();

    public bool PersistField { get; init; } = true;

    /// <summary>
    /// Checks run field, then scope, then junction ids, and the first failing rule's message is
    /// returned as an Invalid result.
    /// </summary>
    internal static ContourMapActionRequestParseResult Parse(JsonElement arguments)
    {
        // A missing or blank field skips resolution and ends up as an empty string; a non-blank
        // value must resolve through ContourMapService, and the resolved name replaces the raw
        // text.
        var rawField = ReadString(arguments, "field");
        if (!string.IsNullOrWhiteSpace(rawField))
        {
            if (!ContourMapService.TryResolveField(rawField, out var resolvedField))
            {
                return ContourMapActionRequestParseResult.Invalid(
                    $"field must be one of: {string.Join(", ", ContourMapService.SupportedFields)}.");
            }

            rawField = resolvedField;
        }

        rawField ??= string.Empty;
        // Scope defaults to all when absent; a number such as 3 arrives as the text "3" and fails
        // normalisation.
        var rawScope = ReadString(arguments, "scope") ?? "all";
        var normalizedScope = NormalizeScope(rawScope);
        if (normalizedScope is null)
        {
            return ContourMapActionRequestParseResult.Invalid("scope must be all, selection, or junctionIds.");
        }

        var junctionIds = ReadStringArray(arguments, "junctionIds", "junctionIDList", "ids");
        // Junction ids are read for every scope but required only for junctionIds; with other
        // scopes any ids given are still passed through.
        if (string.Equals(normalizedScope, "junctionIds", StringComparison.Ordinal) && junctionIds.Count < 1)
        {
            return ContourMapActionRequestParseResult.Invalid("junctionIds is required when scope is junctionIds.");
        }

        // Only the JSON literals true and false, or strings bool.TryParse accepts such as "False",
        // are honoured; anything else falls back to true.
        var persistField = ReadBool(arguments, "persistField") ?? true;
        return ContourMapActionRequestParseResult.Valid(new ContourMapActionRequest
        {
            Field = rawField,
            Scope = normalizedScope,
            JunctionIds = junctionIds,
            PersistField = persistField
        });
    }

    /// <summary>
    /// Case-insensitive with canonical output: "Selection" gives "selection" and "Junctions" gives
    /// "junctionIds"; unknown text gives null.
    /// </summary>
    private static string? NormalizeScope(string value)
    {
        if (string.Equals(value, "all", StringComparison.OrdinalIgnoreCase)) return "all";
        if (string.Equals(value, "selection", StringComparison.OrdinalIgnoreCase)) return "selection";
        if (string.Equals(value, "junctionIds", StringComparison.OrdinalIgnoreCase)
            || string.Equals(value, "junctions", StringComparison.OrdinalIgnoreCase))
        {
            return "junctionIds";
        }

        return null;
    }

    /// <summary>
    /// Takes the first listed property present; non-string values come back as their raw JSON text,
    /// so 42 yields "42".
    /// </summary>
    private static string? ReadString(JsonElement element, params string[] propertyNames)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var propertyName in propertyNames)
        {
            if (!element.TryGetProperty(propertyName, out var property))
            {
                continue;
            }

            return property.ValueKind == JsonValueKind.String ? property.GetString() : property.ToString();
        }

        return null;
    }

    /// <summary>
    /// Stops at the first listed name that exists, even if its list is empty. An array keeps
    /// trimmed non-blank items, so ["J-1", " ", 7] gives "J-1" and "7"; a scalar " J-2 " becomes
    /// the one-item list "J-2".
    /// </summary>
    private static IReadOnlyList<string> ReadStringArray(JsonElement element, params string[] propertyNames)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return Array.Empty<string>();
        }

        foreach (var propertyName in propertyNames)
        {
            if (!element.TryGetProperty(propertyName, out var property))
            {
                continue;
            }

            if (property.ValueKind == JsonValueKind.Array)
            {
                return property.EnumerateArray()
                    .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString() : item.ToString())
                    .Where(value => !string.IsNullOrWhiteSpace(value))
                    .Select(value => value!.Trim())
                    .ToList();
            }

            var scalar = property.ValueKind == JsonValueKind.String ? property.GetString() : property.ToString();
            return string.IsNullOrWhiteSpace(scalar) ? Array.Empty<string>() : new[] { scalar.Trim() };
        }

        return Array.Empty<string>();
    }

    /// <summary>
    /// Unlike the other readers, a present but unusable value moves on to the next listed name
    /// instead of ending the search.
    /// </summary>
    private static bool? ReadBool(JsonElement element, params string[] propertyNames)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var propertyName in propertyNames)
        {
            if (!element.TryGetProperty(propertyName, out var property))
            {
                continue;
            }

            if (property.ValueKind == JsonValueKind.True) return true;
            if (property.ValueKind == JsonValueKind.False) return false;
            if (property.ValueKind == JsonValueKind.String && bool.TryParse(property.GetString(), out var parsed))
            {
                return parsed;
            }
        }

        return null;
    }
}

/// <summary>
/// Request is never null: a failed parse carries a default request alongside its message.
/// </summary>
internal sealed class ContourMapActionRequestParseResult
{
    private ContourMapActionRequestParseResult(bool isValid, ContourMapActionRequest request, string errorMessage)
    {
        IsValid = isValid;
        Request = request;
        ErrorMessage = errorMessage;
    }

    public bool IsValid { get; }

    public ContourMapActionRequest Request { get; }

    public string ErrorMessage { get; }

    public static ContourMapActionRequestParseResult Valid(ContourMapActionRequest request) =>
        new(true, request, string.Empty);

    public static ContourMapActionRequestParseResult Invalid(string errorMessage) =>
        new(false, new ContourMapActionRequest(), errorMessage);
}

/// <summary>
/// Preview payload built by the runner; the handler fills ConfirmationToken and ExpiresAt after the
/// store issues a token.
/// </summary>
public sealed class ContourMapActionPreview
{
    public string Action { get; init; } = "contourMap";

    public string Domain { get; init; } = "water";

    public string UiRoot { get; init; } = "map";

    public string Source { get; init; } = "CyneTra.ModelModule.ContourMap.ContourMapService";

    public bool DirectRunAvailable { get; init; } = true;

    public string Field { get; init; } = string.Empty;

    public string Scope { get; init; } = "all";

    public int ScopeCount { get; init; }

    public int? SelectedCount { get; init; }

    public string ActiveScenario { get; init; } = string.Empty;

    public string ProjectName { get; init; } = string.Empty;

    public string OutputRasterName { get; init; } = "Contour.tif";

    public string IdwTool { get; init; } = string.Empty;

    public bool PersistField { get; init; } = true;

    /// <summary>
    /// Hidden from JSON output but still part of the fingerprint, so a different junction list
    /// gives a different fingerprint.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<string> ConfirmationJunctionIds { get; init; } = Array.Empty<string>();

    public bool Is3DAnalystAvailable { get; init; }

    public string Risk { get; init; } = "mutatingAction";

    public bool RequiresHostApproval { get; init; } = true;

    public string[] SideEffects { get; init; } = new[]
    {
        "writes DataPoints feature class rows",
        "creates or replaces Contour.tif in asset data",
        "adds Contour.tif raster layer to the active map",
        "optionally updates AssetRegInfo.ContourMapField"
    };

    /// <summary>
    /// Settable, unlike most members, because the handler writes it after the runner has built the
    /// preview.
    /// </summary>
    public string ConfirmationToken { get; set; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; set; }

    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>
    /// Serialises an anonymous object, which the JsonIgnore attributes do not affect, so
    /// ConfirmationJunctionIds is included while ConfirmationToken and ExpiresAt are left out; the
    /// same values always give the same text.
    /// </summary>
    public string GetConfirmationFingerprint() =>
        JsonSerializer.Serialize(new
        {
            Action,
            Domain,
            UiRoot,
            Source,
            DirectRunAvailable,
            Field,
            Scope,
            ScopeCount,
            SelectedCount,
            ActiveScenario,
            ProjectName,
            OutputRasterName,
            IdwTool,
            Is3DAnalystAvailable,
            PersistField,
            ConfirmationJunctionIds,
            Risk,
            RequiresHostApproval,
            SideEffects
        });
}

/// <summary>
/// Result data for a completed run: field, scope and IDW tool, counts, output raster and layer
/// names, and a failure reason.
/// </summary>
public sealed class ContourMapActionResult
{
    public string Field { get; init; } = string.Empty;

    public string Scope { get; init; } = "all";

    public int ScopeCount { get; init; }

    public int PointCount { get; init; }

    public int SkippedCount { get; init; }

    public string OutputRasterName { get; init; } = "Contour.tif";

    public string OutputRasterPath { get; init; } = string.Empty;

    public string LayerName { get; init; } = string.Empty;

    public bool Is3DAnalystAvailable { get; init; }

    public string IdwTool { get; init; } = string.Empty;

    public string FailureReason { get; init; } = string.Empty;
}
