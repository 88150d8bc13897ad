using System.Net;
using CyneTra.Mcp.Diagnostics;
using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Server;

/// <summary>
/// The request half: the accept loop admits each connection against the 32 admission leases
/// (answering 503 when none is free), and the workers hand admitted requests to the SDK runtime.
/// </summary>
internal sealed partial class AquaTwinMcpServerGeneration
{
    private async Task AcceptRequestsAsync()
    {
        try
        {
            while (!_stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception exception) when (_stopping.IsCancellationRequested
                    && exception is HttpListenerException or ObjectDisposedException or InvalidOperationException)
                {
                    return;
                }

                if (!_admissionLeases.Wait(0))
                {
                    RejectBusy(context);
                    continue;
                }

                TrackContext(context);
                var lease = new RequestLease(this, context);
                try
                {
                    await _requests.Writer.WriteAsync(lease, _stopping.Token).ConfigureAwait(false);
                }
                catch
                {
                    await lease.CompleteAsync().ConfigureAwait(false);
                    if (_stopping.IsCancellationRequested)
                    {
                        return;
                    }
                    throw;
                }
            }
        }
        finally
        {
            // Completing the channel lets the workers end, which the supervisor reads as the end
            // of this loop.
            _requests.Writer.TryComplete();
        }
    }

    private async Task HandleRequestAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var rejection = _admissionPolicy.Evaluate(request);
        if (rejection != 0)
        {
            WriteEmptyStatus(response, rejection, closeConnection: true);
            return;
        }

        var correlationId = Guid.NewGuid().ToString("N");
        var sessionId = request.Headers["Mcp-Session-Id"] ?? string.Empty;
        var protocolVersion = request.Headers["MCP-Protocol-Version"] ?? string.Empty;
        var sink = new HttpListenerMcpResponseSink(response);
        using var execution = CancellationTokenSource.CreateLinkedTokenSource(_stopping.Token);
        execution.CancelAfter(_requestExecutionTimeout);
        try
        {
            var runtime = _sdkIsland.Runtime;
            switch (request.HttpMethod)
            {
                case "POST":
                    using (var body = await ReadRequestBodyAsync(request, execution.Token).ConfigureAwait(false))
                    {
                        if (body is null)
                        {
                            WriteEmptyStatus(response, 413, closeConnection: true);
                            return;
                        }

                        await runtime.HandlePostAsync(sessionId, protocolVersion, body, sink, correlationId, execution.Token).ConfigureAwait(false);
                    }
                    break;
                case "GET":
                    await runtime.HandleGetAsync(sessionId, protocolVersion, sink, correlationId, execution.Token).ConfigureAwait(false);
                    break;
                default:
                    await runtime.HandleDeleteAsync(sessionId, protocolVersion, sink, correlationId, execution.Token).ConfigureAwait(false);
                    break;
            }
        }
        catch (Exception exception) when (exception is OperationCanceledException or HttpListenerException
            or IOException or ObjectDisposedException or McpSdkRuntimeFailureException)
        {
            // Timed out, stopped, the client went away, or the runtime gave up at its boundary:
            // this request is dropped and the generation serves on.
            AbortContext(context);
            await _diagnostics.WriteAsync(
                new AquaTwinMcpDiagnosticEvent(
                    "warning",
                    "mcp.http.requestAborted",
                    $"MCP request aborted: {exception.GetType().Name}.",
                    AquaTwinMcpDiagnosticIdentity.FingerprintSession(sessionId),
                    correlationId),
                CancellationToken.None).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Null when the body is larger than the admission limit. The read is bounded by the body
    /// timeout as well as the request's own token.
    /// </summary>
    private async Task<MemoryStream?> ReadRequestBodyAsync(HttpListenerRequest request, CancellationToken cancellationToken)
    {
        using var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        readTimeout.CancelAfter(_admissionPolicy.RequestBodyReadTimeout);
        var body = new MemoryStream(InitialRequestBodyCapacity(request.ContentLength64));
        var buffer = new byte[81920];
        int read;
        while ((read = await request.InputStream.ReadAsync(buffer, 0, buffer.Length, readTimeout.Token)
            .WaitAsync(readTimeout.Token).ConfigureAwait(false)) > 0)
        {
            if (body.Length + read > McpHttpAdmissionPolicy.MaximumRequestBodyBytes)
            {
                body.Dispose();
                return null;
            }
            body.Write(buffer, 0, read);
        }

        body.Position = 0;
        return body;
    }
}
