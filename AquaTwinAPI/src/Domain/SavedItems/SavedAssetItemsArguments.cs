/*
 * Validates and describes the JSON arguments for four saved-item read ids. GetSchema hands out one
 * of three schemas, each serialized once into a static field, and the two registry ids share one.
 * Validate runs hand-written checks through ArgumentReader chained with ??, so the first error
 * wins and null means the arguments passed. Row-read ids add a required name, paging integers and
 * a filter array, while registry reads accept only an optional assetDomain.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.SavedItems;

internal static class SavedAssetItemsArguments
{
    private const string Root = "arguments";
    /// <summary>
    /// Allowed property names per id, passed to ArgumentReader.Object; each list mirrors the
    /// properties BuildSchema emits for that id.
    /// </summary>
    private static readonly string[] RegistryFields = ["assetDomain"];
    private static readonly string[] SelectionFields = ["assetDomain", "selectionName", "assetType", "filters", "offset", "limit"];
    private static readonly string[] QueryFields = ["assetDomain", "queryName", "filters", "offset", "limit"];
    private static readonly string[] FilterFields = ["field", "operator", "value"];
    /// <summary>
    /// Built during static initialization, so every GetSchema call returns the same element.
    /// </summary>
    private static readonly JsonElement RegistrySchema = BuildSchema(null);
    private static readonly JsonElement SelectionSchema = BuildSchema("selectionName");
    private static readonly JsonElement QuerySchema = BuildSchema("queryName");

    internal static JsonElement? GetSchema(string id) => id switch
    {
        "asset.savedSelectionRegistry.read" or "asset.savedQueryRegistry.read" => RegistrySchema,
        "asset.savedSelectionRows.read" => SelectionSchema,
        "asset.savedQueryRows.read" => QuerySchema,
        _ => null
    };

    internal static ArgumentValidationError? Validate(string id, JsonElement arguments)
    {
        // Any id other than the two row ids, unknown ones included, uses the registry field list
        // and stops after the assetDomain check.
        var selection = id == "asset.savedSelectionRows.read";
        var rows = selection || id == "asset.savedQueryRows.read";
        // Checks run in this order: field list, assetDomain, then for rows the name, assetType
        // (selection only), offset, limit and filters; only the first failing check is reported.
        return ArgumentReader.Object(arguments, Root, rows ? selection ? SelectionFields : QueryFields : RegistryFields)
            ?? ArgumentReader.String(arguments, "assetDomain", Root, required: false)
            ?? (rows
                ? ArgumentReader.String(arguments, selection ? "selectionName" : "queryName", Root)
                ?? (selection ? ArgumentReader.String(arguments, "assetType", Root, false) : null)
                ?? OptionalInt(arguments, "offset") ?? OptionalInt(arguments, "limit")
                ?? (!arguments.TryGetProperty("filters", out var filters) ? null :
                    filters.ValueKind is not JsonValueKind.Array ? ArgumentReader.WrongType("arguments.filters", "array", filters)
                    : Filters(filters))
                : null);
    }
    /// <summary>
    /// Absent means the default applies; a present value passes only as a JSON number that fits
    /// Int32, so null, strings, 1.5 and 3000000000 all fail.
    /// </summary>
    private static ArgumentValidationError? OptionalInt(in JsonElement arguments, string name)
    {
        if (!arguments.TryGetProperty(name, out var value)) return null;
        return value.ValueKind is JsonValueKind.Number && value.TryGetInt32(out _)
            ? null
            : ArgumentReader.WrongType(ArgumentReader.PropertyPath(Root, name), "32-bit integer", value,
                "Omit this field for the default. Supply a whole JSON Int32 without decimal/exponent notation.");
    }
    /// <summary>
    /// Checks items in order and stops at the first invalid one, so an empty array passes; because
    /// index is post-incremented, a bad third item is reported at arguments.filters[2].
    /// </summary>
    private static ArgumentValidationError? Filters(JsonElement filters)
    {
        var index = 0;
        foreach (var item in filters.EnumerateArray())
        {
            var path = $"{Root}.filters[{index++}]";
            var error = ArgumentReader.Object(item, path, FilterFields)
                ?? ArgumentReader.String(item, "field", path)
                ?? ArgumentReader.String(item, "operator", path);
            if (error is not null) return error;
        }
        return null;
    }

    private static JsonElement BuildSchema(string? nameKey)
    {
        var properties = new Dictionary<string, object?>
        {
            ["assetDomain"] = OptionalString("Requested domain. Omission/null passes null; every string, including blanks, retains raw spelling/whitespace before native domain resolution.")
        };

        if (nameKey is not null)
        {
            // The selection name also gets the allOf pattern described in its text, whereas the
            // query name only gets the RequiredString pattern.
            properties[nameKey] = nameKey == "selectionName"
                ? new
                {
                    type = "string",
                    pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]",
                    allOf = new[] { new { pattern = @"^(?![\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]*\.\.?[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]*$)[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]*[^/\\:\u0000-\u001f\u007f-\u009f]*[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]*$" } },
                    description = "Stored saved-selection name, passed raw without trimming. Its trimmed form must retain the existing non-path rule: no separators, volume delimiter, control characters, or single/double-dot name. Other punctuation and embedded double dots remain accepted."
                }
                : RequiredString("Stored saved-query name, passed raw without trimming. No selection filename policy is added; existing persisted-query resolution remains authoritative.");
            // Only the selection schema exposes assetType, matching SelectionFields.
            if (nameKey == "selectionName") properties["assetType"] = OptionalString("Optional asset type name or existing numeric-string form. Omission/null passes null; raw string blanks/spelling remain intact.");
            properties["offset"] = Integer(0, "The existing reader clamps negative values to zero before paging.");
            properties["limit"] = Integer(1000, "The existing reader first clamps negative values to zero, then page size to 1..5000.");
            properties["filters"] = new
            {
                type = "array",
                items = new
                {
                    type = "object",
                    additionalProperties = false,
                    required = new[] { "field", "operator" },
                    properties = new
                    {
                        field = RequiredString("Raw field name. Actual resolved-row fields are matched by the existing owner after resolution."),
                        @operator = RequiredString("Raw operator. Existing normalized aliases include eq/equals, ne/notEquals, contains, startsWith, isNull/isNotNull and gt/gte/lt/lte forms. Native field/operator/value checks retain their current position and empty-row bypass."),
                        value = new
                        {
                            description = "Any JSON comparison value; primitives are retained and object/array contents become raw JSON text. Missing/null values remain allowed by syntax; the resolved-row owner decides whether the selected operator requires a value."
                        }
                    }
                },
                description = "Optional filters over resolved saved rows. Empty arrays retain all rows; no inline query grammar or persisted-query parameter overrides."
            };
        }

        return JsonSerializer.SerializeToElement(new
        {
            type = "object",
            properties,
            required = nameKey is null ? Array.Empty<string>() : [nameKey],
            additionalProperties = false,
            description = "Read-only saved-item input. Property lookup is ordinal case-sensitive; names have no invented aliases. Stored asset ID strings and persisted query definitions are retained. Schema checks do not invoke or replace native saved-item resolution."
        });
    }
    /// <summary>
    /// The pattern is unanchored, so it matches any string containing at least one character
    /// outside the listed whitespace set; all-blank strings fail.
    /// </summary>
    private static object RequiredString(string description) => new { type = "string", pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]", description };
    private static object OptionalString(string description) => new { type = new[] { "string", "null" }, description };
    /// <summary>
    /// Bounds span the full Int32 range, matching OptionalInt; value becomes the schema default, 0
    /// for offset and 1000 for limit.
    /// </summary>
    private static object Integer(int value, string description) => new
    {
        type = "integer", minimum = int.MinValue, maximum = int.MaxValue, @default = value,
        description = description + " Omission retains the default; supplied null/non-Int32 values are invalid."
    };
}
