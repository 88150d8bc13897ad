/*
 * Checks that a licence gate stops an agent from opening a flood viewer. The project is marked
 * agent-enabled and a map pane is opened. From a background task the test then acts as an MCP
 * client over HTTP: it sends initialize, the initialized notification, and a tools/call for
 * open_interaction with the flood viewer capability. The answer must be notReady with a licence
 * message, and no flood viewer window may open.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

[Collection("AddIn")]
public class FloodViewerTests
{
    /// <summary>
    /// The agent asks the add-in for the Sewer 2D flood viewer: with no Sewer 2D licence it is
    /// refused and no viewer opens.
    /// </summary>
    [Fact]
    public void TheAgentIsRefusedTheFloodViewerWithoutASewer2DLicence()
    {
        AddInStart.OpenProject();
        // The agent flag is set on the project settings before the server is contacted.
        AssetService.GetInstance().AssetRegInfo.Agent = true;
        AddInStart.Closing(() => FrameworkApplication.Panes.CreateMapPaneAsync(MapFactory.Instance.CreateMap("Flood")).GetAwaiter().GetResult());

        string answer = null;
        // Closing returns the windows opened while the action ran; the test later checks that list
        // for a flood viewer.
        var opened = AddInStart.Closing(() =>
        {
            // The client runs on a thread-pool task while Until polls for its completion.
            var ask = Task.Run(async () =>
            {
                using var client = new HttpClient();
                HttpResponseMessage start = null;
                // Retries up to 100 times at 100 ms intervals, about ten seconds, while the server
                // is not yet accepting connections.
                for (int i = 0; i < 100 && start == null; i++)
                {
                    try { start = await McpAutoStartTests.Post(client, null, McpAutoStartTests.Initialize); }
                    catch (HttpRequestException) { await Task.Delay(100); }
                }
                // The session id from the initialize response must accompany every later request.
                string session = start.Headers.GetValues("Mcp-Session-Id").Single();
                await McpAutoStartTests.Post(client, session, """{"jsonrpc":"2.0","method":"notifications/initialized"}""");
                // The payload nests the capability's own empty arguments inside the tool's
                // arguments.
                var open = await McpAutoStartTests.Post(client, session, """{"jsonrpc":"2.0","id":2,"method":"tools/call","params":{"name":"open_interaction","arguments":{"capabilityId":"sewer.2d.floodViewer.open","hostKind":"arcgis","arguments":{}}}}""");
                return await open.Content.ReadAsStringAsync();
            });
            Assert.True(AddInStart.Until(() => ask.IsCompleted));
            answer = ask.GetAwaiter().GetResult();
        });

        // The capability names the Sewer2D licence; the server's licence gate refuses it first.
        Assert.Contains("\"outcome\":\"notReady\"", answer);
        Assert.Contains("sewer.2d.floodViewer.open\\u0027 requires an eligible AquaTwin license.", answer);
        Assert.DoesNotContain(opened, window => window.StartsWith("frmFloodViewer"));
    }
}
