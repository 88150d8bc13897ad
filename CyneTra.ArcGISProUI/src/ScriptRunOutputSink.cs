/*
 * Routes the progress of one saved script run to the message dock pane and holds that progress
 * while the pane does not exist yet. Every public call and Dispose is marshalled synchronously
 * onto the UI dispatcher, and no action runs once the sink is disposed. BeginRun sets the current
 * run id; UpdateRun, ReleaseRun and ClearRun act only when their id matches it.
 * ApplyPendingSnapshot is the single path to the pane, called after each change and again when the
 * MessagePaneCreated event reports a new pane. It replays either a stored completed summary or the
 * newest pending snapshot, sending BeginScriptRun first if the pane has not seen this run yet.
 */
using System.Windows;
using System.Windows.Threading;

using CyneTra.AssetModule.Scripts;

namespace CyneTra.ArcGISProUI;

internal sealed class ScriptRunOutputSink : IScriptRunOutputSink, IDisposable
{
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// Id of the run being tracked; calls carrying any other id are ignored.
    /// </summary>
    private string? _currentRunId;
    /// <summary>
    /// Newest accepted snapshot, used as the baseline for rejecting stale updates.
    /// </summary>
    private SavedProgramRunSnapshot? _currentSnapshot;
    /// <summary>
    /// Snapshot not yet pushed to the pane; cleared once applied.
    /// </summary>
    private SavedProgramRunSnapshot? _pendingSnapshot;
    /// <summary>
    /// Summary kept when a run is released while no pane exists, so a pane created later can show
    /// the finished output.
    /// </summary>
    private PendingRunInformation? _pendingReleasedInformation;
    /// <summary>
    /// True until the pane has received BeginScriptRun for the current run.
    /// </summary>
    private bool _pendingBegin;
    private bool _currentRunReleased;
    private bool _disposed;

    internal ScriptRunOutputSink()
    {
        // Uses the WPF application's dispatcher, or the constructing thread's dispatcher when
        // there is no application.
        _dispatcher = System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        DockPaneMessageView.MessagePaneCreated += OnMessagePaneCreated;
    }

    /// <summary>
    /// A new run replaces any previous one and discards a stored summary. If the pane already
    /// exists after Show, begin and update are pushed at once; otherwise they wait for the
    /// pane-created event.
    /// </summary>
    public void BeginRun(SavedProgramRunSnapshot snapshot)
    {
        OnDispatcher(() =>
        {
            _currentRunId = snapshot.RunId;
            _currentSnapshot = snapshot;
            _pendingSnapshot = snapshot;
            _pendingReleasedInformation = null;
            _pendingBegin = true;
            _currentRunReleased = false;
            DockPaneMessageViewModel.Show();
            ApplyPendingSnapshot();
        });
    }

    public void UpdateRun(SavedProgramRunSnapshot snapshot)
    {
        OnDispatcher(() =>
        {
            // Updates are dropped when they belong to another run, arrive after release, or are
            // older than the snapshot already held.
            if (!string.Equals(_currentRunId, snapshot.RunId, StringComparison.Ordinal))
                return;
            if (_currentRunReleased)
                return;
            if (_currentSnapshot is not null && IsOlderSnapshot(snapshot, _currentSnapshot))
                return;

            _currentSnapshot = snapshot;
            _pendingSnapshot = snapshot;
            ApplyPendingSnapshot();
        });
    }

    public void ReleaseRun(string runId)
    {
        OnDispatcher(() =>
        {
            if (!string.Equals(_currentRunId, runId, StringComparison.Ordinal) || _currentRunReleased)
                return;

            // An existing pane is flushed first, so it receives the last update before the
            // release.
            DockPaneMessageView? view = DockPaneMessageView.TryGetInstance();
            if (view is not null)
                ApplyPendingSnapshot();
            SavedProgramRunSnapshot? snapshot = _pendingSnapshot ?? _currentSnapshot;
            // A summary is kept only when there is no pane. _currentRunId stays set, so ClearRun
            // still matches and later updates for this run hit the released check.
            _pendingReleasedInformation = view is null && snapshot is not null
                ? new PendingRunInformation(
                    snapshot.RunId,
                    snapshot.ProgramName,
                    snapshot.StandardOutput,
                    snapshot.LogsTruncated)
                : null;
            _currentSnapshot = null;
            _pendingSnapshot = null;
            _pendingBegin = false;
            _currentRunReleased = true;
            view?.ReleaseScriptRun(runId);
        });
    }

    /// <summary>
    /// Only the current run can be cleared; this forgets the run completely, including any stored
    /// summary.
    /// </summary>
    public void ClearRun(string runId)
    {
        OnDispatcher(() =>
        {
            if (!string.Equals(_currentRunId, runId, StringComparison.Ordinal))
                return;

            _currentRunId = null;
            _currentSnapshot = null;
            _pendingSnapshot = null;
            _pendingReleasedInformation = null;
            _pendingBegin = false;
            _currentRunReleased = false;
            DockPaneMessageView.TryGetInstance()?.ClearScriptRun(runId);
        });
    }

    private void ApplyPendingSnapshot()
    {
        DockPaneMessageView? view = DockPaneMessageView.TryGetInstance();
        if (view is null)
            return;

        // A stored summary takes precedence: it is replayed as begin, update and release of a
        // synthetic terminal snapshot with state "completed", and nothing else is applied on this
        // pass.
        if (_pendingReleasedInformation is { } releasedInformation)
        {
            _pendingReleasedInformation = null;
            var completedSnapshot = new SavedProgramRunSnapshot
            {
                RunId = releasedInformation.RunId,
                ProgramName = releasedInformation.ProgramName,
                State = "completed",
                IsTerminal = true,
                StandardOutput = releasedInformation.StandardOutput,
                LogsTruncated = releasedInformation.LogsTruncated
            };
            view.BeginScriptRun(completedSnapshot);
            view.UpdateScriptRun(completedSnapshot);
            view.ReleaseScriptRun(releasedInformation.RunId);
            return;
        }

        if (_pendingSnapshot is null)
            return;

        SavedProgramRunSnapshot snapshot = _pendingSnapshot;
        _pendingSnapshot = null;
        // BeginScriptRun is sent at most once per run; later passes send only updates.
        if (_pendingBegin)
        {
            _pendingBegin = false;
            view.BeginScriptRun(snapshot);
        }

        view.UpdateScriptRun(snapshot);
    }

    private void OnMessagePaneCreated(DockPaneMessageView view)
    {
        if (!_disposed)
            ApplyPendingSnapshot();
    }

    private void OnDispatcher(Action action)
    {
        // Runs inline on the UI thread; otherwise Invoke blocks the caller at Send priority until
        // the action completes. The disposed check runs inside the dispatched action, so work
        // queued before Dispose does nothing once disposal has happened.
        if (_dispatcher.CheckAccess())
        {
            if (!_disposed)
                action();
        }
        else
        {
            _dispatcher.Invoke(
                () =>
                {
                    if (!_disposed)
                        action();
                },
                DispatcherPriority.Send);
        }
    }

    /// <summary>
    /// Treats a candidate as older if it goes backwards in any field that should only advance.
    /// Example: current stdout "abc" and candidate "ab" gives true because "ab" does not start with
    /// "abc", while "abcd" passes that check. A settled candidate with the same settled time as the
    /// current one is not rejected by the time check.
    /// </summary>
    private static bool IsOlderSnapshot(
        SavedProgramRunSnapshot candidate,
        SavedProgramRunSnapshot current)
    {
        if (current.IsTerminal && !candidate.IsTerminal)
            return true;
        if (current.SettledUtc is { } currentSettledUtc &&
            (candidate.SettledUtc is not { } candidateSettledUtc
                || candidateSettledUtc < currentSettledUtc))
        {
            return true;
        }

        if (current.CancellationRequested && !candidate.CancellationRequested)
            return true;
        if (StateRank(candidate) < StateRank(current))
            return true;
        if (!candidate.StandardOutput.StartsWith(
                current.StandardOutput,
                StringComparison.Ordinal))
        {
            return true;
        }

        if (!candidate.StandardError.StartsWith(
                current.StandardError,
                StringComparison.Ordinal))
        {
            return true;
        }

        if (current.LogsTruncated && !candidate.LogsTruncated)
            return true;
        if (current.ResultAvailable && !candidate.ResultAvailable)
            return true;
        return !string.IsNullOrEmpty(current.Error)
            && !candidate.Error.StartsWith(current.Error, StringComparison.Ordinal);
    }

    /// <summary>
    /// Terminal snapshots rank 3 whatever their text; state names compare case-insensitively, and
    /// unknown states rank 0 like "starting". Example: current "running" (1) against candidate
    /// "Starting" (0) is older.
    /// </summary>
    private static int StateRank(SavedProgramRunSnapshot snapshot)
    {
        if (snapshot.IsTerminal)
            return 3;

        return snapshot.State.ToLowerInvariant() switch
        {
            "starting" => 0,
            "running" => 1,
            "stopping" => 2,
            _ => 0
        };
    }

    /// <summary>
    /// After this runs, OnDispatcher drops every action, including ones from later calls.
    /// </summary>
    public void Dispose()
    {
        OnDispatcher(() =>
        {
            DockPaneMessageView.MessagePaneCreated -= OnMessagePaneCreated;
            _currentSnapshot = null;
            _pendingSnapshot = null;
            _pendingReleasedInformation = null;
            _disposed = true;
        });
    }

    /// <summary>
    /// Holds only the fields needed to rebuild a completed snapshot for a pane created after
    /// release.
    /// </summary>
    private sealed class PendingRunInformation
    {
        internal PendingRunInformation(
            string runId,
            string programName,
            string standardOutput,
            bool logsTruncated)
        {
            RunId = runId;
            ProgramName = programName;
            StandardOutput = standardOutput;
            LogsTruncated = logsTruncated;
        }

        internal string RunId { get; }

        internal string ProgramName { get; }

        internal string StandardOutput { get; }

        internal bool LogsTruncated { get; }
    }
}
