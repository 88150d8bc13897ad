/*
 * Defines the presentation-independent Twin Builder state and the rules behind it. A released
 * execution plan is reduced to a summary that keeps its copied lists and turns its output paths
 * into project-relative ones. String policies, spatial-reference modes and INP paths are
 * normalized here, and unknown values throw InvalidOperationException. Import start runs inside a
 * boundary that turns non-fatal exceptions into failure results. After a terminal outcome, plan
 * cleanup is reconciled. Each asset category maps to a domain, an INP implementation and the
 * license check it needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.ModelModule;

#region Semantic state

/// <summary>Presentation-independent Twin Builder state describing command availability, inputs, progress, and outcome.</summary>
/// <remarks>
/// Empty strings, empty collections, and null nullable values mean that no value exists for that field.
/// </remarks>
public sealed class TwinBuilderSemanticState
{
    /// <summary>
    /// TwinBuilderSemanticContract.IsTerminalLifecycle compares this kind of value by ordinal and
    /// treats completed, failed, cancelled, cleanupPending and released as terminal.
    /// </summary>
    public string LifecycleState { get; init; } = string.Empty;
    public string CurrentPage { get; init; } = string.Empty;
    public bool CanBack { get; init; }
    public bool CanNext { get; init; }
    public bool CanImport { get; init; }
    public bool CanCancel { get; init; }
    public bool CanFinish { get; init; }
    public bool CanClose { get; init; }
    public bool CanRefresh { get; init; }
    public IReadOnlyList<string> AvailablePageCommands { get; init; } = Array.Empty<string>();
    public string ProjectDomain { get; init; } = string.Empty;
    public string InpImplementationType { get; init; } = string.Empty;
    public string InpImplementationDisplayText { get; init; } = string.Empty;
    public string SourceMode { get; init; } = string.Empty;
    public string InpPath { get; init; } = string.Empty;
    public string InpFileSha256 { get; init; } = string.Empty;
    public bool InpFileExists { get; init; }
    public long? InpFileLengthBytes { get; init; }
    public string SpatialReferenceMode { get; init; } = string.Empty;
    public int? SpatialReferenceWkid { get; init; }
    public int? SelectedSpatialReferenceWkid { get; init; }
    public string SelectedSpatialReferenceName { get; init; } = string.Empty;
    public string SelectedSpatialReferenceUnit { get; init; } = string.Empty;
    public int? ResolvedSpatialReferenceWkid { get; init; }
    public string ResolvedSpatialReferenceName { get; init; } = string.Empty;
    public string ResolvedSpatialReferenceUnit { get; init; } = string.Empty;
    public string ResolvedSpatialReferenceSource { get; init; } = string.Empty;
    public string ResolvedSpatialReferenceDefinitionSha256 { get; init; } = string.Empty;
    public bool UsesLegacyFallbackWkid { get; init; }
    public bool ModelGdbExists { get; init; }
    /// <summary>
    /// TwinBuilderSemanticContract.IsExistingTwinDecisionRequired gives true only when a model
    /// geodatabase exists and the policy normalizes to "unset".
    /// </summary>
    public bool ExistingTwinDecisionRequired { get; init; }
    public string ExistingTwinPolicy { get; init; } = string.Empty;
    public IReadOnlyList<string> ExistingTwinPolicyOptions { get; init; } = Array.Empty<string>();
    public IReadOnlyList<TwinBuilderSemanticValidationMessage> ValidationMessages { get; init; } =
        Array.Empty<TwinBuilderSemanticValidationMessage>();
    public string ImportOutcome { get; init; } = string.Empty;
    public bool ImportInProgress { get; init; }
    public bool CancellationRequested { get; init; }
    public int? ProgressPercentage { get; init; }
    public string ProgressMessage { get; init; } = string.Empty;
    public string ProgressStatus { get; init; } = string.Empty;
    public bool ProgressCancelable { get; init; }
    public bool CompletionSucceeded { get; init; }
    public bool CompletionFailed { get; init; }
    public bool CompletionCancelled { get; init; }
    public string CompletionMessage { get; init; } = string.Empty;
    public string CompletionText { get; init; } = string.Empty;
    public string ModelSummaryText { get; init; } = string.Empty;
    public string ExecutionPlanId { get; init; } = string.Empty;
    public string TargetProjectKey { get; init; } = string.Empty;
    public string TargetProjectName { get; init; } = string.Empty;
    public string TargetScenario { get; init; } = string.Empty;
    public string TargetDomain { get; init; } = string.Empty;
    public string TargetMapName { get; init; } = string.Empty;
    public string TargetMapMode { get; init; } = string.Empty;
    public string ModelGdbRelativePath { get; init; } = string.Empty;
    public string SourceDisplayPath { get; init; } = string.Empty;
    public long? ApprovedLengthBytes { get; init; }
    public string ApprovedSha256 { get; init; } = string.Empty;
    public IReadOnlyList<string> ApprovedOutputPaths { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> ApprovedDestinationPaths { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> ApprovedArtifactPreconditions { get; init; } = Array.Empty<string>();
    public string AppendTargetIdentity { get; init; } = string.Empty;
    public string AppendTargetFingerprint { get; init; } = string.Empty;
    public IReadOnlyList<string> ExpectedMutations { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> ExpectedArtifacts { get; init; } = Array.Empty<string>();
    public long? MaximumInpSizeBytes { get; init; }
    public bool RollbackAvailable { get; init; }
    public string RollbackMessage { get; init; } = string.Empty;
    public bool SnapshotCleanupPending { get; init; }
    public string SnapshotCleanupMessage { get; init; } = string.Empty;
    public bool ExecutionPlanReleased { get; init; }
}

/// <summary>Approved plan summary retained after the plan is released.</summary>
internal sealed class TwinBuilderSemanticPlanSummary
{
    internal string PlanId { get; init; } = string.Empty;
    internal string ProjectKey { get; init; } = string.Empty;
    internal string ProjectName { get; init; } = string.Empty;
    internal string Scenario { get; init; } = string.Empty;
    internal string Domain { get; init; } = string.Empty;
    internal string TargetMapName { get; init; } = string.Empty;
    internal string TargetMapMode { get; init; } = string.Empty;
    internal string SourceDisplayPath { get; init; } = string.Empty;
    internal long SourceLengthBytes { get; init; }
    internal string SourceSha256 { get; init; } = string.Empty;
    internal string ExistingTwinPolicy { get; init; } = string.Empty;
    internal TwinBuilderSpatialReferenceDescriptor SpatialReference { get; init; }
    internal IReadOnlyList<string> ApprovedOutputPaths { get; init; } = Array.Empty<string>();
    internal IReadOnlyList<string> ApprovedDestinationPaths { get; init; } = Array.Empty<string>();
    internal IReadOnlyList<string> ApprovedArtifactPreconditions { get; init; } = Array.Empty<string>();
    internal IReadOnlyList<string> ExpectedMutations { get; init; } = Array.Empty<string>();
    internal IReadOnlyList<string> ExpectedArtifacts { get; init; } = Array.Empty<string>();
    internal string AppendTargetIdentity { get; init; } = string.Empty;
    internal string AppendTargetFingerprint { get; init; } = string.Empty;
    internal bool RollbackAvailable { get; init; }
    internal string RollbackMessage { get; init; } = string.Empty;
    internal bool CleanupPending { get; init; }
    internal string CleanupMessage { get; init; } = string.Empty;
    internal bool Released { get; init; }

    /// <summary>
    /// The cleanup result is used ahead of the plan's own values. With a null cleanup,
    /// CleanupPending and CleanupMessage fall back to plan.CleanupPending and
    /// plan.LastCleanupError. Each list is copied with ToArray, so the summary does not share array
    /// instances with the plan. Target preconditions keep only their HumanSummary text.
    /// </summary>
    internal static TwinBuilderSemanticPlanSummary FromPlan(
        TwinBuilderInpExecutionPlan plan, TwinBuilderInpSourceCleanupResult? cleanup) =>
        new()
        {
            PlanId = plan.PlanId,
            ProjectKey = plan.ProjectKey,
            ProjectName = plan.ProjectName,
            Scenario = plan.Scenario,
            Domain = plan.Domain,
            TargetMapName = plan.TargetMapName,
            TargetMapMode = plan.TargetMapMode,
            SourceDisplayPath = plan.SourceDisplayPath,
            SourceLengthBytes = plan.SourceLengthBytes,
            SourceSha256 = plan.SourceSha256,
            ExistingTwinPolicy = plan.ExistingTwinPolicy,
            SpatialReference = plan.SpatialReference,
            ApprovedOutputPaths = plan.ApprovedOutputPaths
                .Select(path => ProjectRelative(plan.ProjectFolder, path)).ToArray(),
            ApprovedDestinationPaths = plan.ApprovedDestinationPaths
                .Select(path => ProjectRelative(plan.ProjectFolder, path)).ToArray(),
            ApprovedArtifactPreconditions = plan.ApprovedTargetPreconditions
                .Select(target => target.HumanSummary).ToArray(),
            ExpectedMutations = plan.ExpectedMutations.ToArray(),
            ExpectedArtifacts = plan.ExpectedArtifacts.ToArray(),
            AppendTargetIdentity = plan.AppendTargetIdentity,
            AppendTargetFingerprint = plan.AppendTargetFingerprint,
            RollbackAvailable = plan.RollbackAvailable,
            RollbackMessage = plan.RollbackMessage,
            CleanupPending = cleanup?.CleanupPending ?? plan.CleanupPending,
            CleanupMessage = cleanup?.Message ?? plan.LastCleanupError,
            Released = plan.IsReleased
        };

    /// <summary>
    /// With projectFolder C:\P, the path C:\P\Model\a.gdb becomes "Model\a.gdb". C:\Other\b.inp
    /// gives "..\Other\b.inp", which starts with "..", so only "b.inp" is kept.
    /// </summary>
    private static string ProjectRelative(string projectFolder, string path)
    {
        string relative = Path.GetRelativePath(projectFolder, path);
        return relative.StartsWith("..", StringComparison.Ordinal) ? Path.GetFileName(path) : relative;
    }
}

public sealed class TwinBuilderSemanticValidationMessage
{
    /// <summary>
    /// Unlike the other fields, Severity defaults to "error" rather than to an empty string, so a
    /// message built without a severity is still an error.
    /// </summary>
    public string Severity { get; init; } = "error";
    public string Code { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
}

internal static class TwinBuilderSemanticContract
{
    internal const int LegacyFallbackWkid = 3857;
    internal const string ExistingTwinPolicyUnset = "unset";
    internal const string ExistingTwinPolicyOverwrite = "overwrite";
    internal const string ExistingTwinPolicyAppend = "append";
    /// <summary>
    /// The import outcome strings are separate constants from the lifecycle strings. The running,
    /// completed, failed and cancelled values are spelled the same in both sets.
    /// </summary>
    internal const string ImportNotStarted = "notStarted";
    internal const string ImportRunning = "running";
    internal const string ImportCompleted = "completed";
    internal const string ImportFailed = "failed";
    internal const string ImportCancelled = "cancelled";

    internal const string LifecyclePreparing = "preparing";
    internal const string LifecyclePrepared = "prepared";
    internal const string LifecycleWaitingForApproval = "waitingForApproval";
    internal const string LifecycleRunning = "running";
    internal const string LifecycleCompleted = "completed";
    internal const string LifecycleFailed = "failed";
    internal const string LifecycleCancelled = "cancelled";
    internal const string LifecycleCleanupPending = "cleanupPending";
    internal const string LifecycleReleased = "released";

    /// <summary>
    /// The comparison is ordinal and case-sensitive, so "Completed" is not terminal. The values
    /// preparing, prepared, waitingForApproval and running return false.
    /// </summary>
    internal static bool IsTerminalLifecycle(string value)
    {
        return string.Equals(value, LifecycleCompleted, StringComparison.Ordinal) ||
            string.Equals(value, LifecycleFailed, StringComparison.Ordinal) ||
            string.Equals(value, LifecycleCancelled, StringComparison.Ordinal) ||
            string.Equals(value, LifecycleCleanupPending, StringComparison.Ordinal) ||
            string.Equals(value, LifecycleReleased, StringComparison.Ordinal);
    }

    /// <summary>
    /// Example: "Over_Write" and " OVERWRITE " both normalize to "overwrite". An empty or
    /// whitespace-only value becomes "unset". "merge" throws and shows the original, unnormalized
    /// text in the message. The value must not be null, because Normalize calls Replace on it.
    /// </summary>
    internal static string NormalizeExistingTwinPolicy(string value)
    {
        string normalized = Normalize(value);
        return normalized switch
        {
            "" or ExistingTwinPolicyUnset => ExistingTwinPolicyUnset,
            ExistingTwinPolicyOverwrite => ExistingTwinPolicyOverwrite,
            ExistingTwinPolicyAppend => ExistingTwinPolicyAppend,
            _ => throw new InvalidOperationException(
                $"Unknown existing Twin policy '{value}'. Valid options are overwrite, append, or unset.")
        };
    }

    /// <summary>
    /// Example: "Active-Map" and "active_map" both become "activeMap". Unlike the existing-Twin
    /// policy, an empty value has no default here and throws.
    /// </summary>
    internal static string NormalizeSpatialReferenceMode(string value)
    {
        string normalized = Normalize(value);
        return normalized switch
        {
            "activemap" => "activeMap",
            "wkid" => "wkid",
            "undefined" => "undefined",
            _ => throw new InvalidOperationException(
                $"Unknown spatial reference mode '{value}'. Valid options are activeMap, wkid, or undefined.")
        };
    }

    /// <summary>
    /// An empty or whitespace-only path means that no path exists and gives string.Empty without
    /// throwing. A relative path, or one without the .inp extension, throws.
    /// </summary>
    internal static string NormalizeInpPath(string value)
    {
        string path = value.Trim();
        if (path.Length == 0) return string.Empty;
        if (!IsAbsoluteInpPath(path))
        {
            throw new InvalidOperationException("The INP path must be an absolute .inp path.");
        }
        // GetFullPath resolves segments, so "C:\data\..\m.inp" becomes "C:\m.inp".
        return Path.GetFullPath(path);
    }

    /// <summary>
    /// The extension check ignores case, so "C:\m.INP" passes. Path.IsPathFullyQualified rejects
    /// drive-relative forms such as "C:m.inp" and rooted-only forms such as "\m.inp".
    /// </summary>
    internal static bool IsAbsoluteInpPath(string value)
    {
        return !string.IsNullOrWhiteSpace(value) &&
            Path.IsPathFullyQualified(value) &&
            string.Equals(Path.GetExtension(value), ".inp", StringComparison.OrdinalIgnoreCase);
    }

    internal static bool IsExistingTwinDecisionRequired(bool modelGdbExists, string policy)
    {
        // The && short-circuits, so the policy is never normalized when no geodatabase exists. An
        // unknown policy then gives false instead of throwing.
        return modelGdbExists &&
            string.Equals(
                NormalizeExistingTwinPolicy(policy),
                ExistingTwinPolicyUnset,
                StringComparison.Ordinal);
    }

    internal static bool CanAdvertiseCancel(
        bool isDisposed, bool importInProgress, bool terminalState, bool progressWorkerBusy)
    {
        // Disposal overrides every other input, so a disposed owner never advertises cancel,
        // whatever the import and worker state.
        if (isDisposed)
        {
            return false;
        }

        // While an import is in progress, cancel is advertised only when a worker is busy;
        // otherwise any non-terminal state may request cancellation.
        return importInProgress
            ? progressWorkerBusy
            : !terminalState;
    }

    /// <summary>
    /// Underscores and hyphens are removed before trimming and lowering. "_Over-Write " therefore
    /// becomes "overwrite".
    /// </summary>
    private static string Normalize(string value) =>
        value.Replace("_", string.Empty).Replace("-", string.Empty)
            .Trim().ToLowerInvariant();
}
#endregion

#region Import startup boundary

/// <summary>Startup boundary that turns preparation and start faults into failure results.</summary>
internal static class TwinBuilderSemanticStartupBoundary
{
    /// <summary>
    /// Begins the lifecycle and runs the asynchronous start. Non-fatal faults are passed to the failure handler
    /// rather than escaping the caller.
    /// </summary>
    internal static async Task<TResult> RunAsync<TResult>(
        Action beginLifecycle,
        Func<Task<TResult>> startAsync,
        Func<Exception, TResult> fail)
    {
        // These checks run outside the try. A null delegate throws ArgumentNullException to the
        // caller and is never turned into a failure result.
        ArgumentNullException.ThrowIfNull(beginLifecycle);
        ArgumentNullException.ThrowIfNull(startAsync);
        ArgumentNullException.ThrowIfNull(fail);

        try
        {
            // beginLifecycle runs inside the try. If it throws, startAsync is never called and the
            // exception goes to fail.
            beginLifecycle();
            return await startAsync();
        }
        catch (Exception exception) when (!IsFatalException(exception))
        {
            // The result of the failure handler becomes the method's result. An exception thrown
            // by fail itself is not caught here.
            return fail(exception);
        }
    }

    /// <summary>
    /// Marks an active execution as completed; when that requests no cleanup, cleans up the plan's owned source.
    /// </summary>
    internal static TwinBuilderInpSourceCleanupResult ReconcilePlanAfterTerminalOutcome(
        TwinBuilderInpExecutionPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // Only an active execution is marked completed. Otherwise a not-requested result stands
        // in, so the next step still decides on cleanup.
        TwinBuilderInpSourceCleanupResult cleanup = plan.ExecutionActive
            ? plan.MarkExecutionCompleted()
            : TwinBuilderInpSourceCleanupResult.NotRequested();
        // When marking completion already requested cleanup, that result is returned as is. In
        // every other case, including an inactive execution, the plan's owned source is cleaned
        // up.
        return cleanup.CleanupRequested ? cleanup : plan.CleanupOwnedSource();
    }

    /// <summary>
    /// Only these exception types count as fatal, and RunAsync lets them propagate. Any other type
    /// is treated as a recoverable startup failure.
    /// </summary>
    internal static bool IsFatalException(Exception exception) =>
        exception is OutOfMemoryException or StackOverflowException or
            AccessViolationException or AppDomainUnloadedException or
            BadImageFormatException or CannotUnloadAppDomainException or
            InvalidProgramException;
}
#endregion

#region Project profile
/// <summary>Project profile for water, sewer, and storm Twin Builder work.</summary>
public sealed class TwinBuilderProjectProfile
{
    /// <summary>
    /// The constructor is private, so instances come only from Resolve.
    /// </summary>
    private TwinBuilderProjectProfile(
        string domain,
        string inpImplementationType,
        bool isWater,
        bool isSupported,
        bool requiresWaterLicense)
    {
        Domain = domain;
        InpImplementationType = inpImplementationType;
        IsWater = isWater;
        IsSupported = isSupported;
        RequiresWaterLicense = requiresWaterLicense;
    }

    public string Domain { get; }
    public string InpImplementationType { get; }
    public bool IsWater { get; }
    public bool IsSupported { get; }
    public bool RequiresWaterLicense { get; }

    /// <summary>
    /// An unsupported profile is never eligible. Water checks only waterEligible, while sewer and
    /// storm check only sewerEligible. Example: a sewer profile with waterEligible true and
    /// sewerEligible false gives false.
    /// </summary>
    public bool IsLicenseEligible(bool waterEligible, bool sewerEligible) =>
        IsSupported && (RequiresWaterLicense ? waterEligible : sewerEligible);

    /// <summary>
    /// Sewer and storm share the "epaSwmm" implementation and the sewer license rule, differing
    /// only in Domain. Any other category gets an "unsupported" profile with an empty
    /// implementation type, on which IsLicenseEligible is always false.
    /// </summary>
    public static TwinBuilderProjectProfile Resolve(CyneTra.Core.Common.AssetCategory category) =>
        category switch
        {
            CyneTra.Core.Common.AssetCategory.Water =>
                new TwinBuilderProjectProfile("water", "epanet", true, true, true),
            CyneTra.Core.Common.AssetCategory.Sewer =>
                new TwinBuilderProjectProfile("sewer", "epaSwmm", false, true, false),
            CyneTra.Core.Common.AssetCategory.Storm =>
                new TwinBuilderProjectProfile("storm", "epaSwmm", false, true, false),
            _ => new TwinBuilderProjectProfile("unsupported", string.Empty, false, false, false)
        };
}
#endregion
