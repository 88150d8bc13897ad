/*
 * Builds execution context snapshots from a fixed generation id plus three host callbacks. The
 * callbacks are invoked anew on every Capture, so each snapshot reflects the host at that moment,
 * while the generation id stays as given at construction.
 */
using System;

namespace AquaTwinAPI.ApiSurface.Authorization
{
    /// <summary>
    /// Adapts explicit host-generation callbacks to the context authority.
    /// </summary>
    internal sealed class DelegatingExecutionContextAuthority : IExecutionContextAuthority
    {
        private readonly string _generationId;
        private readonly Func<string> _getHostKind;
        private readonly Func<string> _getRuntimeVersion;
        private readonly Func<string> _getHostContext;

        internal DelegatingExecutionContextAuthority(
            string generationId,
            Func<string> getHostKind,
            Func<string> getRuntimeVersion,
            Func<string> getHostContext)
        {
            // A null generation id becomes an empty string instead of throwing, whereas all three
            // callbacks are required.
            _generationId = generationId?.Trim() ?? string.Empty;
            _getHostKind = getHostKind ?? throw new ArgumentNullException(nameof(getHostKind));
            _getRuntimeVersion = getRuntimeVersion ??
                throw new ArgumentNullException(nameof(getRuntimeVersion));
            _getHostContext = getHostContext ?? throw new ArgumentNullException(nameof(getHostContext));
        }

        /// <summary>
        /// The callbacks run in the order host kind, runtime version, host context on the calling
        /// thread, and an exception from any of them propagates out of Capture.
        /// </summary>
        public ExecutionContextSnapshot Capture()
        {
            return ExecutionContextSnapshot.Create(
                _generationId,
                _getHostKind(),
                _getRuntimeVersion(),
                _getHostContext());
        }
    }
}
