using System.Text.Json;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Domain.Model;
using CyveVel.Agent.Contracts;
using Xunit;

namespace AquaTwinAPI.Tests;

/// <summary>
/// read_data as the read application port hands it to the gateway: the handler that owns the
/// capability parses the arguments and asks the host for the open project's data.
/// </summary>
public class ReadGatewayTests
{
    private static readonly HostProjectContextSnapshot SmallProject =
        HostProjectContextSnapshot.ProjectReady("Small network", "Base", "water");

    [Fact]
    public void CatalogReadReturnsTheOpenProjectsTwinSets()
    {
        var gateway = new ReadGateway([new TwinSetsCatalogReadHandler(new AquaTwinTestHost.TwinSetsCatalog(SmallProject))], AquaTwinTestHost.HostKind);

        var read = gateway.Read(new ReadRequest { CapabilityId = TwinSetsCatalogReadCapabilityProvider.CapabilityId, Arguments = Json("""{"view":"types","limit":600}""") });
        var unknown = gateway.Read(new ReadRequest { CapabilityId = "model.twinBuilder.inp.import", Arguments = Json("{}") });

        Assert.Equal("success", read.Outcome);
        var catalog = Assert.IsType<TwinSetsCatalogReadResult>(read.Payload);
        Assert.Equal("Small network", catalog.ProjectDisplayName);
        Assert.Equal("types", catalog.View);
        Assert.Equal(TwinSetsCatalogReadOptions.MaximumLimit, catalog.Limit);
        Assert.Equal("notSupported", unknown.Outcome);
    }

    private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement.Clone();
}
