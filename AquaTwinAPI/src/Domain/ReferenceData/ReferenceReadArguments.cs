/*
 * Defines the argument contract for the three asset reference read capabilities in two forms: JSON
 * Schema documents returned by GetSchema, and the Validate routine the read handler calls before
 * extracting values. Validate uses ArgumentReader helpers and returns the first
 * ArgumentValidationError it finds, or null when the arguments pass. The schemas are built once
 * from a shared property dictionary, narrowed by the Common or Rows name lists, and cached in
 * static fields. Both the schema and the validation are driven by the name lists. Adding an
 * argument therefore means updating a list, the dictionary in BuildSchema and, where checks are
 * needed, Validate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.ReferenceData;

internal static class ReferenceReadArguments
{
    /// <summary>
    /// Prefix for every error path, such as arguments.table or arguments.filters[2].
    /// </summary>
    private const string Root = "arguments";

    /// <summary>
    /// Unknown ids give null. The returned elements are the cached instances built by the static
    /// initializers at the end of the class.
    /// </summary>
    internal static JsonElement? GetSchema(string id) => id switch
    {
        AssetReferenceDataReadHandler.RegistryCapabilityId => RegistrySchema,
        AssetReferenceDataReadHandler.MetadataCapabilityId => MetadataSchema,
        AssetReferenceDataReadHandler.RowsCapabilityId => RowsSchema,
        _ => null,
    };

    internal static ArgumentValidationError? Validate(
        string id,
        JsonElement arguments)
    {
        // Only the rows capability accepts projection, paging and filter arguments; registry and
        // metadata share the Common list.
        var rows = id == AssetReferenceDataReadHandler.RowsCapabilityId;
        // The Unsupported names are included in the allowed set passed to Object. The loop below
        // then reports each one with its own unsupported code and a message listing the supported
        // arguments.
        var failure = ArgumentReader.Object(
            arguments,
            Root,
            [.. (rows ? Rows : Common), .. Unsupported]);
        if (failure != null) return failure;

        foreach (var name in Unsupported)
        {
            // Presence alone triggers the error, so assetId set to null is rejected just like a
            // real value.
            if (!arguments.TryGetProperty(name, out _)) continue;
            var path = ArgumentReader.PropertyPath(Root, name);
            return new ArgumentValidationError
            {
                Code = "unsupported",
                Path = path,
                Expected = "singleton reference-table arguments",
                Actual = "unsupported property",
                Message =
                    $"{path}: Asset reference data does not support '{name}'. Use assetDomain, table, scenarioName, fields, filters, offset, and limit.",
            };
        }

        // The ?? chain stops at the first failure. table is required for metadata and rows but
        // optional for the registry.
        failure = ArgumentReader.String(
                arguments,
                "assetDomain",
                Root,
                required: false)
            ?? ArgumentReader.String(
                arguments,
                "assetType",
                Root,
                required: false)
            ?? ArgumentReader.String(
                arguments,
                "table",
                Root,
                required: id != AssetReferenceDataReadHandler.RegistryCapabilityId)
            ?? ArgumentReader.String(
                arguments,
                "scenarioName",
                Root,
                required: false);
        if (failure != null) return failure;

        // scenario is only validated when scenarioName is absent, not a string, or blank. This
        // matches the handler's fallback and the schema's if/else: with scenarioName Wet, a
        // scenario of 5 is not checked here.
        if (!arguments.TryGetProperty("scenarioName", out var scenarioName) ||
            scenarioName.ValueKind != JsonValueKind.String ||
            string.IsNullOrWhiteSpace(scenarioName.GetString()))
        {
            failure = ArgumentReader.String(
                arguments,
                "scenario",
                Root,
                required: false);
            if (failure != null) return failure;
        }

        // Registry and metadata end here; the remaining checks apply only to rows.
        if (!rows) return null;

        failure = ArgumentReader.OptionalInt32(arguments, "offset", Root)
            ?? ArgumentReader.OptionalInt32(arguments, "limit", Root)
            ?? ArgumentReader.OptionalBoolean(arguments, "includeMetadata", Root)
            ?? ArgumentReader.String(
                arguments,
                "viewMode",
                Root,
                required: false)
            ?? ArgumentReader.StringArray(arguments, "fields", Root)
            ?? ArgumentReader.StringArray(arguments, "additionalFields", Root);
        if (failure != null) return failure;

        // Filters are walked element by element because each element has its own allowed names and
        // required strings.
        if (!arguments.TryGetProperty("filters", out var filters))
        {
            return null;
        }

        if (filters.ValueKind != JsonValueKind.Array)
        {
            return ArgumentReader.WrongType(
                "arguments.filters",
                "array",
                filters);
        }

        var index = 0;
        foreach (var filter in filters.EnumerateArray())
        {
            // index++ numbers paths from zero, so the second element is reported as
            // arguments.filters[1].
            var root = $"{Root}.filters[{index++}]";
            // value is allowed but not type-checked, since the handler passes any JSON value
            // through.
            failure = ArgumentReader.Object(filter, root, FilterFields)
                ?? ArgumentReader.String(filter, "field", root)
                ?? ArgumentReader.String(filter, "operator", root);
            if (failure != null) return failure;
        }
        return null;
    }

    private static JsonElement BuildSchema(string id)
    {
        var rows = id == AssetReferenceDataReadHandler.RowsCapabilityId;
        var registry = id == AssetReferenceDataReadHandler.RegistryCapabilityId;
        // Holds every property the capabilities can accept. The return statement picks entries by
        // the Common or Rows list, so each listed name needs a key here, or the dictionary lookup
        // inside ToDictionary throws KeyNotFoundException.
        var properties = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["assetDomain"] = OptionalString(
                "Requested domain; omission/null/blank retains native active-domain resolution."),
            ["assetType"] = OptionalString(
                "Registered asset type name or its existing numeric-string form. Omission/null/blank retains native resolution."),
            ["table"] = registry
                ? OptionalString(
                    "Optional table filter. Existing domain-specific table names and aliases stay service-owned.")
                : RequiredString(
                    "Singleton reference table name. Existing case/punctuation normalization and domain-specific aliases stay service-owned."),
            ["scenarioName"] = OptionalString(
                "Scenario name, trimmed. Omission/null/blank falls back to scenario, then the active scenario. Existing isolated model reads remain unchanged."),
            ["scenario"] = new
            {
                description =
                    "Supported scenarioName alias. A nonblank scenarioName bypasses its value; otherwise this is a nullable string, trimmed before native scenario resolution.",
            },
            ["fields"] = StringArray(
                "Explicit projection; empty arrays retain native behavior. Strings are trimmed; spelling/order/duplicates remain intact."),
            ["additionalFields"] = StringArray(
                "Additional visible/default projection fields. Existing native field validation is retained even when another projection is selected."),
            ["filters"] = new
            {
                type = (object)"array",
                items = new
                {
                    type = (object)"object",
                    additionalProperties = false,
                    required = new[] { "field", "operator" },
                    properties = new
                    {
                        field = RequiredString(
                            "Field name, trimmed and resolved by the service."),
                        @operator = RequiredString(
                            "Operator, trimmed and interpreted by the service. Unsupported meanings retain its not-ready result."),
                        value = new
                        {
                            description =
                                "Any JSON value. Primitive types are retained; object/array members become JSON text without inspecting their content.",
                        },
                    },
                },
            },
            ["offset"] = OptionalInteger(
                0,
                "Native service normalizes negative offsets to zero."),
            ["limit"] = OptionalInteger(
                100,
                "Native service substitutes 100 for nonpositive values and caps positive limits at 1000."),
            ["includeMetadata"] = new
            {
                type = (object)new[] { "boolean", "null" },
                @default = false,
                description =
                    "Include metadata with rows. Omission/null retains false.",
            },
            ["viewMode"] = OptionalString(
                "Omission/null/blank uses uiVisible. Native raw is case-insensitive; other strings retain visible/default projection plus extras. Nonempty explicit fields retain precedence."),
        };

        // The anonymous objects are serialized into a JsonElement. table is the only required
        // property, except for the registry, which has none, and additionalProperties false
        // rejects any name outside the selected list.
        return JsonSerializer.SerializeToElement(new
        {
            type = "object",
            properties = (rows ? Rows : Common)
                .ToDictionary(name => name, name => properties[name], StringComparer.Ordinal),
            required = registry ? Array.Empty<string>() : new[] { "table" },
            additionalProperties = false,
            allOf = new[]
            {
                new
                {
                    // The @ only escapes the C# keyword, so the serialized name is if. When
                    // scenarioName is present and nonblank, the then branch accepts as is;
                    // otherwise scenario must be a string or null, mirroring Validate.
                    @if = new
                    {
                        properties = new
                        {
                            scenarioName = RequiredString("Nonblank canonical scenario."),
                        },
                        required = new[] { "scenarioName" },
                    },
                    then = true,
                    @else = new
                    {
                        properties = new
                        {
                            scenario = OptionalString("Selected fallback scenario alias."),
                        },
                    },
                },
            },
            description =
                "Read-only singleton reference input. Asset IDs, timeStep, secondary dataset identities and sorting fields are unsupported even when supplied as null. Native field/table/operator/scenario meanings remain service-owned. Owned property lookup is ordinal case-sensitive.",
        });
    }

    /// <summary>
    /// The pattern is unanchored, so it matches when at least one character falls outside the
    /// listed whitespace set. "a" and " a " pass, while "" and "   " fail.
    /// </summary>
    private static object RequiredString(string description) => new
    {
        type = "string",
        pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]",
        description,
    };

    /// <summary>
    /// Allows JSON null as well as strings. Unlike RequiredString it sets no pattern, so blank text
    /// passes the schema and is later read as absent.
    /// </summary>
    private static object OptionalString(string description) => new
    {
        type = (object)new[] { "string", "null" },
        description,
    };

    /// <summary>
    /// Each item uses the nonblank pattern, so an array containing "" or " " fails the schema, just
    /// as it fails in the handler.
    /// </summary>
    private static object StringArray(string description) => new
    {
        type = "array",
        items = RequiredString(
            "Nonempty field name; trimmed before native resolution."),
        description,
    };

    /// <summary>
    /// minimum and maximum limit values to the Int32 range that the handler's GetOptionalInt can
    /// read, and value becomes the advertised default.
    /// </summary>
    private static object OptionalInteger(int value, string description) => new
    {
        type = (object)new[] { "integer", "null" },
        minimum = int.MinValue,
        maximum = int.MaxValue,
        @default = value,
        description =
            description + " Supply a JSON Int32 without decimal/exponent notation; omission/null retains the default.",
    };

    /// <summary>
    /// Static readonly fields initialize in textual order. These lists must stay above the schema
    /// fields, whose BuildSchema calls read them; placed below, they would still be null while the
    /// schemas are built.
    /// </summary>
    private static readonly string[] Common =
    [
        "assetDomain",
        "assetType",
        "table",
        "scenarioName",
        "scenario",
    ];
    /// <summary>
    /// Rows extends Common, so the rows schema and validation accept every common argument plus
    /// these.
    /// </summary>
    private static readonly string[] Rows =
    [
        .. Common,
        "fields",
        "additionalFields",
        "filters",
        "offset",
        "limit",
        "includeMetadata",
        "viewMode",
    ];
    /// <summary>
    /// Holds the same names as the handler's own unsupported list, so both checks reject the same
    /// properties. They pass the Object check only so that each can be reported individually.
    /// </summary>
    private static readonly string[] Unsupported =
    [
        "assetId",
        "timeStep",
        "datasetId",
        "datasetType",
        "sort",
        "sortBy",
        "orderBy",
    ];
    /// <summary>
    /// These are the allowed keys inside each filter object; field and operator are then required,
    /// and value is optional.
    /// </summary>
    private static readonly string[] FilterFields =
    [
        "field",
        "operator",
        "value",
    ];
    /// <summary>
    /// Each schema is built once, when the class is first used, after the lists above exist.
    /// </summary>
    private static readonly JsonElement RegistrySchema = BuildSchema(
        AssetReferenceDataReadHandler.RegistryCapabilityId);
    private static readonly JsonElement MetadataSchema = BuildSchema(
        AssetReferenceDataReadHandler.MetadataCapabilityId);
    private static readonly JsonElement RowsSchema = BuildSchema(
        AssetReferenceDataReadHandler.RowsCapabilityId);
}
