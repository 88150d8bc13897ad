/*
 * Drives the action gateway directly, without the HTTP server. The tests check that a preview
 * parses and validates .inp import arguments before the host runner is called, and that a run
 * needs a confirmation token that a preview issued. Each test builds its own gateway through
 * Gateway over a fresh ImportRunner, whose counters and LastRequest show whether the host was
 * reached and with what.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using AquaTwinAPI.Domain.Model;
using Xunit;

namespace AquaTwinAPI.Tests;

/// <summary>
/// preview_action and run_action as the action application port hands them to the gateway: the
/// handler parses and the host runner prepares.
/// </summary>
public class ActionGatewayTests
{
    /// <summary>
    /// Read from the handler itself, so every request below names the capability that handler
    /// serves.
    /// </summary>
    private const string ImportId = TwinBuilderInpImportActionHandler.CapabilityId;

    [Fact]
    public void AllowedPreviewIssuesConfirmationTokenForTheHostPreparedImport()
    {
        var runner = new AquaTwinTestHost.ImportRunner();
        var gateway = Gateway(AiAutomationMode.FullAccess, runner);

        // The path has a space at each end; the LastRequest check below shows the handler trims it
        // to C:/models/net1.inp before the runner sees it.
        var preview = gateway.Preview(new ActionPreviewRequest
        {
            CapabilityId = ImportId,
            Arguments = Json("""{"inpPath":" C:/models/net1.inp ","spatialReferenceMode":"wkid","spatialReferenceWkid":2263}""")
        });

        Assert.Equal("success", preview.Outcome);
        var prepared = Assert.IsType<TwinBuilderInpImportPreview>(preview.Payload);
        Assert.False(string.IsNullOrEmpty(prepared.ConfirmationToken));
        Assert.NotNull(prepared.ExecutionPreview);
        Assert.Equal("C:/models/net1.inp", runner.LastRequest!.InpPath);
        Assert.Equal(2263, runner.LastRequest.SpatialReferenceWkid);
        // No existingTwinPolicy was sent, so the request reaches the host with the Unset policy.
        Assert.Equal(TwinBuilderInpExistingTwinPolicies.Unset, runner.LastRequest.ExistingTwinPolicy);
    }

    /// <summary>
    /// Each row pairs arguments with the JSON path the validation must name: a missing inpPath, a
    /// wkid mode without its wkid, an arcgisJson mode without its JSON, the refused policy value
    /// "replace", and a property the import does not know.
    /// </summary>
    [Theory]
    [InlineData("""{}""", "arguments.inpPath")]
    [InlineData("""{"inpPath":"a.inp","spatialReferenceMode":"wkid"}""", "arguments.spatialReferenceWkid")]
    [InlineData("""{"inpPath":"a.inp","spatialReferenceMode":"arcgisJson"}""", "arguments.spatialReferenceArcGisJson")]
    [InlineData("""{"inpPath":"a.inp","existingTwinPolicy":"replace"}""", "arguments.existingTwinPolicy")]
    [InlineData("""{"inpPath":"a.inp","extra":1}""", "arguments.extra")]
    public void InvalidImportArgumentsNeverReachTheHost(string arguments, string path)
    {
        var runner = new AquaTwinTestHost.ImportRunner();
        var gateway = Gateway(AiAutomationMode.FullAccess, runner);

        var preview = gateway.Preview(new ActionPreviewRequest { CapabilityId = ImportId, Arguments = Json(arguments) });

        Assert.Equal("invalidRequest", preview.Outcome);
        Assert.Equal(path, preview.Validation!.Path);
        // Previews staying at zero shows that validation failed before the runner was asked.
        Assert.Equal(0, runner.Previews);
    }

    [Fact]
    public void RunWithoutPreviewTokenIsRefused()
    {
        var runner = new AquaTwinTestHost.ImportRunner();
        var gateway = Gateway(AiAutomationMode.FullAccess, runner);

        // No preview ever issued this token, so the gateway answers invalidRequest and the
        // runner's Run is never called.
        var run = gateway.Run(new ActionRunRequest { CapabilityId = ImportId, ConfirmationToken = "forged", Arguments = Json("""{"inpPath":"a.inp"}""") });

        Assert.Equal("invalidRequest", run.Outcome);
        Assert.Equal(0, runner.Runs);
    }

    private static ActionGateway Gateway(AiAutomationMode mode, AquaTwinTestHost.ImportRunner runner)
    {
        // One AccessOptions feeds both the catalog and the gateway, so both judge with the same
        // automation mode.
        var access = AquaTwinTestHost.Access(mode);
        var catalog = new CapabilityCatalog(AquaTwinTestHost.Providers(), access);
        return new ActionGateway([new TwinBuilderInpImportActionHandler(runner)], catalog, new ActionJobRegistry(), access);
    }

    /// <summary>
    /// Clone gives an element that no longer depends on the parsed document.
    /// </summary>
    private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement.Clone();
}
