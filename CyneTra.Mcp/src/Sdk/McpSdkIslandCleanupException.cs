using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Sdk;

/// <summary>
/// Carries the full cleanup result without flattening it to a reason string.
/// </summary>
internal sealed class McpSdkIslandCleanupException : Exception
{
    /// <summary>
    /// Message uses a null-conditional because the base constructor runs before the null check
    /// below.
    /// </summary>
    internal McpSdkIslandCleanupException(McpSdkCleanupOutcome outcome)
        : base(outcome?.Message)
    {
        Outcome = outcome ?? throw new ArgumentNullException(nameof(outcome));
    }

    internal McpSdkCleanupOutcome Outcome { get; }
}
