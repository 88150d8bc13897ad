using System.Net;

namespace CyneTra.Mcp.Server;

/// <summary>
/// Decides, before any body is read, whether a request may reach the MCP runtime: only the /mcp
/// route, only POST, GET and DELETE, only a loopback Host of this port and a loopback Origin (the
/// DNS-rebinding guard a local MCP server needs), and bodies of at most 1 MiB, read within the body
/// timeout.
/// </summary>
internal sealed class McpHttpAdmissionPolicy
{
    internal const long MaximumRequestBodyBytes = 1048576L;

    private static readonly string[] LoopbackHosts = ["localhost", "127.0.0.1", "[::1]"];
    private readonly int _port;

    internal McpHttpAdmissionPolicy(int port, TimeSpan requestBodyReadTimeout)
    {
        _port = port;
        RequestBodyReadTimeout = requestBodyReadTimeout;
    }

    internal TimeSpan RequestBodyReadTimeout { get; }

    /// <summary>
    /// Zero admits the request; any other value is the status to answer it with.
    /// </summary>
    internal int Evaluate(HttpListenerRequest request)
    {
        if (!string.Equals(request.Url?.AbsolutePath.TrimEnd('/'), AquaTwinMcpConstants.Route, StringComparison.OrdinalIgnoreCase))
        {
            return 404;
        }

        if (!IsLoopbackAuthority(request.Headers["Host"]))
        {
            return 403;
        }

        var origin = request.Headers["Origin"];
        if (!string.IsNullOrEmpty(origin)
            && (!Uri.TryCreate(origin, UriKind.Absolute, out var originUri) || !originUri.IsLoopback))
        {
            return 403;
        }

        if (request.HttpMethod is not ("POST" or "GET" or "DELETE"))
        {
            return 405;
        }

        return request.HttpMethod == "POST" && request.ContentLength64 > MaximumRequestBodyBytes ? 413 : 0;
    }

    private bool IsLoopbackAuthority(string? host) =>
        host is not null
        && LoopbackHosts.Any(name => string.Equals(host, $"{name}:{_port}", StringComparison.OrdinalIgnoreCase));
}
