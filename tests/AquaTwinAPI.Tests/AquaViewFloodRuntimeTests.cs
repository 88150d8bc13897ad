using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Newtonsoft.Json;
using Xunit;

namespace AquaTwinAPI.Tests;

/// <summary>
/// The Sewer 2D flood viewer's reads, through the AquaView gateway and data source as the host
/// joins them: a 2D model (Model.json) with two mesh cells and the 2D output binary the run writes
/// beside it are loaded as a scenario run, then a flood frame is read back.
/// </summary>
public sealed class AquaViewFloodRuntimeTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "aquaview-flood-" + Guid.NewGuid().ToString("N"));

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void ScenarioRunThenFrameReadsThe2DOutput()
    {
        Directory.CreateDirectory(_folder);
        string modelPath = Path.Combine(_folder, "Model.json");
        var area = new TwoDAreaInfo
        {
            Meshes =
            [
                new MeshRecord { Points = [new Vertix(-100.0, 40.0), new Vertix(-99.99, 40.0), new Vertix(-100.0, 40.01)], Z = 5 },
                new MeshRecord { Points = [new Vertix(-99.99, 40.0), new Vertix(-99.99, 40.01), new Vertix(-100.0, 40.01)], Z = 6 }
            ]
        };
        File.WriteAllText(modelPath, JsonConvert.SerializeObject(new TwoDModelInfo { Name = "Flood", TwoDAreas = [area] }));
        // Two periods of two cells (depth, -, -, velocity, angle, outflow, infiltration, rainfall,
        // evaporation), then the maxima (the second of four is the max depth).
        string outputPath = Path.Combine(_folder, "Base.out2D");
        using (var writer = new BinaryWriter(File.Create(outputPath)))
        {
            writer.Write(2); writer.Write(2);
            float[][] depths = [[0f, 0.2f], [0.4f, 0.9f]];
            for (int step = 0; step < 2; step++)
            {
                writer.Write(new DateTime(2024, 5, 1, step, 0, 0).ToOADate());
                foreach (float depth in depths[step])
                    foreach (float value in new[] { depth, 0f, 0f, 1.5f, 90f, 0f, 0f, 0f, 0f }) writer.Write(value);
            }
            foreach (float max in new[] { 0.4f, 0.9f })
                foreach (float value in new[] { 0f, max, 0f, 0f }) writer.Write(value);
        }

        var gateway = new AquaViewGateway(new AquaViewDataSource());
        var run = gateway.Read(new AquaViewReadRequest
        {
            CapabilityId = AquaViewCapabilityIds.ScenarioRunRead,
            HostKind = AquaViewHostKind.Standalone,
            Arguments = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
            {
                ["modelPath"] = modelPath,
                ["scenarioName"] = "Base",
                ["sourceOutputFilePath"] = outputPath,
                ["totalTimesteps"] = 2,
                ["timelineLabels"] = new[] { "05/01 00:00", "05/01 01:00" },
                ["sourceSpatialReferenceWkid"] = 4326
            }
        });
        Assert.True(run.Outcome == "success", run.Message);
        var scenario = Assert.IsType<AquaViewScenarioRunPayload>(run.Payload);
        Assert.Equal(2, scenario.TotalFrames);
        Assert.Equal(0.9, scenario.GlobalMaxDepth, 5);
        Assert.Contains("\"minLon\":-100", scenario.BoundsJson);

        var frame = gateway.Read(new AquaViewReadRequest
        {
            CapabilityId = AquaViewCapabilityIds.FrameTimestepRead,
            HostKind = AquaViewHostKind.Standalone,
            Arguments = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase) { ["frameIndex"] = 1 }
        });
        Assert.True(frame.Outcome == "success", frame.Message);
        var payload = Assert.IsType<AquaViewFloodFramePayload>(frame.Payload);
        Assert.Equal(2, payload.MeshCount);
        byte[] bytes = Convert.FromBase64String(payload.Depths);
        Assert.Equal(new[] { 0.4f, 0.9f }, Enumerable.Range(0, 2).Select(index => BitConverter.ToSingle(bytes, index * 4)));
    }

    [Fact]
    public void AProjectFolderGivenWithATrailingSeparatorKeepsItsWaterCategory()
    {
        // The viewer's project session takes its category from the registration beside the folder.
        Directory.CreateDirectory(Path.Combine(_folder, "Net"));
        new AssetRegInfo { AssetCategory = AssetCategory.Water }.SaveData(Path.Combine(_folder, "Net.ATD"));

        Assert.Equal("water", AquaTwinProjectCategoryResolver.ResolveAssetCategory(Path.Combine(_folder, "Net") + Path.DirectorySeparatorChar));
    }
}
