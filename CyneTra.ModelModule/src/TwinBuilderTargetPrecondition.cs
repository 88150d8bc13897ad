/*
 * Records the approved before-state of a file or directory target and later re-captures it to tell
 * whether it changed. The state includes whether the target exists, its size or entry count, its
 * last-write time and a content or listing hash. CaptureFile and CaptureDirectory normalize the
 * path and take the first snapshot. MatchesCurrent takes a fresh snapshot through CaptureCurrent
 * and compares the stored fields with it. WriteTo serializes every field, and the two enums name
 * phases of a target map and of a target's mutation.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CyneTra.ModelModule;

/// <summary>
/// Explicit approved before-state for a target that Twin Builder will create,
/// update or replace.
/// </summary>
internal sealed class TwinBuilderTargetPrecondition
{
    /// <summary>
    /// Files above 16 MiB (16,777,216 bytes) are not hashed. Their identity rests on length and
    /// last-write time, with an empty hash.
    /// </summary>
    internal const long MaximumContentHashBytes = 16L * 1024 * 1024;
    /// <summary>
    /// A directory holding more than 4096 top-level files, counted after filtering, cannot be
    /// captured.
    /// </summary>
    internal const int MaximumDirectoryEntries = 4096;

    private TwinBuilderTargetPrecondition(
        string targetId, string role, string path, string displayPath, string targetKind,
        bool willMutate, bool trackPostMutationDrift, bool existedAtApproval,
        long lengthOrEntryCount, long lastWriteUtcTicks, string contentSha256, string identity)
    {
        TargetId = targetId;
        Role = role;
        Path = path;
        DisplayPath = displayPath;
        TargetKind = targetKind;
        WillMutate = willMutate;
        TrackPostMutationDrift = trackPostMutationDrift;
        ExistedAtApproval = existedAtApproval;
        LengthOrEntryCount = lengthOrEntryCount;
        LastWriteUtcTicks = lastWriteUtcTicks;
        ContentSha256 = contentSha256;
        Identity = identity;
    }

    internal string TargetId { get; }
    internal string Role { get; }
    internal string Path { get; }
    internal string DisplayPath { get; }
    internal string TargetKind { get; }
    internal bool WillMutate { get; }
    internal bool TrackPostMutationDrift { get; }
    internal bool ExistedAtApproval { get; }
    internal long LengthOrEntryCount { get; }
    internal long LastWriteUtcTicks { get; }
    internal string ContentSha256 { get; }
    internal string Identity { get; }
    /// <summary>
    /// "verify" when nothing will be written; otherwise an existing directory is updated, an
    /// existing file is replaced, and a missing target is created.
    /// </summary>
    internal string ApprovedAction => !WillMutate ? "verify" : ExistedAtApproval
        ? (string.Equals(TargetKind, "directory", StringComparison.Ordinal) ? "update" : "replace")
        : "create";

    /// <summary>
    /// For example, "Output: out.gdb — update (approved existing, size/entries=12)" for an existing
    /// directory with 12 counted files.
    /// </summary>
    internal string HumanSummary =>
        $"{Role}: {DisplayPath} — {ApprovedAction}" +
        (ExistedAtApproval ? $" (approved existing, size/entries={LengthOrEntryCount})" : " (approved absent)");

    /// <summary>
    /// The ids and display path are trimmed and throw when blank; the path itself is only made
    /// absolute.
    /// </summary>
    internal static TwinBuilderTargetPrecondition CaptureFile(
        string targetId, string role, string path, string displayPath, bool willMutate,
        bool trackPostMutationDrift = true) =>
        CaptureFileState(Required(targetId, nameof(targetId)), Required(role, nameof(role)),
            System.IO.Path.GetFullPath(path), Required(displayPath, nameof(displayPath)), willMutate, trackPostMutationDrift);

    internal static TwinBuilderTargetPrecondition CaptureDirectory(
        string targetId, string role, string path, string displayPath, bool willMutate,
        bool trackPostMutationDrift) =>
        CaptureDirectoryState(Required(targetId, nameof(targetId)), Required(role, nameof(role)),
            System.IO.Path.GetFullPath(path), Required(displayPath, nameof(displayPath)), willMutate, trackPostMutationDrift);

    /// <summary>
    /// Duplicates the stored fields without touching the file system.
    /// </summary>
    internal TwinBuilderTargetPrecondition Copy() => new(
        TargetId, Role, Path, DisplayPath, TargetKind, WillMutate, TrackPostMutationDrift,
        ExistedAtApproval, LengthOrEntryCount, LastWriteUtcTicks, ContentSha256, Identity);

    /// <summary>
    /// Re-reads the stored path as the stored kind and keeps the approval flags, so only the
    /// observed state can differ.
    /// </summary>
    internal TwinBuilderTargetPrecondition CaptureCurrent() =>
        string.Equals(TargetKind, "directory", StringComparison.Ordinal)
            ? CaptureDirectoryState(TargetId, Role, Path, DisplayPath, WillMutate, TrackPostMutationDrift)
            : CaptureFileState(TargetId, Role, Path, DisplayPath, WillMutate, TrackPostMutationDrift);

    /// <summary>
    /// Any exception during re-capture becomes false with its message in reason. This covers a kind
    /// switch, a change caught mid-hash and the entry limit.
    /// </summary>
    internal bool MatchesCurrent(out string reason)
    {
        TwinBuilderTargetPrecondition current;
        try { current = CaptureCurrent(); }
        catch (Exception exception)
        {
            reason = $"Approved target '{DisplayPath}' could not be verified. {exception.Message}";
            return false;
        }
        // TargetKind is not compared because CaptureCurrent reuses it. A file turned into a
        // directory, or the reverse, throws during capture instead.
        bool matches = ExistedAtApproval == current.ExistedAtApproval &&
                       LengthOrEntryCount == current.LengthOrEntryCount &&
                       LastWriteUtcTicks == current.LastWriteUtcTicks &&
                       string.Equals(ContentSha256, current.ContentSha256, StringComparison.Ordinal) &&
                       string.Equals(Identity, current.Identity, StringComparison.Ordinal);
        reason = matches ? string.Empty : $"Approved target '{DisplayPath}' changed after approval.";
        return matches;
    }

    /// <summary>
    /// Fixed field order, with length-prefixed strings, one-byte bools and eight-byte longs, so
    /// reordering changes the serialized bytes.
    /// </summary>
    internal void WriteTo(BinaryWriter writer)
    {
        writer.Write(TargetId);
        writer.Write(Role);
        writer.Write(Path);
        writer.Write(DisplayPath);
        writer.Write(TargetKind);
        writer.Write(WillMutate);
        writer.Write(TrackPostMutationDrift);
        writer.Write(ExistedAtApproval);
        writer.Write(LengthOrEntryCount);
        writer.Write(LastWriteUtcTicks);
        writer.Write(ContentSha256);
        writer.Write(Identity);
    }

    private static TwinBuilderTargetPrecondition CaptureFileState(
        string targetId, string role, string path, string displayPath, bool willMutate,
        bool trackPostMutationDrift)
    {
        // A directory at a file path is an error, but a missing file is a valid absent state with
        // zero size and time, an empty hash and identity "absent".
        if (Directory.Exists(path)) throw new IOException("Expected file target is a directory: " + displayPath);
        if (!File.Exists(path))
            return new(targetId, role, path, displayPath, "file", willMutate, trackPostMutationDrift, false, 0, 0,
                string.Empty, "absent");

        var info = new FileInfo(path);
        // Refresh makes FileInfo read the current metadata before length and time are taken.
        info.Refresh();
        long length = info.Length;
        long lastWrite = info.LastWriteTimeUtc.Ticks;
        string sha = string.Empty;
        if (length <= MaximumContentHashBytes)
        {
            // Sharing read, write and delete keeps hashing from blocking other users. Length and
            // last-write are therefore read again afterwards, and any difference throws.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete, 64 * 1024, FileOptions.SequentialScan);
            using var hash = SHA256.Create();
            sha = Convert.ToHexString(hash.ComputeHash(stream)).ToLowerInvariant();
            info.Refresh();
            if (info.Length != length || info.LastWriteTimeUtc.Ticks != lastWrite)
                throw new IOException("Target changed while its approved precondition was captured: " + displayPath);
        }
        // For example, a 10-byte file gives "file:10:<ticks>:<64 hex characters>"; above the size
        // limit the trailing hash part is empty.
        string identity = "file:" + length + ":" + lastWrite + ":" + sha;
        return new(targetId, role, path, displayPath, "file", willMutate, trackPostMutationDrift, true,
            length, lastWrite, sha, identity);
    }

    private static TwinBuilderTargetPrecondition CaptureDirectoryState(
        string targetId, string role, string path, string displayPath, bool willMutate,
        bool trackPostMutationDrift)
    {
        // The mirror of the file case: a file at a directory path throws, and a missing directory
        // is recorded as absent.
        if (File.Exists(path)) throw new IOException("Expected directory target is a file: " + displayPath);
        if (!Directory.Exists(path))
            return new(targetId, role, path, displayPath, "directory", willMutate, trackPostMutationDrift, false,
                0, 0, string.Empty, "absent");

        var info = new DirectoryInfo(path);
        // A .gdb folder records its own last-write time as 0, so its changes surface only through
        // the listing hash.
        bool isFileGeodatabase = string.Equals(info.Extension, ".gdb", StringComparison.OrdinalIgnoreCase);
        info.Refresh();
        long lastWrite = isFileGeodatabase ? 0 : info.LastWriteTimeUtc.Ticks;
        // File-geodatabase lock files are owned and removed by GDAL/ArcGIS.
        // They are not authored Twin Builder data; including them would
        // report false approved-data drift.
        var files = info
            .EnumerateFiles("*", SearchOption.TopDirectoryOnly)
            .Where(file => !isFileGeodatabase ||
                !string.Equals(file.Extension, ".lock", StringComparison.OrdinalIgnoreCase))
            .OrderBy(static file => file.Name, StringComparer.OrdinalIgnoreCase).Take(MaximumDirectoryEntries + 1)
            .ToArray();
        // Taking one entry past the limit is enough to detect an overflow without listing the
        // whole folder. Subdirectories are never listed.
        if (files.Length > MaximumDirectoryEntries)
            throw new IOException("Directory target '" + displayPath + "' exceeds the bounded " +
                MaximumDirectoryEntries + "-entry identity limit.");
        // The listing is hashed as the entry count followed by each file's name, length and
        // last-write ticks in case-insensitive name order. Adding, removing, resizing or rewriting
        // any file changes the hash. The writer leaves the stream open and is disposed first, so
        // its bytes are flushed before ToArray.
        using var ms = new MemoryStream();
        using (var writer = new BinaryWriter(ms, new UTF8Encoding(false), true))
        {
            writer.Write(files.Length);
            foreach (FileInfo file in files) { file.Refresh(); writer.Write(file.Name); writer.Write(file.Length); writer.Write(file.LastWriteTimeUtc.Ticks); }
        }
        string hash = Convert.ToHexString(SHA256.HashData(ms.ToArray())).ToLowerInvariant();
        // For directories, ContentSha256 stays empty, the listing hash becomes Identity, and the
        // file count goes in LengthOrEntryCount.
        return new(targetId, role, path, displayPath, "directory", willMutate, trackPostMutationDrift, true,
            files.Length, lastWrite, string.Empty, hash);
    }

    private static string Required(string value, string argumentName)
    {
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException(argumentName + " is required.", argumentName);
        return value.Trim();
    }
}

/// <summary>Where the approved target map stands: kept, not yet created (absent), being created or created.</summary>
internal enum TwinBuilderTargetMapPhase
{
    NotCreated,
    /// <summary>
    /// Absent has the same underlying value as NotCreated, so the two compare equal.
    /// </summary>
    Absent = NotCreated,
    Retained,
    Creating,
    Created
}

/// <summary>Where a target's mutation stands.</summary>
internal enum TwinBuilderTargetMutationPhase
{
    NotStarted,
    Active,
    PlannedTransitionAccepted,
    Completed
}
