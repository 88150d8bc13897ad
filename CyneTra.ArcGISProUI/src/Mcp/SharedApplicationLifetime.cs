/*
 * Builds one composition lazily on first Acquire and counts attachments to it. The state moves
 * from Absent to Constructing to Accepting. ShutdownAsync closes admission and starts one run that
 * signals, drains, waits for every attachment to be disposed, then disposes. Success ends in
 * Disposed. A failure returns to AdmissionClosed with LastFailure set, and the next ShutdownAsync
 * starts a new run that skips steps already done. Concurrent shutdown callers share the running
 * attempt's task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class SharedApplicationLifetime<T> where T : class
{
    private readonly Func<T> _factory;
    private readonly Action<T> _signalShutdown;
    private readonly Func<T, CancellationToken, Task> _drainAsync;
    private readonly Action<T> _dispose;
    private readonly object _gate = new();
    /// <summary>
    /// Completed once the count reaches zero after admission closes, and never reset. Asynchronous
    /// continuations keep the shutdown run from resuming inline inside Release's lock.
    /// </summary>
    private readonly TaskCompletionSource<bool> _attachmentsReleased = new(
        TaskCreationOptions.RunContinuationsAsynchronously);
    private SharedApplicationLifetimeState _state;
    private T? _composition;
    private int _attachmentCount;
    /// <summary>
    /// The task of the current or most recent shutdown run.
    /// </summary>
    private Task? _shutdownAttempt;
    private Exception? _lastFailure;
    /// <summary>
    /// Progress flags so a retried run does not repeat completed steps. Once dispose has started, a
    /// failure is reported but not retried.
    /// </summary>
    private bool _signaled;
    private bool _drained;
    private bool _disposeStarted;

    internal SharedApplicationLifetime(
        Func<T> factory,
        Action<T> signalShutdown,
        Func<T, CancellationToken, Task> drainAsync,
        Action<T> dispose)
    {
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _signalShutdown = signalShutdown ?? throw new ArgumentNullException(nameof(signalShutdown));
        _drainAsync = drainAsync ?? throw new ArgumentNullException(nameof(drainAsync));
        _dispose = dispose ?? throw new ArgumentNullException(nameof(dispose));
    }

    internal SharedApplicationLifetimeState State
    {
        get
        {
            lock (_gate)
            {
                return _state;
            }
        }
    }

    internal int AttachmentCount
    {
        get
        {
            lock (_gate)
            {
                return _attachmentCount;
            }
        }
    }

    internal Exception? LastFailure
    {
        get
        {
            lock (_gate)
            {
                return _lastFailure;
            }
        }
    }

    internal bool OwnsGeneration
    {
        get
        {
            lock (_gate)
            {
                // True while a composition exists (including after a failed shutdown) or while the
                // factory runs.
                return _composition is not null
                    || _state == SharedApplicationLifetimeState.Constructing;
            }
        }
    }

    internal Attachment Acquire()
    {
        lock (_gate)
        {
            if (_state == SharedApplicationLifetimeState.Absent)
            {
                // The factory runs under the lock. A throw or a null result reverts to Absent so a
                // later Acquire retries construction.
                _state = SharedApplicationLifetimeState.Constructing;
                try
                {
                    T composition = _factory()
                        ?? throw new InvalidOperationException(
                            "The application factory returned no composition.");
                    _composition = composition;
                    _state = SharedApplicationLifetimeState.Accepting;
                }
                catch
                {
                    _state = SharedApplicationLifetimeState.Absent;
                    throw;
                }
            }
            // Reached for AdmissionClosed, Draining and Disposed.
            if (_state != SharedApplicationLifetimeState.Accepting)
            {
                throw new InvalidOperationException(
                    "The application generation is not accepting attachments.");
            }

            var attachment = new Attachment(this, _composition!);
            _attachmentCount = checked(_attachmentCount + 1);
            return attachment;
        }
    }

    internal Attachment? TryAcquireExisting()
    {
        // Never constructs and never waits for the lock. It yields null when contended or not
        // accepting.
        if (!Monitor.TryEnter(_gate))
        {
            return null;
        }

        try
        {
            if (_state != SharedApplicationLifetimeState.Accepting)
            {
                return null;
            }
            Attachment attachment = new(this, _composition!);
            _attachmentCount = checked(_attachmentCount + 1);
            return attachment;
        }
        finally
        {
            Monitor.Exit(_gate);
        }
    }

    internal Task ShutdownAsync(CancellationToken cancellationToken = default)
    {
        TaskCompletionSource<bool>? completion = null;
        T? composition;
        Task attempt;
        lock (_gate)
        {
            // Other threads block on the lock during construction, so this is seen only when the
            // factory calls back on its own thread through the reentrant lock.
            if (_state == SharedApplicationLifetimeState.Constructing)
            {
                throw new InvalidOperationException(
                    "The application factory must not reenter its lifetime owner.");
            }
            if (_state == SharedApplicationLifetimeState.Disposed)
            {
                return Task.CompletedTask;
            }
            // Nothing was built, so it goes straight to Disposed without running any callbacks.
            if (_state == SharedApplicationLifetimeState.Absent)
            {
                _state = SharedApplicationLifetimeState.Disposed;
                return Task.CompletedTask;
            }

            composition = _composition;
            if (_state == SharedApplicationLifetimeState.Accepting)
            {
                _state = SharedApplicationLifetimeState.AdmissionClosed;
            }
            // Release signals only when the count reaches zero, so a count already at zero must be
            // signalled here.
            if (_attachmentCount == 0)
            {
                _attachmentsReleased.TrySetResult(true);
            }
            // Success returns early as Disposed, so a completed attempt here means the last run
            // failed.
            if (_shutdownAttempt is null || _shutdownAttempt.IsCompleted)
            {
                if (_disposeStarted)
                {
                    // Dispose already ran once, so the stored failure is returned instead of
                    // calling it again.
                    return Task.FromException(_lastFailure!);
                }
                completion = new TaskCompletionSource<bool>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                _shutdownAttempt = completion.Task;
                _state = SharedApplicationLifetimeState.Draining;
            }
            attempt = _shutdownAttempt;
        }

        if (completion is not null)
        {
            // Started outside the lock and not awaited; its result flows through completion. Only
            // this caller's token reaches the drain callback.
            _ = RunShutdownAsync(
                composition!, cancellationToken, completion);
        }
        // Cancelling the token ends only this caller's wait; the shutdown run continues.
        return cancellationToken.CanBeCanceled
            ? attempt.WaitAsync(cancellationToken)
            : attempt;
    }

    private async Task RunShutdownAsync(
        T composition,
        CancellationToken cancellationToken,
        TaskCompletionSource<bool> completion)
    {
        try
        {
            // Flags change outside the lock, but only one run is active at a time because a new
            // run starts only after the previous one completes.
            if (!_signaled)
            {
                _signalShutdown(composition);
                _signaled = true;
            }
            if (!_drained)
            {
                await _drainAsync(composition, cancellationToken)
                    .ConfigureAwait(false);
                _drained = true;
            }
            await _attachmentsReleased.Task.ConfigureAwait(false);
            // Set before disposing so that a throw from dispose is not retried.
            _disposeStarted = true;
            _dispose(composition);
            lock (_gate)
            {
                _composition = null;
                _lastFailure = null;
                _state = SharedApplicationLifetimeState.Disposed;
                completion.SetResult(true);
            }
        }
        catch (Exception failure)
        {
            lock (_gate)
            {
                _lastFailure = failure;
                _state = SharedApplicationLifetimeState.AdmissionClosed;
                completion.SetException(failure);
                // Reading Exception marks the fault observed in case no caller awaits the task.
                _ = completion.Task.Exception;
            }
        }
    }

    private void Release()
    {
        lock (_gate)
        {
            _attachmentCount--;
            // Releases made while still accepting do not complete the task; it completes only
            // after admission closes.
            if (_attachmentCount == 0
                && _state != SharedApplicationLifetimeState.Accepting)
            {
                _attachmentsReleased.TrySetResult(true);
            }
        }
    }

    internal sealed class Attachment : IDisposable
    {
        private SharedApplicationLifetime<T>? _owner;

        internal T Composition { get; }

        internal Attachment(SharedApplicationLifetime<T> owner, T composition)
        {
            _owner = owner;
            Composition = composition;
        }

        public void Dispose()
        {
            // The exchange makes Dispose idempotent across threads: only the first call finds the
            // owner and decrements the count.
            Interlocked.Exchange(ref _owner, null)?.Release();
        }
    }
}
