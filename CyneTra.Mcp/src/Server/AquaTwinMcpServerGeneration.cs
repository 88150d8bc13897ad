/*
 * Builds, runs and tears down one loopback HTTP listener generation that serves requests through
 * the MCP SDK runtime host. A startup lease creates the listener, SDK host and generation on a
 * background task, bounded by a deadline and a stop signal, and then either promotes the
 * generation to its caller or releases what it built. While the generation runs, request leases
 * pass through a bounded channel of 32 to 32 workers, and a supervisor watches the accept loop,
 * the workers and the SDK runtime, turning any early end into a stop plus a rethrown failure.
 * Stopping cancels the shared token, stops the listener, aborts open responses and drains the
 * loops, then releases the SDK host, listener, token source and semaphore. The result is published
 * as a cleanup outcome, and a later stop can retry whatever is still owned.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading.Channels;
using CyveVel.Agent.Contracts;
using CyneTra.Mcp.Diagnostics;
using CyneTra.Mcp.Sdk;
using CyneTra.Mcp.Sdk.Abstractions;
using CyneTra.Mcp.Tools;

namespace CyneTra.Mcp.Server;

/// <summary>Owns one MCP listener together with its official SDK runtime and request workers.</summary>
internal sealed partial class AquaTwinMcpServerGeneration : IAquaTwinMcpServerGeneration
{
    private readonly HttpListener _listener;
    private readonly McpHttpAdmissionPolicy _admissionPolicy;
    private readonly TimeSpan _requestExecutionTimeout;
    private readonly IAquaTwinMcpDiagnostics _diagnostics;
    private readonly McpSdkIslandHost _sdkIsland;
    /// <summary>
    /// Captured once, so the supervisor and ComponentName compare against the same task instance.
    /// </summary>
    private readonly Task _sdkRuntimeCompletion;
    /// <summary>
    /// Each worker reads from this channel, and a writer waits for space rather than dropping a
    /// lease when all 32 slots are full.
    /// </summary>
    private readonly Channel<RequestLease> _requests;
    /// <summary>
    /// Cancelled by stop. Workers observe it while reading, and the supervisor uses it to tell a
    /// requested stop from an unexpected component end.
    /// </summary>
    private readonly CancellationTokenSource _stopping = new();
    /// <summary>
    /// Holds up to 32 admission slots. Completing a RequestLease built from a context releases one
    /// slot.
    /// </summary>
    private readonly SemaphoreSlim _admissionLeases = new(32, 32);
    private readonly object _contextsSync = new();
    /// <summary>
    /// Requests still in flight, so stop can abort responses that are still open; guarded by
    /// _contextsSync.
    /// </summary>
    private readonly HashSet<HttpListenerContext> _contexts = [];
    /// <summary>
    /// Guards _cleanupTask and _cleanupOutcome together, so RequestStop never starts a second stop
    /// while another caller reads a stale outcome.
    /// </summary>
    private readonly object _stopSync = new();
    private Task[] _workerTasks = [];
    private Task? _acceptTask;
    private Task? _completion;
    private Task? _cleanupTask;
    /// <summary>
    /// Starts as NotReleased, so the generation reports nothing as released until a stop has
    /// actually run.
    /// </summary>
    private McpSdkCleanupOutcome _cleanupOutcome = new(McpSdkCleanupState.NotReleased, "mcp.generation.active", "The MCP generation still owns resources.");
    /// <summary>
    /// Accumulates across stop attempts. After one failure, a later retry can therefore reach at
    /// best ReleasedWithFailure.
    /// </summary>
    private readonly List<Exception> _cleanupFailures = [];
    /// <summary>
    /// Set once the drain phase ends, so a retried stop skips straight to releasing resources.
    /// </summary>
    private bool _hostDrainCompleted;
    /// <summary>
    /// With the next two flags, lets a retry release only what an earlier attempt failed to
    /// release.
    /// </summary>
    private bool _listenerReleased;
    private bool _stoppingReleased;
    private bool _admissionLeasesReleased;

    private AquaTwinMcpServerGeneration(
        HttpListener listener,
        McpHttpAdmissionPolicy admissionPolicy,
        TimeSpan requestExecutionTimeout,
        IAquaTwinMcpDiagnostics diagnostics,
        McpSdkIslandHost sdkIsland)
    {
        _listener = listener;
        _admissionPolicy = admissionPolicy;
        _requestExecutionTimeout = requestExecutionTimeout;
        _diagnostics = diagnostics;
        _sdkIsland = sdkIsland;
        _sdkRuntimeCompletion = sdkIsland.Runtime.Completion;
        // Synchronous continuations are off, so the writer never runs a worker's continuation
        // inline on its own thread.
        _requests = Channel.CreateBounded<RequestLease>(
            new BoundedChannelOptions(32)
            {
                SingleWriter = true,
                SingleReader = false,
                FullMode = BoundedChannelFullMode.Wait,
                AllowSynchronousContinuations = false,
            });
    }

    /// <summary>
    /// Throws until StartLoops has created the supervisor task.
    /// </summary>
    public Task Completion => _completion ?? throw new InvalidOperationException("MCP server generation loops have not started.");

    public McpSdkCleanupOutcome CleanupOutcome
    {
        get
        {
            lock (_stopSync)
            {
                return _cleanupOutcome;
            }
        }
    }

    /// <summary>
    /// Uses the default SDK host factory. The overload below takes a custom one.
    /// </summary>
    internal static IAquaTwinMcpServerGenerationStartupLease CreateStartupLease(
        AquaTwinMcpServerGenerationOptions options,
        TimeSpan startupTimeout)
    {
        ArgumentNullException.ThrowIfNull(options);
        return new StartupLease(options, startupTimeout, McpSdkIslandHost.CreateAsync);
    }

    internal static IAquaTwinMcpServerGenerationStartupLease CreateStartupLease(
        AquaTwinMcpServerGenerationOptions options,
        TimeSpan startupTimeout,
        McpSdkIslandStartupFactory sdkIslandFactory)
    {
        ArgumentNullException.ThrowIfNull(options);
        return new StartupLease(options, startupTimeout, sdkIslandFactory);
    }

    /// <summary>
    /// A new StopCoreAsync starts only when none has run yet or the last one ended without
    /// releasing ownership; otherwise every caller shares one task. For example, if the first stop
    /// ended NotReleased, a second call retries, but after Released or ReleasedWithFailure it
    /// returns the finished task.
    /// </summary>
    public Task RequestStop()
    {
        lock (_stopSync)
        {
            if (_cleanupTask is null || (_cleanupTask.IsCompleted && !_cleanupOutcome.IsReleased))
            {
                _cleanupOutcome = McpSdkCleanupOutcome.Pending;
                _cleanupTask = StopCoreAsync();
            }
            return _cleanupTask;
        }
    }

    /// <summary>
    /// Adds the same port under the localhost name and both loopback addresses, IPv4 and IPv6. The
    /// listener is not started here.
    /// </summary>
    private static HttpListener CreateListener(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Prefixes.Add($"http://[::1]:{port}/");
        return listener;
    }

    /// <summary>
    /// The supervisor is created last because it reads _acceptTask and _workerTasks and throws when
    /// the accept task is missing.
    /// </summary>
    private void StartLoops()
    {
        _workerTasks = Enumerable.Range(0, 32)
            .Select(_ => ProcessRequestsAsync())
            .ToArray();
        _acceptTask = AcceptRequestsAsync();
        _completion = SuperviseComponentsAsync();
    }

    private async Task SuperviseComponentsAsync()
    {
        var acceptTask = _acceptTask ?? throw new InvalidOperationException("MCP accept loop has no owning task.");
        // Layout: index 0 is the accept loop, indexes 1 to 32 are the workers and the last slot is
        // the SDK runtime, 34 tasks in all.
        var watched = new Task[_workerTasks.Length + 2];
        watched[0] = acceptTask;
        Array.Copy(_workerTasks, 0, watched, 1, _workerTasks.Length);
        watched[^1] = _sdkRuntimeCompletion;
        var completed = await Task.WhenAny(watched).ConfigureAwait(false);
        // Once a stop was requested, any component ending is expected, so nothing is reported.
        if (_stopping.IsCancellationRequested)
        {
            return;
        }

        // A worker ends normally when the channel writer has been completed. The supervisor then
        // waits for the accept loop, ignoring its exception here, and examines that task instead.
        if (Array.IndexOf(_workerTasks, completed) >= 0 && completed.Status == TaskStatus.RanToCompletion)
        {
            try
            {
                await acceptTask.ConfigureAwait(false);
            }
            catch
            {
            }
            completed = acceptTask;
        }

        // A fault with exactly one inner exception rethrows that exception, and several rethrow
        // the whole AggregateException. A cancelled or normally finished task becomes an
        // InvalidOperationException, such as "The MCP HTTP accept loop ended before generation
        // stop."
        Exception failure = completed.IsFaulted
            ? completed.Exception?.Flatten().InnerExceptions is { Count: 1 } inner
                ? inner[0]
                : (Exception?)completed.Exception ?? new InvalidOperationException("An MCP generation component faulted without an exception.")
            : completed.IsCanceled
                ? new InvalidOperationException($"{ComponentName(completed, acceptTask)} was canceled before generation stop.")
                : new InvalidOperationException($"{ComponentName(completed, acceptTask)} ended before generation stop.");
        // Starts resource release before Completion faults. The returned task is not awaited here,
        // so stop can await this supervisor without waiting on itself.
        RequestStop();
        // Capture keeps the original stack trace of the failing component.
        ExceptionDispatchInfo.Capture(failure).Throw();
    }

    private string ComponentName(Task task, Task acceptTask)
    {
        if (ReferenceEquals(task, acceptTask))
        {
            return "The MCP HTTP accept loop";
        }
        if (ReferenceEquals(task, _sdkRuntimeCompletion))
        {
            return "The official MCP SDK runtime";
        }
        // The name comes from the task's position, so the fourth worker is "MCP request worker 3".
        var workerIndex = Array.IndexOf(_workerTasks, task);
        return workerIndex < 0 ? "An MCP generation component" : $"MCP request worker {workerIndex}";
    }

    internal static void RunRequestCleanup(
        Action closeResponse,
        Action untrackContext,
        Action releaseAdmissionLease)
    {
        // The nested finally blocks run every step even when an earlier one throws, so the
        // admission slot is always released last. If several steps throw, the exception from the
        // later step replaces the earlier one.
        try
        {
            closeResponse();
        }
        finally
        {
            try
            {
                untrackContext();
            }
            finally
            {
                releaseAdmissionLease();
            }
        }
    }

    /// <summary>
    /// Ties one accepted request to its three cleanup steps and guarantees they run once.
    /// </summary>
    internal sealed class RequestLease
    {
        private readonly Action _closeResponse;
        private readonly Action _untrackContext;
        private readonly Action _releaseAdmissionLease;
        private readonly object _completionSync = new();
        private Task? _completionTask;

        internal RequestLease(AquaTwinMcpServerGeneration owner, HttpListenerContext context)
        {
            ArgumentNullException.ThrowIfNull(owner);
            ArgumentNullException.ThrowIfNull(context);
            Context = context;
            _closeResponse = () => CloseResponse(context.Response);
            _untrackContext = () => owner.UntrackContext(context);
            // Releasing a full SemaphoreSlim throws, so each lease must stand for exactly one slot
            // acquired before it was built.
            _releaseAdmissionLease = () => owner._admissionLeases.Release();
        }

        /// <summary>
        /// Context stays null with this constructor, while workers dereference Context, so such a
        /// lease must not be written to the channel.
        /// </summary>
        internal RequestLease(
            Action closeResponse,
            Action untrackContext,
            Action releaseAdmissionLease)
        {
            _closeResponse = closeResponse ?? throw new ArgumentNullException(nameof(closeResponse));
            _untrackContext = untrackContext ?? throw new ArgumentNullException(nameof(untrackContext));
            _releaseAdmissionLease = releaseAdmissionLease ?? throw new ArgumentNullException(nameof(releaseAdmissionLease));
        }

        internal HttpListenerContext? Context { get; }

        internal Task CompleteAsync()
        {
            lock (_completionSync)
            {
                // Memoized under the lock, so repeated or concurrent calls run the cleanup once
                // and all observe the same result, including a stored failure.
                return _completionTask ??= CompleteCoreAsync();
            }
        }

        /// <summary>
        /// The cleanup itself is synchronous. Its exception is returned as a faulted task so that
        /// every awaiter sees it.
        /// </summary>
        private Task CompleteCoreAsync()
        {
            try
            {
                RunRequestCleanup(_closeResponse, _untrackContext, _releaseAdmissionLease);
                return Task.CompletedTask;
            }
            catch (Exception exception)
            {
                return Task.FromException(exception);
            }
        }
    }

    private async Task ProcessRequestsAsync()
    {
        try
        {
            // The loop ends when the writer completes. Cancellation of the stopping token surfaces
            // as OperationCanceledException, which is caught below.
            await foreach (var lease in _requests.Reader.ReadAllAsync(_stopping.Token).ConfigureAwait(false))
            {
                Exception? requestFailure = null;
                try
                {
                    await HandleRequestAsync(lease.Context!).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    requestFailure = exception;
                }

                // Cleanup runs even when handling failed, so the slot and the tracked context are
                // freed for every request.
                try
                {
                    await lease.CompleteAsync().ConfigureAwait(false);
                }
                catch (Exception exception) when (requestFailure is not null)
                {
                    // When handling and cleanup both fail, both are kept in one
                    // AggregateException.
                    throw new AggregateException(requestFailure, exception);
                }

                if (requestFailure is not null)
                {
                    // A handling failure ends this worker after cleanup. The supervisor then sees
                    // a faulted worker and stops the generation.
                    ExceptionDispatchInfo.Capture(requestFailure).Throw();
                }
            }
        }
        catch (OperationCanceledException) when (_stopping.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// For example, a Content-Length of 2048 within the maximum gives 2048, while -1 for unknown,
    /// 0, or anything above the maximum gives 0. A claimed length therefore never sizes an
    /// oversized buffer.
    /// </summary>
    private static int InitialRequestBodyCapacity(long contentLength) =>
        contentLength > 0 && contentLength <= McpHttpAdmissionPolicy.MaximumRequestBodyBytes
            ? (int)contentLength
            : 0;

    private async Task StopCoreAsync()
    {
        // The drain phase runs once, even across retries.
        if (!_hostDrainCompleted)
        {
            try
            {
                // Cancelling first wakes workers waiting on the channel, before the writer is
                // completed and the listener stops.
                _stopping.Cancel();
            }
            catch (Exception exception)
            {
                RecordCleanupFailure(exception);
            }
            // TryComplete does not throw when the writer is already complete.
            _requests.Writer.TryComplete();

            try
            {
                _listener.Stop();
            }
            catch (Exception exception)
            {
                RecordCleanupFailure(exception);
            }

            // Aborting open responses lets handlers blocked on network I/O fail, so the waits
            // below can finish.
            AbortActiveContexts();

            if (_acceptTask is not null)
            {
                // Failures are collected rather than thrown, so the release phase still runs after
                // a faulted loop.
                await CaptureFailureAsync(_acceptTask, _cleanupFailures).ConfigureAwait(false);
            }

            // Awaiting WhenAll surfaces only the first worker exception, so at most one worker
            // failure is recorded here.
            await CaptureFailureAsync(Task.WhenAll(_workerTasks), _cleanupFailures).ConfigureAwait(false);
            if (_completion is not null)
            {
                await CaptureFailureAsync(_completion, _cleanupFailures).ConfigureAwait(false);
            }
            _hostDrainCompleted = true;
        }

        // The SDK host is released after the loops have drained. No token is passed, so release is
        // not cut short.
        var islandOutcome = await _sdkIsland.ReleaseAsync(CancellationToken.None).ConfigureAwait(false);
        // An unreleased host leaves ownership in place. The thrown exception ends this task
        // without IsReleased, so the next RequestStop retries.
        if (!islandOutcome.IsReleased)
        {
            var notReleased = new McpSdkCleanupOutcome(
            McpSdkCleanupState.NotReleased,
            islandOutcome.FailureCode,
            islandOutcome.Message);
            SetCleanupOutcome(notReleased);
            throw new AquaTwinMcpGenerationCleanupException(notReleased);
        }
        // The host counts as released, but its failure is recorded, so this stop can end at best
        // ReleasedWithFailure.
        if (islandOutcome.State == McpSdkCleanupState.ReleasedWithFailure)
        {
            RecordCleanupFailure(new InvalidOperationException(islandOutcome.Message));
        }

        // Each flag is set only after its release succeeds, so a retry repeats just the releases
        // that failed.
        if (!_listenerReleased)
        {
            try
            {
                _listener.Close();
                _listenerReleased = true;
            }
            catch (Exception exception)
            {
                RecordCleanupFailure(exception);
            }
        }
        if (!_stoppingReleased)
        {
            try
            {
                _stopping.Dispose();
                _stoppingReleased = true;
            }
            catch (Exception exception)
            {
                RecordCleanupFailure(exception);
            }
        }
        if (!_admissionLeasesReleased)
        {
            try
            {
                _admissionLeases.Dispose();
                _admissionLeasesReleased = true;
            }
            catch (Exception exception)
            {
                RecordCleanupFailure(exception);
            }
        }

        var hostReleased = _listenerReleased && _stoppingReleased && _admissionLeasesReleased;
        // With all three released and no failures, the outcome is Released. If all three are
        // released but a worker had faulted, it is ReleasedWithFailure. If Close throws, it is
        // NotReleased.
        var outcome = hostReleased && _cleanupFailures.Count == 0
            ? McpSdkCleanupOutcome.Released
            : hostReleased
                ? new McpSdkCleanupOutcome(McpSdkCleanupState.ReleasedWithFailure, "mcp.generation.cleanupReleasedWithFailure", "The MCP generation released ownership after a cleanup failure.")
                : new McpSdkCleanupOutcome(McpSdkCleanupState.NotReleased, "mcp.generation.cleanupNotReleased", "The MCP generation could not conclusively release all owned resources.");
        SetCleanupOutcome(outcome);
        // Anything other than Released throws, so awaiting RequestStop faults even after ownership
        // was given up with a failure.
        if (outcome.State != McpSdkCleanupState.Released)
        {
            throw new AquaTwinMcpGenerationCleanupException(outcome);
        }
    }

    /// <summary>
    /// Awaits and records the exception instead of throwing it, letting stop continue past a failed
    /// component.
    /// </summary>
    private static async Task CaptureFailureAsync(Task task, ICollection<Exception> failures)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            failures.Add(exception);
        }
    }

    private void RecordCleanupFailure(Exception exception)
    {
        // Exception uses reference equality, so this keeps one entry per exception object.
        if (!_cleanupFailures.Contains(exception))
        {
            _cleanupFailures.Add(exception);
        }
    }

    private void SetCleanupOutcome(McpSdkCleanupOutcome outcome)
    {
        lock (_stopSync)
        {
            _cleanupOutcome = outcome;
        }
    }

    private void TrackContext(HttpListenerContext context)
    {
        // Locked because stop takes snapshots of the set while lease cleanup on worker threads
        // removes entries.
        lock (_contextsSync)
        {
            _contexts.Add(context);
        }
    }

    private void UntrackContext(HttpListenerContext context)
    {
        lock (_contextsSync)
        {
            _contexts.Remove(context);
        }
    }

    private void AbortActiveContexts()
    {
        // Takes the snapshot under the lock and aborts outside it, so a finishing lease can
        // untrack itself while a slow abort is running.
        HttpListenerContext[] activeContexts;
        lock (_contextsSync)
        {
            activeContexts = _contexts.ToArray();
        }
        foreach (var context in activeContexts)
        {
            AbortContext(context);
        }
    }

    /// <summary>
    /// Ignores only the exceptions that a closed response or a stopped listener raises.
    /// </summary>
    private static void AbortContext(HttpListenerContext context)
    {
        try
        {
            context.Response.Abort();
        }
        catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException or InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// Writes 503 and always closes the response, even when setting the status or headers fails.
    /// </summary>
    private static void RejectBusy(HttpListenerContext context)
    {
        try
        {
            WriteBusyStatus(context.Response);
        }
        catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException or InvalidOperationException)
        {
        }
        finally
        {
            CloseResponse(context.Response);
        }
    }

    private static void WriteBusyStatus(HttpListenerResponse response)
    {
        // Asks the client to retry after one second, and WriteEmptyStatus also turns keep-alive
        // off.
        response.Headers["Retry-After"] = "1";
        WriteEmptyStatus(response, 503, closeConnection: true);
    }

    /// <summary>
    /// A zero length with chunking off gives a response with no body. closeConnection controls
    /// keep-alive.
    /// </summary>
    private static void WriteEmptyStatus(HttpListenerResponse response, int statusCode, bool closeConnection)
    {
        response.StatusCode = statusCode;
        response.SendChunked = false;
        response.ContentLength64 = 0;
        if (closeConnection)
        {
            response.KeepAlive = false;
        }
    }

    private static void CloseResponse(HttpListenerResponse response)
    {
        try
        {
            response.Close();
        }
        catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException or InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// Owns the listener, SDK host and generation while they are being built. Ownership leaves
    /// either by TryPromote or by cleanup, and _cleanupOutcome reports which.
    /// </summary>
    private sealed class StartupLease : IAquaTwinMcpServerGenerationStartupLease
    {
        private readonly AquaTwinMcpServerGenerationOptions _options;
        private readonly TimeSpan _startupTimeout;
        private readonly McpSdkIslandStartupFactory _sdkIslandFactory;
        /// <summary>
        /// Linked to the stop and deadline sources, so either one aborts creation at its next
        /// check.
        /// </summary>
        private readonly CancellationTokenSource _startupCancellation;
        private readonly CancellationTokenSource _stopCancellation = new();
        private readonly CancellationTokenSource _deadlineCancellation = new();
        /// <summary>
        /// Continuations run asynchronously, so awaiters never run inline inside the deadline
        /// callback or RequestStop.
        /// </summary>
        private readonly TaskCompletionSource<IAquaTwinMcpServerGeneration> _completion =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Set when creation ends, whether it succeeded or not. Stop, retry and source disposal
        /// wait on it, so they never race the creation task.
        /// </summary>
        private readonly TaskCompletionSource<bool> _creationSettled =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly object _sync = new();
        private CancellationTokenRegistration _deadlineRegistration;
        private HttpListener? _listener;
        private McpSdkIslandHost? _sdkIsland;
        private AquaTwinMcpServerGeneration? _generation;
        private Task? _cleanupTask;
        private Exception? _lastCleanupFailure;
        private int _started;
        private int _stopRequested;
        private int _cleanupAttempts;
        private bool _creationSucceeded;
        private bool _promoted;
        private bool _cancellationSourcesReleaseScheduled;
        private McpSdkCleanupOutcome _cleanupOutcome = new(
            McpSdkCleanupState.NotReleased,
            "mcp.generation.startup.active",
            "The MCP generation startup lease still owns startup resources.");

        internal StartupLease(
            AquaTwinMcpServerGenerationOptions options,
            TimeSpan startupTimeout,
            McpSdkIslandStartupFactory sdkIslandFactory)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            // Zero, negative and infinite timeouts throw, because the value is handed to
            // CancelAfter as a real deadline.
            if (startupTimeout <= TimeSpan.Zero || startupTimeout == Timeout.InfiniteTimeSpan)
            {
                throw new ArgumentOutOfRangeException(nameof(startupTimeout));
            }
            _startupTimeout = startupTimeout;
            _sdkIslandFactory = sdkIslandFactory ?? throw new ArgumentNullException(nameof(sdkIslandFactory));
            _startupCancellation = CancellationTokenSource.CreateLinkedTokenSource(
                _stopCancellation.Token,
                _deadlineCancellation.Token);
        }

        public Task<IAquaTwinMcpServerGeneration> Completion => _completion.Task;

        public McpSdkCleanupOutcome CleanupOutcome
        {
            get
            {
                lock (_sync)
                {
                    return _cleanupOutcome;
                }
            }
        }

        public bool StopRequested => Volatile.Read(ref _stopRequested) == 1;

        public void Start()
        {
            // CompareExchange makes Start one-shot even under concurrent calls.
            if (Interlocked.CompareExchange(ref _started, 1, 0) != 0)
            {
                throw new InvalidOperationException("MCP generation startup lease was already started.");
            }

            // On the deadline, Completion faults with a timeout unless a stop was requested, in
            // which case RequestStop has already cancelled it. The deadline also cancels the
            // linked token, so creation stops and cleans up.
            _deadlineRegistration = _deadlineCancellation.Token.Register(() =>
            {
                if (!StopRequested)
                {
                    _completion.TrySetException(new AquaTwinMcpServerStartupTimeoutException(_startupTimeout));
                }
            });
            _deadlineCancellation.CancelAfter(_startupTimeout);
            // Creation runs on the thread pool, so Start returns at once and callers observe
            // Completion.
            _ = Task.Run(CreateCoreAsync);
        }

        public bool TryPromote(IAquaTwinMcpServerGeneration generation)
        {
            ArgumentNullException.ThrowIfNull(generation);
            var promoted = false;
            lock (_sync)
            {
                // Promotion needs successful creation, no stop, no deadline, no earlier promotion
                // and the same generation object. For example, a deadline that fires just after
                // creation blocks promotion, and the lease keeps ownership until stop.
                if (!_promoted && _creationSucceeded && !StopRequested && !_startupCancellation.IsCancellationRequested && ReferenceEquals(_generation, generation))
                {
                    _promoted = true;
                    // Clearing the fields hands ownership to the caller, so later cleanup finds
                    // nothing to release.
                    _generation = null;
                    _sdkIsland = null;
                    _listener = null;
                    _cleanupOutcome = McpSdkCleanupOutcome.Released;
                    promoted = true;
                }
            }
            if (promoted)
            {
                ScheduleCancellationSourceRelease();
            }
            return promoted;
        }

        public Task RequestStop()
        {
            // Marks stop before cancelling, so the deadline callback skips its timeout.
            // TrySetCanceled has no effect once Completion holds a result or a fault.
            Interlocked.Exchange(ref _stopRequested, 1);
            _completion.TrySetCanceled();
            try
            {
                _stopCancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
            lock (_sync)
            {
                // Created once, so every RequestStop shares one wait for creation followed by one
                // cleanup.
                return _cleanupTask ??= StopAfterCreationAsync();
            }
        }

        public Task RetryCleanup()
        {
            Interlocked.Exchange(ref _stopRequested, 1);
            lock (_sync)
            {
                // Once ownership was given up, nothing is retried. ReleasedWithFailure replays the
                // last failure, or an exception built from the outcome.
                if (_cleanupOutcome.IsReleased)
                {
                    return _cleanupOutcome.State == McpSdkCleanupState.Released
                        ? Task.CompletedTask
                        : Task.FromException(_lastCleanupFailure ?? new AquaTwinMcpGenerationCleanupException(_cleanupOutcome));
                }
                // A cleanup still running is shared, and a finished one is replaced by a fresh
                // attempt.
                if (_cleanupTask is null || _cleanupTask.IsCompleted)
                {
                    _cleanupTask = RetryCleanupCoreAsync();
                }
                return _cleanupTask;
            }
        }

        private async Task CreateCoreAsync()
        {
            try
            {
                Exception? startFailure = null;
                try
                {
                    var cancellationToken = _startupCancellation.Token;
                    cancellationToken.ThrowIfCancellationRequested();

                    var listener = CreateListener(_options.Port);
                    // Each resource is stored under the lock as soon as it exists, so cleanup can
                    // release it if a later step fails.
                    lock (_sync)
                    {
                        _listener = listener;
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                    listener.Start();
                    cancellationToken.ThrowIfCancellationRequested();

                    var toolHandler = new AquaTwinMcpToolHandler(_options.ApplicationPorts);
                    var sdkIsland = await _sdkIslandFactory(
                        new McpSdkRuntimeOptions
                        {
                            ServerName = "AquaTwin MCP",
                            ServerVersion = typeof(AquaTwinMcpHttpServer).Assembly.GetName().Version?.ToString() ?? "1.0.0",
                            MaximumSessions = 32,
                            SessionIdleTimeoutMilliseconds = 900000L,
                            SessionSweepIntervalMilliseconds = 30000L,
                            MaximumJsonDepth = 64,
                            EnableUnsolicitedSse = false,
                        },
                        toolHandler,
                        new McpSdkDiagnosticsAdapter(_options.Diagnostics),
                        cancellationToken).ConfigureAwait(false);
                    lock (_sync)
                    {
                        _sdkIsland = sdkIsland;
                    }
                    cancellationToken.ThrowIfCancellationRequested();

                    var generation = new AquaTwinMcpServerGeneration(
                        listener,
                        new McpHttpAdmissionPolicy(_options.Port, _options.RequestBodyReadTimeout),
                        _options.RequestExecutionTimeout,
                        _options.Diagnostics,
                        sdkIsland);
                    lock (_sync)
                    {
                        _generation = generation;
                    }
                    // Loops start before publication. An already finished supervisor either
                    // rethrows its failure or, if it returned normally, makes startup fail.
                    generation.StartLoops();
                    cancellationToken.ThrowIfCancellationRequested();
                    if (generation.Completion.IsCompleted)
                    {
                        await generation.Completion.ConfigureAwait(false);
                        throw new InvalidOperationException("MCP server generation ended before startup publication.");
                    }

                    lock (_sync)
                    {
                        _creationSucceeded = true;
                    }
                    // TrySetResult fails once Completion is already terminal through timeout or
                    // stop. Throwing then sends the generation to cleanup instead of leaving it
                    // running unowned.
                    if (!_completion.TrySetResult(generation))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        throw new InvalidOperationException("MCP generation startup completed after its lease was already terminal.");
                    }
                    return;
                }
                catch (Exception exception)
                {
                    startFailure = exception;
                }

                // The combined start exception carries any generation still owned after cleanup
                // failed.
                var cleanupFailure = await CleanupOwnedResourcesAsync().ConfigureAwait(false);
                var terminalFailure = cleanupFailure is null
                    ? startFailure
                    : new AquaTwinMcpServerGenerationStartException(startFailure, cleanupFailure, OwnedGeneration());
                // Cancellation through the linked token ends Completion as canceled, and anything
                // else faults it. After a timeout, both calls have no effect.
                if (terminalFailure is OperationCanceledException && _startupCancellation.IsCancellationRequested)
                {
                    _completion.TrySetCanceled(_startupCancellation.Token);
                }
                else
                {
                    _completion.TrySetException(terminalFailure!);
                }
            }
            finally
            {
                // Always signals that creation ended, then disposes the sources only when nothing
                // is owned anymore.
                _creationSettled.TrySetResult(true);
                if (CleanupOutcome.IsReleased)
                {
                    ScheduleCancellationSourceRelease();
                }
            }
        }

        private async Task StopAfterCreationAsync()
        {
            await _creationSettled.Task.ConfigureAwait(false);
            // A promoted generation belongs to the caller, so stop leaves it running.
            if (IsPromoted())
            {
                return;
            }

            Exception? cleanupFailure;
            lock (_sync)
            {
                // If creation already ran cleanup, its stored failure is reused instead of
                // cleaning up again.
                cleanupFailure = _cleanupAttempts == 0 ? null : _lastCleanupFailure;
            }
            if (CleanupOutcome.IsReleased)
            {
                if (CleanupOutcome.State == McpSdkCleanupState.ReleasedWithFailure)
                {
                    throw cleanupFailure ?? new AquaTwinMcpGenerationCleanupException(CleanupOutcome);
                }
                return;
            }
            // For example, creation succeeded but nobody promoted it, so the attempt count is 0
            // and cleanup stops the generation now.
            if (Volatile.Read(ref _cleanupAttempts) == 0)
            {
                cleanupFailure = await CleanupOwnedResourcesAsync().ConfigureAwait(false);
            }
            if (cleanupFailure is not null)
            {
                ExceptionDispatchInfo.Capture(cleanupFailure).Throw();
            }
            var outcome = CleanupOutcome;
            if (!outcome.IsReleased)
            {
                throw new AquaTwinMcpGenerationCleanupException(outcome);
            }
        }

        private async Task RetryCleanupCoreAsync()
        {
            await _creationSettled.Task.ConfigureAwait(false);
            // Always tries again after creation ends, even when an earlier attempt already ran.
            var cleanupFailure = await CleanupOwnedResourcesAsync().ConfigureAwait(false);
            if (cleanupFailure is not null)
            {
                ExceptionDispatchInfo.Capture(cleanupFailure).Throw();
            }
        }

        private async Task<Exception?> CleanupOwnedResourcesAsync()
        {
            // Counted before the promotion check, so StopAfterCreationAsync knows creation's
            // failure path already ran.
            Interlocked.Increment(ref _cleanupAttempts);
            AquaTwinMcpServerGeneration? generation;
            McpSdkIslandHost? sdkIsland;
            HttpListener? listener;
            lock (_sync)
            {
                if (_promoted)
                {
                    return null;
                }
                _cleanupOutcome = McpSdkCleanupOutcome.Pending;
                generation = _generation;
                sdkIsland = _sdkIsland;
                listener = _listener;
            }

            var failures = new List<Exception>();
            // A generation's own stop releases its listener and SDK host, so the three fields are
            // cleared together only when it reports released.
            if (generation is not null)
            {
                try
                {
                    await generation.RequestStop().ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    failures.Add(exception);
                }
                var generationOutcome = generation.CleanupOutcome;
                if (generationOutcome.IsReleased)
                {
                    lock (_sync)
                    {
                        // Fields are cleared only when they still hold the same object that was
                        // released.
                        if (ReferenceEquals(_generation, generation))
                        {
                            _generation = null;
                            _sdkIsland = null;
                            _listener = null;
                        }
                    }
                    // An outcome exception is added only when stop did not throw, to avoid
                    // reporting one failure twice.
                    if (generationOutcome.State == McpSdkCleanupState.ReleasedWithFailure && failures.Count == 0)
                    {
                        failures.Add(new AquaTwinMcpGenerationCleanupException(generationOutcome));
                    }
                }
                else if (failures.Count == 0)
                {
                    failures.Add(new AquaTwinMcpGenerationCleanupException(generationOutcome));
                }
            }
            else
            {
                // Without a generation, the SDK host and the listener are released directly, host
                // first.
                if (sdkIsland is not null)
                {
                    try
                    {
                        var islandOutcome = await sdkIsland.ReleaseAsync(CancellationToken.None)
                            .ConfigureAwait(false);
                        if (islandOutcome.IsReleased)
                        {
                            lock (_sync)
                            {
                                if (ReferenceEquals(_sdkIsland, sdkIsland))
                                {
                                    _sdkIsland = null;
                                }
                            }
                        }
                        if (islandOutcome.State != McpSdkCleanupState.Released)
                        {
                            failures.Add(new AquaTwinMcpGenerationCleanupException(islandOutcome));
                        }
                    }
                    catch (Exception exception)
                    {
                        failures.Add(exception);
                    }
                }

                if (listener is not null)
                {
                    try
                    {
                        listener.Close();
                        lock (_sync)
                        {
                            if (ReferenceEquals(_listener, listener))
                            {
                                _listener = null;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        failures.Add(exception);
                    }
                }
            }

            // One failure is returned as is, and several are wrapped in one AggregateException.
            var cleanupFailure = failures.Count switch
            {
                0 => null,
                1 => failures[0],
                _ => new AggregateException(failures),
            };
            bool ownsResources;
            lock (_sync)
            {
                // Anything still held gives NotReleased, which allows a retry. Nothing held and no
                // failure gives Released. Nothing held with a failure gives ReleasedWithFailure.
                ownsResources = _generation is not null || _sdkIsland is not null || _listener is not null;
                _lastCleanupFailure = cleanupFailure;
                _cleanupOutcome = ownsResources
                    ? new McpSdkCleanupOutcome(McpSdkCleanupState.NotReleased, "mcp.generation.startup.cleanupNotReleased", "The MCP generation startup lease could not release all startup resources.")
                    : cleanupFailure is null
                        ? McpSdkCleanupOutcome.Released
                        : new McpSdkCleanupOutcome(McpSdkCleanupState.ReleasedWithFailure, "mcp.generation.startup.cleanupReleasedWithFailure", "The MCP generation startup lease released ownership after cleanup failed.");
            }
            if (!ownsResources)
            {
                ScheduleCancellationSourceRelease();
            }
            return cleanupFailure;
        }

        private IAquaTwinMcpServerGeneration? OwnedGeneration()
        {
            lock (_sync)
            {
                return _generation;
            }
        }

        private bool IsPromoted()
        {
            lock (_sync)
            {
                return _promoted;
            }
        }

        private void ScheduleCancellationSourceRelease()
        {
            lock (_sync)
            {
                // The flag makes source disposal run once, no matter how many paths request it.
                if (_cancellationSourcesReleaseScheduled)
                {
                    return;
                }
                _cancellationSourcesReleaseScheduled = true;
            }
            _ = ReleaseCancellationSourcesAsync();
        }

        private async Task ReleaseCancellationSourcesAsync()
        {
            // Waits for creation to end, so the creation task never reads a disposed token. The
            // registration is disposed before its source, and the linked source before the sources
            // it links.
            await _creationSettled.Task.ConfigureAwait(false);
            _deadlineRegistration.Dispose();
            _startupCancellation.Dispose();
            _deadlineCancellation.Dispose();
            _stopCancellation.Dispose();
        }
    }
}
