/*
 * Holds a replaceable SharedApplicationLifetime generation behind a single lock and adds a
 * host-level admission flag. Acquire and TryAcquireExisting take attachments from the current
 * generation while the flag is set. ShutdownAsync clears the flag and shuts that generation down.
 * TryResume can then install a fresh generation, but only once the old one holds no composition
 * and is not constructing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class SharedApplicationHost<T> where T : class
{
    private readonly Func<SharedApplicationLifetime<T>> _createLifetime;
    private readonly object _gate = new();
    private SharedApplicationLifetime<T> _generation;
    private bool _allowAttachments = true;

    internal SharedApplicationHost(
        Func<T> factory,
        Action<T> signalShutdown,
        Func<T, CancellationToken, Task> drainAsync,
        Action<T> dispose)
    {
        // Every generation created later reuses the same four callbacks.
        _createLifetime = () => new SharedApplicationLifetime<T>(
            factory,
            signalShutdown,
            drainAsync,
            dispose);
        _generation = _createLifetime();
    }

    internal bool OwnsGeneration
    {
        get
        {
            lock (_gate)
            {
                return _generation.OwnsGeneration;
            }
        }
    }

    internal bool IsAccepting
    {
        get
        {
            lock (_gate)
            {
                return _allowAttachments
                    && _generation.State == SharedApplicationLifetimeState.Accepting;
            }
        }
    }

    internal SharedApplicationLifetime<T>.Attachment Acquire()
    {
        lock (_gate)
        {
            if (!_allowAttachments)
            {
                throw new InvalidOperationException(
                    "The application host is not accepting attachments.");
            }

            // The generation's factory runs while this host lock is held, so TryAcquireExisting
            // and resume calls wait or back off until construction ends.
            return _generation.Acquire();
        }
    }

    internal SharedApplicationLifetime<T>.Attachment? TryAcquireExisting()
    {
        // Returns null instead of blocking whenever another thread holds the gate, for example
        // during construction inside Acquire.
        if (!Monitor.TryEnter(_gate))
        {
            return null;
        }

        try
        {
            return _allowAttachments ? _generation.TryAcquireExisting() : null;
        }
        finally
        {
            Monitor.Exit(_gate);
        }
    }

    internal Task ShutdownAsync(CancellationToken cancellationToken = default)
    {
        SharedApplicationLifetime<T> generation;
        lock (_gate)
        {
            // Clearing the flag under the lock makes later Acquire calls throw. The shutdown
            // itself is awaited outside the lock so callers are not blocked on the gate meanwhile.
            _allowAttachments = false;
            generation = _generation;
        }

        return generation.ShutdownAsync(cancellationToken);
    }

    internal bool TryResume()
    {
        lock (_gate)
        {
            return TryResumeLocked();
        }
    }

    internal SharedApplicationLifetime<T>.Attachment? TryResumeAndAcquire()
    {
        lock (_gate)
        {
            if (!TryResumeLocked())
            {
                return null;
            }

            // Acquiring inside the same lock stops a shutdown from slipping in between resume and
            // acquire.
            return _generation.Acquire();
        }
    }

    private bool TryResumeLocked()
    {
        // Already admitting, so the current generation is kept.
        if (_allowAttachments)
        {
            return true;
        }
        // A generation that still holds a composition (for example, after a failed shutdown) or is
        // constructing blocks resume, so two compositions never coexist.
        if (_generation.OwnsGeneration)
        {
            return false;
        }

        // The new generation starts Absent and builds its composition on the first Acquire.
        _generation = _createLifetime();
        _allowAttachments = true;
        return true;
    }
}
