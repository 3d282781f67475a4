using System.Threading;

namespace Ixtarex.Rpc.Core.Server
{
    /// <summary>
    /// One call received by a service: the bound method, the caller's metadata and the call's
    /// cancellation.
    /// </summary>
    public sealed class CallContext
    {
        public CallContext(RpcMethodBinding method, MetadataCollection metadata, CancellationToken cancellationToken)
        {
            Method = method;
            Metadata = metadata;
            CancellationToken = cancellationToken;
        }

        public RpcMethodBinding Method { get; }

        public MetadataCollection Metadata { get; }

        public CancellationToken CancellationToken { get; }
    }
}
