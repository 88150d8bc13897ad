/*
 * Runs end-to-end tests through AquaTwinTestHost. Each test starts a real MCP HTTP server on
 * loopback, calls one or two tools over JSON-RPC, and checks the structured content that
 * AquaTwinAPI's application ports send back. The automation mode, and whether the licence gate
 * stands in front, decide the outcomes. An ImportRunner's counters show whether a call ever got
 * through to the host's import. Each host is disposed by await using, so every test has its own
 * server and port.
 */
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
    /// <summary>
    /// Spelled out as the wire name an agent sends, not taken from the handler's constant.
    /// </summary>
    private const string ImportId = "model.twinBuilder.inp.import";

    /// <summary>
    /// One snapshot for every test; its name and scenario are what the status and catalog reads
    /// must echo back.
    /// </summary>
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
        // hostKind comes from AquaTwinTestHost.HostKind, which every port of the test host is
        // given.
        Assert.Equal("arcgis", status.GetProperty("hostKind").GetString());
        // ReadOnly mode is reported as the display text "Read only", not as the enum name.
        Assert.Equal("Read only", status.GetProperty("permission").GetString());
    }

    [Fact]
    public async Task CapabilitiesFollowTheAutomationMode()
    {
        await using var readOnly = await AquaTwinTestHost.StartAsync(AiAutomationMode.ReadOnly, SmallProject);
        await using var fullAccess = await AquaTwinTestHost.StartAsync(AiAutomationMode.FullAccess, SmallProject);
        // includeUnavailable keeps the denied capability in the list, so both hosts return exactly
        // one entry to compare.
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
        // The test host registers only the API-only interaction adapter, so opening the Twin
        // Builder view finds no host adapter for arcgis.
        await using var host = await AquaTwinTestHost.StartAsync(AiAutomationMode.Assisted, SmallProject);

        var opened = await host.CallToolAsync("open_interaction", new
        {
            capabilityId = "model.twinBuilder.open",
            hostKind = "arcgis",
            arguments = new { }
        });
        // An interaction id that was never opened answers notSupported rather than an error.
        var state = await host.CallToolAsync("get_interaction_state", new { interactionId = "twinBuilder:missing" });

        Assert.Equal("notReady", opened.GetProperty("outcome").GetString());
        Assert.Equal("hostAdapterNotRegistered", opened.GetProperty("payload").GetProperty("reason").GetString());
        Assert.Equal("notSupported", state.GetProperty("outcome").GetString());
    }

    [Fact]
    public async Task ReadDataAnswersFromTheOpenProject()
    {
        await using var host = await AquaTwinTestHost.StartAsync(AiAutomationMode.ReadOnly, SmallProject);

        // Answered by TwinSetsCatalog, which copies the snapshot's name and scenario into the
        // payload.
        var read = await host.CallToolAsync("read_data", new { capabilityId = "model.twinSets.catalog.read", arguments = new { view = "types" } });

        Assert.Equal("success", read.GetProperty("outcome").GetString());
        Assert.Equal("Small network", read.GetProperty("payload").GetProperty("projectDisplayName").GetString());
        Assert.Equal("Base", read.GetProperty("payload").GetProperty("activeScenario").GetString());
    }

    [Fact]
    public async Task ReadOnlyModeDeniesPreviewAndRun()
    {
        var runner = new AquaTwinTestHost.ImportRunner();
        await using var host = await AquaTwinTestHost.StartAsync(AiAutomationMode.ReadOnly, SmallProject, runner);
        var arguments = new { inpPath = "net1.inp" };

        var preview = await host.CallToolAsync("preview_action", new { capabilityId = ImportId, arguments });
        // The run comes back notReady, not the invalidRequest a made-up token gets when the mode
        // allows it, so the mode is checked ahead of the token.
        var run = await host.CallToolAsync("run_action", new { capabilityId = ImportId, confirmationToken = "any", arguments });

        Assert.Equal("notReady", preview.GetProperty("outcome").GetString());
        Assert.Contains("automationModeDenied", preview.GetRawText());
        Assert.Equal("notReady", run.GetProperty("outcome").GetString());
        // The sum stays zero only if neither the preview nor the run got to the host.
        Assert.Equal(0, runner.Previews + runner.Runs);
    }

    [Fact]
    public async Task AllowedPreviewThenRunReachesTheHost()
    {
        var runner = new AquaTwinTestHost.ImportRunner();
        await using var host = await AquaTwinTestHost.StartAsync(AiAutomationMode.FullAccess, SmallProject, runner);
        var arguments = new { inpPath = "net1.inp" };

        var preview = await host.CallToolAsync("preview_action", new { capabilityId = ImportId, arguments });
        // The token the preview issued goes back unchanged; ActionGatewayTests shows that a
        // made-up token is refused.
        var token = preview.GetProperty("payload").GetProperty("confirmationToken").GetString();
        var run = await host.CallToolAsync("run_action", new { capabilityId = ImportId, confirmationToken = token, arguments });

        Assert.Equal("success", preview.GetProperty("outcome").GetString());
        Assert.Equal("success", run.GetProperty("outcome").GetString());
        Assert.Equal(1, runner.Runs);
    }

    [Fact]
    public async Task LicenceGateHoldsAssetReadsBehindIt()
    {
        // The gated host is composed as the add-in does it, with
        // AuthoritativeCapabilityRuntimeGate on the access options; the assertions expect the gate
        // to hold the asset read back.
        await using var host = await AquaTwinTestHost.StartGatedAsync(AiAutomationMode.ReadOnly, SmallProject, new AquaTwinTestHost.ImportRunner());

        var read = await host.CallToolAsync("read_data", new { capabilityId = "asset.attributes.read", arguments = new { assetDomain = "water", assetType = "Pipe", limit = 5 } });

        Assert.Equal("notReady", read.GetProperty("outcome").GetString());
        Assert.Contains("requires an eligible AquaTwin license", read.GetRawText());
    }

    [Fact]
    public async Task LicenceGateDeniesPreviewAndRunInFullAccess()
    {
        var runner = new AquaTwinTestHost.ImportRunner();
        // FullAccess alone lets the import through, as AllowedPreviewThenRunReachesTheHost shows,
        // so the refusal here comes from the gate.
        await using var host = await AquaTwinTestHost.StartGatedAsync(AiAutomationMode.FullAccess, SmallProject, runner);
        var arguments = new { inpPath = "net1.inp" };

        var preview = await host.CallToolAsync("preview_action", new { capabilityId = ImportId, arguments });
        var run = await host.CallToolAsync("run_action", new { capabilityId = ImportId, confirmationToken = "any", arguments });

        Assert.Equal("notReady", preview.GetProperty("outcome").GetString());
        Assert.Contains("requires an eligible AquaTwin license", preview.GetRawText());
        Assert.Equal("notReady", run.GetProperty("outcome").GetString());
        Assert.Equal(0, runner.Previews + runner.Runs);
    }

    [Fact]
    public async Task MalformedRequestGetsJsonRpcParseError()
    {
        await using var host = await AquaTwinTestHost.StartAsync(AiAutomationMode.ReadOnly, SmallProject);

        // The body ends right after the method key, so it cannot be parsed; JSON-RPC 2.0 reserves
        // -32700 for a parse error.
        var answer = await host.PostAsync("{\"jsonrpc\":\"2.0\",\"id\":7,\"method\":");

        Assert.Equal(-32700, answer.GetProperty("error").GetProperty("code").GetInt32());
    }

    /// <summary>
    /// Assert.Single fails unless discovery lists exactly one capability, which the capabilityIds
    /// filter narrows it to.
    /// </summary>
    private static JsonElement Single(JsonElement discovery) =>
        Assert.Single(discovery.GetProperty("capabilities").EnumerateArray().ToArray());
}
