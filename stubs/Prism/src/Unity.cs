// Stand-in for Prism.Unity (Prism.Unity.Wpf library): the bootstrapper and the container extension over Unity.
namespace Prism.Unity
{
    using System.Windows;
    using global::Unity;
    using Prism.Events;
    using Prism.Ioc;
    using Prism.Modularity;

    /// <summary>Prism's container abstraction over one Unity container.</summary>
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
        }

        internal IUnityContainer Instance { get; }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterType<TFrom, TTo>();
            return this;
        }

        public object Resolve(Type type) => Instance.Resolve(type);
    }

    public static class PrismIocExtensions
    {
        /// <summary>The Unity container behind a Prism registry.</summary>
        public static IUnityContainer GetContainer(this IContainerRegistry containerRegistry)
        {
            return ((UnityContainerExtension)containerRegistry).Instance;
        }
    }

    /// <summary>
    /// Starts the application: creates the Unity container, registers the event aggregator and the
    /// module catalog, lets the subclass register its types, creates the shell, then loads the
    /// catalog's modules in order (each gets RegisterTypes, then OnInitialized).
    /// </summary>
    public abstract class PrismBootstrapper
    {
        protected abstract DependencyObject CreateShell();

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        public void Run()
        {
            var pContainer = new UnityContainerExtension(new UnityContainer());
            IModuleCatalog pCatalog = CreateModuleCatalog();
            pContainer.Instance.RegisterInstance<IContainerExtension>(pContainer);
            pContainer.Instance.RegisterInstance<IContainerProvider>(pContainer);
            pContainer.Instance.RegisterInstance<IContainerRegistry>(pContainer);
            pContainer.Instance.RegisterInstance(pCatalog);
            pContainer.Instance.RegisterSingleton<IEventAggregator, EventAggregator>();
            RegisterTypes(pContainer);
            // A shell would be shown by the WPF host; the hosted bootstrappers return none.
            CreateShell();
            foreach (Type pModuleType in pCatalog.Modules.ToList())
            {
                var pModule = (IModule)pContainer.Resolve(pModuleType);
                pModule.RegisterTypes(pContainer);
                pModule.OnInitialized(pContainer);
            }
        }
    }
}
