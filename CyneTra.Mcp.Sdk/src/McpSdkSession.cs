/*
 * Hosts one MCP session: an SDK server runs in the background over its own streamable HTTP
 * transport, and HTTP POST and GET bodies are fed into that transport. Before a POSTed request
 * reaches the transport, its raw tool arguments and correlation id are stored in _calls under the
 * request id, where the tools/call handler picks them up for the host's tool handler. The entry is
 * removed when the POST ends. Each POST and GET is counted in _activeRequests and stamps
 * _lastActivity, which IsIdle reads. StopAsync closes the session once and tears down the server,
 * transport and run loop.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using CyneTra.Mcp.Sdk.Abstractions;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace CyneTra.Mcp.Sdk;

/// <summary>
/// One MCP session: an official SDK server over its own streamable HTTP transport. Tools are listed
/// and called through the host's tool handler; the raw arguments of each tools/call travel beside
/// the message, keyed by its request id.
/// </summary>
internal sealed class McpSdkSession
{
    /// <summary>
    /// UTF-8 bytes of an empty JSON object, used when a request carries no arguments or has no
    /// entry in _calls.
    /// </summary>
    private static readonly byte[] EmptyArguments = "{}"u8.ToArray();

    private readonly IMcpSdkToolHandler _toolHandler;
    private readonly JsonSerializerOptions _jsonOptions;
    private readonly Action<Exception> _reportFault;
    private readonly StreamableHttpServerTransport _transport;
    private readonly McpServer _server;
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Written by HandlePostAsync and read by CallToolAsync, which the server runs while the POST
    /// is being handled.
    /// </summary>
    private readonly ConcurrentDictionary<RequestId, (byte[] Arguments, string CorrelationId)> _calls = new();
    private readonly object _stopSync = new();
    private readonly Task _run;
    /// <summary>
    /// Created once, under _stopSync, by the first StopAsync call.
    /// </summary>
    private Task<McpSdkSessionCleanupOutcome> _stopTask;
    /// <summary>
    /// Environment.TickCount64 milliseconds, read and written only through Interlocked.
    /// </summary>
    private long _lastActivity = Environment.TickCount64;
    private int _activeRequests;
    /// <summary>
    /// Volatile because BeginRequest and RunAsync's exception filter read it without the lock.
    /// </summary>
    private volatile bool _closed;

    internal McpSdkSession(
        string sessionId,
        McpSdkRuntimeOptions options,
        IMcpSdkToolHandler toolHandler,
        JsonSerializerOptions jsonOptions,
        Action<Exception> reportFault)
    {
        SessionId = sessionId;
        _toolHandler = toolHandler;
        _jsonOptions = jsonOptions;
        _reportFault = reportFault;
        _transport = new StreamableHttpServerTransport { SessionId = sessionId };
        _server = McpServer.Create(_transport, new McpServerOptions
        {
            ServerInfo = new Implementation { Name = options.ServerName, Version = options.ServerVersion },
            Capabilities = new ServerCapabilities { Tools = new ToolsCapability() },
            Handlers = new McpServerHandlers
            {
                ListToolsHandler = ListToolsAsync,
                CallToolHandler = CallToolAsync,
            },
        });
        // The server loop starts here; StopCoreAsync awaits this task after cancelling _stop.
        _run = RunAsync();
    }

    internal string SessionId { get; }

    /// <summary>
    /// Empty until initialize has negotiated a version.
    /// </summary>
    internal string NegotiatedProtocolVersion => _server.NegotiatedProtocolVersion ?? string.Empty;

    /// <summary>
    /// Example: timeout 30000, last activity 100000, now 130000 gives 30000 &gt;= 30000, so the
    /// session is idle if no request is in flight. Any active request keeps it busy.
    /// </summary>
    internal bool IsIdle(long now, long idleTimeoutMilliseconds) =>
        Volatile.Read(ref _activeRequests) == 0
        && now - Interlocked.Read(ref _lastActivity) >= idleTimeoutMilliseconds;

    /// <summary>
    /// Returns whether anything was written to the response body.
    /// </summary>
    internal async Task<bool> HandlePostAsync(
        JsonRpcMessage message,
        Stream responseBody,
        string correlationId,
        CancellationToken cancellationToken,
        JsonElement? toolArguments)
    {
        // Runs before the try, so a closed session throws without calling EndRequest and the
        // counter stays balanced.
        BeginRequest();
        RequestId? callId = null;
        try
        {
            if (message is JsonRpcRequest request)
            {
                callId = request.Id;
                // Only requests get an entry; a second request with the same id overwrites it.
                _calls[request.Id] = (
                    toolArguments is { } arguments ? JsonSerializer.SerializeToUtf8Bytes(arguments, _jsonOptions) : EmptyArguments,
                    correlationId);
            }

            return await _transport.HandlePostRequestAsync(message, responseBody, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            if (callId is { } id)
            {
                // Removed in finally, so failed or cancelled POSTs leave no entry behind.
                _calls.TryRemove(id, out _);
            }
            EndRequest();
        }
    }

    internal async Task HandleGetAsync(Stream responseBody, CancellationToken cancellationToken)
    {
        BeginRequest();
        try
        {
            await _transport.HandleGetRequestAsync(responseBody, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            EndRequest();
        }
    }

    internal ValueTask<McpSdkSessionCleanupOutcome> StopAsync(CancellationToken cancellationToken)
    {
        lock (_stopSync)
        {
            _closed = true;
            // Setting _closed first makes new requests throw. ??= gives repeated or concurrent
            // callers the same cleanup task.
            _stopTask ??= StopCoreAsync();
            // WaitAsync lets the caller's token end only its own wait, not the cleanup.
            return new ValueTask<McpSdkSessionCleanupOutcome>(_stopTask.WaitAsync(cancellationToken));
        }
    }

    private async Task<McpSdkSessionCleanupOutcome> StopCoreAsync()
    {
        var failures = new List<Exception>();
        try
        {
            _stop.Cancel();
        }
        catch (Exception exception)
        {
            failures.Add(exception);
        }

        // Each step's exception is collected and cancellations are ignored, so one failure does
        // not skip the later steps; the run loop is awaited last.
        await Capture(async () => await _server.DisposeAsync().ConfigureAwait(false)).ConfigureAwait(false);
        await Capture(async () => await _transport.DisposeAsync().ConfigureAwait(false)).ConfigureAwait(false);
        await Capture(() => _run).ConfigureAwait(false);
        // Disposed only after the run loop has finished with its token.
        _stop.Dispose();
        return McpSdkSessionCleanupOutcome.Released(failures);

        async Task Capture(Func<Task> step)
        {
            try
            {
                await step().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                failures.Add(exception);
            }
        }
    }

    private async Task RunAsync()
    {
        try
        {
            await _server.RunAsync(_stop.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (_stop.IsCancellationRequested)
        {
        }
        catch (Exception exception) when (!_closed)
        {
            // Faults are reported only while the session is open; errors raised during shutdown
            // are dropped here.
            _reportFault(exception);
        }
    }

    private void BeginRequest()
    {
        if (_closed)
        {
            throw new McpSdkSessionClosedException(SessionId);
        }

        Interlocked.Increment(ref _activeRequests);
        Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
    }

    private void EndRequest()
    {
        // The time is stamped before the count falls, so IsIdle never sees zero active requests
        // alongside the stale start time.
        Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
        Interlocked.Decrement(ref _activeRequests);
    }

    private async ValueTask<ListToolsResult> ListToolsAsync(
        RequestContext<ListToolsRequestParams> request,
        CancellationToken cancellationToken)
    {
        var descriptors = await _toolHandler.ListToolsAsync(cancellationToken).ConfigureAwait(false);
        return new ListToolsResult
        {
            Tools = descriptors.Select(descriptor => new Tool
            {
                Name = descriptor.Name,
                Description = descriptor.Description,
                InputSchema = ParseElement(descriptor.InputSchemaJson),
                OutputSchema = descriptor.OutputSchemaJson is { } output ? ParseElement(output) : null,
            }).ToList(),
        };
    }

    private async ValueTask<CallToolResult> CallToolAsync(
        RequestContext<CallToolRequestParams> request,
        CancellationToken cancellationToken)
    {
        // A call with no stored entry gets empty arguments and a new 32-digit hex correlation id.
        var call = _calls.TryGetValue(request.JsonRpcRequest.Id, out var entry)
            ? entry
            : (EmptyArguments, Guid.NewGuid().ToString("N"));
        var result = await _toolHandler.CallToolAsync(
            request.Params?.Name ?? string.Empty,
            call.Item1,
            new McpSdkToolCallContext(SessionId, call.Item2),
            cancellationToken).ConfigureAwait(false);
        // The text block always comes first; an image is appended after it.
        var content = new List<ContentBlock> { new TextContentBlock { Text = result.Text } };
        if (result.ImageContent is { } image)
        {
            content.Add(ImageContentBlock.FromBytes(image.Bytes, image.MediaType));
        }

        return new CallToolResult
        {
            Content = content,
            StructuredContent = result.StructuredContentJson is { } structured ? ParseElement(structured) : null,
            IsError = result.IsError,
        };
    }

    private static JsonElement ParseElement(byte[] json)
    {
        using var document = JsonDocument.Parse(json);
        // Clone keeps the element valid after the document is disposed when the method returns.
        return document.RootElement.Clone();
    }
}
