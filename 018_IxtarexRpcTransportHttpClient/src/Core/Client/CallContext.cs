using System.Threading;
using Google.Protobuf.Reflection;

namespace Ixtarex.Rpc.Core.Client
{
    /// <summary>
    /// One client call: the method called, its options and its cancellation.
    /// </summary>
    public sealed class CallContext
    {
        public CallContext(MethodDescriptor method, CallOptions callOptions, CancellationToken cancellationToken)
        {
            Method = method;
            CallOptions = callOptions;
            CancellationToken = cancellationToken;
        }

        public MethodDescriptor Method { get; }

        public CallOptions CallOptions { get; }

        public CancellationToken CancellationToken { get; }
    }
}
