/*
 * Admits mutation requests behind an optional host approval and runs them one at a time, tracking
 * each as an entry whose status moves from a waiting state to a terminal one. Queue enforces total
 * and per-caller caps, registers the entry, starts its expiry timer and starts its background run.
 * RunAsync awaits the host decision, takes a single-slot semaphore and hands the execute delegate
 * a lease, through which the delegate must call TryBeginMutation before mutating. All entry state
 * and the lookup indexes are guarded by _gate, and Complete is the single place where an entry
 * becomes terminal, releasing quota and scheduling retention. Terminal entries stay readable
 * through TryGet until their five-minute retention passes or the retention cap evicts the oldest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AquaTwinAPI.ApiSurface.Authorization;

/// <summary>
/// Coordinates ordinary-user execution-preview approval before a mutation starts.
/// </summary>
public sealed class ExecutionApprovalCoordinator : IDisposable
{
    public const int DefaultCapacity = 128;
    public const int DefaultOwnerCapacity = 8;
    /// <summary>
    /// Number of terminal entries kept for lookup; beyond this, the oldest terminal entries are
    /// evicted before their five-minute retention runs out.
    /// </summary>
    public const int DefaultTerminalRetentionCapacity = 1024;

    /// <summary>
    /// A terminal entry's retention ticket in _expiry is due at CompletedAt plus this span.
    /// </summary>
    private static readonly TimeSpan TerminalRetention = TimeSpan.FromMinutes(5);
    private readonly IHostApprovalPort _hostApproval;
    private readonly Func<DateTimeOffset> _utcNow;
    private readonly int _capacity;
    private readonly int _ownerCapacity;
    private readonly int _terminalRetentionCapacity;
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by operation id; holds both active entries and retained terminal entries until
    /// RemoveTerminalEntry drops them.
    /// </summary>
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.Ordinal);
    /// <summary>
    /// Active entry count per caller id; a caller's key is removed instead of being set to zero, so
    /// a missing key means no active entries.
    /// </summary>
    private readonly Dictionary<string, int> _ownerCounts = new(StringComparer.Ordinal);
    /// <summary>
    /// Retention tickets ordered by time, then by operation id, so Min is the next one due; only
    /// Complete adds tickets here.
    /// </summary>
    private readonly SortedSet<ExpiryTicket> _expiry = new(ExpiryTicketComparer.Instance);
    /// <summary>
    /// Operation ids in the order entries became terminal, used to evict the oldest when the
    /// retention cap is exceeded.
    /// </summary>
    private readonly LinkedList<string> _terminalOrder = new();
    /// <summary>
    /// Single slot: at most one run holds it, from the wait in RunAsync until its MutationAdmission
    /// is disposed.
    /// </summary>
    private readonly SemaphoreSlim _executionGate = new(1, 1);
    private bool _accepting = true;
    /// <summary>
    /// Entries still holding quota; decremented only by ReleaseActiveQuota.
    /// </summary>
    private int _activeCount;
    private int _terminalCount;
    private bool _disposed;

    /// <summary>
    /// Combined size of the expiry and terminal-order indexes, showing whether they shrink as
    /// entries are removed.
    /// </summary>
    internal int AuxiliaryIndexCount
    {
        get
        {
            lock (_gate)
            {
                return _expiry.Count + _terminalOrder.Count;
            }
        }
    }

    /// <summary>
    /// Falls back to DenyHostApprovalPort.Instance when no port is given, and uses the system clock
    /// and the default capacities.
    /// </summary>
    public ExecutionApprovalCoordinator(IHostApprovalPort? hostApproval = null)
        : this(
            hostApproval ?? DenyHostApprovalPort.Instance,
            () => DateTimeOffset.UtcNow,
            DefaultCapacity,
            DefaultOwnerCapacity,
            DefaultTerminalRetentionCapacity)
    {
    }

    /// <summary>
    /// Every deadline check, completion time and retention time reads the clock through utcNow.
    /// </summary>
    internal ExecutionApprovalCoordinator(
        IHostApprovalPort hostApproval,
        Func<DateTimeOffset> utcNow,
        int capacity,
        int ownerCapacity,
        int terminalRetentionCapacity = DefaultTerminalRetentionCapacity)
    {
        _hostApproval = hostApproval ?? throw new ArgumentNullException(nameof(hostApproval));
        _utcNow = utcNow ?? throw new ArgumentNullException(nameof(utcNow));
        if (capacity <= 0) throw new ArgumentOutOfRangeException(nameof(capacity));
        // A per-caller cap above the total cap could never be reached; for example, capacity 4
        // with ownerCapacity 5 throws.
        if (ownerCapacity <= 0 || ownerCapacity > capacity) throw new ArgumentOutOfRangeException(nameof(ownerCapacity));
        if (terminalRetentionCapacity <= 0) throw new ArgumentOutOfRangeException(nameof(terminalRetentionCapacity));
        _capacity = capacity;
        _ownerCapacity = ownerCapacity;
        _terminalRetentionCapacity = terminalRetentionCapacity;
    }

    /// <summary>
    /// True when no entry has a background run still in progress; retained terminal entries with
    /// finished tasks count as drained.
    /// </summary>
    public bool IsDrained
    {
        get
        {
            lock (_gate)
            {
                return _entries.Values.All(entry => entry.Task is null || entry.Task.IsCompleted);
            }
        }
    }

    /// <summary>
    /// Returns the initial snapshot, whose status is waitingForUserApproval or waitingForExecution
    /// depending on RequiresHostApproval.
    /// </summary>
    internal ExecutionApprovalSnapshot Queue(ExecutionApprovalRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.ExecutionPreview);
        ArgumentNullException.ThrowIfNull(request.Execute);
        ArgumentNullException.ThrowIfNull(request.ClassifyResult);
        var now = _utcNow();
        // Rejected before the lock is taken, with the same exception type as the capacity refusals
        // below.
        if (request.ExpiresAt <= now)
        {
            throw new ExecutionApprovalCapacityException("The execution preview expired before approval could be queued.");
        }

        Entry entry;
        lock (_gate)
        {
            ThrowIfDisposed();
            // Drops terminal entries whose retention has run out; this does not change
            // _activeCount, because terminal entries have already released their quota.
            RemoveExpired(now);
            if (!_accepting)
            {
                throw new ExecutionApprovalCapacityException("The execution approval authority is stopping.");
            }

            if (_activeCount >= _capacity)
            {
                throw new ExecutionApprovalCapacityException("Execution approval capacity is occupied.");
            }

            // Blank identifiers throw ArgumentException here, inside the lock but before any state
            // is changed.
            var callerId = NormalizeRequired(request.CallerId, nameof(request.CallerId));
            var resourceKey = NormalizeRequired(request.ResourceKey, nameof(request.ResourceKey));
            // A missing key leaves ownerActiveCount at 0.
            _ownerCounts.TryGetValue(callerId, out var ownerActiveCount);
            if (ownerActiveCount >= _ownerCapacity)
            {
                throw new ExecutionApprovalCapacityException("Execution approval capacity is occupied for this caller.");
            }

            var operationId = "approval-" + Guid.NewGuid().ToString("N");
            var cancellation = new CancellationTokenSource();
            // Uses the same now that passed the check above, so the value is positive; for
            // example, ExpiresAt 30 s after now gives a 30 s timer.
            var remaining = request.ExpiresAt - now;
            entry = new Entry(
                operationId,
                NormalizeRequired(request.AuthorizationScope, nameof(request.AuthorizationScope)),
                callerId,
                resourceKey,
                request.ExecutionPreview,
                request.ExpiresAt,
                cancellation,
                request.RequiresHostApproval,
                request.Execute,
                request.ClassifyResult);
            _entries.Add(operationId, entry);
            _activeCount++;
            _ownerCounts[callerId] = ownerActiveCount + 1;
            // Both tasks are started while _gate is held, after the entry is already in _entries;
            // any of their code that touches state takes _gate itself and waits until Queue
            // releases it.
            entry.ExpiryTask = ExpireAsync(entry, remaining);
            entry.Task = Task.Run(() => RunAsync(entry));
        }

        // The snapshot is taken after the lock is released, so it may already show progress made
        // by the background run.
        return Snapshot(entry);
    }

    /// <summary>
    /// Finds the entry only if the operation id, scope, caller and resource all match after
    /// trimming; any mismatch gives the same Missing result as an unknown id.
    /// </summary>
    internal bool TryGet(
        string authorizationScope,
        string callerId,
        string resourceKey,
        string operationId,
        out ExecutionApprovalSnapshot snapshot)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            // Retention is purged first, so a terminal entry past its five minutes is reported as
            // Missing.
            RemoveExpired(_utcNow());
            if (!_entries.TryGetValue(operationId?.Trim() ?? string.Empty, out var entry) ||
                !string.Equals(entry.AuthorizationScope, authorizationScope?.Trim(), StringComparison.Ordinal) ||
                !string.Equals(entry.CallerId, callerId?.Trim(), StringComparison.Ordinal) ||
                !string.Equals(entry.ResourceKey, resourceKey?.Trim(), StringComparison.Ordinal))
            {
                snapshot = ExecutionApprovalSnapshot.Missing(operationId);
                return false;
            }

            snapshot = Snapshot(entry);
            return true;
        }
    }

    /// <summary>
    /// Uses the same four-way match as TryGet, but does not purge expired retention first.
    /// </summary>
    internal bool TryCancel(
        string authorizationScope,
        string callerId,
        string resourceKey,
        string operationId,
        out ExecutionApprovalSnapshot snapshot)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            if (!_entries.TryGetValue(operationId?.Trim() ?? string.Empty, out var entry) ||
                !string.Equals(entry.AuthorizationScope, authorizationScope?.Trim(), StringComparison.Ordinal) ||
                !string.Equals(entry.CallerId, callerId?.Trim(), StringComparison.Ordinal) ||
                !string.Equals(entry.ResourceKey, resourceKey?.Trim(), StringComparison.Ordinal))
            {
                snapshot = ExecutionApprovalSnapshot.Missing(operationId);
                return false;
            }

            // A terminal entry is returned unchanged.
            if (!ExecutionApprovalStatus.IsTerminal(entry.Status))
            {
                // After mutation start the token is left alone; the flag reaches the running
                // delegate through the lease's IsCancellationRequested, and the final status still
                // comes from the classifier.
                if (entry.MutationStarted)
                {
                    entry.CancellationRequested = true;
                    entry.Message = "Cancellation requested while mutation is owned; await downstream native terminal truth.";
                }
                else
                {
                    // Setting the flag before cancelling makes RunAsync report cancelled rather
                    // than expired, even when the deadline has also passed.
                    entry.CancellationRequested = true;
                    entry.Cancellation.Cancel();
                }
            }

            snapshot = Snapshot(entry);
            return true;
        }
    }

    /// <summary>
    /// Stops further Queue calls and cancels each entry whose mutation has not started, without
    /// waiting for the runs.
    /// </summary>
    public void BeginShutdown()
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            BeginShutdownUnderLock();
        }
    }

    /// <summary>
    /// Collects the unfinished runs under the lock, then waits outside it, because those runs must
    /// take _gate to complete.
    /// </summary>
    public async Task ShutdownAsync(CancellationToken cancellationToken)
    {
        Task[] activeTasks;
        lock (_gate)
        {
            ThrowIfDisposed();
            BeginShutdownUnderLock();
            activeTasks = _entries.Values
                .Select(entry => entry.Task)
                .Where(task => task is not null && !task.IsCompleted)
                .Cast<Task>()
                .ToArray();
        }

        if (activeTasks.Length == 0)
        {
            return;
        }

        // The token only stops this wait; the runs themselves keep going.
        await Task.WhenAll(activeTasks).WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    private void BeginShutdownUnderLock()
    {
        _accepting = false;
        // Entries already mutating are not cancelled; they end through their execute delegate and
        // classifier.
        foreach (var entry in _entries.Values.Where(entry => !ExecutionApprovalStatus.IsTerminal(entry.Status) && !entry.MutationStarted))
        {
            entry.CancellationRequested = true;
            entry.Cancellation.Cancel();
        }
    }

    /// <summary>
    /// Calling it again does nothing; it throws instead of disposing while any run is unfinished,
    /// since runs still use the token sources and the semaphore.
    /// </summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            if (_entries.Values.Any(entry => entry.Task is not null && !entry.Task.IsCompleted))
            {
                throw new InvalidOperationException("Execution approval authority cannot be disposed while operations are active.");
            }

            // Covers retained terminal entries as well; entries removed earlier had their sources
            // disposed in RemoveTerminalEntry.
            foreach (var entry in _entries.Values)
            {
                entry.Cancellation.Dispose();
                entry.ExpiryTimerCancellation.Dispose();
            }

            _entries.Clear();
            _ownerCounts.Clear();
            _terminalOrder.Clear();
            _expiry.Clear();
            _executionGate.Dispose();
            _disposed = true;
        }
    }

    /// <summary>
    /// Each path ends in a terminal status set by Complete, or returns early because the entry is
    /// already terminal.
    /// </summary>
    private async Task RunAsync(Entry entry)
    {
        MutationAdmission? admission = null;
        try
        {
            if (entry.RequiresHostApproval)
            {
                // Awaited outside the lock with the entry's token, so cancellation, expiry or
                // shutdown can abort the host call.
                var decision = await _hostApproval.RequestApprovalAsync(new HostApprovalRequest
                {
                    ApprovalOperationId = entry.OperationId,
                    ExecutionPreview = entry.ExecutionPreview,
                    CancellationToken = entry.Cancellation.Token
                }).ConfigureAwait(false);
                lock (_gate)
                {
                    if (ExecutionApprovalStatus.IsTerminal(entry.Status))
                    {
                        return;
                    }

                    // Checked before the decision, so an approval that arrives after cancellation,
                    // shutdown or the deadline does not proceed.
                    if (entry.Cancellation.IsCancellationRequested || !_accepting || _utcNow() >= entry.ExpiresAt)
                    {
                        // An explicit cancel wins over the deadline: with CancellationRequested
                        // set, the status is cancelled even after ExpiresAt.
                        var expired = (entry.Expired || _utcNow() >= entry.ExpiresAt) && !entry.CancellationRequested;
                        Complete(
                            entry,
                            expired ? "expired" : "cancelled",
                            expired
                                ? "Execution approval expired before mutation started."
                                : "Execution approval was cancelled before mutation started.");
                        return;
                    }

                    // A null decision is treated as a denial.
                    if (decision is null || !decision.IsApproved)
                    {
                        Complete(entry, "denied", decision?.Message ?? "Host approval was denied.");
                        return;
                    }

                    entry.Status = "waitingForExecution";
                    entry.Message = "Host approval granted; waiting for the generation execution lease.";
                }
            }

            // The wait for the slot is cancellable by the entry's token, so an expired or
            // cancelled entry stops waiting and lands in the OperationCanceledException handler.
            await _executionGate.WaitAsync(entry.Cancellation.Token).ConfigureAwait(false);
            // Wrapping the slot at once makes the finally block release it on every exit,
            // including the early returns below.
            admission = new MutationAdmission(_executionGate);
            lock (_gate)
            {
                if (ExecutionApprovalStatus.IsTerminal(entry.Status))
                {
                    return;
                }

                // Re-checked because the entry may have expired or been cancelled while waiting;
                // here the status is expired whenever the Expired flag is set.
                if (entry.Cancellation.IsCancellationRequested || entry.Expired || !_accepting)
                {
                    Complete(
                        entry,
                        entry.Expired ? "expired" : "cancelled",
                        entry.Expired
                            ? "Execution approval expired before mutation started."
                            : "Execution approval was cancelled before mutation started.");
                    return;
                }

                entry.Status = "executing";
                entry.Message = "Generation execution lease acquired; final validation is running.";
            }

            // The slot stays held while the delegate runs, until it calls ReleaseAdmission or the
            // finally block disposes the admission.
            var mutationLease = new MutationLease(this, entry, admission);
            var result = await entry.Execute(mutationLease).ConfigureAwait(false);
            var completion = entry.ClassifyResult(result);
            // A nonterminal status from the classifier is turned into an exception and recorded as
            // failed by the general handler.
            if (!ExecutionApprovalStatus.IsTerminal(completion.Status))
            {
                throw new InvalidOperationException("Execution result classifier returned a nonterminal status.");
            }

            lock (_gate)
            {
                Complete(entry, completion.Status, completion.Message, result);
            }
        }
        catch (OperationCanceledException) when (entry.Cancellation.IsCancellationRequested)
        {
            lock (_gate)
            {
                // Reported as expired only if the deadline passed and no explicit cancel was
                // requested; otherwise cancelled.
                var expired = (entry.Expired || _utcNow() >= entry.ExpiresAt) && !entry.CancellationRequested;
                Complete(
                    entry,
                    expired ? "expired" : "cancelled",
                    expired
                        ? "Execution approval expired before mutation started."
                        : "Execution approval was cancelled before a terminal result was produced.");
            }
        }
        catch (Exception ex)
        {
            lock (_gate)
            {
                // Any other exception, including one thrown by the execute delegate after mutation
                // started, ends the entry as failed with the exception's message.
                Complete(entry, "failed", "Execution failed after approval: " + ex.Message);
            }
        }
        finally
        {
            // Releases the slot at most once, so a prior ReleaseAdmission call does not cause a
            // second release.
            admission?.Dispose();
        }
    }

    /// <summary>
    /// Called with _gate held; the first terminal status wins and later calls change nothing.
    /// </summary>
    private void Complete(
        Entry entry,
        string status,
        string message,
        object? result = null)
    {
        if (ExecutionApprovalStatus.IsTerminal(entry.Status))
        {
            return;
        }

        entry.Status = status;
        entry.Message = message;
        entry.Result = result;
        entry.CompletedAt = _utcNow();
        // Cancelling the timer source makes ExpireAsync return without marking the entry expired.
        entry.ExpiryTimerCancellation.Cancel();
        ReleaseActiveQuota(entry);
        _terminalCount++;
        // The node is stored so that RemoveTerminalEntry can unlink it without searching the list.
        entry.TerminalOrderNode = _terminalOrder.AddLast(entry.OperationId);
        // An entry completed at minute 0 gets a retention ticket due at minute 5.
        var retentionExpiry = entry.CompletedAt.Value.Add(TerminalRetention);
        entry.RetentionTicket = new ExpiryTicket(entry.OperationId, retentionExpiry);
        _expiry.Add(entry.RetentionTicket);
        // With a cap of 1024, the 1025th retained terminal entry evicts the oldest one at once.
        TrimRetainedTerminals();
    }

    /// <summary>
    /// Called with _gate held; pops due tickets from the front and stops at the first one not yet
    /// due, discarding tickets whose entry is gone, not terminal, or holds a different ticket.
    /// </summary>
    private void RemoveExpired(DateTimeOffset now)
    {
        while (_expiry.Count > 0 && _expiry.Min!.ExpiresAt <= now)
        {
            var ticket = _expiry.Min!;
            _expiry.Remove(ticket);
            if (!_entries.TryGetValue(ticket.OperationId, out var entry))
            {
                continue;
            }

            if (!ExecutionApprovalStatus.IsTerminal(entry.Status) || entry.RetentionTicket != ticket)
            {
                continue;
            }

            RemoveTerminalEntry(entry);
        }
    }

    /// <summary>
    /// The only transition into MutationStarted, so it succeeds at most once per entry, and only
    /// while intake is open, no cancel or expiry has happened and the deadline has not passed.
    /// </summary>
    private bool TryBeginMutation(Entry entry, out string failureReason)
    {
        lock (_gate)
        {
            if (ExecutionApprovalStatus.IsTerminal(entry.Status) || entry.MutationStarted)
            {
                failureReason = "Execution approval is no longer available for mutation start.";
                return false;
            }

            if (!_accepting || entry.CancellationRequested || entry.Expired || entry.Cancellation.IsCancellationRequested || _utcNow() >= entry.ExpiresAt)
            {
                failureReason = "Execution approval was cancelled or expired before mutation start.";
                return false;
            }

            entry.MutationStarted = true;
            // From here on, TryCancel, shutdown and the expiry timer no longer cancel this entry's
            // token.
            entry.ExpiryTimerCancellation.Cancel();
            entry.Message = "Host approval granted; host mutation started.";
            failureReason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Lets the delegate expose an interim result while the status is still executing, so snapshots
    /// show it before completion.
    /// </summary>
    private void PublishRunningResult(Entry entry, object result)
    {
        ArgumentNullException.ThrowIfNull(result);
        lock (_gate)
        {
            if (ExecutionApprovalStatus.IsTerminal(entry.Status) || !entry.MutationStarted)
            {
                throw new InvalidOperationException(
                    "A running execution result can be published only after the host mutation starts and before it reaches terminal state.");
            }

            // Complete later replaces this with the final result passed to the classifier.
            entry.Result = result;
            entry.Message = "Host mutation is active; downstream operation identity is available.";
        }
    }

    /// <summary>
    /// ActiveQuotaHeld makes this run once per entry; for example, a caller count of 1 removes the
    /// key, and a count of 3 becomes 2.
    /// </summary>
    private void ReleaseActiveQuota(Entry entry)
    {
        if (!entry.ActiveQuotaHeld)
        {
            return;
        }

        entry.ActiveQuotaHeld = false;
        _activeCount--;
        if (_ownerCounts.TryGetValue(entry.CallerId, out var ownerCount))
        {
            if (ownerCount <= 1)
            {
                _ownerCounts.Remove(entry.CallerId);
            }
            else
            {
                _ownerCounts[entry.CallerId] = ownerCount - 1;
            }
        }
    }

    /// <summary>
    /// Evicts from the oldest end until the count is within the cap or the list is empty.
    /// </summary>
    private void TrimRetainedTerminals()
    {
        while (_terminalCount > _terminalRetentionCapacity && _terminalOrder.Count > 0)
        {
            var operationId = _terminalOrder.First!.Value;
            if (_entries.TryGetValue(operationId, out var entry) && ExecutionApprovalStatus.IsTerminal(entry.Status))
            {
                // RemoveTerminalEntry unlinks this node, so the loop moves on to the next one.
                RemoveTerminalEntry(entry);
            }
            else
            {
                // Ids whose entry is missing or not terminal are only dropped from the list.
                _terminalOrder.RemoveFirst();
            }
        }
    }

    /// <summary>
    /// A second call for the same entry returns at once, because the dictionary removal fails.
    /// </summary>
    private void RemoveTerminalEntry(Entry entry)
    {
        if (!_entries.Remove(entry.OperationId))
        {
            return;
        }

        if (ExecutionApprovalStatus.IsTerminal(entry.Status)) _terminalCount--;
        if (entry.TerminalOrderNode is not null)
        {
            _terminalOrder.Remove(entry.TerminalOrderNode);
            entry.TerminalOrderNode = null;
        }

        if (entry.RetentionTicket is not null)
        {
            _expiry.Remove(entry.RetentionTicket);
            entry.RetentionTicket = null;
        }

        entry.Cancellation.Dispose();
        entry.ExpiryTimerCancellation.Dispose();
    }

    /// <summary>
    /// Waits for the remaining time unless Complete or TryBeginMutation cancels the timer source
    /// first; when the timer fires, only entries still waiting are marked expired.
    /// </summary>
    private async Task ExpireAsync(Entry entry, TimeSpan remaining)
    {
        try
        {
            await Task.Delay(remaining, entry.ExpiryTimerCancellation.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (entry.ExpiryTimerCancellation.IsCancellationRequested)
        {
            return;
        }

        var cancel = false;
        lock (_gate)
        {
            if (!ExecutionApprovalStatus.IsTerminal(entry.Status) && !entry.MutationStarted)
            {
                entry.Expired = true;
                entry.Message = "Execution approval expired before mutation started.";
                cancel = true;
            }
        }

        // The token is cancelled after the lock is released, so callbacks it runs synchronously do
        // not execute while _gate is held.
        if (cancel)
        {
            entry.Cancellation.Cancel();
        }
    }

    /// <summary>
    /// Copies the current fields; CallerId is not included.
    /// </summary>
    private static ExecutionApprovalSnapshot Snapshot(Entry entry)
    {
        return new ExecutionApprovalSnapshot
        {
            OperationId = entry.OperationId,
            AuthorizationScope = entry.AuthorizationScope,
            ResourceKey = entry.ResourceKey,
            Status = entry.Status,
            Message = entry.Message,
            ExpiresAt = entry.ExpiresAt,
            ExecutionPreview = entry.ExecutionPreview,
            Result = entry.Result
        };
    }

    /// <summary>
    /// Null, empty or whitespace-only input throws ArgumentException naming the parameter.
    /// </summary>
    private static string NormalizeRequired(string? value, string parameterName)
    {
        var normalized = value?.Trim() ?? string.Empty;
        if (normalized.Length == 0) throw new ArgumentException("A non-empty value is required.", parameterName);
        return normalized;
    }

    private void ThrowIfDisposed()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(ExecutionApprovalCoordinator));
    }

    /// <summary>
    /// Handle passed to the execute delegate; each member works on this one entry and takes the
    /// coordinator's _gate where it reads state.
    /// </summary>
    private sealed class MutationLease : IExecutionMutationLease
    {
        private readonly ExecutionApprovalCoordinator _owner;
        private readonly Entry _entry;
        private readonly MutationAdmission _admission;

        internal MutationLease(
            ExecutionApprovalCoordinator owner,
            Entry entry,
            MutationAdmission admission)
        {
            _owner = owner;
            _entry = entry;
            _admission = admission;
        }

        /// <summary>
        /// Cancelled by pre-mutation cancellation, expiry and shutdown; after mutation start only
        /// IsCancellationRequested signals a later TryCancel.
        /// </summary>
        public CancellationToken CancellationToken => _entry.Cancellation.Token;
        public bool IsCancellationRequested
        {
            get
            {
                lock (_owner._gate)
                {
                    return _entry.CancellationRequested;
                }
            }
        }

        public bool TryBeginMutation(out string failureReason)
        {
            return _owner.TryBeginMutation(_entry, out failureReason);
        }

        public void PublishRunningResult(object result) => _owner.PublishRunningResult(_entry, result);

        /// <summary>
        /// Lets the delegate free the single slot early, once mutation has started and a running
        /// result has been published, so the next entry can proceed while this one finishes.
        /// </summary>
        public void ReleaseAdmission()
        {
            lock (_owner._gate)
                if (!_entry.MutationStarted || _entry.Result is null)
                    throw new InvalidOperationException("Workflow admission can be released only after authorized job publication.");
            // Disposed outside the lock; the later dispose in RunAsync's finally block then does
            // nothing.
            _admission.Dispose();
        }
    }

    private sealed class MutationAdmission : IDisposable
    {
        private SemaphoreSlim? semaphore;

        internal MutationAdmission(SemaphoreSlim semaphore)
        {
            this.semaphore = semaphore;
        }

        public void Dispose()
        {
            // Interlocked.Exchange makes the release happen exactly once, even across concurrent
            // or repeated Dispose calls.
            Interlocked.Exchange(ref semaphore, null)?.Release();
        }
    }

    /// <summary>
    /// Two tickets with the same id and time compare equal, so the sorted set holds at most one of
    /// them.
    /// </summary>
    private sealed record ExpiryTicket(string OperationId, DateTimeOffset ExpiresAt);

    private sealed class ExpiryTicketComparer : IComparer<ExpiryTicket>
    {
        internal static ExpiryTicketComparer Instance { get; } = new();

        /// <summary>
        /// Ties on time are broken by ordinal operation id, so distinct entries due at the same
        /// moment both stay in the SortedSet; nulls sort first.
        /// </summary>
        public int Compare(ExpiryTicket? left, ExpiryTicket? right)
        {
            if (ReferenceEquals(left, right)) return 0;
            if (left is null) return -1;
            if (right is null) return 1;
            var byExpiry = left.ExpiresAt.CompareTo(right.ExpiresAt);
            return byExpiry != 0 ? byExpiry : string.CompareOrdinal(left.OperationId, right.OperationId);
        }
    }

    /// <summary>
    /// Apart from construction, its settable members are changed only while the coordinator's _gate
    /// is held.
    /// </summary>
    private sealed class Entry
    {
        internal Entry(
            string operationId,
            string authorizationScope,
            string callerId,
            string resourceKey,
            ExecutionPreviewEnvelope executionPreview,
            DateTimeOffset expiresAt,
            CancellationTokenSource cancellation,
            bool requiresHostApproval,
            Func<IExecutionMutationLease, Task<object?>> execute,
            Func<object?, ExecutionApprovalCompletion> classifyResult)
        {
            OperationId = operationId;
            AuthorizationScope = authorizationScope;
            CallerId = callerId;
            ResourceKey = resourceKey;
            ExecutionPreview = executionPreview;
            ExpiresAt = expiresAt;
            Cancellation = cancellation;
            ExpiryTimerCancellation = new CancellationTokenSource();
            RequiresHostApproval = requiresHostApproval;
            Execute = execute;
            ClassifyResult = classifyResult;
            // Entries that skip host approval go straight to waiting for the execution slot.
            Status = requiresHostApproval
                ? "waitingForUserApproval"
                : "waitingForExecution";
            Message = requiresHostApproval
                ? "Waiting for host approval."
                : "Execution automatically approved by automation policy; waiting for the generation execution lease.";
        }

        internal string OperationId { get; }
        internal string AuthorizationScope { get; }
        internal string CallerId { get; }
        internal string ResourceKey { get; }
        internal ExecutionPreviewEnvelope ExecutionPreview { get; }
        internal DateTimeOffset ExpiresAt { get; }
        internal CancellationTokenSource Cancellation { get; }
        internal CancellationTokenSource ExpiryTimerCancellation { get; }
        internal bool RequiresHostApproval { get; }
        internal Func<IExecutionMutationLease, Task<object?>> Execute { get; }
        internal Func<object?, ExecutionApprovalCompletion> ClassifyResult { get; }
        /// <summary>
        /// Starts true because Queue counts every entry against both caps when adding it.
        /// </summary>
        internal bool ActiveQuotaHeld { get; set; } = true;
        internal string Status { get; set; }
        internal string Message { get; set; }
        internal bool CancellationRequested { get; set; }
        internal bool Expired { get; set; }
        internal bool MutationStarted { get; set; }
        internal DateTimeOffset? CompletedAt { get; set; }
        internal object? Result { get; set; }
        internal Task? Task { get; set; }
        internal Task? ExpiryTask { get; set; }
        internal LinkedListNode<string>? TerminalOrderNode { get; set; }
        internal ExpiryTicket? RetentionTicket { get; set; }
    }
}

/// <summary>
/// Defaults require host approval, execute with a null result and classify that result as
/// completed; ExpiresAt defaults to DateTimeOffset.MinValue, so Queue rejects the request as
/// expired unless it is set.
/// </summary>
internal sealed class ExecutionApprovalRequest
{
    public string AuthorizationScope { get; init; } = string.Empty;
    public string CallerId { get; init; } = string.Empty;
    public string ResourceKey { get; init; } = string.Empty;
    public ExecutionPreviewEnvelope ExecutionPreview { get; init; } = new();
    public DateTimeOffset ExpiresAt { get; init; }
    public bool RequiresHostApproval { get; init; } = true;
    public Func<IExecutionMutationLease, Task<object?>> Execute { get; init; } = _ => Task.FromResult<object?>(null);
    public Func<object?, ExecutionApprovalCompletion> ClassifyResult { get; init; } = _ => ExecutionApprovalCompletion.Completed(null);
}
