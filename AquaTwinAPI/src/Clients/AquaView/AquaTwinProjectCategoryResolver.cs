/*
 * Decides whether a project is treated as water or sewer by finding a readable .ATD
 * asset-registration file near the given path. ResolveAssetCategory asks ResolveAssetRegInfo for
 * the first candidate that AssetRegInfo.ReadData turns into a non-null result. The candidates come
 * lazily from EnumerateAssetRegInfoPaths in a fixed priority order. Anything other than a water
 * result, including a blank path or no readable file, falls back to sewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyneTra.Core.Info;

namespace AquaTwinAPI.Clients.AquaView;

public static class AquaTwinProjectCategoryResolver
{
    public static string ResolveAssetCategory(string? projectPath)
    {
        var assetRegInfo = ResolveAssetRegInfo(projectPath);
        return assetRegInfo?.IsWater() == true ? "water" : "sewer";
    }

    private static AssetRegInfo? ResolveAssetRegInfo(string? projectPath)
    {
        // The enumerator is lazy, so enumeration stops at the first readable candidate and the
        // directory listing is only reached when the earlier guesses all fail.
        foreach (var atdPath in EnumerateAssetRegInfoPaths(projectPath))
        {
            var assetRegInfo = AssetRegInfo.ReadData(atdPath);
            if (assetRegInfo is not null)
            {
                return assetRegInfo;
            }
        }

        return null;
    }

    private static IEnumerable<string> EnumerateAssetRegInfoPaths(string? projectPath)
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
                yield return Path.Combine(folder, name + ".ATD");
            }

            yield break;
        }

        if (!Directory.Exists(fullPath))
        {
            yield break;
        }

        // For C:\proj\Net1.gdb\ the trim gives directoryName Net1.gdb and parent C:\proj, so the
        // candidates are C:\proj\Net1.ATD, then C:\proj\Net1.gdb\Net1.ATD, then each top-level
        // .ATD in the folder; without the trim GetFileName would return an empty string.
        var directoryName = Path.GetFileName(fullPath.TrimEnd(
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar));
        var parent = Path.GetDirectoryName(fullPath.TrimEnd(
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar));
        if (!string.IsNullOrWhiteSpace(parent) && !string.IsNullOrWhiteSpace(directoryName))
        {
            yield return Path.Combine(parent, Path.GetFileNameWithoutExtension(directoryName) + ".ATD");
        }

        if (!string.IsNullOrWhiteSpace(directoryName))
        {
            yield return Path.Combine(fullPath, Path.GetFileNameWithoutExtension(directoryName) + ".ATD");
        }

        foreach (var atdPath in Directory.EnumerateFiles(fullPath, "*.ATD", SearchOption.TopDirectoryOnly))
        {
            yield return atdPath;
        }
    }
}
