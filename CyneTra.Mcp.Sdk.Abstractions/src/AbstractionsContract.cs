/*
 * Contracts for an asynchronously created, disposable runtime that serves MCP over HTTP. A factory
 * builds each runtime from options, a tool handler and a diagnostics writer. The runtime then
 * answers POST, GET and DELETE requests, each with an optional session id and protocol version, a
 * correlation id and a response sink, and returns a response description. Health can be queried,
 * and stopping yields a cleanup outcome that is also exposed as a property.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.Mcp.Sdk.Abstractions;

public interface IMcpSdkRuntimeFactory
{
    ValueTask<IMcpSdkRuntime> CreateAsync(
        McpSdkRuntimeOptions options,
        IMcpSdkToolHandler toolHandler,
        IMcpSdkDiagnostics diagnostics,
        CancellationToken cancellationToken);
}

public interface IMcpSdkRuntime : IAsyncDisposable
{
    Task Completion { get; }

    McpSdkCleanupOutcome CleanupOutcome { get; }

    ValueTask<McpSdkHttpResponse> HandlePostAsync(
        string? sessionId,
        string? protocolVersion,
        Stream requestBody,
        IMcpSdkHttpResponseSink responseSink,
        string correlationId,
        CancellationToken cancellationToken);

    ValueTask<McpSdkHttpResponse> HandleGetAsync(
        string? sessionId,
        string? protocolVersion,
        IMcpSdkHttpResponseSink responseSink,
        string correlationId,
        CancellationToken cancellationToken);

    ValueTask<McpSdkHttpResponse> HandleDeleteAsync(
        string? sessionId,
        string? protocolVersion,
        IMcpSdkHttpResponseSink responseSink,
        string correlationId,
        CancellationToken cancellationToken);

    ValueTask<McpSdkRuntimeHealth> GetHealthAsync(CancellationToken cancellationToken);

    ValueTask<McpSdkCleanupOutcome> StopAsync(CancellationToken cancellationToken);
}
