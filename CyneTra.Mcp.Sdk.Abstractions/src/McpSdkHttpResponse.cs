/*
 * Holds the HTTP response a runtime has chosen: status, content type, session id, protocol version
 * and a set of feature flags. It also defines the sink that receives this description through
 * Prepare and exposes the body stream.
 */
using System;
using System.IO;

namespace CyneTra.Mcp.Sdk.Abstractions;

/// <summary>
/// Each member is a distinct bit so features combine; for example, Body | EventStream |
/// SessionHeader is 1 + 2 + 256 = 259.
/// </summary>
[Flags]
public enum McpSdkHttpResponseFeatures
{
    None = 0,
    Body = 1 << 0,
    EventStream = 1 << 1,
    SessionCreated = 1 << 2,
    SessionClosed = 1 << 3,
    ProtocolError = 1 << 4,
    UnsolicitedServerEvents = 1 << 5,
    StreamableHttpHeaders = 1 << 6,
    RetryAfter = 1 << 7,
    SessionHeader = 1 << 8,
    StandaloneEventStream = 1 << 9,
    SessionTerminated = 1 << 10
}

public sealed class McpSdkHttpResponse
{
    /// <summary>
    /// The strings must not be null but may be empty, and the status code is stored without a range
    /// check.
    /// </summary>
    public McpSdkHttpResponse(
        int statusCode,
        string contentType,
        string sessionId,
        string protocolVersion,
        McpSdkHttpResponseFeatures features)
    {
        StatusCode = statusCode;
        ContentType = contentType ?? throw new ArgumentNullException(nameof(contentType));
        SessionId = sessionId ?? throw new ArgumentNullException(nameof(sessionId));
        ProtocolVersion = protocolVersion ?? throw new ArgumentNullException(nameof(protocolVersion));
        Features = features;
    }

    public int StatusCode { get; }

    public string ContentType { get; }

    public string SessionId { get; }

    public string ProtocolVersion { get; }

    public McpSdkHttpResponseFeatures Features { get; }
}

public interface IMcpSdkHttpResponseSink
{
    Stream Body { get; }

    void Prepare(McpSdkHttpResponse response);
}
