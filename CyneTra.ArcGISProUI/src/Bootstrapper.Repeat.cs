using System.Windows;
using CyneTra.Application;
using Prism.Ioc;
using Prism.Unity;
using Prism.Modularity;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Prism bootstrapper for the add-in. The constructor publishes the most recently created
    /// instance through the static property so other code can reach the container.
    /// </summary>
    public class Bootstrapper : PrismBootstrapper
    {
        public Bootstrapper() : base()
        {
            instance = this;
        }
        public static Bootstrapper instance { get; private set; }
        /// <summary>
        /// No shell window is created, because the host application supplies the UI. Null tells
        /// Prism to skip shell setup.
        /// </summary>
        protected override DependencyObject CreateShell()
        {
            return null;
        }

        #region Module Catalog
        /// <summary>
        /// Creates the <see cref="Prism.Modularity.IModuleCatalog"/> used by Prism.
        /// </summary>
        /// <remarks>
        /// The base implementation returns a new ModuleCatalog, but in ArcGIS Pro
        /// we use the ConfigurationModuleCatalog instead. 
        /// </remarks>
        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Modules are added in the order listed, with the service module first and the UI
            // module last.
            var catalog = new ConfigurationModuleCatalog();
            catalog.AddModule(typeof(ServiceModule));
            catalog.AddModule(typeof(AssetModule.AssetModule));
            catalog.AddModule(typeof(ModelModule.ModelModule));

            catalog.AddModule(typeof(UIModule));
            return catalog;
        }
        #endregion

        /// <summary>
        /// Left empty, so every registration is expected to come from the modules in the catalog.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            
        }
    }
}
