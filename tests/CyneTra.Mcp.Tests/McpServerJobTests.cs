/*
 * Runs the MCP server over loopback HTTP through McpTestServer and checks session set-up, the tool
 * list, a status tool call, a parse error and the busy answer. Each test starts its own server on
 * a fresh port and disposes it at the end. The busy test swaps in a status port that holds calls
 * open, to fill every admission lease before one more request.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace CyneTra.Mcp.Tests;

public class McpServerJobTests
{
    [Fact]
    public async Task InitializeCreatesSessionOnProtocol20251125()
    {
        await using var server = await McpTestServer.StartAsync();

        var message = await server.InitializeAsync();

        // The session ID is 64 lowercase hex characters, that is 32 bytes in hex.
        Assert.Matches("^[0-9a-f]{64}$", server.SessionId);
        Assert.Equal("2025-11-25", message.GetProperty("result").GetProperty("protocolVersion").GetString());
        Assert.Equal("AquaTwin MCP", message.GetProperty("result").GetProperty("serverInfo").GetProperty("name").GetString());
    }

    [Fact]
    public async Task ListToolsOffersToolsOfSuppliedPorts()
    {
        await using var server = await McpTestServer.StartAsync();
        await server.InitializeAsync();

        var (_, message) = await server.PostAsync("""{"jsonrpc":"2.0","id":2,"method":"tools/list"}""");

        var names = message.GetProperty("result").GetProperty("tools").EnumerateArray()
            .Select(tool => tool.GetProperty("name").GetString());
        // Only the tools of the two ports that McpTestServer supplies are listed, in this order.
        Assert.Equal(new[] { "get_current_project_status", "get_capabilities" }, names);
    }

    [Fact]
    public async Task ProjectStatusToolReturnsPortJson()
    {
        await using var server = await McpTestServer.StartAsync();
        await server.InitializeAsync();

        var (_, message) = await server.PostAsync(McpTestServer.CallTool(3, "get_current_project_status"));

        var result = message.GetProperty("result");
        Assert.False(result.TryGetProperty("isError", out var isError) && isError.GetBoolean());
        Assert.Equal("Small network", result.GetProperty("structuredContent").GetProperty("projectName").GetString());
        // The text content is the port's JSON unchanged, while structuredContent is that JSON
        // parsed.
        Assert.Equal(McpTestServer.StatusJson, result.GetProperty("content")[0].GetProperty("text").GetString());
    }

    [Fact]
    public async Task MalformedRequestGetsParseError()
    {
        await using var server = await McpTestServer.StartAsync();

        var (response, message) = await server.PostAsync("{");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // -32700 is the JSON-RPC parse error code, returned here with HTTP 400.
        Assert.Equal(-32700, message.GetProperty("error").GetProperty("code").GetInt32());
    }

    [Fact]
    public async Task BusyServerAnswers503WithRetryAfter()
    {
        var port = new McpTestServer.BlockingStatusPort();
        await using var server = await McpTestServer.StartAsync(port);
        await server.InitializeAsync();

        // All 32 admission leases are held by calls the port keeps waiting.
        var held = Enumerable.Range(0, 32)
            .Select(index => server.PostAsync(McpTestServer.CallTool(100 + index, "get_current_project_status")))
            .ToArray();
        // Polls until all 32 held calls have reached the port, so the next request finds no lease
        // free.
        while (Volatile.Read(ref port.Calls) < 32)
        {
            await Task.Delay(20);
        }

        var (busy, _) = await server.PostAsync(McpTestServer.CallTool(200, "get_current_project_status"));
        // The release comes only after the busy answer has arrived, so the leases were all held
        // when that request was sent.
        port.Release.SetResult(true);
        await Task.WhenAll(held);

        Assert.Equal((HttpStatusCode)503, busy.StatusCode);
        Assert.Equal("1", busy.Headers.GetValues("Retry-After").Single());
        // Once released, every held call still completes with 200.
        Assert.All(held, call => Assert.Equal(HttpStatusCode.OK, call.Result.Response.StatusCode));
    }
}
