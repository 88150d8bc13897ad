/*
 * Reports a start failure whose rollback also failed, and keeps both exceptions and the generation
 * involved.
 */
namespace CyneTra.Mcp.Server;

internal sealed class AquaTwinMcpServerGenerationStartException : Exception
{
    /// <summary>
    /// Both failures are wrapped in one AggregateException as InnerException, so generic handlers
    /// see them together while the properties expose each one.
    /// </summary>
    internal AquaTwinMcpServerGenerationStartException(
        Exception startFailure,
        Exception cleanupFailure,
        IAquaTwinMcpServerGeneration generation)
        : base("MCP server generation failed to start and its rollback also failed.", new AggregateException(startFailure, cleanupFailure))
    {
        StartFailure = startFailure;
        CleanupFailure = cleanupFailure;
        // Callers can still reach the generation whose rollback failed.
        Generation = generation;
    }

    internal Exception StartFailure { get; }

    internal Exception CleanupFailure { get; }

    internal IAquaTwinMcpServerGeneration Generation { get; }
}
