/*
 * Pages through a folder listing. Each ReadNext call pulls paths from a shared iterator and turns
 * them into entries through the inspect callback. It returns at most limit entries whose JSON
 * sizes fit a byte budget. ReadPage runs inside the access callback, and the gate lock stops two
 * callers from advancing the iterator or the carried-over entry at once. An entry that overflows
 * one page is held and sent first on the next. When the iterator runs out or a page fails, Dispose
 * clears state and later calls report the listing as ended.
 */
using System.Text.Json;

namespace CyneTra.Application.Scripts;

public sealed record ScriptFileEntry(string RelativePath, ScriptFileKind Kind, long? Size);

public sealed record ScriptFilePage(
    IReadOnlyList<ScriptFileEntry> Entries,
    bool Incomplete,
    int InspectedEntries);

public sealed class ScriptFolderEnumeration : IDisposable
{
    public const int EntryLimit = 256;
    public const int ResponseByteLimit = 256 * 1024;
    public const int InspectionLimit = 4096;

    private readonly Func<Func<ScriptFilePage>, ScriptResult<ScriptFilePage>> access;
    private IEnumerator<string>? iterator;
    private ScriptFileEntry? pending;
    private readonly Func<string, ScriptFileEntry> inspect;
    private readonly object gate = new();
    internal ScriptFolderEnumeration(IEnumerator<string> iterator, Func<string, ScriptFileEntry> inspect, Func<Func<ScriptFilePage>, ScriptResult<ScriptFilePage>> access)
    { this.iterator = iterator; this.inspect = inspect; this.access = access; }

    public ScriptResult<ScriptFilePage> ReadNext(int limit = EntryLimit)
    {
        lock (gate)
        {
            if (limit is < 1 or > EntryLimit)
                return ScriptResult<ScriptFilePage>.Fail(ScriptStatus.InvalidArgument, "limit must be from 1 through 256.");
            if (iterator is null)
                return ScriptResult<ScriptFilePage>.Fail(ScriptStatus.InvalidArgument, "This folder listing has ended. Refresh to start another.");

            var result = access(() => ReadPage(limit));
            if (!result.Succeeded)
                Dispose();
            return result;
        }
    }

    private ScriptFilePage ReadPage(int limit)
    {
        var entries = new List<ScriptFileEntry>();
        var inspected = 0;
        // Starting at 4096 leaves 258048 of the 262144-byte bound for entries.
        var byteCount = InspectionLimit; // implicit allowance for the response envelope
        while (entries.Count < limit && inspected < InspectionLimit)
        {
            var entry = pending;
            if (entry is null)
            {
                if (!iterator!.MoveNext())
                {
                    Dispose();
                    return new ScriptFilePage(entries, false, inspected);
                }
                inspected++;
                entry = inspect(iterator.Current);
                if (entry is null)
                    continue;
            }
            // Each entry costs its JSON length plus one byte. An entry that cannot fit even beside
            // the 4096 allowance is an error, because holding it as pending would return an empty
            // page on every later call.
            var encodedSize = JsonSerializer.SerializeToUtf8Bytes(entry).Length + 1;
            if (encodedSize + InspectionLimit > ResponseByteLimit)
                throw new ScriptFault(ScriptStatus.IoFailure, "A folder entry exceeds the response size bound.");
            if (byteCount + encodedSize > ResponseByteLimit)
            {
                // The held entry is not counted as inspected again. On the next page the budget
                // restarts at 4096, and the check above guarantees it fits there.
                pending = entry;
                break;
            }

            pending = null;
            entries.Add(entry);
            byteCount += encodedSize;
        }

        // Incomplete is true here because the limit, the inspection cap or the byte bound stopped
        // the page, so more may follow.
        return new ScriptFilePage(entries, true, inspected);
    }

    public void Dispose()
    { lock (gate) { iterator?.Dispose(); iterator = null; pending = null; } }
}
