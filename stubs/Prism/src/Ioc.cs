// Stand-in for Prism.Ioc (Prism library): the container abstraction modules register with and resolve from.
namespace Prism.Ioc
{
    /// <summary>Registration side of the container.</summary>
    public interface IContainerRegistry
    {
        /// <summary>Registers <typeparamref name="TTo"/> as a new instance per resolution of <typeparamref name="TFrom"/>.</summary>
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;
    }

    /// <summary>Resolution side of the container.</summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }
}
