using System;
using System.Collections.Generic;

namespace Ixtarex.Rpc.Core
{
    /// <summary>
    /// The clients and objects a HostBuilder put together: each client calls through the
    /// interceptors, in the order they were added, and then the registered transport.
    /// </summary>
    public sealed class Host : IDisposable
    {
        readonly Dictionary<Type, object> services;

        internal Host(Dictionary<Type, object> services)
        {
            this.services = services;
        }

        public T GetService<T>() where T : class
        {
            return services.TryGetValue(typeof(T), out var service)
                ? (T)service
                : throw new InvalidOperationException($"No service of type {typeof(T).FullName} in this host");
        }

        /// <summary>
        /// Disposes every object of the host that is disposable, the transport among them.
        /// </summary>
        public void Dispose()
        {
            foreach (var service in services.Values)
            {
                (service as IDisposable)?.Dispose();
            }
            services.Clear();
        }
    }
}
