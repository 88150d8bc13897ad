/*
 * Reads and validates JSON arguments for water graph requests. Optional readers return null or an
 * empty list when the root is not an object or a value has the wrong kind. Required readers trim
 * accepted strings; otherwise they throw an InvalidOperationException built by Failure, which
 * carries an ArgumentValidationError in its Data. Both array readers share FilterStrings, so
 * optional and required arrays drop and trim entries the same way.
 */
namespace AquaTwinAPI.Domain.Water;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

internal static class WaterGraphArgumentReader
{
    /// <summary>
    /// The same unanchored test for at least one non-whitespace character used by the other
    /// argument contracts; AssetTypeSchema uses it here.
    /// </summary>
    private const string NonBlankPattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]";

    /// <summary>
    /// Returns the string untrimmed, blanks included; any other value kind, or a nonobject root,
    /// yields null.
    /// </summary>
    internal static string? OptionalString(JsonElement arguments, string name)
    {
        return arguments.ValueKind == JsonValueKind.Object
            && arguments.TryGetProperty(name, out var value)
            && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
    }

    /// <summary>
    /// A missing or non-array property yields a new empty list, never null.
    /// </summary>
    internal static List<string> OptionalStringArray(JsonElement arguments, string name)
    {
        return arguments.ValueKind == JsonValueKind.Object &&
            arguments.TryGetProperty(name, out var value) &&
            value.ValueKind == JsonValueKind.Array
                ? FilterStrings(value)
                : new List<string>();
    }

    /// <summary>
    /// Drops nonstring, null and blank entries and trims the rest, keeping order and duplicates: ["
    /// A ", 3, "", "A"] gives ["A", "A"].
    /// </summary>
    private static List<string> FilterStrings(JsonElement value)
    {
        return value
            .EnumerateArray()
            .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString() : null)
            .Where(item => !string.IsNullOrWhiteSpace(item))
            .Select(item => item!.Trim())
            .ToList();
    }

    /// <summary>
    /// path wins over filePath, and a string path, even a blank one, shadows filePath; with neither
    /// present the result is empty.
    /// </summary>
    internal static string ReadExportPath(JsonElement arguments)
    {
        return OptionalString(arguments, "path") ?? OptionalString(arguments, "filePath") ?? string.Empty;
    }

    internal static CyneTra.Core.Common.WaterAssetType ParseWaterAssetType(string value, string name, string path)
    {
        // Enum.TryParse also accepts numeric strings with no named member, so the range check is
        // what rejects numbers outside Junction through Pipe.
        if (Enum.TryParse<CyneTra.Core.Common.WaterAssetType>(value, ignoreCase: true, out var assetType)
            && assetType is >= CyneTra.Core.Common.WaterAssetType.Junction and <= CyneTra.Core.Common.WaterAssetType.Pipe)
        {
            return assetType;
        }

        throw Failure(new ArgumentValidationError
        {
            Code = "invalidValue",
            Path = path,
            Expected = "native enum string resolving to Junction, Tank, Reservoir, Pump, Valve or Pipe",
            Actual = JsonSerializer.Serialize(value),
            Message = $"{name} must be one of Junction, Tank, Reservoir, Pump, Valve, or Pipe.",
            Hint = "Use a documented water asset type string. Supported numeric strings retain native enum parsing; numeric JSON primitives are not converted.",
        });
    }

    internal static string RequiredString(JsonElement arguments, string name, string parent, string hint, string rootHint)
    {
        var value = OptionalString(arguments, name);
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value.Trim();
        }

        // Nonobject root gives wrongType at path parent, missing or null gives missing, nonstring
        // gives wrongType and blank gives empty. The hint argument serves object roots and
        // rootHint all other roots.
        bool present = arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty(name, out _);
        var actual = present ? arguments.GetProperty(name) : default;
        throw Failure(new ArgumentValidationError
        {
            Code = arguments.ValueKind != JsonValueKind.Object ? "wrongType" : !present || actual.ValueKind == JsonValueKind.Null ? "missing" : actual.ValueKind != JsonValueKind.String ? "wrongType" : "empty",
            Path = arguments.ValueKind == JsonValueKind.Object
                ? $"{parent}.{name}"
                : parent,
            Expected = arguments.ValueKind == JsonValueKind.Object ? $"nonblank {name} string" : "JSON object",
            Actual = present ? Raw(actual) : arguments.ValueKind == JsonValueKind.Object ? "missing" : Raw(arguments),
            Message = $"{name} is required.",
            Hint = arguments.ValueKind == JsonValueKind.Object ? hint : rootHint,
        });
    }

    internal static string RequiredStringValue(JsonElement value, string id, string hint)
    {
        // Checks a bare value rather than a property, so the path is always "value"; an undefined
        // element reports wrongType with Actual "missing".
        if (value.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(value.GetString()))
        {
            throw Failure(new ArgumentValidationError
            {
                Code = value.ValueKind != JsonValueKind.String ? "wrongType" : "empty",
                Path = "value",
                Expected = $"nonblank {id} string",
                Actual = Raw(value),
                Message = $"{id} value must be a non-empty string.",
                Hint = hint,
            });
        }

        return value.GetString()!.Trim();
    }

    internal static List<string> StringArrayValue(JsonElement value, string id, string expected, string hint)
    {
        if (value.ValueKind != JsonValueKind.Array)
        {
            throw Failure(new ArgumentValidationError
            {
                Code = "wrongType",
                Path = "value",
                Expected = expected,
                Actual = Raw(value),
                Message = $"{id} value must be an array of strings.",
                Hint = hint,
            });
        }

        // An array holding only nonstrings or blanks returns an empty list without error.
        return FilterStrings(value);
    }

    /// <summary>
    /// A default JsonElement has kind Undefined and cannot supply raw text, so it is reported as
    /// "missing".
    /// </summary>
    private static string Raw(JsonElement value) => value.ValueKind == JsonValueKind.Undefined ? "missing" : value.GetRawText();

    /// <summary>
    /// Kept as an anonymous object rather than a JsonElement, so it serializes as part of whichever
    /// schema object includes it.
    /// </summary>
    internal static readonly object AssetTypeSchema = new
    {
        type = "string",
        pattern = NonBlankPattern,
        description = "Trimmed native Enum.TryParse(ignoreCase:true) string resolving to Junction, Tank, Reservoir, Pump, Valve or Pipe (0 through 5). Supported numeric strings and combined-name enum syntax retain their native behavior; no primitive conversion or new enum policy.",
    };

    /// <summary>
    /// Returns the exception without throwing it; callers throw. The message is copied from the
    /// error, and the error itself is stored in Data under its type as key.
    /// </summary>
    internal static InvalidOperationException Failure(ArgumentValidationError error)
    {
        var exception = new InvalidOperationException(error.Message);
        exception.Data[typeof(ArgumentValidationError)] = error;
        return exception;
    }
}
