/*
 * Builds an immutable, hash-identified execution plan from a Twin Builder INP import approval and
 * holds the lease on the captured source file until cleanup releases it. The constructor checks
 * and normalizes every approved value, then derives PlanId by hashing them together with a
 * per-instance GUID. At run time callers move through a fixed order: MarkExecutionStarted,
 * BeginTargetMapCreation and CompleteTargetMapCreation when a new map is made, then
 * Begin/CompleteTargetMutation for each approved target, and finally MarkExecutionCompleted.
 * CleanupOwnedSource may come at any point and is deferred while execution is active. A single
 * lock object guards every mutable flag and the per-target phase and expected-state records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CyneTra.ModelModule
{
    internal sealed class TwinBuilderInpExecutionPlan
    {
        /// <summary>
        /// Written first into the hashed plan bytes, so a change to the serialized layout can be
        /// given a new tag and never collide with identifiers of the old layout.
        /// </summary>
        private const string PlanFormat = "TwinBuilderInpExecutionPlan/v3";
        private readonly ITwinBuilderInpSourceLease _sourceLease;
        /// <summary>
        /// Runtime state for each approved target, keyed by TargetId with ordinal comparison.
        /// Lookups by path scan the values with a case-insensitive comparison, because target IDs
        /// and paths are both unique per plan.
        /// </summary>
        private readonly Dictionary<string, TwinBuilderTargetRuntimeState> _targetStates;
        /// <summary>
        /// Lifecycle flags. Active is set only between MarkExecutionStarted and
        /// MarkExecutionCompleted. Terminal never returns to false, so a plan runs at most once.
        /// Pending means a cleanup was requested but has not yet released the lease.
        /// </summary>
        private bool _executionActive;
        private bool _executionTerminal;
        private bool _cleanupRequested;
        private bool _sourceReleased;
        private bool _cleanupPending;
        private bool _appendTargetMutationStarted;
        /// <summary>
        /// Starts as NotCreated for createNewMap and Retained otherwise, and only advances through
        /// BeginTargetMapCreation and CompleteTargetMapCreation.
        /// </summary>
        private TwinBuilderTargetMapPhase _targetMapPhase;
        /// <summary>
        /// Guards every mutable field above and the Phase and Expected members of each target
        /// runtime state. Immutable approval properties are read without it.
        /// </summary>
        private readonly object _gate = new object();
        private string _lastCleanupError = string.Empty;

        /// <summary>
        /// Private so that construction goes through Create. Every check runs before any runtime
        /// state exists, so a rejected approval throws ArgumentException or ArgumentNullException
        /// and never leaves a partly built plan.
        /// </summary>
        private TwinBuilderInpExecutionPlan(TwinBuilderInpExecutionPlanApproval approval, ITwinBuilderInpSourceLease sourceLease)
        {
            if (approval == null) throw new ArgumentNullException(nameof(approval));
            _sourceLease = sourceLease ?? throw new ArgumentNullException(nameof(sourceLease));

            // The approved path must be absolute and end in .inp, and it must equal the leased
            // file's full path ignoring case. The lease then belongs to exactly the file the user
            // approved.
            OriginalSourcePath = NormalizeApprovedSourcePath(approval.SourcePath);
            if (!string.Equals(
                    OriginalSourcePath,
                    Path.GetFullPath(sourceLease.SourcePath),
                    StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(
                    "The captured INP source does not match the approved source path.",
                    nameof(sourceLease));
            }
            SourceLengthBytes = sourceLease.LengthBytes;
            // The source identity is the lease's content hash, not the path, so the same path
            // holding different bytes produces a different identity and PlanId.
            SourceSha256 = Required(sourceLease.Sha256, nameof(sourceLease.Sha256));
            SourceIdentity = "sha256:" + SourceSha256;
            OwnerInteractionId = Required(
                approval.OwnerInteractionId,
                nameof(approval.OwnerInteractionId));
            SourceDisplayPath = Required(approval.SourceDisplayPath, nameof(approval.SourceDisplayPath));
            ProjectKey = Required(approval.ProjectKey, nameof(approval.ProjectKey));
            ProjectName = Required(approval.ProjectName, nameof(approval.ProjectName));
            ProjectFolder = Path.GetFullPath(Required(approval.ProjectFolder, nameof(approval.ProjectFolder)));
            Scenario = Required(approval.Scenario, nameof(approval.Scenario));
            // The domain is lowercased before the parity check, so "Water" with IsWater true
            // passes, while "storm" with IsWater true throws.
            Domain = Required(approval.Domain, nameof(approval.Domain)).ToLowerInvariant();
            IsWater = approval.IsWater;
            ValidateDomainParity(Domain, IsWater);
            SpatialReference = approval.SpatialReference
                ?? throw new ArgumentNullException(nameof(approval.SpatialReference));
            TargetMapMode = Required(approval.TargetMapMode, nameof(approval.TargetMapMode));
            TargetMapName = Required(approval.TargetMapName, nameof(approval.TargetMapName));
            // The map identity is optional text here. ValidateTargetMap requires it only for
            // existingActiveMap, and createNewMap may leave it empty.
            TargetMapIdentity = approval.TargetMapIdentity?.Trim() ?? string.Empty;
            ValidateTargetMap(TargetMapMode, TargetMapIdentity);
            _targetMapPhase = string.Equals(
                TargetMapMode,
                "createNewMap",
                StringComparison.Ordinal)
                    ? TwinBuilderTargetMapPhase.NotCreated
                    : TwinBuilderTargetMapPhase.Retained;
            ExistingTwinPolicy = Required(approval.ExistingTwinPolicy, nameof(approval.ExistingTwinPolicy));
            ModelGdbPath = NormalizeTargetPath(approval.ModelGdbPath, nameof(approval.ModelGdbPath));
            ModelOutputPath = NormalizeTargetPath(approval.ModelOutputPath, nameof(approval.ModelOutputPath));
            ModelReportPath = NormalizeTargetPath(approval.ModelReportPath, nameof(approval.ModelReportPath));
            ModelRunPath = NormalizeTargetPath(approval.ModelRunPath, nameof(approval.ModelRunPath));
            BaseInpPath = NormalizeTargetPath(approval.BaseInpPath, nameof(approval.BaseInpPath));
            ScenarioInpPath = NormalizeTargetPath(approval.ScenarioInpPath, nameof(approval.ScenarioInpPath));
            ApprovedAlternativeDestinations = ImmutableAlternativeCopy(
                approval.AlternativeDestinations,
                nameof(approval.AlternativeDestinations));
            ApprovedTargetPreconditions = ImmutableTargetCopy(
                approval.TargetPreconditions,
                nameof(approval.TargetPreconditions));
            // Built after ImmutableTargetCopy has rejected duplicate IDs, so ToDictionary cannot
            // throw on a repeated key. Each runtime state starts from its own copy of the approved
            // precondition.
            _targetStates = ApprovedTargetPreconditions.ToDictionary(
                target => target.TargetId,
                target => new TwinBuilderTargetRuntimeState(target),
                StringComparer.Ordinal);
            ExpectedMutations = ImmutableCopy(
                approval.ExpectedMutations,
                nameof(approval.ExpectedMutations),
                requireValues: true);
            ExpectedArtifacts = ImmutableCopy(
                approval.ExpectedArtifacts,
                nameof(approval.ExpectedArtifacts),
                requireValues: true);
            RollbackAvailable = approval.RollbackAvailable;
            RollbackMessage = Required(approval.RollbackMessage, nameof(approval.RollbackMessage));
            AppendTargetIdentity = approval.AppendTargetIdentity?.Trim() ?? string.Empty;
            AppendTargetFingerprint = approval.AppendTargetFingerprint?.Trim() ?? string.Empty;
            // An append policy must pin the exact existing model by identity and fingerprint.
            // MatchesExecutionPreconditions compares both against the live values until the append
            // mutation has started.
            if (string.Equals(ExistingTwinPolicy, "append", StringComparison.Ordinal)
                && (AppendTargetIdentity.Length == 0 || AppendTargetFingerprint.Length == 0))
            {
                throw new ArgumentException(
                    "Append approval requires an exact existing-model identity and fingerprint.",
                    nameof(approval));
            }
            ApprovedOutputPaths = new System.Collections.ObjectModel.ReadOnlyCollection<string>(
                new[] { ModelOutputPath, ModelReportPath, ModelRunPath });
            // Destination paths are the base INP, then the scenario INP, then each alternative
            // destination in approval order, all already full paths.
            ApprovedDestinationPaths = new System.Collections.ObjectModel.ReadOnlyCollection<string>(
                new[] { BaseInpPath, ScenarioInpPath }
                .Concat(ApprovedAlternativeDestinations.Select(destination => destination.Path))
                .ToArray());
            // These lookups go through _targetStates, so they must follow its construction. They
            // also require the model GDB and base INP paths to be among the approved targets, or
            // FindTargetStateByPath throws InvalidOperationException.
            ModelGdbExistedAtApproval = FindTargetByPath(ModelGdbPath).ExistedAtApproval;
            BaseInpExistedAtApproval = FindTargetByPath(BaseInpPath).ExistedAtApproval;
            // A fresh GUID per instance makes PlanId unique even when two approvals are identical
            // in every field. ComputePlanId must run last because it reads every property set
            // above.
            PlanInstanceId = Guid.NewGuid().ToString("N");
            PlanId = ComputePlanId();
        }

        internal string OwnerInteractionId { get; }
        internal string OriginalSourcePath { get; }
        internal string SourceDisplayPath { get; }
        internal long SourceLengthBytes { get; }
        internal string SourceSha256 { get; }
        internal string SourceIdentity { get; }
        internal string PlanId { get; }
        private string PlanInstanceId { get; }
        internal string ProjectKey { get; }
        internal string ProjectName { get; }
        internal string ProjectFolder { get; }
        internal string Scenario { get; }
        internal string Domain { get; }
        internal bool IsWater { get; }
        /// <summary>
        /// Every plan that is not water is treated as SWMM. ValidateDomainParity has already
        /// restricted the non-water domains to sewer and storm.
        /// </summary>
        internal bool IsSwmm => !IsWater;
        internal TwinBuilderSpatialReferenceDescriptor SpatialReference { get; }
        internal string SpatialReferenceMode => SpatialReference.Mode;
        internal int SpatialReferenceWkid => SpatialReference.Wkid;
        internal string TargetMapMode { get; }
        internal string TargetMapName { get; }
        internal string TargetMapIdentity { get; }
        internal bool ModelGdbExistedAtApproval { get; }
        internal bool BaseInpExistedAtApproval { get; }
        internal string ExistingTwinPolicy { get; }
        internal string ModelGdbPath { get; }
        internal string ModelOutputPath { get; }
        internal string ModelReportPath { get; }
        internal string ModelRunPath { get; }
        internal string BaseInpPath { get; }
        internal string ScenarioInpPath { get; }
        internal IReadOnlyList<string> ApprovedOutputPaths { get; }
        internal IReadOnlyList<string> ApprovedDestinationPaths { get; }
        internal IReadOnlyList<TwinBuilderAlternativeDestination> ApprovedAlternativeDestinations { get; }
        internal IReadOnlyList<TwinBuilderTargetPrecondition> ApprovedTargetPreconditions { get; }
        internal IReadOnlyList<string> ExpectedMutations { get; }
        internal IReadOnlyList<string> ExpectedArtifacts { get; }
        internal bool RollbackAvailable { get; }
        internal string RollbackMessage { get; }
        internal string AppendTargetIdentity { get; }
        internal string AppendTargetFingerprint { get; }
        /// <summary>
        /// Each mutable-state property below takes the lock only to read one field. A value read
        /// this way can be stale as soon as the lock is released, so decisions that combine several
        /// flags are made inside the methods that change them.
        /// </summary>
        internal bool CleanupRequested
        {
            get
            {
                lock (_gate)
                {
                    return _cleanupRequested;
                }
            }
        }
        internal bool ExecutionActive
        {
            get
            {
                lock (_gate)
                {
                    return _executionActive;
                }
            }
        }
        internal bool ExecutionTerminal
        {
            get
            {
                lock (_gate)
                {
                    return _executionTerminal;
                }
            }
        }
        internal bool CleanupPending
        {
            get
            {
                lock (_gate)
                {
                    return _cleanupPending;
                }
            }
        }
        internal string LastCleanupError
        {
            get
            {
                lock (_gate)
                {
                    return _lastCleanupError;
                }
            }
        }
        internal bool IsReleased
        {
            get
            {
                lock (_gate)
                {
                    return _sourceReleased;
                }
            }
        }
        internal bool AppendTargetMutationStarted
        {
            get
            {
                lock (_gate)
                {
                    return _appendTargetMutationStarted;
                }
            }
        }
        internal TwinBuilderTargetMapPhase TargetMapPhase
        {
            get
            {
                lock (_gate)
                {
                    return _targetMapPhase;
                }
            }
        }

        /// <summary>
        /// Captures a lease on the approved source and hands its ownership to the new plan. If any
        /// validation in the constructor throws, the lease is released here before the exception
        /// propagates, so a rejected approval leaves no lease held.
        /// </summary>
        internal static TwinBuilderInpExecutionPlan Create(TwinBuilderInpExecutionPlanApproval approval)
        {
            var sourceLease = TwinBuilderInpSourceLease.Capture(approval.SourcePath);
            try
            {
                return new TwinBuilderInpExecutionPlan(approval, sourceLease);
            }
            catch
            {
                sourceLease.Release();
                throw;
            }
        }

        /// <summary>
        /// Takes a lease the caller already holds. The constructor does not release it on failure,
        /// so the caller keeps ownership if this call throws.
        /// </summary>
        internal static TwinBuilderInpExecutionPlan Create(
            TwinBuilderInpExecutionPlanApproval approval,
            ITwinBuilderInpSourceLease sourceLease)
        {
            return new TwinBuilderInpExecutionPlan(approval, sourceLease);
        }

        /// <summary>
        /// Gives out the source path only while the lease is held. After release the path may no
        /// longer refer to the approved bytes, so this throws ObjectDisposedException instead.
        /// </summary>
        internal string GetApprovedSourcePath()
        {
            lock (_gate)
            {
                if (_sourceReleased)
                {
                    throw new ObjectDisposedException(
                        nameof(TwinBuilderInpExecutionPlan),
                        "The approved Twin Builder source lease has been released.");
                }
                return OriginalSourcePath;
            }
        }

        /// <summary>
        /// Allowed once per plan. It fails if the lease is released, if execution is already
        /// running, or if execution already finished, so a completed plan cannot be run again.
        /// </summary>
        internal void MarkExecutionStarted()
        {
            lock (_gate)
            {
                if (_sourceReleased)
                {
                    throw new InvalidOperationException(
                        "The approved Twin Builder source lease was released before execution started.");
                }
                if (_executionActive)
                {
                    throw new InvalidOperationException(
                        "Twin Builder execution is already active for this plan.");
                }
                if (_executionTerminal)
                {
                    throw new InvalidOperationException(
                        "Twin Builder execution is already terminal for this plan.");
                }
                _executionActive = true;
            }
        }

        /// <summary>
        /// Ends execution and, if cleanup was requested while it ran, performs the deferred release
        /// now. A repeated call does not retry the release: it reports Success when the lease is
        /// gone, the stored error when a release failed, or NotRequested otherwise.
        /// </summary>
        internal TwinBuilderInpSourceCleanupResult MarkExecutionCompleted()
        {
            lock (_gate)
            {
                if (_executionTerminal)
                {
                    if (_sourceReleased)
                    {
                        return TwinBuilderInpSourceCleanupResult.Success(true);
                    }
                    return _cleanupPending
                        ? TwinBuilderInpSourceCleanupResult.Failure(_lastCleanupError)
                        : TwinBuilderInpSourceCleanupResult.NotRequested();
                }
                // Active is cleared before the release attempt, so even a failed release leaves
                // the plan terminal. A later CleanupOwnedSource can then retry at once rather than
                // being deferred again.
                _executionActive = false;
                _executionTerminal = true;
                return _cleanupRequested
                    ? ReleaseSourceLeaseLocked()
                    : TwinBuilderInpSourceCleanupResult.NotRequested();
            }
        }

        /// <summary>
        /// Throws only while execution is active. Before MarkExecutionStarted and after completion,
        /// semantic values may change, since MatchesExecutionPreconditions rejects the plan if they
        /// no longer match.
        /// </summary>
        internal void EnsureSemanticMutationAllowed()
        {
            lock (_gate)
            {
                if (_executionActive)
                {
                    throw new InvalidOperationException(
                        "Twin Builder semantic values cannot change while the approved import is running.");
                }
            }
        }

        internal bool CanCloseWithoutInvalidatingExecution(out string reason)
        {
            lock (_gate)
            {
                if (_executionActive)
                {
                    reason =
                        "Twin Builder cannot close while the approved import is running. Request cancellation and wait for a terminal result.";
                    return false;
                }
                reason = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// The request is always recorded first, so MarkExecutionCompleted knows to release if this
        /// call has to defer. When already released it just reports success. While active it defers
        /// with a message. Otherwise it releases immediately, and a failure can be retried by
        /// calling again.
        /// </summary>
        internal TwinBuilderInpSourceCleanupResult CleanupOwnedSource()
        {
            lock (_gate)
            {
                _cleanupRequested = true;
                if (_sourceReleased)
                {
                    _cleanupPending = false;
                    _lastCleanupError = string.Empty;
                    return TwinBuilderInpSourceCleanupResult.Success(true);
                }
                if (_executionActive)
                {
                    _cleanupPending = true;
                    _lastCleanupError =
                        "Cleanup is deferred while the approved Twin Builder source lease is still being consumed.";
                    return TwinBuilderInpSourceCleanupResult.DeferredResult(_lastCleanupError);
                }
                return ReleaseSourceLeaseLocked();
            }
        }

        /// <summary>
        /// Compares the live selection against the approval. Source, project folder and output
        /// paths are compared as full paths ignoring case, and keys, names, modes and policies
        /// ordinally. If all match, it then checks every target's on-disk preconditions. Only the
        /// release check holds the lock, because the compared approval values are immutable.
        /// </summary>
        internal bool MatchesExecutionPreconditions(
            TwinBuilderInpExecutionPreconditions current,
            out string reason,
            bool allowPlannedMutations = false)
        {
            if (current == null) throw new ArgumentNullException(nameof(current));
            lock (_gate)
            {
                if (_sourceReleased)
                {
                    reason = "The approved Twin Builder execution ownership was released. Explicitly refresh the flow to create a new plan.";
                    return false;
                }
            }
            // Because && binds tighter than ||, this passes when the policy is not append, or when
            // the caller allows planned mutations and the append mutation has started, or when
            // both identity and fingerprint match exactly. Once the append target has been changed
            // on purpose, its new fingerprint is not held against the plan.
            var appendTargetMatches = !string.Equals(
                    ExistingTwinPolicy,
                    "append",
                    StringComparison.Ordinal)
                || allowPlannedMutations
                    && AppendTargetMutationStarted
                || string.Equals(
                    current.AppendTargetIdentity,
                    AppendTargetIdentity,
                    StringComparison.Ordinal)
                    && string.Equals(
                        current.AppendTargetFingerprint,
                        AppendTargetFingerprint,
                        StringComparison.Ordinal);
            var matches =
                string.Equals(
                    Path.GetFullPath(current.SelectedSourcePath),
                    OriginalSourcePath,
                    StringComparison.OrdinalIgnoreCase)
                && string.Equals(current.ProjectKey, ProjectKey, StringComparison.Ordinal)
                && string.Equals(
                    Path.GetFullPath(current.ProjectFolder),
                    ProjectFolder,
                    StringComparison.OrdinalIgnoreCase)
                && string.Equals(current.Scenario, Scenario, StringComparison.Ordinal)
                && string.Equals(current.Domain, Domain, StringComparison.Ordinal)
                && SpatialReference.Matches(current.SpatialReference)
                && string.Equals(
                    current.TargetMapMode,
                    TargetMapMode,
                    StringComparison.Ordinal)
                && string.Equals(
                    current.TargetMapIdentity,
                    TargetMapIdentity,
                    StringComparison.Ordinal)
                && string.Equals(
                    current.ExistingTwinPolicy,
                    ExistingTwinPolicy,
                    StringComparison.Ordinal)
                && string.Equals(
                    Path.GetFullPath(current.ModelGdbPath),
                    ModelGdbPath,
                    StringComparison.OrdinalIgnoreCase)
                && string.Equals(
                    Path.GetFullPath(current.ModelOutputPath),
                    ModelOutputPath,
                    StringComparison.OrdinalIgnoreCase)
                && string.Equals(
                    Path.GetFullPath(current.ModelReportPath),
                    ModelReportPath,
                    StringComparison.OrdinalIgnoreCase)
                && string.Equals(
                    Path.GetFullPath(current.ModelRunPath),
                    ModelRunPath,
                    StringComparison.OrdinalIgnoreCase)
                && string.Equals(
                    Path.GetFullPath(current.BaseInpPath),
                    BaseInpPath,
                    StringComparison.OrdinalIgnoreCase)
                && string.Equals(
                    Path.GetFullPath(current.ScenarioInpPath),
                    ScenarioInpPath,
                    StringComparison.OrdinalIgnoreCase)
                && AlternativeDestinationsEqual(
                    current.AlternativeDestinations,
                    ApprovedAlternativeDestinations)
                && appendTargetMatches;
            // A single combined reason is returned. The failing field is not identified, and the
            // target preconditions are not checked once this fails.
            if (!matches)
            {
                reason = "The active project, scenario, domain, map, exact spatial-reference definition, existing-model target, selected source, policy, or approved destination changed after approval.";
                return false;
            }
            return MatchesTargetPreconditions(out reason);
        }

        /// <summary>
        /// Moves one approved target into the Active phase. It refuses a GDB target whose map is
        /// not yet ready, refuses targets approved for verification only, and refuses targets whose
        /// current state no longer matches what is expected. Calling it again for an already active
        /// target succeeds without re-checking.
        /// </summary>
        internal bool BeginTargetMutation(string targetPath, out string reason)
        {
            // Resolved outside the lock. An unapproved path throws InvalidOperationException
            // rather than returning false.
            var state = FindTargetStateByPath(targetPath);
            lock (_gate)
            {
                if (!CanBeginTargetMutationLocked(state, out reason)) return false;
                if (!state.Approved.WillMutate)
                {
                    reason =
                        $"Target '{state.Approved.DisplayPath}' was approved for verification only, not mutation.";
                    return false;
                }
                if (state.Phase == TwinBuilderTargetMutationPhase.Active)
                {
                    reason = string.Empty;
                    return true;
                }
                if (!state.Expected.MatchesCurrent(out reason))
                {
                    return false;
                }
                state.Phase = TwinBuilderTargetMutationPhase.Active;
                return true;
            }
        }

        /// <summary>
        /// All-or-nothing form of BeginTargetMutation. Every target is validated before any phase
        /// changes, so if the third of three targets fails, none becomes Active. Distinct folds
        /// duplicate paths that resolve to the same state into one check.
        /// </summary>
        internal bool BeginTargetMutations(IEnumerable<string> targetPaths, out string reason)
        {
            if (targetPaths == null) throw new ArgumentNullException(nameof(targetPaths));
            var states = targetPaths
                .Select(FindTargetStateByPath)
                .Distinct()
                .ToArray();
            lock (_gate)
            {
                foreach (var state in states)
                {
                    if (!CanBeginTargetMutationLocked(state, out reason)) return false;
                    if (!state.Approved.WillMutate)
                    {
                        reason =
                            $"Target '{state.Approved.DisplayPath}' was approved for verification only, not mutation.";
                        return false;
                    }
                    if (state.Phase == TwinBuilderTargetMutationPhase.Active)
                    {
                        continue;
                    }
                    if (!state.Expected.MatchesCurrent(out reason))
                    {
                        return false;
                    }
                }
                // Targets that were already Active are assigned again here without effect, since
                // the first loop skipped only their drift check.
                foreach (var state in states)
                {
                    state.Phase = TwinBuilderTargetMutationPhase.Active;
                }
                reason = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Ends an active mutation and throws if none was begun. Targets tracking post-mutation
        /// drift capture their new state as the expectation and become Completed, so later checks
        /// detect outside changes. Other targets become PlannedTransitionAccepted and are no longer
        /// checked.
        /// </summary>
        internal void CompleteTargetMutation(string targetPath)
        {
            var state = FindTargetStateByPath(targetPath);
            lock (_gate)
            {
                if (state.Phase != TwinBuilderTargetMutationPhase.Active)
                {
                    throw new InvalidOperationException(
                        $"Twin Builder target mutation completion was reported without an active mutation for '{state.Approved.DisplayPath}'.");
                }
                if (state.Approved.TrackPostMutationDrift)
                {
                    state.Expected = state.Approved.CaptureCurrent();
                    state.Phase = TwinBuilderTargetMutationPhase.Completed;
                }
                else
                {
                    state.Phase = TwinBuilderTargetMutationPhase.PlannedTransitionAccepted;
                }
            }
        }

        /// <summary>
        /// Same transition as CompleteTargetMutation, but returns false instead of throwing when
        /// the target is not active. A caller can therefore use it unconditionally after a step
        /// that may not have begun the mutation.
        /// </summary>
        internal bool CompleteTargetMutationIfActive(string targetPath)
        {
            var state = FindTargetStateByPath(targetPath);
            lock (_gate)
            {
                if (state.Phase != TwinBuilderTargetMutationPhase.Active)
                {
                    return false;
                }
                if (state.Approved.TrackPostMutationDrift)
                {
                    state.Expected = state.Approved.CaptureCurrent();
                    state.Phase = TwinBuilderTargetMutationPhase.Completed;
                }
                else
                {
                    state.Phase = TwinBuilderTargetMutationPhase.PlannedTransitionAccepted;
                }
                return true;
            }
        }

        /// <summary>
        /// Set once and never cleared. After this, MatchesExecutionPreconditions called with
        /// allowPlannedMutations stops requiring the original append identity and fingerprint.
        /// </summary>
        internal void MarkAppendTargetMutationStarted()
        {
            lock (_gate)
            {
                _appendTargetMutationStarted = true;
            }
        }

        /// <summary>
        /// Allowed only in createNewMap mode, only during execution, and only from NotCreated, so
        /// one plan can create at most one map. Moving to Creating does not yet unblock GDB
        /// mutation; CompleteTargetMapCreation does.
        /// </summary>
        internal bool BeginTargetMapCreation(out string reason)
        {
            lock (_gate)
            {
                if (!string.Equals(
                        TargetMapMode,
                        "createNewMap",
                        StringComparison.Ordinal))
                {
                    reason =
                        "The approved Twin Builder plan retains an existing map and cannot create another map.";
                    return false;
                }
                if (!_executionActive)
                {
                    reason = "Twin Builder target map creation cannot begin before execution starts.";
                    return false;
                }
                if (_targetMapPhase != TwinBuilderTargetMapPhase.NotCreated)
                {
                    reason =
                        "Twin Builder target map creation was already started for this plan.";
                    return false;
                }
                _targetMapPhase = TwinBuilderTargetMapPhase.Creating;
                reason = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Only Creating can advance to Created. Created is one of the two phases that let
        /// CanBeginTargetMutationLocked admit the model GDB target.
        /// </summary>
        internal void CompleteTargetMapCreation()
        {
            lock (_gate)
            {
                if (_targetMapPhase != TwinBuilderTargetMapPhase.Creating)
                {
                    throw new InvalidOperationException(
                        "Twin Builder target map completion was reported without an active map creation stage.");
                }
                _targetMapPhase = TwinBuilderTargetMapPhase.Created;
            }
        }

        /// <summary>
        /// Checks every target's current state against its expectation. Active targets are
        /// mid-change and PlannedTransitionAccepted targets are finished without tracking, so both
        /// are skipped. Completed targets are checked against the state captured at completion, and
        /// untouched targets against the approval.
        /// </summary>
        internal bool MatchesTargetPreconditions(out string reason)
        {
            lock (_gate)
            {
                foreach (var state in _targetStates.Values)
                {
                    if (state.Phase == TwinBuilderTargetMutationPhase.Active
                        || state.Phase == TwinBuilderTargetMutationPhase.PlannedTransitionAccepted)
                    {
                        continue;
                    }
                    // The first mismatch returns at once with the reason supplied by
                    // MatchesCurrent, and the remaining targets are not checked.
                    if (!state.Expected.MatchesCurrent(out reason))
                    {
                        return false;
                    }
                }
            }
            reason = string.Empty;
            return true;
        }

        internal TwinBuilderTargetPrecondition FindTargetByPath(string path)
        {
            return FindTargetStateByPath(path).Approved;
        }

        /// <summary>
        /// Non-throwing lookup. It returns false with a null target for a path outside the approved
        /// set, while FindTargetByPath throws InvalidOperationException.
        /// </summary>
        internal bool TryFindTargetByPath(string path, out TwinBuilderTargetPrecondition target)
        {
            var normalized = Path.GetFullPath(path);
            target = _targetStates.Values
                .Select(state => state.Approved)
                .FirstOrDefault(candidate => string.Equals(
                    candidate.Path,
                    normalized,
                    StringComparison.OrdinalIgnoreCase));
            return target != null;
        }

        /// <summary>
        /// A relative path such as models\net.inp is rejected before normalization, so the approved
        /// path never depends on the current working directory. The extension check ignores case,
        /// so .INP is accepted.
        /// </summary>
        internal static string NormalizeApprovedSourcePath(string value)
        {
            var path = Required(value, "SourcePath");
            if (!Path.IsPathFullyQualified(path))
            {
                throw new ArgumentException(
                    "The approved INP source path must be absolute.",
                    nameof(value));
            }
            var fullPath = Path.GetFullPath(path);
            if (!string.Equals(
                    Path.GetExtension(fullPath),
                    ".inp",
                    StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(
                    "The approved Twin Builder source must use the .inp extension.",
                    nameof(value));
            }
            return fullPath;
        }

        /// <summary>
        /// Caller must hold _gate. Success marks the lease released and clears any pending error.
        /// Failure leaves the lease held, marks cleanup pending and stores the message that later
        /// completion calls report.
        /// </summary>
        private TwinBuilderInpSourceCleanupResult ReleaseSourceLeaseLocked()
        {
            var result = _sourceLease.Release();
            if (result.Succeeded)
            {
                _sourceReleased = true;
                _cleanupPending = false;
                _lastCleanupError = string.Empty;
                return result;
            }
            _cleanupPending = true;
            _lastCleanupError = result.Message;
            return result;
        }

        private TwinBuilderTargetRuntimeState FindTargetStateByPath(string path)
        {
            var normalized = Path.GetFullPath(path);
            return _targetStates.Values.FirstOrDefault(candidate =>
                    string.Equals(
                        candidate.Approved.Path,
                        normalized,
                        StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException(
                    $"Path '{normalized}' is not an approved Twin Builder mutation target.");
        }

        /// <summary>
        /// Caller must hold _gate. Only the model GDB target is gated: it waits while a new map is
        /// NotCreated or Creating, and in existingActiveMap mode the phase is Retained from
        /// construction, so it never waits. Every other target passes.
        /// </summary>
        private bool CanBeginTargetMutationLocked(
            TwinBuilderTargetRuntimeState state,
            out string reason)
        {
            var modelGdbWaitsForMap = string.Equals(
                    state.Approved.Path,
                    ModelGdbPath,
                    StringComparison.OrdinalIgnoreCase)
                && _targetMapPhase != TwinBuilderTargetMapPhase.Retained
                && _targetMapPhase != TwinBuilderTargetMapPhase.Created;
            if (modelGdbWaitsForMap)
            {
                reason =
                    "Model.gdb mutation cannot begin before the approved Twin Builder target map is retained or created.";
                return false;
            }
            reason = string.Empty;
            return true;
        }

        /// <summary>
        /// Serializes every approved value in a fixed order and hashes the bytes. BinaryWriter
        /// prefixes each string with its encoded length, so adjacent fields cannot run together;
        /// "ab"+"c" and "a"+"bc" produce different bytes. Counts precede each list, so lists of
        /// different lengths also differ.
        /// </summary>
        private string ComputePlanId()
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the stream usable after the writer is disposed, and disposing
                // the writer flushes it before ToArray reads the buffer.
                using (var writer = new BinaryWriter(stream, new UTF8Encoding(false), leaveOpen: true))
                {
                    writer.Write(PlanFormat);
                    writer.Write(PlanInstanceId);
                    writer.Write(OwnerInteractionId);
                    writer.Write(OriginalSourcePath);
                    writer.Write(SourceDisplayPath);
                    writer.Write(SourceLengthBytes);
                    writer.Write(SourceSha256);
                    writer.Write(ProjectKey);
                    writer.Write(ProjectName);
                    writer.Write(ProjectFolder);
                    writer.Write(Scenario);
                    writer.Write(Domain);
                    writer.Write(IsWater);
                    SpatialReference.WriteTo(writer);
                    writer.Write(TargetMapMode);
                    writer.Write(TargetMapName);
                    writer.Write(TargetMapIdentity);
                    writer.Write(ExistingTwinPolicy);
                    writer.Write(ModelGdbPath);
                    writer.Write(ModelOutputPath);
                    writer.Write(ModelReportPath);
                    writer.Write(ModelRunPath);
                    writer.Write(BaseInpPath);
                    writer.Write(ScenarioInpPath);
                    writer.Write(AppendTargetIdentity);
                    writer.Write(AppendTargetFingerprint);
                    writer.Write(ApprovedAlternativeDestinations.Count);
                    foreach (var destination in ApprovedAlternativeDestinations)
                    {
                        writer.Write(destination.AlternativeType);
                        writer.Write(destination.Path);
                    }
                    writer.Write(ApprovedTargetPreconditions.Count);
                    foreach (var target in ApprovedTargetPreconditions)
                    {
                        target.WriteTo(writer);
                    }
                    WriteCollection(writer, ExpectedMutations);
                    WriteCollection(writer, ExpectedArtifacts);
                    writer.Write(RollbackAvailable);
                    writer.Write(RollbackMessage);
                }
                // Returns 64 lowercase hexadecimal characters, the SHA-256 digest of the
                // serialized plan.
                return ComputeSha256(stream.ToArray());
            }
        }

        /// <summary>
        /// Copies each target so later changes to the caller's objects cannot alter the plan.
        /// Rejects a null or empty list, null entries, duplicate TargetIds compared ordinally, and
        /// duplicate paths compared ignoring case. Path uniqueness is what makes the path lookups
        /// above unambiguous.
        /// </summary>
        private static IReadOnlyList<TwinBuilderTargetPrecondition> ImmutableTargetCopy(
            IReadOnlyList<TwinBuilderTargetPrecondition> values,
            string argumentName)
        {
            if (values == null) throw new ArgumentNullException(argumentName);
            if (values.Count == 0) throw new ArgumentException("At least one approved target is required.", argumentName);
            var copies = values.Select(value =>
            {
                var copy = value?.Copy();
                if (copy == null)
                {
                    throw new ArgumentException("Approved targets cannot contain null.", argumentName);
                }
                return copy;
            }).ToArray();
            if (copies.Select(value => value.TargetId).Distinct(StringComparer.Ordinal).Count() != copies.Length)
            {
                throw new ArgumentException("Approved target IDs must be unique.", argumentName);
            }
            if (copies.Select(value => value.Path).Distinct(StringComparer.OrdinalIgnoreCase).Count() != copies.Length)
            {
                throw new ArgumentException("Approved target paths must be unique.", argumentName);
            }
            return new System.Collections.ObjectModel.ReadOnlyCollection<TwinBuilderTargetPrecondition>(copies);
        }

        /// <summary>
        /// An empty list is allowed here, unlike targets. Each path is required and stored as a
        /// full path so that later comparisons use the same normalized form.
        /// </summary>
        private static IReadOnlyList<TwinBuilderAlternativeDestination> ImmutableAlternativeCopy(
            IReadOnlyList<TwinBuilderAlternativeDestination> values,
            string argumentName)
        {
            if (values == null) throw new ArgumentNullException(argumentName);
            return new System.Collections.ObjectModel.ReadOnlyCollection<TwinBuilderAlternativeDestination>(
                values.Select((value, index) =>
                {
                    if (value == null)
                    {
                        throw new ArgumentException(
                            $"{argumentName} contains null at index {index}.",
                            argumentName);
                    }
                    return new TwinBuilderAlternativeDestination(
                        value.AlternativeType,
                        Path.GetFullPath(Required(value.Path, argumentName)));
                }).ToArray());
        }

        /// <summary>
        /// Order matters: the same destinations in a different order do not match. Only the current
        /// side is normalized here, because approved paths were made full at construction.
        /// </summary>
        private static bool AlternativeDestinationsEqual(
            IReadOnlyList<TwinBuilderAlternativeDestination> current,
            IReadOnlyList<TwinBuilderAlternativeDestination> approved)
        {
            if (current == null || current.Count != approved.Count) return false;
            for (var index = 0; index < approved.Count; index++)
            {
                if (current[index].AlternativeType != approved[index].AlternativeType
                    || !string.Equals(
                        Path.GetFullPath(current[index].Path),
                        approved[index].Path,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Trims each value and rejects null or whitespace entries with the failing index. With
        /// requireValues, an empty list is also rejected; both calls in this class set it.
        /// </summary>
        private static IReadOnlyList<string> ImmutableCopy(
            IReadOnlyList<string> values,
            string argumentName,
            bool requireValues)
        {
            if (values == null) throw new ArgumentNullException(argumentName);
            var copy = values
                .Select((value, index) =>
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        throw new ArgumentException(
                            $"{argumentName} contains an empty value at index {index}.",
                            argumentName);
                    }
                    return value.Trim();
                })
                .ToArray();
            if (requireValues && copy.Length == 0)
            {
                throw new ArgumentException($"{argumentName} must contain at least one value.", argumentName);
            }
            return new System.Collections.ObjectModel.ReadOnlyCollection<string>(copy);
        }

        private static string NormalizeTargetPath(string value, string argumentName) =>
            Path.GetFullPath(Required(value, argumentName));

        /// <summary>
        /// Returns the trimmed value, so "  abc " is stored as "abc". Null, empty or
        /// whitespace-only input throws ArgumentException naming the argument.
        /// </summary>
        private static string Required(string value, string argumentName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"{argumentName} is required.", argumentName);
            }
            return value.Trim();
        }

        /// <summary>
        /// Any domain other than water, sewer or storm fails regardless of the flag.
        /// </summary>
        private static void ValidateDomainParity(string domain, bool isWater)
        {
            var valid = domain switch
            {
                "water" => isWater,
                "sewer" or "storm" => !isWater,
                _ => false
            };
            if (!valid)
            {
                throw new ArgumentException(
                    "Twin Builder domain and INP implementation do not agree. Water requires EPANET; sewer and storm require EPA SWMM.",
                    nameof(domain));
            }
        }

        /// <summary>
        /// existingActiveMap needs a non-blank identity. createNewMap needs nothing more, and any
        /// other mode string, compared with exact case, is rejected.
        /// </summary>
        private static void ValidateTargetMap(string mode, string identity)
        {
            if (string.Equals(mode, "existingActiveMap", StringComparison.Ordinal))
            {
                if (string.IsNullOrWhiteSpace(identity))
                {
                    throw new ArgumentException(
                        "An existing active map requires an exact target-map identity.",
                        nameof(identity));
                }
                return;
            }
            if (!string.Equals(mode, "createNewMap", StringComparison.Ordinal))
            {
                throw new ArgumentException(
                    "Target-map mode must be existingActiveMap or createNewMap.",
                    nameof(mode));
            }
        }

        private static string ComputeSha256(byte[] bytes) =>
            Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

        /// <summary>
        /// Writes the count and then each string, matching the count-prefixed layout used for the
        /// other lists in ComputePlanId.
        /// </summary>
        private static void WriteCollection(BinaryWriter writer, IReadOnlyList<string> values)
        {
            writer.Write(values.Count);
            foreach (var value in values) writer.Write(value);
        }
    }
}
