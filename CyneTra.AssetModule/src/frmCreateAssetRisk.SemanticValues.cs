/*
 * Turns loosely typed input such as JSON elements, strings, collections and plain objects into
 * clean name lists and typed values for the risk form, and reads fields from JSON matrix rows by
 * property name without regard to case. ParseNameList picks a path by runtime type: a string that
 * looks like JSON is parsed and handed to JsonNames, other strings are split on commas, and the
 * resulting names pass through CleanNames. The row readers share TryGetPropertyIgnoreCaseWithName,
 * and on bad input they attach a ScoringInputDiagnostic carrying the property path and hint before
 * throwing. The combo helpers read and set ComboBox values as display strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using CyneTra.Core.Common;
using ScoringInputDiagnostic = CyneTra.AssetModule.Risk.ScoringInputDiagnostic;


namespace CyneTra.AssetModule
{
    public partial class frmCreateAssetRisk : Form
    {
        /// <summary>
        /// Recursive, so nested collections are flattened, and JSON text held inside a list is
        /// parsed too. A null value yields an empty list.
        /// </summary>
        private static IReadOnlyList<string> ParseNameList(object value)
        {
            if (value == null)
            {
                return Array.Empty<string>();
            }

            switch (value)
            {
                case JsonElement element:
                    return JsonNames(element);
                // The string case must come before IEnumerable, because a string is also
                // enumerable and would otherwise be walked character by character.
                case string text:
                    return ParseNameString(text);
                case IEnumerable enumerable:
                    var names = new List<string>();
                    foreach (var item in enumerable)
                    {
                        names.AddRange(ParseNameList(item));
                    }

                    return CleanNames(names);
                default:
                    // Any other object becomes a single name from its text, so an int 5 gives
                    // ["5"].
                    return CleanNames(new[] { ToStringValue(value) });
            }
        }

        private static IReadOnlyList<string> ParseNameString(string value)
        {
            var text = value.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return Array.Empty<string>();
            }

            // Only a leading bracket or brace switches to JSON, checked after trimming. For
            // example "[\"a\"]" is parsed as JSON, while "a, b" is split on commas.
            if (text.StartsWith("[", StringComparison.Ordinal) || text.StartsWith("{", StringComparison.Ordinal))
            {
                try
                {
                    using var document = JsonDocument.Parse(text);
                    return JsonNames(document.RootElement);
                }
                catch (JsonException exception)
                {
                    // The JsonException is kept as the inner exception, so the parser's message
                    // and position are still available.
                    throw ScoringInputDiagnostic.Attach<InvalidOperationException>(
                        new InvalidOperationException("Invalid risk item list JSON. " + exception.Message, exception),
                        "invalidJson",
                        "value",
                        "valid risk item list JSON",
                        "malformed JSON text",
                        "Correct the JSON item list, or supply comma-separated item names.");
                }
            }

            // Trace: "A, a , ,B" splits into "A", " a ", " ", "B"; trimming and dropping blanks
            // leaves "A", "a", "B"; the case-insensitive Distinct keeps the first spelling, giving
            // ["A","B"].
            return CleanNames(text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Only the first key found, in the order value, selected, items, name, is followed on an
        /// object, and that lookup is case-sensitive. Numbers, booleans and null add no names.
        /// </summary>
        private static IReadOnlyList<string> JsonNames(JsonElement element)
        {
            var names = new List<string>();
            switch (element.ValueKind)
            {
                case JsonValueKind.Array:
                    foreach (var item in element.EnumerateArray())
                    {
                        names.AddRange(JsonNames(item));
                    }

                    break;

                case JsonValueKind.Object:
                    if (element.TryGetProperty("value", out var value))
                    {
                        names.AddRange(JsonNames(value));
                    }
                    else if (element.TryGetProperty("selected", out var selected))
                    {
                        names.AddRange(JsonNames(selected));
                    }
                    else if (element.TryGetProperty("items", out var items))
                    {
                        names.AddRange(JsonNames(items));
                    }
                    else if (element.TryGetProperty("name", out var itemName))
                    {
                        names.AddRange(JsonNames(itemName));
                    }

                    break;

                case JsonValueKind.String:
                    names.Add(element.GetString() ?? string.Empty);
                    break;
            }

            return CleanNames(names);
        }

        private static IReadOnlyList<string> CleanNames(IEnumerable<string> names)
        {
            return names
                .Select(name => name.Trim())
                .Where(name => !string.IsNullOrEmpty(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        /// <summary>
        /// A missing property gives an empty string. For a JSON string this returns its text, and
        /// for other kinds it returns the JSON text.
        /// </summary>
        private static string GetString(JsonElement row, string propertyName)
        {
            return TryGetPropertyIgnoreCase(row, propertyName, out var value)
                ? value.ToString() ?? string.Empty
                : string.Empty;
        }

        /// <summary>
        /// A missing property, or a number that is fractional or outside Int32, returns
        /// defaultValue. A non-number kind makes TryGetInt32 throw, and the diagnostic then records
        /// the property's actual spelling before the bare throw rethrows the exception with its
        /// stack intact.
        /// </summary>
        private static int GetIntCore(JsonElement row, string propertyName, int defaultValue, string path, string hint)
        {
            if (!TryGetPropertyIgnoreCaseWithName(row, propertyName, out var value, out var actualName))
            {
                return defaultValue;
            }

            try
            {
                return value.TryGetInt32(out var number) ? number : defaultValue;
            }
            catch (InvalidOperationException exception)
            {
                ScoringInputDiagnostic.Attach(
                    exception,
                    "wrongType",
                    path + "." + actualName,
                    "a JSON number read as Int32",
                    value.ValueKind.ToString(),
                    hint);
                throw;
            }
        }

        /// <summary>
        /// A missing property always throws. A number is returned directly only if it is a defined
        /// member; otherwise its text goes on to Enum.TryParse, which ignores case and accepts
        /// names, numeric text and comma-separated combinations.
        /// </summary>
        private static RiskLevel GetRiskLevelCore(JsonElement row, string propertyName, string path, string hint)
        {
            if (!TryGetPropertyIgnoreCaseWithName(row, propertyName, out var value, out var actualName))
            {
                throw ScoringInputDiagnostic.Attach<InvalidOperationException>(
                    new InvalidOperationException("Risk matrix row is missing '" + propertyName + "'."),
                    "missing",
                    path + "." + propertyName,
                    "a native RiskLevel value",
                    "missing",
                    hint);
            }

            if (value.ValueKind == JsonValueKind.Number &&
                value.TryGetInt32(out var numeric) &&
                Enum.IsDefined(typeof(RiskLevel), numeric))
            {
                return (RiskLevel)numeric;
            }

            var text = value.ToString();
            if (Enum.TryParse<RiskLevel>(text, true, out var riskLevel))
            {
                return riskLevel;
            }

            throw ScoringInputDiagnostic.Attach<InvalidOperationException>(
                new InvalidOperationException(
                    "Unknown risk level '" + text + "'. Valid options: " + string.Join(", ", Enum.GetNames(typeof(RiskLevel))) + "."),
                "invalidValue",
                path + "." + actualName,
                "a RiskLevel name, integer or composite accepted by native Enum.TryParse",
                value.ValueKind == JsonValueKind.String ? JsonSerializer.Serialize(value.GetString()) : value.GetRawText(),
                hint);
        }

        private static bool TryGetPropertyIgnoreCase(JsonElement row, string propertyName, out JsonElement value)
        {
            return TryGetPropertyIgnoreCaseWithName(row, propertyName, out value, out _);
        }

        /// <summary>
        /// Linear scan in which the first case-insensitive match wins. On a miss, actualName falls
        /// back to the requested name, so callers can still build a path for their messages.
        /// </summary>
        private static bool TryGetPropertyIgnoreCaseWithName(JsonElement row, string propertyName, out JsonElement value, out string actualName)
        {
            foreach (var property in row.EnumerateObject())
            {
                if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    value = property.Value;
                    actualName = property.Name;
                    return true;
                }
            }

            value = default;
            actualName = propertyName;
            return false;
        }

        private static IReadOnlyList<string> ComboOptions(ComboBox combo)
        {
            // Items whose text is null or empty are left out.
            return combo.Items.Cast<object>().Select(Convert.ToString).Where(item => !string.IsNullOrEmpty(item)).ToArray();
        }

        /// <summary>
        /// FindStringExact ignores case, so a match selects the stored item. Otherwise the display
        /// text is set directly.
        /// </summary>
        private static void SelectComboValue(ComboBox combo, object value)
        {
            var display = ToStringValue(value);
            var index = combo.FindStringExact(display);
            if (index >= 0)
            {
                combo.SelectedIndex = index;
            }
            else
            {
                combo.Text = display;
            }
        }

        private static string ToStringValue(object value)
        {
            return Convert.ToString(value) ?? string.Empty;
        }

        /// <summary>
        /// Text that bool.TryParse rejects, such as "yes", reaches Convert.ToBoolean and throws
        /// FormatException, which gets a diagnostic and is rethrown. Other exception types pass
        /// through without one.
        /// </summary>
        private static bool ToBoolean(object value)
        {
            try
            {
                return value switch
                {
                    bool boolean => boolean,
                    string text when bool.TryParse(text, out var parsedBoolean) => parsedBoolean,
                    _ => Convert.ToBoolean(value)
                };
            }
            catch (FormatException exception)
            {
                ScoringInputDiagnostic.Attach(
                    exception,
                    "wrongType",
                    "value",
                    "Boolean, Boolean text, or a value supported by Convert.ToBoolean",
                    ScoringInputDiagnostic.Describe(value),
                    "Use true/false or Boolean text; numeric and null conversions remain native.");
                throw;
            }
        }

        /// <summary>
        /// Trace: " Very_High-x " gives " VeryHighx " after the removals, then "veryhighx" after
        /// trimming and lowercasing.
        /// </summary>
        private static string Normalize(string value)
        {
            return value.Replace("_", string.Empty).Replace("-", string.Empty).Trim().ToLowerInvariant();
        }
    }
}
