using System;
using System.Globalization;

namespace AquaTwinAPI.ApiSurface.Authorization
{
    /// <summary>
    /// Refuses exact execution approval when canonical serialization of the
    /// target would allocate without a bounded upper limit.
    /// </summary>
    public sealed class ExecutionPreviewTooLargeException : InvalidOperationException
    {
        /// <summary>
        /// Counts use the invariant culture, so 70000 prints as "70000" with no group separator,
        /// whatever the UI culture.
        /// </summary>
        public ExecutionPreviewTooLargeException(int actualBytes, int maximumBytes)
            : base(
                $"Exact execution preview is {actualBytes.ToString(CultureInfo.InvariantCulture)} bytes; " +
                $"the safe limit is {maximumBytes.ToString(CultureInfo.InvariantCulture)} bytes.")
        {
            ActualBytes = actualBytes;
            MaximumBytes = maximumBytes;
        }

        public int ActualBytes { get; }
        public int MaximumBytes { get; }
    }
}
