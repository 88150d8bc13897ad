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
    private const string Endpoint = CyneTra.Mcp.AquaTwinMcpConstants.Url;
    internal const string Initialize = """{"jsonrpc":"2.0","id":1,"method":"initialize","params":{"protocolVersion":"2025-11-25","capabilities":{},"clientInfo":{"name":"test","version":"1"}}}""";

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
        Assert.True(AddInStart.Until(() => talk.IsCompleted));
        var (tools, status) = talk.GetAwaiter().GetResult();
        Assert.Contains("get_current_project_status", tools);
        Assert.Contains("run_action", tools);
        // The status tool answers from the add-in's own ports: the project opened in the host.
        Assert.Contains("Site", status);
    }

    /// <summary>
    /// The settings menu turns the project's auto start on and the server starts with the next map
    /// view. The toggle stops it; clicked again with no licence signed in, it starts none.
    /// </summary>
    [Fact]
    public void TheToggleStopsTheServerAndStartsNoneWithoutALicence()
    {
        AddInStart.OpenProject();
        var settings = AssetService.GetInstance().AssetRegInfo;
        settings.Agent = false;
        MenuCommand("ToggleAutoStartCommand").Execute(null);
        Assert.True(settings.Agent);
        AddInStart.Closing(() => FrameworkApplication.Panes.CreateMapPaneAsync(MapFactory.Instance.CreateMap("Agent")).GetAwaiter().GetResult());
        Assert.True(Answers(50));
        var shown = AddInStart.Listen();

        Assert.Empty(AddInStart.Click("ButtonsMcpServerToggle"));
        Assert.True(AddInStart.Until(() => { lock (shown) return shown.Contains("MCP server stopped."); }));
        Assert.False(Answers(1));

        Assert.Empty(AddInStart.Click("ButtonsMcpServerToggle"));
        lock (shown) Assert.Contains("This function requires an AquaTwin Asset or AquaTwin Water license.", shown);
        Assert.False(Answers(1));
    }

    /// <summary>A mode picked in the settings menu is the one the toggle names; Assisted, the default, is picked back.</summary>
    [Fact]
    public void TheSettingsMenuSetsTheAutomationMode()
    {
        AddInStart.OpenProject();
        IPlugInWrapper toggle = FrameworkApplication.GetPlugInWrapper(AddInStart.Prefix + "ButtonsMcpServerToggle");

        foreach (var (command, mode) in new[] { ("SelectReadOnlyCommand", "Read only"), ("SelectAssistedCommand", "Ask before changes") })
        {
            MenuCommand(command).Execute(null);
            Assert.True(AddInStart.Until(() => toggle.CanExecute(null) && toggle.Tooltip.EndsWith("automation mode: " + mode + ".")));
        }
    }

    /// <summary>A command of the MCP settings menu (its view is WPF, which does not run here).</summary>
    private static System.Windows.Input.ICommand MenuCommand(string name)
    {
        var menu = AddInStart.PlugIn<ArcGIS.Desktop.Framework.Contracts.CustomControl>("McpSettingsMenuViewModel");
        return (System.Windows.Input.ICommand)menu.GetType().GetProperty(name).GetValue(menu);
    }

    /// <summary>Whether the server answers an MCP client within the tries (a tenth of a second apart).</summary>
    private static bool Answers(int tries)
    {
        var ask = Task.Run(async () =>
        {
            using var client = new HttpClient();
            for (int i = 0; i < tries; i++)
            {
                try { return (await Post(client, null, Initialize)).StatusCode == HttpStatusCode.OK; }
                catch (HttpRequestException) { await Task.Delay(100); }
            }
            return false;
        });
        Assert.True(AddInStart.Until(() => ask.IsCompleted));
        return ask.Result;
    }

    private static async Task<(string Tools, string Status)> Talk()
    {
        using var client = new HttpClient();
        HttpResponseMessage response = null;
        for (int i = 0; i < 100 && response == null; i++)
        {
            try { response = await Post(client, null, Initialize); }
            catch (HttpRequestException) { await Task.Delay(100); }
        }
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        string session = response.Headers.GetValues("Mcp-Session-Id").Single();
        await Post(client, session, """{"jsonrpc":"2.0","method":"notifications/initialized"}""");

        string tools = await (await Post(client, session, """{"jsonrpc":"2.0","id":2,"method":"tools/list"}""")).Content.ReadAsStringAsync();
        string status = await (await Post(client, session, """{"jsonrpc":"2.0","id":3,"method":"tools/call","params":{"name":"get_current_project_status","arguments":{}}}""")).Content.ReadAsStringAsync();
        return (tools, status);
    }

    internal static Task<HttpResponseMessage> Post(HttpClient client, string session, string json)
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
