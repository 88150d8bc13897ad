/*
 * Copies one SDK response description onto an HttpListener response: the status, the content type
 * with its framing, and four MCP headers. The runtime calls Prepare before writing to Body. The
 * response's Features flags decide which headers appear, and a header whose flag is off is
 * removed, so an earlier Prepare leaves nothing stale behind.
 */
using System.Net;
using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Server;

/// <summary>
/// Writes the SDK runtime's response metadata onto an HttpListener response. Each Prepare replaces
/// what an earlier one set, which holds until the first body byte commits the headers.
/// </summary>
internal sealed class HttpListenerMcpResponseSink : IMcpSdkHttpResponseSink
{
    private readonly HttpListenerResponse _response;

    internal HttpListenerMcpResponseSink(HttpListenerResponse response)
    {
        _response = response ?? throw new ArgumentNullException(nameof(response));
    }

    public Stream Body => _response.OutputStream;

    public void Prepare(McpSdkHttpResponse response)
    {
        ArgumentNullException.ThrowIfNull(response);
        _response.StatusCode = response.StatusCode;
        // An empty content type means a response with no body. Chunking is turned off and the
        // length is zero, so the listener sends Content-Length: 0.
        if (response.ContentType.Length == 0)
        {
            _response.ContentType = null;
            _response.SendChunked = false;
            _response.ContentLength64 = 0;
        }
        else
        {
            _response.ContentType = response.ContentType;
            // Chunked framing lets a streamed body go out before its total length is known.
            _response.SendChunked = true;
        }

        var features = response.Features;
        SetHeader("Mcp-Session-Id", features.HasFlag(McpSdkHttpResponseFeatures.SessionHeader) ? response.SessionId : string.Empty);
        SetHeader("MCP-Protocol-Version", features.HasFlag(McpSdkHttpResponseFeatures.StreamableHttpHeaders) ? response.ProtocolVersion : string.Empty);
        // Retry-After is set to one second only when its flag is set and the status is 429 or 503.
        // Any other status removes the header.
        SetHeader("Retry-After", features.HasFlag(McpSdkHttpResponseFeatures.RetryAfter) && response.StatusCode is 429 or 503 ? "1" : string.Empty);
        SetHeader("Cache-Control", features.HasFlag(McpSdkHttpResponseFeatures.EventStream) ? "no-cache" : string.Empty);
    }

    private void SetHeader(string name, string value)
    {
        // An empty value removes the header, which is how every Prepare clears what a previous
        // call set.
        if (value.Length == 0)
        {
            _response.Headers.Remove(name);
        }
        else
        {
            _response.Headers[name] = value;
        }
    }
}
