/*
 * Appends diagnostic records as JSON lines to one log file per process under the local application
 * data folder. When the next record would push the file past a byte cap, the file is first moved
 * to a single ".1" archive. WriteMct tries to add the native thread id and the QueuedTask worker
 * flag, and falls back to plain Write if that throws. Write silently drops any record whose
 * operation, correlation id or stage fails the allow-lists. It also swallows every I/O or
 * serialization error, so logging never propagates an exception.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace CyneTra.ArcGISProUI.Python;

internal static class AquaTwinPythonDiagnostics
{
    /// <summary>
    /// Cap for a single record plus its newline and for the live file. Each process therefore keeps
    /// at most about twice this on disk: the live file and one archive.
    /// </summary>
    private const int MaximumBytes = 262_144;
    private static readonly object Gate = new();

    internal static void WriteMct(string operation, string correlationId, string stage, Exception? error = null)
    {
        try
        {
            Write(operation, correlationId, stage, error, GetCurrentThreadId(), ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.OnWorker);
        }
        catch (Exception)
        {
            // Fallback when reading QueuedTask.OnWorker or the thread id throws: the record is
            // still written, with the worker flag left null.
            Write(operation, correlationId, stage, error);
        }
    }

    internal static void Write(
        string operation,
        string? correlationId,
        string stage,
        Exception? error = null,
        uint? nativeThreadId = null,
        bool? queuedTaskOnWorker = null)
    {
        // Allow-list check. Callers pass Guid.ToString("N"), which yields 32 lowercase hex digits
        // and passes IsOpaqueId.
        if (operation is not ("bootstrap" or "hello" or "project_status" or "read" or "open_interaction")
            || !IsOpaqueId(correlationId)
            || !IsStage(stage))
        {
            return;
        }
        try
        {
            var directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "AquaTwin", "Logs");
            var path = Path.Combine(directory, $"notebook-host-{Environment.ProcessId}.jsonl");
            var archive = path + ".1";
            // Only fixed fields and the exception's type name are serialized, never its message or
            // stack trace.
            var record = new
            {
                operation,
                correlationId,
                stage,
                timestampUtc = DateTimeOffset.UtcNow.ToString("O"),
                nativeThreadId = nativeThreadId ?? GetCurrentThreadId(),
                queuedTaskOnWorker,
                exceptionType = error?.GetType().Name
            };
            var bytes = JsonSerializer.SerializeToUtf8Bytes(record);
            // A record that could not fit even into an empty file is dropped.
            if (bytes.Length + 1 > MaximumBytes)
                return;
            lock (Gate)
            {
                Directory.CreateDirectory(directory);
                // Example: a 262,000-byte file plus a 200-byte record gives 262,000 + 200 + 1 >
                // 262,144, so the file is archived before the append.
                if (File.Exists(path) && new FileInfo(path).Length + bytes.Length + 1L > MaximumBytes)
                {
                    // File.Move throws if the destination exists, so the old archive is deleted
                    // first and only one generation survives.
                    if (File.Exists(archive))
                        File.Delete(archive);
                    File.Move(path, archive);
                }
                // FileShare.Read lets other readers open the log while it is being appended.
                using var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
                stream.Write(bytes, 0, bytes.Length);
                stream.WriteByte((byte)'\n');
            }
        }
        catch (Exception)
        {
        }
    }

    private static bool IsOpaqueId(string? value)
    {
        if (value is null || value.Length != 32)
            return false;
        foreach (var character in value)
        {
            if (character is not ((>= '0' and <= '9') or (>= 'a' and <= 'f')))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Accepts 1–64 characters of digits, lowercase letters or underscore. For example,
    /// "direct_host_begin" passes, while "Direct-Begin" fails.
    /// </summary>
    private static bool IsStage(string? value)
    {
        if (string.IsNullOrEmpty(value) || value.Length > 64)
            return false;
        foreach (var character in value)
        {
            if (character is not ((>= '0' and <= '9') or (>= 'a' and <= 'z') or '_'))
                return false;
        }
        return true;
    }

    [DllImport("kernel32.dll")]
    private static extern uint GetCurrentThreadId();
}
