/*
 * Binds the Clans rpc service to its four methods on both sides of a call. ClansMethods looks up
 * the service and method descriptors by name in ClansReflection.Descriptor. ClansBase gives each
 * method four parts: an invoker that forwards an untyped request through an ICallInvoker, a stub
 * that casts the request and calls the overridable handler, the handler itself, and a factory for
 * an empty request. ClansClient offers typed calls that build a client CallContext from the same
 * descriptors and unwrap the reply. The names looked up here must match the service and method
 * names that ClansReflection declares.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using grpc = global::Ixtarex.Rpc.Core;
using grpcex = global::Ixtarex.Rpc.Core.Server;
using global::Portal.Common;

namespace Portal.Common.Clans
{
    /// <summary>
    /// The descriptors of the Clans service, which its base and its client bind to.
    /// </summary>
    public static class ClansMethods
    {
        /// <summary>
        /// Static initializers run in textual order, so this property must stay above the method
        /// descriptor fields, which read it while they initialize. Reading
        /// ClansReflection.Descriptor runs that class's static constructor first, so the file
        /// descriptor is always built before any lookup here.
        /// </summary>
        public static pbr::ServiceDescriptor ServiceDescriptor { get; } = grpc::DescriptorHelper.GetServiceDescriptor(ClansReflection.Descriptor, "Clans");
        /// <summary>
        /// Each method descriptor is found by name within the Clans service; the four names match
        /// the MethodDescriptorProto entries added in ClansReflection.
        /// </summary>
        internal static readonly pbr::MethodDescriptor CreateClanMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "CreateClan");
        internal static readonly pbr::MethodDescriptor UpdateClanMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "UpdateClan");
        internal static readonly pbr::MethodDescriptor GetClanCustomFieldMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "GetClanCustomField");
        internal static readonly pbr::MethodDescriptor UpdateClanCustomFieldMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "UpdateClanCustomField");
    }

    /// <summary>
    /// Service base for the Clans rpc service.
    /// </summary>
    public class ClansBase : grpcex.ServiceBase
    {
        /// <summary>
        /// Passes the service name taken from the descriptor to the base, then adds one binding per
        /// rpc method. Each request factory builds an empty message of the method's input type, so
        /// its type must match the InputType that ClansReflection declares for that method.
        /// </summary>
        public ClansBase() : base(ClansMethods.ServiceDescriptor.Name)
        {
            AddMethod(new grpcex.RpcMethodBinding(ClansMethods.CreateClanMethodDesc, CreateClanInvokerAsync, CreateClanAsyncStub, () => new CreateClanRequest()));
            AddMethod(new grpcex.RpcMethodBinding(ClansMethods.UpdateClanMethodDesc, UpdateClanInvokerAsync, UpdateClanAsyncStub, () => new UpdateClanRequest()));
            AddMethod(new grpcex.RpcMethodBinding(ClansMethods.GetClanCustomFieldMethodDesc, GetClanCustomFieldInvokerAsync, GetClanCustomFieldAsyncStub, () => new GetClanCustomFieldRequest()));
            AddMethod(new grpcex.RpcMethodBinding(ClansMethods.UpdateClanCustomFieldMethodDesc, UpdateClanCustomFieldInvokerAsync, UpdateClanCustomFieldAsyncStub, () => new UpdateClanCustomFieldRequest()));
        }

        /// <summary>
        /// Forwards the request as the CreateClan request and response pair. The as cast yields
        /// null for a message of any other type, and that null is passed on to the invoker.
        /// ConfigureAwait(false) lets the continuation run without returning to a captured
        /// synchronization context.
        /// </summary>
        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> CreateClanInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<CreateClanRequest, CreateClanResponse>(request as CreateClanRequest, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Casts the untyped request and awaits the overridable handler, boxing the typed reply as
        /// an IMessage. Because this method is async, the NotImplementedException from a handler
        /// that was not overridden ends up in the returned faulted task instead of being thrown to
        /// whoever called the stub.
        /// </summary>
        public async global::System.Threading.Tasks.Task<pb::IMessage> CreateClanAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await CreateClanAsync(request as CreateClanRequest, context);
        }

        /// <summary>
        /// Creates a clan led by the caller. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<CreateClanResponse> CreateClanAsync(CreateClanRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: CreateClanAsync");
        }

        /// <summary>
        /// Same forwarding as CreateClanInvokerAsync, typed for UpdateClanRequest and
        /// UpdateClanResponse.
        /// </summary>
        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> UpdateClanInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<UpdateClanRequest, UpdateClanResponse>(request as UpdateClanRequest, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Same as CreateClanAsyncStub: a request that is not an UpdateClanRequest reaches the
        /// handler as null.
        /// </summary>
        public async global::System.Threading.Tasks.Task<pb::IMessage> UpdateClanAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await UpdateClanAsync(request as UpdateClanRequest, context);
        }

        /// <summary>
        /// Updates a clan the caller may change. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<UpdateClanResponse> UpdateClanAsync(UpdateClanRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: UpdateClanAsync");
        }

        /// <summary>
        /// Same forwarding as CreateClanInvokerAsync, typed for the GetClanCustomField pair.
        /// </summary>
        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> GetClanCustomFieldInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<GetClanCustomFieldRequest, GetClanCustomFieldResponse>(request as GetClanCustomFieldRequest, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Same as CreateClanAsyncStub, for GetClanCustomFieldAsync.
        /// </summary>
        public async global::System.Threading.Tasks.Task<pb::IMessage> GetClanCustomFieldAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await GetClanCustomFieldAsync(request as GetClanCustomFieldRequest, context);
        }

        /// <summary>
        /// Reads a custom field of a clan. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<GetClanCustomFieldResponse> GetClanCustomFieldAsync(GetClanCustomFieldRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: GetClanCustomFieldAsync");
        }

        /// <summary>
        /// Same forwarding as CreateClanInvokerAsync, typed for the UpdateClanCustomField pair.
        /// </summary>
        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> UpdateClanCustomFieldInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<UpdateClanCustomFieldRequest, UpdateClanCustomFieldResponse>(request as UpdateClanCustomFieldRequest, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Same as CreateClanAsyncStub, for UpdateClanCustomFieldAsync.
        /// </summary>
        public async global::System.Threading.Tasks.Task<pb::IMessage> UpdateClanCustomFieldAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await UpdateClanCustomFieldAsync(request as UpdateClanCustomFieldRequest, context);
        }

        /// <summary>
        /// Writes a custom field of a clan. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<UpdateClanCustomFieldResponse> UpdateClanCustomFieldAsync(UpdateClanCustomFieldRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: UpdateClanCustomFieldAsync");
        }
    }

    /// <summary>
    /// Clans service client proxy: every call goes through the call invoker it is given.
    /// </summary>
    public class ClansClient : grpc::Client.ClientBase
    {
        /// <summary>
        /// Hands the invoker to the base class; every call below reaches it through CallInvoker,
        /// and the client holds no other state.
        /// </summary>
        public ClansClient(grpc::Client.ICallInvoker callInvoker) : base(callInvoker)
        {
        }

        /// <summary>
        /// Shortcut with default options: a new CallOptions is made for each call, and the overload
        /// below does the work.
        /// </summary>
        public global::System.Threading.Tasks.Task<CreateClanResponse> CreateClanAsync(CreateClanRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            return CreateClanAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        /// <summary>
        /// Builds a client CallContext from the CreateClan descriptor, the options and the token,
        /// then awaits the invoker. It returns only the Message of the call result and drops the
        /// rest of that result. This await has no ConfigureAwait(false), so the continuation may
        /// resume on the caller's captured context.
        /// </summary>
        public async global::System.Threading.Tasks.Task<CreateClanResponse> CreateClanAsync(CreateClanRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            return (await CallInvoker.InvokeAsync<CreateClanRequest, CreateClanResponse>(request,
                new grpc::Client.CallContext(ClansMethods.CreateClanMethodDesc, callOptions, cancellationToken))).Message;
        }

        public global::System.Threading.Tasks.Task<UpdateClanResponse> UpdateClanAsync(UpdateClanRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            // Default-options shortcut, as for CreateClanAsync.
            return UpdateClanAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        /// <summary>
        /// Same pattern as the full CreateClanAsync, bound to the UpdateClan descriptor.
        /// </summary>
        public async global::System.Threading.Tasks.Task<UpdateClanResponse> UpdateClanAsync(UpdateClanRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            return (await CallInvoker.InvokeAsync<UpdateClanRequest, UpdateClanResponse>(request,
                new grpc::Client.CallContext(ClansMethods.UpdateClanMethodDesc, callOptions, cancellationToken))).Message;
        }

        public global::System.Threading.Tasks.Task<GetClanCustomFieldResponse> GetClanCustomFieldAsync(GetClanCustomFieldRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            // Default-options shortcut, as for CreateClanAsync.
            return GetClanCustomFieldAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        /// <summary>
        /// Same pattern as the full CreateClanAsync, bound to the GetClanCustomField descriptor.
        /// </summary>
        public async global::System.Threading.Tasks.Task<GetClanCustomFieldResponse> GetClanCustomFieldAsync(GetClanCustomFieldRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            return (await CallInvoker.InvokeAsync<GetClanCustomFieldRequest, GetClanCustomFieldResponse>(request,
                new grpc::Client.CallContext(ClansMethods.GetClanCustomFieldMethodDesc, callOptions, cancellationToken))).Message;
        }

        public global::System.Threading.Tasks.Task<UpdateClanCustomFieldResponse> UpdateClanCustomFieldAsync(UpdateClanCustomFieldRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            // Default-options shortcut, as for CreateClanAsync.
            return UpdateClanCustomFieldAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        /// <summary>
        /// Same pattern as the full CreateClanAsync, bound to the UpdateClanCustomField descriptor.
        /// </summary>
        public async global::System.Threading.Tasks.Task<UpdateClanCustomFieldResponse> UpdateClanCustomFieldAsync(UpdateClanCustomFieldRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            return (await CallInvoker.InvokeAsync<UpdateClanCustomFieldRequest, UpdateClanCustomFieldResponse>(request,
                new grpc::Client.CallContext(ClansMethods.UpdateClanCustomFieldMethodDesc, callOptions, cancellationToken))).Message;
        }
    }
}
