using System.Threading.Tasks;
using System.Windows;
using ArcGIS.Desktop.Framework;
using CyneTra.Application;
using CyneTra.Core.Info;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Starts the modules the way the add-in's bootstrapper does.</summary>
public sealed class TestBootstrapper : PrismBootstrapper
{
    public IContainerRegistry Registry { get; private set; }

    protected override DependencyObject CreateShell() => null;

    protected override IModuleCatalog CreateModuleCatalog()
    {
        ModuleCatalog catalog = new ConfigurationModuleCatalog();
        catalog.AddModule(typeof(ServiceModule));
        catalog.AddModule(typeof(AssetModule));
        return catalog;
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry) => Registry = containerRegistry;

    public static TestBootstrapper Start()
    {
        var bootstrapper = new TestBootstrapper();
        bootstrapper.Run();
        return bootstrapper;
    }
}

[Collection("AssetModule")]
public class ModuleTests
{
    [Fact]
    public void BootstrapperInitialisesAssetModuleAndItsService()
    {
        var bootstrapper = TestBootstrapper.Start();

        Assert.NotNull(AssetService.GetInstance());
        Assert.IsType<AssetService>(bootstrapper.Registry.GetContainer().Resolve(typeof(IAssetService), null));
    }
}

[Collection("AssetModule")]
public class LiveSelectTests
{
    private const string LiveSelectTool = "CyneTra_ArcGISProUI_ToolsAssetLiveSelect";

    [Fact]
    public async Task PickingAnAssetOnTheMapReturnsItsId()
    {
        TestBootstrapper.Start();
        // Plays the live select map tool: once it is the current tool, it reports the picked ID.
        Task tool = Task.Run(async () =>
        {
            while (FrameworkApplication.CurrentTool != LiveSelectTool) await Task.Delay(10);
            LiveSelectInfo info = AssetService.GetInstance().LiveSelectInfo;
            Assert.Equal(AssetIDType.Junction, info.AssetIDType);
            info.ReturnObject = "J-7";
            info.Succeeded = true;
        });

        string id = AssetModule.GetLiveSelectAsset(null, AssetIDType.Junction);

        await tool;
        Assert.Equal("J-7", id);
    }

    [Fact]
    public async Task CancellingTheLiveSelectionReturnsNothingAndRestoresTheTool()
    {
        TestBootstrapper.Start();
        await FrameworkApplication.SetCurrentToolAsync("esri_mapping_exploreTool");
        Task cancel = Task.Run(async () =>
        {
            while (FrameworkApplication.CurrentTool != LiveSelectTool) await Task.Delay(10);
            AssetModule.CancelLiveSelect();
        });

        object line = AssetModule.GetLiveSelectLine(null);

        await cancel;
        Assert.Null(line);
        Assert.Equal("esri_mapping_exploreTool", FrameworkApplication.CurrentTool);
    }
}
