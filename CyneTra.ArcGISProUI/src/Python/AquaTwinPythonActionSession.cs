/*
 * Brokers a Python script's calls into the host's action, read, project-status, capability and
 * interaction ports for one script run. Calls that go through Start reserve a receipt under the
 * lock, run the port call on the thread pool, record success or failure on the receipt, and return
 * its snapshot; a repeated request id joins the running task or returns the stored receipt.
 * Read-style calls go through ObserveReadAsync, which runs at most four at a time. A successful
 * run_action registers the launched action as a child, and a background loop polls it until a
 * terminal status, following one approval-to-result id remap. StopAsync stops admitting work,
 * requests cancellation of unsettled children, and completes Completion once pending calls, reads
 * and children have drained.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using CyveVel.Agent.Contracts;
using AquaTwinAPI.ApiSurface.Actions;
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI.Python
{
    /// <summary>
    /// _pending, _children, _observations, _accepting, _stopping and the Child fields are read and
    /// written under _gate; port calls run outside it.
    /// </summary>
    internal sealed class AquaTwinPythonActionSession
    {
        private readonly IActionApplicationPort _actions;
        private readonly PythonRunReceipts _receipts;
        /// <summary>
        /// Set once by StopAsync; child monitors read it on each poll and then request cancellation
        /// of their child.
        /// </summary>
        private bool _stopping;
        /// <summary>
        /// Optional; when null, nested dispatch is unsupported and Context passes a null
        /// HostExecutionScope.
        /// </summary>
        private readonly CyneTra.AssetModule.Scripts.ScriptRunCoordinator.ExecutionScope _executionScope;
        private readonly object _gate = new();
        /// <summary>
        /// Cancelled by StopAsync and linked into the token of every non-cancel Start call;
        /// disposed when FinishStopAsync ends.
        /// </summary>
        private readonly CancellationTokenSource _stop = new();
        /// <summary>
        /// Maps receipt id to its in-flight task, so a duplicate reservation for a receipt still
        /// running awaits the same task instead of getting an unfinished snapshot.
        /// </summary>
        private readonly Dictionary<string, Task<PythonReceiptSnapshot>> _pending =
            new(System.StringComparer.Ordinal);
        /// <summary>
        /// Keyed by capability and the action id first returned by run_action; entries are never
        /// removed, so FinishStopAsync can wait on every child ever launched.
        /// </summary>
        private readonly Dictionary<(string Capability, string Id), Child> _children = new();
        /// <summary>
        /// In-flight read tasks; ObserveReadAsync keeps this at four or fewer and FinishStopAsync
        /// waits for them.
        /// </summary>
        private readonly HashSet<Task> _observations = new();
        /// <summary>
        /// Continuations run asynchronously so awaiters of Completion do not run inline inside
        /// FinishStopAsync.
        /// </summary>
        private readonly TaskCompletionSource<bool> _completion =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Cleared only by StopAsync; afterwards Start admits only calls passing allowStopping,
        /// which here means internal child cancellations.
        /// </summary>
        private bool _accepting = true;

        internal AquaTwinPythonActionSession(
            IActionApplicationPort actions,
            PythonRunReceipts receipts,
            CyneTra.AssetModule.Scripts.ScriptRunCoordinator.ExecutionScope executionScope = null)
        {
            _actions = actions ?? throw new System.ArgumentNullException(nameof(actions));
            _receipts = receipts ?? throw new System.ArgumentNullException(nameof(receipts));
            _executionScope = executionScope;
        }

        internal bool IsAccepting { get { lock (_gate) return _accepting; } }
        internal Task Completion => _completion.Task;

        /// <summary>
        /// Preview carries no action id, so Start reserves it through Reserve under the
        /// preview_action operation.
        /// </summary>
        internal Task<PythonReceiptSnapshot> PreviewAsync(
            string requestId,
            byte[] validatedRequest,
            ActionPreviewCommand command)
            => Start(requestId, "preview_action", validatedRequest, command.CapabilityId, null,
                token => _actions.PreviewAsync(command, Context(requestId), token));

        /// <summary>
        /// run_action is the only operation whose successful result registers a monitored child.
        /// </summary>
        internal Task<PythonReceiptSnapshot> RunAsync(
            string requestId,
            byte[] validatedRequest,
            ActionRunCommand command)
            => Start(requestId, "run_action", validatedRequest, command.CapabilityId, null,
                token => _actions.RunAsync(command, Context(requestId), token));

        /// <summary>
        /// Feeding the result to ObserveChild lets a script's own status poll remap or settle a
        /// tracked child before the monitor loop sees it.
        /// </summary>
        internal Task<ApplicationJsonResult> StatusAsync(string requestId, ActionStatusCommand command) =>
            ObserveReadAsync(async () =>
            {
                // The token comes from NotebookDispatchScope, not from _stop, so StopAsync does
                // not cancel reads; FinishStopAsync waits for them instead.
                var result = await _actions.GetStatusAsync(command, Context(requestId),
                        NotebookDispatchScope.Token)
                    .ConfigureAwait(false);
                ObserveChild(command.CapabilityId, command.ActionId, result);
                return result;
            });

        internal Task<ApplicationJsonResult> ProjectStatusAsync(
            string requestId,
            IProjectStatusApplicationPort status) => ObserveReadAsync(async () =>
            {
                NotebookDispatchScope.BeforePort();
                return await status.GetCurrentProjectStatusAsync(Context(requestId), NotebookDispatchScope.Token).ConfigureAwait(false);
            });

        internal Task<ApplicationJsonResult> DiscoverAsync(
            string requestId,
            ICapabilityApplicationPort capabilities,
            CapabilityDiscoveryCommand command) => ObserveReadAsync(async () =>
            {
                NotebookDispatchScope.BeforePort();
                return await capabilities.DiscoverCapabilitiesAsync(command, Context(requestId), NotebookDispatchScope.Token).ConfigureAwait(false);
            });

        internal Task<ApplicationJsonResult> ReadAsync(
            string requestId,
            IReadApplicationPort reads,
            ReadCapabilityCommand command)
            => ObserveReadAsync(async () =>
            {
                // The previous callback is saved so finally can restore it; only the two named
                // capability ids install a per-request writer, and other reads keep writing stages
                // to whatever callback was already set.
                System.Action<string> diagnosticPrevious =
                    CyneTra.AssetModule.Service.NotebookReadDiagnostics.Current.Value;
                bool riskRead =
                    command.CapabilityId == "asset.risk.updateContext.read";
                if (riskRead || command.CapabilityId == "asset.digitalTwin.rows.read")
                {
                    CyneTra.AssetModule.Service.NotebookReadDiagnostics.Current.Value =
                        stage => AquaTwinPythonDiagnostics.WriteMct(
                            "read",
                            requestId,
                            stage);
                }
                try
                {
                    // Any read that is not the risk-context read reports the
                    // digital_twin_rows_begin stage.
                    CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write(
                        riskRead ? "risk_context_read_begin" :
                        "digital_twin_rows_begin");
                    ApplicationJsonResult result = await reads.ReadAsync(
                        command,
                        Context(requestId),
                        NotebookDispatchScope.Token).ConfigureAwait(false);
                    CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write(
                        "original_read_complete");
                    return result;
                }
                catch (System.Exception)
                {
                    // The stage is recorded and the exception rethrown, so ObserveReadAsync faults
                    // the returned task with it.
                    CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write(
                        "original_read_error");
                    throw;
                }
                finally
                {
                    // Restoring in finally keeps the per-request writer from staying in place for
                    // later reads on the same flow, on success and failure alike.
                    CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write(
                        "original_read_settled");
                    CyneTra.AssetModule.Service.NotebookReadDiagnostics.Current.Value =
                        diagnosticPrevious;
                }
            });

        /// <summary>
        /// Same admission and read path as ReadAsync, but returns the content result and writes no
        /// diagnostics.
        /// </summary>
        internal Task<ApplicationReadResult> ReadContentAsync(
            string requestId,
            IReadApplicationContentPort reads,
            ReadCapabilityCommand command) =>
            ObserveReadAsync(async () => await reads.ReadContentAsync(
                    command,
                    Context(requestId),
                    NotebookDispatchScope.Token)
                .ConfigureAwait(false));

        /// <summary>
        /// The host kind is passed through so ReadPrimaryInteraction records an interaction id only
        /// when the opened session matches the requested host.
        /// </summary>
        internal Task<PythonReceiptSnapshot> OpenInteractionAsync(
            string requestId,
            byte[] validatedRequest,
            IInteractionApplicationPort interactions,
            OpenInteractionCommand command)
            => Start(requestId, "open_interaction", validatedRequest, command.CapabilityId, null,
                token => interactions.OpenAsync(command, Context(requestId), token), false,
                command.HostKind);

        internal Task<ApplicationJsonResult> InteractionStateAsync(
            string requestId,
            IInteractionApplicationPort interactions,
            InteractionStateCommand command) => ObserveReadAsync(async () =>
                await interactions.GetStateAsync(command, Context(requestId), NotebookDispatchScope.Token)
                    .ConfigureAwait(false));

        /// <summary>
        /// Element calls pass an empty capability and key the receipt by interaction id instead.
        /// </summary>
        internal Task<PythonReceiptSnapshot> SetInteractionElementAsync(
            string requestId,
            byte[] validatedRequest,
            IInteractionApplicationPort interactions,
            SetInteractionElementCommand command)
            => Start(requestId, "set_interaction_element", validatedRequest, string.Empty, null,
                token => interactions.SetElementAsync(command, Context(requestId), token),
                interactionId: command.InteractionId);

        internal Task<PythonReceiptSnapshot> InvokeInteractionElementAsync(
            string requestId,
            byte[] validatedRequest,
            IInteractionApplicationPort interactions,
            InvokeInteractionElementCommand command)
            => Start(requestId, "invoke_interaction_element", validatedRequest, string.Empty, null,
                token => interactions.InvokeElementAsync(command, Context(requestId), token),
                interactionId: command.InteractionId);

        /// <summary>
        /// Admission is checked under the lock: after stop it yields host_unavailable, and a fifth
        /// concurrent read yields host_busy without calling the port; both come back as faulted
        /// tasks rather than thrown exceptions.
        /// </summary>
        private Task<T> ObserveReadAsync<T>(System.Func<Task<T>> invoke)
        {
            var completion = new TaskCompletionSource<T>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_gate)
            {
                if (!_accepting) return Task.FromException<T>(new PythonReceiptException("host_unavailable"));
                if (_observations.Count >= 4)
                    return Task.FromException<T>(new PythonReceiptException("host_busy"));
                _observations.Add(completion.Task);
            }
            // The port call runs on the thread pool, so the caller gets the task back before the
            // call starts.
            _ = Task.Run(async () =>
            {
                try { completion.TrySetResult(await invoke().ConfigureAwait(false)); }
                catch (System.Exception failure) { completion.TrySetException(failure); }
                finally
                {
                    // Reading Exception marks a fault as observed, so a read whose task nobody
                    // awaits does not raise an unobserved-task exception.
                    _ = completion.Task.Exception;
                    // Removal happens after the result is set, so FinishStopAsync may briefly see
                    // a finished task; its loop rechecks the count afterwards.
                    lock (_gate) _observations.Remove(completion.Task);
                }
            });
            return completion.Task;
        }

        /// <summary>
        /// The port is given CancellationToken.None, so stopping never aborts a cancel request;
        /// allowStopping stays false, so a script's cancel after stop is rejected with
        /// host_unavailable.
        /// </summary>
        internal Task<PythonReceiptSnapshot> CancelAsync(
            string requestId,
            byte[] validatedRequest,
            ActionCancelCommand command)
        {
            NotebookDispatchScope.BeforePort();
            return Start(requestId, "cancel_action", validatedRequest, command.CapabilityId,
                command.ActionId,
                _ => _actions.CancelAsync(command, Context(requestId), System.Threading.CancellationToken.None));
        }

        /// <summary>
        /// Returns a task that normally completes with a receipt snapshot even when the port call
        /// fails; it faults only when reservation is rejected or recording the failure itself
        /// throws.
        /// </summary>
        private Task<PythonReceiptSnapshot> Start(
            string requestId,
            string operation,
            byte[] bytes,
            string capability,
            string actionId,
            System.Func<System.Threading.CancellationToken, ValueTask<ApplicationJsonResult>> invoke,
            bool allowStopping = false,
            string interactionHostKind = null,
            string interactionId = null)
        {
            PythonReceiptReservation reserved;
            TaskCompletionSource<PythonReceiptSnapshot> completion;
            lock (_gate)
            {
                if (!_accepting && !allowStopping) return Task.FromException<PythonReceiptSnapshot>(new PythonReceiptException("host_unavailable"));
                try
                {
                    // Reserving and adding to _pending share the lock, so two calls with the same
                    // request id cannot both start the port call; cancel_action reserves through
                    // ReserveCancellation keyed by capability and action id.
                    reserved = operation == "cancel_action"
                        ? _receipts.ReserveCancellation(requestId, capability, actionId, bytes)
                        : _receipts.Reserve(requestId, operation, bytes, interactionId);
                }
                catch (System.Exception rejected)
                {
                    return Task.FromException<PythonReceiptSnapshot>(rejected);
                }

                // A duplicate returns the running task if there is one, otherwise the stored
                // receipt; for example, two preview calls with the same id while the first runs
                // both complete with the same snapshot.
                if (!reserved.IsNew)
                {
                    return _pending.TryGetValue(reserved.Receipt.Id, out var pending)
                        ? pending
                        : Task.FromResult(reserved.Receipt);
                }

                completion = new TaskCompletionSource<PythonReceiptSnapshot>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                _pending.Add(reserved.Receipt.Id, completion.Task);
            }
            _ = Task.Run(async () =>
            {
                PythonReceiptSnapshot response = null;
                System.Exception failure = null;
                try
                {
                    // Cancel calls run inside a new NotebookDispatchScope built with empty
                    // arguments; other operations keep the caller's ambient scope.
                    using var scope = operation == "cancel_action"
                        ? new NotebookDispatchScope(null, default, null)
                        : null;
                    // The linked token trips on stop or on the ambient scope's token;
                    // cancel_action ignores it and gets CancellationToken.None.
                    using var linked = CancellationTokenSource.CreateLinkedTokenSource(
                        _stop.Token,
                        NotebookDispatchScope.Token);
                    ApplicationJsonResult result = await invoke(
                            operation == "cancel_action"
                                ? System.Threading.CancellationToken.None
                                : linked.Token)
                        .ConfigureAwait(false);
                    // A null result is routed to the catch block, so the receipt is marked failed.
                    if (result == null) throw new System.InvalidOperationException("Missing original API result.");
                    // ReadLaunchedChild returns an id only for a success outcome; its identity
                    // check can throw here, which also fails the receipt.
                    string childId = operation == "run_action" ? ReadLaunchedChild(result) : null;
                    string observedInteractionId = operation == "open_interaction"
                        ? ReadPrimaryInteraction(result, capability, interactionHostKind)
                        : null;
                    // The receipt records the child before AddChild starts monitoring it, so
                    // receipts know the child when the first status arrives.
                    _receipts.Complete(
                        reserved.Receipt,
                        result,
                        childId == null ? null : capability,
                        childId,
                        observedInteractionId);
                    if (childId != null) AddChild(capability, childId, result);
                    response = _receipts.Observe(reserved.Receipt);
                }
                catch (System.Exception)
                {
                    // Port failures are turned into a failed receipt whose snapshot is returned as
                    // a normal result.
                    try
                    {
                        _receipts.Fail(reserved.Receipt);
                        response = _receipts.Observe(reserved.Receipt);
                    }
                    catch (System.Exception error) { failure = error; }
                }
                finally { lock (_gate) _pending.Remove(reserved.Receipt.Id); }
                // The _pending entry is already removed here, so a duplicate arriving now resolves
                // to the stored receipt instead of this task.
                if (failure != null) completion.TrySetException(failure);
                else completion.TrySetResult(response);
            });
            return completion.Task;
        }

        /// <summary>
        /// Idempotent per capability and id; only the first registration observes the launch
        /// result, which may already be terminal, and starts a monitor.
        /// </summary>
        private void AddChild(string capability, string id, ApplicationJsonResult initial)
        {
            Child child;
            lock (_gate)
            {
                if (_children.TryGetValue((capability, id), out child)) return;
                child = new Child(capability, id);
                _children.Add((capability, id), child);
            }
            ObserveChild(capability, id, initial);
            // The monitor task is queued while a new NotebookDispatchScope is open; that scope is
            // disposed when AddChild returns.
            using var monitorScope = new NotebookDispatchScope(null, default, null);
            _ = Task.Run(() => MonitorChildAsync(child));
        }

        /// <summary>
        /// Polls status every 25 ms with a new request id each time until the child settles; status
        /// errors are swallowed and retried, and once stop is seen a single cancellation is
        /// requested; exiting sets the child's Completion.
        /// </summary>
        private async Task MonitorChildAsync(Child child)
        {
            try
            {
                while (true)
                {
                    string current;
                    bool stop;
                    lock (_gate)
                    {
                        if (child.Settled) break;
                        current = child.Current;
                        stop = _stopping;
                    }
                    if (stop) RequestChildCancellation(child);
                    try
                    {
                        ApplicationJsonResult result = await _actions.GetStatusAsync(
                            new ActionStatusCommand(child.Capability, current),
                            Context($"python-status-{System.Guid.NewGuid():N}"),
                            System.Threading.CancellationToken.None).ConfigureAwait(false);
                        ObserveChild(child.Capability, current, result);
                    }
                    catch (System.Exception)
                    {
                    }
                    // Rechecking after the observation skips the delay when this poll settled the
                    // child.
                    lock (_gate) { if (child.Settled) break; }
                    await Task.Delay(25).ConfigureAwait(false);
                }
                child.Completion.TrySetResult(true);
            }
            catch (System.Exception error) { child.Completion.TrySetException(error); }
        }

        /// <summary>
        /// Parsing happens before the lock; only success outcomes with an actionId are used, and
        /// only for a tracked, unsettled child matched by its original or current id.
        /// </summary>
        private void ObserveChild(string capability, string queriedId, ApplicationJsonResult result)
        {
            using var document = JsonDocument.Parse(result.Utf8Json);
            var root = document.RootElement;
            if (String(root, "outcome") != "success") return;
            string actionId = String(root, "actionId");
            string status = String(root, "status");
            lock (_gate)
            {
                var child = _children.Values.FirstOrDefault(item =>
                    item.Capability == capability &&
                    (item.Original == queriedId || item.Current == queriedId));
                if (child == null || child.Settled || actionId == null) return;
                if (actionId != child.Original && actionId != child.Current)
                {
                    // The remap happens at most once, while Current still equals Original, and
                    // only when the payload names the original as approvalOperationId and the
                    // reported id as resultActionId; for example, original op-1 reported as act-7
                    // with those fields moves Current to act-7 and maps op-1 to act-7 in receipts.
                    if (child.Current != child.Original ||
                        !root.TryGetProperty("payload", out var payload) ||
                        String(payload, "approvalOperationId") != child.Original ||
                        String(payload, "resultActionId") != actionId) return;
                    // An invalid reported id throws here, before the receipt mapping and before
                    // Current changes.
                    PythonRunReceipts.Identity(actionId);
                    _receipts.MapChild(capability, child.Original, actionId);
                    child.Current = actionId;
                }
                // After a remap, reports that still carry the original id no longer match Current
                // and are ignored.
                if (actionId != child.Current) return;
                // A terminal status settles the child in receipts and locally; the monitor exits
                // at its next check.
                if (ActionJobStatus.IsTerminal(status))
                {
                    _receipts.MarkChildSettled(capability, child.Current);
                    child.Settled = true;
                }
            }
        }

        /// <summary>
        /// Accepts success, notReady or cancelled outcomes, unwraps a session object if present,
        /// and requires matching capability, case-insensitive host kind and an elements array; an
        /// id that fails the identity check yields null instead of failing the call.
        /// </summary>
        private static string ReadPrimaryInteraction(
            ApplicationJsonResult result,
            string capability,
            string hostKind)
        {
            using var document = JsonDocument.Parse(result.Utf8Json);
            var root = document.RootElement;
            if (String(root, "outcome") is not ("success" or "notReady" or "cancelled")
                || !root.TryGetProperty("payload", out var payload)
                || payload.ValueKind != JsonValueKind.Object) return null;
            if (payload.TryGetProperty("session", out var session)) payload = session;
            if (payload.ValueKind != JsonValueKind.Object
                || String(payload, "capabilityId") != capability
                || !string.Equals(String(payload, "hostKind"), hostKind, System.StringComparison.OrdinalIgnoreCase)
                || !payload.TryGetProperty("elements", out var elements)
                || elements.ValueKind != JsonValueKind.Array) return null;
            var id = String(payload, "interactionId");
            if (id == null) return null;
            try
            {
                PythonRunReceipts.Identity(id);
                return id;
            }
            catch (PythonReceiptException) { return null; }
        }

        /// <summary>
        /// Unlike ReadPrimaryInteraction, an invalid action id throws instead of returning null.
        /// </summary>
        private static string ReadLaunchedChild(ApplicationJsonResult result)
        {
            using var document = JsonDocument.Parse(result.Utf8Json);
            var root = document.RootElement;
            if (String(root, "outcome") != "success") return null;
            var id = String(root, "actionId");
            if (id == null) return null;
            PythonRunReceipts.Identity(id);
            return id;
        }

        /// <summary>
        /// Returns null when the element is not an object or the property is missing or not a
        /// string.
        /// </summary>
        private static string String(JsonElement value, string name)
        {
            return value.ValueKind == JsonValueKind.Object &&
                   value.TryGetProperty(name, out var text) &&
                   text.ValueKind == JsonValueKind.String
                ? text.GetString()
                : null;
        }

        /// <summary>
        /// Every port call carries the request id, the receipts' caller id and this session's
        /// execution scope.
        /// </summary>
        private ApplicationCallContext Context(string requestId) =>
            new(requestId, _receipts.CallerId)
            {
                HostExecutionScope = _executionScope,
            };

        internal bool SupportsNestedDispatch => _executionScope != null;

        /// <summary>
        /// Both nested-dispatch members do nothing and return null when no execution scope was
        /// supplied.
        /// </summary>
        internal object TakeNestedDispatch(System.TimeSpan acknowledgementWait)
            => _executionScope?.TakeDispatch(acknowledgementWait);

        internal void FailNestedDispatch() => _executionScope?.FailDispatch();

        /// <summary>
        /// A second call returns the same Completion; the first disposes the execution scope and
        /// marks the script settled under the lock before cancelling _stop.
        /// </summary>
        internal Task StopAsync()
        {
            lock (_gate)
            {
                if (_stopping) return Completion;
                _stopping = true;
                _accepting = false;
                _executionScope?.Dispose();
                _receipts.MarkScriptSettled();
            }
            System.Exception signalFailure = null;
            // A failure to cancel is not thrown here; it is reported through Completion after
            // draining finishes.
            try { _stop.Cancel(); } catch (System.Exception error) { signalFailure = error; }
            _ = FinishStopAsync(signalFailure);
            return Completion;
        }

        /// <summary>
        /// Loops because cancellation requests add new pending Start tasks, and work can register
        /// while it waits; it exits only when nothing is pending, no read is running and every
        /// child is settled.
        /// </summary>
        private async Task FinishStopAsync(System.Exception signalFailure)
        {
            try
            {
                while (true)
                {
                    Child[] children;
                    Task[] pending;
                    lock (_gate)
                    {
                        children = _children.Values.ToArray();
                        pending = _pending.Values.Cast<Task>().Concat(_observations).ToArray();
                    }
                    foreach (var child in children) RequestChildCancellation(child);
                    // Failures of pending calls and reads are ignored here, but a faulted child
                    // Completion ends the loop and faults Completion.
                    await Task.WhenAll(pending.Select(ObserveTerminalTask)).ConfigureAwait(false);
                    await Task.WhenAll(children.Select(child => child.Completion.Task)).ConfigureAwait(false);
                    lock (_gate)
                        if (_pending.Count == 0 && _observations.Count == 0 &&
                            _children.Values.All(child => child.Settled)) break;
                }
                if (signalFailure != null) _completion.TrySetException(signalFailure);
                else _completion.TrySetResult(true);
            }
            catch (System.Exception error) { _completion.TrySetException(error); }
            finally { _stop.Dispose(); }
        }

        /// <summary>
        /// Sends at most one cancellation per unsettled child, targeting its current id under a
        /// generated request id; allowStopping lets it pass after stop, and its result is
        /// discarded.
        /// </summary>
        private void RequestChildCancellation(Child child)
        {
            string current;
            lock (_gate)
            {
                if (child.Settled || child.CancelRequested) return;
                child.CancelRequested = true;
                current = child.Current;
            }
            string id = "python-stop-" + System.Guid.NewGuid().ToString("N");
            ObserveTerminalTask(Start(id, "cancel_action",
                System.Text.Encoding.UTF8.GetBytes("cancel:" + child.Capability + ":" + current),
                child.Capability, current,
                _ => _actions.CancelAsync(
                    new ActionCancelCommand(child.Capability, current),
                    Context(id),
                    System.Threading.CancellationToken.None),
                true));
        }

        /// <summary>
        /// Awaits only to let completion be observed; any exception is discarded.
        /// </summary>
        private static async Task ObserveTerminalTask(Task task)
        {
            try { await task.ConfigureAwait(false); } catch (System.Exception) { }
        }

        /// <summary>
        /// Original stays fixed as the launch id; Current can move once to a remapped result id;
        /// Settled and CancelRequested are changed under _gate.
        /// </summary>
        private sealed class Child
        {
            internal readonly string Capability;
            internal readonly string Original;
            internal string Current;
            internal bool Settled;
            internal bool CancelRequested;
            /// <summary>
            /// Set by the monitor loop when it exits, faulted if the loop itself throws.
            /// </summary>
            internal readonly TaskCompletionSource<bool> Completion =
                new(TaskCreationOptions.RunContinuationsAsynchronously);

            internal Child(string capability, string id)
            {
                Capability = capability;
                Original = id;
                Current = id;
            }
        }
    }
}
