/*
 * Base for services that look each other up: GetService resolves a type from the shared static
 * Unity Container, keyed by this instance's ServiceName.
 */
using System;
using Unity;

namespace CyneTra.Application
{
    public abstract class BaseService
    {
        public static IUnityContainer Container;

        public string ServiceName { set; get; }

        public BaseService GetService(Type ServiceType)
        {
            return (BaseService)Container.Resolve(ServiceType, ServiceName);
        }
    }
}
