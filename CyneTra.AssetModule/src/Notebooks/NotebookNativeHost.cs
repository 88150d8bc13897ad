/*
 * Holds the process-wide native notebook host and checks that a catalog selection names exactly
 * the requested notebook file before an Open command is sent.
 */
using System.IO;

namespace CyneTra.AssetModule.Notebooks;

internal static class NotebookNativeHost
{
    /// <summary>
    /// Settable static slot with no locking; it is null until a host is assigned.
    /// </summary>
    internal static INotebookNativeHost? Current { get; set; }
}

internal static class NotebookNativeSelection
{
    /// <summary>Paths are OS identities, distinguished by drive rather than project text.</summary>
    internal static bool SamePath(string? left, string? right)
    {
        // Relative, blank or null paths never match, so a path that is not fully qualified cannot
        // equal one.
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right) ||
            !Path.IsPathFullyQualified(left) || !Path.IsPathFullyQualified(right))
            return false;
        // GetFullPath normalises segments such as "." and ".." before an ordinal, case-insensitive
        // compare. Malformed paths count as no match instead of throwing.
        try { return StringComparer.OrdinalIgnoreCase.Equals(Path.GetFullPath(left), Path.GetFullPath(right)); }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException) { return false; }
    }

    internal static void RequireExactSelection(IEnumerable<string> selectedPaths, string mainPath)
    {
        var paths = selectedPaths.ToArray();
        // Zero selected paths, several, or one different path all throw.
        if (paths.Length != 1 || !SamePath(paths[0], mainPath))
            throw new InvalidOperationException("Catalog did not select only the requested notebook. No Open command was sent.");
    }
}
