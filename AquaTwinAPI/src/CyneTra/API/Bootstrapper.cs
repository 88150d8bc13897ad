/*
 * Sets up a Prism application on a Unity container. Three modules are registered in a
 * configuration-based catalog, no shell is created, and the most recently constructed bootstrapper
 * is kept in a static property.
 */
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;

namespace CyneTra.API;

public class Bootstrapper : PrismBootstrapper
{
    /// <summary>
    /// Each constructor call overwrites this, so it refers to the last instance created. It is null
    /// until one exists.
    /// </summary>
    public static Bootstrapper? instance { get; private set; }

    public Bootstrapper()
    {
        instance = this;
    }

    protected override DependencyObject CreateShell()
    {
        return null!;
    }

    protected override IModuleCatalog CreateModuleCatalog()
    {
        IModuleCatalog catalog = new ConfigurationModuleCatalog();
        catalog.AddModule(typeof(CyneTra.Application.ServiceModule));
        catalog.AddModule(typeof(CyneTra.AssetModule.AssetModule));
        catalog.AddModule(typeof(CyneTra.ModelModule.ModelModule));
        return catalog;
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }
}
