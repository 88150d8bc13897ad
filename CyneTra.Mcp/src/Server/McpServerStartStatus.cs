namespace CyneTra.Mcp.Server;

/// <summary>
/// Outcome of an MCP server StartAsync invocation.
/// </summary>
public enum McpServerStartStatus
{
    /// <summary>
    /// Started is zero and the default. Values are implicit, so reordering renumbers them.
    /// </summary>
    Started,
    AlreadyRunning,
    PortInUse,
    Failed,
    Reused = AlreadyRunning
}
