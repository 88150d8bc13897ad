namespace CyneTra.Mcp.Sdk;

/// <summary>
/// A request reached a session that has already begun to stop.
/// </summary>
internal sealed class McpSdkSessionClosedException : InvalidOperationException
{
    internal McpSdkSessionClosedException(string sessionId)
        : base("The MCP session is closed.")
    {
        SessionId = sessionId;
    }

    internal string SessionId { get; }
}
