using System.Threading.Tasks;
using Google.Protobuf;

namespace Ixtarex.Rpc.Core.Client
{
    /// <summary>
    /// Carries out a call on the client side: a transport, or an interceptor in front of one.
    /// </summary>
    public interface ICallInvoker
    {
        Task<CallResult<TResponse>> InvokeAsync<TRequest, TResponse>(TRequest request, CallContext context)
            where TRequest : IMessage
            where TResponse : IMessage;
    }
}
