/*
 * Checks that the add-in's modules start under a Prism bootstrapper and that the asset module's
 * services, property-grid editor and live map selection work once they have started.
 * TestBootstrapper runs the same module catalog without a shell and keeps the container registry
 * so that tests can resolve services from it. Each test calls Start first, because the asset
 * service and the module's static entry points depend on the modules having started. The live
 * select tests play the map tool on a background task while the test thread waits for the module
 * call to return.
 */
using System;
using System.Linq;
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
    /// <summary>
    /// Captured in RegisterTypes, so it stays null until Run has been called.
    /// </summary>
    public IContainerRegistry Registry { get; private set; }

    /// <summary>
    /// Returning null means no shell window is created, so the modules start without any WPF UI.
    /// </summary>
    protected override DependencyObject CreateShell() => null;

    protected override IModuleCatalog CreateModuleCatalog()
    {
        // ServiceModule is added before AssetModule, so the asset module initialises after the
        // shared services are in place.
        ModuleCatalog catalog = new ConfigurationModuleCatalog();
        catalog.AddModule(typeof(ServiceModule));
        catalog.AddModule(typeof(AssetModule));
        return catalog;
    }

    /// <summary>
    /// Only keeps the registry and registers nothing itself, so every registration comes from the
    /// modules.
    /// </summary>
    protected override void RegisterTypes(IContainerRegistry containerRegistry) => Registry = containerRegistry;

    public static TestBootstrapper Start()
    {
        var bootstrapper = new TestBootstrapper();
        bootstrapper.Run();
        return bootstrapper;
    }
}

/// <summary>
/// The shared collection keeps these tests from running in parallel with other test classes that
/// use the same singleton services and open forms.
/// </summary>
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

    /// <summary>A property grid's editor hands its value to the started module, whose form edits it.</summary>
    [Fact]
    public void APropertyGridsEditorEditsItsValueInTheModulesForm()
    {
        TestBootstrapper.Start();
        object edited = null;
        // RunModal runs the editor call while the step below watches the open forms, and the step
        // returns false until the dialog is showing. The editor gets an initial list of P1 and
        // expects P1 and P2 back after the edit.
        HydraulicTests.RunModal(() => edited = new CyneTra.Editor.Water.IdleFacilityEditor().EditValue(null, new GridService(), new CyneTra.Editor.Water.IdleFacility { P = new() { "P1" } }), forms =>
        {
            var form = forms.OfType<Water.frmIdleFacility>().SingleOrDefault();
            if (form == null) return false;
            // The comma-separated text "P1, P2" should come back as the two names P1 and P2, with
            // the space trimmed, as the assertion checks.
            form.Controls.Find("txtPumps", true).Single().Text = "P1, P2";
            ((System.Windows.Forms.Button)form.Controls.Find("okButton", true).Single()).PerformClick();
            return true;
        });

        Assert.Equal(new[] { "P1", "P2" }, ((CyneTra.Editor.Water.IdleFacility)edited).P);
    }

    /// <summary>
    /// Answers every GetService request with itself, so the editor always gets this object as its
    /// IWindowsFormsEditorService.
    /// </summary>
    private sealed class GridService : IServiceProvider, System.Windows.Forms.Design.IWindowsFormsEditorService
    {
        public object GetService(Type serviceType) => this;
        public void CloseDropDown() { }
        public void DropDownControl(System.Windows.Forms.Control control) { }
        /// <summary>
        /// Shows the form modally. RunModal's step closes it by clicking OK.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.Form dialog) => dialog.ShowDialog();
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

        // Returns only once the task has set Succeeded. The task first checks that the service was
        // asked for a junction.
        string id = AssetModule.GetLiveSelectAsset(null, AssetIDType.Junction);

        await tool;
        Assert.Equal("J-7", id);
    }

    [Fact]
    public async Task CancellingTheLiveSelectionReturnsNothingAndRestoresTheTool()
    {
        TestBootstrapper.Start();
        // Choose a known tool first, so the test can check that cancelling puts this tool back in
        // place of the live select tool.
        await FrameworkApplication.SetCurrentToolAsync("esri_mapping_exploreTool");
        Task cancel = Task.Run(async () =>
        {
            while (FrameworkApplication.CurrentTool != LiveSelectTool) await Task.Delay(10);
            // Called from the background thread while GetLiveSelectLine is still waiting on the
            // test thread.
            AssetModule.CancelLiveSelect();
        });

        object line = AssetModule.GetLiveSelectLine(null);

        await cancel;
        Assert.Null(line);
        Assert.Equal("esri_mapping_exploreTool", FrameworkApplication.CurrentTool);
    }
}
