/*
 * Validates terrain-cache manifests, saves them to disk by writing a temporary file first, builds
 * diagnostic log lines, and normalizes source raster paths so they can be compared. Inspect
 * combines a deserialized manifest with a caller-supplied tile-presence flag to decide whether the
 * cache is usable and what its baseline status is. TerrainCacheManifestStore reads and writes the
 * manifest as JSON through Newtonsoft. TerrainSourcePath reduces raster paths to a canonical local
 * form before comparing them. The diagnostics class only builds strings in invariant culture, and
 * its filesystem probes catch exceptions and log placeholders instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AquaView.Contracts;
using Newtonsoft.Json;

namespace CyneTra.ModelModule;

/// <summary>
/// Immutable facts derived from one terrain-cache manifest snapshot.
/// Pure validation lets callers open the directory and inspect its actual
/// XYZ leaf set before treating a terrain cache as materialized.
/// </summary>
internal readonly record struct TerrainCacheManifestInspection(
    bool HasUsableCompletedTiles,
    TerrainBaselineStatus BaselineStatus,
    double? BaselineElevation)
{
    /// <summary>
    /// Needs a word boundary before WKID, so text like "SRCWKID=5" does not match; spaces around
    /// '=' and any letter case are accepted.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex SourceWkidPattern =
        new(
            @"\bWKID\s*=\s*(\d+)\b",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase |
            System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    public static TerrainCacheManifestInspection Inspect(
        TerrainCacheManifest? manifest,
        bool hasTiles)
    {
        // Every condition must hold. hasTiles comes from the caller's own look at the tile
        // directory. MinZoom > 0 rules out zoom 0, and an inverted or zero-area lon/lat box fails.
        // "Complete" passes because both string checks ignore case.
        bool usable = manifest != null &&
            hasTiles &&
            string.Equals(manifest.BuildStatus, "complete", StringComparison.OrdinalIgnoreCase) &&
            manifest.CompletedTiles > 0 &&
            manifest.MinZoom > 0 &&
            manifest.MaxZoom >= manifest.MinZoom &&
            string.Equals(
                manifest.TileFormat,
                "terrarium",
                StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrWhiteSpace(manifest.ElevationLayerName) &&
            !string.IsNullOrWhiteSpace(manifest.SourceRasterPath) &&
            !string.IsNullOrWhiteSpace(manifest.SourceSpatialReferenceSummary) &&
            manifest.MaxLon > manifest.MinLon &&
            manifest.MaxLat > manifest.MinLat;

        // An unusable manifest reports NotApplicable with no baseline, even if it stores a
        // baseline value.
        if (!usable)
        {
            return new TerrainCacheManifestInspection(
                false,
                TerrainBaselineStatus.NotApplicable,
                null);
        }

        // The null-forgiving operator is sound here because usable required manifest != null. A
        // NaN baseline leaves the cache usable but marks the baseline Unavailable.
        double? baseline = NormalizeBaseline(manifest!.BaselineElevation);
        return new TerrainCacheManifestInspection(
            true,
            baseline.HasValue
                ? TerrainBaselineStatus.Available
                : TerrainBaselineStatus.Unavailable,
            baseline);
    }

    /// <summary>
    /// Backend stores "no baseline" as null or NaN. NaN is not a distinct
    /// business state and must not make a manifest look usable or stale.
    /// </summary>
    public static double? NormalizeBaseline(double? baseline) =>
        baseline.HasValue && !double.IsNaN(baseline.Value) &&
            !double.IsInfinity(baseline.Value)
            ? baseline
            : null;

    /// <summary>
    /// Equal summaries satisfy the durable contract. Complete WKID identifiers
    /// may still match when presentation/history labels differ; a missing,
    /// duplicated, or conflicting WKID is never treated as a universal equal.
    /// </summary>
    public static bool SourceSpatialReferenceIdentityMatches(
        string? authoritativeSummary,
        string? currentSummary)
    {
        // Null and whitespace-only inputs both become empty strings before the plain
        // case-insensitive comparison.
        string authoritative = authoritativeSummary?.Trim() ?? string.Empty;
        string current = currentSummary?.Trim() ?? string.Empty;
        if (string.Equals(authoritative, current, StringComparison.OrdinalIgnoreCase))
            return true;

        // Fallback when the labels differ. "GCS_WGS_1984 WKID=4326" and "WGS 84 (wkid = 4326)"
        // each give exactly one WKID, 4326, so they match; if either side fails extraction, the
        // result is false.
        return TryExtractUnambiguousPositiveWkid(authoritative, out int left) &&
               TryExtractUnambiguousPositiveWkid(current, out int right) &&
               left == right;
    }

    private static bool TryExtractUnambiguousPositiveWkid(
        string summary,
        out int wkid)
    {
        // Two WKID occurrences are rejected even when both carry the same number, because the
        // count must be exactly 1.
        var matches = SourceWkidPattern.Matches(summary);
        // NumberStyles.None allows only digits. A value beyond int range makes TryParse fail, and
        // zero is rejected by the final check.
        if (matches.Count != 1 ||
            !int.TryParse(
                matches[0].Groups[1].Value,
                System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture,
                out wkid) ||
            wkid <= 0)
        {
            // Resets wkid so a failed path never hands back a value that TryParse or the regex
            // path produced.
            wkid = 0;
            return false;
        }
        return true;
    }
}

/// <summary>
/// Reads and writes the manifest as JSON. Read can return null, which is why the result type is
/// nullable and Inspect accepts a null manifest.
/// </summary>
internal static class TerrainCacheManifestStore
{
    public static TerrainCacheManifest? Read(string path)
    {
        // I/O exceptions such as a missing file are not caught here and reach the caller.
        string content = File.ReadAllText(path);
        return JsonConvert.DeserializeObject<TerrainCacheManifest>(content);
    }

    public static void WriteAtomically(string path, TerrainCacheManifest manifest)
    {
        WriteTextAtomically(
            path,
            JsonConvert.SerializeObject(
                manifest,
                Newtonsoft.Json.Formatting.Indented));
    }

    /// <summary>
    /// Replaces the marker only after its temporary file has been flushed.
    /// The previous marker remains intact if serialization or I/O fails.
    /// </summary>
    public static void WriteTextAtomically(string path, string content)
    {
        // A bare file name has no directory, so the temporary file is created relative to the
        // current directory.
        string? directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        string fileName = Path.GetFileName(path);
        // The temporary file sits in the same directory as the target, with a dot prefix and a
        // 32-hex-digit GUID, so concurrent writers never share a temporary name.
        string tempPath = Path.Combine(
            directory ?? string.Empty,
            $".{fileName}.{Guid.NewGuid():N}.tmp");

        try
        {
            // UTF8Encoding(false) writes the JSON without a byte-order mark.
            File.WriteAllText(tempPath, content, new System.Text.UTF8Encoding(false));

            // File.Replace requires the destination to exist, so a first write uses File.Move
            // instead.
            if (File.Exists(path))
                File.Replace(tempPath, path, destinationBackupFileName: null);
            else
                File.Move(tempPath, path);
        }
        finally
        {
            // After a successful replace or move the temporary file is gone; on failure this
            // removes the leftover so no orphaned .tmp files build up.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }
}

/// <summary>
/// Terrain 생성 경로별 상세 로그 포맷터
/// </summary>
public static class TerrainGenerationDiagnostics
{
    /// <summary>
    /// Shared tag at the start of every message, so these lines can be filtered out of a mixed log.
    /// </summary>
    private const string Prefix = "[AquaView Terrain]";

    public static string FormatRequestContext(
        string cachePath,
        string elevationLayerName,
        string sourceRasterPath,
        (double minLon, double maxLon, double minLat, double maxLat) bounds,
        string mapSpatialReference)
    {
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        // The argument order prints the box as (minLon,minLat)-(maxLon,maxLat); for example,
        // bounds (126.9, 127.1, 37.4, 37.6) prints as
        // (126.900000,37.400000)-(127.100000,37.600000).
        return string.Format(
            culture,
            "{0} generation requested: cache='{1}', layer='{2}', source='{3}'," +
            " bounds=({4:F6},{6:F6})-({5:F6},{7:F6}), mapSr={8}",
            Prefix,
            cachePath,
            elevationLayerName,
            string.IsNullOrWhiteSpace(sourceRasterPath) ? "<resolved-from-map>" : sourceRasterPath,
            bounds.minLon,
            bounds.maxLon,
            bounds.minLat,
            bounds.maxLat,
            mapSpatialReference);
    }

    public static string FormatExistingCache(string cacheStatus, string tilePath)
    {
        return $"{Prefix} existing cache: status={cacheStatus}, sampleTile='{(string.IsNullOrWhiteSpace(tilePath) ? "<none>" : tilePath)}'";
    }

    public static string FormatStateSnapshot(string state)
    {
        return $"{Prefix} request state: {state}";
    }

    public static string FormatFilesystemContext(string label, string path)
    {
        // When GetFullPath throws, the raw path is used, so the line is still produced.
        string fullPath = SafeFullPath(path);

        string? parentPath;
        // Parent lookup is guarded separately because an unusual path can still throw here.
        try
        {
            parentPath = string.IsNullOrWhiteSpace(fullPath)
                ? null
                : Directory.GetParent(fullPath)?.FullName;
        }
        catch
        {
            parentPath = null;
        }

        // Uses Directory.Exists, so a path that names a file reports exists=False.
        bool targetExists = !string.IsNullOrWhiteSpace(fullPath) && Directory.Exists(fullPath);
        bool parentExists = !string.IsNullOrWhiteSpace(parentPath) && Directory.Exists(parentPath);

        // freeBytes is read from the drive root of the resolved path and shows <unknown> when no
        // root can be found or the drive query fails.
        return string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "{0} filesystem {1}: path='{2}', full='{3}', length={4}, exists={5}, parent='{6}', parentExists={7}, root='{8}', freeBytes={9}, user='{10}', machine='{11}', baseDir='{12}', is64Bit={13}",
            Prefix, label, path, fullPath, path?.Length ?? 0, targetExists,
            parentPath ?? "<none>", parentExists, SafeRoot(fullPath), FormatNullableLong(TryGetAvailableFreeSpace(fullPath)),
            Environment.UserName, Environment.MachineName, AppContext.BaseDirectory,
            Environment.Is64BitProcess);
    }

    public static string FormatFileContext(string label, string path)
    {
        // A blank path returns early, so FileInfo is never built from an empty string.
        if (string.IsNullOrWhiteSpace(path))
        {
            return $"{Prefix} file {label}: path='<empty>', exists=False";
        }

        try
        {
            // If FileInfo rejects the path or a property read fails, the catch below logs the
            // exception instead of the file details.
            var info = new FileInfo(path);
            // A missing file reports length 0 and DateTime.MinValue, written in round-trip "O"
            // format.
            return string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "{0} file {1}: path='{2}', full='{3}', exists={4}, length={5}, pathLength={6}, lastWriteUtc='{7:O}', directory='{8}', directoryExists={9}",
                Prefix, label, path, info.FullName, info.Exists,
                info.Exists ? info.Length : 0, path.Length,
                info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue,
                info.DirectoryName ?? string.Empty,
                !string.IsNullOrWhiteSpace(info.DirectoryName) && Directory.Exists(info.DirectoryName));
        }
        catch (Exception ex)
        {
            return $"{Prefix} file {label}: path='{path}', error={ex.GetType().Name}: {ex.Message}";
        }
    }

    public static string FormatInvalidRequest(
        string cachePath,
        (double minLon, double maxLon, double minLat, double maxLat) bounds,
        bool hasWgs84Bounds,
        string reason)
    {
        // Issues are worked out again from the inputs themselves; the caller's reason is logged
        // separately, and "none" means both inputs looked valid.
        List<string> issues = new();
        if (string.IsNullOrWhiteSpace(cachePath)) issues.Add("empty terrain cache path");
        if (!HasValidBounds(bounds)) issues.Add("invalid terrain bounds");
        string issueText = issues.Count > 0 ? string.Join(", ", issues) : "none";

        // Uses the same (minLon,minLat)-(maxLon,maxLat) order as the request context line.
        return $"{Prefix} generation blocked: {issueText}; cache='{cachePath}', bounds=({bounds.minLon.ToString("F6", System.Globalization.CultureInfo.InvariantCulture)},{bounds.minLat.ToString("F6", System.Globalization.CultureInfo.InvariantCulture)})-({bounds.maxLon.ToString("F6", System.Globalization.CultureInfo.InvariantCulture)},{bounds.maxLat.ToString("F6", System.Globalization.CultureInfo.InvariantCulture)}), hasWgs84Bounds={hasWgs84Bounds}, reason='{reason}'";
    }

    public static string FormatBuilderStart(
        string elevationLayerName,
        string sourceRasterPath,
        double rasterWidth,
        double rasterHeight,
        string sourceSpatialReference,
        string rasterLayerSpatialReference,
        string mapSpatialReference,
        (double minLon, double maxLon, double minLat, double maxLat) bounds,
        double baselineElevation,
        int baselineSampleHits,
        int baselineSampleAttempts)
    {
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        // Raster size is rounded to whole pixels with F0; the baseline is printed in meters to two
        // decimals next to its sample hits and attempts, for example 12/16.
        return string.Format(
            culture,
            "{0} builder input: layer='{1}', source='{2}', raster={3:F0}x{4:F0}," +
            " sourceSr={5}, rasterLayerSr={6}, mapSr={7}, bounds=({8:F6},{10:F6})-({9:F6},{11:F6})," +
            " baseline={12:F2}m, baselineSamples={13}/{14}",
            Prefix,
            elevationLayerName,
            string.IsNullOrWhiteSpace(sourceRasterPath) ? "<resolved-from-map>" : sourceRasterPath,
            rasterWidth,
            rasterHeight,
            sourceSpatialReference,
            rasterLayerSpatialReference,
            mapSpatialReference,
            bounds.minLon,
            bounds.maxLon,
            bounds.minLat,
            bounds.maxLat,
            baselineElevation,
            baselineSampleHits,
            baselineSampleAttempts);
    }

    public static string FormatZoomSummary(int zoom, int writtenCount, int expectedCount, string skippedSummary)
    {
        // A blank skip summary is logged as "none" rather than as empty text.
        string safeSkipped = string.IsNullOrWhiteSpace(skippedSummary) ? "none" : skippedSummary;
        return $"{Prefix} z={zoom}: written={writtenCount}/{expectedCount}, skipped={safeSkipped}";
    }

    public static string FormatComplete(int totalTileCount)
    {
        return $"{Prefix} generation complete: totalTiles={totalTileCount}";
    }

    public static string FormatPngWriteFailure(string outputPath, bool directoryExists, int pathLength, long? availableFreeSpaceBytes)
    {
        string freeSpaceText = availableFreeSpaceBytes.HasValue
            ? availableFreeSpaceBytes.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : "<unknown>";
        return $"{Prefix} PNG write failed: path='{outputPath}', dirExists={directoryExists}, pathLength={pathLength}, freeBytes={freeSpaceText}";
    }

    public static string FormatFailure(Exception exception)
    {
        // Only the exception type name and message are logged; no stack trace or inner exception.
        return $"{Prefix} generation failed: {exception.GetType().Name}: {exception.Message}";
    }

    /// <summary>
    /// Strict inequalities reject zero-width boxes, such as minLon = maxLon = 126.9, and any NaN
    /// coordinate, since comparisons with NaN are false.
    /// </summary>
    public static bool HasValidBounds((double minLon, double maxLon, double minLat, double maxLat) bounds)
    {
        return bounds.maxLon > bounds.minLon
            && bounds.maxLat > bounds.minLat;
    }

    private static string FormatNullableLong(long? value)
    {
        return value.HasValue
            ? value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : "<unknown>";
    }

    private static string SafeFullPath(string path)
    {
        try
        {
            return string.IsNullOrWhiteSpace(path)
                ? string.Empty
                : Path.GetFullPath(path);
        }
        catch
        {
            return path ?? string.Empty;
        }
    }

    private static string SafeRoot(string path)
    {
        try
        {
            // Path.GetPathRoot gives a drive such as "C:\" or a UNC share root; a relative path
            // can give an empty root.
            return string.IsNullOrWhiteSpace(path)
                ? string.Empty
                : Path.GetPathRoot(path) ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static long? TryGetAvailableFreeSpace(string path)
    {
        try
        {
            string root = SafeRoot(path);
            if (string.IsNullOrWhiteSpace(root))
                return null;

            // DriveInfo may throw for roots it cannot query, such as some network shares; that
            // case returns null.
            return new DriveInfo(root).AvailableFreeSpace;
        }
        catch
        {
            return null;
        }
    }
}
/// <summary>
/// Compares logical source raster paths before transport-specific suffixes
/// such as geodatabase dataset segments or GPK layer cursor suffixes matter.
/// This keeps the build decision and its auxiliary contour context aligned.
/// </summary>
internal static class TerrainSourcePath
{
    public static bool IdentityMatches(
        string? firstSourcePath,
        string? secondSourcePath)
    {
        // Both sides go through the same canonicalization, so quoting, URI form, relative segments
        // and trailing separators do not affect the result.
        string? first = ResolveLocalPath(firstSourcePath);
        string? second = ResolveLocalPath(secondSourcePath);
        // If either side cannot be resolved, identity never matches, even when both raw strings
        // are equal.
        return first != null &&
               second != null &&
               string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
    }

    public static bool BuildSettingMatches(
        string? previousSourcePath,
        string? currentSourcePath)
    {
        // Falls back to trimmed, case-insensitive text equality, so two null paths, or two
        // identical non-file URIs, still count as the same build setting.
        return IdentityMatches(previousSourcePath, currentSourcePath) ||
               string.Equals(
                   previousSourcePath?.Trim(),
                   currentSourcePath?.Trim(),
                   StringComparison.OrdinalIgnoreCase);
    }

    public static bool TryResolveComparableFile(
        string sourceRasterPath,
        out string sourceRasterLocalPath)
    {
        // The out value is set even when the method returns false. Any path containing ".gdb" is
        // rejected, and the file must also exist on disk.
        sourceRasterLocalPath = ResolveLocalPath(sourceRasterPath) ?? string.Empty;
        return sourceRasterLocalPath.Length > 0 &&
               sourceRasterLocalPath.IndexOf(".gdb", StringComparison.OrdinalIgnoreCase) < 0 &&
               File.Exists(sourceRasterLocalPath);
    }

    public static string? ResolveLocalPath(string? sourceRasterPath)
    {
        if (string.IsNullOrWhiteSpace(sourceRasterPath))
            return null;

        // Strips one matching pair of quotes; "'C:\dem.tif'" becomes C:\dem.tif.
        string path = sourceRasterPath.Trim();
        if (path.Length >= 2 &&
            ((path[0] == '"' && path[^1] == '"') ||
             (path[0] == '\'' && path[^1] == '\'')))
        {
            path = path[1..^1].Trim();
        }

        // Placeholders beginning with '<', such as "<resolved-from-map>", are not paths.
        if (string.IsNullOrWhiteSpace(path) || path.StartsWith("<", StringComparison.Ordinal))
            return null;

        if (System.Uri.TryCreate(path, System.UriKind.Absolute, out var uri))
        {
            if (!uri.IsFile)
                return null;
            path = uri.LocalPath;
        }
        else if (path.IndexOf("://", StringComparison.Ordinal) >= 0)
        {
            return null;
        }

        try
        {
            // Relative paths are resolved against the current directory, and "." and ".." segments
            // are collapsed.
            path = Path.GetFullPath(path);
        }
        catch (Exception ex) when (
            ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return null;
        }

        path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        var root = Path.GetPathRoot(path) ?? string.Empty;
        // Trims trailing separators but keeps the root: "C:\data\" becomes "C:\data", while "C:\"
        // stays as it is.
        while (path.Length > root.Length &&
               path.EndsWith(Path.DirectorySeparatorChar))
        {
            path = path[..^1];
        }
        return path;
    }
}
