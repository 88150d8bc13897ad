/*
 * Parses a JSON arguments object into an AssetQueryRequest. It stops with one error message at the
 * first problem it finds. TryParse checks the object shape and assetType, then reads
 * computedFields, where, fields and sort in that order, each helper reporting through an out error
 * string. Absent sections leave null or empty defaults. The where tree and computed expressions
 * are parsed recursively, and scalar options quietly fall back to defaults when missing or of the
 * wrong JSON kind. Strings are trimmed, and blank strings count as missing.
 */
using System.Text.Json;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.AssetQuery;

public static class AssetQueryRequestParser
{
    public static bool TryParse(JsonElement arguments, out AssetQueryRequest request, out string error)
    {
        // On failure the request stays null despite the non-nullable type, so callers must check
        // the return value before using it.
        request = null!;
        error = string.Empty;
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            error = "Asset query arguments must be a JSON object.";
            return false;
        }

        if (!TryGetRequiredString(arguments, "assetType", out var assetType))
        {
            error = "Asset query argument 'assetType' is required.";
            return false;
        }

        // The section readers run in this order and the first failure returns its message, so a
        // bad computedFields is reported even if where is also bad.
        if (!TryReadComputedFields(arguments, out var computedFields, out error)) return false;
        if (!TryReadWhere(arguments, out var where, out var criteria, out error)) return false;
        if (!TryReadFields(arguments, out var primaryFields, out var digitalTwinFields, out var secondaryFields, out var computedProjectionFields, out error)) return false;
        if (!TryReadSort(arguments, out var sort, out error)) return false;

        // Scalar defaults: offset 0, limit 100, maxRowsScanned 50000 and includeOutputSummary
        // true. A value of the wrong kind, such as "10" or 2.5 for limit, silently uses the
        // default instead of failing.
        request = new AssetQueryRequest(
            GetOptionalString(arguments, "assetDomain"),
            assetType,
            criteria,
            primaryFields,
            GetOptionalInt(arguments, "offset", 0),
            GetOptionalInt(arguments, "limit", 100),
            GetOptionalInt(arguments, "maxRowsScanned", 50000),
            where,
            digitalTwinFields,
            secondaryFields,
            GetOptionalString(arguments, "scenarioName"),
            GetOptionalNullableInt(arguments, "timeStep"),
            GetOptionalBool(arguments, "includeOutputSummary", true),
            sort,
            computedFields,
            computedProjectionFields);

        return true;
    }

    private static bool TryReadComputedFields(
        JsonElement arguments,
        out IReadOnlyList<AssetQueryComputedFieldDefinition> computedFields,
        out string error)
    {
        // When computedFields is absent the list stays null and is passed into the request as
        // null.
        computedFields = null!;
        error = string.Empty;
        if (!arguments.TryGetProperty("computedFields", out var item))
        {
            return true;
        }

        if (item.ValueKind != JsonValueKind.Array)
        {
            error = "Asset query 'computedFields' must be an array.";
            return false;
        }

        var parsed = new List<AssetQueryComputedFieldDefinition>();
        foreach (var element in item.EnumerateArray())
        {
            // Each entry must be an object with a non-blank string name and an expression property
            // of any JSON kind; that value's shape is checked next.
            if (element.ValueKind != JsonValueKind.Object ||
                !TryGetRequiredString(element, "name", out var name) ||
                !element.TryGetProperty("expression", out var expression))
            {
                error = "Each computed field requires name and expression.";
                return false;
            }

            if (!TryReadComputedExpression(expression, out var parsedExpression, out error)) return false;
            parsed.Add(new AssetQueryComputedFieldDefinition(name, parsedExpression));
        }

        computedFields = parsed;
        return true;
    }

    private static bool TryReadComputedExpression(
        JsonElement item,
        out AssetQueryComputedExpression expression,
        out string error)
    {
        expression = new AssetQueryComputedExpression();
        error = string.Empty;

        // Numeric literals are read as decimal, so a number outside decimal range, such as 1e300,
        // fails instead of being approximated.
        if (item.ValueKind == JsonValueKind.Number)
        {
            if (!item.TryGetDecimal(out var literal))
            {
                error = "Computed field numeric literal is not a supported decimal value.";
                return false;
            }

            expression = new AssetQueryComputedExpression { Literal = literal };
            return true;
        }

        if (item.ValueKind != JsonValueKind.Object)
        {
            error = "Computed field expression must be a number or JSON object.";
            return false;
        }

        // A "source" key makes the node a field reference even if op or args are also present.
        // Source and field must both be non-blank strings.
        if (item.TryGetProperty("source", out _))
        {
            if (!TryGetRequiredString(item, "source", out var source) ||
                !TryGetRequiredString(item, "field", out var field))
            {
                error = "Computed field reference requires source and field.";
                return false;
            }

            expression = new AssetQueryComputedExpression
            {
                Field = new AssetQueryComputedFieldReference(
                    source,
                    field,
                    GetOptionalString(item, "datasetType"),
                    GetOptionalString(item, "datasetId"),
                    GetOptionalString(item, "table"))
            };
            return true;
        }

        // Anything else is an operator node. The op text is not checked against known names, and
        // an empty args array is accepted. For example,
        // {"op":"add","args":[{"source":"primary","field":"a"},2]} gives an operator with a
        // reference and the literal 2.
        if (!TryGetRequiredString(item, "op", out var op) ||
            !item.TryGetProperty("args", out var args) ||
            args.ValueKind != JsonValueKind.Array)
        {
            error = "Computed field operation requires op and args array.";
            return false;
        }

        var operands = new List<AssetQueryComputedExpression>();
        foreach (var arg in args.EnumerateArray())
        {
            // Nested args recurse to any depth, and an inner error stops the whole parse with that
            // message.
            if (!TryReadComputedExpression(arg, out var operand, out error)) return false;
            operands.Add(operand);
        }

        expression = new AssetQueryComputedExpression
        {
            Operator = op,
            Args = operands
        };
        return true;
    }

    private static bool TryReadWhere(
        JsonElement arguments,
        out AssetQueryExpression? where,
        out IReadOnlyList<AssetQueryCriterion> criteria,
        out string error)
    {
        where = null;
        // Without where, the expression is null but criteria is an empty array, not null.
        criteria = Array.Empty<AssetQueryCriterion>();
        error = string.Empty;
        if (!arguments.TryGetProperty("where", out var item))
        {
            return true;
        }

        if (!TryReadExpression(item, out var parsed, out error))
        {
            return false;
        }

        where = parsed;
        // The flat list drops the tree's all/any/not structure; a criterion under "not" appears
        // here with no sign that it was negated.
        criteria = FlattenCriteria(parsed).ToList();
        return true;
    }

    private static bool TryReadExpression(JsonElement item, out AssetQueryExpression expression, out string error)
    {
        expression = new AssetQueryExpression();
        error = string.Empty;
        if (item.ValueKind != JsonValueKind.Object)
        {
            error = "Asset query criteria and boolean groups must be JSON objects.";
            return false;
        }

        // A "source" key marks a criterion leaf, and any all, any or not keys on the same object
        // are then ignored.
        if (item.TryGetProperty("source", out _))
        {
            return TryReadCriterion(item, out expression, out error);
        }

        // The counter enforces exactly one group key: {} counts 0 and {"all":[],"any":[]} counts
        // 2, so both fail. Each present key is parsed before the count is checked, so an error
        // inside a group can be reported first.
        var shapeCount = 0;
        AssetQueryExpression? parsed = null;
        if (item.TryGetProperty("all", out var all))
        {
            shapeCount++;
            if (!TryReadExpressionArray(all, "all", out parsed, out error)) return false;
        }

        if (item.TryGetProperty("any", out var any))
        {
            shapeCount++;
            if (!TryReadExpressionArray(any, "any", out parsed, out error)) return false;
        }

        if (item.TryGetProperty("not", out var not))
        {
            shapeCount++;
            if (!TryReadExpression(not, out var child, out error)) return false;
            parsed = AssetQueryExpression.Not(child);
        }

        if (shapeCount != 1 || parsed == null)
        {
            error = "Asset query boolean group must contain exactly one of all, any, not, or a criterion object.";
            return false;
        }

        expression = parsed;
        return true;
    }

    private static bool TryReadExpressionArray(JsonElement value, string op, out AssetQueryExpression expression, out string error)
    {
        expression = new AssetQueryExpression();
        error = string.Empty;
        if (value.ValueKind != JsonValueKind.Array)
        {
            error = $"Asset query 'where.{op}' must be an array.";
            return false;
        }

        var children = new List<AssetQueryExpression>();
        foreach (var item in value.EnumerateArray())
        {
            if (!TryReadExpression(item, out var child, out error)) return false;
            children.Add(child);
        }

        // Callers pass only "all" or "any" here. An empty array is accepted and gives a group with
        // no children.
        expression = op == "all" ? AssetQueryExpression.All(children.ToArray()) : AssetQueryExpression.Any(children.ToArray());
        return true;
    }

    private static bool TryReadCriterion(JsonElement item, out AssetQueryExpression expression, out string error)
    {
        expression = new AssetQueryExpression();
        error = string.Empty;
        if (!TryGetRequiredString(item, "source", out var source) ||
            !TryGetRequiredString(item, "field", out var field) ||
            !TryGetRequiredString(item, "operator", out var op))
        {
            error = "Each asset query criterion requires source, field, and operator.";
            return false;
        }

        // A missing value and an explicit JSON null both end up as null and cannot be told apart
        // afterwards.
        object? value = null;
        if (item.TryGetProperty("value", out var valueElement))
        {
            value = ToPrimitiveValue(valueElement);
        }

        expression = AssetQueryExpression.Criterion(new AssetQueryCriterion(
            source,
            field,
            op,
            value,
            GetOptionalString(item, "datasetType"),
            GetOptionalString(item, "datasetId"),
            GetOptionalString(item, "table")));
        return true;
    }

    /// <summary>
    /// Yields a node's own criterion before its children's, in JSON order, so all[A, not(B)] yields
    /// A then B.
    /// </summary>
    private static IEnumerable<AssetQueryCriterion> FlattenCriteria(AssetQueryExpression expression)
    {
        if (expression.CriterionValue != null)
        {
            yield return expression.CriterionValue;
        }

        foreach (var child in expression.Children)
        {
            foreach (var criterion in FlattenCriteria(child))
            {
                yield return criterion;
            }
        }
    }

    private static bool TryReadFields(
        JsonElement arguments,
        out IReadOnlyList<string>? primaryFields,
        out IReadOnlyList<string>? digitalTwinFields,
        out IReadOnlyList<AssetQuerySecondaryFieldSelection>? secondaryFields,
        out IReadOnlyList<string>? computedProjectionFields,
        out string error)
    {
        primaryFields = null;
        digitalTwinFields = null;
        secondaryFields = null;
        computedProjectionFields = null;
        error = string.Empty;
        if (!arguments.TryGetProperty("fields", out var fields))
        {
            return true;
        }

        if (fields.ValueKind != JsonValueKind.Object)
        {
            error = "Asset query 'fields' must be a JSON object.";
            return false;
        }

        // Each projection list stays null when its key is absent. A present list holding only
        // blank strings, such as ["", " "], becomes an empty list instead.
        if (fields.TryGetProperty("primary", out var primary) &&
            !TryReadStringArray(primary, "fields.primary", out primaryFields, out error))
        {
            return false;
        }

        if (fields.TryGetProperty("digitalTwin", out var digitalTwin) &&
            !TryReadStringArray(digitalTwin, "fields.digitalTwin", out digitalTwinFields, out error))
        {
            return false;
        }

        if (fields.TryGetProperty("computed", out var computed) &&
            !TryReadStringArray(computed, "fields.computed", out computedProjectionFields, out error))
        {
            return false;
        }

        // Secondary projections are read last, so returning here keeps the primary, digitalTwin
        // and computed lists already read.
        if (!fields.TryGetProperty("secondary", out var secondary))
        {
            return true;
        }

        if (secondary.ValueKind != JsonValueKind.Array)
        {
            error = "Asset query 'fields.secondary' must be an array.";
            return false;
        }

        var parsedSecondary = new List<AssetQuerySecondaryFieldSelection>();
        foreach (var item in secondary.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Object ||
                !TryGetRequiredString(item, "datasetType", out var datasetType))
            {
                error = "Each secondary projection requires datasetType.";
                return false;
            }

            // A secondary entry without a fields key keeps a null field list.
            IReadOnlyList<string>? fieldsForDataset = null;
            if (item.TryGetProperty("fields", out var datasetFields) &&
                !TryReadStringArray(datasetFields, "fields.secondary.fields", out fieldsForDataset, out error))
            {
                return false;
            }

            parsedSecondary.Add(new AssetQuerySecondaryFieldSelection(
                datasetType,
                GetOptionalString(item, "datasetId"),
                GetOptionalString(item, "table"),
                fieldsForDataset));
        }

        secondaryFields = parsedSecondary;
        return true;
    }

    private static bool TryReadSort(JsonElement arguments, out AssetQuerySort? sort, out string error)
    {
        sort = null;
        error = string.Empty;
        // If both keys exist, "orderBy" wins and "sort" is never read. Error messages name orderBy
        // even when the value came from sort.
        if (!arguments.TryGetProperty("orderBy", out var item) &&
            !arguments.TryGetProperty("sort", out item))
        {
            return true;
        }

        // A one-item array is unwrapped to its object; [] or two items fail.
        if (item.ValueKind == JsonValueKind.Array)
        {
            var items = item.EnumerateArray().ToList();
            if (items.Count != 1)
            {
                error = "Asset query 'orderBy' must contain exactly one sort object.";
                return false;
            }

            item = items[0];
        }

        if (item.ValueKind != JsonValueKind.Object)
        {
            error = "Asset query 'orderBy' must be an object or single-item array.";
            return false;
        }

        if (!TryGetRequiredString(item, "source", out var source) ||
            !TryGetRequiredString(item, "field", out var field))
        {
            error = "Asset query sort requires source and field.";
            return false;
        }

        // Direction defaults to "asc". It is checked in normalized form but stored as written, so
        // "DESC" passes and is kept as "DESC".
        var direction = GetOptionalString(item, "direction") ?? "asc";
        if (NormalizeToken(direction) is not ("asc" or "ascending" or "desc" or "descending"))
        {
            error = $"Asset query sort direction '{direction}' is not supported.";
            return false;
        }

        // Source is matched after NormalizeToken, so "digital_twin" or "DigitalTwin" are accepted,
        // and the unnormalized text goes into the sort.
        var normalizedSource = NormalizeToken(source);
        if (normalizedSource is not ("primary" or "digitaltwin" or "secondary" or "computed"))
        {
            error = $"Asset query sort source '{source}' is not supported.";
            return false;
        }

        // A secondary sort needs a dataset type to know which dataset the field belongs to; the
        // other sources do not.
        if (normalizedSource == "secondary" && string.IsNullOrWhiteSpace(GetOptionalString(item, "datasetType")))
        {
            error = "Secondary asset query sort requires datasetType.";
            return false;
        }

        sort = new AssetQuerySort(
            source,
            field,
            direction,
            GetOptionalString(item, "datasetType"),
            GetOptionalString(item, "datasetId"),
            GetOptionalString(item, "table"));
        return true;
    }

    /// <summary>
    /// A non-string element fails the whole array, while blank strings are skipped and the rest are
    /// trimmed.
    /// </summary>
    private static bool TryReadStringArray(
        JsonElement value,
        string propertyName,
        out IReadOnlyList<string>? parsed,
        out string error)
    {
        parsed = null;
        error = string.Empty;
        if (value.ValueKind != JsonValueKind.Array)
        {
            error = $"Asset query '{propertyName}' must be an array.";
            return false;
        }

        var values = new List<string>();
        foreach (var item in value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
            {
                error = $"Asset query '{propertyName}' values must be strings.";
                return false;
            }

            var text = item.GetString()?.Trim();
            if (!string.IsNullOrWhiteSpace(text))
            {
                values.Add(text);
            }
        }

        parsed = values;
        return true;
    }

    private static bool TryGetRequiredString(JsonElement arguments, string propertyName, out string value)
    {
        // Required means present, of JSON string kind and non-blank after trimming. A number such
        // as 5 does not count, and the returned text is trimmed.
        value = GetOptionalString(arguments, propertyName) ?? string.Empty;
        return value.Length > 0;
    }

    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        // Returns null when the property is missing, not a string, or blank after trimming.
        return arguments.TryGetProperty(propertyName, out var element) && element.ValueKind == JsonValueKind.String
            ? element.GetString()?.Trim() is { Length: > 0 } text ? text : null
            : null;
    }

    private static int GetOptionalInt(JsonElement arguments, string propertyName, int defaultValue)
    {
        // TryGetInt32 rejects fractions and out-of-range values, so 3000000000 for limit gives the
        // default 100.
        return arguments.TryGetProperty(propertyName, out var element) && element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out var value)
            ? value
            : defaultValue;
    }

    private static int? GetOptionalNullableInt(JsonElement arguments, string propertyName)
    {
        // timeStep stays null unless it is a JSON number that fits in an int.
        return arguments.TryGetProperty(propertyName, out var element) && element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out var value)
            ? value
            : null;
    }

    private static bool GetOptionalBool(JsonElement arguments, string propertyName, bool defaultValue)
    {
        // Only JSON true and false are read; the string "true" falls back to the default.
        return arguments.TryGetProperty(propertyName, out var element) && (element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.False)
            ? element.GetBoolean()
            : defaultValue;
    }

    private static object? ToPrimitiveValue(JsonElement value)
    {
        // Integers are tried first as Int64, and fractions or values beyond long go to double: 5
        // gives int 5, 5.5 gives double and 1e20 gives double. Arrays become lists converted
        // element by element, and objects are kept as raw JSON text.
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number when value.TryGetInt64(out var integer) => ToIntegerValue(integer),
            JsonValueKind.Number when value.TryGetDouble(out var number) => number,
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            JsonValueKind.Array => value.EnumerateArray().Select(ToPrimitiveValue).ToList(),
            _ => value.GetRawText()
        };
    }

    private static object? ToIntegerValue(long value)
    {
        // Values that fit in an int are narrowed to int: 42 becomes int, while 3000000000 stays
        // long.
        return value is >= int.MinValue and <= int.MaxValue ? (object)(int)value : value;
    }

    private static string NormalizeToken(string value)
    {
        // Keeps only letters and digits, lowercased, so "Digital-Twin" becomes "digitaltwin" and
        // null becomes empty text.
        return new string((value ?? string.Empty)
            .Where(char.IsLetterOrDigit)
            .Select(char.ToLowerInvariant)
            .ToArray());
    }
}
