namespace CyneTra.ArcGISProUI.Notebooks;

using CyneTra.Application.Scripts;
using CyneTra.AssetModule.Notebooks;

/// <summary>
/// The Catalog changes a Save As needs: the copied project's owned notebooks are added, and every
/// reference into either project's notebook library (DataRoot\Automation\Notebooks) that is not one
/// of those copies is removed.
/// </summary>
internal sealed class NotebookCatalogCopyPlan
{
    private NotebookCatalogCopyPlan(IReadOnlyList<string> add, IReadOnlyList<string> remove)
    {
        Add = add;
        Remove = remove;
    }

    internal IReadOnlyList<string> Add { get; }
    internal IReadOnlyList<string> Remove { get; }

    /// <summary>
    /// Throws when the destination is not a full path, is the source data root, or lacks a copied
    /// main file.
    /// </summary>
    internal static void ValidateDestination(ScriptProjectContext source, string destinationDataRoot,
        IReadOnlyList<string> ownedMainRelativePaths)
    {
        if (!Path.IsPathFullyQualified(destinationDataRoot) ||
            NotebookNativeSelection.SamePath(source.DataRoot, destinationDataRoot))
            throw new InvalidOperationException("The Save As destination must be another project data folder.");
        foreach (string relative in ownedMainRelativePaths)
        {
            string path = Owned(destinationDataRoot, relative);
            if (!File.Exists(path))
                throw new InvalidOperationException("The copied notebook is missing: " + path);
        }
    }

    internal static NotebookCatalogCopyPlan Create(string sourceDataRoot, string destinationDataRoot,
        IEnumerable<string> catalogPaths, IReadOnlyList<string> ownedMainRelativePaths)
    {
        string[] catalog = catalogPaths.Where(path => !string.IsNullOrWhiteSpace(path)).ToArray();
        string[] wanted = ownedMainRelativePaths.Select(relative => Owned(destinationDataRoot, relative))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        return new NotebookCatalogCopyPlan(
            wanted.Where(path => !catalog.Any(item => NotebookNativeSelection.SamePath(item, path))).ToList(),
            catalog.Where(item => (InLibrary(sourceDataRoot, item) || InLibrary(destinationDataRoot, item))
                && !wanted.Any(path => NotebookNativeSelection.SamePath(item, path))).ToList());
    }

    /// <summary>
    /// Automation\Notebooks\n1\main.ipynb under C:\P.Water gives C:\P.Water\Automation\Notebooks\n1\main.ipynb.
    /// </summary>
    private static string Owned(string dataRoot, string relative)
    {
        string path = Path.GetFullPath(Path.Combine(dataRoot, relative));
        if (Path.IsPathRooted(relative) || !InLibrary(dataRoot, path))
            throw new InvalidOperationException("The notebook path is outside the project's notebook library: " + relative);
        return path;
    }

    private static bool InLibrary(string dataRoot, string path)
    {
        if (!Path.IsPathFullyQualified(path)) return false;
        string relative = Path.GetRelativePath(
            Path.Combine(Path.GetFullPath(dataRoot), "Automation", "Notebooks"), Path.GetFullPath(path));
        return relative != "." && !relative.StartsWith("..", StringComparison.Ordinal) && !Path.IsPathRooted(relative);
    }
}
