/*
 * Pulls optional integer and boolean values out of an action argument object, trying each alias
 * name in turn and accepting either the native JSON value or its string form. Non-object input, or
 * no alias holding a convertible value, gives null.
 */
using System.Text.Json;

namespace AquaTwinAPI.ApiSurface.Arguments
{
    /// <summary>
    /// Reads loosely typed action arguments under one or more alias property
    /// names, accepting string-encoded values as well as native JSON values.
    /// </summary>
    internal static class ActionArgumentReader
    {
        /// <summary>
        /// Aliases are tried in the given order, and an alias whose value cannot be converted is
        /// skipped rather than reported. For example, {"limit":"abc","max":5} with names limit and
        /// max returns 5 with selectedName "max". Numbers outside the Int32 range fail TryGetInt32
        /// and are also skipped.
        /// </summary>
        internal static int? Int32(JsonElement arguments, out string? selectedName, params string[] names)
        {
            selectedName = null;
            if (arguments.ValueKind != JsonValueKind.Object) return null;

            foreach (string name in names)
            {
                if (!arguments.TryGetProperty(name, out JsonElement value))
                    continue;
                if (value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int number))
                {
                    selectedName = name;
                    return number;
                }
                if (value.ValueKind == JsonValueKind.String &&
                    int.TryParse(value.GetString(), out int parsed))
                {
                    selectedName = name;
                    return parsed;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same alias order as Int32. Strings go through bool.TryParse, which ignores case
        /// and surrounding whitespace, so "TRUE" yields true, while "yes" is skipped.
        /// </summary>
        internal static bool? Boolean(JsonElement arguments, params string[] names)
        {
            if (arguments.ValueKind != JsonValueKind.Object) return null;
            foreach (string name in names)
            {
                if (!arguments.TryGetProperty(name, out JsonElement value))
                    continue;
                if (value.ValueKind == JsonValueKind.True) return true;
                if (value.ValueKind == JsonValueKind.False) return false;
                if (value.ValueKind == JsonValueKind.String &&
                    bool.TryParse(value.GetString(), out bool parsed))
                    return parsed;
            }
            return null;
        }
    }
}
