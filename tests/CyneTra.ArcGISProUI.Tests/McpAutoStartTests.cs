using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

[Collection("AddIn")]
public class McpAutoStartTests
{
    private const string Endpoint = "http://127.0.0.1:48217/mcp";

    /// <summary>
    /// A project whose settings ask for the agent starts the MCP server when its map view opens,
    /// and the server answers an MCP client over streamable HTTP.
    /// </summary>
    [Fact]
    public void TheAgentSettingStartsTheServerWhenTheMapOpens()
    {
        AddInStart.OpenProject();
        AssetService.GetInstance().AssetRegInfo.Agent = true;

        AddInStart.Closing(() => FrameworkApplication.Panes.CreateMapPaneAsync(MapFactory.Instance.CreateMap("Network")).GetAwaiter().GetResult());

        // The client talks from the pool while this (the UI) thread keeps its messages flowing.
        var talk = Task.Run(Talk);
        while (!talk.IsCompleted) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(20); }
        var (tools, status) = talk.GetAwaiter().GetResult();
        Assert.Contains("get_current_project_status", tools);
        Assert.Contains("run_action", tools);
        // The status tool answers from the add-in's own ports: the project opened in the host.
        Assert.Contains("Site", status);
    }

    private static async Task<(string Tools, string Status)> Talk()
    {
        using var client = new HttpClient();
        HttpResponseMessage response = null;
        for (int i = 0; i < 100 && response == null; i++)
        {
            try { response = await Post(client, null, """{"jsonrpc":"2.0","id":1,"method":"initialize","params":{"protocolVersion":"2025-11-25","capabilities":{},"clientInfo":{"name":"test","version":"1"}}}"""); }
            catch (HttpRequestException) { await Task.Delay(100); }
        }
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        string session = response.Headers.GetValues("Mcp-Session-Id").Single();
        await Post(client, session, """{"jsonrpc":"2.0","method":"notifications/initialized"}""");

        string tools = await (await Post(client, session, """{"jsonrpc":"2.0","id":2,"method":"tools/list"}""")).Content.ReadAsStringAsync();
        string status = await (await Post(client, session, """{"jsonrpc":"2.0","id":3,"method":"tools/call","params":{"name":"get_current_project_status","arguments":{}}}""")).Content.ReadAsStringAsync();
        return (tools, status);
    }

    private static Task<HttpResponseMessage> Post(HttpClient client, string session, string json)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, Endpoint) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        request.Headers.Accept.ParseAdd("application/json");
        request.Headers.Accept.ParseAdd("text/event-stream");
        if (session != null)
        {
            request.Headers.Add("Mcp-Session-Id", session);
            request.Headers.Add("MCP-Protocol-Version", "2025-11-25");
        }
        return client.SendAsync(request);
    }
}
