using System;
using System.Collections.Concurrent;
using ObveLor.Core.Services;

namespace ObveLor.Core
{
    /// <summary>
    /// The services of the application, by the type they serve
    /// </summary>
    public class ApplicationServiceContext
    {
        // Services by type
        private readonly ConcurrentDictionary<Type, object> m_services = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// Creates a context that holds the in-memory caching service
        /// </summary>
        private ApplicationServiceContext()
        {
            this.AddService(typeof(IDataCachingService), new MemoryCacheService());
        }

        /// <summary>
        /// Gets the current application's context
        /// </summary>
        public static ApplicationServiceContext Current { get; } = new ApplicationServiceContext();

        /// <summary>
        /// Registers <paramref name="service"/> for <paramref name="serviceType"/>, in place of the one there
        /// </summary>
        public void AddService(Type serviceType, object service)
        {
            this.m_services[serviceType] = service;
        }

        /// <summary>
        /// Gets the service of <paramref name="serviceType"/>, or null when none is registered
        /// </summary>
        public object GetService(Type serviceType)
        {
            object retVal;
            return this.m_services.TryGetValue(serviceType, out retVal) ? retVal : null;
        }

        /// <summary>
        /// Gets the service of <typeparamref name="T"/>, or null when none is registered
        /// </summary>
        public T GetService<T>()
        {
            return (T)this.GetService(typeof(T));
        }
    }
}
