using System.Threading.Tasks;
using Google.Protobuf;

namespace Ixtarex.Rpc.Core.Client
{
    /// <summary>
    /// An invoker in front of another: by default it hands the call on unchanged; a derived
    /// interceptor overrides InvokeAsync to act before or after the call.
    /// </summary>
    public abstract class Interceptor : ICallInvoker
    {
        protected Interceptor(ICallInvoker continuationInvoker)
        {
            ContinuationInvoker = continuationInvoker;
        }

        protected ICallInvoker ContinuationInvoker { get; }

        public virtual Task<CallResult<TResponse>> InvokeAsync<TRequest, TResponse>(TRequest request, CallContext context)
            where TRequest : IMessage
            where TResponse : IMessage
        {
            return ContinuationInvoker.InvokeAsync<TRequest, TResponse>(request, context);
        }
    }
}
