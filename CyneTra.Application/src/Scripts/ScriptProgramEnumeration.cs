/*
 * Pages through saved program entries like the folder listing, with one addition. When inspecting
 * a path throws one of the listed read or parse errors, the entry becomes a fixed message in the
 * page's incomplete list, and the page goes on. These messages draw on the same byte budget as
 * entries, and their paths still count toward the 4096-inspection cap. Other exceptions propagate
 * out of ReadPage into the access callback. A failed result from access disposes the enumeration,
 * so every later call reports the listing as ended.
 */
using System.Text;
using System.Text.Json;

namespace CyneTra.Application.Scripts;

public sealed record ScriptProgramSummary(
    ScriptDefinition Definition,
    bool MainAvailable,
    JsonElement? Inputs,
    string? InputError);

public sealed class ScriptProgramEnumeration : IDisposable
{
    private readonly Func<Func<ScriptProgramPage>, ScriptResult<ScriptProgramPage>> access;
    private IEnumerator<string>? iterator;
    private ScriptProgramEntry? pending;
    private readonly Func<string, ScriptProgramEntry> inspect;
    private readonly object gate = new();
    internal ScriptProgramEnumeration(IEnumerator<string> iterator, Func<string, ScriptProgramEntry> inspect, Func<Func<ScriptProgramPage>, ScriptResult<ScriptProgramPage>> access)
    { this.iterator = iterator; this.inspect = inspect; this.access = access; }

    /// <summary>
    /// Rejects a limit outside 1 through 256 and any call after the listing has ended. Otherwise it
    /// reads one page under the lock.
    /// </summary>
    public ScriptResult<ScriptProgramPage> ReadNext(int limit = 256)
    {
        lock (gate)
        {
        if (limit is < 1 or > 256)
            return ScriptResult<ScriptProgramPage>.Fail(ScriptStatus.InvalidArgument, "limit must be from 1 through 256.");
        if (iterator is null)
            return ScriptResult<ScriptProgramPage>.Fail(ScriptStatus.InvalidArgument, "This program listing has ended. Start a new listing explicitly.");
        var result = access(() => ReadPage(limit));
        if (!result.Succeeded)
            Dispose();
        return result;
        }
    }

    private ScriptProgramPage ReadPage(int limit)
    {
        var entries = new List<ScriptProgramEntry>();
        var incomplete = new List<string>();
        var inspected = 0;
        // Starting at 4096 leaves 258048 of the 262144-byte bound for entries and messages
        // together.
        var byteCount = 4096; // conservative envelope allowance included in the response bound
        while (entries.Count < limit && inspected < 4096)
        {
            var entry = pending;
            if (entry is null)
            {
                if (!iterator!.MoveNext())
                {
                    Dispose();
                    return new ScriptProgramPage(entries, incomplete, false, inspected);
                }

                inspected++;
                try { entry = inspect(iterator.Current); }
                catch (Exception faultError) when (faultError is ScriptFault or IOException or UnauthorizedAccessException or JsonException or DecoderFallbackException)
                {
                    const string message = "A saved program entry could not be read; inspect its metadata in the native application.";
                    var messageSize = JsonSerializer.SerializeToUtf8Bytes(message).Length + 1;
                    // If the message cannot fit, the page ends early and is marked incomplete. The
                    // path that failed has already been taken from the iterator.
                    if (byteCount + messageSize > 256 * 1024)
                        return new ScriptProgramPage(entries, incomplete, true, inspected);
                    incomplete.Add(message);
                    byteCount += messageSize;
                    continue;
                }
                if (entry is null)
                    continue;
            }
            var size = JsonSerializer.SerializeToUtf8Bytes(entry).Length + 1;
            // Rejected because even a fresh page, which starts at 4096 bytes, could never hold it.
            if (size + 4096 > 256 * 1024)
                throw new ScriptFault(ScriptStatus.IoFailure, "A program entry exceeds the page size bound.");
            if (byteCount + size > 256 * 1024)
            {
                // Held for the next page, where the fresh 4096 start always admits it because size
                // + 4096 was checked above.
                pending = entry;
                break;
            }

            pending = null;
            entries.Add(entry);
            byteCount += size;
        }

        return new ScriptProgramPage(entries, incomplete, true, inspected);
    }

    public void Dispose()
    { lock (gate) { iterator?.Dispose(); iterator = null; pending = null; } }
}
