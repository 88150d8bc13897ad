/*
 * Keeps short-lived paging cursors over program and folder listings from a shared script library,
 * and answers the two program-content read capabilities. The handler checks the arguments and the
 * host, captures the current project context, and then either reads a summary or a text file
 * directly, or passes list and directory requests to the registry. The registry opens an owner
 * enumeration on the first page and keeps it under a random token only while more pages remain.
 * One lock guards the token table, the disposed flag and the single expiry timer, which also fires
 * on a pool thread. A cursor is closed when its project context goes stale, when it sits idle past
 * the lifetime, when a page fails or is too large, or when the registry is disposed.
 */
using System.Security.Cryptography;
using AquaTwinAPI.ApiSurface.Read;
using Owner = CyneTra.Application.Scripts;

namespace AquaTwinAPI.Domain.Programs;

/// <summary>Thread-safe, non-persistent cursor registry owned by one host generation.</summary>
public sealed class ProgramContentCursorRegistry : IDisposable
{
    /// <summary>
    /// Entries whose LastUsed is this old or older are removed, and this value also caps how far
    /// ahead the expiry timer is armed.
    /// </summary>
    public static readonly TimeSpan IdleLifetime = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Both limits are checked only when a new cursor is opened, so continuing an existing listing
    /// never counts against them.
    /// </summary>
    public const int PerCallerLimit = 4;
    public const int GenerationLimit = 16;
    /// <summary>
    /// Serializes every read of entries, disposed and expiryTimer, including the timer callback in
    /// ExpireIdle.
    /// </summary>
    private readonly object gate = new();
    private readonly CyneTra.Application.Scripts.ScriptLibrary library;
    private readonly string generationId;
    private readonly Func<DateTimeOffset> utcNow;
    private readonly Timer expiryTimer;
    /// <summary>
    /// Keyed by each cursor's token. A lookup must match the token exactly, with case and ordinal
    /// order both significant.
    /// </summary>
    private readonly Dictionary<string, Entry> entries = new(StringComparer.Ordinal);
    private bool disposed;

    public ProgramContentCursorRegistry(
        CyneTra.Application.Scripts.ScriptLibrary library,
        string generationId,
        Func<DateTimeOffset>? utcNow = null)
    {
        this.library = library ?? throw new ArgumentNullException(nameof(library));
        if (string.IsNullOrWhiteSpace(generationId))
        {
            throw new ArgumentException("A host generation ID is required.", nameof(generationId));
        }

        this.generationId = generationId;
        // The clock can be injected, so expiry can be driven by a controlled time source. The
        // default is the system UTC clock.
        this.utcNow = utcNow ?? (static () => DateTimeOffset.UtcNow);
        // Created disarmed with an infinite due time and no period. It fires only after
        // ScheduleExpiry gives it a finite due time, and then only once.
        expiryTimer = new Timer(_ => ExpireIdle(), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Compares by reference. The handler constructor uses this so that both objects capture
    /// contexts from the same library instance.
    /// </summary>
    internal bool UsesOwner(CyneTra.Application.Scripts.ScriptLibrary owner) => ReferenceEquals(library, owner);
    internal int ActiveCursorCount { get { lock (gate) return entries.Count; } }

    internal ReadResult ReadPrograms(
        CyneTra.Application.Scripts.ScriptProjectContext context,
        string callerId,
        string? query,
        int limit,
        string? cursor,
        CancellationToken cancellationToken)
    {
        // Scope is a record, so it compares by value. A cursor resumes only when the caller, view,
        // query, program, path and limit all match those from the first page.
        var scope = new Scope(callerId, "programs", query, null, null, limit);
        return ReadPage(context, scope, cursor, cancellationToken);
    }

    internal ReadResult ReadDirectory(
        CyneTra.Application.Scripts.ScriptProjectContext context,
        string callerId,
        string programId,
        string relativePath,
        int limit,
        string? cursor,
        CancellationToken cancellationToken)
    {
        var scope = new Scope(callerId, "directory", null, programId, relativePath, limit);
        return ReadPage(context, scope, cursor, cancellationToken);
    }

    private ReadResult ReadPage(
        CyneTra.Application.Scripts.ScriptProjectContext context,
        Scope scope,
        string? cursor,
        CancellationToken cancellationToken)
    {
        // Programs scopes report under the list capability and directory scopes under the read
        // capability, including in every error result below.
        var capability = scope.Kind == "programs"
            ? ProgramContentReadHandler.ListCapabilityId
            : ProgramContentReadHandler.ReadCapabilityId;
        lock (gate)
        {
            if (disposed)
            {
                return Unavailable(capability, "generationEnded", "This host generation has ended. Refresh capabilities in the current host.");
            }
            if (string.IsNullOrWhiteSpace(scope.CallerId))
            {
                return Unavailable(capability, "callerUnavailable", "A trusted application caller identity is required for program paging.");
            }
            // A limit outside the range is rejected before any cursor is looked up or created, so
            // it never uses capacity.
            if (scope.Limit is < 1 or > ProgramContentArguments.MaximumLimit)
            {
                return ProgramContentResults.InvalidRead(
                    capability,
                    ProgramContentArguments.Error("outOfRange", "limit", "integer from 1 to 256", "invalid limit", "Use a page limit from 1 to 256."));
            }
            // Housekeeping runs before every page: idle cursors are dropped, then any cursor whose
            // stored context differs from the library's current context is closed, and the timer
            // is re-armed for what is left.
            var now = utcNow();
            RemoveExpired(now);
            var current = library.CaptureContext();
            foreach (var stale in entries.Values.Where(entry => !SameContext(entry.Context, current)).ToArray())
            {
                Remove(stale);
            }
            ScheduleExpiry(now);

            // The request's context was captured earlier by the handler. If the project changed
            // since then, the request fails even with a valid cursor.
            if (!SameContext(context, current))
            {
                return Unavailable(capability, "projectUnavailable", "The project changed or closed. Restart the listing explicitly in the current project.");
            }

            Entry entry;
            if (cursor is not null)
            {
                // Each of these mismatches gives the same invalidCursor error: an unknown or
                // expired token, another generation, other scope settings, or another context. A
                // caller cannot tell them apart.
                if (!entries.TryGetValue(cursor, out var found)
                    || found.GenerationId != generationId
                    || found.Scope != scope
                    || !SameContext(found.Context, context))
                {
                    return InvalidCursor(capability);
                }
                entry = found;
            }
            else
            {
                // Example: with 16 live cursors in total, any new listing is refused. With 4 live
                // cursors owned by one caller, that caller is refused even if the total is only 5.
                if (entries.Count >= GenerationLimit
                    || entries.Values.Count(value => value.Scope.CallerId == scope.CallerId) >= PerCallerLimit)
                {
                    return Unavailable(capability, "cursorCapacityReached", "Live cursor capacity is reached (four per caller, sixteen per host generation). Finish an existing listing or wait for its five-minute idle expiry, then explicitly restart.");
                }

                // Cancellation is checked before an owner enumeration is opened, so a cancelled
                // request never allocates one.
                cancellationToken.ThrowIfCancellationRequested();
                if (scope.Kind == "programs")
                {
                    var opened = library.OpenPrograms(context, scope.Query);
                    if (!opened.Succeeded)
                    {
                        return ProgramContentResults.OwnerReadFailure<Owner.ScriptProgramEnumeration>(capability, opened, "$");
                    }
                    // The new entry is not added to entries here. It is stored only if its first
                    // page is incomplete, so a listing that fits on one page never holds a
                    // capacity slot.
                    entry = new Entry(Token(), generationId, context, scope, opened.Value, null, now);
                }
                else
                {
                    var opened = library.OpenFolder(context, scope.ProgramId, scope.RelativePath);
                    if (!opened.Succeeded)
                    {
                        return ProgramContentResults.OwnerReadFailure<Owner.ScriptFolderEnumeration>(capability, opened, "relativePath");
                    }
                    entry = new Entry(Token(), generationId, context, scope, null, opened.Value, now);
                }
            }

            // On any exception, including a cancellation thrown by ThrowIfCancellationRequested,
            // the catch disposes the entry's enumeration and rethrows. The finally re-arms the
            // timer on every path out.
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (entry.Programs is not null)
                {
                    var page = entry.Programs.ReadNext(scope.Limit);
                    if (!page.Succeeded)
                    {
                        Remove(entry);
                        return ProgramContentResults.OwnerReadFailure<Owner.ScriptProgramPage>(capability, page, "$");
                    }
                    // When more entries remain, nextCursor is the same token each time, so one
                    // token serves every page of a listing.
                    var incomplete = page.Value.Incomplete;
                    var result = ReadResult.Success(new
                        {
                            entries = page.Value.Entries.Select(ProgramContentResults.Entry).ToArray(),
                            warnings = page.Value.Warnings.Count == 0 ? Array.Empty<string>() : new[] { "Some saved program metadata could not be read. Inspect the skipped entries in the native application." },
                            skippedEntries = page.Value.Warnings.Count,
                            incomplete,
                            nextCursor = incomplete ? entry.Token : null,
                            inspectedEntries = page.Value.InspectedEntries,
                        },
                        ProgramContentResults.Provenance(capability));
                    cancellationToken.ThrowIfCancellationRequested();
                    // The enumeration has already advanced past this page. A too-large result
                    // therefore closes the cursor instead of keeping it, and the caller must start
                    // over.
                    if (!ProgramContentResults.Fits(result, 262144))
                    {
                        Remove(entry);
                        return Unavailable(capability, "responseTooLarge", "The complete serialized page exceeds 256 KiB. Restart explicitly with a smaller limit; the previous cursor has been closed.");
                    }
                    // Refreshing LastUsed restarts the idle lifetime. The assignment by token also
                    // adds a first-page entry that was not stored before.
                    if (incomplete)
                    {
                        entry.LastUsed = utcNow();
                        entries[entry.Token] = entry;
                    }
                    else
                    {
                        Remove(entry);
                    }
                    return result;
                }

                // ReadPage sets exactly one of Programs or Folder, so Folder is non-null whenever
                // Programs is null.
                var entryPage = entry.Folder!.ReadNext(scope.Limit);
                if (!entryPage.Succeeded)
                {
                    Remove(entry);
                    return ProgramContentResults.OwnerReadFailure<Owner.ScriptFilePage>(capability, entryPage, "relativePath");
                }
                var moreEntries = entryPage.Value.Incomplete;
                // Owner file kinds map to "folder" or "python", and any other kind is reported as
                // "data".
                var directoryResult = ReadResult.Success(new
                    {
                        programId = scope.ProgramId!,
                        relativePath = scope.RelativePath!,
                        entries = entryPage.Value.Entries.Select(item => new ProgramContentDirectoryEntry(
                            item.RelativePath,
                            item.Kind switch { Owner.ScriptFileKind.Directory => "folder", Owner.ScriptFileKind.Python => "python", _ => "data" },
                            item.Size)).ToArray(),
                        incomplete = moreEntries,
                        nextCursor = moreEntries ? entry.Token : null,
                        inspectedEntries = entryPage.Value.InspectedEntries,
                    },
                    ProgramContentResults.Provenance(capability));
                cancellationToken.ThrowIfCancellationRequested();
                if (!ProgramContentResults.Fits(directoryResult, 262144))
                {
                    Remove(entry);
                    return Unavailable(capability, "responseTooLarge", "The complete serialized page exceeds 256 KiB. Restart explicitly with a smaller limit; the previous cursor has been closed.");
                }
                if (moreEntries)
                {
                    entry.LastUsed = utcNow();
                    entries[entry.Token] = entry;
                }
                else
                {
                    Remove(entry);
                }
                return directoryResult;
            }
            catch
            {
                Remove(entry);
                throw;
            }
            finally
            {
                ScheduleExpiry(utcNow());
            }
        }
    }

    /// <summary>
    /// 32 random bytes from the cryptographic generator give a 64-character lowercase hex token.
    /// </summary>
    private static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

    /// <summary>
    /// A null second context never matches. The revision must be equal, while the data root and
    /// project key are compared ordinally and ignore case.
    /// </summary>
    private static bool SameContext(CyneTra.Application.Scripts.ScriptProjectContext first, CyneTra.Application.Scripts.ScriptProjectContext? second) =>
        second is not null
        && first.ContextRevision == second.ContextRevision
        && StringComparer.OrdinalIgnoreCase.Equals(first.DataRoot, second.DataRoot)
        && StringComparer.OrdinalIgnoreCase.Equals(first.ProjectKey, second.ProjectKey);

    private static ReadResult InvalidCursor(string capability) => ProgramContentResults.InvalidRead(
        capability,
        ProgramContentArguments.Error("invalidCursor", "cursor", "an active cursor with the identical caller, project, generation, view, query, program, directory and effective limit", "unknown, expired or mismatched cursor", "The cursor is unknown, expired or belongs to different request settings. Repeat the original parameters, or omit cursor explicitly to restart."));
    private static ReadResult Unavailable(string capability, string code, string message) => ReadResult.NotReady(new { code }, ProgramContentResults.Provenance(capability), message);

    /// <summary>
    /// Can also be called for an entry that was never stored, because removing a missing key does
    /// nothing. The entry's enumeration is still disposed.
    /// </summary>
    private void Remove(Entry entry)
    {
        entries.Remove(entry.Token);
        entry.Programs?.Dispose();
        entry.Folder?.Dispose();
    }

    /// <summary>
    /// Collected into an array first, because Remove changes the dictionary while it is being
    /// looped over. An entry idle for exactly IdleLifetime is removed.
    /// </summary>
    private void RemoveExpired(DateTimeOffset now)
    {
        foreach (var entry in entries.Values.Where(entry => now - entry.LastUsed >= IdleLifetime).ToArray())
        {
            Remove(entry);
        }
    }

    /// <summary>
    /// Timer callback. The disposed check under the lock stops a callback that races with Dispose
    /// from touching the disposed timer.
    /// </summary>
    private void ExpireIdle()
    {
        lock (gate)
        {
            if (disposed)
            {
                return;
            }
            var now = utcNow();
            RemoveExpired(now);
            ScheduleExpiry(now);
        }
    }

    /// <summary>
    /// Example: if the oldest LastUsed was 2 minutes ago, the timer fires in 3 minutes. An overdue
    /// cursor makes it fire in 1 ms. An empty table disarms it with an infinite due time, which the
    /// cap below leaves alone.
    /// </summary>
    private void ScheduleExpiry(DateTimeOffset now)
    {
        if (disposed)
        {
            return;
        }
        var due = entries.Count == 0
            ? Timeout.InfiniteTimeSpan
            : entries.Values.Min(entry => entry.LastUsed) + IdleLifetime - now;
        if (due != Timeout.InfiniteTimeSpan && due <= TimeSpan.Zero)
        {
            due = TimeSpan.FromMilliseconds(1);
        }
        if (due > IdleLifetime)
        {
            due = IdleLifetime;
        }
        expiryTimer.Change(due, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Can be called more than once. Afterwards ReadPage returns generationEnded, the timer
    /// callback does nothing, and every live enumeration has been disposed.
    /// </summary>
    public void Dispose()
    {
        lock (gate)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            expiryTimer.Dispose();
            foreach (var entry in entries.Values.ToArray())
            {
                Remove(entry);
            }
        }
    }

    /// <summary>
    /// The request settings a cursor is tied to. Kind is "programs" or "directory", and only the
    /// fields for that kind are non-null.
    /// </summary>
    private sealed record Scope(
        string CallerId,
        string Kind,
        string? Query,
        string? ProgramId,
        string? RelativePath,
        int Limit);

    /// <summary>
    /// Holds one live cursor: its token, its generation, the captured context, the scope, one open
    /// owner enumeration, and the idle clock that the expiry checks use.
    /// </summary>
    private sealed class Entry(
        string token,
        string generationId,
        CyneTra.Application.Scripts.ScriptProjectContext context,
        Scope scope,
        Owner.ScriptProgramEnumeration? programs,
        Owner.ScriptFolderEnumeration? folder,
        DateTimeOffset lastUsed)
    {
        internal string Token { get; } = token;
        internal string GenerationId { get; } = generationId;
        internal CyneTra.Application.Scripts.ScriptProjectContext Context { get; } = context;
        internal Scope Scope { get; } = scope;
        internal Owner.ScriptProgramEnumeration? Programs { get; } = programs;
        internal Owner.ScriptFolderEnumeration? Folder { get; } = folder;
        internal DateTimeOffset LastUsed { get; set; } = lastUsed;
    }
}

/// <summary>Concurrent read handler for the two program-content capabilities.</summary>
public sealed class ProgramContentReadHandler : IReadHandler
{
    /// <summary>
    /// These two ids are the only ones CanHandle accepts. ReadPage also uses them to label its
    /// results.
    /// </summary>
    public const string ListCapabilityId = "automation.program.list";
    public const string ReadCapabilityId = "automation.program.read";

    private readonly CyneTra.Application.Scripts.ScriptLibrary library;
    private readonly ProgramContentCursorRegistry cursors;

    public ProgramContentReadHandler(CyneTra.Application.Scripts.ScriptLibrary library, ProgramContentCursorRegistry cursors)
    {
        this.library = library ?? throw new ArgumentNullException(nameof(library));
        this.cursors = cursors ?? throw new ArgumentNullException(nameof(cursors));
        // Cursor contexts are compared with the library's current context, so a handler and
        // registry built on different libraries are rejected here.
        if (!cursors.UsesOwner(library))
        {
            throw new ArgumentException("The handler and cursors must use the same shared ScriptLibrary.", nameof(cursors));
        }
    }

    public bool CanHandle(string capabilityId) =>
        capabilityId is ListCapabilityId or ReadCapabilityId;

    /// <summary>
    /// Order of checks: capability, then the argument envelope, then view-specific parsing, and
    /// only then the host and project context. Argument errors are therefore reported even when no
    /// project is open.
    /// </summary>
    public ReadResult Read(ReadRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!CanHandle(request.CapabilityId))
        {
            return ReadResult.NotSupported(request.CapabilityId);
        }
        if (ProgramContentResults.ArgumentEnvelope(request.Arguments) is { } envelope)
        {
            return ProgramContentResults.InvalidRead(request.CapabilityId, envelope);
        }

        if (request.CapabilityId == ListCapabilityId)
        {
            var parsed = ProgramContentArguments.ParseList(request.Arguments);
            if (!parsed.IsValid)
            {
                return ProgramContentResults.InvalidRead(request.CapabilityId, parsed.Validation);
            }
            var context = Context(request);
            if (context is null)
            {
                return NotReady(request.CapabilityId);
            }
            return cursors.ReadPrograms(
                context,
                request.TrustedCallerId ?? string.Empty,
                parsed.Request!.Query,
                parsed.Request.Limit,
                parsed.Request.Cursor,
                request.CancellationToken);
        }

        var read = ProgramContentArguments.ParseRead(request.Arguments);
        if (!read.IsValid)
        {
            return ProgramContentResults.InvalidRead(request.CapabilityId, read.Validation);
        }
        var requestContext = Context(request);
        if (requestContext is null)
        {
            return NotReady(request.CapabilityId);
        }
        var arguments = read.Request!;
        // Only the directory view pages through cursors. Summary and text views are read in one
        // call.
        if (arguments.View == "directory")
        {
            return cursors.ReadDirectory(
                requestContext,
                request.TrustedCallerId ?? string.Empty,
                arguments.ProgramId,
                arguments.RelativePath,
                arguments.Limit,
                arguments.Cursor,
                request.CancellationToken);
        }

        request.CancellationToken.ThrowIfCancellationRequested();
        if (arguments.View == "summary")
        {
            // A summary read keeps no state, so it needs no cursor and no capacity check.
            var summary = library.ReadProgramSummary(requestContext, arguments.ProgramId);
            if (!summary.Succeeded)
            {
                return ProgramContentResults.OwnerReadFailure<Owner.ScriptProgramSummary>(request.CapabilityId, summary, "programId");
            }
            var owner = summary.Value;
            return ProgramContentResults.BoundRead(ReadResult.Success(new
                {
                    program = ProgramContentResults.Metadata(owner.Definition),
                    mainAvailable = owner.MainAvailable,
                    inputs = owner.Inputs,
                    inputError = owner.InputError,
                },
                ProgramContentResults.Provenance(request.CapabilityId)),
                4194304);
        }

        // Any view that is neither directory nor summary falls through to a full text read of the
        // relative path.
        var document = library.ReadText(requestContext, arguments.ProgramId, arguments.RelativePath);
        if (!document.Succeeded)
        {
            return ProgramContentResults.OwnerReadFailure<Owner.ScriptDocument>(request.CapabilityId, document, "relativePath");
        }
        var text = document.Value;
        request.CancellationToken.ThrowIfCancellationRequested();
        // The byte order mark check looks for the three UTF-8 BOM bytes at the start of the raw
        // source. byteCount counts raw bytes, not characters.
        return ProgramContentResults.BoundRead(ReadResult.Success(new
            {
                programId = text.Definition.ScriptId,
                relativePath = arguments.RelativePath,
                source = text.Source,
                encoding = "utf-8",
                byteCount = text.SourceBytes.Length,
                hasByteOrderMark = text.SourceBytes.Length >= 3
                    && text.SourceBytes[0] == 0xEF
                    && text.SourceBytes[1] == 0xBB
                    && text.SourceBytes[2] == 0xBF,
            },
            ProgramContentResults.Provenance(request.CapabilityId)),
            4194304);
    }

    /// <summary>
    /// A null host kind is accepted. Otherwise the trimmed kind must match one of the listed names,
    /// ignoring case, or no context is captured. CaptureContext itself may also return null.
    /// </summary>
    private CyneTra.Application.Scripts.ScriptProjectContext? Context(ReadRequest request) =>
        request.HostKind is not null
        && !new[] { "arcgis", "arcgispro", "arc-gis" }.Contains(request.HostKind.Trim(), StringComparer.OrdinalIgnoreCase)
            ? null
            : library.CaptureContext();

    /// <summary>
    /// Both a rejected host and a missing context produce this single currentProjectRequired
    /// result.
    /// </summary>
    private static ReadResult NotReady(string capability) => ReadResult.NotReady(
        new { code = "currentProjectRequired" },
        ProgramContentResults.Provenance(capability),
        "Open the current AquaTwin project in ArcGIS Pro before reading saved programs.");
}
