/*
 * Starts a Prism application with Unity as the container, without creating a shell window, and
 * loads three modules from a catalog built in code; each constructed bootstrapper publishes itself
 * through a static property.
 */
using System.Windows;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Editor;
using CyneTra.ModelModule;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;

namespace CyneTra.API
{
    public class Bootstrapper : PrismBootstrapper
    {
        /// <summary>
        /// Overwritten by every constructor call, so it holds the most recently built bootstrapper.
        /// </summary>
        public static Bootstrapper instance { get; private set; }

        public Bootstrapper()
        {
            instance = this;
        }
        protected override DependencyObject CreateShell()
        {
            return null;
        }
        protected override IModuleCatalog CreateModuleCatalog()
        {
            var catalog = new ConfigurationModuleCatalog();
            catalog.AddModule(typeof(ServiceModule));
            catalog.AddModule(typeof(CyneTra.AssetModule.AssetModule));
            catalog.AddModule(typeof(CyneTra.ModelModule.ModelModule));
            return catalog;
        }
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }


}
