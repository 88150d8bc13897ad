/*
 * Normalizes text for output. Blank input becomes the fallback, other input is trimmed, and the
 * result is cut to a maximum length. PathSafe also replaces any result that resembles a path with
 * the fallback.
 */
namespace CyneTra.ArcGISProUI.Mcp;

internal static class ModelRunHostText
{
    internal static string Bound(string value, string fallback, int maximumLength)
    {
        string trimmed = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        // A blank value means the fallback is truncated too; for example, maximumLength 3 with "
        // abcdef " gives "abc".
        return trimmed.Length <= maximumLength ? trimmed : trimmed[..maximumLength];
    }

    internal static string PathSafe(string value, string fallback, int maximumLength)
    {
        string candidate = Bound(value, fallback, maximumLength);
        // The fallback returned here is neither bounded nor checked for path characters.
        return LooksLikePath(candidate) ? fallback : candidate;
    }

    private static bool LooksLikePath(string value)
    {
        return value.Contains('\\')
            || value.Contains('/')
            || value.Contains("file:", StringComparison.OrdinalIgnoreCase);
    }
}
