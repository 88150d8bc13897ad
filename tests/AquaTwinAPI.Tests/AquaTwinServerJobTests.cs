using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using CyveVel.Agent.Contracts;
using Xunit;

namespace AquaTwinAPI.Tests;

/// <summary>
/// The MCP server's jobs answered by AquaTwinAPI's own ports.
/// </summary>
public class AquaTwinServerJobTests
{
    private static readonly HostProjectContextSnapshot SmallProject =
        HostProjectContextSnapshot.ProjectReady("Small network", "Base", "water");

    [Fact]
    public async Task ProjectStatusReportsOpenProjectAndPermission()
    {
        await using var host = await AquaTwinTestHost.StartAsync(AiAutomationMode.ReadOnly, SmallProject);

        var status = await host.CallToolAsync("get_current_project_status", new { });

        Assert.True(status.GetProperty("ready").GetBoolean());
        Assert.Equal("Small network", status.GetProperty("projectName").GetString());
        Assert.Equal("Base", status.GetProperty("activeScenario").GetString());
        Assert.Equal("arcgis", status.GetProperty("hostKind").GetString());
        Assert.Equal("Read only", status.GetProperty("permission").GetString());
    }

    [Fact]
    public async Task CapabilitiesFollowTheAutomationMode()
    {
        await using var readOnly = await AquaTwinTestHost.StartAsync(AiAutomationMode.ReadOnly, SmallProject);
        await using var fullAccess = await AquaTwinTestHost.StartAsync(AiAutomationMode.FullAccess, SmallProject);
        var query = new { includeUnavailable = true, capabilityIds = new[] { "model.twinBuilder.inp.import" } };

        var denied = Single(await readOnly.CallToolAsync("get_capabilities", query));
        var allowed = Single(await fullAccess.CallToolAsync("get_capabilities", query));

        Assert.False(denied.GetProperty("availability").GetProperty("isAvailable").GetBoolean());
        Assert.Contains("ReadOnly", denied.GetProperty("availability").GetProperty("unavailableReason").GetString());
        Assert.True(allowed.GetProperty("availability").GetProperty("isAvailable").GetBoolean());
    }

    [Fact]
    public async Task InteractionWithoutHostAdapterIsNotReady()
    {
        await using var host = await AquaTwinTestHost.StartAsync(AiAutomationMode.Assisted, SmallProject);

        var opened = await host.CallToolAsync("open_interaction", new
        {
            capabilityId = "model.twinBuilder.open",
            hostKind = "arcgis",
            arguments = new { }
        });
        var state = await host.CallToolAsync("get_interaction_state", new { interactionId = "twinBuilder:missing" });

        Assert.Equal("notReady", opened.GetProperty("outcome").GetString());
        Assert.Equal("hostAdapterNotRegistered", opened.GetProperty("payload").GetProperty("reason").GetString());
        Assert.Equal("notSupported", state.GetProperty("outcome").GetString());
    }

    private static JsonElement Single(JsonElement discovery) =>
        Assert.Single(discovery.GetProperty("capabilities").EnumerateArray().ToArray());
}
