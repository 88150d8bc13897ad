using System;
using System.Threading;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Carries a one-shot Twin Sets launch token along the current async flow, as the scenario
    /// manager's launch scope does. Begin sets the token and CaptureToken consumes it.
    /// </summary>
    public static class TwinSetsSemanticLaunchScope
    {
        private static readonly AsyncLocal<string> Current = new AsyncLocal<string>();

        /// <summary>
        /// A null token is stored as empty. The returned scope restores the earlier value.
        /// </summary>
        public static IDisposable Begin(string token)
        {
            var previous = Current.Value;
            Current.Value = token ?? string.Empty;
            return new ReleaseScope(previous);
        }

        /// <summary>
        /// Reads and clears in one step, so only the first parent created in the scope gets the token.
        /// </summary>
        public static string CaptureToken()
        {
            var token = Current.Value ?? string.Empty;
            Current.Value = string.Empty;
            return token;
        }

        private sealed class ReleaseScope : IDisposable
        {
            private readonly string _previous;
            private bool _disposed;

            public ReleaseScope(string previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                if (_disposed) return;
                _disposed = true;
                TwinSetsSemanticLaunchScope.Current.Value = _previous;
            }
        }
    }
}
