/*
 * Carries a cleanup outcome as an exception whose message comes from that outcome.
 */
using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Server;

internal sealed class AquaTwinMcpGenerationCleanupException : Exception
{
    internal AquaTwinMcpGenerationCleanupException(McpSdkCleanupOutcome outcome)
        : base(outcome?.Message)
    {
        // The base call tolerates a null outcome through ?., so null is rejected here instead.
        Outcome = outcome ?? throw new ArgumentNullException(nameof(outcome));
    }

    internal McpSdkCleanupOutcome Outcome { get; }
}
