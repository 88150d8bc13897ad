/*
 * Checks the server's request rules over loopback HTTP. These cover a missing session, a foreign
 * Origin header, session deletion, argument checks that turn into tool errors, and starting,
 * stopping and port clashes between two server instances. Each test starts its own server through
 * McpTestServer and disposes it.
 */
using System.Net;
using System.Net.Http;
using System.Text.Json;
using CyneTra.Mcp.Server;
using CyveVel.Agent.Contracts;
using Xunit;

namespace CyneTra.Mcp.Tests;

public class McpServerRuleTests
{
    [Fact]
    public async Task RequestsOutsideSessionOrLoopbackAreRefused()
    {
        await using var server = await McpTestServer.StartAsync();

        // InitializeAsync has not run, so no Mcp-Session-Id header is sent. The server answers 400
        // with the JSON-RPC invalid request code -32600.
        var (noSession, message) = await server.PostAsync("""{"jsonrpc":"2.0","id":1,"method":"tools/list"}""");
        // A request carrying a non-loopback Origin header is refused with 403.
        var (foreignOrigin, _) = await server.PostAsync("""{"jsonrpc":"2.0","id":1,"method":"tools/list"}""", origin: "http://attacker.example");

        Assert.Equal(HttpStatusCode.BadRequest, noSession.StatusCode);
        Assert.Equal(-32600, message.GetProperty("error").GetProperty("code").GetInt32());
        Assert.Equal(HttpStatusCode.Forbidden, foreignOrigin.StatusCode);
    }

    [Fact]
    public async Task DeletedSessionIsGone()
    {
        await using var server = await McpTestServer.StartAsync();
        await server.InitializeAsync();
        using var client = new HttpClient();
        // A DELETE to the endpoint with the session header ends the session.
        using var delete = new HttpRequestMessage(HttpMethod.Delete, server.Endpoint);
        delete.Headers.Add("Mcp-Session-Id", server.SessionId);

        var deleted = await client.SendAsync(delete);
        var (after, _) = await server.PostAsync("""{"jsonrpc":"2.0","id":2,"method":"tools/list"}""");

        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
        // After the delete the old session ID is unknown, so the same request gets 404.
        Assert.Equal(HttpStatusCode.NotFound, after.StatusCode);
    }

    [Fact]
    public async Task ToolArgumentsBecomePortCommandsOrToolErrors()
    {
        await using var server = await McpTestServer.StartAsync();
        await server.InitializeAsync();

        // The lane is sent upper case and reaches the port as lower case "read", with the limit
        // unchanged.
        var (_, valid) = await server.PostAsync(McpTestServer.CallTool(2, "get_capabilities", """{"lane":"READ","limit":5}"""));
        // A limit of 0 is out of range. It comes back as a tool result with isError, not as a
        // JSON-RPC error.
        var (_, outOfRange) = await server.PostAsync(McpTestServer.CallTool(3, "get_capabilities", """{"limit":0}"""));
        // read_data is not offered by the ports supplied here, so the call yields a tool error
        // saying it is not available.
        var (_, unavailable) = await server.PostAsync(McpTestServer.CallTool(4, "read_data", """{"capabilityId":"asset.read","arguments":{}}"""));

        var command = valid.GetProperty("result").GetProperty("structuredContent");
        Assert.Equal("read", command.GetProperty("Lane").GetString());
        Assert.Equal(5, command.GetProperty("Limit").GetInt32());
        Assert.True(outOfRange.GetProperty("result").GetProperty("isError").GetBoolean());
        Assert.True(unavailable.GetProperty("result").GetProperty("isError").GetBoolean());
        Assert.Contains("not available", unavailable.GetProperty("result").GetProperty("content")[0].GetProperty("text").GetString());
    }

    [Fact]
    public async Task StartReportsRunningAndTakenPortAndStopReleasesIt()
    {
        await using var server = await McpTestServer.StartAsync();
        var port = new Uri(server.Endpoint).Port;
        // A second server on the same port, given only a status port, competes for the listener.
        await using var rival = new AquaTwinMcpHttpServer(new AquaTwinApplicationPorts(new McpTestServer.StatusPort()), port);

        // Calling TryStartAsync on a running server reports AlreadyRunning rather than failing.
        var again = await server.Server.TryStartAsync();
        var taken = await rival.TryStartAsync();
        await server.Server.StopAsync();
        // StopAsync frees the port, so the rival's second attempt can bind it.
        var afterStop = await rival.TryStartAsync();

        Assert.Equal(McpServerStartStatus.AlreadyRunning, again.Status);
        Assert.Equal(McpServerStartStatus.PortInUse, taken.Status);
        Assert.Equal(AquaTwinMcpServerState.Stopped, server.Server.State);
        Assert.Equal(McpServerStartStatus.Started, afterStop.Status);
    }
}
