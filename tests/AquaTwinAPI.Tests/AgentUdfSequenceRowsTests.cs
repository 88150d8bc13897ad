/*
 * Saves a flushing zone with two sequences into a new temporary folder through AssetService. It
 * then reads the zone's sequence table back through the ArcGIS read gateway's
 * asset.secondaryRows.read and checks that each row's flushDuration comes out as the enum name the
 * sequence form takes.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Read;
using Xunit;

namespace AquaTwinAPI.Tests;

/// <summary>
/// The agent reads a zone's flushing sequences and sets a sequence's duration mode back from what it
/// read, which takes only Minutes or Turnovers.
/// </summary>
public class AgentUdfSequenceRowsTests
{
    [Fact]
    public void SequenceRowsGiveTheDurationModeTheSequenceFormTakes()
    {
        // A new folder for every run keeps the saved zone apart from data left by other runs or
        // tests.
        string folder = Path.Combine(Path.GetTempPath(), "udf-rows-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var service = CyneTra.Application.AssetService.GetInstance() ?? new CyneTra.Application.AssetService(new Prism.Events.EventAggregator());
        service.AssetRegInfo = new CyneTra.Core.Info.AssetRegInfo { AssetCategory = CyneTra.Core.Common.AssetCategory.Water, AssetDataPath = folder };
        Assert.True(service.SaveUDFZoneInfoToDB(new CyneTra.Core.UDF.UDFZoneInfo
        {
            Name = "North",
            Sequences = new List<CyneTra.Core.UDF.UDFSequenceInfo>
            {
                new() { Name = "S1", FlushDuration = CyneTra.Core.UDF.FlushDuration.Minutes },
                new() { Name = "S2", FlushDuration = CyneTra.Core.UDF.FlushDuration.Turnovers }
            }
        }));

        var read = ReadGatewayFactory.CreateArcGis([]).Read(new ReadRequest
        {
            CapabilityId = "asset.secondaryRows.read",
            Arguments = JsonDocument.Parse("""{"assetDomain":"water","datasetType":"udf","datasetId":"North","table":"sequence"}""").RootElement.Clone()
        });

        Assert.Equal("success", read.Outcome);
        var rows = ((CyneTra.AssetModule.Service.AssetSecondaryRowsResult)read.Payload!).Rows;
        // The rows must come in saved order, S1 then S2, and carry enum names rather than numbers.
        Assert.Equal(new[] { "Minutes", "Turnovers" }, rows.Select(r => r["flushDuration"]));
    }
}
