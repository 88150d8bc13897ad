/*
 * Starts the MCP server on a free loopback port and speaks streamable HTTP to it. StartAsync picks
 * the port, wires the status and capability ports, and starts the server. InitializeAsync must run
 * before session-bound calls, because it stores the session ID that PostAsync then sends on every
 * request. PostAsync unwraps event-stream or plain JSON answers into one JsonElement. The nested
 * ports return fixed status JSON, hold calls open until released, or echo the discovery command
 * they received.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Xunit;
using CyveVel.Agent.Contracts;
using CyneTra.Mcp.Server;

namespace CyneTra.Mcp.Tests;

/// <summary>
/// Starts the server the way the add-in does (new AquaTwinMcpHttpServer(ports), TryStartAsync) on a
/// free loopback port, and speaks plain streamable HTTP to it.
/// </summary>
internal sealed class McpTestServer : IAsyncDisposable
{
    /// <summary>
    /// The exact JSON that StatusPort returns, which tests compare against the tool's text content.
    /// </summary>
    internal const string StatusJson = "{\"schemaVersion\":\"2026-10-29\",\"hostKind\":\"test\",\"ready\":true,\"projectName\":\"Small network\"}";

    private readonly HttpClient _client = new();

    private McpTestServer(AquaTwinMcpHttpServer server, int port)
    {
        Server = server;
        Endpoint = $"http://127.0.0.1:{port}/mcp";
    }

    internal AquaTwinMcpHttpServer Server { get; }

    internal string Endpoint { get; }

    /// <summary>
    /// Null until InitializeAsync reads the response header. PostAsync adds the session and
    /// protocol headers only once it is set.
    /// </summary>
    internal string? SessionId { get; private set; }

    internal static async Task<McpTestServer> StartAsync(IProjectStatusApplicationPort? projectStatus = null)
    {
        // Allows up to 100 connections per host, above the 33 concurrent posts that the busy test
        // makes.
        ServicePointManager.DefaultConnectionLimit = 100;
        // Binding port 0 lets the operating system pick a free loopback port. The probe is stopped
        // so the server can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Without a given status port the plain StatusPort is used. The capability port always
        // echoes its command.
        var ports = new AquaTwinApplicationPorts(projectStatus ?? new StatusPort(), new CapabilityPort());
        var server = new AquaTwinMcpHttpServer(ports, port);
        var result = await server.TryStartAsync();
        if (!result.IsSuccess)
        {
            // A failed start throws with the server's message, so the test stops at once.
            throw new InvalidOperationException(result.ErrorMessage);
        }

        return new McpTestServer(server, port);
    }

    internal async Task<JsonElement> InitializeAsync()
    {
        var (response, message) = await PostAsync(
            """{"jsonrpc":"2.0","id":1,"method":"initialize","params":{"protocolVersion":"2025-11-25","capabilities":{},"clientInfo":{"name":"test","version":"1"}}}""");
        // Single throws if the initialize answer lacks the session header or repeats it.
        SessionId = response.Headers.GetValues("Mcp-Session-Id").Single();
        var (initialized, _) = await PostAsync("""{"jsonrpc":"2.0","method":"notifications/initialized"}""");
        // The initialized notification has no id, so the server answers 202 Accepted.
        Assert.Equal(HttpStatusCode.Accepted, initialized.StatusCode);
        return message;
    }

    internal async Task<(HttpResponseMessage Response, JsonElement Message)> PostAsync(string json, string? origin = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint)
        {
            Content = new StringContent(json, Encoding.UTF8, "application/json"),
        };
        // Both media types are accepted, so the server may answer with plain JSON or an event
        // stream.
        request.Headers.Accept.ParseAdd("application/json");
        request.Headers.Accept.ParseAdd("text/event-stream");
        if (SessionId is not null)
        {
            request.Headers.Add("Mcp-Session-Id", SessionId);
            request.Headers.Add("MCP-Protocol-Version", "2025-11-25");
        }
        if (origin is not null)
        {
            request.Headers.Add("Origin", origin);
        }

        var response = await _client.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        // An event stream carries the JSON-RPC message on its data line; a rejection is plain JSON.
        var payload = response.Content.Headers.ContentType?.MediaType == "text/event-stream"
            ? body.Split('\n').Where(line => line.StartsWith("data:", StringComparison.Ordinal)).Select(line => line.Substring(5).Trim()).LastOrDefault()
            : body;
        // An empty body gives a default JsonElement. Clone lets the element outlive its parsed
        // document.
        var message = string.IsNullOrEmpty(payload) ? default : JsonDocument.Parse(payload).RootElement.Clone();
        return (response, message);
    }

    /// <summary>
    /// Builds the request by concatenation, so name and arguments go in unescaped. Arguments must
    /// already be a JSON object text.
    /// </summary>
    internal static string CallTool(int id, string name, string arguments = "{}") =>
        "{\"jsonrpc\":\"2.0\",\"id\":" + id + ",\"method\":\"tools/call\",\"params\":{\"name\":\"" + name + "\",\"arguments\":" + arguments + "}}";

    public async ValueTask DisposeAsync()
    {
        _client.Dispose();
        await Server.DisposeAsync();
    }

    internal sealed class StatusPort : IProjectStatusApplicationPort
    {
        public ValueTask<ApplicationJsonResult> GetCurrentProjectStatusAsync(ApplicationCallContext context, CancellationToken cancellationToken) =>
            new(new ApplicationJsonResult(Encoding.UTF8.GetBytes(StatusJson)));
    }

    /// <summary>
    /// Holds every status call until released, so requests stay in flight.
    /// </summary>
    internal sealed class BlockingStatusPort : IProjectStatusApplicationPort
    {
        /// <summary>
        /// RunContinuationsAsynchronously keeps SetResult from running the 32 waiting calls inline
        /// on the test's thread.
        /// </summary>
        internal TaskCompletionSource<bool> Release { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// A field, not a property, so Interlocked and Volatile can take it by ref.
        /// </summary>
        internal int Calls;

        public async ValueTask<ApplicationJsonResult> GetCurrentProjectStatusAsync(ApplicationCallContext context, CancellationToken cancellationToken)
        {
            // The count rises before the wait, so the test knows the call has arrived and holds
            // its lease.
            Interlocked.Increment(ref Calls);
            await Release.Task;
            return new ApplicationJsonResult(Encoding.UTF8.GetBytes(StatusJson));
        }
    }

    /// <summary>
    /// Answers with the discovery command it was handed, so a test sees what reached the port.
    /// </summary>
    internal sealed class CapabilityPort : ICapabilityApplicationPort
    {
        public ValueTask<ApplicationJsonResult> DiscoverCapabilitiesAsync(CapabilityDiscoveryCommand command, ApplicationCallContext context, CancellationToken cancellationToken) =>
            new(new ApplicationJsonResult(JsonSerializer.SerializeToUtf8Bytes(new { command.Lane, command.Limit, command.CapabilityIds })));
    }
}
