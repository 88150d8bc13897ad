namespace CyneTra.Mcp.Server;

/// <summary>
/// Lifecycle state for the AquaTwin MCP server runtime.
/// </summary>
public enum AquaTwinMcpServerState
{
    /// <summary>
    /// Stopped is the default value, since the first member equals zero.
    /// </summary>
    Stopped,
    Starting,
    Running,
    Stopping,
    Faulted,
    Disposed,
    Disposing
}
