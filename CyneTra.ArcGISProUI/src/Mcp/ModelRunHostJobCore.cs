using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.Domain.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Bounded generation-owned lifecycle index for McpRunner's background Model Run jobs.
/// The ArcGIS observation type is supplied by McpRunner and remains opaque here; this
/// class never invokes ArcGIS and is directly testable without the proprietary assembly.
/// It deliberately does not own, dispose, or create a MutationCompletion mutation lease.
/// </summary>
internal sealed class ModelRunHostJobCore<TObservation>
    where TObservation : class
{
    internal const string DirtyFailureReasonCode = "projectDirtyFailedAfterRunInvocation";

    private const int DefaultMaximumRetainedJobs = 256;
    private const string DefaultCapabilityId = "model.runExisting";
    private const string DefaultHandler = "ArcGisModelRunActionRunner";

    private readonly int _maximumRetainedJobs;
    private readonly Func<TObservation, Task> _completionAccessor;
    private readonly Func<TObservation, ModelRunHostObservationSnapshot> _snapshotAccessor;
    private readonly Action _dirtyProject;
    private readonly string _capabilityId;
    private readonly string _handler;
    private readonly object _jobsGate = new();
    private readonly Dictionary<string, ModelRunHostJobSlot<TObservation>> _jobs =
        new(StringComparer.Ordinal);

    /// <summary>
    /// A blank capability ID or handler falls back to the default, and capacity must be at least
    /// one.
    /// </summary>
    internal ModelRunHostJobCore(
        Func<TObservation, Task> completionAccessor,
        Func<TObservation, ModelRunHostObservationSnapshot> snapshotAccessor,
        Action dirtyProject,
        int maximumRetainedJobs = DefaultMaximumRetainedJobs,
        string capabilityId = DefaultCapabilityId,
        string handler = DefaultHandler)
    {
        if (maximumRetainedJobs < 1)
        {
            throw new ArgumentOutOfRangeException(
                nameof(maximumRetainedJobs),
                "At least one retained Model Run job is required.");
        }

        _completionAccessor = completionAccessor ?? throw new ArgumentNullException(nameof(completionAccessor));
        _snapshotAccessor = snapshotAccessor ?? throw new ArgumentNullException(nameof(snapshotAccessor));
        _dirtyProject = dirtyProject ?? throw new ArgumentNullException(nameof(dirtyProject));
        _maximumRetainedJobs = maximumRetainedJobs;
        _capabilityId = string.IsNullOrWhiteSpace(capabilityId) ? DefaultCapabilityId : capabilityId;
        _handler = string.IsNullOrWhiteSpace(handler) ? DefaultHandler : handler;
    }

    internal bool TryReserve(
        string actionId,
        ModelRunApprovalTarget approvedTarget,
        out ModelRunHostJobSlot<TObservation> slot,
        out ActionResult? failure)
    {
        ArgumentNullException.ThrowIfNull(approvedTarget);

        // Built outside the lock. On failure it is still returned through slot but never
        // registered, and its action ID is already trimmed.
        var candidate = new ModelRunHostJobSlot<TObservation>(
            actionId,
            approvedTarget,
            _completionAccessor,
            _snapshotAccessor);
        lock (_jobsGate)
        {
            // An ID in use is rejected even when that job is terminal, so an existing slot is
            // never overwritten.
            if (_jobs.ContainsKey(candidate.ActionId))
            {
                slot = candidate;
                failure = ActionResult.NotReady(
                    _capabilityId,
                    "The Model Run action job ID is already in use.",
                    new { reasonCode = "actionJobStateCollision" });
                return false;
            }

            // Pruning removes at most one terminal job. If every retained job is still running,
            // the reservation fails; for example, 256 running jobs at the default capacity.
            PruneOldestTerminalJobLocked();
            if (_jobs.Count >= _maximumRetainedJobs)
            {
                slot = candidate;
                failure = ActionResult.NotReady(
                    _capabilityId,
                    "This MCP generation has reached its retained Model Run job capacity.",
                    new { reasonCode = "actionJobCapacityReached" });
                return false;
            }

            _jobs.Add(candidate.ActionId, candidate);
            slot = candidate;
            failure = null;
            return true;
        }
    }

    /// <summary>
    /// Removes only this exact instance, and only before native acceptance. A different slot under
    /// the same ID is left alone.
    /// </summary>
    internal void RemoveIfEmpty(ModelRunHostJobSlot<TObservation> slot)
    {
        ArgumentNullException.ThrowIfNull(slot);
        lock (_jobsGate)
        {
            // Once the native launch has been accepted, the slot stays registered
            // until it is pruned as a terminal job.
            if (!slot.NativeLaunchAccepted && _jobs.TryGetValue(slot.ActionId, out var current) &&
                ReferenceEquals(current, slot))
            {
                _jobs.Remove(slot.ActionId);
            }
        }
    }

    internal ActionResult CreateLaunchedResult(
        ModelRunHostJobSlot<TObservation> slot,
        ActionJobContext jobContext)
    {
        ArgumentNullException.ThrowIfNull(slot);
        ArgumentNullException.ThrowIfNull(jobContext);
        var snapshot = slot.Snapshot();
        return ActionResult.JobLaunched(
                _capabilityId,
                _handler,
                jobContext,
                snapshot.Status,
                snapshot.Payload,
                snapshot.Message)
            .WithMutationCompletion(slot.Completion);
    }

    internal ActionResult GetStatus(string actionId)
    {
        if (!TryGetJob(actionId, out var slot))
        {
            return JobNotFound();
        }

        return CreateStatusResult(actionId, slot);
    }

    /// <summary>
    /// Native Model Run cancellation is not invented by this host. Cancel reports the
    /// current bounded owned status without claiming that native cooperative interruption exists.
    /// </summary>
    internal ActionResult Cancel(string actionId) => GetStatus(actionId);

    internal ActionResult CreateRejectedResult(ModelRunHostLaunchFinalizationResult finalization)
    {
        var reason = finalization.Rejection?.ReasonCode ?? "nativeLaunchRejected";
        var summary = finalization.Rejection?.Summary ?? "The native model Run was not accepted.";
        // A launch fault takes the top-level reason code, and the native rejection moves into
        // nativeDiagnostics. Both branches report projectModified as true.
        if (finalization.LaunchFault is not null)
        {
            return ActionResult.NotReady(
                _capabilityId,
                finalization.LaunchFault.Summary,
                new
                {
                    reasonCode = finalization.LaunchFault.ReasonCode,
                    retryable = false,
                    nativeDiagnostics = new { reasonCode = reason, summary },
                    projectModified = true,
                    launchFault = finalization.LaunchFault
                });
        }

        return ActionResult.NotReady(
            _capabilityId,
            summary,
            new
            {
                reasonCode = reason,
                retryable = false,
                nativeDiagnostics = new { reasonCode = reason, summary },
                projectModified = true,
                launchFault = (ModelRunLaunchFault?)null
            });
    }

    /// <summary>
    /// Normalizes the single foreground native return. Acceptance remains true even when
    /// dirty marking fails.
    /// </summary>
    internal ModelRunHostLaunchFinalizationResult FinalizeNativeReturn(
        ModelRunHostJobSlot<TObservation> slot,
        bool nativeLaunchAccepted,
        TObservation? acceptedObservation,
        string? rejectionReasonCode,
        string? rejectionSummary)
    {
        // The observation is passed only for an accepted launch. A repeated call returns the first
        // recorded acceptance.
        var accepted = slot.AttachNativeReturn(nativeLaunchAccepted, nativeLaunchAccepted ? acceptedObservation : null);
        ModelRunLaunchFault? launchFault = null;

        try
        {
            // The project is marked dirty whether or not the launch was accepted. A failure here
            // becomes a fault and never changes acceptance.
            _dirtyProject();
        }
        catch
        {
            launchFault = CreateDirtyFault();
            slot.RecordLaunchFault(launchFault.ReasonCode, launchFault.Summary);
        }
        finally
        {
            // Always marked, even when dirtying throws, so completion can still resolve once a
            // terminal observation arrives.
            slot.CompleteLaunchFinalization();
        }

        return new ModelRunHostLaunchFinalizationResult(
            accepted,
            launchFault,
            accepted
                ? null
                : new ModelRunHostLaunchRejection(
                    ModelRunHostText.Bound(rejectionReasonCode, "nativeLaunchRejected", 96),
                    ModelRunHostText.PathSafe(rejectionSummary, "The native model Run was not accepted.", 512)));
    }

    /// <summary>
    /// Converts an exception after the exact observation was accepted into bounded generation
    /// state. It deliberately does not observe completion, mark dirty state, allocate a mutation
    /// lease, or deny the already-issued native acceptance.
    /// </summary>
    internal void ContainPostAcceptFault(
        ModelRunHostJobSlot<TObservation> slot,
        string reasonCode,
        string summary)
    {
        ArgumentNullException.ThrowIfNull(slot);
        // Slots that were not accepted are left untouched, so their finalization state is
        // unchanged.
        if (!slot.NativeLaunchAccepted)
        {
            return;
        }

        try
        {
            // The slot keeps only its first fault, so an earlier dirty fault wins over this one.
            slot.RecordLaunchFault(reasonCode, summary);
        }
        finally
        {
            slot.CompleteLaunchFinalization();
        }
    }

    internal static ModelRunLaunchFault CreateDirtyFault() => new()
    {
        ReasonCode = DirtyFailureReasonCode,
        Summary = "ArcGIS project dirtying failed after the native model Run invocation."
    };

    /// <summary>
    /// The caller must hold _jobsGate. Only finalized terminal jobs with a timestamp qualify, and
    /// on equal timestamps the first one enumerated is removed.
    /// </summary>
    private void PruneOldestTerminalJobLocked()
    {
        if (_jobs.Count < _maximumRetainedJobs)
        {
            return;
        }

        ModelRunHostJobSlot<TObservation>? oldestTerminal = null;
        var oldestTerminalAtUtc = DateTimeOffset.MaxValue;
        foreach (var candidate in _jobs.Values)
        {
            if (candidate.TryGetTerminalAtUtc(out var terminalAtUtc) && terminalAtUtc < oldestTerminalAtUtc)
            {
                oldestTerminal = candidate;
                oldestTerminalAtUtc = terminalAtUtc;
            }
        }

        if (oldestTerminal is not null)
        {
            _jobs.Remove(oldestTerminal.ActionId);
        }
    }

    private bool TryGetJob(string actionId, out ModelRunHostJobSlot<TObservation> slot)
    {
        lock (_jobsGate)
        {
            // Blank IDs map to the empty key and others are trimmed, matching how slots normalize
            // their own ID.
            return _jobs.TryGetValue(string.IsNullOrWhiteSpace(actionId) ? string.Empty : actionId.Trim(), out slot!);
        }
    }

    private ActionResult CreateStatusResult(string actionId, ModelRunHostJobSlot<TObservation> slot)
    {
        var snapshot = slot.Snapshot();
        return ActionResult.JobStatus(
            _capabilityId,
            _handler,
            actionId,
            snapshot.Status,
            snapshot.Payload,
            snapshot.Message);
    }

    private ActionResult JobNotFound() => ActionResult.NotReady(
        _capabilityId,
        "The Model Run action job was not found in this MCP generation.",
        new { reasonCode = "actionJobNotFound" });
}
