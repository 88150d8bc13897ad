namespace CyneTra.ArcGISProUI.Python;

/// <summary>
/// The script runs that one application composition serves. Shutdown stops admitting runs and asks
/// each one to stop; draining waits until every run has ended.
/// </summary>
internal sealed class AquaTwinPythonRunRegistry
{
    private readonly object _gate = new();
    private readonly Dictionary<string, (Action Stop, Task Completion)> _runs = new(StringComparer.Ordinal);
    private bool _accepting = true;

    internal bool IsDrained
    {
        get { lock (_gate) return _runs.Values.All(run => run.Completion.IsCompleted); }
    }

    /// <summary>
    /// Adds a run; it leaves the registry when its completion ends. Refused once shutdown has begun
    /// or when the run id is already served.
    /// </summary>
    internal void Register(string runId, Action stop, Task completion)
    {
        ArgumentNullException.ThrowIfNull(stop);
        ArgumentNullException.ThrowIfNull(completion);
        lock (_gate)
        {
            if (!_accepting)
                throw new InvalidOperationException("The application host is stopping and admits no new script run.");
            if (_runs.ContainsKey(runId))
                throw new InvalidOperationException("The script run is already served.");
            _runs.Add(runId, (stop, completion));
        }
        _ = completion.ContinueWith(_ =>
        {
            lock (_gate) _runs.Remove(runId);
        }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    internal void BeginShutdown()
    {
        Action[] stops;
        lock (_gate)
        {
            _accepting = false;
            stops = _runs.Values.Select(run => run.Stop).ToArray();
        }
        List<Exception>? failures = null;
        foreach (Action stop in stops)
        {
            try { stop(); }
            catch (Exception error) { (failures ??= []).Add(error); }
        }
        if (failures is not null)
            throw new AggregateException(failures);
    }

    /// <summary>Completes when every registered run has ended, whatever its outcome.</summary>
    internal async Task DrainAsync(CancellationToken cancellationToken)
    {
        Task[] completions;
        lock (_gate) completions = _runs.Values.Select(run => run.Completion).ToArray();
        Task all = Task.WhenAll(completions.Select(completion => completion.ContinueWith(
            _ => { }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default)));
        await all.WaitAsync(cancellationToken).ConfigureAwait(false);
    }
}
