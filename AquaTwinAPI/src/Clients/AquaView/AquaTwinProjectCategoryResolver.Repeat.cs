/*
 * Maps a project path to "water" or "sewer" by finding an .ATD file beside or inside the project
 * and reading it with AssetRegInfo.ReadData. Candidate paths are produced lazily, and the first
 * one that reads as non-null wins, so later candidates are never probed. A blank or missing path,
 * or no readable candidate, falls back to "sewer".
 */
namespace AquaTwinAPI.Clients.AquaView;

using CyneTra.Core.Info;

/// <summary>
/// Resolves a GInfrastructure project path to AquaTwin's water/sewer display category.
/// </summary>
public static class AquaTwinProjectCategoryResolver
{
    /// <summary>
    /// Resolves a project's asset category from its local <see cref="AssetRegInfo"/>.
    /// Returns <c>"water"</c> when the project categorizes as water, otherwise
    /// <c>"sewer"</c>.
    /// </summary>
    public static string ResolveAssetCategory(string projectPath)
    {
        var regInfo = ResolveAssetRegInfo(projectPath);
        // A null regInfo makes the comparison false, so an unresolved project is reported as
        // "sewer".
        return regInfo?.IsWater() == true ? "water" : "sewer";
    }

    private static AssetRegInfo? ResolveAssetRegInfo(string projectPath)
    {
        // Candidate order is the priority order, because the loop stops at the first successful
        // read.
        foreach (var path in EnumerateAssetRegInfoPaths(projectPath))
        {
            var regInfo = AssetRegInfo.ReadData(path);
            if (regInfo is not null)
            {
                return regInfo;
            }
        }

        return null;
    }

    private static IEnumerable<string> EnumerateAssetRegInfoPaths(string projectPath)
    {
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            yield break;
        }

        var fullPath = Path.GetFullPath(projectPath);

        if (File.Exists(fullPath))
        {
            var folder = Path.GetDirectoryName(fullPath);
            var name = Path.GetFileNameWithoutExtension(fullPath);
            if (!string.IsNullOrWhiteSpace(folder) && !string.IsNullOrWhiteSpace(name))
            {
                // For a file such as C:\p\Model.mdb, the only candidate is C:\p\Model.ATD.
                yield return Path.Combine(folder, name + ".ATD");
            }

            yield break;
        }

        if (!Directory.Exists(fullPath))
        {
            yield break;
        }

        // Trimming trailing separators keeps C:\p\Model\ from giving an empty name, so
        // directoryName is "Model" and parent is "C:\p".
        var directoryName = Path.GetFileName(fullPath.TrimEnd(
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar));
        var parent = Path.GetDirectoryName(fullPath.TrimEnd(
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar));
        if (!string.IsNullOrWhiteSpace(parent) && !string.IsNullOrWhiteSpace(directoryName))
        {
            // The sibling C:\p\Model.ATD is tried first, then C:\p\Model\Model.ATD.
            yield return Path.Combine(
                parent,
                Path.GetFileNameWithoutExtension(directoryName) + ".ATD");
        }

        if (!string.IsNullOrWhiteSpace(directoryName))
        {
            yield return Path.Combine(
                fullPath,
                Path.GetFileNameWithoutExtension(directoryName) + ".ATD");
        }

        // The last resort is every top-level .ATD in the folder, which may repeat the previous
        // candidate.
        foreach (var atdPath in Directory.EnumerateFiles(fullPath, "*.ATD", SearchOption.TopDirectoryOnly))
        {
            yield return atdPath;
        }
    }
}
