/*
 * Converts a JSON arguments object into an AssetQueryRequest, or reports the first problem found
 * as a validation error that carries a JSON path such as "arguments.where.all[0].field". TryParse
 * reads the root properties and passes the nested parts to recursive readers for the where tree,
 * computed expressions, field selections and sort. Each reader builds child paths from its own
 * path, so an error points at the exact element. The small helpers at the bottom run an
 * ArgumentReader check and then read the value. They raise the private InputError at any depth,
 * and TryParse catches it and turns it into its out values.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.AssetQuery;

/// <summary>
/// Parses and validates the declared public arguments schema into an asset query request.
/// </summary>
public static class AssetQueryRequestParser
{
    /// <summary>
    /// Exception used only to unwind from a nested reader back to TryParse, carrying the structured
    /// error; it is caught there and never leaves this class.
    /// </summary>
    private sealed class InputError : Exception
    {
        public ArgumentValidationError Validation { get; }
        public InputError(ArgumentValidationError validation)
            : base(validation.Message) =>
            Validation = validation;
    }

    /// <summary>
    /// Allowed-name list handed to ArgumentReader.Object for the root object; a new root argument
    /// has to be listed here as well as read in TryParse.
    /// </summary>
    private static readonly string[] RootFields =
    [
        "assetType", "assetDomain", "where", "fields", "computedFields", "orderBy", "sort",
        "offset", "limit", "maxRowsScanned", "scenarioName", "timeStep", "includeOutputSummary",
        "projectPath", "assetCategory", "projectType", "activeInspectionName",
    ];
    private static readonly string[] ReferenceFields = ["source", "field", "datasetType", "datasetId", "table"];
    /// <summary>
    /// A where node may be a leaf criterion or a group, so its allowed names are the union of both;
    /// ReadWhere tells them apart by whether "source" is present.
    /// </summary>
    private static readonly string[] CriterionFields = [.. ReferenceFields, "operator", "value", "all", "any", "not"];
    /// <summary>
    /// A computed expression object is either a field reference or an op/args operation, hence both
    /// sets of names.
    /// </summary>
    private static readonly string[] ComputedFields = [.. ReferenceFields, "op", "args"];

    /// <summary>
    /// Overload for callers that need only the message, not the structured validation.
    /// </summary>
    public static bool TryParse(JsonElement arguments, out AssetQueryRequest request, out string error) =>
        TryParse(arguments, out request, out error, out _);

    /// <summary>
    /// path is the prefix of every reported error path; it defaults to "arguments" for a top-level
    /// call.
    /// </summary>
    public static bool TryParse(
        JsonElement arguments, out AssetQueryRequest request, out string error,
        out ArgumentValidationError validation, string path = "arguments")
    {
        // All out values are set before the try so they are assigned on the failure path too;
        // request stays null when false is returned.
        request = null!;
        error = string.Empty;
        validation = null!;
        try
        {
            Object(arguments, path, RootFields);
            string assetType = Text(arguments, "assetType", path, required: true)!;
            // These four names are only type-checked as optional strings; their values are not put
            // into the request.
            foreach (var name in new[]
            {
                "projectPath", "assetCategory", "projectType", "activeInspectionName",
            }) Text(arguments, name, path);
            // Parsing stops at the first error, so the order of these reads decides which error is
            // reported when the input has several: computed fields, then where, then fields, then
            // the remaining scalars.
            IReadOnlyList<AssetQueryComputedFieldDefinition>? computedFields =
                ReadComputedFields(arguments, path);
            AssetQueryExpression? where =
                arguments.TryGetProperty("where", out var whereValue)
                    ? ReadWhere(whereValue, path + ".where")
                    : null;
            var (primary, digitalTwin, secondary, computed) = ReadFields(arguments, path);
            // A missing or whitespace-only assetDomain falls back to assetType, because Text
            // returns null in both cases.
            string domain = Text(arguments, "assetDomain", path) ?? assetType;
            // The request gets both the where tree and a flat list of its leaf criteria in
            // depth-first order; the flat list has no grouping information.
            IReadOnlyList<AssetQueryCriterion> criteria = where is null
                ? System.Array.Empty<AssetQueryCriterion>()
                : [.. FlattenCriteria(where)];
            // Defaults when absent or JSON null: offset 0, limit 100, maxRowsScanned 50000,
            // includeOutputSummary true.
            request = new AssetQueryRequest(
                domain, assetType, criteria, primary,
                Integer(arguments, "offset", path) ?? 0,
                Integer(arguments, "limit", path) ?? 100,
                Integer(arguments, "maxRowsScanned", path) ?? 50000,
                where, digitalTwin, secondary,
                Text(arguments, "scenarioName", path),
                Integer(arguments, "timeStep", path),
                Boolean(arguments, "includeOutputSummary", path) ?? true,
                ReadSort(arguments, path), computedFields, computed);
            return true;
        }
        catch (InputError ex)
        {
            error = ex.Validation.Message;
            validation = ex.Validation;
            return false;
        }
    }

    /// <summary>
    /// Returns null when the property is absent but an empty list for [], so callers can tell "not
    /// given" from "given empty".
    /// </summary>
    private static IReadOnlyList<AssetQueryComputedFieldDefinition>? ReadComputedFields(JsonElement arguments, string path)
    {
        if (!arguments.TryGetProperty("computedFields", out var value))
            return null;
        var fields = new List<AssetQueryComputedFieldDefinition>();
        int index = 0;
        foreach (var item in Array(value, path + ".computedFields"))
        {
            // The index is incremented after use, so the first item's path is computedFields[0].
            string itemPath = $"{path}.computedFields[{index++}]";
            Object(item, itemPath, "name", "expression");
            string name = Text(item, "name", itemPath, required: true)!;
            if (!item.TryGetProperty("expression", out var expression))
                throw Missing(itemPath + ".expression", "computed expression", "Each computed field requires name and expression.");
            fields.Add(new AssetQueryComputedFieldDefinition(
                name, ReadComputedExpression(expression, itemPath + ".expression")));
        }
        return fields;
    }

    /// <summary>
    /// Recursive grammar: a JSON number becomes a decimal literal, an object with "source" becomes
    /// a field reference, and any other object must have op plus an args array whose items are
    /// parsed the same way.
    /// </summary>
    private static AssetQueryComputedExpression ReadComputedExpression(JsonElement value, string path)
    {
        if (value.ValueKind == JsonValueKind.Number)
        {
            // TryGetDecimal fails for numbers outside the decimal range, for example 1e30, which
            // is reported as invalidValue rather than being rounded.
            if (!value.TryGetDecimal(out decimal literal))
                throw Invalid("invalidValue", path, "representable decimal literal", "number", path + " is not a supported decimal value.");
            return new AssetQueryComputedExpression { Literal = literal };
        }
        if (value.ValueKind != JsonValueKind.Object)
            throw new InputError(ArgumentReader.WrongType(path, "number or JSON object", value));
        Object(value, path, ComputedFields);
        // Having "source" selects the reference form; op and args on the same object are then not
        // read.
        if (value.TryGetProperty("source", out _))
        {
            return new AssetQueryComputedExpression
            {
                Field = new AssetQueryComputedFieldReference(
                    Text(value, "source", path, required: true)!,
                    Text(value, "field", path, required: true)!,
                    Text(value, "datasetType", path),
                    Text(value, "datasetId", path),
                    Text(value, "table", path)),
            };
        }
        // The operator name is only required to be a nonblank string here; it is not checked
        // against a known set.
        string op = Text(value, "op", path, required: true)!;
        if (!value.TryGetProperty("args", out var args))
            throw Missing(path + ".args", "array", "Computed field operation requires op and args array.");
        var operands = new List<AssetQueryComputedExpression>();
        int index = 0;
        foreach (var item in Array(args, path + ".args"))
            operands.Add(ReadComputedExpression(item, $"{path}.args[{index++}]"));
        return new AssetQueryComputedExpression { Operator = op, Args = operands };
    }

    private static AssetQueryExpression ReadWhere(JsonElement value, string path)
    {
        Object(value, path, CriterionFields);
        // A leaf criterion requires source, field and operator; "value" is optional and becomes
        // null when absent.
        if (value.TryGetProperty("source", out _))
            return AssetQueryExpression.Criterion(new AssetQueryCriterion(
                Text(value, "source", path, required: true)!, Text(value, "field", path, required: true)!,
                Text(value, "operator", path, required: true)!,
                value.TryGetProperty("value", out var literal) ? ToPrimitiveValue(literal) : null,
                Text(value, "datasetType", path), Text(value, "datasetId", path), Text(value, "table", path)));
        // Counts how many group keys are present, since a group node must have exactly one.
        string[] groups = new[] { "all", "any", "not" }.Where(name => value.TryGetProperty(name, out _)).ToArray();
        if (groups.Length != 1)
        {
            // With no group key but a field or operator present, the input looks like a criterion
            // missing its source, so a missing-source error is more useful than a shape error.
            // Otherwise the shape error reports the count, for example "2" for
            // {"all":[],"any":[]}.
            throw groups.Length == 0 && (value.TryGetProperty("field", out _) || value.TryGetProperty("operator", out _))
                ? Missing(path + ".source", "nonempty string")
                : Invalid("invalidShape", path, "exactly one of all, any, not, or a criterion",
                    groups.Length.ToString(), path + " must contain exactly one of all, any, not, or a criterion object.");
        }
        string group = groups[0];
        // "not" takes a single nested object, whereas "all" and "any" take arrays.
        if (group == "not")
            return AssetQueryExpression.Not(ReadWhere(value.GetProperty(group), path + ".not"));
        var values = new List<AssetQueryExpression>();
        int index = 0;
        // An empty array is accepted and produces a group with no children.
        foreach (var child in Array(value.GetProperty(group), path + "." + group))
            values.Add(ReadWhere(child, $"{path}.{group}[{index++}]"));
        return group == "all" ? AssetQueryExpression.All(values.ToArray()) : AssetQueryExpression.Any(values.ToArray());
    }

    /// <summary>
    /// Collects every criterion reachable through CriterionValue and Children, parent before
    /// children and in array order.
    /// </summary>
    private static IEnumerable<AssetQueryCriterion> FlattenCriteria(AssetQueryExpression expression)
    {
        if (expression.CriterionValue is not null) yield return expression.CriterionValue;
        foreach (var child in expression.Children)
            foreach (var criterion in FlattenCriteria(child)) yield return criterion;
    }

    private static (
        IReadOnlyList<string>? Primary, IReadOnlyList<string>? DigitalTwin,
        IReadOnlyList<AssetQuerySecondaryFieldSelection>? Secondary, IReadOnlyList<string>? Computed) ReadFields(JsonElement arguments, string path)
    {
        // When "fields" is absent all four selections are null; inside it, each absent key is null
        // and an empty array is an empty list.
        if (!arguments.TryGetProperty("fields", out var fields))
            return (null, null, null, null);
        string fieldPath = path + ".fields";
        Object(fields, fieldPath, "primary", "digitalTwin", "secondary", "computed");
        static IReadOnlyList<string>? Strings(JsonElement owner, string name, string ownerPath)
            => owner.TryGetProperty(name, out var value) ? ReadStrings(value, ownerPath + "." + name) : null;
        var selectors = Strings(fields, "primary", fieldPath);
        var twin = Strings(fields, "digitalTwin", fieldPath);
        var derived = Strings(fields, "computed", fieldPath);
        List<AssetQuerySecondaryFieldSelection>? secondary = null;
        if (fields.TryGetProperty("secondary", out var sources))
        {
            secondary = new List<AssetQuerySecondaryFieldSelection>();
            int index = 0;
            foreach (var source in Array(sources, fieldPath + ".secondary"))
            {
                string sourcePath = $"{fieldPath}.secondary[{index++}]";
                // Each secondary entry must name a datasetType; datasetId, table and its own field
                // list are optional.
                Object(source, sourcePath, "datasetType", "datasetId", "table", "fields");
                secondary.Add(new AssetQuerySecondaryFieldSelection(
                    Text(source, "datasetType", sourcePath, required: true), Text(source, "datasetId", sourcePath),
                    Text(source, "table", sourcePath),
                    source.TryGetProperty("fields", out var datasetFields) ? ReadStrings(datasetFields, sourcePath + ".fields") : null));
            }
        }
        return (selectors, twin, secondary, derived);
    }

    /// <summary>
    /// A sort may be a single object or an array with exactly one object. When both orderBy and
    /// sort are present, orderBy wins and sort is not read.
    /// </summary>
    private static AssetQuerySort? ReadSort(JsonElement arguments, string path)
    {
        string propertyName = arguments.TryGetProperty("orderBy", out _) ? "orderBy" : "sort";
        if (propertyName == "sort" && !arguments.TryGetProperty(propertyName, out _))
            return null;
        string sortPath = path + "." + propertyName;
        if (arguments.GetProperty(propertyName).ValueKind == JsonValueKind.Array)
        {
            var array = arguments.GetProperty(propertyName);
            if (array.GetArrayLength() != 1)
                throw Invalid("invalidShape", sortPath, "exactly one sort object",
                    array.GetArrayLength().ToString(), sortPath + " must contain exactly one sort object.");
            // The parameter is reused to point at the sort object, so the reads below apply to it
            // rather than to the root arguments.
            arguments = array[0];
            sortPath += "[0]";
        }
        else arguments = arguments.GetProperty(propertyName);
        Object(arguments, sortPath, "source", "field", "direction", "datasetType", "datasetId", "table");
        string source = Text(arguments, "source", sortPath, required: true)!;
        string field = Text(arguments, "field", sortPath, required: true)!;
        // Direction defaults to "asc". It is checked in normalized form but stored as the caller
        // wrote it (trimmed), so "DESC" passes and reaches AssetQuerySort unchanged.
        string direction = Text(arguments, "direction", sortPath) ?? "asc";
        if (NormalizeToken(direction) is not ("asc" or "ascending" or "desc" or "descending"))
            throw Invalid("invalidValue", sortPath + ".direction", "asc, ascending, desc or descending (normalized)", "string", sortPath + ".direction is not supported.");
        string normalizedSource = NormalizeToken(source);
        // Normalizing lets spellings such as "Digital_Twin" or "digital-twin" match "digitaltwin";
        // datasetType is required only when the source is secondary.
        if (normalizedSource is not "primary" and not "digitaltwin" and not "secondary" and not "computed")
            throw Invalid("invalidValue", sortPath + ".source", "primary, digitalTwin, secondary or computed (normalized)", "string", sortPath + ".source is not supported.");
        return new AssetQuerySort(source, field, direction, Text(arguments, "datasetType", sortPath,
            required: normalizedSource == "secondary"), Text(arguments, "datasetId", sortPath),
            Text(arguments, "table", sortPath));
    }

    /// <summary>
    /// The kind is checked first so a non-object gets a wrong-type error before the allowed-name
    /// check runs.
    /// </summary>
    private static void Object(JsonElement value, string path, params string[] fields)
    {
        if (value.ValueKind != JsonValueKind.Object)
            throw new InputError(ArgumentReader.WrongType(path, "JSON object", value));
        Check(ArgumentReader.Object(value, path, fields));
    }
    /// <summary>
    /// Rejects any non-array value, JSON null included, with a wrong-type error at the given path.
    /// </summary>
    private static JsonElement.ArrayEnumerator Array(JsonElement value, string path)
    {
        if (value.ValueKind != JsonValueKind.Array)
            throw new InputError(ArgumentReader.WrongType(path, "array", value));
        return value.EnumerateArray();
    }
    /// <summary>
    /// Validation is left to ArgumentReader.String. The value is trimmed, and a missing property,
    /// JSON null or whitespace-only text all give null.
    /// </summary>
    private static string? Text(JsonElement value, string name, string path, bool required = false)
    {
        Check(ArgumentReader.String(value, name, path, required));
        if (!value.TryGetProperty(name, out var item) || item.ValueKind == JsonValueKind.Null)
            return null;
        string? result = item.GetString()?.Trim();
        return string.IsNullOrWhiteSpace(result) ? null : result;
    }
    /// <summary>
    /// The value is read only after ArgumentReader.OptionalInt32 has returned no error; missing or
    /// JSON null gives null.
    /// </summary>
    private static int? Integer(JsonElement value, string name, string path)
    {
        Check(ArgumentReader.OptionalInt32(value, name, path));
        return value.TryGetProperty(name, out var item) && item.ValueKind != JsonValueKind.Null
            ? item.GetInt32() : (int?)null;
    }
    private static bool? Boolean(JsonElement value, string name, string path)
    {
        Check(ArgumentReader.OptionalBoolean(value, name, path));
        return value.TryGetProperty(name, out var item) && item.ValueKind != JsonValueKind.Null
            ? item.GetBoolean() : (bool?)null;
    }
    /// <summary>
    /// Non-string items are rejected, but blank strings are silently dropped: ["a"," ",""] gives
    /// ["a"]. Dropped items still advance the index used in error paths.
    /// </summary>
    private static IReadOnlyList<string> ReadStrings(JsonElement value, string path)
    {
        var result = new List<string>();
        int index = 0;
        foreach (var item in Array(value, path))
        {
            string itemPath = $"{path}[{index++}]";
            if (item.ValueKind != JsonValueKind.String)
                throw new InputError(ArgumentReader.WrongType(itemPath, "string", item));
            string? text = item.GetString()?.Trim(); if (!string.IsNullOrWhiteSpace(text)) result.Add(text);
        }
        return result;
    }
    /// <summary>
    /// Integers that fit in a long go through ToIntegerValue, and other numbers become double.
    /// Arrays are converted item by item into a List, and objects fall through to their raw JSON
    /// text.
    /// </summary>
    private static object? ToPrimitiveValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number when value.TryGetInt64(out long integer) => ToIntegerValue(integer),
        JsonValueKind.Number when value.TryGetDouble(out double number) => number,
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null => null,
        JsonValueKind.Array => value.EnumerateArray().Select(ToPrimitiveValue).ToList(),
        _ => value.GetRawText(),
    };

    /// <summary>
    /// Narrows to int when possible: 5 becomes an int, 3000000000 stays a long.
    /// </summary>
    private static object ToIntegerValue(long value) =>
        value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
    /// <summary>
    /// Keeps only letters and digits, lowercased; null becomes the empty string, so " Ascending "
    /// becomes "ascending".
    /// </summary>
    private static string NormalizeToken(string? value) =>
        new((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    /// <summary>
    /// Bridges ArgumentReader's null-or-error results into the exception flow used by every reader
    /// here.
    /// </summary>
    private static void Check(ArgumentValidationError? validation)
    {
        if (validation is not null) throw new InputError(validation);
    }
    /// <summary>
    /// Prefixes an optional explanation to the "is required" text, for example "Each computed field
    /// requires name and expression. arguments.computedFields[0].expression is required."
    /// </summary>
    private static InputError Missing(string path, string expected, string? message = null) =>
        Invalid("missing", path, expected, "missing", (message is null ? string.Empty : message + " ") + path + " is required.");
    private static InputError Invalid(string code, string path, string expected, string actual, string message) =>
        new(new ArgumentValidationError { Code = code, Path = path, Expected = expected, Actual = actual, Message = message });
}
