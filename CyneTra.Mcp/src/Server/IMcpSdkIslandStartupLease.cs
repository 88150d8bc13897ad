/*
 * Factory delegate that asynchronously starts an SDK island host from options, tool handler,
 * diagnostics and cancellation.
 */
using CyneTra.Mcp.Sdk;
using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Server;

internal delegate ValueTask<McpSdkIslandHost> McpSdkIslandStartupFactory(
    McpSdkRuntimeOptions options,
    IMcpSdkToolHandler toolHandler,
    IMcpSdkDiagnostics diagnostics,
    CancellationToken cancellationToken);
