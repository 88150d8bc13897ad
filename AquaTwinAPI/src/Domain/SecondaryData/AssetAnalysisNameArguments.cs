/*
 * Resolves the name of an asset analysis dataset from a JSON arguments object, checks it, and
 * builds a JSON Schema stating the same rules. GetDatasetId picks the name by precedence: a
 * nonblank datasetId first, then a converted family alias such as riskName, then name.
 * GetUnsafeDatasetIdReason tests the result as one file name segment. ValidateName combines the
 * two and uses SelectedName to aim its error at the property that was actually chosen.
 * GetNameSchema expresses the precedence and segment rule declaratively, and every lookup takes
 * the first case-insensitive property match.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetAnalysisNameArguments
{
    /// <summary>
    /// Returns null when the name passes, otherwise a message. It rejects rooted paths, any "..",
    /// either directory separator, the volume separator and the platform's invalid file name
    /// characters, so the value stays a single path segment.
    /// </summary>
    public static string? GetUnsafeDatasetIdReason(string? datasetId)
    {
        if (string.IsNullOrWhiteSpace(datasetId))
        {
            return "Asset analysis name is required.";
        }

        if (Path.IsPathRooted(datasetId) ||
            datasetId.Contains("..", StringComparison.Ordinal) ||
            datasetId.IndexOf(Path.DirectorySeparatorChar) >= 0 ||
            datasetId.IndexOf(Path.AltDirectorySeparatorChar) >= 0 ||
            datasetId.IndexOf(Path.VolumeSeparatorChar) >= 0 ||
            datasetId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            return "Asset analysis name must be a single safe file name segment.";
        }

        return null;
    }

    /// <summary>
    /// A blank datasetId falls through, but a family alias that converts to a blank string is
    /// returned as is, because ?? only skips null. For example, riskName "" with name "x" yields
    /// "". Null, object and array values convert to null and fall through, and unrecognised types
    /// consult name alone.
    /// </summary>
    public static string? GetDatasetId(JsonElement arguments, string datasetType)
    {
        var datasetId = GetOptionalString(arguments, "datasetId");
        if (!string.IsNullOrWhiteSpace(datasetId))
        {
            return datasetId;
        }

        return datasetType?.Trim().ToLowerInvariant() switch
        {
            "risk" => GetOptionalString(arguments, "riskName") ?? GetOptionalString(arguments, "name"),
            "rehab" => GetOptionalString(arguments, "rehabName") ?? GetOptionalString(arguments, "name"),
            "lof" => GetOptionalString(arguments, "lofName") ?? GetOptionalString(arguments, "name"),
            "cof" => GetOptionalString(arguments, "cofName") ?? GetOptionalString(arguments, "name"),
            "inspection" => GetOptionalString(arguments, "inspectionName") ?? GetOptionalString(arguments, "name"),
            _ => GetOptionalString(arguments, "name")
        };
    }

    /// <summary>
    /// The out parameter name is always assigned, and is empty when nothing converts. On failure
    /// the Code comes from the selected property: none present gives missing, JSON null gives null,
    /// object or array gives wrongType, a blank value gives empty, and anything else gives
    /// invalidValue. For example, type risk with {"riskName":"a/b"} gives invalidValue at
    /// arguments.riskName.
    /// </summary>
    public static ArgumentValidationError? ValidateName(JsonElement arguments, string datasetType, out string name)
    {
        var field = FamilyField(datasetType);
        name = GetDatasetId(arguments, datasetType) ?? string.Empty;
        if (GetUnsafeDatasetIdReason(name) is not { } reason)
        {
            return null;
        }

        var selected = SelectedName(arguments, datasetType);
        return new ArgumentValidationError
        {
            Code = selected is null ? "missing" : selected.Value.Value.ValueKind == JsonValueKind.Null ? "null" : Primitive(selected) is null ? "wrongType" : string.IsNullOrWhiteSpace(name) ? "empty" : "invalidValue",
            Path = selected is { } actual ? ArgumentReader.PropertyPath("arguments", actual.Name) : "arguments.name",
            Expected = $"nonblank single safe file name segment selected from datasetId, {field} or name",
            Actual = selected is null ? "missing" : selected.Value.Value.ValueKind == JsonValueKind.String ? JsonSerializer.Serialize(selected.Value.Value.GetString()) : ArgumentReader.TypeName(selected.Value.Value),
            Message = reason,
            Hint = $"Use a nonblank primitive name in the selected alias. Nonblank datasetId takes precedence; a converted {field} takes precedence over name even when blank."
        };
    }

    /// <summary>
    /// Builds an error for checks made elsewhere. It points at the property SelectedName chooses
    /// and reports that property's raw JSON text, or reports "missing" at arguments.name when no
    /// alias exists.
    /// </summary>
    internal static ArgumentValidationError DescribeSelectedNameFailure(JsonElement arguments, string datasetType, string code, string expected, string message, string hint)
    {
        var selected = SelectedName(arguments, datasetType);
        return new ArgumentValidationError
        {
            Code = code,
            Path = ArgumentReader.PropertyPath("arguments", selected?.Name ?? "name"),
            Expected = expected,
            Actual = selected?.Value.GetRawText() ?? "missing",
            Message = message,
            Hint = hint
        };
    }

    /// <summary>
    /// Mirrors GetDatasetId's precedence, but over properties rather than values. When nothing
    /// converts, it still returns a present but unusable property (name, then family, then
    /// datasetId) so the error can name it. For example, {"name":{}} selects name, and ValidateName
    /// reports wrongType.
    /// </summary>
    private static JsonProperty? SelectedName(JsonElement arguments, string datasetType)
    {
        JsonProperty? datasetId = Find(arguments, "datasetId"), family = Find(arguments, FamilyField(datasetType)), name = Find(arguments, "name");
        return !string.IsNullOrWhiteSpace(Primitive(datasetId)) ? datasetId : Primitive(family) is not null ? family : name ?? family ?? datasetId;
    }
    /// <summary>
    /// The root schema allows only case variants of the alias names. The first allOf entry requires
    /// one usable alias under the runtime precedence, and the nested if/else applies nameSchema to
    /// whichever alias wins, so a blank but converted family alias fails as it does at runtime.
    /// </summary>
    internal static JsonElement GetNameSchema(string datasetType)
    {
        var field = FamilyField(datasetType);
        // Distinct removes the repeat when the type has no family alias and field is already name.
        var names = new[] { "datasetId", field, "name" }.Distinct(StringComparer.Ordinal);
        var alias = new { description = "Case-insensitive name alias. Strings remain raw, numbers use JSON text and booleans become True/False. Null/object/array do not convert and fall through. Only the selected name is checked." };
        var properties = names.ToDictionary(name => name, name => (object)alias, StringComparer.Ordinal);
        var nameSchema = new {
            type = new[] { "string", "number", "boolean" },
            @if = new { type = "string" },
            then = GetSafeNameStringSchema(),
            description = "Existing Windows single safe file-segment rule for the selected name; spelling is retained. Native project readiness, current definition/path/existence and execution settings remain authoritative."
        };
        var root = new {
            type = "object",
            additionalProperties = false,
            properties,
            patternProperties = properties.ToDictionary(pair => CasePattern(pair.Key), pair => pair.Value, StringComparer.Ordinal),
            description = "Nonblank converted datasetId wins; otherwise nonnull converted " + field + " wins (even blank), then name. Omitted arguments reach existing readiness/name checks; Undefined has no JSON representation. Root duplicate names are rejected case-insensitively.",
            allOf = new object[] {
                new { anyOf = new object[] { Usable("datasetId"), Usable(field), All(NoConverted(field), Usable("name")) } },
                new {
                    @if = Usable("datasetId"),
                    then = NameProperty("datasetId", nameSchema),
                    @else = new {
                        @if = NoConverted(field),
                        then = NameProperty("name", nameSchema),
                        @else = NameProperty(field, nameSchema)
                    }
                }
            }
        };
        return JsonSerializer.SerializeToElement(root);
    }
    /// <summary>
    /// The first pattern is unanchored, so it requires at least one character outside the listed
    /// whitespace set, and a blank string fails. The not pattern rejects the listed reserved
    /// characters, control characters and any "..".
    /// </summary>
    internal static JsonElement GetSafeNameStringSchema() => JsonSerializer.SerializeToElement(new {
        pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]",
        not = new { pattern = "[<>:\"/\\\\|?*\\u0000-\\u001f]|\\.\\." }
    });
    /// <summary>
    /// Builds an anchored pattern that matches name in any letter case, so "id" becomes
    /// "^[iI][dD]$(?![\s\S])". The trailing lookahead refuses a match before a final newline, which
    /// $ alone can allow.
    /// </summary>
    internal static string CasePattern(string name) => "^" + string.Concat(name.Select(character => $"[{char.ToLowerInvariant(character)}{char.ToUpperInvariant(character)}]")) + "$(?![\\s\\S])";
    private static object NameProperty(string name, object schema) => new { patternProperties = new Dictionary<string, object> { [CasePattern(name)] = schema } };
    /// <summary>
    /// patternProperties holds vacuously when no property matches, so negating its negation holds
    /// only when a matching property exists and is a nonblank string, a number or a boolean.
    /// </summary>
    private static object Usable(string name) => new { not = NameProperty(name, new { not = new { anyOf = new object[] { new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" }, new { type = "number" }, new { type = "boolean" } } } }) };
    /// <summary>
    /// Also holds when the property is absent, since patternProperties then checks nothing.
    /// </summary>
    private static object NoConverted(string name) => NameProperty(name, new { type = new[] { "null", "object", "array" } });
    private static object All(params object[] schemas) => new { allOf = schemas };

    private static string FamilyField(string datasetType) => datasetType?.Trim().ToLowerInvariant() switch { "risk" => "riskName", "rehab" => "rehabName", "lof" => "lofName", "cof" => "cofName", "inspection" => "inspectionName", _ => "name" };
    /// <summary>
    /// A non-object arguments value yields null, and otherwise the first property whose name
    /// matches ignoring case is returned.
    /// </summary>
    private static JsonProperty? Find(JsonElement arguments, string name)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var property in arguments.EnumerateObject())
        {
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                return property;
        }

        return null;
    }

    /// <summary>
    /// Uses the same conversion as GetOptionalString: strings stay raw, numbers become their JSON
    /// text, booleans become True or False, and every other kind becomes null.
    /// </summary>
    private static string? Primitive(JsonProperty? property) => property is null ? null : property.Value.Value.ValueKind switch { JsonValueKind.String => property.Value.Value.GetString(), JsonValueKind.Number => property.Value.Value.ToString(), JsonValueKind.True => bool.TrueString, JsonValueKind.False => bool.FalseString, _ => null };
    /// <summary>
    /// Only the first case-insensitive match is converted, so a later differently cased duplicate
    /// is ignored.
    /// </summary>
    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        JsonElement? value = null;
        foreach (var property in arguments.EnumerateObject())
        {
            if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                break;
            }
        }

        return value is null
            ? null
            : value.Value.ValueKind switch
            {
                JsonValueKind.String => value.Value.GetString(),
                JsonValueKind.Number => value.Value.ToString(),
                JsonValueKind.True => bool.TrueString,
                JsonValueKind.False => bool.FalseString,
                _ => null,
            };
    }
}
