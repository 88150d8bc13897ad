/*
 * Holds the inputs and outcomes of a Twin Builder INP run. An immutable record gathers the source,
 * project, scenario, map target, existing-twin policy and output paths that must be settled before
 * the run. A result type reports how releasing the approved source lease ended. A mutable holder
 * tracks the target while it is being changed. The precondition record is filled through object
 * initializers, and its string and list members default to empty rather than null.
 */
using System.Collections.Generic;
using System.IO;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;

namespace CyneTra.ModelModule;

internal sealed record TwinBuilderInpExecutionPreconditions
{
    internal string SelectedSourcePath { get; init; } = string.Empty;
    internal string ProjectKey { get; init; } = string.Empty;
    internal string ProjectFolder { get; init; } = string.Empty;
    internal string Scenario { get; init; } = string.Empty;
    internal string Domain { get; init; } = string.Empty;
    internal TwinBuilderSpatialReferenceDescriptor SpatialReference { get; init; }
    internal string TargetMapMode { get; init; } = string.Empty;
    internal string TargetMapIdentity { get; init; } = string.Empty;
    internal string ExistingTwinPolicy { get; init; } = string.Empty;
    internal string ModelGdbPath { get; init; } = string.Empty;
    internal string ModelOutputPath { get; init; } = string.Empty;
    internal string ModelReportPath { get; init; } = string.Empty;
    internal string ModelRunPath { get; init; } = string.Empty;
    internal string BaseInpPath { get; init; } = string.Empty;
    internal string ScenarioInpPath { get; init; } = string.Empty;
    /// <summary>
    /// The collection expression yields an empty list, so callers can enumerate destinations
    /// without a null check.
    /// </summary>
    internal IReadOnlyList<TwinBuilderAlternativeDestination> AlternativeDestinations { get; init; } = [];
    internal string AppendTargetIdentity { get; init; } = string.Empty;
    internal string AppendTargetFingerprint { get; init; } = string.Empty;
}

internal sealed record TwinBuilderAlternativeDestination(
    int AlternativeType,
    string Path);

internal sealed class TwinBuilderInpSourceCleanupResult
{
    /// <summary>
    /// Private, so each flag combination can only come from the four factory methods below.
    /// </summary>
    private TwinBuilderInpSourceCleanupResult(
        bool succeeded,
        bool deferred,
        bool cleanupPending,
        bool alreadyClean,
        bool cleanupRequested,
        string message)
    {
        Succeeded = succeeded;
        Deferred = deferred;
        CleanupPending = cleanupPending;
        AlreadyClean = alreadyClean;
        CleanupRequested = cleanupRequested;
        Message = message;
    }

    internal bool Succeeded { get; }

    internal bool Deferred { get; }

    internal bool CleanupPending { get; }

    internal bool AlreadyClean { get; }

    internal bool CleanupRequested { get; }

    internal string Message { get; }

    /// <summary>
    /// Counts as success with CleanupRequested false, so a caller checking only Succeeded cannot
    /// tell this apart from an actual release.
    /// </summary>
    internal static TwinBuilderInpSourceCleanupResult NotRequested()
    {
        return new TwinBuilderInpSourceCleanupResult(
            succeeded: true,
            deferred: false,
            cleanupPending: false,
            alreadyClean: false,
            cleanupRequested: false,
            message: "Cleanup was not requested.");
    }

    /// <summary>
    /// AlreadyClean changes only that flag and the message; both outcomes report success with
    /// nothing pending.
    /// </summary>
    internal static TwinBuilderInpSourceCleanupResult Success(bool alreadyClean)
    {
        return new TwinBuilderInpSourceCleanupResult(
            succeeded: true,
            deferred: false,
            cleanupPending: false,
            alreadyClean: alreadyClean,
            cleanupRequested: true,
            message: alreadyClean
                ? "The approved Twin Builder INP source lease was already released."
                : "The approved Twin Builder INP source lease was released.");
    }

    /// <summary>
    /// Shares Succeeded false and CleanupPending true with Failure; only the Deferred flag
    /// separates a postponed release from a failed one.
    /// </summary>
    internal static TwinBuilderInpSourceCleanupResult DeferredResult(string message)
    {
        return new TwinBuilderInpSourceCleanupResult(
            succeeded: false,
            deferred: true,
            cleanupPending: true,
            alreadyClean: false,
            cleanupRequested: true,
            message: message);
    }

    internal static TwinBuilderInpSourceCleanupResult Failure(string message)
    {
        return new TwinBuilderInpSourceCleanupResult(
            succeeded: false,
            deferred: false,
            cleanupPending: true,
            alreadyClean: false,
            cleanupRequested: true,
            message: message);
    }
}

/// <summary>
/// Approved is fixed at construction, while Expected starts equal to it and may be reassigned.
/// Comparing the two therefore shows whether the expected target has moved away from what was
/// approved.
/// </summary>
internal sealed class TwinBuilderTargetRuntimeState
{
    internal TwinBuilderTargetRuntimeState(TwinBuilderTargetPrecondition approved)
    {
        Approved = approved;
        Expected = approved;
    }

    internal TwinBuilderTargetPrecondition Approved { get; }

    internal TwinBuilderTargetPrecondition Expected { get; set; }

    /// <summary>
    /// Holds the enum's default value until a caller assigns a phase.
    /// </summary>
    internal TwinBuilderTargetMutationPhase Phase { get; set; }
}
