/*
 * Startup timeout that puts the exceeded limit in its message and keeps it in Timeout, catchable
 * as TimeoutException.
 */
namespace CyneTra.Mcp.Server;

internal sealed class AquaTwinMcpServerStartupTimeoutException : TimeoutException
{
    internal AquaTwinMcpServerStartupTimeoutException(TimeSpan timeout)
        : base($"AquaTwin MCP generation startup did not complete within {timeout}.")
    {
        Timeout = timeout;
    }

    internal TimeSpan Timeout { get; }
}
