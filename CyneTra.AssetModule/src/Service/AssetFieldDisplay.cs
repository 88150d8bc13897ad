/*
 * Chooses the caption for an asset field. A non-blank registry caption wins over a non-blank
 * default caption. If neither exists, the raw field name is turned into readable words.
 */
using CyneTra.Core;

namespace CyneTra.AssetModule.Service;

internal static class AssetFieldDisplay
{
    public static string ResolveCaption(
        string fieldName,
        FieldDisplayInfo registryField,
        FieldDisplayInfo defaultField)
    {
        if (!string.IsNullOrWhiteSpace(registryField?.Caption))
        {
            return registryField.Caption;
        }

        if (!string.IsNullOrWhiteSpace(defaultField?.Caption))
        {
            return defaultField.Caption;
        }

        return HumanizeFieldName(fieldName);
    }

    /// <summary>
    /// Null, empty or whitespace names are returned unchanged, not trimmed.
    /// </summary>
    public static string HumanizeFieldName(string fieldName)
    {
        if (string.IsNullOrWhiteSpace(fieldName))
        {
            return fieldName;
        }

        var spaced = fieldName.Replace("_", " ");
        var chars = new List<char>(spaced.Length + 8);
        
        for (var index = 0; index < spaced.Length; index++)
        {
            var current = spaced[index];
            // A space goes before an uppercase letter that follows a lowercase one, or that ends a
            // run of capitals before a lowercase letter. For example, "MaxFlowRate" becomes "Max
            // Flow Rate", "GPSId" becomes "GPS Id", and "pipe_ID" becomes "pipe ID".
            if (index > 0
                && current != ' '
                && char.IsUpper(current)
                && spaced[index - 1] != ' '
                && (char.IsLower(spaced[index - 1]) || (index + 1 < spaced.Length && char.IsLower(spaced[index + 1]))))
            {
                chars.Add(' ');
            }

            chars.Add(current);
        }

        // Trim drops the spaces left by leading or trailing underscores, as in "_Name".
        return new string(chars.ToArray()).Trim();
    }
}
