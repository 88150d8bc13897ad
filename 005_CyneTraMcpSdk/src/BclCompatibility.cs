using System.Diagnostics;

namespace CyneTra.Mcp.Sdk;

/// <summary>
/// .NET Core members this assembly calls that net48 lacks and no served package adds.
/// </summary>
internal static class BclCompatibility
{
    extension(Environment)
    {
        /// <summary>
        /// Milliseconds on the monotonic high-resolution clock.
        /// </summary>
        internal static long TickCount64 => Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
    }

    extension(ValueTask)
    {
        internal static ValueTask<TResult> FromResult<TResult>(TResult result) => new(result);
    }
}
