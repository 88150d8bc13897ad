/*
 * Contracts for one server generation and its startup lease: a factory takes options and a startup
 * timeout and returns a lease whose Completion yields the generation; both expose stop requests
 * and a cleanup outcome.
 */
using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Server;

internal delegate IAquaTwinMcpServerGenerationStartupLease AquaTwinMcpServerGenerationFactory(
    AquaTwinMcpServerGenerationOptions options,
    TimeSpan startupTimeout);

internal interface IAquaTwinMcpServerGeneration
{
    Task Completion { get; }
    McpSdkCleanupOutcome CleanupOutcome { get; }
    Task RequestStop();
}

internal interface IAquaTwinMcpServerGenerationStartupLease
{
    Task<IAquaTwinMcpServerGeneration> Completion { get; }
    McpSdkCleanupOutcome CleanupOutcome { get; }
    bool StopRequested { get; }
    void Start();
    bool TryPromote(IAquaTwinMcpServerGeneration generation);
    Task RequestStop();
    Task RetryCleanup();
}
