/*
 * Tracks one native model run for outside callers. A launch result carries either an observation
 * handle or a rejection whose reason and summary are bounded in length and stripped of path-like
 * text. The handle wraps a state object that records two independent events: the native worker
 * finishing and the launch call returning. Its task completes only after both have been reported.
 * Snapshots copy progress and results into an init-only object, and once both events are in, one
 * terminal snapshot is frozen and returned from then on.
 */
using CyneTra.Core.Info;
using System;
using System.Threading.Tasks;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Explicit, redacted outcome of native launch admission.  Path-like text is replaced by a fallback.
    /// </summary>
    public sealed class ModelRunRejection
    {
        /// <summary>
        /// Reject builds this with the reason code trimmed and cut to 96 characters, and the
        /// summary cut to 512 characters and replaced by a fixed sentence if it looks like a path.
        /// </summary>
        internal ModelRunRejection(string reasonCode, string summary)
        {
            ReasonCode = reasonCode;
            Summary = summary;
        }

        public string ReasonCode { get; }
        public string Summary { get; }
    }

    /// <summary>Adapter-facing admitted launch handle or explicit rejection.</summary>
    public sealed class ModelRunLaunchResult
    {
        /// <summary>
        /// The Accept and Reject factories keep Accepted consistent with which of Observation or
        /// Rejection is set.
        /// </summary>
        private ModelRunLaunchResult(bool accepted, ModelRunObservationHandle? observation, ModelRunRejection? rejection)
        {
            Accepted = accepted;
            Observation = observation;
            Rejection = rejection;
        }

        public bool Accepted { get; }
        public ModelRunObservationHandle? Observation { get; }
        public ModelRunRejection? Rejection { get; }

        internal static ModelRunLaunchResult Accept(ModelRunObservationHandle observation)
        {
            // An accepted result must carry a handle, so a null observation throws.
            ArgumentNullException.ThrowIfNull(observation);
            return new ModelRunLaunchResult(true, observation, null);
        }

        internal static ModelRunLaunchResult Reject(string reasonCode, string summary)
        {
            // For example, a blank reason code becomes nativeLaunchRejected, and a summary
            // containing a backslash is replaced by the not-accepted sentence.
            return new ModelRunLaunchResult(
                false,
                null,
                new ModelRunRejection(
                    ModelRunObservationText.Bound(reasonCode, "nativeLaunchRejected", 96),
                    ModelRunObservationText.PathSafe(summary, "Native model Run was not accepted.", 512)));
        }
    }

    /// <summary>Opaque completion capability; the native lifecycle and its mutable state remain non-externalized.</summary>
    public sealed class ModelRunObservationHandle
    {
        /// <summary>
        /// Every handle member reads from this state, and the handle has no member that changes it.
        /// </summary>
        private readonly ModelRunObservationState _state;

        internal ModelRunObservationHandle(ModelRunObservationState state)
        {
            _state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public string GenerationId => _state.GenerationId;

        /// <summary>Completes exactly once only after native success/failure and launch return are both known.</summary>
        public Task Completion => _state.Completion;

        /// <summary>Returns an immutable snapshot; callers cannot mutate native state.</summary>
        public ModelRunObservationSnapshot Snapshot() => _state.Snapshot();
    }

    /// <summary>
    /// Immutable progress/terminal observation.
    /// </summary>
    public sealed class ModelRunObservationSnapshot
    {
        public string GenerationId { get; init; } = string.Empty;
        public string NativeLifecycle { get; init; } = "queued";
        public string Domain { get; init; } = string.Empty;
        public string Scenario { get; init; } = string.Empty;
        public DateTimeOffset StartedAtUtc { get; init; }
        public DateTimeOffset? TerminalAtUtc { get; init; }
        public int ProgressPercentage { get; init; }
        public string ProgressMessage { get; init; } = string.Empty;
        public string ProgressStatus { get; init; } = string.Empty;
        public bool? NativeResult { get; init; }
        public bool NativeCancelled { get; init; }
        public bool CompletedWithWarning { get; init; }
        public string? WarningSummary { get; init; }
        public string? TerminalFailureSummary { get; init; }
        public string? TerminalSummary { get; init; }
        /// <summary>
        /// Only the exact lowercase text terminal counts, so queued and running snapshots report
        /// false.
        /// </summary>
        public bool IsTerminal => string.Equals(NativeLifecycle, "terminal", StringComparison.Ordinal);
    }

    /// <summary>
    /// _gate guards every mutable field. Completion can be reported from two sides, native end and
    /// launch return, and whichever arrives second publishes the terminal snapshot.
    /// </summary>
    internal sealed class ModelRunObservationState
    {
        private readonly CyneTra.Core.Info.ProgressStatusInfo _progress;
        private readonly ModelRunObservationHandle _handle;
        private readonly object _gate = new();
        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting Completion from running inline on the
        /// thread that calls TrySetResult.
        /// </summary>
        private readonly TaskCompletionSource<object?> _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private bool _running;
        private bool _nativeFinished;
        private bool _launchReturned;
        private bool _completionPublished;
        private bool? _nativeResult;
        private bool _nativeCancelled;
        private bool _completedWithWarning;
        private string? _warningSummary;
        private string? _workerFailureSummary;
        private string? _launchFailureSummary;
        private ModelRunObservationSnapshot? _terminalSnapshot;

        internal ModelRunObservationState(
            CyneTra.Core.Info.ProgressStatusInfo progress,
            string domain,
            string scenario,
            DateTimeOffset? startedAtUtc = null,
            ModelRunTerminalPresentation terminalPresentation = ModelRunTerminalPresentation.NativeInteractive)
        {
            _progress = progress ?? throw new ArgumentNullException(nameof(progress));
            // Each state gets a fresh id of 32 hex characters from the N format of a new Guid.
            GenerationId = Guid.NewGuid().ToString("N");
            // Domain is trimmed, cut to 32 characters and lowercased, with unknown for blank
            // input. A blank scenario becomes Base, and a path-like scenario name becomes Current
            // scenario.
            Domain = ModelRunObservationText.Bound(domain, "unknown", 32).ToLowerInvariant();
            Scenario = ModelRunObservationText.PathSafe(string.IsNullOrWhiteSpace(scenario) ? "Base" : scenario, "Current scenario", 256);
            // A supplied start time is converted to UTC; otherwise the current UTC time is used.
            StartedAtUtc = startedAtUtc?.ToUniversalTime() ?? DateTimeOffset.UtcNow;
            TerminalPresentation = terminalPresentation;
            _handle = new ModelRunObservationHandle(this);
        }

        internal string GenerationId { get; }
        internal string Domain { get; }
        internal string Scenario { get; }
        internal DateTimeOffset StartedAtUtc { get; }
        internal ModelRunTerminalPresentation TerminalPresentation { get; }
        internal Task Completion => _completion.Task;
        internal ModelRunObservationHandle Handle => _handle;
        /// <summary>
        /// Counts as started once the run is marked running or once native completion arrives, even
        /// if MarkRunning was never called.
        /// </summary>
        internal bool NativeWorkStarted { get { lock (_gate) return _running || _nativeFinished; } }

        /// <summary>
        /// After the terminal snapshot is published, MarkRunning has no effect.
        /// </summary>
        internal void MarkRunning() { lock (_gate) if (!_completionPublished) _running = true; }
        internal void CompleteNative(bool? nativeResult, bool completedWithWarning, string? warningSummary, string? workerFailureSummary)
        {
            var publish = false;
            lock (_gate)
            {
                // Only the first native completion is kept; later calls return without changing
                // anything.
                if (_nativeFinished) return;
                _nativeFinished = true;
                _nativeResult = nativeResult;
                // The cancel flag is read from the progress object at this moment rather than
                // passed in.
                _nativeCancelled = _progress.Canceled;
                _completedWithWarning = completedWithWarning;
                // A warning summary is kept only when completedWithWarning is true; blank or
                // path-like warning text is replaced by the default sentence.
                _warningSummary = completedWithWarning ? ModelRunObservationText.PathSafe(warningSummary, "Simulation completed with warnings.", 512) : null;
                _workerFailureSummary = string.IsNullOrWhiteSpace(workerFailureSummary) ? null
                    : ModelRunObservationText.PathSafe(workerFailureSummary, "Native model Run worker failed.", 512);
                publish = TryPublishTerminalLocked();
            }
            // The task result is set after the lock is released, so no continuation can start
            // while _gate is held.
            if (publish) _completion.TrySetResult(null);
        }

        internal void CompleteLaunch(string? launchFailureSummary = null)
        {
            var publish = false;
            lock (_gate)
            {
                // Like CompleteNative, only the first call counts. A blank failure summary records
                // a normal launch return.
                if (_launchReturned) return;
                _launchReturned = true;
                _launchFailureSummary = string.IsNullOrWhiteSpace(launchFailureSummary) ? null
                    : ModelRunObservationText.PathSafe(launchFailureSummary, "Native model Run launch failed after acceptance.", 512);
                publish = TryPublishTerminalLocked();
            }
            if (publish) _completion.TrySetResult(null);
        }

        internal ModelRunObservationSnapshot Snapshot()
        {
            lock (_gate)
            {
                // After publication the same frozen object is returned, so terminal progress text
                // and time no longer change.
                if (_terminalSnapshot is not null) return _terminalSnapshot;
                // Before publication the lifecycle is queued until the run is running or native
                // has finished, then running. Native result, cancel and warning values stay hidden
                // until native completion.
                var lifecycle = _running || _nativeFinished ? "running" : "queued";
                DateTimeOffset? terminalAtUtc = null;
                bool? nativeResult = _nativeFinished ? _nativeResult : null;
                return CreateSnapshot(
                    lifecycle,
                    terminalAtUtc,
                    nativeResult,
                    _nativeFinished && _nativeCancelled,
                    _nativeFinished && _completedWithWarning,
                    _nativeFinished ? _warningSummary : null,
                    null,
                    null);
            }
        }

        private bool TryPublishTerminalLocked()
        {
            // This needs both events and no earlier publication; both completion methods call it
            // while holding _gate.
            if (_completionPublished || !_nativeFinished || !_launchReturned) return false;

            // Failure text is chosen in this order: launch failure, then worker failure, then a
            // generic sentence when the native result is false. A null result with no failure text
            // gives no failure.
            var failure = _launchFailureSummary
                ?? _workerFailureSummary
                ?? (_nativeResult == false ? "Native model Run reported failure." : null);
            // Cancellation overrides everything, then failure, then warning, then result. For
            // example, result true with no warning gives the completed sentence, and a null result
            // with no failure gives the ended-without-success sentence.
            var summary = _nativeCancelled
                ? "Native model Run was cancelled by the AquaTwin UI."
                : failure ?? _warningSummary ?? (_nativeResult == true ? "Native model Run completed." : "Native model Run ended without a success result.");
            _terminalSnapshot = CreateSnapshot(
                "terminal",
                DateTimeOffset.UtcNow,
                _nativeResult,
                _nativeCancelled,
                _completedWithWarning,
                _warningSummary,
                failure,
                summary);
            // Setting this flag makes later completion calls and MarkRunning see that the run is
            // terminal.
            _completionPublished = true;
            return true;
        }

        private ModelRunObservationSnapshot CreateSnapshot(
            string lifecycle,
            DateTimeOffset? terminalAtUtc,
            bool? nativeResult,
            bool nativeCancelled,
            bool completedWithWarning,
            string? warningSummary,
            string? terminalFailureSummary,
            string? terminalSummary)
        {
            return new ModelRunObservationSnapshot
            {
                GenerationId = GenerationId,
                NativeLifecycle = lifecycle,
                Domain = Domain,
                Scenario = Scenario,
                StartedAtUtc = StartedAtUtc,
                TerminalAtUtc = terminalAtUtc,
                ProgressPercentage = Math.Clamp(_progress.HighestPercentageReached, 0, 100),
                ProgressMessage = ModelRunObservationText.PathSafe(_progress.Message, "Native model Run progress updated.", 512),
                ProgressStatus = ModelRunObservationText.PathSafe(_progress.Status, "Native model Run status updated.", 512),
                NativeResult = nativeResult,
                NativeCancelled = nativeCancelled,
                CompletedWithWarning = completedWithWarning,
                WarningSummary = warningSummary,
                TerminalFailureSummary = terminalFailureSummary,
                TerminalSummary = terminalSummary
            };
        }
    }

    internal static class ModelRunObservationText
    {
        internal const int MaximumProgressTextLength = 512;
        internal const int MaximumSummaryLength = 512;

        internal static string Bound(string? value, string fallback, int maximumLength)
        {
            // Null or blank input gives the fallback; otherwise the trimmed text is cut to
            // maximumLength characters, so a 600-character message keeps its first 512.
            var text = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
            return text.Length <= maximumLength ? text : text[..maximumLength];
        }

        internal static string PathSafe(string? value, string fallback, int maximumLength)
        {
            var text = Bound(value, fallback, maximumLength);
            // Text containing a slash, a backslash or file: in any case is replaced entirely by
            // the fallback. The check runs on the already cut text, so a separator past the cut
            // does not count.
            return LooksLikePath(text) ? fallback : text;
        }

        private static bool LooksLikePath(string value)
        {
            return value.Contains('\\') || value.Contains('/') || value.Contains("file:", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Only the MCP status-only presentation suppresses the run status modal.
    /// </summary>
    internal static class ModelRunTerminalPresentationPolicy
    {
        /// <summary>
        /// Every presentation other than the status-only one shows the modal.
        /// </summary>
        internal static bool ShouldShowRunStatusModal(this ModelRunTerminalPresentation presentation) => presentation != ModelRunTerminalPresentation.McpStatusOnly;
    }
}
