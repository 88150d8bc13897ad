/*
 * Gives every service one shared static Unity container and a ServiceName used to resolve other
 * services by named registration.
 */
using System;
using Unity;

namespace CyneTra.Application
{
    public abstract class BaseService
    {
        /// <summary>
        /// Must be assigned before any GetService call, since GetService resolves through it.
        /// </summary>
        public static IUnityContainer Container;

        public string ServiceName { get; set; }

        public BaseService GetService(Type ServiceType)
        {
            return (BaseService)Container.Resolve(ServiceType, ServiceName);
        }
    }
}
