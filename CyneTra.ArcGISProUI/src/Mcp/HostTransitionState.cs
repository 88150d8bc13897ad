using System;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Serializes one in-process MCP transition at a time without providing a durable lock.
/// The callback owns the native WebHost lifecycle; this type only authorizes that work.
/// </summary>
internal sealed class HostTransitionState
{
    private readonly object _gate = new();
    private Attempt? _current;
    internal Attempt? Current { get { lock (_gate) return _current; } }
    internal bool IsTransitioning
    {
        // An attempt whose callback finished and which now reports canceled no longer counts as
        // transitioning.
        get { lock (_gate) return _current is not null && !CanRecover(_current); }
    }

    internal Attempt Begin(Func<bool> isCanceled)
    {
        if (isCanceled is null) throw new ArgumentNullException(nameof(isCanceled));
        lock (_gate)
        {
            // Any earlier attempt is replaced unconditionally. Holders of the old attempt then
            // fail every reference check below.
            return _current = new Attempt(isCanceled);
        }
    }

    internal void CompleteCallback(Attempt attempt)
    {
        lock (_gate)
        {
            if (ReferenceEquals(_current, attempt)) attempt.CallbackCompleted = true;
        }
    }

    internal bool TryRecover(Attempt expected)
    {
        lock (_gate)
        {
            if (!ReferenceEquals(_current, expected)) return false;
            // A null expected matches only when no attempt is current, and then succeeds.
            if (expected is not null && !CanRecover(expected)) return false;
            _current = null;
            return true;
        }
    }

    internal bool TryEnd(Attempt? expected)
    {
        lock (_gate)
        {
            // Ending needs only a completed callback. Cancellation is not consulted here.
            if (expected is null || !ReferenceEquals(_current, expected) || !expected.CallbackCompleted) return false;
            _current = null;
            return true;
        }
    }

    private static bool CanRecover(Attempt attempt) => attempt.CallbackCompleted && attempt.IsCanceled();

    internal sealed class Attempt
    {
        internal Attempt(Func<bool> isCanceled) { IsCanceled = isCanceled; }
        internal readonly Func<bool> IsCanceled;
        internal bool CallbackCompleted;
    }
}
