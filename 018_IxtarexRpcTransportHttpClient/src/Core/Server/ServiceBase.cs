using System.Collections.Generic;

namespace Ixtarex.Rpc.Core.Server
{
    /// <summary>
    /// Base of the generated services: holds the service name and its method bindings by method
    /// name.
    /// </summary>
    public abstract class ServiceBase
    {
        readonly Dictionary<string, RpcMethodBinding> methods = new Dictionary<string, RpcMethodBinding>();

        protected ServiceBase(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IReadOnlyDictionary<string, RpcMethodBinding> Methods => methods;

        protected void AddMethod(RpcMethodBinding binding)
        {
            methods.Add(binding.Method.Name, binding);
        }
    }
}
