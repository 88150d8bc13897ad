/*
 * Validates JSON argument objects and returns the first problem found as an
 * ArgumentValidationError, or null when the checked part is valid. Object and
 * CaseInsensitiveObject check the set of property names, and String, OptionalBoolean,
 * OptionalInt32 and StringArray check single fields. Each check returns null on success, so checks
 * can be chained until one fails. Every error carries a code (missing, empty, wrongType, unknown
 * or duplicate), a path built by PropertyPath, and a message and hint. Nothing is coerced: a
 * string "5" is a wrong type for an integer field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Arguments
{
    /// <summary>
    /// Describes the first schema or value error with an exact argument path,
    /// expected JSON shape, and actionable correction.
    /// </summary>
    public sealed class ArgumentValidationError
    {
        [JsonPropertyName("code")] public string Code { get; init; } = string.Empty;
        [JsonPropertyName("path")] public string Path { get; init; } = string.Empty;
        [JsonPropertyName("expected")] public string Expected { get; init; } = string.Empty;
        [JsonPropertyName("actual")] public string Actual { get; init; } = string.Empty;
        /// <summary>
        /// Message is left out of serialized output, and Hint is omitted whenever it is null.
        /// </summary>
        [JsonIgnore] public string Message { get; init; } = string.Empty;
        [JsonPropertyName("hint"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Hint { get; init; }
    }

    /// <summary>
    /// Small schema reader shared by typed host entities.
    /// </summary>
    internal static class ArgumentReader
    {
        /// <summary>
        /// Regex character classes over one shared whitespace set: the first matches a single
        /// whitespace character, the second a single non-whitespace character.
        /// </summary>
        internal const string TrimWhitespacePattern =
            @"[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]";
        internal const string NonblankStringPattern =
            @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]";

        /// <summary>
        /// Properties are checked in document order, and the first duplicate or unknown name ends
        /// the scan. Matching is ordinal, and the duplicate check runs first, so the first
        /// occurrence of an unsupported name is reported as unknown.
        /// </summary>
        internal static ArgumentValidationError? Object(
            JsonElement value,
            string path,
            IReadOnlyCollection<string> fields)
        {
            if (value.ValueKind != JsonValueKind.Object)
                return WrongType(path, "JSON object", value);
            HashSet<string> seen = new(StringComparer.Ordinal);
            foreach (JsonProperty property in value.EnumerateObject())
            {
                string actual = PropertyPath(path, property.Name);
                if (!seen.Add(property.Name))
                    return Error("duplicate", actual, "one property with this name",
                        "duplicate property", actual + " is supplied more than once. Remove the duplicate property.");
                if (!fields.Contains(property.Name, StringComparer.Ordinal))
                {
                    // Only the misspelling "ofset" gets a targeted hint, and only when offset is
                    // an allowed field; every other unknown name gets the generic schema hint.
                    string hint = property.Name == "ofset" && fields.Contains("offset", StringComparer.Ordinal)
                        ? "Use " + PropertyPath(path, "offset") + "."
                        : "Use the selected capability's argumentSchema for accepted property names.";
                    return Error("unknown", actual, "a supported property", TypeName(property.Value),
                        actual + " is not a supported field. " + hint, hint);
                }
            }
            return null;
        }

        /// <summary>
        /// A convenience overload for an inline field list; a string array already implements
        /// IReadOnlyCollection&lt;string&gt;.
        /// </summary>
        internal static ArgumentValidationError? Object(JsonElement value, string path, params string[] fields) =>
            Object(value, path, (IReadOnlyCollection<string>)fields);

        /// <summary>
        /// Names are compared ignoring case, so with fields [Name], a property "NAME" is accepted
        /// and a later "name" is reported as a duplicate. Here the unknown check runs before the
        /// duplicate check, and the expected text lists all allowed fields joined by commas.
        /// </summary>
        internal static ArgumentValidationError? CaseInsensitiveObject(
            JsonElement value,
            string path,
            IReadOnlyCollection<string> fields,
            string argumentKind)
        {
            if (value.ValueKind != JsonValueKind.Object)
                return WrongType(path, "JSON object", value);
            HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
            foreach (JsonProperty property in value.EnumerateObject())
            {
                string actual = PropertyPath(path, property.Name);
                if (!fields.Contains(property.Name, StringComparer.OrdinalIgnoreCase))
                    return Error("unknown", actual, string.Join(", ", fields),
                        JsonSerializer.Serialize(property.Name),
                        actual + " is not a supported " + argumentKind + " argument.",
                        "Use the selected capability's argumentSchema for accepted property names.");
                if (!seen.Add(property.Name))
                    return Error("duplicate", actual,
                        "one case-insensitive property with this name", "duplicate property",
                        actual + " is supplied more than once. Remove the duplicate property.");
            }
            return null;
        }

        /// <summary>
        /// An absent property is an error only when required. JSON null is accepted only when the
        /// field is optional; for a required field it becomes a wrongType error. Whitespace-only
        /// strings are rejected only for required fields, so an optional "" passes.
        /// </summary>
        internal static ArgumentValidationError? String(
            JsonElement arguments,
            string name,
            string parent,
            bool required = false,
            string? hint = null)
        {
            string path = PropertyPath(parent, name);
            if (!arguments.TryGetProperty(name, out JsonElement value))
                return required ? Error("missing", path, "nonempty string", "missing",
                    path + " is required.", hint) : null;
            if (!required && value.ValueKind == JsonValueKind.Null) return null;
            if (value.ValueKind != JsonValueKind.String)
                return WrongType(path, "string", value, hint);
            if (required && string.IsNullOrWhiteSpace(value.GetString()))
                return Error("empty", path, "nonempty string", "empty string",
                    path + " must be a nonempty string.", hint);
            return null;
        }

        internal static ArgumentValidationError? OptionalBoolean(
            JsonElement arguments,
            string name,
            string parent)
        {
            // An absent property or an explicit null counts as valid; only true or false is
            // accepted otherwise, and strings such as "true" are wrong types.
            if (!arguments.TryGetProperty(name, out JsonElement value) ||
                value.ValueKind == JsonValueKind.Null) return null;
            return value.ValueKind is JsonValueKind.True or JsonValueKind.False
                ? null
                : WrongType(PropertyPath(parent, name), "boolean", value);
        }

        internal static ArgumentValidationError? OptionalInt32(
            JsonElement arguments,
            string name,
            string parent)
        {
            if (!arguments.TryGetProperty(name, out JsonElement value) ||
                value.ValueKind == JsonValueKind.Null) return null;
            // The value must be a JSON number that fits Int32 exactly; for example, 2147483648
            // fails TryGetInt32 and produces the wrongType error with the range hint.
            return value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out _)
                ? null
                : WrongType(PropertyPath(parent, name), "32-bit integer", value,
                    "Use a whole JSON integer from -2147483648 to 2147483647, without a decimal point or exponent.");
        }

        internal static ArgumentValidationError? StringArray(
            JsonElement arguments,
            string name,
            string parent)
        {
            // An absent property is valid, but an explicit null is reported as wrongType because
            // only arrays pass. Items are checked in order, and the first non-string or
            // whitespace-only item is reported with its index, such as args.ids[2].
            if (!arguments.TryGetProperty(name, out JsonElement value)) return null;
            string path = PropertyPath(parent, name);
            if (value.ValueKind != JsonValueKind.Array)
                return WrongType(path, "array of strings", value);
            int index = 0;
            foreach (JsonElement item in value.EnumerateArray())
            {
                string item_path = $"{path}[{index++}]";
                if (item.ValueKind != JsonValueKind.String)
                    return WrongType(item_path, "string", item);
                if (string.IsNullOrWhiteSpace(item.GetString()))
                    return Error("empty", item_path, "nonempty string", "empty string",
                        item_path + " must be a nonempty string.");
            }
            return null;
        }

        /// <summary>
        /// For example, path args.limit, expected "32-bit integer" and a string value give
        /// "args.limit must be 32-bit integer; received string." followed by the hint when one is
        /// given.
        /// </summary>
        internal static ArgumentValidationError WrongType(
            string path,
            string expected,
            JsonElement value,
            string? hint = null) => Error(
            "wrongType", path, expected, TypeName(value),
            $"{path} must be {expected}; received {TypeName(value)}." + (hint == null ? string.Empty : " " + hint),
            hint);

        private static ArgumentValidationError Error(
            string code,
            string path,
            string expected,
            string actual,
            string message,
            string? hint = null) => new()
        {
            Code = code,
            Path = path,
            Expected = expected,
            Actual = actual,
            Message = message,
            Hint = hint
        };

        /// <summary>
        /// Identifier-like names (a letter or underscore first, then letters, digits or
        /// underscores) use dot notation, and any other name is bracketed as a JSON string. For
        /// example, parent args with name limit gives args.limit, name max-items gives
        /// args["max-items"], and an empty name gives args[""].
        /// </summary>
        internal static string PropertyPath(string parent, string name) =>
            name.Length > 0 && (char.IsLetter(name[0]) || name[0] == '_') &&
            name.All(c => char.IsLetterOrDigit(c) || c == '_')
                ? parent + "." + name
                : parent + "[" + JsonSerializer.Serialize(name) + "]";

        /// <summary>
        /// Undefined, as for a default JsonElement, maps to "missing", both booleans map to
        /// "boolean", and the other kinds become lowercase names: object, array, string, number,
        /// null.
        /// </summary>
        internal static string TypeName(JsonElement value) => value.ValueKind switch
        {
            JsonValueKind.Undefined => "missing",
            JsonValueKind.True or JsonValueKind.False => "boolean",
            _ => value.ValueKind.ToString().ToLowerInvariant()
        };
    }
}
