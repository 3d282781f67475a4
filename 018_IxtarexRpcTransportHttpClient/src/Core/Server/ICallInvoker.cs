using System.Threading.Tasks;
using Google.Protobuf;

namespace Ixtarex.Rpc.Core.Server
{
    /// <summary>
    /// Carries out a call on the server side, handing the request to the bound method.
    /// </summary>
    public interface ICallInvoker
    {
        Task<CallResult<TResponse>> InvokeAsync<TRequest, TResponse>(TRequest request, CallContext context)
            where TRequest : IMessage
            where TResponse : IMessage;
    }
}
