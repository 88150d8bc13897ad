/*
 * Keeps rebuildable Map Display data as gzip files in one folder per project, domain, host kind
 * and scenario, so a rebuild can be skipped when a stored entry still matches. Each slot is stored
 * in a file named by the SHA-256 of the slot, wrapped in an envelope holding the format version,
 * slot and revision. A read only counts when all three match and the caller's validator accepts
 * the payload. GetOrCreate writes through a temporary file that is then moved into place, and
 * every public path locks one gate object per folder. The snapshot, startup-metadata and
 * packed-geometry helpers build on these primitives.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

// .aquaview/dashboard/map-display/cache는 재생성 가능한 load-artifact 파생물이다.
// vN envelope와 artifact token 불일치는 즉시 stale로 판정하며 마이그레이션하지 않는다.
internal sealed class AquaViewMapDisplayDiskCache
{
    /// <summary>
    /// Written into every envelope and compared exactly on read, so changing it turns every
    /// existing file into a miss instead of a migration.
    /// </summary>
    internal const int FormatVersion = 4;
    /// <summary>
    /// Shared by all instances so two caches resolving to the same folder path, ignoring case, lock
    /// the same object within this process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> Gates = new(StringComparer.OrdinalIgnoreCase);
    private static readonly JsonSerializerOptions JsonOptions = new() { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };
    private readonly object _gate;
    internal string Folder { get; }

    internal AquaViewMapDisplayDiskCache(string projectFolder, string domain, AquaViewHostKind hostKind, string scenario)
    {
        // Normalises the project path by making it absolute, dropping a trailing separator and
        // upper-casing it, so spellings that differ only in those ways give the same key.
        var identity = System.IO.Path.GetFullPath(projectFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar).ToUpperInvariant();
        // The four parts are hashed as a JSON array, so their boundaries stay distinct; "a" + "bc"
        // and "ab" + "c" produce different keys.
        string key = Hash(JsonSerializer.Serialize(new[] { identity, domain, hostKind.ToString(), scenario }));
        Folder = System.IO.Path.Combine(projectFolder, ".aquaview", "dashboard", "map-display", "cache", key);
        _gate = Gates.GetOrAdd(System.IO.Path.GetFullPath(Folder), _ => new object());
    }

    /// <summary>
    /// Returns the cached payload on a valid hit; otherwise builds, tries to persist, and returns
    /// the built value even when the write fails.
    /// </summary>
    internal T GetOrCreate<T>(string slot, string revision, Func<T> build, Action<T>? onHit = null, Func<T, bool>? validate = null) where T : class
    {
        lock (_gate)
        {
            string destination = System.IO.Path.Combine(Folder, Hash(slot) + ".json.gz");
            // TryRead takes the same lock again, which works because Monitor locks are reentrant
            // for the owning thread.
            var cached = TryRead<T>(slot, revision, onHit, validate);
            if (cached is not null) return cached;
            var built = build();
            // A unique temporary name keeps a half-written file from ever sitting at the
            // destination, since only the finished file is moved over it.
            string temporary = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                Directory.CreateDirectory(Folder);
                using (var input = File.Create(temporary))
                using (var compressed = new GZipStream(input, CompressionLevel.Fastest))
                    JsonSerializer.Serialize(compressed, new Envelope<T>(FormatVersion, slot, revision, built), JsonOptions);
                File.Move(temporary, destination, overwrite: true);
            }
            catch (Exception ex) when (IsCacheFailure(ex)) { System.Diagnostics.Debug.WriteLine("[Map Display cache] Write skipped: " + slot + ": " + ex.Message); }
            finally { try { if (File.Exists(temporary)) File.Delete(temporary); } catch (Exception ex) when (IsCacheFailure(ex)) { System.Diagnostics.Debug.WriteLine(ex.Message); } }
            // Write errors are only logged, so callers always get the freshly built value.
            return built;
        }
    }

    /// <summary>
    /// Returns null on a missing, unreadable or mismatched file; onHit runs only for a payload that
    /// passed every check.
    /// </summary>
    internal T? TryRead<T>(string slot, string revision, Action<T>? onHit = null, Func<T, bool>? validate = null) where T : class
    {
        lock (_gate)
        {
        try
        {
            string destination = System.IO.Path.Combine(Folder, Hash(slot) + ".json.gz");
            Envelope<T>? envelope = OpenJson();
            Envelope<T>? OpenJson()
            {
                // A missing file raises FileNotFoundException, an IOException, so it is logged as
                // a miss rather than thrown.
                using var input = File.OpenRead(destination);
                using var compressed = new GZipStream(input, CompressionMode.Decompress);
                return JsonSerializer.Deserialize<Envelope<T>>(compressed, JsonOptions);
            }
            // Slot is compared as well as the file name, so a payload stored under another slot in
            // that file is refused.
            if (envelope?.Payload is not null && envelope.FormatVersion == FormatVersion
                && envelope.Slot == slot && envelope.Revision == revision
                && (validate is null || validate(envelope.Payload)))
            {
                onHit?.Invoke(envelope.Payload);
                return envelope.Payload;
            }
        }
        catch (Exception ex) when (IsCacheFailure(ex)) { System.Diagnostics.Debug.WriteLine("[Map Display cache] Miss: " + slot + ": " + ex.Message); }
        return null;
        }
    }

    /// <summary>
    /// Deletes both JSON entries and packed geometry files. Unlike reads and writes, a failure here
    /// is rethrown wrapped so the caller learns the refresh did not happen.
    /// </summary>
    internal void Refresh()
    {
        lock (_gate)
        {
            try
            {
                if (!Directory.Exists(Folder)) return;
                foreach (string file in Directory.EnumerateFiles(Folder, "*.json.gz"))
                    File.Delete(file);
                foreach (string file in Directory.EnumerateFiles(Folder, "*.geometry.bin"))
                    File.Delete(file);
            }
            catch (Exception ex) when (IsCacheFailure(ex)) { throw new InvalidOperationException("Map Display could not refresh its project cache. Check folder permissions.", ex); }
        }
    }

    /// <summary>
    /// Stores the snapshot in its compact form under its own slot. On a miss it first tries the
    /// older "snapshot" slot and calls build only if that also misses.
    /// </summary>
    internal AquaViewMapDisplayModelSnapshot GetOrCreateSnapshot(string artifactToken, Func<AquaViewMapDisplayModelSnapshot> build, Action<AquaViewMapDisplayModelSnapshot>? onHit = null, Func<AquaViewMapDisplayModelSnapshot, bool>? validate = null)
    {
        bool built = false;
        AquaViewMapDisplayCompactSnapshot compact = GetOrCreate("snapshot-compact-v1", artifactToken, () =>
        {
            AquaViewMapDisplayModelSnapshot snapshot = TryRead("snapshot", artifactToken, null, validate) ?? build();
            // Set whenever the factory runs, even after an older-slot hit, so onHit fires only for
            // a direct compact hit.
            built = true;
            return AquaViewMapDisplayCompactSnapshot.Pack(snapshot);
        }, null, value => value.IsValid() && (validate is null || validate(value.Header with { Assets = value.Assets.Select(entry => entry.Asset).ToArray() })));
        AquaViewMapDisplayModelSnapshot snapshot = compact.Unpack();
        if (!built) onHit?.Invoke(snapshot);
        return snapshot;
    }

    /// <summary>
    /// Accepts stored metadata only if it is structurally valid and belongs to the requested
    /// project, domain and scenario, with non-empty scenario and run ids.
    /// </summary>
    internal AquaViewMapDisplayRunMetadataV1? TryReadStartupMetadata(string artifactToken, string projectId, string domain, string scenario) =>
        TryRead<AquaViewMapDisplayRunMetadataV1>("startup-metadata-v2", artifactToken, null,
            value => ValidStartupMetadata(value) && value.ProjectId == projectId && value.Domain == domain && !string.IsNullOrEmpty(value.ScenarioId) && value.ScenarioName == scenario && !string.IsNullOrEmpty(value.RunId));

    /// <summary>
    /// A stored entry with matching identity fields is left as is and nothing is written; otherwise
    /// the given metadata replaces it.
    /// </summary>
    internal void StoreStartupMetadata(string artifactToken, AquaViewMapDisplayRunMetadataV1 metadata) =>
        GetOrCreate("startup-metadata-v2", artifactToken, () => metadata, null,
            value => ValidStartupMetadata(value) && value.ProjectId == metadata.ProjectId && value.RunRevision == metadata.RunRevision
                && value.GeometryVersion == metadata.GeometryVersion && value.Domain == metadata.Domain && value.ScenarioId == metadata.ScenarioId);

    /// <summary>
    /// Requires the fixed contract name, version 1, a ready result state, at least one timestep and
    /// every capability and warning collection present.
    /// </summary>
    private static bool ValidStartupMetadata(AquaViewMapDisplayRunMetadataV1 value) => value.Contract == "aquaview-map-display"
        && value.Version == 1 && !string.IsNullOrEmpty(value.RunRevision) && !string.IsNullOrEmpty(value.GeometryVersion)
        && value.ResultState == "ready" && value.Timesteps is { Count: > 0 } && value.ObjectCapabilities is not null
        && value.FieldCapabilities is not null && value.StaleDetection is not null && value.Warnings is not null;

    /// <summary>
    /// Uses a binary layout: a fixed header value and version, a length-prefixed JSON envelope
    /// whose coordinates are emptied, a length-prefixed coordinate block, then its SHA-256. The
    /// stream must end right after the hash.
    /// </summary>
    internal AquaViewMapDisplayPackedGeometry GetOrCreatePackedGeometry(string slot, string revision, Func<AquaViewMapDisplayStaticGeometry3DV1> build)
    {
        lock (_gate)
        {
        // The prefix and the different extension keep these files apart from JSON slots that use
        // the same slot text.
        string destination = System.IO.Path.Combine(Folder, Hash("packed-f64-v1:" + slot) + ".geometry.bin");
        AquaViewMapDisplayPackedGeometry? packed = null;
        try
        {
            using var input = File.OpenRead(destination);
            using var compressed = new GZipStream(input, CompressionMode.Decompress);
            using var reader = new BinaryReader(compressed);
            if (reader.ReadInt64() != 0x0000314433475441L || reader.ReadInt32() != 1) throw new InvalidDataException("Unknown packed geometry version.");
            int jsonLength = reader.ReadInt32();
            // Lengths are bounded before allocation, so a damaged prefix cannot request an
            // unbounded buffer.
            if (jsonLength is < 1 or > 256 * 1024 * 1024) throw new InvalidDataException("Invalid geometry header length.");
            byte[] json = reader.ReadBytes(jsonLength);
            var envelope = JsonSerializer.Deserialize<Envelope<AquaViewMapDisplayPackedGeometry>>(json, JsonOptions);
            int length = reader.ReadInt32();
            // The block must be a multiple of 24 bytes; 240 passes, while 250 is rejected as
            // damaged.
            if (length is < 0 or > 1024 * 1024 * 1024 || length % 24 != 0) throw new InvalidDataException("Invalid coordinate block length.");
            byte[] bytes = reader.ReadBytes(length);
            byte[] expected = reader.ReadBytes(32);
            // ReadBytes returns fewer bytes on a truncated stream, so actual lengths are rechecked
            // alongside the hash and the end-of-stream test.
            if (json.Length != jsonLength || bytes.Length != length || expected.Length != 32 || !CryptographicOperations.FixedTimeEquals(expected, SHA256.HashData(bytes)) || compressed.ReadByte() != -1) throw new InvalidDataException("Damaged geometry block.");
            if (envelope?.Payload is not null && envelope.FormatVersion == FormatVersion && envelope.Slot == slot && envelope.Revision == revision
                && envelope.Payload.GeometryEncoding == "map-display-geometry-f64-v1"
                && envelope.Payload.Header.RunRevision == revision && envelope.Payload.Tables is not null && envelope.Payload.Strings is not null)
            {
                // Coordinates are kept outside the JSON and attached again here.
                packed = envelope.Payload with { Coordinates = bytes };
            }
        }
        catch (Exception ex) when (IsCacheFailure(ex)) { System.Diagnostics.Debug.WriteLine("[Map Display packed cache] Miss: " + ex.Message); }
        if (packed is not null) return packed;

        // Reached on any miss or damaged file; the result is returned whether or not the write
        // below succeeds.
        packed = AquaViewMapDisplayPackedGeometry.Pack(build());
        string temporary = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            Directory.CreateDirectory(Folder);
            using (var output = File.Create(temporary))
            using (var compressed = new GZipStream(output, CompressionLevel.Fastest))
            using (var writer = new BinaryWriter(compressed))
            {
                writer.Write(0x0000314433475441L);
                writer.Write(1);
                // The hash is computed over the same coordinate bytes written just before it,
                // matching the check on read.
                byte[] json = JsonSerializer.SerializeToUtf8Bytes(new Envelope<AquaViewMapDisplayPackedGeometry>(FormatVersion, slot, revision, packed with { Coordinates = Array.Empty<byte>() }), JsonOptions);
                writer.Write(json.Length);
                writer.Write(json);
                writer.Write(packed.Coordinates.Length);
                writer.Write(packed.Coordinates);
                writer.Write(SHA256.HashData(packed.Coordinates));
            }
            File.Move(temporary, destination, overwrite: true);
        }
        catch (Exception ex) when (IsCacheFailure(ex)) { System.Diagnostics.Debug.WriteLine("[Map Display packed cache] Write skipped: " + ex.Message); }
        finally { try { if (File.Exists(temporary)) File.Delete(temporary); } catch (Exception ex) when (IsCacheFailure(ex)) { System.Diagnostics.Debug.WriteLine(ex.Message); } }
        return packed;
        }
    }

    /// <summary>
    /// Builds an order- and case-insensitive key from "attribute:" fields only;
    /// ["attribute:b","Attribute:A","x"] gives geometry2d:["ATTRIBUTE:A","ATTRIBUTE:B"]. Null means
    /// all attributes, while an empty list gives "[]".
    /// </summary>
    internal static string GeometrySlot(bool threeDimensional, IReadOnlyList<string>? fields) =>
        (threeDimensional ? "geometry3d:" : "geometry2d:") + (fields is null ? "all-attributes" : JsonSerializer.Serialize(fields
            .Where(field => field.StartsWith("attribute:", StringComparison.OrdinalIgnoreCase)).Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(field => field, StringComparer.OrdinalIgnoreCase).Select(field => field.ToUpperInvariant())));

    /// <summary>
    /// Only these exception types are treated as cache misses or skipped writes; any other
    /// exception propagates to the caller.
    /// </summary>
    private static bool IsCacheFailure(Exception ex) => ex is IOException or InvalidDataException or UnauthorizedAccessException or JsonException or NotSupportedException;
    /// <summary>
    /// Lower-case hex SHA-256 of the UTF-8 text, used for folder and file names.
    /// </summary>
    private static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
    private sealed record Envelope<T>(int FormatVersion, string Slot, string Revision, T Payload);
}
