/*
 * Reads the dataset name an asset analysis request refers to from its JSON arguments, and checks
 * whether a name can serve as a single file name segment. Property lookups ignore case and take
 * the first match.
 */
using System.Text.Json;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetAnalysisNameArguments
{
    /// <summary>
    /// Returns a reason to reject, or null when the name is acceptable. A blank name fails first.
    /// After that, rooted paths fail, as does any ".." anywhere (so "v1..v2" fails too), any
    /// separator or volume character, and any character the current platform forbids in file names.
    /// These character sets come from System.IO.Path, so results can differ between Windows and
    /// Unix.
    /// </summary>
    public static string? GetUnsafeDatasetIdReason(string? datasetId)
    {
        if (string.IsNullOrWhiteSpace(datasetId))
        {
            return "Asset analysis name is required.";
        }

        if (System.IO.Path.IsPathRooted(datasetId) ||
            datasetId.Contains("..", System.StringComparison.Ordinal) ||
            datasetId.IndexOf(System.IO.Path.DirectorySeparatorChar) >= 0 ||
            datasetId.IndexOf(System.IO.Path.AltDirectorySeparatorChar) >= 0 ||
            datasetId.IndexOf(System.IO.Path.VolumeSeparatorChar) >= 0 ||
            datasetId.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
        {
            return "Asset analysis name must be a single safe file name segment.";
        }

        return null;
    }

    /// <summary>
    /// A non-blank datasetId wins; otherwise the type-specific name is used, then name. The
    /// fallback happens only when the specific property is missing or not a scalar, so
    /// {"riskName":"","name":"N"} returns an empty string for risk, not N. A null or unknown type
    /// reads only name.
    /// </summary>
    public static string? GetDatasetId(JsonElement arguments, string datasetType)
    {
        var explicitDatasetId = GetOptionalString(arguments, "datasetId");
        if (!string.IsNullOrWhiteSpace(explicitDatasetId))
        {
            return explicitDatasetId;
        }

        return datasetType?.Trim().ToLowerInvariant() switch
        {
            "risk" => GetOptionalString(arguments, "riskName") ?? GetOptionalString(arguments, "name"),
            "rehab" => GetOptionalString(arguments, "rehabName") ?? GetOptionalString(arguments, "name"),
            "lof" => GetOptionalString(arguments, "lofName") ?? GetOptionalString(arguments, "name"),
            "cof" => GetOptionalString(arguments, "cofName") ?? GetOptionalString(arguments, "name"),
            "inspection" => GetOptionalString(arguments, "inspectionName") ?? GetOptionalString(arguments, "name"),
            _ => GetOptionalString(arguments, "name"),
        };
    }

    /// <summary>
    /// Scalars become text: numbers keep their JSON text, and booleans become True or False. Null,
    /// arrays and objects count as missing. Only the first case-insensitive match is used, so a
    /// later duplicate with different casing is ignored.
    /// </summary>
    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        JsonElement? selectedValue = null;
        foreach (var property in arguments.EnumerateObject())
        {
            if (string.Equals(property.Name, propertyName, System.StringComparison.OrdinalIgnoreCase))
            {
                selectedValue = property.Value;
                break;
            }
        }

        if (!selectedValue.HasValue)
        {
            return null;
        }

        return selectedValue.Value.ValueKind switch
        {
            JsonValueKind.String => selectedValue.Value.GetString(),
            JsonValueKind.Number => selectedValue.Value.ToString(),
            JsonValueKind.True => bool.TrueString,
            JsonValueKind.False => bool.FalseString,
            _ => null,
        };
    }
}
