/*
 * Tracks action jobs under host-generated ids through their whole life. TryBeginLaunch adds an
 * unregistered entry and returns a reservation. Commit on that reservation registers the entry,
 * and Dispose removes it instead. GetStatus, Cancel and WaitForTerminalAsync look entries up, call
 * the handler's IActionJobHandler methods under the entry's gate and record the validated result.
 * Shutdown sets a flag that blocks new launches, cancels every entry and polls until all entries
 * are released. Terminal results released after shutdown began are cached for waiters, and where
 * both locks are held the lifecycle gate is taken before the entry gate.
 */
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace AquaTwinAPI.ApiSurface.Actions;

/// <summary>
/// Owns host-issued action job IDs and their fail-closed shutdown. Shutdown cannot complete until every reservation
/// commits or abandons and every job handler reports a terminal status after cancellation.
/// </summary>
public sealed class ActionJobRegistry : IDisposable
{
    /// <summary>
    /// Limit on entries held at once, counting uncommitted reservations, running jobs and terminal
    /// jobs not yet released.
    /// </summary>
    private const int DefaultCapacity = 256;
    /// <summary>
    /// Delay between status polls, both in the shutdown drain loop and in WaitForTerminalAsync.
    /// </summary>
    private static readonly TimeSpan ShutdownPollInterval = TimeSpan.FromMilliseconds(25);
    private readonly int _capacity;
    /// <summary>
    /// Keyed by action id with ordinal comparison; holds reservations before commit and registered
    /// jobs until release, and IsDrained, ShutdownAsync and Dispose all depend on it becoming
    /// empty.
    /// </summary>
    private readonly ConcurrentDictionary<string, ActionJobEntry> _entries = new(StringComparer.Ordinal);
    /// <summary>
    /// Terminal results kept only when released after shutdown began, so WaitForTerminalAsync can
    /// still answer once the live entry is gone; Dispose clears it.
    /// </summary>
    private readonly ConcurrentDictionary<string, ReleasedTerminalJob> _releasedTerminalJobs = new(StringComparer.Ordinal);
    /// <summary>
    /// Serializes launch, commit, shutdown start and dispose, so no launch can be added after
    /// _shutdownStarted is set.
    /// </summary>
    private readonly object _lifecycleGate = new();
    /// <summary>
    /// The running drain shared by concurrent ShutdownAsync callers; it is reset to null when that
    /// attempt ends, so a cancelled or failed drain can be retried by a later call.
    /// </summary>
    private Task? _shutdownTask;
    /// <summary>
    /// Volatile because CacheReleasedTerminalJob reads it outside _lifecycleGate.
    /// </summary>
    private volatile bool _shutdownStarted;
    /// <summary>
    /// 0 while live and 1 after Dispose; read with Volatile.Read so lookups outside the lock see
    /// the change.
    /// </summary>
    private int _disposed;

    public ActionJobRegistry(int capacity = DefaultCapacity)
    {
        if (capacity <= 0) throw new ArgumentOutOfRangeException(nameof(capacity));
        _capacity = capacity;
    }

    /// <summary>
    /// Returns null instead of throwing when the registry is disposed, the entry is missing or not
    /// matched to this caller, or it was released; a Dispose that lands after the first check
    /// surfaces as ObjectDisposedException from Resolve and is caught here.
    /// </summary>
    internal T? Observe<T>(string capabilityId, string actionId, string callerId, Func<ActionJobContext, T> observer)
        where T : class
    {
        if (Volatile.Read(ref _disposed) != 0) return null;
        ActionJobEntry? entry;
        try
        {
            entry = Resolve(capabilityId, actionId, callerId);
        }
        catch (ObjectDisposedException)
        {
            return null;
        }

        if (entry is null) return null;
        // The observer runs under the entry gate, so the entry cannot be released and its
        // cancellation source disposed while the observer reads the context.
        lock (entry.Gate) return entry.IsReleased ? null : observer(entry.Context);
    }

    /// <summary>
    /// Counts only committed entries; pending reservations are excluded here even though they take
    /// capacity.
    /// </summary>
    public int RegisteredJobCount => _entries.Values.Count(entry => entry.IsRegistered);

    /// <summary>
    /// Looks the entry up by action id alone, checks the caller exactly, and lets capabilityAllowed
    /// judge the stored capability id, so the caller need not supply it; a null or blank action id
    /// yields null.
    /// </summary>
    internal T? ObserveOperation<T>(
        string? actionId,
        string? callerId,
        Func<string, bool> capabilityAllowed,
        Func<ActionJobContext, T> observer)
        where T : class
    {
        actionId = actionId?.Trim() ?? string.Empty;
        callerId = callerId?.Trim() ?? string.Empty;
        if (Volatile.Read(ref _disposed) != 0 ||
            string.IsNullOrWhiteSpace(actionId) ||
            !_entries.TryGetValue(actionId, out var entry))
        {
            return null;
        }

        lock (entry.Gate)
        {
            return entry.IsRegistered &&
                !entry.IsReleased &&
                string.Equals(entry.CallerId, callerId, StringComparison.Ordinal) &&
                capabilityAllowed(entry.CapabilityId)
                    ? observer(entry.Context)
                    : null;
        }
    }

    /// <summary>
    /// True once every reservation and job has left _entries, which is the state Dispose requires.
    /// </summary>
    public bool IsDrained
    {
        get
        {
            lock (_lifecycleGate)
            {
                return _entries.IsEmpty;
            }
        }
    }

    /// <summary>Starts shutdown idempotently without waiting for job activity to settle.</summary>
    public void BeginShutdown()
    {
        lock (_lifecycleGate)
        {
            ThrowIfDisposed();
            BeginShutdownUnderLock();
        }
    }

    /// <summary>
    /// Returns one shared shutdown operation. It cancels every owned job and waits until every reservation commits
    /// or abandons and every job handler reports a terminal status. It never aborts already-entered work.
    /// </summary>
    public Task ShutdownAsync(CancellationToken cancellationToken)
    {
        lock (_lifecycleGate)
        {
            ThrowIfDisposed();
            BeginShutdownUnderLock();
            // With no entries the drain is already complete, and no task is stored.
            if (_entries.IsEmpty) return Task.CompletedTask;
            // Concurrent callers get the same task while it runs; the caller's token reaches only
            // the drain's own checks and delay, not Task.Run.
            return _shutdownTask ??= Task.Run(
                () => ShutdownAttemptAsync(cancellationToken),
                CancellationToken.None);
        }
    }

    private void BeginShutdownUnderLock()
    {
        // Set under _lifecycleGate, which TryBeginLaunch also takes before reading it, so no
        // launch can slip in after this point.
        _shutdownStarted = true;
        // Signals every entry's token, uncommitted reservations included; the handler-level Cancel
        // calls happen later in the drain.
        foreach (var entry in _entries.Values) TrySignalCancellation(entry.Cancellation);
    }

    /// <summary>
    /// Reserves one bounded owned job identity synchronously before launch. The registry owns the job's
    /// cancellation source.
    /// </summary>
    internal bool TryBeginLaunch(
        string capabilityId,
        IActionHandler handler,
        ActionInvocationContext invocationContext,
        out ActionJobLaunchReservation? reservation)
    {
        ArgumentNullException.ThrowIfNull(handler);
        ArgumentNullException.ThrowIfNull(invocationContext);
        lock (_lifecycleGate)
        {
            ThrowIfDisposed();
            if (_shutdownStarted)
                throw new InvalidOperationException("The action job registry cannot accept a launch after shutdown has begun.");
            // Frees room by releasing the oldest terminal jobs; if every entry is pending or still
            // running, the count stays full and the launch returns false.
            RemoveOldestTerminalJobsUntilCapacityAvailable();
            if (_entries.Count >= _capacity)
            {
                reservation = null;
                return false;
            }

            ActionJobEntry? entry;
            // Retries with a fresh id and cancellation source if TryAdd finds the id already
            // taken.
            do
            {
                var actionId = CreateActionId();
                var cancellation = new CancellationTokenSource();
                // The context carries both the invoking request's token and the job's own token,
                // which the registry signals on cancel or shutdown.
                var context = new ActionJobContext(
                    actionId,
                    invocationContext.CorrelationId,
                    invocationContext.DeadlineUtc,
                    DateTimeOffset.UtcNow,
                    invocationContext.CancellationToken,
                    cancellation.Token);
                entry = new ActionJobEntry(capabilityId, invocationContext.CallerId, handler, context, cancellation);
            } while (!_entries.TryAdd(entry.ActionId, entry));

            // Until the reservation is committed the entry is unregistered, so Resolve ignores it,
            // yet it still blocks the shutdown drain and Dispose.
            reservation = new ActionJobLaunchReservation(this, entry);
            return true;
        }
    }

    /// <summary>
    /// A terminal job returns its stored result without calling the handler again, so its reported
    /// status never changes after that point.
    /// </summary>
    internal ActionResult GetStatus(ActionStatusRequest request, string callerId)
    {
        var entry = Resolve(request.CapabilityId, request.ActionId, callerId);
        if (entry is null) return JobNotFound(request.CapabilityId);
        lock (entry.Gate)
        {
            if (entry.IsReleased) return JobNotFound(request.CapabilityId);
            // LastResult is non-null whenever IsTerminal is true, because CommitLaunch and
            // RecordUpdate set both together.
            if (entry.IsTerminal) return entry.LastResult!;

            var jobHandler = RequireJobHandler(entry);
            // Builds the request from the stored capability id, action id and context instead of
            // the caller's values, so the handler sees the canonical, trimmed ids.
            var result = jobHandler.GetStatus(new ActionStatusRequest
            {
                CapabilityId = entry.CapabilityId,
                ActionId = entry.ActionId,
                JobContext = entry.Context,
            });
            // RecordUpdate throws before touching the entry if the handler's result names another
            // capability or action id, or carries an invalid status.
            return RecordUpdate(entry, result, "status");
        }
    }

    internal ActionResult Cancel(ActionCancelRequest request, string callerId)
    {
        var entry = Resolve(request.CapabilityId, request.ActionId, callerId);
        if (entry is null) return JobNotFound(request.CapabilityId);
        lock (entry.Gate)
        {
            if (entry.IsReleased) return JobNotFound(request.CapabilityId);
            // A cancel request cannot overturn an already reported terminal status. This keeps public status stable.
            if (entry.IsTerminal || entry.CancellationRequested) return entry.LastResult!;

            // Set and propagate under the entry gate; a failed handler cancellation clears the request again.
            entry.CancellationRequested = true;
            TrySignalCancellation(entry.Cancellation);
            var jobHandler = RequireJobHandler(entry);
            ActionResult result;
            try
            {
                result = jobHandler.Cancel(new ActionCancelRequest
                {
                    CapabilityId = entry.CapabilityId,
                    ActionId = entry.ActionId,
                    JobContext = entry.Context,
                });
            }
            catch
            {
                // Clearing the flag lets a later Cancel or the shutdown drain call the handler
                // again; the job's token stays cancelled.
                entry.CancellationRequested = false;
                throw;
            }
            return RecordUpdate(entry, result, "cancel");
        }
    }

    /// <summary>
    /// Polls without a caller check until the job is terminal; if the entry is gone it falls back
    /// to the cached released result, and handler exceptions are retried while the entry is neither
    /// terminal nor released.
    /// </summary>
    internal async Task<ActionResult> WaitForTerminalAsync(string capabilityId, string actionId)
    {
        while (true)
        {
            var entry = ResolveOwned(capabilityId, actionId);
            if (entry is null)
            {
                if (TryGetReleasedTerminalJob(capabilityId, actionId, out var releasedResult))
                    return releasedResult;
                // Reached, for example, when a terminal job was evicted to free capacity before
                // shutdown, since only releases after shutdown began are cached.
                throw new InvalidOperationException("The registered action job disappeared before reaching a terminal state.");
            }

            try
            {
                lock (entry.Gate)
                {
                    if (entry.IsTerminal) return entry.LastResult!;
                    if (entry.IsReleased) throw new InvalidOperationException("The registered action job was released before reaching a terminal state.");
                    var handler = RequireJobHandler(entry);
                    var result = handler.GetStatus(new ActionStatusRequest
                    {
                        CapabilityId = entry.CapabilityId,
                        ActionId = entry.ActionId,
                        JobContext = entry.Context,
                    });
                    var recorded = RecordUpdate(entry, result, "execution lease status");
                    if (entry.IsTerminal) return recorded;
                }
            }
            catch (Exception) when (!entry.IsTerminal && !entry.IsReleased)
            {
                // Retry until the job's current status is known.
            }

            // No cancellation token is passed, so the loop ends only on a terminal result, a
            // release or an exception the filter lets through.
            await Task.Delay(ShutdownPollInterval).ConfigureAwait(false);
        }
    }

    public void Dispose()
    {
        lock (_lifecycleGate)
        {
            // A second Dispose does nothing.
            if (_disposed != 0) return;
            // Refuses while any entry remains, so no job or cancellation source is dropped while
            // still owned.
            if (!_entries.IsEmpty)
                throw new InvalidOperationException("The action job registry cannot be disposed while it still owns launch reservations or jobs. Call ShutdownAsync and await a successful drain first.");

            // After this, lookups throw ObjectDisposedException and the cached released results
            // are gone.
            _releasedTerminalJobs.Clear();
            Volatile.Write(ref _disposed, 1);
        }
    }

    private async Task ShutdownAttemptAsync(CancellationToken cancellationToken)
    {
        try
        {
            await DrainOwnedJobsAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            lock (_lifecycleGate) _shutdownTask = null;
        }
    }

    /// <summary>
    /// First asks every handler to cancel and releases entries already terminal; any cancel failure
    /// ends this attempt. Then it polls status each interval, releasing entries as they turn
    /// terminal, until the map is empty. An uncommitted reservation makes either phase throw until
    /// it is committed or disposed and a later attempt runs.
    /// </summary>
    private async Task DrainOwnedJobsAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var cancellationFailures = new List<Exception>();
        // A snapshot, so removals made during the loop do not disturb the enumeration.
        foreach (var entry in _entries.Values.ToArray())
        {
            try
            {
                RequestShutdownCancellation(entry);
            }
            catch (Exception exception)
            {
                cancellationFailures.Add(exception);
            }
            // Runs even after a failure for this entry, so terminal entries still leave the map.
            TryReleaseTerminalEntry(entry);
        }

        // One failure is rethrown as is; two or more come out together in a single
        // AggregateException.
        ThrowShutdownFailures(cancellationFailures);

        while (!_entries.IsEmpty)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var statusFailures = new List<Exception>();
            foreach (var entry in _entries.Values.ToArray())
            {
                try
                {
                    PollShutdownStatus(entry);
                }
                catch (Exception exception)
                {
                    statusFailures.Add(exception);
                }
                TryReleaseTerminalEntry(entry);
            }

            ThrowShutdownFailures(statusFailures);
            // Returns without waiting once the last entry has just been released.
            if (_entries.IsEmpty) return;
            // The delay honours the token, so a cancelled shutdown ends with
            // OperationCanceledException and the finally block clears the shared task.
            await Task.Delay(ShutdownPollInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Like Cancel but returns nothing and skips the handler once cancellation was already
    /// requested; a pending reservation still gets its token signalled before the throw.
    /// </summary>
    private static void RequestShutdownCancellation(ActionJobEntry entry)
    {
        lock (entry.Gate)
        {
            if (entry.IsReleased || entry.IsTerminal) return;
            TrySignalCancellation(entry.Cancellation);
            if (!entry.IsRegistered)
                throw new InvalidOperationException($"Action launch reservation '{entry.ActionId}' has not completed and cannot be released during shutdown.");
            if (entry.CancellationRequested) return;

            entry.CancellationRequested = true;
            var handler = RequireJobHandler(entry);
            ActionResult result;
            try
            {
                result = handler.Cancel(new ActionCancelRequest
                {
                    CapabilityId = entry.CapabilityId,
                    ActionId = entry.ActionId,
                    JobContext = entry.Context,
                });
            }
            catch
            {
                entry.CancellationRequested = false;
                throw;
            }

            RecordUpdate(entry, result, "shutdown cancellation");
        }
    }

    private static void PollShutdownStatus(ActionJobEntry entry)
    {
        lock (entry.Gate)
        {
            if (entry.IsReleased || entry.IsTerminal) return;
            if (!entry.IsRegistered)
                throw new InvalidOperationException($"Action launch reservation '{entry.ActionId}' has not completed and cannot be released during shutdown.");

            var handler = RequireJobHandler(entry);
            var result = handler.GetStatus(new ActionStatusRequest
            {
                CapabilityId = entry.CapabilityId,
                ActionId = entry.ActionId,
                JobContext = entry.Context,
            });
            RecordUpdate(entry, result, "shutdown status");
        }
    }

    /// <summary>
    /// Allowed after shutdown began, so a launch reserved earlier can still register and then be
    /// drained. Any failed check throws and leaves the entry unregistered in the map; the
    /// reservation keeps it, and its Dispose then removes it.
    /// </summary>
    private ActionResult CommitLaunch(ActionJobEntry entry, ActionResult result)
    {
        lock (_lifecycleGate)
        {
            ThrowIfDisposed();
            lock (entry.Gate)
            {
                if (entry.IsReleased)
                    throw new InvalidOperationException("The action launch reservation was released before it could be committed.");
                if (!result.RegistersActionJob)
                    throw new InvalidOperationException("Only an explicit asynchronous action launch can be registered as a job.");
                if (!string.Equals(result.Outcome, ActionOutcome.Success, StringComparison.Ordinal))
                    throw new InvalidOperationException("Only a successful asynchronous action launch can be registered as a job.");
                if (entry.Handler is not IActionJobHandler)
                    throw new InvalidOperationException($"Action handler '{entry.Handler.GetType().FullName}' launched a job but does not implement {nameof(IActionJobHandler)}.");
                ValidateUpdate(entry, result, "launch");

                entry.IsRegistered = true;
                entry.Status = result.Status;
                entry.LastResult = result;
                // A launch may already report a terminal status, which makes it eligible for
                // release straight away.
                entry.IsTerminal = ActionJobStatus.IsTerminal(result.Status);
                return result;
            }
        }
    }

    /// <summary>
    /// Reached only from the reservation's Dispose, which after a successful commit has no entry
    /// left to pass.
    /// </summary>
    private void AbandonLaunch(ActionJobEntry entry)
    {
        if (_entries.TryRemove(entry.ActionId, out var removed))
        {
            ReleaseRemovedEntry(removed);
        }
    }

    /// <summary>
    /// Trims all three values and requires a registered entry with an exact ordinal match of
    /// capability and caller, so another caller's job looks the same as an unknown id.
    /// </summary>
    private ActionJobEntry? Resolve(string? capabilityId, string? actionId, string? callerId)
    {
        ThrowIfDisposed();
        var normalizedCapability = capabilityId?.Trim() ?? string.Empty;
        var normalizedAction = actionId?.Trim() ?? string.Empty;
        var normalizedCaller = callerId?.Trim() ?? string.Empty;
        if (!_entries.TryGetValue(normalizedAction, out var entry) ||
            !entry.IsRegistered ||
            !string.Equals(entry.CapabilityId, normalizedCapability, StringComparison.Ordinal) ||
            !string.Equals(entry.CallerId, normalizedCaller, StringComparison.Ordinal))
        {
            return null;
        }

        return entry;
    }

    /// <summary>
    /// Same as Resolve but without the caller check, for WaitForTerminalAsync.
    /// </summary>
    private ActionJobEntry? ResolveOwned(string? capabilityId, string? actionId)
    {
        ThrowIfDisposed();
        var normalizedCapability = capabilityId?.Trim() ?? string.Empty;
        var normalizedAction = actionId?.Trim() ?? string.Empty;
        if (!_entries.TryGetValue(normalizedAction, out var entry) ||
            !entry.IsRegistered ||
            !string.Equals(entry.CapabilityId, normalizedCapability, StringComparison.Ordinal))
        {
            return null;
        }

        return entry;
    }

    private static IActionJobHandler RequireJobHandler(ActionJobEntry entry) =>
        entry.Handler as IActionJobHandler
        ?? throw new InvalidOperationException($"Registered action job handler '{entry.Handler.GetType().FullName}' does not implement {nameof(IActionJobHandler)}.");

    /// <summary>
    /// Validation runs first, so an invalid result leaves Status, LastResult and IsTerminal
    /// unchanged.
    /// </summary>
    private static ActionResult RecordUpdate(ActionJobEntry entry, ActionResult result, string operation)
    {
        ValidateUpdate(entry, result, operation);
        entry.Status = result.Status;
        entry.LastResult = result;
        entry.IsTerminal = ActionJobStatus.IsTerminal(result.Status);
        return result;
    }

    private static void ValidateUpdate(ActionJobEntry entry, ActionResult result, string operation)
    {
        ArgumentNullException.ThrowIfNull(result);
        if (!string.Equals(result.Provenance.CapabilityId, entry.CapabilityId, StringComparison.Ordinal)
            || !string.Equals(result.ActionId, entry.ActionId, StringComparison.Ordinal))
        {
            throw new InvalidOperationException($"Action job {operation} result does not match its registered capability and action ID.");
        }
        ActionJobStatus.Validate(result.Status, allowTerminal: true);
    }

    /// <summary>
    /// Each pass scans all entries and releases the one launched earliest. For example, with
    /// capacity 2, one terminal job and one running job, the terminal one is released, the count
    /// drops to 1 and the launch proceeds.
    /// </summary>
    private void RemoveOldestTerminalJobsUntilCapacityAvailable()
    {
        while (_entries.Count >= _capacity)
        {
            var candidate = _entries.Values
                .Where(entry => entry.IsRegistered && entry.IsTerminal)
                .OrderBy(entry => entry.Context.LaunchedAtUtc)
                .FirstOrDefault();
            if (candidate is null || !TryReleaseTerminalEntry(candidate)) return;
        }
    }

    /// <summary>
    /// Caches the result before removing the entry, so a waiter that misses the live entry finds
    /// the cached one.
    /// </summary>
    private bool TryReleaseTerminalEntry(ActionJobEntry entry)
    {
        lock (entry.Gate)
        {
            if (entry.IsReleased || !entry.IsRegistered || !entry.IsTerminal) return false;
            CacheReleasedTerminalJob(entry);
            if (!_entries.TryRemove(entry.ActionId, out var removed)) return false;
            ReleaseRemovedEntry(removed);
            return true;
        }
    }

    private void CacheReleasedTerminalJob(ActionJobEntry entry)
    {
        // Keep only terminal results that are released after shutdown has started.
        if (!_shutdownStarted || entry.LastResult is null) return;
        _releasedTerminalJobs[entry.ActionId] = new ReleasedTerminalJob(entry.CapabilityId, entry.LastResult);
    }

    /// <summary>
    /// The action id is trimmed for the lookup, and the cached capability id must match exactly.
    /// </summary>
    private bool TryGetReleasedTerminalJob(string capabilityId, string actionId, out ActionResult result)
    {
        var normalizedCapability = capabilityId?.Trim() ?? string.Empty;
        var normalizedAction = actionId?.Trim() ?? string.Empty;
        if (_releasedTerminalJobs.TryGetValue(normalizedAction, out var cached) &&
            string.Equals(cached.CapabilityId, normalizedCapability, StringComparison.Ordinal))
        {
            result = cached.Result;
            return true;
        }
        result = null!;
        return false;
    }

    private sealed record ReleasedTerminalJob(string CapabilityId, ActionResult Result);

    /// <summary>
    /// The handler's release hook runs before the entry is marked released and its cancellation
    /// source disposed; a second call does nothing.
    /// </summary>
    private static void ReleaseRemovedEntry(ActionJobEntry entry)
    {
        lock (entry.Gate)
        {
            if (entry.IsReleased) return;
            if (entry.Handler is IActionJobReleaseHandler releaseHandler) releaseHandler.ReleaseJob(entry.Context);
            entry.IsReleased = true;
            entry.Dispose();
        }
    }

    private static void ThrowShutdownFailures(IReadOnlyList<Exception> failures)
    {
        if (failures.Count == 0) return;
        // A single failure is rethrown with its original exception type.
        if (failures.Count == 1) ExceptionDispatchInfo.Capture(failures[0]).Throw();
        throw new AggregateException("One or more action jobs could not be drained.", failures);
    }

    private void ThrowIfDisposed()
    {
        if (Volatile.Read(ref _disposed) != 0) throw new ObjectDisposedException(nameof(ActionJobRegistry));
    }

    private static ActionResult JobNotFound(string? capabilityId) =>
        ActionResult.InvalidRequest(capabilityId?.Trim() ?? string.Empty, "Action job was not found for the requested capability.");

    /// <summary>
    /// "N" format gives 32 hex digits with no hyphens after the prefix.
    /// </summary>
    private static string CreateActionId() => "action-" + Guid.NewGuid().ToString("N");

    /// <summary>
    /// Cancel(false) runs all registered callbacks before reporting their exceptions; those, and
    /// ObjectDisposedException from an already disposed source, are swallowed here.
    /// </summary>
    private static void TrySignalCancellation(CancellationTokenSource source)
    {
        try { source.Cancel(false); }
        catch { /* Cancellation is a best-effort signal to the work. */ }
    }

    /// <summary>
    /// Flags move from unregistered reservation to registered, possibly terminal, then released;
    /// they are written under Gate, though Resolve, RegisteredJobCount and the eviction scan read
    /// some of them without it.
    /// </summary>
    internal sealed class ActionJobEntry : IDisposable
    {
        private int _disposed;

        internal ActionJobEntry(
            string capabilityId,
            string callerId,
            IActionHandler handler,
            ActionJobContext context,
            CancellationTokenSource cancellation)
        {
            CapabilityId = capabilityId;
            CallerId = callerId;
            Handler = handler;
            Context = context;
            Cancellation = cancellation;
        }

        internal object Gate { get; } = new();
        internal string CapabilityId { get; }
        internal string CallerId { get; }
        internal string ActionId => Context.ActionId;
        internal IActionHandler Handler { get; }
        internal ActionJobContext Context { get; }
        internal CancellationTokenSource Cancellation { get; }
        internal bool IsRegistered { get; set; }
        internal bool IsTerminal { get; set; }
        internal bool IsReleased { get; set; }
        internal bool CancellationRequested { get; set; }
        /// <summary>
        /// Mirrors the Status of LastResult.
        /// </summary>
        internal string? Status { get; set; }
        internal ActionResult? LastResult { get; set; }

        public void Dispose()
        {
            // Interlocked.Exchange makes sure the cancellation source is disposed once, however
            // many times Dispose is called.
            if (Interlocked.Exchange(ref _disposed, 1) == 0) Cancellation.Dispose();
        }
    }

    /// <summary>
    /// Single-use handle for one reserved entry: either Commit registers it, or Dispose removes it
    /// from the registry.
    /// </summary>
    internal sealed class ActionJobLaunchReservation : IDisposable
    {
        private readonly ActionJobRegistry _owner;
        private ActionJobEntry? _entry;

        internal ActionJobLaunchReservation(ActionJobRegistry owner, ActionJobEntry entry)
        {
            _owner = owner;
            _entry = entry;
        }

        /// <summary>
        /// Available until commit or disposal, so the handler can start its work with the job's id
        /// and tokens.
        /// </summary>
        internal ActionJobContext Context => _entry?.Context ?? throw new ObjectDisposedException(nameof(ActionJobLaunchReservation));

        internal ActionResult Commit(ActionResult result)
        {
            var entry = _entry ?? throw new ObjectDisposedException(nameof(ActionJobLaunchReservation));
            // If CommitLaunch throws, _entry is kept, so a later Dispose still abandons the entry.
            var committed = _owner.CommitLaunch(entry, result);
            _entry = null;
            return committed;
        }

        public void Dispose()
        {
            // Interlocked.Exchange makes concurrent Dispose calls abandon the entry only once, and
            // after a successful Commit this does nothing.
            var entry = Interlocked.Exchange(ref _entry, null);
            if (entry is not null) _owner.AbandonLaunch(entry);
        }
    }
}
