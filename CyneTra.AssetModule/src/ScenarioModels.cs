/*
 * Holds the result and state types for creating, deleting and activating scenarios and for
 * assigning twin sets. Each result class has a private constructor and static factories, so
 * Success, Status ("complete", "partial" or "failed") and PartialArtifactsMayRemain are always set
 * together in a fixed combination. ScenarioActivationObservation collects what one activation saw,
 * and ScenarioManagerActivationLifetime tracks a pending native selection, one approved activation
 * and the task that reports its result. A caller awaiting Completion after BeginObservedActivation
 * gets a result only once RecordCompletion or FailContinuation runs. Scenario identities are
 * compared ordinally and catalogs are compared by their JSON serialization.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.AssetModule
{
    public sealed class ScenarioNameValidationResult
    {
        private ScenarioNameValidationResult(bool isValid, string message)
        {
            IsValid = isValid;
            Message = message;
        }

        public bool IsValid { get; }
        public string Message { get; }

        /// <summary>
        /// Valid carries an empty message, while Invalid carries the caller's text.
        /// </summary>
        public static ScenarioNameValidationResult Valid() => new ScenarioNameValidationResult(true, string.Empty);
        public static ScenarioNameValidationResult Invalid(string message) => new ScenarioNameValidationResult(false, message);
    }

    public sealed class ScenarioCreateResult
    {
        private ScenarioCreateResult(bool success, string status, string message,
            CyneTra.Core.Info.ScenarioInfo scenario, IReadOnlyList<string> artifactDetails, bool partialArtifactsMayRemain)
        {
            Success = success;
            Status = status;
            Message = message;
            Scenario = scenario;
            ArtifactDetails = artifactDetails;
            PartialArtifactsMayRemain = partialArtifactsMayRemain;
        }

        public bool Success { get; }
        public string Status { get; }
        public string Message { get; }
        public CyneTra.Core.Info.ScenarioInfo Scenario { get; }
        public IReadOnlyList<string> ArtifactDetails { get; }
        public bool PartialArtifactsMayRemain { get; }

        /// <summary>
        /// Success goes with status "complete", no artifact details and no leftover-artifact flag.
        /// </summary>
        public static ScenarioCreateResult Created(CyneTra.Core.Info.ScenarioInfo scenario) =>
            new ScenarioCreateResult(true, "complete", string.Empty, scenario, Array.Empty<string>(), false);

        /// <summary>
        /// A partial create is not a success, but it keeps the scenario and the artifact details
        /// and flags that artifacts may remain.
        /// </summary>
        public static ScenarioCreateResult Partial(string message, CyneTra.Core.Info.ScenarioInfo scenario,
            IReadOnlyList<string> artifactDetails) =>
            new ScenarioCreateResult(false, "partial", message, scenario, artifactDetails, true);

        /// <summary>
        /// A failed create carries a null Scenario, so callers must check Success or Status before
        /// they use it.
        /// </summary>
        public static ScenarioCreateResult Failed(string message) =>
            new ScenarioCreateResult(false, "failed", message, null, Array.Empty<string>(), false);
    }

    public sealed class ScenarioDeleteResult
    {
        private ScenarioDeleteResult(bool success, string status, string message,
            IReadOnlyList<string> deletedScenarioNames, string activeScenario,
            IReadOnlyList<string> warnings, bool partialArtifactsMayRemain)
        {
            Success = success;
            Status = status;
            Message = message;
            DeletedScenarioNames = deletedScenarioNames;
            ActiveScenario = activeScenario;
            Warnings = warnings;
            PartialArtifactsMayRemain = partialArtifactsMayRemain;
        }

        public bool Success { get; }
        public string Status { get; }
        public string Message { get; }
        public IReadOnlyList<string> DeletedScenarioNames { get; }
        public string ActiveScenario { get; }
        public IReadOnlyList<string> Warnings { get; }
        public bool PartialArtifactsMayRemain { get; }

        /// <summary>
        /// Deleted always reports Success, but its status follows the warnings: 0 warnings give
        /// "complete" with the flag false, and 2 warnings give "partial" with the flag true. The
        /// warnings list must not be null because Count is read.
        /// </summary>
        public static ScenarioDeleteResult Deleted(IReadOnlyList<string> deletedScenarioNames, string activeScenario,
            IReadOnlyList<string> warnings) =>
            new ScenarioDeleteResult(true, warnings.Count == 0 ? "complete" : "partial", string.Empty,
                deletedScenarioNames, activeScenario, warnings, warnings.Count > 0);

        public static ScenarioDeleteResult Partial(string message, IReadOnlyList<string> deletedScenarioNames,
            string activeScenario, IReadOnlyList<string> warnings) =>
            new ScenarioDeleteResult(false, "partial", message, deletedScenarioNames, activeScenario, warnings, true);

        /// <summary>
        /// Failure uses empty lists and an empty active scenario instead of nulls.
        /// </summary>
        public static ScenarioDeleteResult Failed(string message) =>
            new ScenarioDeleteResult(false, "failed", message, Array.Empty<string>(), string.Empty,
                Array.Empty<string>(), false);
    }

    public sealed class ScenarioAssignTwinSetResult
    {
        private ScenarioAssignTwinSetResult(bool success, string status, string message,
            string typeId, string previousTwinSetName, string newTwinSetName, bool partialArtifactsMayRemain)
        {
            Success = success;
            Status = status;
            Message = message;
            TypeId = typeId;
            PreviousTwinSetName = previousTwinSetName;
            NewTwinSetName = newTwinSetName;
            PartialArtifactsMayRemain = partialArtifactsMayRemain;
        }

        public bool Success { get; }
        public string Status { get; }
        public string Message { get; }
        public string TypeId { get; }
        public string PreviousTwinSetName { get; }
        public string NewTwinSetName { get; }
        public bool PartialArtifactsMayRemain { get; }

        public static ScenarioAssignTwinSetResult Assigned(string typeId, string previousTwinSetName, string newTwinSetName) =>
            new ScenarioAssignTwinSetResult(true, "complete", string.Empty, typeId, previousTwinSetName, newTwinSetName, false);

        public static ScenarioAssignTwinSetResult Partial(string message, string typeId, string previousTwinSetName, string newTwinSetName) =>
            new ScenarioAssignTwinSetResult(false, "partial", message, typeId, previousTwinSetName, newTwinSetName, true);

        /// <summary>
        /// Failure blanks all three names to empty strings.
        /// </summary>
        public static ScenarioAssignTwinSetResult Failed(string message) =>
            new ScenarioAssignTwinSetResult(false, "failed", message, string.Empty, string.Empty, string.Empty, false);
    }

    public sealed class ScenarioActivationObservation
    {
        /// <summary>
        /// ActiveScenario starts equal to the previous scenario, so an observation that is never
        /// updated reports no switch. Status starts as "failed" until Finish runs.
        /// </summary>
        public ScenarioActivationObservation(string requested, string previous) { RequestedScenario = requested; PreviousScenario = ActiveScenario = previous; }
        public string RequestedScenario { get; }
        public string PreviousScenario { get; }
        public string ActiveScenario { get; set; }
        public bool Changed { get; set; }
        public bool LoadedModelConfirmed { get; set; }
        public bool CompletionObserved { get; set; }
        public List<string> Warnings { get; } = new List<string>();
        public string Status { get; set; } = "failed";
        /// <summary>
        /// Gives "complete" only when the load is confirmed, completion is observed and there are
        /// no warnings. Any other case gives "partial", so Finish never leaves the status as
        /// "failed".
        /// </summary>
        public void Finish() => Status = LoadedModelConfirmed && CompletionObserved && Warnings.Count == 0 ? "complete" : "partial";
    }
    /// <summary>Native selection, completion continuation, and approved activation ownership.</summary>
    public sealed class ScenarioManagerActivationLifetime
    {
        /// <summary>
        /// Supplied by the owner and run only through CompleteNative.
        /// </summary>
        private readonly Func<ScenarioActivationObservation> _continueNative;
        /// <summary>
        /// Snapshot of the last recorded completion, read by CanReuseCompletion.
        /// NativeSelectionChanged nulls the catalog, so reuse fails until the next
        /// RecordCompletion.
        /// </summary>
        private string _completedCatalog, _completedIdentity;
        private System.Threading.Tasks.TaskCompletionSource<ScenarioActivationObservation> _completion;
        /// <summary>
        /// Set by BeginObservedActivation and compared in RecordCompletion to detect that the
        /// context drifted from what was approved.
        /// </summary>
        private string _approvedIdentity, _approvedCatalog;
        public ScenarioManagerActivationLifetime(string initialIdentity, Func<ScenarioActivationObservation> continuation)
        {
            LoadedIdentity = initialIdentity;
            _continueNative = continuation ?? throw new ArgumentNullException(nameof(continuation));
        }
        public string LoadedIdentity { get; private set; }
        public bool SelectionPending { get; private set; }
        public bool CompletionPending => _completion != null && !_completion.Task.IsCompleted;
        public ScenarioActivationObservation Observation { get; private set; }
        /// <summary>
        /// With no activation begun, this returns an already completed task holding the current
        /// Observation, which may be null.
        /// </summary>
        public System.Threading.Tasks.Task<ScenarioActivationObservation> Completion =>
            _completion?.Task ?? System.Threading.Tasks.Task.FromResult(Observation);
        /// <summary>
        /// Setting the pending flag and clearing the catalog snapshot each block completion reuse.
        /// </summary>
        public void NativeSelectionChanged() { SelectionPending = true; _completedCatalog = null; }
        public void BeginObservedActivation(string requestedIdentity, List<CyneTra.Core.Info.ScenarioInfo> catalog)
        {
            // Only one observed activation may await completion at a time. A finished task no
            // longer counts as pending.
            if (CompletionPending) throw new InvalidOperationException("Scenario activation is already pending.");
            _approvedIdentity = requestedIdentity;
            // The catalog is compared as JSON text, so any difference in serialized values or in
            // item order counts as a changed context.
            _approvedCatalog = Newtonsoft.Json.JsonConvert.SerializeObject(catalog);
            // RunContinuationsAsynchronously keeps awaiters from running inline inside
            // RecordCompletion while its state is still being updated.
            _completion = new System.Threading.Tasks.TaskCompletionSource<ScenarioActivationObservation>(
                System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
        }
        /// <summary>
        /// Reuse needs every condition: no pending native selection, a confirmed load, observed
        /// completion, the same identity and the same serialized catalog as the last recorded
        /// completion.
        /// </summary>
        public bool CanReuseCompletion(List<CyneTra.Core.Info.ScenarioInfo> catalog, string identity) =>
            !SelectionPending && Observation?.LoadedModelConfirmed == true && Observation.CompletionObserved &&
            string.Equals(_completedIdentity, identity, StringComparison.Ordinal) &&
            string.Equals(_completedCatalog, Newtonsoft.Json.JsonConvert.SerializeObject(catalog), StringComparison.Ordinal);
        public void RecordCompletion(ScenarioActivationObservation observation, List<CyneTra.Core.Info.ScenarioInfo> catalog)
        {
            // The observation is recorded even when it does not match the approved request.
            Observation = observation;
            SelectionPending = false;
            _completedIdentity = observation.ActiveScenario;
            _completedCatalog = Newtonsoft.Json.JsonConvert.SerializeObject(catalog);
            // LoadedIdentity moves only when the load was confirmed, so an unconfirmed activation
            // leaves the previous identity in place.
            if (observation.LoadedModelConfirmed) LoadedIdentity = observation.ActiveScenario;
            // If the pending approval differs from what was recorded, the awaiter gets a
            // substitute result instead. For example, approved "A" and active "B" give
            // RequestedScenario "A", ActiveScenario "B", status "partial" and the warning below.
            if (CompletionPending && (!string.Equals(_approvedIdentity, observation.ActiveScenario, StringComparison.Ordinal)
                || !string.Equals(_approvedCatalog, _completedCatalog, StringComparison.Ordinal)))
            {
                // LoadedModelConfirmed and CompletionObserved stay false on the substitute, so it
                // never passes CanReuseCompletion-style checks.
                var changed = new ScenarioActivationObservation(_approvedIdentity, observation.PreviousScenario)
                { ActiveScenario = observation.ActiveScenario, Changed = observation.Changed, Status = "partial" };
                changed.Warnings.Add("approvedScenarioContextChanged");
                _completion.TrySetResult(changed);
            }
            else _completion?.TrySetResult(observation);
        }
        /// <summary>
        /// Only runs the continuation. Recording its result is left to the caller through
        /// RecordCompletion.
        /// </summary>
        public ScenarioActivationObservation CompleteNative() => _continueNative();
        /// <summary>
        /// Faults a pending task. It does nothing when no activation was begun or the task has
        /// already finished.
        /// </summary>
        public void FailContinuation() => _completion?.TrySetException(
            new InvalidOperationException("Native scenario continuation failed."));
    }

    public sealed record ScenarioAlternativeSnapshot(int Index, bool IsNull, int Type, string Name, bool IsWater);
}
