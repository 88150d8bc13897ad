/*
 * Runs geoprocessing commands through the bridge test host and checks how results are reported
 * when no tool actually executes. A run ends as failed, with native messages naming the tool, and
 * each message is also pushed once through the update callback. Named parameters fail in the
 * conversion phase with metadataUnavailable, while positional args go through. A Python toolbox
 * tool is addressed as toolbox path, backslash, tool name. A command name the bridge does not
 * recognise is treated as a tool name.
 */
using System.Text.Json;
using Xunit;

namespace CyneTra.ArcGISNative.Tests;

/// <summary>Geoprocessing through the bridge: the stand-in host runs no tools and says so.</summary>
public sealed class BridgeGeoprocessingTests : IDisposable
{
    private readonly BridgeTestHost _host = new();
    public void Dispose() => _host.Dispose();

    [Fact]
    public void RunGeoprocessingToolRelaysTheNativeFailureAndItsMessages()
    {
        var updates = new List<ArcGisNativeUpdate>();
        var result = _host.Invoke("run_geoprocessing_tool", new { tool = "analysis.Buffer", args = new object[] { new { @ref = _host.LayerRef("Pipes") }, "memory/out", new { value = 5, units = "Meters" } } }, updates.Add);
        Assert.Equal("failed", result.Outcome);
        Assert.True(result.Native!.IsFailed);
        Assert.Contains("analysis.Buffer did not run", result.Native.Messages!.Single().Text);
        // The streamed update carries the same message as the final result, so progress and
        // outcome agree.
        Assert.Equal(result.Native.Messages![0], updates.Single().Message);
    }

    [Fact]
    public void RunGeoprocessingToolNeedsTheCatalogForNamedParameters()
    {
        var result = _host.Invoke("run_geoprocessing_tool", new { tool = "analysis.Buffer", parameters = new { in_features = "x" } });
        Assert.Equal(("conversion", "metadataUnavailable"), (result.BridgeError!.Phase, result.BridgeError.Code));
    }

    [Fact]
    public void RunPythonToolboxToolAddressesTheToolInsideTheToolbox()
    {
        var result = _host.Invoke("run_python_toolbox_tool", new { toolboxPath = "/tools/Water.pyt", tool = "Flush", args = new object[] { 1 } });
        Assert.Contains("/tools/Water.pyt\\Flush", result.Native!.Messages![0].Text);
    }

    [Fact]
    public void AnUnknownCommandNameIsRunAsAGeoprocessingTool()
    {
        var result = _host.Invoke("management.GetCount", new { args = new object[] { "Pipes" }, environments = new { workspace = "/data" } });
        Assert.Equal("failed", result.Outcome);
        // An empty args array plus an unknown key fails argument validation before anything runs.
        Assert.Equal("invalidArguments", _host.Invoke("management.GetCount", new { args = new object[0], bogus = 1 }).BridgeError!.Code);
    }

    [Fact]
    public void CommandsExceptCheckExtensionNeedAnOpenProjectReference()
    {
        // The ref gis_0 was never issued by this host, so resolution fails before the command
        // runs.
        var result = _host.Invoke("get_layer_info", new { layerRef = "gis_0" });
        Assert.Equal(("resolution", "unknownReference"), (result.BridgeError!.Phase, result.BridgeError.Code));
        // A page limit of zero is refused as invalidArguments.
        Assert.Equal("invalidArguments", _host.Invoke("list_maps", new { limit = 0 }).BridgeError!.Code);
    }
}
