/*
 * Lists Twin Set alternative names for a read-only Catalog session by reading JSON file names from
 * a directory that an injected lookup picks per type. Listing is the only working operation; every
 * model, save, merge, file and log member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Twin-Set operations for read-only Catalog MCP sessions.
/// </summary>
internal sealed class CatalogOnlyTwinSetOperations : ITwinSetOperations
{
    /// <summary>
    /// Maps an alternative type number to its directory and is called on every listing, so a
    /// changed directory takes effect without rebuilding this object.
    /// </summary>
    private readonly Func<int, string> _getTypeDirectory;

    internal CatalogOnlyTwinSetOperations(Func<int, string> getTypeDirectory)
    {
        // Rejecting null here lets GetAlternativeList call the lookup without checking it.
        _getTypeDirectory = getTypeDirectory ?? throw new ArgumentNullException(nameof(getTypeDirectory));
    }

    public List<string>? GetAlternativeList(bool isWater, int type)
    {
        var directory = _getTypeDirectory(type);
        // A blank path or a missing directory gives null instead of an empty list, so callers can
        // tell "no directory" apart from "no alternatives".
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
        {
            return null;
        }

        var names = new List<string>();
        // Only the top directory is searched, and the file-system order is kept; "Main.json" lists
        // as "Main".
        foreach (var file in Directory.GetFiles(directory, "*.json"))
        {
            var name = Path.GetFileNameWithoutExtension(file);
            // A file named just ".json" has an empty name and is skipped.
            if (!string.IsNullOrEmpty(name))
            {
                names.Add(name);
            }
        }

        return names;
    }

    public TwinSetModelHandle? GetWaterModel() => throw MutationNotSupported();
    public TwinSetModelHandle? GetSewerModel() => throw MutationNotSupported();
    public string GetAlternativeFile(int type, string name) => throw MutationNotSupported();
    public bool SaveWater(TwinSetModelHandle model, WaterAlternativeType type, string file) => throw MutationNotSupported();
    public bool SaveWaterSelection(TwinSetModelHandle model, WaterAlternativeType type, List<string> selection, string file) => throw MutationNotSupported();
    public bool SaveSewer(TwinSetModelHandle model, SewerAlternativeType type, string file) => throw MutationNotSupported();
    public bool SaveSewerSelection(TwinSetModelHandle model, SewerAlternativeType type, List<string> selection, string file) => throw MutationNotSupported();
    public bool MergeWater(TwinSetModelHandle model, WaterAlternativeType type, string sourceFile, string targetFile) => throw MutationNotSupported();
    public bool MergeSewer(TwinSetModelHandle model, SewerAlternativeType type, string sourceFile, string targetFile) => throw MutationNotSupported();
    public bool FileExists(string file) => throw MutationNotSupported();
    public void DeleteFile(string file) => throw MutationNotSupported();
    public void CopyFile(string sourceFile, string targetFile, bool overwrite) => throw MutationNotSupported();
    public void LogWaterCreate(string name, bool fromSelection) => throw MutationNotSupported();
    public void LogWaterMerge(string sourceName, string targetName) => throw MutationNotSupported();
    public void LogWaterClone(string name) => throw MutationNotSupported();

    /// <summary>
    /// Builds a new exception on each call so that each throw gets its own stack trace.
    /// </summary>
    private static NotSupportedException MutationNotSupported()
        => new("Catalog-only Twin Set operations cannot mutate project state.");
}
