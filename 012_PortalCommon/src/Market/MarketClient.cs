using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using grpc = global::Ixtarex.Rpc.Core;
using grpcex = global::Ixtarex.Rpc.Core.Server;
using global::Portal.Common;

namespace Portal.Common.Market
{
    /// <summary>
    /// The descriptors of the Market service, which its base and its client bind to.
    /// </summary>
    public static class MarketMethods
    {
        public static pbr::ServiceDescriptor ServiceDescriptor { get; } = grpc::DescriptorHelper.GetServiceDescriptor(MarketReflection.Descriptor, "Market");
        internal static readonly pbr::MethodDescriptor BuyOfferMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "BuyOffer");
    }

    /// <summary>
    /// Service base for the Market rpc service.
    /// </summary>
    public class MarketBase : grpcex.ServiceBase
    {
        public MarketBase() : base(MarketMethods.ServiceDescriptor.Name)
        {
            AddMethod(new grpcex.RpcMethodBinding(MarketMethods.BuyOfferMethodDesc, BuyOfferInvokerAsync, BuyOfferAsyncStub, () => new ProcessMarketRequest()));
        }

        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> BuyOfferInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<ProcessMarketRequest, ProcessMarketResponse>(request as ProcessMarketRequest, context).ConfigureAwait(false);
        }

        public async global::System.Threading.Tasks.Task<pb::IMessage> BuyOfferAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await BuyOfferAsync(request as ProcessMarketRequest, context);
        }

        /// <summary>
        /// Buys an offer on another player's market, or has a simulated buyer buy one of the caller's. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<ProcessMarketResponse> BuyOfferAsync(ProcessMarketRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: BuyOfferAsync");
        }
    }

    /// <summary>
    /// Market service client proxy: every call goes through the call invoker it is given.
    /// </summary>
    public class MarketClient : grpc::Client.ClientBase
    {
        public MarketClient(grpc::Client.ICallInvoker callInvoker) : base(callInvoker)
        {
        }

        public global::System.Threading.Tasks.Task<ProcessMarketResponse> BuyOfferAsync(ProcessMarketRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            return BuyOfferAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        public async global::System.Threading.Tasks.Task<ProcessMarketResponse> BuyOfferAsync(ProcessMarketRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            return (await CallInvoker.InvokeAsync<ProcessMarketRequest, ProcessMarketResponse>(request,
                new grpc::Client.CallContext(MarketMethods.BuyOfferMethodDesc, callOptions, cancellationToken))).Message;
        }
    }
}
