/*
 * Turns an MCP server start result into a status line. A reused server gets the same success text
 * as a newly started one, and any status other than the three handled here gets the generic
 * failure text.
 */
using CyneTra.Mcp.Server;

namespace CyneTra.ArcGISProUI.Mcp;

internal static class ArcGisMcpServerMessageText
{
    public static string ForStartResult(McpServerStartResult result) =>
        result.Status switch
        {
            McpServerStartStatus.Started => $"MCP started successfully {result.Url}",
            McpServerStartStatus.Reused => $"MCP started successfully {result.Url}",
            McpServerStartStatus.PortInUse => "MCP failed to start - port is taken or another MCP server is active.",
            _ => "MCP failed to start - generic other reason.",
        };
}
