/*
 * Opens an INP source file for reading while denying other writers and hashes it twice with
 * SHA-256. It compares length, last-write time and both hashes to confirm nothing changed during
 * capture, then keeps the open stream inside a lease. The lease exposes the normalized path,
 * length and lowercase hex hash. Release closes the stream under a lock and reports whether it had
 * already been released.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace CyneTra.ModelModule;

/// <summary>Read-share lease capturing a validated approved INP source.</summary>
internal sealed class TwinBuilderInpSourceLease : ITwinBuilderInpSourceLease
{
    /// <summary>
    /// Serializes Release so concurrent callers dispose the stream only once.
    /// </summary>
    private readonly object _gate = new();
    private FileStream? _stream;
    private bool _released;

    private TwinBuilderInpSourceLease(
        string sourcePath, long lengthBytes, string sha256, FileStream stream)
    {
        SourcePath = sourcePath; LengthBytes = lengthBytes; Sha256 = sha256; _stream = stream;
    }

    public string SourcePath { get; }
    public long LengthBytes { get; }
    public string Sha256 { get; }

    internal static TwinBuilderInpSourceLease Capture(string sourcePath) => Capture(sourcePath, null);

    /// <summary>
    /// afterFirstRead, when given, runs between the two hash passes; the parameterless overload
    /// passes null and skips it.
    /// </summary>
    internal static TwinBuilderInpSourceLease Capture(string sourcePath, Action? afterFirstRead)
    {
        string normalizedPath = TwinBuilderInpExecutionPlan.NormalizeApprovedSourcePath(sourcePath);
        FileStream? stream = null;
        try
        {
            // FileShare.Read lets others read but refuses writers for as long as this stream stays
            // open.
            stream = new FileStream(
                normalizedPath, FileMode.Open, FileAccess.Read,
                FileShare.Read, 64 * 1024, FileOptions.SequentialScan);
            long length = stream.Length;
            long before = File.GetLastWriteTimeUtc(normalizedPath).Ticks;
            string firstHash;
            using (var sha = SHA256.Create()) firstHash = Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();
            afterFirstRead?.Invoke();
            stream.Position = 0;
            string secondHash;
            using (var sha = SHA256.Create()) secondHash = Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();
            // Any difference in length, last-write ticks or hash between the passes aborts the
            // capture.
            if (stream.Length != length || File.GetLastWriteTimeUtc(normalizedPath).Ticks != before ||
                !string.Equals(firstHash, secondHash, StringComparison.Ordinal))
                throw new IOException("The approved INP source changed while it was being captured.");
            // Rewound so whoever reads through the lease starts at the first byte.
            stream.Position = 0;
            var lease = new TwinBuilderInpSourceLease(normalizedPath, length, firstHash, stream);
            // Clearing the local hands the stream to the lease, so the finally block disposes it
            // only when capture failed.
            stream = null;
            return lease;
        }
        catch (IOException exception)
        {
            // Every IOException, including the change check above, is rethrown with a prefix and
            // the original as inner exception; other exception types pass through, and the finally
            // block still closes the stream.
            throw new IOException(
                "The approved INP source could not be locked for immutable capture. " + exception.Message, exception);
        }
        finally { stream?.Dispose(); }
    }

    public TwinBuilderInpSourceCleanupResult Release()
    {
        lock (_gate)
        {
            // Repeated calls report success with alreadyClean true instead of failing.
            if (_released) return TwinBuilderInpSourceCleanupResult.Success(alreadyClean: true);
            // _released is set only after Dispose returns, so a failed dispose leaves the lease
            // unreleased and a later call tries again.
            try { _stream?.Dispose(); _stream = null; _released = true;
                return TwinBuilderInpSourceCleanupResult.Success(alreadyClean: false); }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            { return TwinBuilderInpSourceCleanupResult.Failure(
                "The approved Twin Builder INP source lease could not be released; cleanup remains pending."); }
        }
    }
}

/// <summary>A held, immutable capture of the approved INP source that the execution plan reads.</summary>
internal interface ITwinBuilderInpSourceLease
{
    string SourcePath { get; }
    long LengthBytes { get; }
    string Sha256 { get; }
    TwinBuilderInpSourceCleanupResult Release();
}
