using System;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace Ixtarex.Rpc.Core.Server
{
    /// <summary>
    /// Binds a method of a service: the invoker that runs the call through the server's invoker,
    /// the stub that calls the handler, and a factory for an empty request to parse into.
    /// </summary>
    public sealed class RpcMethodBinding
    {
        public RpcMethodBinding(
            MethodDescriptor method,
            Func<ICallInvoker, IMessage, CallContext, Task<CallResult<IMessage>>> invoker,
            Func<IMessage, CallContext, Task<IMessage>> stub,
            Func<IMessage> requestFactory)
        {
            Method = method;
            Invoker = invoker;
            Stub = stub;
            RequestFactory = requestFactory;
        }

        public MethodDescriptor Method { get; }

        public Func<ICallInvoker, IMessage, CallContext, Task<CallResult<IMessage>>> Invoker { get; }

        public Func<IMessage, CallContext, Task<IMessage>> Stub { get; }

        public Func<IMessage> RequestFactory { get; }
    }
}
