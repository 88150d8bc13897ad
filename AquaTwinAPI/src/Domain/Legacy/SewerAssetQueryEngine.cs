/*
 * Answers a read-only query over one asset collection of a sewer model. Query resolves output
 * fields and filters against the field definitions the registry gives for the asset type, turns
 * every asset of that type into a case-insensitive name-to-value row, keeps rows that pass all
 * filters, and projects each kept row onto the resolved fields up to a clamped limit. Filter
 * values arrive as JSON elements and are coerced once, before any row is scanned. Bad presets,
 * filter fields, operators, values or units throw InvalidOperationException, while unknown output
 * fields are only reported back.
 */
using CyneTra.Core.SWMM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace AquaTwinAPI.Domain.Legacy
{
    /// <summary>
    /// Read-only field projection and filtering over a CyneTra sewer model.
    /// </summary>
    public sealed class SewerAssetQueryEngine
    {
        /// <summary>
        /// Used by ClampLimit when no positive limit is given.
        /// </summary>
        private const int DefaultLimit = 100;
        /// <summary>
        /// Upper bound for any requested limit: 800 becomes 500.
        /// </summary>
        private const int MaxLimit = 500;

        /// <summary>
        /// Supplies the field definitions per asset type and maps requested field names onto
        /// registered names. Both field and filter resolution depend on it.
        /// </summary>
        private readonly SewerAssetFieldRegistry _registry;

        public SewerAssetQueryEngine()
            : this(new SewerAssetFieldRegistry())
        {
        }

        public SewerAssetQueryEngine(SewerAssetFieldRegistry registry)
        {
            _registry = registry;
        }

        /// <summary>
        /// Validation runs first: the preset, fields and filters are resolved before any asset row
        /// is built, so a bad filter throws without scanning the model. Filters combine with AND.
        /// </summary>
        public SewerAssetQueryResult Query(SWMMModelInfo model, SewerAssetQuery query)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            string assetType = NormalizeAssetType(query.AssetType);
            IReadOnlyList<SewerAssetFieldDefinition> registeredFields = _registry.ListFields(assetType);
            // Case-insensitive lookup of the registry's definitions. ToDictionary throws if two
            // definitions share a name that differs only in case.
            Dictionary<string, SewerAssetFieldDefinition> fieldsByName = registeredFields
                .ToDictionary(field => field.Name, StringComparer.OrdinalIgnoreCase);
            // A blank preset falls back to "summary". That preset still has to exist in the
            // registry's definitions, or ResolveFields throws.
            string preset = string.IsNullOrWhiteSpace(query.Preset) ? "summary" : query.Preset!.Trim();
            int limit = ClampLimit(query.Limit);
            IReadOnlyList<string> fields = ResolveFields(assetType, preset, query.Fields, fieldsByName, out IReadOnlyList<string> unknownFields);
            // The model's unit system is read once here. It decides whether filter lengths are
            // converted to feet or metres.
            IReadOnlyList<ResolvedFilter> filters = ResolveFilters(assetType, query.Filters, fieldsByName, model.IsUSUnit());
            IReadOnlyList<IReadOnlyDictionary<string, object?>> allRows = ProjectAssetRows(model, assetType);
            List<IReadOnlyDictionary<string, object?>> rows = new();
            bool truncated = false;

            foreach (IReadOnlyDictionary<string, object?> row in allRows)
            {
                if (!filters.All(filter => Matches(row, filter)))
                {
                    continue;
                }

                // The limit is checked only after a row has matched, so Truncated means at least
                // one further match exists. With limit 2, exactly two matches give Truncated
                // false, and a third match sets it true.
                if (rows.Count >= limit)
                {
                    truncated = true;
                    break;
                }

                rows.Add(ProjectRow(row, fields));
            }

            return new SewerAssetQueryResult
            {
                Ready = true,
                AssetType = assetType,
                Preset = preset,
                FieldsReturned = fields,
                UnknownFields = unknownFields,
                Count = rows.Count,
                Limit = limit,
                Truncated = truncated,
                Rows = rows
            };
        }

        /// <summary>
        /// Builds one dictionary per asset in the collection that matches the asset type, with a
        /// null collection treated as empty. Enum-valued properties become strings so they go
        /// through text comparison. An asset type with no case here throws.
        /// </summary>
        private IReadOnlyList<IReadOnlyDictionary<string, object?>> ProjectAssetRows(SWMMModelInfo model, string assetType)
        {
            return assetType switch
            {
                "conduit" => (model.Conduits ?? new List<Conduit>()).Select(item => Row(
                    ("assetId", item.AssetId),
                    ("active", item.Active),
                    ("description", item.Description),
                    ("tag", item.Tag),
                    ("diameter", item.DepthMax),
                    ("fromNodeId", item.FromNodeId),
                    ("toNodeId", item.ToNodeId),
                    ("length", item.Length),
                    ("shape", item.ShapeType.ToString()))).ToArray(),
                "manhole" => (model.Junctions ?? new List<Junction>()).Select(item => Row(
                    ("assetId", item.AssetId),
                    ("active", item.Active),
                    ("description", item.Description),
                    ("tag", item.Tag),
                    ("invertElevation", item.Elevation),
                    ("rimElevation", item.RimElv),
                    ("maxDepth", item.DepthMax),
                    ("x", item.X),
                    ("y", item.Y))).ToArray(),
                "pump" => (model.Pumps ?? new List<Pump>()).Select(item => Row(
                    ("assetId", item.AssetId),
                    ("active", item.Active),
                    ("description", item.Description),
                    ("tag", item.Tag),
                    ("fromNodeId", item.FromNodeId),
                    ("toNodeId", item.ToNodeId),
                    ("curve", item.Curve),
                    ("status", item.Status.ToString()))).ToArray(),
                "outfall" => (model.Outfalls ?? new List<Outfall>()).Select(item => Row(
                    ("assetId", item.AssetId),
                    ("active", item.Active),
                    ("description", item.Description),
                    ("tag", item.Tag),
                    ("invertElevation", item.Elevation),
                    ("rimElevation", item.RimElv),
                    ("type", item.Type.ToString()),
                    ("x", item.X),
                    ("y", item.Y))).ToArray(),
                "storage" => (model.Storages ?? new List<Storage>()).Select(item => Row(
                    ("assetId", item.AssetId),
                    ("active", item.Active),
                    ("description", item.Description),
                    ("tag", item.Tag),
                    ("invertElevation", item.Elevation),
                    ("rimElevation", item.RimElv),
                    ("maxDepth", item.DepthMax),
                    ("shape", item.Shape.ToString()),
                    ("x", item.X),
                    ("y", item.Y))).ToArray(),
                "subcatchment" => (model.Subcatchments ?? new List<Subcatchment>()).Select(item => Row(
                    ("assetId", item.AssetId),
                    ("active", item.Active),
                    ("description", item.Description),
                    ("tag", item.Tag),
                    ("outlet", item.Outlet),
                    ("area", item.Area),
                    ("imperv", item.Imperv),
                    ("slope", item.Slope))).ToArray(),
                _ => throw new InvalidOperationException($"Unsupported sewer asset type '{assetType}'.")
            };
        }

        /// <summary>
        /// Without any non-blank requested fields, the result is every field whose presets contain
        /// the preset. With them, only the requested fields are returned, but the preset must still
        /// be known. Requested names the registry cannot map are collected as unknown, keeping
        /// their trimmed original text.
        /// </summary>
        private IReadOnlyList<string> ResolveFields(
            string assetType,
            string preset,
            IReadOnlyList<string>? requestedFields,
            IReadOnlyDictionary<string, SewerAssetFieldDefinition> fieldsByName,
            out IReadOnlyList<string> unknownFields)
        {
            List<string> resolved = new();
            List<string> unknown = new();
            bool hasExplicitFields = (requestedFields ?? Array.Empty<string>()).Any(field => !string.IsNullOrWhiteSpace(field));
            bool presetFound = false;

            foreach (SewerAssetFieldDefinition field in fieldsByName.Values)
            {
                // Preset names compare case-insensitively, so "Summary" and "summary" select the
                // same fields.
                if (field.Presets.Any(item => string.Equals(item, preset, StringComparison.OrdinalIgnoreCase)))
                {
                    presetFound = true;
                    if (!hasExplicitFields)
                    {
                        // Preset fields are added only when the caller named no fields; explicit
                        // fields replace the preset's list rather than extending it.
                        AddDistinct(resolved, field.Name);
                    }
                }
            }

            if (!presetFound)
            {
                // The error message lists every preset that appears on any field, with no
                // duplicates, in sorted order.
                string[] presets = fieldsByName.Values.SelectMany(field => field.Presets).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(value => value).ToArray();
                throw new InvalidOperationException($"Unknown sewer asset field preset '{preset}'. Valid values: {string.Join(", ", presets)}.");
            }

            foreach (string requestedField in requestedFields ?? Array.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(requestedField))
                {
                    continue;
                }

                // Each name is trimmed and passed through the registry's normalizer before lookup.
                // If every requested name is unknown, the resolved list is empty and each returned
                // row has no keys.
                string normalized = _registry.NormalizeFieldName(assetType, requestedField.Trim());
                if (fieldsByName.ContainsKey(normalized))
                {
                    AddDistinct(resolved, normalized);
                }
                else
                {
                    AddDistinct(unknown, requestedField.Trim());
                }
            }

            unknownFields = unknown;
            return resolved;
        }

        /// <summary>
        /// Turns each request filter into a ResolvedFilter carrying the registered field name,
        /// type, operator and coerced value. The first invalid filter throws, so a query never runs
        /// with only some of its filters.
        /// </summary>
        private IReadOnlyList<ResolvedFilter> ResolveFilters(
            string assetType,
            IReadOnlyList<SewerAssetFilter>? filters,
            IReadOnlyDictionary<string, SewerAssetFieldDefinition> fieldsByName,
            bool modelUsesUsUnits)
        {
            List<ResolvedFilter> resolved = new();
            // Counts only filters that passed, so it equals the position of a null entry reported
            // in the message.
            int index = 0;

            foreach (SewerAssetFilter filter in filters ?? Array.Empty<SewerAssetFilter>())
            {
                if (filter == null)
                {
                    throw new InvalidOperationException($"Sewer asset filter at index {index} is required.");
                }

                string normalizedField = _registry.NormalizeFieldName(assetType, filter.Field);
                if (!fieldsByName.TryGetValue(normalizedField, out SewerAssetFieldDefinition field))
                {
                    throw new InvalidOperationException($"Unknown sewer asset filter field '{filter.Field}' for asset type '{assetType}'.");
                }

                // An omitted operator means equality. The operator must appear in the field's
                // allowed operators, ignoring case.
                string op = string.IsNullOrWhiteSpace(filter.Op) ? "eq" : filter.Op.Trim();
                if (!field.Operators.Any(item => string.Equals(item, op, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidOperationException($"Unsupported operator '{op}' for sewer asset field '{field.Name}'.");
                }

                resolved.Add(new ResolvedFilter(
                    field.Name,
                    field.Type,
                    op,
                    CoerceFilterValue(field, filter, modelUsesUsUnits),
                    field.ZeroIsMissing));
                index++;
            }

            return resolved;
        }

        /// <summary>
        /// "missing" and "notMissing" take no value, so any value sent with them is ignored. Other
        /// operators read the value by field type, and a value of the wrong kind throws.
        /// </summary>
        private static object? CoerceFilterValue(SewerAssetFieldDefinition field, SewerAssetFilter filter, bool modelUsesUsUnits)
        {
            if (string.Equals(filter.Op, "missing", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(filter.Op, "notMissing", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return field.Type switch
            {
                "number" => CoerceNumericFilterValue(field, filter, modelUsesUsUnits),
                "boolean" => ReadJsonBoolean(filter.Value),
                _ => ReadJsonScalar(filter.Value)
            };
        }

        /// <summary>
        /// A unit is accepted only for fields that AllowsLengthUnit admits; on any other field, a
        /// given unit is an error rather than being ignored.
        /// </summary>
        private static double CoerceNumericFilterValue(SewerAssetFieldDefinition field, SewerAssetFilter filter, bool modelUsesUsUnits)
        {
            double value = ReadJsonNumber(filter.Value);

            if (!AllowsLengthUnit(field))
            {
                if (!string.IsNullOrWhiteSpace(filter.Unit))
                {
                    throw new InvalidOperationException($"Unit is not supported for unitless sewer asset field '{field.Name}'.");
                }

                return value;
            }

            return ConvertLengthToModelUnit(value, filter.Unit, modelUsesUsUnits);
        }

        /// <summary>
        /// True for the "length" and "elevation" unit families and for the coordinate fields named
        /// "x" and "y".
        /// </summary>
        private static bool AllowsLengthUnit(SewerAssetFieldDefinition field)
        {
            return (string.Equals(field.UnitFamily, "length", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(field.UnitFamily, "elevation", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(field.Name, "x", StringComparison.OrdinalIgnoreCase)) ||
                   string.Equals(field.Name, "y", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Evaluates one filter against one row; a field absent from the row reads as null. For
        /// numeric fields, a null or non-numeric actual value fails every operator, including "ne".
        /// </summary>
        private static bool Matches(IReadOnlyDictionary<string, object?> row, ResolvedFilter filter)
        {
            row.TryGetValue(filter.Field, out object? actual);

            if (string.Equals(filter.Op, "missing", StringComparison.OrdinalIgnoreCase))
            {
                return IsMissing(actual, filter.ZeroIsMissing);
            }

            if (string.Equals(filter.Op, "notMissing", StringComparison.OrdinalIgnoreCase))
            {
                return !IsMissing(actual, filter.ZeroIsMissing);
            }

            if (filter.Type == "number")
            {
                double? actualNumber = ToDouble(actual);
                double? expectedNumber = ToDouble(filter.Value);
                if (!actualNumber.HasValue || !expectedNumber.HasValue)
                {
                    return false;
                }

                return filter.Op.ToLowerInvariant() switch
                {
                    "eq" => Math.Abs(actualNumber.Value - expectedNumber.Value) < 0.001,
                    "ne" => Math.Abs(actualNumber.Value - expectedNumber.Value) >= 0.001,
                    "gt" => actualNumber.Value > expectedNumber.Value,
                    "gte" => actualNumber.Value >= expectedNumber.Value,
                    "lt" => actualNumber.Value < expectedNumber.Value,
                    "lte" => actualNumber.Value <= expectedNumber.Value,
                    _ => false
                };
            }

            if (filter.Type == "boolean")
            {
                // Anything that is not a bool, including null, counts as false, so "eq false" also
                // matches rows with no value.
                bool actualBoolean = actual is bool actualValue && actualValue;
                bool expectedBoolean = filter.Value is bool expectedValue && expectedValue;
                return string.Equals(filter.Op, "ne", StringComparison.OrdinalIgnoreCase)
                    ? actualBoolean != expectedBoolean
                    : actualBoolean == expectedBoolean;
            }

            string actualText = Convert.ToString(actual) ?? string.Empty;
            string expectedText = Convert.ToString(filter.Value) ?? string.Empty;
            // Text operators ignore case, so "startsWith" and "StartsWith" both reach the
            // "startswith" arm. "contains" with an empty value matches every row. An operator
            // without an arm matches nothing.
            return filter.Op.ToLowerInvariant() switch
            {
                "eq" => string.Equals(actualText, expectedText, StringComparison.OrdinalIgnoreCase),
                "ne" => !string.Equals(actualText, expectedText, StringComparison.OrdinalIgnoreCase),
                "contains" => actualText.IndexOf(expectedText, StringComparison.OrdinalIgnoreCase) >= 0,
                "startswith" => actualText.StartsWith(expectedText, StringComparison.OrdinalIgnoreCase),
                _ => false
            };
        }

        /// <summary>
        /// Integers that fit in a long stay integral, and other numbers become double. JSON null
        /// and an unset element become null, and an object or array is kept as its raw JSON text.
        /// </summary>
        private static object? ReadJsonScalar(JsonElement value)
        {
            return value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number when value.TryGetInt64(out long integer) => integer,
                JsonValueKind.Number => value.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null or JsonValueKind.Undefined => null,
                _ => value.GetRawText()
            };
        }

        /// <summary>
        /// Accepts a JSON number or a numeric string parsed with the invariant culture. "2.5" is
        /// accepted, while "2,5" and other values throw.
        /// </summary>
        private static double ReadJsonNumber(JsonElement value)
        {
            if (value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out double number))
            {
                return number;
            }

            if (value.ValueKind == JsonValueKind.String && double.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }

            throw new InvalidOperationException("Filter value must be a number.");
        }

        /// <summary>
        /// Besides JSON true and false, a string that bool.TryParse accepts, such as "true", is
        /// allowed.
        /// </summary>
        private static bool ReadJsonBoolean(JsonElement value)
        {
            return value.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.String when bool.TryParse(value.GetString(), out bool text) => text,
                _ => throw new InvalidOperationException("Filter value must be a boolean.")
            };
        }

        /// <summary>
        /// With no unit, the value is taken as already being in model units. Otherwise it converts
        /// into feet for US-unit models and into metres for the rest. For example, 300 mm gives 0.3
        /// in a metric model and about 0.984 in a US model, and 6 in gives 0.5.
        /// </summary>
        private static double ConvertLengthToModelUnit(double value, string? unit, bool modelUsesUsUnits)
        {
            if (string.IsNullOrWhiteSpace(unit))
            {
                return value;
            }

            return unit.Trim().ToLowerInvariant() switch
            {
                "ft" => modelUsesUsUnits ? value : value * 0.3048,
                "in" => modelUsesUsUnits ? value / 12.0 : value * 0.0254,
                "m" => modelUsesUsUnits ? value * 3.280839895 : value,
                "mm" => modelUsesUsUnits ? value / 304.8 : value / 1000.0,
                _ => throw new InvalidOperationException($"Unsupported length unit '{unit}'.")
            };
        }

        /// <summary>
        /// Converts with the invariant culture, so "1.5" works on any machine. Values that cannot
        /// be converted, such as "abc", give null rather than throwing.
        /// </summary>
        private static double? ToDouble(object? value)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// A value is missing when it is null or blank text, or, for zero-is-missing fields, when
        /// it is numeric and within 1e-6 of zero. Convert turns false into 0, so such a field also
        /// treats false as missing.
        /// </summary>
        private static bool IsMissing(object? value, bool zeroIsMissing)
        {
            if (value == null)
            {
                return true;
            }

            if (value is string text && string.IsNullOrWhiteSpace(text))
            {
                return true;
            }

            if (zeroIsMissing)
            {
                double? number = ToDouble(value);
                if (number.HasValue)
                {
                    return Math.Abs(number.Value) < 1e-06;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies only the requested fields that the row actually contains; a registered field that
        /// the row builder never sets is silently left out.
        /// </summary>
        private static IReadOnlyDictionary<string, object?> ProjectRow(IReadOnlyDictionary<string, object?> row, IReadOnlyList<string> fields)
        {
            Dictionary<string, object?> projected = new(StringComparer.OrdinalIgnoreCase);
            foreach (string field in fields)
            {
                if (row.TryGetValue(field, out object? value))
                {
                    projected[field] = value;
                }
            }

            return projected;
        }

        /// <summary>
        /// Keys compare case-insensitively, and a repeated key keeps the last value.
        /// </summary>
        private static IReadOnlyDictionary<string, object?> Row(params (string Key, object? Value)[] values)
        {
            Dictionary<string, object?> row = new(StringComparer.OrdinalIgnoreCase);
            foreach ((string key, object? value) in values)
            {
                row[key] = value;
            }

            return row;
        }

        private static string NormalizeAssetType(string? assetType)
        {
            // A blank asset type becomes an empty string instead of null. Any other value is
            // trimmed and lower-cased to match the switch in ProjectAssetRows.
            return string.IsNullOrWhiteSpace(assetType) ? string.Empty : assetType.Trim().ToLowerInvariant();
        }

        private static int ClampLimit(int? limit)
        {
            // Null, zero and negative limits all fall back to the default of 100.
            if (!limit.HasValue || limit.Value <= 0)
            {
                return DefaultLimit;
            }

            return Math.Min(limit.Value, MaxLimit);
        }

        /// <summary>
        /// Linear, case-insensitive check that keeps the first spelling seen, so "Length" followed
        /// by "length" leaves only "Length".
        /// </summary>
        private static void AddDistinct(List<string> values, string value)
        {
            if (!values.Any(item => string.Equals(item, value, StringComparison.OrdinalIgnoreCase)))
            {
                values.Add(value);
            }
        }

        /// <summary>
        /// Field holds the registry's name for the field and is used as the row key in Matches.
        /// Value is null for "missing" and "notMissing".
        /// </summary>
        private sealed record ResolvedFilter(
            string Field,
            string Type,
            string Op,
            object? Value,
            bool ZeroIsMissing);
    }
}
