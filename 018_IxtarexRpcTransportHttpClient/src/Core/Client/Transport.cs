/*
 * Wraps a typed protobuf call into a WrappedRequest holding the method's full name, the serialized
 * request and the call metadata, then parses the WrappedResponse back into the method's output
 * type. A derived class supplies only the sending step.
 */
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;

namespace Ixtarex.Rpc.Core.Client
{
    /// <summary>
    /// The last invoker of a call: wraps the request, has the derived transport send it, and
    /// unwraps the response, turning a status other than Ok into an RpcException.
    /// </summary>
    public abstract class Transport : ICallInvoker
    {
        protected Transport(IClientAuthentication authentication)
        {
            Authentication = authentication;
        }

        protected IClientAuthentication Authentication { get; }

        protected abstract Task<WrappedResponse> SendRequestAsync(WrappedRequest wrappedRequest, CancellationToken ct);

        public async Task<CallResult<TResponse>> InvokeAsync<TRequest, TResponse>(TRequest request, CallContext context)
            where TRequest : IMessage
            where TResponse : IMessage
        {
            var wrappedRequest = new WrappedRequest
            {
                Method = context.Method.FullName,
                Payload = request.ToByteString(),
            };
            foreach (var entry in context.CallOptions.Metadata)
            {
                wrappedRequest.Metadata[entry.Key] = entry.Value;
            }

            // ConfigureAwait(false) lets the status check and parsing below run on whatever thread
            // completes the send.
            var wrappedResponse = await SendRequestAsync(wrappedRequest, context.CancellationToken).ConfigureAwait(false);
            if (wrappedResponse.Status != StatusCode.Ok)
            {
                // StatusDetail becomes the exception message, and a failed call's payload is never
                // parsed.
                throw new RpcException(wrappedResponse.Status, wrappedResponse.StatusDetail);
            }
            // The parser comes from the descriptor's OutputType, so a TResponse that differs from
            // it fails the cast.
            return new CallResult<TResponse>((TResponse)context.Method.OutputType.Parser.ParseFrom(wrappedResponse.Payload));
        }
    }
}
