using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using CyneTra.AssetModule.Risk;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Reads the values that semantic (agent) callers hand to the UDF zone, sequence and batch-run
    /// forms. Values arrive as CLR values or as JsonElement.
    /// </summary>
    internal static class WaterUdfSemanticInput
    {
        /// <summary>
        /// Null reads as empty text; a JSON string gives its text and other JSON values their raw text.
        /// </summary>
        internal static string ToText(object value) => value switch
        {
            null => string.Empty,
            string text => text,
            JsonElement { ValueKind: JsonValueKind.String } element => element.GetString() ?? string.Empty,
            JsonElement { ValueKind: JsonValueKind.Null } => string.Empty,
            JsonElement element => element.GetRawText(),
            _ => Convert.ToString(value) ?? string.Empty
        };

        /// <summary>
        /// True for "Minutes", false for "Turnovers" (case ignored); anything else throws.
        /// </summary>
        internal static bool DurationMode(object value)
        {
            string text = ToText(value);
            if (string.Equals(text, "Minutes", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(text, "Turnovers", StringComparison.OrdinalIgnoreCase)) return false;
            throw Error($"Unknown duration mode '{text}'.", "invalidValue", "value", "Minutes or Turnovers", value);
        }

        /// <summary>
        /// A set of names from a JSON array or a list of values; null gives an empty set.
        /// </summary>
        internal static HashSet<string> ToStringSet(object value)
        {
            var set = new HashSet<string>(StringComparer.Ordinal);
            switch (value)
            {
                case null:
                    break;
                case JsonElement { ValueKind: JsonValueKind.Null }:
                    break;
                case JsonElement { ValueKind: JsonValueKind.Array } element:
                    foreach (var item in element.EnumerateArray()) set.Add(ToText(item));
                    break;
                case string:
                case JsonElement:
                    throw Error("The value must be an array of names.", "invalidType", "value", "an array of strings", value);
                case IEnumerable items:
                    foreach (var item in items) set.Add(ToText(item));
                    break;
                default:
                    throw Error("The value must be an array of names.", "invalidType", "value", "an array of strings", value);
            }
            return set;
        }

        internal static InvalidOperationException Error(string message, string code, string path, string expected, object actual, string hint = null) =>
            ScoringInputDiagnostic.Attach(new InvalidOperationException(message), code, path, expected,
                actual is JsonElement element ? element.GetRawText() : JsonSerializer.Serialize(actual),
                hint ?? "Read the current UDF session for its elements and their values.");
    }
}
