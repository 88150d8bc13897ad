/*
 * Defines the request, progress and source-identity records used to load network geometry, and
 * builds a source identity for a file geodatabase folder. The builder hashes each top-level file's
 * name, size and write time, together with the feature class name. The identity's CacheKey joins
 * the provider, a normalized path, the source name and that hash. As a result, a resized or
 * rewritten file, or another feature class, gives a different key. The builder returns null
 * instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CyneTra.AssetModule.Service
{
    public sealed record NetworkGeometryRequest(
        string AssetId,
        int? AssetType,
        string Label,
        string GeometryKind,
        string LayerName,
        string IdField,
        string LengthField,
        string WhereClause,
        double MinLon,
        double MinLat,
        double MaxLon,
        double MaxLat,
        double Zoom,
        string ViewerContext = "floodviewer")
    {
        public IProgress<NetworkGeometryProgress> Progress { get; init; }
        public bool RequireComplete { get; init; }
        public bool IncludeSourceAttributes { get; init; }
    }

    public sealed record NetworkGeometryProgress(
        string AssetId,
        string Label,
        long CompletedFeatures,
        long TotalFeatures);

    public sealed record NetworkGeometrySourceIdentity(
        string Provider,
        string SourcePath,
        string SourceName,
        string Fingerprint,
        DateTime SourceModifiedUtc,
        long SourceBytes,
        int SourceFileCount)
    {
        /// <summary>
        /// The path segment is normalized to an absolute path with no trailing separator, forward
        /// slashes and lower case. For example, "C:\Data\Model.gdb\" and "c:\data\model.gdb" give
        /// the same key.
        /// </summary>
        public string CacheKey => string.Join(
            "|",
            Provider,
            Path.GetFullPath(SourcePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Replace('\\', '/').ToLowerInvariant(),
            SourceName.Trim().ToLowerInvariant(),
            Fingerprint);
    }

    internal static class NetworkGeometrySourceIdentityBuilder
    {
        public static NetworkGeometrySourceIdentity TryCreateFileGdb(
            string modelGdbPath,
            string featureClassName,
            string provider)
        {
            if (string.IsNullOrWhiteSpace(modelGdbPath) || string.IsNullOrWhiteSpace(featureClassName))
                return null;

            if (!Directory.Exists(modelGdbPath))
                return null;

            try
            {
                // Lock files are left out, so their presence does not change the hash. Sorting by
                // name keeps the signature the same whatever order the files are enumerated in.
                var files = Directory.EnumerateFiles(modelGdbPath, "*", SearchOption.TopDirectoryOnly)
                    .Where(file => !file.EndsWith(".lock", StringComparison.OrdinalIgnoreCase))
                    .Select(file => new FileInfo(file))
                    .OrderBy(file => file.Name, StringComparer.OrdinalIgnoreCase)
                    .ToArray();

                if (files.Length == 0)
                    return null;

                var signature = new StringBuilder();
                long totalBytes = 0;
                DateTime lastModified = files.Max(file => file.LastWriteTimeUtc);
                foreach (var file in files)
                {
                    totalBytes += file.Length;
                    // Each entry is written as lowercased name, length and write-time ticks,
                    // separated by '|'.
                    signature.Append(file.Name.ToLowerInvariant())
                        .Append('|')
                        .Append(file.Length)
                        .Append('|')
                        .Append(file.LastWriteTimeUtc.Ticks)
                        .Append('\n');
                }

                // The feature class name is appended, so two feature classes in the same folder
                // get different fingerprints.
                signature.Append("featureClass=")
                    .Append(featureClassName.Trim().ToLowerInvariant())
                    .Append('\n');

                using var sha = System.Security.Cryptography.SHA256.Create();
                string hash = Convert.ToHexString(
                    sha.ComputeHash(Encoding.UTF8.GetBytes(signature.ToString())));

                return new NetworkGeometrySourceIdentity(
                    provider,
                    Path.GetFullPath(modelGdbPath),
                    featureClassName,
                    hash,
                    lastModified,
                    totalBytes,
                    files.Length);
            }
            catch
            {
                // Any I/O or access failure gives null, the same result as blank input or a
                // missing or empty folder.
                return null;
            }
        }
    }
}
