using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Sdk;

/// <summary>
/// Entry point that the host's island loader finds by name and creates through its parameterless
/// constructor. Each call builds and starts one runtime.
/// </summary>
public sealed class McpSdkRuntimeFactory : IMcpSdkRuntimeFactory
{
    public async ValueTask<IMcpSdkRuntime> CreateAsync(
        McpSdkRuntimeOptions options,
        IMcpSdkToolHandler toolHandler,
        IMcpSdkDiagnostics diagnostics,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(toolHandler);
        ArgumentNullException.ThrowIfNull(diagnostics);
        var runtime = new McpSdkRuntime(options, toolHandler, diagnostics);
        await runtime.StartAsync(cancellationToken).ConfigureAwait(false);
        return runtime;
    }
}
