/*
 * Checks that a scenario's twin set data is saved and read back, once for a sewer model and once
 * for a water model. Each instance works in its own temporary folder, set as the project key and
 * path. AssignNewSet creates a twin set, assigns it to scenario "Base" and returns that scenario.
 * The test then edits a value, saves the alternative data and reads it into an empty model.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using Xunit;
using WaterJunction = CyneTra.Core.Water.Junction;

namespace CyneTra.AssetModule.Tests;

/// <summary>A scenario's conduit and junction twin sets are saved with the scenario and read back into a fresh model.</summary>
[Collection("AssetModule")]
public sealed class ScenarioAlternativeTests : IDisposable
{
    /// <summary>
    /// Adding a GUID in "N" format (32 hex digits, no hyphens) gives each test instance a folder of
    /// its own.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "cynetra-scenalt-" + Guid.NewGuid().ToString("N"));

    public ScenarioAlternativeTests()
    {
        TestBootstrapper.Start();
        Directory.CreateDirectory(folder);
        ProjectService.GetInstance().SetProjectKey(Path.Combine(folder, "Site.aprx"));
        ProjectService.GetInstance().SetProjectPath(folder + "\\Site");
    }

    public void Dispose()
    {
        // Clearing AssetRegInfo keeps the next test in the collection from inheriting this folder.
        // A failed delete is ignored.
        AssetService.GetInstance().AssetRegInfo = null;
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }

    private static async Task<ScenarioInfo> AssignNewSet(AssetCategory category, object model, string type, Func<TwinSetService, TwinSetModelHandle, Task<bool>> create)
    {
        var service = AssetService.GetInstance();
        // Each call nests the data path one category deeper, for example folder\Sewer. This is why
        // the test resets AssetDataPath to the folder before the water call; otherwise it would
        // become folder\Sewer\Water.
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = Path.Combine(service.AssetRegInfo.AssetDataPath, category.ToString()), AssetCategory = category };
        Assert.True(await create(new TwinSetService(), new TwinSetModelHandle(model)));
        var scenarios = service.GetScenarioInfos();
        // The flag is true only for water networks. The twin set type is assigned to "Base" under
        // the name "Wet" that it was created with.
        var assigned = new ScenarioService().AssignTwinSet(scenarios, category == AssetCategory.Water, "Base", type, "Wet", null);
        Assert.True(assigned.Success, assigned.Message);
        return service.GetScenarioInfo("Base");
    }

    [Fact]
    public async Task AScenariosTwinSetIsSavedAndReadBackIntoAFreshModel()
    {
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = folder };
        var sewer = new SWMMModelInfo { Conduits = new() { new Conduit { AssetId = "C1", Length = 10 } } };
        var scenario = await AssignNewSet(AssetCategory.Sewer, sewer, "Conduit", (t, m) => t.CreateSewerAsync(m, SewerAlternativeType.Conduit, "Wet", false, null, () => { }));
        // The length is changed from 10 to 42 after the set is created, so reading 42 back can
        // only come from the saved alternative data.
        sewer.Conduits.Single().Length = 42;
        Assert.True(service.SaveAlternativeModelData(scenario, sewer));
        var read = new SWMMModelInfo();
        Assert.True(service.ReadAlternativeModelData(read, scenario));
        Assert.Equal(42, read.Conduits.Single().Length);

        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = folder };
        var water = new Core.Water.WaterModelInfo { Junctions = new() { new WaterJunction { AssetId = "J1", Elevation = 3 } } };
        scenario = await AssignNewSet(AssetCategory.Water, water, "Junction", (t, m) => t.CreateWaterAsync(m, WaterAlternativeType.Junction, "Wet", false, null, () => { }));
        water.Junctions.Single().Elevation = 9;
        Assert.True(service.SaveAlternativeModelData(scenario, water));
        var readWater = new Core.Water.WaterModelInfo();
        Assert.True(service.ReadAlternativeModelData(readWater, scenario));
        Assert.Equal(9f, readWater.Junctions.Single().Elevation);
    }
}
