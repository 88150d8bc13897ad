using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.Domain.Model;
using System;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Exclusive bounded state for one launched Model Run. TObservation is an opaque ArcGIS-side
/// capability; this file never references ArcGIS or exposes the observation during status reads.
/// </summary>
internal sealed class ModelRunHostJobSlot<TObservation>
    where TObservation : class
{
    private readonly object _gate = new();
    /// <summary>
    /// Resolves only after both launch finalization and a terminal observation, whichever comes
    /// last. It is never faulted, so a job whose observation is lost never completes.
    /// </summary>
    private readonly TaskCompletionSource<object?> _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly ModelRunApprovalTarget _approvedTarget;
    private readonly Func<TObservation, Task> _completionAccessor;
    private readonly Func<TObservation, ModelRunHostObservationSnapshot> _snapshotAccessor;
    private TObservation? _observation;
    private ModelRunHostObservationSnapshot? _terminalObservation;
    private ModelRunLaunchFault? _launchFault;
    /// <summary>
    /// Starts true, so snapshots taken before the native return do not report a lost observation.
    /// </summary>
    private bool _observationAvailable = true;
    private bool _nativeLaunchAttached;
    private bool _nativeLaunchAccepted;
    private bool _launchFinalizationCompleted;

    internal ModelRunHostJobSlot(
        string actionId,
        ModelRunApprovalTarget approvedTarget,
        Func<TObservation, Task> completionAccessor,
        Func<TObservation, ModelRunHostObservationSnapshot> snapshotAccessor)
    {
        ActionId = string.IsNullOrWhiteSpace(actionId) ? string.Empty : actionId.Trim();
        _approvedTarget = approvedTarget ?? throw new ArgumentNullException(nameof(approvedTarget));
        _completionAccessor = completionAccessor ?? throw new ArgumentNullException(nameof(completionAccessor));
        _snapshotAccessor = snapshotAccessor ?? throw new ArgumentNullException(nameof(snapshotAccessor));
    }

    internal string ActionId { get; }
    internal Task Completion => _completion.Task;
    internal TObservation? Observation { get { lock (_gate) return _observation; } }
    internal bool NativeLaunchAccepted { get { lock (_gate) return _nativeLaunchAccepted; } }

    /// <summary>
    /// Only jobs whose launch was finalized and whose terminal observation carries a timestamp are
    /// eligible for pruning.
    /// </summary>
    internal bool TryGetTerminalAtUtc(out DateTimeOffset terminalAtUtc)
    {
        lock (_gate)
        {
            if (_launchFinalizationCompleted &&
                _terminalObservation?.IsTerminal == true &&
                _terminalObservation.TerminalAtUtc.HasValue)
            {
                terminalAtUtc = _terminalObservation.TerminalAtUtc.Value;
                return true;
            }
        }

        terminalAtUtc = default;
        return false;
    }

    internal bool AttachNativeReturn(bool nativeLaunchAccepted, TObservation? observationHandle)
    {
        TObservation? observation = null;
        lock (_gate)
        {
            // The first native return wins, and later calls only read back its acceptance.
            if (_nativeLaunchAttached)
            {
                return _nativeLaunchAccepted;
            }

            _nativeLaunchAttached = true;
            _nativeLaunchAccepted = nativeLaunchAccepted;
            if (_nativeLaunchAccepted)
            {
                observation = observationHandle;
                _observation = observation;
                if (observation is null)
                {
                    // An accepted launch without a handle can never reach a terminal state, so its
                    // status stays running.
                    RecordObservationUnavailableLocked();
                }
            }
        }

        if (observation is not null)
        {
            // Started outside the lock. Accessor failures are caught within it, so the discarded
            // task carries no unobserved exception.
            _ = ObserveTerminalAsync(observation);
        }

        return _nativeLaunchAccepted;
    }

    internal void RecordLaunchFault(string reasonCode, string summary)
    {
        lock (_gate)
        {
            // The first recorded fault wins, whether it comes from launch finalization or from a
            // lost observation.
            _launchFault ??= new ModelRunLaunchFault
            {
                ReasonCode = ModelRunHostText.Bound(reasonCode, "modelRunLaunchFinalizationFailed", 96),
                Summary = ModelRunHostText.PathSafe(
                    summary,
                    "Model Run launch finalization failed.",
                    512)
            };
        }
    }

    internal void CompleteLaunchFinalization()
    {
        var complete = false;
        lock (_gate)
        {
            _launchFinalizationCompleted = true;
            complete = CanCompleteLocked();
        }

        if (complete)
        {
            _completion.TrySetResult(null);
        }
    }

    internal ModelRunHostJobSnapshot Snapshot()
    {
        TObservation? observation;
        ModelRunHostObservationSnapshot? terminal;
        ModelRunLaunchFault? launchFault;
        bool finalizationCompleted;
        bool available;
        lock (_gate)
        {
            observation = _observation;
            terminal = _terminalObservation;
            launchFault = _launchFault;
            finalizationCompleted = _launchFinalizationCompleted;
            available = _observationAvailable;
        }

        // Once a terminal observation is cached, the accessor is not called again. A live snapshot
        // is taken outside the lock, so a slow accessor does not block other slot calls.
        var native = terminal;
        if (native is null && observation is not null)
        {
            try
            {
                native = _snapshotAccessor(observation);
            }
            catch
            {
                // Marks the observation unavailable until a terminal observation arrives and
                // resets the flag.
                available = false;
                lock (_gate)
                {
                    RecordObservationUnavailableLocked();
                }
            }
        }

        var status = ResolveStatus(native, launchFault, finalizationCompleted, available);
        var message = ResolveMessage(status);
        var terminalSummary = ResolveTerminalSummary(status, native, launchFault);
        var payload = new ModelRunActionStatusPayload
        {
            ProjectDisplayName = _approvedTarget.ProjectDisplayName,
            Domain = native?.Domain ?? _approvedTarget.Domain,
            Scenario = native?.Scenario ?? _approvedTarget.Scenario,
            Workflow = _approvedTarget.Workflow,
            StartedAtUtc = native?.StartedAtUtc,
            TerminalAtUtc = native?.TerminalAtUtc,
            ProgressPercentage = native?.ProgressPercentage ?? 0,
            ProgressMessage = native?.ProgressMessage ?? string.Empty,
            ProgressStatus = native?.ProgressStatus ?? string.Empty,
            NativeResult = native?.NativeResult,
            NativeCancelled = native?.NativeCancelled ?? false,
            CompletedWithWarning = native?.CompletedWithWarning ?? false,
            ObservationAvailable = available,
            LaunchFinalizationCompleted = finalizationCompleted,
            LaunchFault = launchFault,
            TerminalSummary = terminalSummary
        };

        return new ModelRunHostJobSnapshot(status, message, payload);
    }

    private async Task ObserveTerminalAsync(TObservation observation)
    {
        ModelRunHostObservationSnapshot? terminal = null;
        try
        {
            await _completionAccessor(observation).ConfigureAwait(false);
            var snapshot = _snapshotAccessor(observation);
            if (snapshot.IsTerminal)
            {
                terminal = snapshot;
            }
        }
        catch
        {
            // Completion exceptions remain inside the job and are reported as an
            // unavailable observation.
        }

        var complete = false;
        lock (_gate)
        {
            if (terminal is null)
            {
                RecordObservationUnavailableLocked();
            }
            else
            {
                _terminalObservation = terminal;
                _observationAvailable = true;
            }

            complete = CanCompleteLocked();
        }

        if (complete)
        {
            _completion.TrySetResult(null);
        }
    }

    private bool CanCompleteLocked() =>
        _launchFinalizationCompleted && _terminalObservation?.IsTerminal == true;

    private void RecordObservationUnavailableLocked()
    {
        _observationAvailable = false;
        _launchFault ??= new ModelRunLaunchFault
        {
            ReasonCode = "nativeObservationUnavailable",
            Summary = "Exact native model Run observation is unavailable; status remains nonterminal."
        };
    }

    private static string ResolveStatus(
        ModelRunHostObservationSnapshot? native,
        ModelRunLaunchFault? launchFault,
        bool finalizationCompleted,
        bool observationAvailable)
    {
        // A lost or not-yet-reported observation reads as running, never as terminal.
        if (!observationAvailable || native is null)
        {
            return "running";
        }

        // A native terminal state is held back as queued or running until launch finalization
        // completes.
        if (!native.IsTerminal || !finalizationCompleted)
        {
            return string.Equals(native.NativeLifecycle, "queued", StringComparison.Ordinal)
                ? "queued"
                : "running";
        }

        if (native.NativeCancelled)
        {
            return "cancelled";
        }

        // Completion needs no launch fault, no failure summary and NativeResult true. A null
        // result or a dirty-project fault turns a successful run into failed.
        return launchFault is null &&
               string.IsNullOrWhiteSpace(native.TerminalFailureSummary) &&
               native.NativeResult.GetValueOrDefault()
            ? "completed"
            : "failed";
    }

    private static string ResolveMessage(string status) => status switch
    {
        "queued" => "Native model Run is queued.",
        "running" => "Native model Run is running.",
        "completed" => "Native model Run completed.",
        "cancelled" => "Native model Run was cancelled by the AquaTwin UI.",
        _ => "Native model Run failed."
    };

    private static string? ResolveTerminalSummary(
        string status,
        ModelRunHostObservationSnapshot? native,
        ModelRunLaunchFault? launchFault)
    {
        if (!ActionJobStatus.IsTerminal(status))
        {
            return null;
        }

        // Cancellation ignores any launch fault and uses the native summary or a fixed text.
        if (string.Equals(status, "cancelled", StringComparison.Ordinal))
        {
            return native?.TerminalSummary ?? "Native model Run was cancelled by the AquaTwin UI.";
        }

        // A launch fault summary outranks the native terminal summary.
        return launchFault?.Summary ??
               native?.TerminalSummary ??
               (string.Equals(status, "completed", StringComparison.Ordinal)
                   ? "Native model Run completed."
                   : "Native model Run failed.");
    }
}

internal sealed class ModelRunHostLaunchRejection
{
    internal ModelRunHostLaunchRejection(string reasonCode, string summary)
    {
        ReasonCode = reasonCode;
        Summary = summary;
    }

    internal string ReasonCode { get; }
    internal string Summary { get; }
}

internal sealed class ModelRunHostObservationSnapshot
{
    internal string GenerationId { get; init; } = string.Empty;
    internal string NativeLifecycle { get; init; } = "queued";
    internal string Domain { get; init; } = string.Empty;
    internal string Scenario { get; init; } = string.Empty;
    internal DateTimeOffset StartedAtUtc { get; init; }
    internal DateTimeOffset? TerminalAtUtc { get; init; }
    internal string ProgressMessage { get; init; } = string.Empty;
    internal string ProgressStatus { get; init; } = string.Empty;
    internal int ProgressPercentage { get; init; }
    internal bool? NativeResult { get; init; }
    internal bool NativeCancelled { get; init; }
    internal bool CompletedWithWarning { get; init; }
    internal string? TerminalFailureSummary { get; init; }
    internal string? TerminalSummary { get; init; }

    /// <summary>
    /// Only the exact ordinal text "terminal" counts; any other lifecycle is nonterminal.
    /// </summary>
    internal bool IsTerminal =>
        string.Equals(NativeLifecycle, "terminal", StringComparison.Ordinal);
}
