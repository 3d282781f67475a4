using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Protobuf;
using Ixtarex.Rpc.Core.Client;

namespace Ixtarex.Rpc.Core
{
    /// <summary>
    /// Puts a Host together: the client services, the interceptors every call goes through and
    /// the objects the host makes from factories, among them the Transport that ends each call.
    /// </summary>
    public sealed class HostBuilder
    {
        readonly List<Type> clients = new List<Type>();
        readonly List<Func<Host, ICallInvoker, ICallInvoker>> interceptors = new List<Func<Host, ICallInvoker, ICallInvoker>>();
        readonly List<KeyValuePair<Type, Func<Host, object>>> factories = new List<KeyValuePair<Type, Func<Host, object>>>();

        /// <summary>
        /// Adds a client; it is made with the host's call invoker.
        /// </summary>
        public HostBuilder AddService<T>() where T : ClientBase
        {
            clients.Add(typeof(T));
            return this;
        }

        /// <summary>
        /// Adds an interceptor that sees each call's context before the call goes on.
        /// </summary>
        public HostBuilder AddInterceptor(Action<CallContext> interceptor)
        {
            interceptors.Add((host, next) => new ContextInterceptor(next, interceptor));
            return this;
        }

        /// <summary>
        /// Adds an interceptor made by the factory in front of the invokers added after it.
        /// </summary>
        public HostBuilder AddInterceptor<T>(Func<Host, ICallInvoker, T> factory) where T : Interceptor
        {
            interceptors.Add((host, next) => factory(host, next));
            return this;
        }

        /// <summary>
        /// Has the host make its object of type T with the factory.
        /// </summary>
        public HostBuilder RegisterType<T>(Func<Host, T> factory) where T : class
        {
            factories.Add(new KeyValuePair<Type, Func<Host, object>>(typeof(T), host => factory(host)));
            return this;
        }

        public Host Build()
        {
            var services = new Dictionary<Type, object>();
            var host = new Host(services);
            foreach (var factory in factories)
            {
                services[factory.Key] = factory.Value(host);
            }
            if (!services.TryGetValue(typeof(Client.Transport), out var transport))
            {
                throw new InvalidOperationException("A Transport must be registered before the host is built");
            }
            ICallInvoker invoker = (Client.Transport)transport;
            for (int i = interceptors.Count - 1; i >= 0; i--)
            {
                invoker = interceptors[i](host, invoker);
            }
            foreach (var client in clients)
            {
                services[client] = Activator.CreateInstance(client, invoker);
            }
            return host;
        }

        sealed class ContextInterceptor : Interceptor
        {
            readonly Action<CallContext> action;

            public ContextInterceptor(ICallInvoker continuationInvoker, Action<CallContext> action) : base(continuationInvoker)
            {
                this.action = action;
            }

            public override Task<CallResult<TResponse>> InvokeAsync<TRequest, TResponse>(TRequest request, CallContext context)
            {
                action(context);
                return base.InvokeAsync<TRequest, TResponse>(request, context);
            }
        }
    }
}
