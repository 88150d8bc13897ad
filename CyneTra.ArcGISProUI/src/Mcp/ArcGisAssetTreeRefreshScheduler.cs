/*
 * Debounces asset tree refresh requests: each request restarts a one-shot timer, so requests
 * arriving within the delay of each other lead to one refresh call after the last. A lock shared
 * by requests, disposal and the timer callback stops requests from rearming a disposed timer and
 * skips refreshes once disposed.
 */
using CyneTra.AssetModule;
using System;
using System.Threading;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisAssetTreeRefreshScheduler : IArcGisAssetTreeRefreshScheduler, IDisposable
{
    private static readonly TimeSpan DefaultDelay = TimeSpan.FromSeconds(2);

    private readonly Timer _timer;
    private readonly TimeSpan _delay;
    private readonly Func<bool> _refresh;
    private readonly object _gate = new();
    private bool _disposed;

    internal ArcGisAssetTreeRefreshScheduler() : this(DefaultDelay, DocWinData.TryRefreshAssetTree)
    {
    }

    internal ArcGisAssetTreeRefreshScheduler(TimeSpan delay, Func<bool> refresh)
    {
        if (delay <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(delay));
        }

        _delay = delay;
        _refresh = refresh ?? throw new ArgumentNullException(nameof(refresh));
        // The timer starts disarmed, so nothing runs until RequestRefresh sets a due time.
        _timer = new Timer(Refresh, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }

    public string RequestRefresh()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return "Data Explorer asset tree refresh was not scheduled because the MCP generation is stopping.";
            }

            // Restarting the countdown with no period makes it fire once; with a 2s delay,
            // requests at 0s and 1.5s give one refresh at 3.5s.
            _timer.Change(_delay, Timeout.InfiniteTimeSpan);
            return "Data Explorer asset tree refresh scheduled.";
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _timer.Dispose();
        }
    }

    private void Refresh(object? state)
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }
        }

        // The refresh runs outside the lock, so a slow refresh does not block requests or
        // disposal; its result and any exception are discarded on the timer thread.
        try
        {
            _ = _refresh();
        }
        catch
        {
        }
    }
}
