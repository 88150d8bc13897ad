/*
 * A Prism bootstrapper that builds the module catalog without creating a shell window, and exposes
 * the most recently constructed instance through a static property.
 */
using Prism.Modularity;
using Prism.Unity;
using System.Windows;
using System.Windows.Threading;
using ArcGIS.Desktop.Framework;

namespace CyneTra.ArcGISProUI
{
    public class Bootstrapper : PrismBootstrapper
    {
        public static Bootstrapper instance { get; private set; } = null;

        public Bootstrapper()
        {
            // Each construction overwrites the static reference, so it always holds the newest
            // bootstrapper.
            instance = this;
        }

        protected override DependencyObject CreateShell()
        {
            // Returning null tells Prism there is no shell window to create or show.
            return null;
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Modules are added in this order: service, asset, model, then UI. A
            // ConfigurationModuleCatalog can also pick up modules listed in the application
            // configuration.
            ModuleCatalog catalog = new ConfigurationModuleCatalog();

            catalog.AddModule(typeof(CyneTra.Application.ServiceModule));
            catalog.AddModule(typeof(CyneTra.AssetModule.AssetModule));
            catalog.AddModule(typeof(CyneTra.ModelModule.ModelModule));
            catalog.AddModule(typeof(UIModule));
            return catalog;

        }

        protected override void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {
        }
    }
}
