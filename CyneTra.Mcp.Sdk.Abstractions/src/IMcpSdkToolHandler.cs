/*
 * A runtime uses this contract to list tools and to invoke one by name, passing raw JSON argument
 * bytes and a per-call session and correlation context.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.Mcp.Sdk.Abstractions;

public interface IMcpSdkToolHandler
{
    ValueTask<McpSdkToolDescriptor[]> ListToolsAsync(CancellationToken cancellationToken);

    ValueTask<McpSdkToolCallResult> CallToolAsync(
        string toolName,
        byte[] argumentsJson,
        McpSdkToolCallContext context,
        CancellationToken cancellationToken);
}
