// Stand-in for Prism.Modularity (Prism library): modules and the module catalog that lists them in order.
namespace Prism.Modularity
{
    using Prism.Ioc;

    /// <summary>A module: registers its types, then is told the container is ready.</summary>
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    /// <summary>The modules the bootstrapper loads, in the order they were added.</summary>
    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }

        IModuleCatalog AddModule(Type moduleType);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> m_pModules = new List<Type>();

        public IEnumerable<Type> Modules => m_pModules;

        public IModuleCatalog AddModule(Type moduleType)
        {
            ArgumentNullException.ThrowIfNull(moduleType);
            if (!typeof(IModule).IsAssignableFrom(moduleType))
                throw new ArgumentException($"{moduleType.FullName} does not implement IModule.", nameof(moduleType));
            if (!m_pModules.Contains(moduleType)) m_pModules.Add(moduleType);
            return this;
        }
    }

    /// <summary>
    /// Catalog that can also take modules from the application's configuration file; the host
    /// configuration here declares none, so it holds the modules added in code.
    /// </summary>
    public class ConfigurationModuleCatalog : ModuleCatalog
    {
    }
}
