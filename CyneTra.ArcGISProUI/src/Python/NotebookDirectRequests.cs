/*
 * Runs notebook requests against the application ports on background tasks and keeps an
 * observation of each, keyed by caller and request ID, so a caller can later poll status, fetch
 * the result or cancel. A caller first gets a Binding from CreateBinding, which retires earlier
 * bindings. Invoke then either answers an observation on an existing entry, or deduplicates the
 * request by digest, checks its sequence and capacity, and starts Execute. Execute records a
 * terminal state and either caches a read body under a byte budget or keeps a receipt ID so the
 * result can be recovered from the binding's receipts. Shared state is guarded by _gate, and
 * background tasks are tracked in _work. StopAsync cancels outstanding requests and waits for that
 * work, and IsDrained reports when the stop has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CyveVel.Agent.Contracts;

namespace CyneTra.ArcGISProUI.Python;

internal sealed class NotebookDirectRequests
{
    private readonly AquaTwinApplicationPorts _ports;
    private readonly PythonRequestReceipts _receipts;
    private readonly Func<DateTimeOffset> _clock;
    /// <summary>
    /// Cap on queued or running requests other than cancel_action, which has its own single slot.
    /// </summary>
    private readonly int _maximumPending;
    /// <summary>
    /// Cap on retained observations across all bindings; cancel_action may exceed it by one.
    /// </summary>
    private readonly int _maximumEntries;
    /// <summary>
    /// Counts retired bindings that are still draining as well as the current one.
    /// </summary>
    private readonly int _maximumBindings;
    /// <summary>
    /// Byte budget for cached read bodies as measured by Size; a body larger than this is not
    /// cached.
    /// </summary>
    private readonly long _maximumReadBytes;
    private readonly TimeSpan _retention;
    /// <summary>
    /// Bytes currently held in Entry.Body across all entries, kept in step by Cache and Evict.
    /// </summary>
    private long _readBytes;
    /// <summary>
    /// Requests accepted by Invoke whose Execute task has not finished, cancel_action included.
    /// </summary>
    private int _pending;
    private int _cancellations;
    private bool _stopping;
    /// <summary>
    /// Non-null once StopAsync has run; later calls return this same task.
    /// </summary>
    private Task? _stop;
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by caller ID rather than by Binding, so a new binding for the same caller can still
    /// observe entries of a retired binding until that binding is drained.
    /// </summary>
    private readonly Dictionary<(string, string), Entry> _entries = new();
    private readonly List<Binding> _bindings = new();
    /// <summary>
    /// Completion tasks of background work, which StopAsync awaits and IsDrained counts; each is
    /// added under the lock before its task starts, so a stop snapshot cannot miss it.
    /// </summary>
    private readonly HashSet<Task> _work = new();

    internal NotebookDirectRequests(
        AquaTwinApplicationPorts ports,
        PythonRequestReceipts receipts,
        int maximumPending = 4,
        int maximumEntries = 8192,
        int maximumBindings = 8,
        long maximumReadBytes = 33554432L,
        TimeSpan? retention = null,
        Func<DateTimeOffset>? clock = null)
    {
        // Zero pending, entries or bindings would refuse every request; a read budget of 0 is
        // accepted and then only empty bodies can be cached.
        if (!(maximumPending >= 1 && maximumEntries >= 1 && maximumBindings >= 1) || maximumReadBytes < 0L)
            throw new ArgumentOutOfRangeException(nameof(maximumPending));
        _ports = ports;
        _receipts = receipts;
        _maximumPending = maximumPending;
        _maximumEntries = maximumEntries;
        _maximumBindings = maximumBindings;
        _maximumReadBytes = maximumReadBytes;
        _retention = retention ?? TimeSpan.FromMinutes(15d);
        // The injectable clock drives retention and the order of eviction and trimming.
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Registers a new receipt run for the caller and makes the returned binding the only
    /// non-retired one, while earlier bindings are retired and stopped in the background;
    /// contextStamp defaults to the generation.
    /// </summary>
    internal Binding CreateBinding(string generation, string caller, Func<bool> current, string? contextStamp = null)
    {
        Binding binding;
        lock (_gate)
        {
            // Purges first so that drained bindings free capacity: a retired binding whose action
            // session's Completion succeeded and which owns no queued or running entry loses its
            // entries and its slot.
            Binding[] drained = _bindings
                .Where(item => item.Retired && item.Actions.Completion.IsCompletedSuccessfully &&
                    !_entries.Values.Any(entry => entry.Owner == item && entry.State is "queued" or "running"))
                .ToArray();
            foreach (Binding old in drained)
            {
                foreach ((string, string) key in _entries.Where(pair => pair.Value.Owner == old).Select(pair => pair.Key).ToArray())
                {
                    Evict(_entries[key]);
                    _entries.Remove(key);
                }
                _bindings.Remove(old);
            }
            // Because retired bindings still draining count toward the cap, rebinding repeatedly
            // while old work runs ends in host_busy.
            if (_stopping || _bindings.Count >= _maximumBindings)
                throw new NotebookDirectException("host_busy", "The notebook binding capacity is exhausted for this host generation.", "not_submitted");
            Binding[] previous = _bindings.Where(item => !item.Retired).ToArray();
            // Registering before anything is marked retired means that if RegisterRun throws, the
            // previous binding stays current.
            PythonRunReceipts receipts = _receipts.RegisterRun(generation, caller, contextStamp ?? generation);
            foreach (Binding item in previous) item.Retired = true;
            binding = new Binding(generation, caller, current, receipts, _ports.Actions);
            _bindings.Add(binding);
            // Retirement is scheduled under the lock after the new binding is added, so its
            // completion is already in _work when StopAsync takes a snapshot.
            foreach (Binding item in previous) RetireUnderLock(item);
        }
        return binding;
    }

    /// <summary>
    /// Cancels every entry owned by the retired binding and stops its action session off the lock;
    /// failures are swallowed so the tracked completion always finishes.
    /// </summary>
    private void RetireUnderLock(Binding old)
    {
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _work.Add(completion.Task);
        Task.Run(async () =>
        {
            try
            {
                Entry[] entries;
                lock (_gate)
                {
                    // Entries are copied under the lock and cancelled outside it, because
                    // CancellationTokenSource.Cancel runs registered callbacks synchronously.
                    entries = _entries.Values.Where(entry => entry.Owner == old).ToArray();
                }
                foreach (Entry entry in entries)
                {
                    try
                    {
                        // If Execute has already disposed this source, Cancel throws
                        // ObjectDisposedException; that exception is ignored.
                        entry.Cancellation.Cancel();
                    }
                    catch (Exception)
                    {
                    }
                }
                await old.Actions.StopAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The task is removed before completion is signalled, so _work no longer holds it
                // when an awaiter resumes.
                lock (_gate)
                {
                    _work.Remove(completion.Task);
                }
                completion.TrySetResult(true);
            }
        });
    }

    /// <summary>
    /// Handles one notebook call without waiting. Observation operations read an existing entry;
    /// any other operation is deduplicated by request ID, checked, started in the background, and
    /// answered with a pending status.
    /// </summary>
    internal NotebookDirectResult Invoke(Binding binding, NotebookDirectRequest request)
    {
        // A contended lock is reported as host_busy instead of blocking the caller.
        if (!Monitor.TryEnter(_gate))
            throw new NotebookDirectException("host_busy", "Notebook request observations are busy.", "not_submitted");
        try
        {
            EnsureCurrent(binding);
            // Expiring bodies first means no observation returns a result older than the retention
            // period.
            ExpireBodies();
            if (request.Operation is "request_status" or "request_result" or "cancel_request")
            {
                // The target is looked up by caller ID, so entries from this caller's retired
                // bindings can still be found.
                if (!_entries.TryGetValue((binding.CallerId, request.TargetRequestId), out Entry? target))
                    throw new NotebookDirectException("request_not_found", "No request observation exists for this notebook binding.", "indeterminate");
                if (request.Operation == "cancel_request" && target.Request.Operation == "cancel_action")
                    throw new NotebookDirectException("unsupported_operation", "An owned business cancellation cannot be withdrawn. Observe its result instead.", "not_submitted");
                // Only live work can be cancelled; cancelling a finished request just returns its
                // status.
                if (request.Operation == "cancel_request" && target.State is "queued" or "running")
                {
                    target.CancellationRequested = true;
                    // The token is cancelled on a background task so that cancellation callbacks
                    // do not run while _gate is held.
                    SignalCancellationUnderLock(target);
                }
                return request.Operation == "request_result" ? Result(target) : Status(target);
            }

            // The digest covers every field except RequestId, including Sequence, so a retry has
            // to resend the same sequence to be recognised as the same work. Arguments are
            // base64-encoded so their raw bytes are compared.
            byte[] digest = SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(new
            {
                request.Sequence,
                request.Operation,
                request.CapabilityId,
                request.HostKind,
                Arguments = Convert.ToBase64String(request.Arguments.Utf8Json.ToArray()),
                request.Discovery,
                request.ConfirmationToken,
                request.ActionId,
                request.InteractionId,
                request.ElementId
            }));
            var key = (binding.CallerId, request.RequestId);
            // A known ID with a matching digest returns the stored observation instead of running
            // again: a pending status, the stored error, or the retained body.
            if (_entries.TryGetValue(key, out Entry? existing))
            {
                if (!CryptographicOperations.FixedTimeEquals(existing.Digest, digest))
                    throw new NotebookDirectException("request_conflict", "The request ID already identifies different work.", "not_submitted");
                return Result(existing);
            }
            // Sequences start at 1 and must strictly increase per binding. For example, once
            // sequence 5 is accepted, a new ID carrying 5 or 3 is rejected. Since this check
            // follows the ID lookup, a retry of a trimmed entry ends here and is not run again.
            if (request.Sequence < 1L || request.Sequence <= binding.Sequence)
                throw new NotebookDirectException("request_expired", "This request sequence was already passed. Its operation was not replayed; inspect a retained result or preserve the uncertainty.", "indeterminate");
            // Trimming runs before the capacity check so that expired or surplus completed
            // observations make room.
            TrimObservations(binding);
            bool cancellation = request.Operation == "cancel_action";
            // At most one cancel_action runs at a time, and it does not count against
            // maximumPending. It may also exceed the entry and per-binding caps by one. With
            // maximumPending 4 and four reads running, another read is refused, but a
            // cancel_action is accepted if none is running.
            if ((cancellation ? _cancellations >= 1 : _pending - _cancellations >= _maximumPending) ||
                _entries.Count >= _maximumEntries + (cancellation ? 1 : 0) ||
                binding.Count >= 1024 + (cancellation ? 1 : 0))
                throw new NotebookDirectException("host_busy", "Notebook request capacity is full. Observe existing work first. Mutation receipt capacity lasts for the binding; preserve results before changing project or restarting Pro.", "not_submitted");

            var entry = new Entry(binding, request, digest);
            _entries.Add(key, entry);
            binding.Count++;
            _pending++;
            // The sequence advances only after every check passes, so a refused request does not
            // use up its number.
            Volatile.Write(ref binding.Sequence, request.Sequence);
            if (request.Operation == "cancel_action") _cancellations++;
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _work.Add(completion.Task);
            Task.Run(async () =>
            {
                try
                {
                    await Execute(entry).ConfigureAwait(false);
                }
                finally
                {
                    // Counters are released in the same lock scope that removes the work, so
                    // capacity and drain state change together.
                    lock (_gate)
                    {
                        _pending--;
                        if (request.Operation == "cancel_action") _cancellations--;
                        _work.Remove(completion.Task);
                    }
                    completion.TrySetResult(true);
                }
            });
            // The caller gets a pending status at once and reads the outcome later through
            // request_status or request_result.
            return Status(entry, true);
        }
        finally
        {
            Monitor.Exit(_gate);
        }
    }

    /// <summary>
    /// Schedules at most one background Cancel per entry, however many cancel_request calls arrive.
    /// </summary>
    private void SignalCancellationUnderLock(Entry entry)
    {
        if (entry.CancellationScheduled) return;
        entry.CancellationScheduled = true;
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _work.Add(completion.Task);
        Task.Run(() =>
        {
            try
            {
                try
                {
                    entry.Cancellation.Cancel();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                lock (_gate)
                {
                    _work.Remove(completion.Task);
                }
                completion.TrySetResult(true);
            }
        });
    }

    /// <summary>
    /// Runs one accepted request to a terminal state of completed, cancelled or indeterminate, with
    /// ErrorCode and ErrorOutcome set for failures, then strips the request's payload.
    /// </summary>
    private async Task Execute(Entry entry)
    {
        NotebookDirectRequest request = entry.Request;
        try
        {
            lock (_gate)
            {
                // If a cancel arrived while the request was queued, or the binding went stale, the
                // request ends before anything is dispatched, and its outcome is not_submitted.
                if (entry.CancellationRequested) throw new OperationCanceledException();
                EnsureCurrent(entry.Owner);
                entry.State = "running";
            }
            // The scope receives the currency check, the token and a callback. When invoked, the
            // callback re-checks cancellation and currency under the lock and sets Entered; after
            // that, failures are reported as indeterminate rather than not_submitted.
            using (new NotebookDispatchScope(() => Current(entry.Owner), entry.Cancellation.Token, () =>
            {
                lock (_gate)
                {
                    if (entry.CancellationRequested) throw new OperationCanceledException();
                    EnsureCurrent(entry.Owner);
                    entry.Entered = true;
                }
            }))
            {
                bool interaction = request.Operation is "open_interaction" or "interaction_state"
                    or "set_interaction_element" or "invoke_interaction_element";
                using (interaction ? new NotebookDirectInvocation() : null)
                {
                    AquaTwinPythonActionSession actions = entry.Owner.Actions;
                    // Payload passed to operations that produce receipts; unlike the digest, it
                    // leaves out Sequence and Discovery.
                    byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(new
                    {
                        request.Operation,
                        request.CapabilityId,
                        Arguments = Convert.ToBase64String(request.Arguments.Utf8Json.ToArray()),
                        request.ConfirmationToken,
                        request.ActionId,
                        request.InteractionId,
                        request.ElementId,
                        request.HostKind
                    });
                    PythonReceiptSnapshot? receipt = null;
                    NotebookDirectResult? body = null;
                    // Queries yield a body directly. Preview, run, cancel and the interaction
                    // mutations yield a receipt, whose result Body later recovers from the
                    // binding's receipts.
                    switch (request.Operation)
                    {
                        case "project_status":
                            body = new NotebookDirectResult(await actions.ProjectStatusAsync(request.RequestId, _ports.ProjectStatus).ConfigureAwait(false), null);
                            break;
                        case "capabilities":
                            body = new NotebookDirectResult(await actions.DiscoverAsync(request.RequestId, _ports.Capabilities, request.Discovery).ConfigureAwait(false), null);
                            break;
                        case "read":
                            body = new NotebookDirectResult(await actions.ReadAsync(request.RequestId, _ports.Reads, new ReadCapabilityCommand(request.CapabilityId, request.Arguments)).ConfigureAwait(false), null);
                            break;
                        case "read_content":
                            // The Reads port is cast to IReadApplicationContentPort; if it does
                            // not implement that interface, the cast throws and the entry ends
                            // with host_error.
                            ApplicationReadResult content = await actions.ReadContentAsync(request.RequestId, (IReadApplicationContentPort)_ports.Reads, new ReadCapabilityCommand(request.CapabilityId, request.Arguments)).ConfigureAwait(false);
                            body = new NotebookDirectResult(content.Json, content.ImageAttachment) { IsContent = true };
                            break;
                        case "preview_action":
                            receipt = await actions.PreviewAsync(request.RequestId, bytes, new ActionPreviewCommand(request.CapabilityId, request.Arguments)).ConfigureAwait(false);
                            break;
                        case "run_action":
                            receipt = await actions.RunAsync(request.RequestId, bytes, new ActionRunCommand(request.CapabilityId, request.ConfirmationToken, request.Arguments)).ConfigureAwait(false);
                            break;
                        case "action_status":
                            body = new NotebookDirectResult(await actions.StatusAsync(request.RequestId, new ActionStatusCommand(request.CapabilityId, request.ActionId)).ConfigureAwait(false), null);
                            break;
                        case "cancel_action":
                            receipt = await actions.CancelAsync(request.RequestId, bytes, new ActionCancelCommand(request.CapabilityId, request.ActionId)).ConfigureAwait(false);
                            break;
                        case "open_interaction":
                            receipt = await actions.OpenInteractionAsync(request.RequestId, bytes, _ports.Interactions, new OpenInteractionCommand(request.CapabilityId, request.HostKind, request.Arguments)).ConfigureAwait(false);
                            break;
                        case "interaction_state":
                            body = new NotebookDirectResult(await actions.InteractionStateAsync(request.RequestId, _ports.Interactions, new InteractionStateCommand(request.InteractionId)).ConfigureAwait(false), null);
                            break;
                        case "set_interaction_element":
                            receipt = await actions.SetInteractionElementAsync(request.RequestId, bytes, _ports.Interactions, new SetInteractionElementCommand(request.InteractionId, request.ElementId, request.Arguments)).ConfigureAwait(false);
                            break;
                        case "invoke_interaction_element":
                            receipt = await actions.InvokeInteractionElementAsync(request.RequestId, bytes, _ports.Interactions, new InvokeInteractionElementCommand(request.InteractionId, request.ElementId, request.Arguments)).ConfigureAwait(false);
                            break;
                        default:
                            throw new NotebookDirectException("unsupported_operation", "Unsupported notebook operation.", "not_submitted");
                    }
                    lock (_gate)
                    {
                        if (receipt != null)
                        {
                            entry.ReceiptRequestId = receipt.RequestId;
                            if (receipt.State != "completed")
                            {
                                // A receipt that did not complete counts as cancelled only if
                                // cancellation was requested before Entered was set; otherwise it
                                // is unknown whether the mutation took effect.
                                entry.State = entry.CancellationRequested && !entry.Entered ? "cancelled" : "indeterminate";
                                entry.ErrorCode = entry.State == "cancelled" ? "request_cancelled" : "operation_indeterminate";
                                entry.ErrorOutcome = entry.State == "cancelled" ? "not_submitted" : "indeterminate";
                            }
                            else entry.State = "completed";
                        }
                        else
                        {
                            entry.State = "completed";
                            // Every query case sets body, and those cases are the only ones that
                            // leave receipt null.
                            Cache(entry, body!);
                        }
                        // CompletedAt starts the retention clock and orders both body eviction and
                        // trimming.
                        entry.CompletedAt = _clock();
                    }
                }
            }
        }
        catch (Exception error)
        {
            lock (_gate)
            {
                // Only an OperationCanceledException raised before Entered is a clean
                // cancellation. Any other error becomes indeterminate, its code comes from the
                // exception type, and its outcome depends only on Entered.
                bool cancelled = error is OperationCanceledException && !entry.Entered;
                entry.State = cancelled ? "cancelled" : "indeterminate";
                entry.ErrorCode = cancelled ? "request_cancelled" : error switch
                {
                    NotebookDirectException direct => direct.Code,
                    PythonReceiptException receiptError => receiptError.Code,
                    _ => "host_error"
                };
                entry.ErrorOutcome = entry.Entered ? "indeterminate" : "not_submitted";
                entry.CompletedAt = _clock();
            }
        }
        finally
        {
            // The source is disposed without holding the lock; concurrent Cancel calls catch the
            // resulting exception.
            entry.Cancellation.Dispose();
            lock (_gate)
            {
                // Arguments, tokens and identifiers are dropped once the request finishes.
                // RequestId, Operation and Sequence remain for status output and cancel checks,
                // and the stored digest still guards the ID.
                entry.Request = entry.Request with
                {
                    Arguments = new ApplicationJsonPayload(Encoding.UTF8.GetBytes("{}")),
                    ConfirmationToken = null,
                    Discovery = null,
                    ActionId = null,
                    InteractionId = null,
                    ElementId = null,
                    HostKind = null,
                    CapabilityId = ""
                };
            }
        }
    }

    /// <summary>
    /// A binding is current only while the host is not stopping, the binding is not retired, and
    /// its own predicate returns true.
    /// </summary>
    private bool Current(Binding binding) => !_stopping && !binding.Retired && binding.IsCurrent();

    private void EnsureCurrent(Binding binding)
    {
        if (!Current(binding))
            throw new NotebookDirectException("stale_context", "The notebook binding is no longer current.", "not_submitted");
    }

    private static long Size(NotebookDirectResult value) => value.Json.ByteLength + (value.Image?.ByteLength ?? 0);

    /// <summary>
    /// Stores a read body within the byte budget by evicting the oldest cached bodies first. For
    /// example, with a 32 MiB budget already holding 30 MiB, a 5 MiB body evicts the oldest bodies
    /// until at most 27 MiB remain.
    /// </summary>
    private void Cache(Entry entry, NotebookDirectResult body)
    {
        long size = Size(body);
        if (size > _maximumReadBytes) return;
        // The entry being cached has no body yet and no CompletedAt, so storing it never evicts
        // its own body.
        foreach (Entry cached in _entries.Values.Where(item => item.Body != null).OrderBy(item => item.CompletedAt))
        {
            if (_readBytes + size <= _maximumReadBytes) break;
            Evict(cached);
        }
        entry.Body = body;
        _readBytes += size;
    }

    /// <summary>
    /// Releases only the body and its byte count; the entry stays, and its status now reports
    /// resultExpired.
    /// </summary>
    private void Evict(Entry entry)
    {
        if (entry.Body != null)
        {
            _readBytes -= Size(entry.Body);
            entry.Body = null;
        }
    }

    /// <summary>
    /// Drops the bodies of entries that completed at least _retention ago; the entries themselves
    /// stay until TrimObservations removes them.
    /// </summary>
    private void ExpireBodies()
    {
        foreach (Entry entry in _entries.Values)
        {
            if (entry.CompletedAt is { } completed && _clock() - completed >= _retention) Evict(entry);
        }
    }

    /// <summary>
    /// Removes completed observations oldest first. Every expired one goes; beyond that, it removes
    /// entries until the total is below maximumEntries, and removes this binding's own entries
    /// until its count is below 1024. Queued and running entries are never removed, so capacity can
    /// stay full.
    /// </summary>
    private void TrimObservations(Binding binding)
    {
        foreach (KeyValuePair<(string, string), Entry> pair in _entries
            .Where(pair => pair.Value.CompletedAt.HasValue)
            .OrderBy(pair => pair.Value.CompletedAt)
            .ToArray())
        {
            Entry entry = pair.Value;
            bool expired = _clock() - entry.CompletedAt!.Value >= _retention;
            if (!expired && _entries.Count < _maximumEntries && (binding.Count < 1024 || entry.Owner != binding))
                continue;
            Evict(entry);
            _entries.Remove(pair.Key);
            // The owner's count is decremented even for a retired owner, so the per-binding cap
            // reflects the entries still retained.
            entry.Owner.Count--;
        }
    }

    /// <summary>
    /// Returns the retained result, or null when it is gone. Expired entries give null, query
    /// results come from Body, and receipt results are recovered from the owner's receipts. A
    /// receipt that cannot be recovered right now raises host_busy, and a receipt error is treated
    /// as an expired result.
    /// </summary>
    private NotebookDirectResult? Body(Entry entry)
    {
        if (entry.CompletedAt is { } completed && _clock() - completed >= _retention) return null;
        if (entry.ReceiptRequestId == null) return entry.Body;
        try
        {
            if (!entry.Owner.Receipts.TryRecover(entry.ReceiptRequestId, out PythonReceiptSnapshot snapshot))
                throw new NotebookDirectException("host_busy", "The original receipt is being updated; observe it again later.", "indeterminate");
            return snapshot.Result == null ? null : new NotebookDirectResult(snapshot.Result, null);
        }
        catch (PythonReceiptException)
        {
            return null;
        }
    }

    /// <summary>
    /// Builds the JSON status. A completed request with no retrievable body reports resultExpired,
    /// and a newly accepted entry is marked pending even if its task has already moved on.
    /// </summary>
    private NotebookDirectResult Status(Entry entry, bool pending = false)
    {
        bool available = entry.State == "completed" && Body(entry) != null;
        var status = new NotebookDirectResult(JsonSerializer.SerializeToUtf8Bytes(new
        {
            State = entry.State == "completed" && !available ? "resultExpired" : entry.State,
            entry.Request.RequestId,
            entry.Request.Operation,
            ResultAvailable = available,
            entry.CancellationRequested
        }));
        status.IsPending = pending || entry.State is "queued" or "running";
        return status;
    }

    /// <summary>
    /// Returns a pending status for live work and rethrows the stored code and outcome for failed
    /// work. Otherwise it returns the body, or throws result_expired if the body is gone; no
    /// request is run again.
    /// </summary>
    private NotebookDirectResult Result(Entry entry)
    {
        if (entry.State is "queued" or "running") return Status(entry, true);
        if (entry.ErrorCode != null)
            throw new NotebookDirectException(entry.ErrorCode, "The request did not produce a recoverable business result. Inspect request_status; do not resubmit an uncertain mutation.", entry.ErrorOutcome);
        return Body(entry) ?? throw new NotebookDirectException("result_expired", "The original result body is no longer retained. No operation was replayed.", "indeterminate");
    }

    /// <summary>
    /// The first call marks the host stopping, which makes every binding stale and blocks new
    /// bindings, and flags live entries as cancellation requested. It returns a task that cancels
    /// all tokens, stops every binding's action session and waits for tracked work; later calls
    /// return that same task.
    /// </summary>
    internal Task StopAsync()
    {
        lock (_gate)
        {
            if (_stop != null) return _stop;
            _stopping = true;
            foreach (Entry entry in _entries.Values.Where(item => item.State is "queued" or "running"))
                entry.CancellationRequested = true;
            return _stop = Task.Run(async () =>
            {
                Binding[] bindings;
                Task[] work;
                Entry[] entries;
                lock (_gate)
                {
                    bindings = _bindings.ToArray();
                    work = _work.ToArray();
                    entries = _entries.Values.ToArray();
                }
                foreach (Entry entry in entries)
                {
                    try
                    {
                        entry.Cancellation.Cancel();
                    }
                    catch (Exception)
                    {
                    }
                }
                // A synchronous throw from StopAsync becomes a faulted task, so WhenAll still
                // waits for the other sessions.
                Task[] stops = bindings.Select(binding =>
                {
                    try
                    {
                        return binding.Actions.StopAsync();
                    }
                    catch (Exception exception)
                    {
                        return Task.FromException(exception);
                    }
                }).ToArray();
                // Work added after the snapshot is not awaited here, which is why IsDrained also
                // requires _work to be empty. If a session stop fails, this task faults and
                // IsDrained stays false.
                await Task.WhenAll(stops.Concat(work)).ConfigureAwait(false);
            });
        }
    }

    internal bool IsDrained
    {
        get
        {
            lock (_gate)
            {
                return (_stop?.IsCompletedSuccessfully ?? false) && _work.Count == 0;
            }
        }
    }

    /// <summary>
    /// Connection of one notebook caller for a given generation: its own receipt run and action
    /// session, a retired flag, the number of entries it owns, and the highest sequence it has
    /// accepted.
    /// </summary>
    internal sealed class Binding
    {
        internal readonly string Generation;
        internal readonly string CallerId;
        internal readonly Func<bool> IsCurrent;
        internal readonly PythonRunReceipts Receipts;
        internal readonly AquaTwinPythonActionSession Actions;
        internal bool Retired;
        /// <summary>
        /// Number of entries retained for this binding; Invoke caps it at 1024, or 1025 for
        /// cancel_action.
        /// </summary>
        internal int Count;
        /// <summary>
        /// Highest accepted sequence; it starts at 0, so the first request needs sequence 1 or
        /// more.
        /// </summary>
        internal long Sequence;

        internal Binding(string generation, string caller, Func<bool> current, PythonRunReceipts receipts, IActionApplicationPort actions)
        {
            Generation = generation;
            CallerId = caller;
            IsCurrent = current;
            Receipts = receipts;
            // Each binding gets its own action session over the shared action port and this
            // binding's receipts.
            Actions = new AquaTwinPythonActionSession(actions, receipts, null);
        }
    }

    /// <summary>
    /// Mutable observation of one request; its fields other than the token source are read and
    /// written under _gate.
    /// </summary>
    private sealed class Entry
    {
        internal readonly Binding Owner;
        internal NotebookDirectRequest Request;
        internal readonly byte[] Digest;
        /// <summary>
        /// Set once dispatch has been entered; from then on, a failure means the operation may have
        /// taken effect.
        /// </summary>
        internal bool Entered;
        internal bool CancellationRequested;
        /// <summary>
        /// Ensures that only one background Cancel is scheduled for this entry.
        /// </summary>
        internal bool CancellationScheduled;
        internal DateTimeOffset? CompletedAt;
        internal NotebookDirectResult? Body;
        internal string? ReceiptRequestId;
        internal string? ErrorCode;
        internal readonly CancellationTokenSource Cancellation = new();
        /// <summary>
        /// Moves from queued to running, then to completed, cancelled or indeterminate.
        /// </summary>
        internal string State = "queued";
        internal string ErrorOutcome = "indeterminate";

        internal Entry(Binding owner, NotebookDirectRequest request, byte[] digest)
        {
            Owner = owner;
            Request = request;
            Digest = digest;
        }
    }
}
