/*
 * Locates and opens the project's File Geodatabase through OGR, and works out which geodatabase
 * and feature class back a named layer. ResolveLayerSource tries three sources in order: the data
 * store behind a matching layer in the ArcGIS Pro map, then any *.gdb folder beside the fallback
 * path or in the project folder, then the fallback path itself. Probe checks a path before callers
 * open it, and ResolveLayer then finds a layer in an opened source by exact, prefixed or suffix
 * name. ArcGIS lookups run on the QueuedTask worker thread and return null on error, while Probe
 * reports failures as not-ready reasons.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using OSGeo.OGR;
using CyneTra.AssetModule.Infrastructure;

namespace CyneTra.AssetModule.Service;

internal static class FileGdbDataSourceHelper
{
    /// <summary>
    /// Reason texts for the three failure states of Probe: a blank path, a missing folder, and a
    /// folder OGR cannot open.
    /// </summary>
    private const string DataSourceNotReadyReason =
        "Required standalone primary data source is not ready for the selected project.";
    private const string DataSourceMissingReason =
        "Required standalone primary data source is missing for the selected project.";
    private const string DataSourceUnreadableReason =
        "Required standalone primary data source could not be opened for the selected project.";

    /// <summary>
    /// Builds &lt;project folder&gt;/Model.gdb. It returns an empty string when there is no project
    /// service instance or the folder is blank, and callers read that as an uninitialized project.
    /// </summary>
    public static string ResolveCurrentProjectModelGdbPath()
    {
        var projectFolder = CyneTra.Application.ProjectService.GetInstance()?.GetProjectFolder(false);
        return string.IsNullOrWhiteSpace(projectFolder)
            ? string.Empty
            : Path.Combine(projectFolder, "Model.gdb");
    }

    /// <summary>
    /// Wraps Probe for the current project and gives a separate reason when no project folder is
    /// set, so that case is not reported as a missing source.
    /// </summary>
    public static AssetFeatureSourceReadiness ProbeCurrentProjectModelGdb()
    {
        var modelGdbPath = ResolveCurrentProjectModelGdbPath();
        return string.IsNullOrWhiteSpace(modelGdbPath)
            ? AssetFeatureSourceReadiness.NotReady("AquaTwin project folder is not initialized.")
            : Probe(modelGdbPath);
    }

    /// <summary>
    /// Checks in order: blank path, missing directory, then a real OGR open. A ready result
    /// therefore means the folder existed and OGR could open it at that moment. The data source is
    /// disposed before returning, so callers open their own. An exception becomes the unreadable
    /// reason followed by the sanitized provider message.
    /// </summary>
    public static AssetFeatureSourceReadiness Probe(string modelGdbPath)
    {
        if (string.IsNullOrWhiteSpace(modelGdbPath))
        {
            return AssetFeatureSourceReadiness.NotReady(DataSourceNotReadyReason);
        }

        if (!Directory.Exists(modelGdbPath))
        {
            return AssetFeatureSourceReadiness.NotReady(DataSourceMissingReason);
        }

        try
        {
            using var dataSource = Open(modelGdbPath);
            return dataSource is null
                ? AssetFeatureSourceReadiness.NotReady(DataSourceUnreadableReason)
                : AssetFeatureSourceReadiness.Ready(modelGdbPath);
        }
        catch (Exception ex)
        {
            return AssetFeatureSourceReadiness.NotReady(
                $"{DataSourceUnreadableReason} {SanitizeProviderException(ex)}");
        }
    }

    /// <summary>
    /// Calls GdalRuntime.EnsureConfigured before each open and opens read-only (update flag 0).
    /// Probe treats a null return as unreadable, and the caller owns and disposes the result.
    /// </summary>
    public static DataSource? Open(string modelGdbPath)
    {
        GdalRuntime.EnsureConfigured();
        return Ogr.Open(modelGdbPath, 0);
    }

    /// <summary>
    /// The first non-null source wins: the map layer's data store, then a nearby geodatabase that
    /// contains the layer, and finally the fallback path with the requested name used as both
    /// feature class and display name. The result is never null, but its path may be empty or
    /// unusable, so callers still probe it.
    /// </summary>
    public static FileGdbLayerReference ResolveLayerSource(string layerName, string fallbackModelGdbPath)
    {
        return TryResolveArcGisLayerSource(layerName)
               ?? TryResolveNearbyFileGdbLayerSource(layerName, fallbackModelGdbPath)
               ?? new FileGdbLayerReference(fallbackModelGdbPath, layerName, layerName);
    }

    /// <summary>
    /// Resolves from a known map layer and keeps its Name as the display name. Work on the layer
    /// must run on the QueuedTask worker: when already on it the call is direct, otherwise the
    /// caller blocks until QueuedTask.Run finishes. Any exception yields null.
    /// </summary>
    public static FileGdbLayerReference? TryResolveLayerSource(FeatureLayer? featureLayer)
    {
        if (featureLayer is null)
        {
            return null;
        }

        try
        {
            return QueuedTask.OnWorker
                ? TryResolveArcGisLayerSourceOnWorker(featureLayer, featureLayer.Name)
                : QueuedTask.Run(() => TryResolveArcGisLayerSourceOnWorker(featureLayer, featureLayer.Name)).GetAwaiter().GetResult();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Builds case-insensitively distinct name variants. For "Pipes" the leaf is also "Pipes", so
    /// six entries shrink to "Pipes", "Network/Pipes" and "Network\Pipes". Direct GetLayerByName
    /// lookups come first. Returns null for a null source or a blank name.
    /// </summary>
    public static OSGeo.OGR.Layer? ResolveLayer(DataSource dataSource, string layerName)
    {
        if (dataSource is null || string.IsNullOrWhiteSpace(layerName))
        {
            return null;
        }

        var leafName = GetLayerLeafName(layerName);
        var candidates = new[] { layerName, leafName, $"Network/{layerName}", $"Network\\{layerName}", $"Network/{leafName}", $"Network\\{leafName}" }
            .Where(candidate => !string.IsNullOrWhiteSpace(candidate))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        foreach (var candidate in candidates)
        {
            var layer = dataSource.GetLayerByName(candidate);
            if (layer is not null)
            {
                return layer;
            }
        }

        // Runs only when every direct lookup missed: each layer's actual name is compared with
        // IsLayerNameMatch, and the first match in index order wins.
        for (var i = 0; i < dataSource.GetLayerCount(); i++)
        {
            var info = dataSource.GetLayerByIndex(i);
            var actualName = info?.GetName();
            if (actualName is not null && candidates.Any(candidate => IsLayerNameMatch(actualName, candidate, layerName)))
            {
                return info;
            }
        }

        return null;
    }

    /// <summary>
    /// Replaces any message that mentions Model.gdb, GDAL or FileGDB, ignoring case, with a generic
    /// provider-failure text. Other messages pass through unchanged, and a null message becomes
    /// empty.
    /// </summary>
    public static string SanitizeProviderException(Exception exception)
    {
        var message = exception.Message ?? string.Empty;
        return message.Contains("Model.gdb", StringComparison.OrdinalIgnoreCase)
               || message.Contains("GDAL", StringComparison.OrdinalIgnoreCase)
               || message.Contains("FileGDB", StringComparison.OrdinalIgnoreCase)
            ? "provider read failed."
            : message;
    }

    /// <summary>
    /// Name-based form of the ArcGIS lookup. It finds the layer and reads its data store on the
    /// QueuedTask worker, blocking when called from another thread. It returns null for a blank
    /// name or any exception.
    /// </summary>
    private static FileGdbLayerReference? TryResolveArcGisLayerSource(string layerName)
    {
        if (string.IsNullOrWhiteSpace(layerName))
        {
            return null;
        }

        try
        {
            return QueuedTask.OnWorker
                ? TryResolveArcGisLayerSourceOnWorker(layerName)
                : QueuedTask.Run(() => TryResolveArcGisLayerSourceOnWorker(layerName)).GetAwaiter().GetResult();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Must run on the worker. Returns null when no feature layer has that name; otherwise it
    /// delegates and keeps the requested name as the display name.
    /// </summary>
    private static FileGdbLayerReference? TryResolveArcGisLayerSourceOnWorker(string layerName)
    {
        var featureLayer = FindFeatureLayer(layerName);
        if (featureLayer is null)
        {
            return null;
        }

        return TryResolveArcGisLayerSourceOnWorker(featureLayer, layerName);
    }

    /// <summary>
    /// Must run on the QueuedTask worker. Reads the layer's feature class and data store, both
    /// disposed on exit, and parses the geodatabase folder from the store's connection string.
    /// Returns null unless both that folder and the feature class name are non-blank, which sends
    /// ResolveLayerSource on to its next source.
    /// </summary>
    private static FileGdbLayerReference? TryResolveArcGisLayerSourceOnWorker(FeatureLayer featureLayer, string layerName)
    {
        using var featureClass = featureLayer.GetFeatureClass();
        if (featureClass is null)
        {
            return null;
        }

        using var datastore = featureClass.GetDatastore();
        if (datastore is null)
        {
            return null;
        }

        var modelGdbPath = TryParseFileGdbPath(datastore.GetConnectionString());
        var featureClassName = featureClass.GetName();
        return string.IsNullOrWhiteSpace(modelGdbPath) || string.IsNullOrWhiteSpace(featureClassName)
            ? null
            : new FileGdbLayerReference(modelGdbPath, featureClassName, layerName);
    }

    /// <summary>
    /// Tries LayerWrapper.GetFeatureLayer first, then the active map. With no active map view the
    /// result is null.
    /// </summary>
    private static FeatureLayer? FindFeatureLayer(string layerName)
    {
        var directMatch = LayerWrapper.GetFeatureLayer(layerName);
        if (directMatch is not null)
        {
            return directMatch;
        }

        var activeMapMatch = FindFeatureLayer(MapView.Active?.Map, layerName);
        return activeMapMatch ?? null;
    }

    /// <summary>
    /// Prefers the first feature layer from a recursive FindLayers search. Only when none is found
    /// does it compare names case-insensitively over the flattened layer list. Non-feature layers
    /// with the name are skipped in both passes.
    /// </summary>
    private static FeatureLayer? FindFeatureLayer(Map? map, string layerName)
    {
        if (map is null || string.IsNullOrWhiteSpace(layerName))
        {
            return null;
        }

        return map.FindLayers(layerName, recursive: true)
                   .OfType<FeatureLayer>()
                   .FirstOrDefault()
               ?? map.GetLayersAsFlattenedList()
                   .OfType<FeatureLayer>()
                   .FirstOrDefault(layer => string.Equals(layer.Name, layerName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns the first nearby geodatabase that passes Probe and contains the layer, and uses
    /// OGR's actual layer name as the feature class name. Each candidate is opened once by Probe
    /// and again for the lookup. An exception inside one candidate is swallowed, so the search
    /// moves on to the next.
    /// </summary>
    private static FileGdbLayerReference? TryResolveNearbyFileGdbLayerSource(string layerName, string fallbackModelGdbPath)
    {
        foreach (var candidateGdbPath in EnumerateNearbyFileGdbPaths(fallbackModelGdbPath))
        {
            try
            {
                var readiness = Probe(candidateGdbPath);
                if (!readiness.IsReady)
                {
                    continue;
                }

                using var dataSource = Open(candidateGdbPath);
                var layer = ResolveLayer(dataSource, layerName);
                var featureClassName = layer?.GetName();
                if (!string.IsNullOrWhiteSpace(featureClassName))
                {
                    return new FileGdbLayerReference(candidateGdbPath, featureClassName, layerName);
                }
            }
            catch
            {
            }
        }

        return null;
    }

    /// <summary>
    /// Search roots are the folder holding the fallback geodatabase, that folder's parent, and the
    /// project folder, in that order and only if they exist. For /data/proj/Model.gdb with project
    /// folder /data/proj, the roots are /data/proj and /data. Each root is listed one level deep
    /// for *.gdb folders. As an iterator, nothing runs until the caller enumerates.
    /// </summary>
    private static IEnumerable<string> EnumerateNearbyFileGdbPaths(string fallbackModelGdbPath)
    {
        var roots = new List<string>();

        if (!string.IsNullOrWhiteSpace(fallbackModelGdbPath))
        {
            var gdbParent = Directory.GetParent(fallbackModelGdbPath)?.FullName;
            AddDistinctDirectory(roots, gdbParent);
            AddDistinctDirectory(roots, Directory.GetParent(gdbParent ?? string.Empty)?.FullName);
        }

        AddDistinctDirectory(roots, CyneTra.Application.ProjectService.GetInstance()?.GetProjectFolder(false));

        foreach (var root in roots)
        {
            foreach (var gdbPath in Directory.EnumerateDirectories(root, "*.gdb", SearchOption.TopDirectoryOnly))
            {
                yield return gdbPath;
            }
        }
    }

    /// <summary>
    /// Skips blank or nonexistent paths and paths already present ignoring case, so the first
    /// occurrence keeps its position.
    /// </summary>
    private static void AddDistinctDirectory(List<string> directories, string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
        {
            return;
        }

        if (!directories.Contains(path, StringComparer.OrdinalIgnoreCase))
        {
            directories.Add(path);
        }
    }

    /// <summary>
    /// Returns an existing .gdb folder named in a data store connection string, or empty. The first
    /// pass reads semicolon-separated key=value pairs and accepts DATABASE,
    /// DB_CONNECTION_PROPERTIES or URI, in any case, when the trimmed value ends in .gdb and
    /// exists.
    /// </summary>
    private static string TryParseFileGdbPath(string? connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return string.Empty;
        }

        var tokens = connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries);
        foreach (var token in tokens)
        {
            // Splits at the first '=' only, so values that contain '=' stay whole. Tokens without
            // '=' are skipped.
            var parts = token.Split('=', 2, StringSplitOptions.None);
            if (parts.Length != 2)
            {
                continue;
            }

            var key = parts[0].Trim();
            var value = parts[1].Trim();
            if ((key.Equals("DATABASE", StringComparison.OrdinalIgnoreCase)
                 || key.Equals("DB_CONNECTION_PROPERTIES", StringComparison.OrdinalIgnoreCase)
                 || key.Equals("URI", StringComparison.OrdinalIgnoreCase))
                && value.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase)
                && Directory.Exists(value))
            {
                return value;
            }
        }

        // Fallback when no key matched: take the text after the last ';' or '=' before the first
        // ".gdb", through the end of ".gdb". For "PATH=/x/Model.gdb/sub" the '=' is at index 4,
        // which gives "/x/Model.gdb". With neither separator, LastIndexOfAny returns -1 and the
        // text starts at index 0.
        var gdbIndex = connectionString.IndexOf(".gdb", StringComparison.OrdinalIgnoreCase);
        if (gdbIndex < 0)
        {
            return string.Empty;
        }

        var gdbEnd = gdbIndex + ".gdb".Length;
        var gdbStart = connectionString.LastIndexOfAny(new[] { ';', '=' }, Math.Max(0, gdbIndex));
        var candidate = connectionString.Substring(gdbStart + 1, gdbEnd - gdbStart - 1).Trim();
        return Directory.Exists(candidate) ? candidate : string.Empty;
    }

    /// <summary>
    /// Every comparison ignores case. A name matches if it equals the candidate, the requested name
    /// or its leaf, or ends with '/' or '\' followed by the requested name or leaf. For a request
    /// of "Pipes", "Network/Pipes" and "Other\Pipes" both match.
    /// </summary>
    private static bool IsLayerNameMatch(string actual, string candidate, string layerName)
    {
        var leafName = GetLayerLeafName(layerName);
        return string.Equals(actual, candidate, StringComparison.OrdinalIgnoreCase)
               || string.Equals(actual, layerName, StringComparison.OrdinalIgnoreCase)
               || string.Equals(actual, leafName, StringComparison.OrdinalIgnoreCase)
               || actual.EndsWith($"/{layerName}", StringComparison.OrdinalIgnoreCase)
               || actual.EndsWith($"\\{layerName}", StringComparison.OrdinalIgnoreCase)
               || actual.EndsWith($"/{leafName}", StringComparison.OrdinalIgnoreCase)
               || actual.EndsWith($"\\{leafName}", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the text after the last '/' or '\'. With no separator, or one at the very end, the
    /// original name comes back unchanged: "Network\Pipes" gives "Pipes", while "Pipes/" stays
    /// "Pipes/".
    /// </summary>
    private static string GetLayerLeafName(string layerName)
    {
        var normalized = layerName.Replace('\\', '/');
        var separatorIndex = normalized.LastIndexOf('/');
        return separatorIndex < 0 || separatorIndex + 1 >= normalized.Length
            ? layerName
            : normalized[(separatorIndex + 1)..];
    }
}

/// <summary>
/// Where a layer's data lives: the geodatabase folder, the feature class name to look up through
/// OGR, and the name the caller asked for.
/// </summary>
internal sealed record FileGdbLayerReference(string ModelGdbPath, string FeatureClassName, string DisplayLayerName);
