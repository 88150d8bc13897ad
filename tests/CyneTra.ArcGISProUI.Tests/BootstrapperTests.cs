using CyneTra.Application;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

[Collection("AddIn")]
public class BootstrapperTests
{
    /// <summary>The add-in's own bootstrapper; only the container it hands to RegisterTypes is kept.</summary>
    private sealed class ObservedBootstrapper : Bootstrapper
    {
        public IContainerRegistry Registry { get; private set; }

        protected override void RegisterTypes(IContainerRegistry containerRegistry) => Registry = containerRegistry;
    }

    [Fact]
    public void BootstrapperInitialisesTheFourModulesInCatalogOrder()
    {
        var bootstrapper = new ObservedBootstrapper();
        bootstrapper.Run();

        IUnityContainer container = bootstrapper.Registry.GetContainer();
        var catalog = container.Resolve<IModuleCatalog>();
        Assert.Equal(
            new[] { typeof(ServiceModule), typeof(CyneTra.AssetModule.AssetModule), typeof(CyneTra.ModelModule.ModelModule), typeof(UIModule) },
            catalog.Modules);
        // Each module did its part: the services of the first three, then the UI service that the
        // last one registers in the shared container.
        Assert.NotNull(AssetService.GetInstance());
        Assert.NotNull(ModelService.GetInstance());
        Assert.Same(container, BaseService.Container);
        Assert.IsType<UIService>(container.Resolve<IUIService>());
    }
}
