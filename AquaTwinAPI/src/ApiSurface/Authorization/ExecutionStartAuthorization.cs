/*
 * A single-use gate that lets a deferred execution start only when nothing relevant has changed
 * since approval. TryStart claims the instance by moving it out of Created exactly once. It then
 * compares the current context stamp with the approved one, compares canonical forms of the
 * current and approved targets, and optionally asks a mutation lease to begin. The state becomes
 * Started only when all of these pass. Any failed check leaves the instance Rejected, so the
 * ticket cannot be retried.
 */
using System;
using System.Text.Json;
using System.Threading;

namespace AquaTwinAPI.ApiSurface.Authorization
{
    /// <summary>
    /// Identifies the only invocation a deferred execution ticket may dispatch.
    /// </summary>
    public sealed class ExecutionStartAuthorization
    {
        /// <summary>
        /// _state starts at Created, and only the first TryStart call that gets past cancellation
        /// can move it away from Created.
        /// </summary>
        private const int Created = 0;
        private const int Started = 1;
        private const int Rejected = 2;

        private readonly IExecutionContextAuthority _contextAuthority;
        private readonly ExecutionPreviewEnvelope _approvedPreview;
        private readonly CancellationToken _cancellationToken;
        private readonly IExecutionMutationLease? _mutationLease;
        private int _state = Created;

        internal ExecutionStartAuthorization(
            IExecutionContextAuthority contextAuthority,
            ExecutionPreviewEnvelope approvedPreview,
            CancellationToken cancellationToken,
            IExecutionMutationLease? mutationLease = null)
        {
            _contextAuthority = contextAuthority ??
                throw new ArgumentNullException(nameof(contextAuthority));
            _approvedPreview = approvedPreview ??
                throw new ArgumentNullException(nameof(approvedPreview));
            _cancellationToken = cancellationToken;
            _mutationLease = mutationLease;
        }

        public ExecutionPreviewEnvelope ApprovedPreview => _approvedPreview;
        /// <summary>
        /// True only after a fully successful TryStart; a failed check leaves the state Rejected,
        /// so this stays false.
        /// </summary>
        public bool HasStarted => Volatile.Read(ref _state) == Started;

        public bool TryStart(object currentAuthorizationTarget, out string failureReason)
        {
            ArgumentNullException.ThrowIfNull(currentAuthorizationTarget);
            // A cancelled token throws before the state changes, so the authorization remains
            // unconsumed and can still be used later.
            _cancellationToken.ThrowIfCancellationRequested();

            // Atomically claims the ticket by moving Created to Rejected first, so repeated or
            // concurrent callers see a non-Created state and fail. Only the success path at the
            // end upgrades the state to Started.
            if (Interlocked.CompareExchange(ref _state, Rejected, Created) != Created)
            {
                failureReason = "Execution start authority was already consumed.";
                return false;
            }

            // The context is captured again now; a different stamp means the generation id, host
            // kind, runtime version or host context text no longer matches the approved snapshot.
            ExecutionContextSnapshot currentContext = _contextAuthority.Capture();
            if (!string.Equals(currentContext.Stamp, _approvedPreview.Context.Stamp, StringComparison.Ordinal))
            {
                failureReason =
                    "The host project, scenario, model, license, or application generation changed after approval.";
                return false;
            }

            // A JsonElement target is cloned as it is, and any other object is serialized with
            // default System.Text.Json options. Both targets are then compared in the same
            // canonical string form, so formatting differences alone do not count as a change.
            JsonElement currentTarget = currentAuthorizationTarget as JsonElement? is { } element
                ? element.Clone()
                : JsonSerializer.SerializeToElement(currentAuthorizationTarget);
            string approvedCanonical = ExecutionAuthorizationCanonicalizer.Canonicalize(_approvedPreview.Target);
            string currentCanonical = ExecutionAuthorizationCanonicalizer.Canonicalize(currentTarget);
            if (!string.Equals(approvedCanonical, currentCanonical, StringComparison.Ordinal))
            {
                failureReason = "The exact execution target changed after approval.";
                return false;
            }

            // The lease is asked last, after both comparisons pass; if it refuses, its
            // failureReason is returned unchanged and the state stays Rejected.
            if (_mutationLease is not null &&
                !_mutationLease.TryBeginMutation(out failureReason))
            {
                return false;
            }

            // The volatile write makes Started visible to HasStarted readers on other threads.
            Volatile.Write(ref _state, Started);
            failureReason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// TryStart consults this lease and returns the reason from TryBeginMutation unchanged, so an
    /// implementation must set failureReason whenever it returns false.
    /// </summary>
    internal interface IExecutionMutationLease
    {
        CancellationToken CancellationToken { get; }
        bool IsCancellationRequested { get; }

        bool TryBeginMutation(out string failureReason);
        void PublishRunningResult(object result);
        void ReleaseAdmission();
    }
}
