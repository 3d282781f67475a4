/*
 * Wraps an RPC call invoker so that a call rejected as unauthenticated is retried once, after the
 * portal client's token is invalidated. Every other RpcException is rethrown unchanged to the
 * caller.
 */
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Rpc.Core;
using Ixtarex.Rpc.Core.Client;

namespace Game.Online
{
    public sealed class AuthInterceptor : Interceptor
    {
        private readonly PortalClientComponent portalClientComponent;

        public AuthInterceptor(
            ICallInvoker continuationInvoker,
            PortalClientComponent portalClientComponent)
            : base(continuationInvoker)
        {
            this.portalClientComponent = portalClientComponent;
        }

        public override async Task<CallResult<TReply>> InvokeAsync<TRequest, TReply>(
            TRequest request,
            CallContext context)
        {
            try
            {
                return await base.InvokeAsync<TRequest, TReply>(request, context);
            }
            catch (RpcException e)
            {
                if (e.StatusCode == StatusCode.Unauthenticated)
                {
                    // Only one retry is made. An exception from this second call is thrown out of
                    // the catch block straight to the caller, even if it is Unauthenticated again.
                    portalClientComponent.InvalidateToken();
                    return await base.InvokeAsync<TRequest, TReply>(request, context);
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
