/*
 * Connects the five Profile calls (GetProfile, SetProfile, VisitProfile, ResetProfile,
 * GetAccountInfo) to the service descriptor that ProfileReflection builds, for both the serving
 * side and the calling side. ProfileMethods looks up that service descriptor and one method
 * descriptor per call by name. ProfileBase registers each call with its descriptor, an invoker
 * that forwards through a call invoker, a stub that reaches an overridable handler, and a factory
 * for an empty request. ProfileClient sends each typed request through its own call invoker under
 * the same method descriptor. Both sides read ProfileMethods, so a call name used here must match
 * the name given to the service in ProfileReflection.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using grpc = global::Ixtarex.Rpc.Core;
using grpcex = global::Ixtarex.Rpc.Core.Server;
using global::Portal.Common;

namespace Portal.Common.Profile
{
    /// <summary>
    /// The descriptors of the Profile service, which its base and its client bind to.
    /// </summary>
    public static class ProfileMethods
    {
        /// <summary>
        /// Looked up by the name "Profile" in ProfileReflection.Descriptor, and reading that
        /// descriptor first runs ProfileReflection's static constructor. Static initializers run in
        /// textual order, so this property must stay above the method descriptors, which read it
        /// during their own initialization.
        /// </summary>
        public static pbr::ServiceDescriptor ServiceDescriptor { get; } = grpc::DescriptorHelper.GetServiceDescriptor(ProfileReflection.Descriptor, "Profile");
        /// <summary>
        /// Each method descriptor is found by the exact method name that ProfileReflection adds to
        /// the Profile service. The five strings here must match those entries character for
        /// character.
        /// </summary>
        internal static readonly pbr::MethodDescriptor GetProfileMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "GetProfile");
        internal static readonly pbr::MethodDescriptor SetProfileMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "SetProfile");
        internal static readonly pbr::MethodDescriptor VisitProfileMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "VisitProfile");
        internal static readonly pbr::MethodDescriptor ResetProfileMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "ResetProfile");
        internal static readonly pbr::MethodDescriptor GetAccountInfoMethodDesc = grpc::DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "GetAccountInfo");
    }

    /// <summary>
    /// Service base for the Profile rpc service.
    /// </summary>
    public class ProfileBase : grpcex.ServiceBase
    {
        /// <summary>
        /// Registers the service under the name of its descriptor, then adds one binding per call.
        /// All five follow the same pattern, so adding a call needs a descriptor in ProfileMethods,
        /// an invoker, a stub, a virtual handler and one more line here.
        /// </summary>
        public ProfileBase() : base(ProfileMethods.ServiceDescriptor.Name)
        {
            // Each binding pairs a method descriptor with the invoker, the stub and a factory that
            // makes an empty request of the matching type for that method.
            AddMethod(new grpcex.RpcMethodBinding(ProfileMethods.GetProfileMethodDesc, GetProfileInvokerAsync, GetProfileAsyncStub, () => new GetProfileRequest()));
            AddMethod(new grpcex.RpcMethodBinding(ProfileMethods.SetProfileMethodDesc, SetProfileInvokerAsync, SetProfileAsyncStub, () => new SetProfileRequest()));
            AddMethod(new grpcex.RpcMethodBinding(ProfileMethods.VisitProfileMethodDesc, VisitProfileInvokerAsync, VisitProfileAsyncStub, () => new VisitProfileRequest()));
            AddMethod(new grpcex.RpcMethodBinding(ProfileMethods.ResetProfileMethodDesc, ResetProfileInvokerAsync, ResetProfileAsyncStub, () => new ResetProfileRequest()));
            AddMethod(new grpcex.RpcMethodBinding(ProfileMethods.GetAccountInfoMethodDesc, GetAccountInfoInvokerAsync, GetAccountInfoAsyncStub, () => new GetAccountInfoRequest()));
        }

        /// <summary>
        /// Forwards the untyped request through the given call invoker, typed as GetProfileRequest
        /// in and GetProfileResponse out. The as cast yields null, rather than throwing, when the
        /// message is of another type.
        /// </summary>
        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> GetProfileInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<GetProfileRequest, GetProfileResponse>(request as GetProfileRequest, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Unwraps the untyped message and hands it to the overridable GetProfileAsync, then
        /// returns its response as an IMessage. As in the invoker, a message of another type
        /// reaches the handler as null.
        /// </summary>
        public async global::System.Threading.Tasks.Task<pb::IMessage> GetProfileAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await GetProfileAsync(request as GetProfileRequest, context);
        }

        /// <summary>
        /// Answers the caller's stored profile. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<GetProfileResponse> GetProfileAsync(GetProfileRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: GetProfileAsync");
        }

        /// <summary>
        /// Same shape as GetProfileInvokerAsync, typed for SetProfileRequest and
        /// SetProfileResponse.
        /// </summary>
        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> SetProfileInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<SetProfileRequest, SetProfileResponse>(request as SetProfileRequest, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes the request to SetProfileAsync. A message that is not a SetProfileRequest arrives
        /// there as null.
        /// </summary>
        public async global::System.Threading.Tasks.Task<pb::IMessage> SetProfileAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await SetProfileAsync(request as SetProfileRequest, context);
        }

        /// <summary>
        /// Stores the caller's profile if its etag is the stored one. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<SetProfileResponse> SetProfileAsync(SetProfileRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: SetProfileAsync");
        }

        /// <summary>
        /// Same shape as GetProfileInvokerAsync, typed for VisitProfileRequest and
        /// VisitProfileResponse.
        /// </summary>
        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> VisitProfileInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<VisitProfileRequest, VisitProfileResponse>(request as VisitProfileRequest, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes the request to VisitProfileAsync, with null for a message of another type.
        /// </summary>
        public async global::System.Threading.Tasks.Task<pb::IMessage> VisitProfileAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await VisitProfileAsync(request as VisitProfileRequest, context);
        }

        /// <summary>
        /// Answers another player's profile. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<VisitProfileResponse> VisitProfileAsync(VisitProfileRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: VisitProfileAsync");
        }

        /// <summary>
        /// Same shape as GetProfileInvokerAsync, typed for the empty ResetProfileRequest and
        /// ResetProfileResponse.
        /// </summary>
        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> ResetProfileInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<ResetProfileRequest, ResetProfileResponse>(request as ResetProfileRequest, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes the request to ResetProfileAsync, with null for a message of another type.
        /// </summary>
        public async global::System.Threading.Tasks.Task<pb::IMessage> ResetProfileAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await ResetProfileAsync(request as ResetProfileRequest, context);
        }

        /// <summary>
        /// Deletes the caller's profile. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<ResetProfileResponse> ResetProfileAsync(ResetProfileRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: ResetProfileAsync");
        }

        /// <summary>
        /// Same shape as GetProfileInvokerAsync, typed for GetAccountInfoRequest and
        /// GetAccountInfoResponse.
        /// </summary>
        public async global::System.Threading.Tasks.Task<grpc::CallResult<pb::IMessage>> GetAccountInfoInvokerAsync(
            grpcex::ICallInvoker callInvoker, pb::IMessage request, grpcex::CallContext context)
        {
            return await callInvoker.InvokeAsync<GetAccountInfoRequest, GetAccountInfoResponse>(request as GetAccountInfoRequest, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes the request to GetAccountInfoAsync, with null for a message of another type.
        /// </summary>
        public async global::System.Threading.Tasks.Task<pb::IMessage> GetAccountInfoAsyncStub(pb::IMessage request, grpcex::CallContext context)
        {
            return await GetAccountInfoAsync(request as GetAccountInfoRequest, context);
        }

        /// <summary>
        /// Answers the account behind a credential. Must be overridden by the service implementation.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<GetAccountInfoResponse> GetAccountInfoAsync(GetAccountInfoRequest request, grpcex::CallContext context)
        {
            throw new global::System.NotImplementedException("Method not implemented: GetAccountInfoAsync");
        }
    }

    /// <summary>
    /// Profile service client proxy: every call goes through the call invoker it is given.
    /// </summary>
    public class ProfileClient : grpc::Client.ClientBase
    {
        /// <summary>
        /// The call invoker goes to ClientBase, and every call below reads it back through
        /// CallInvoker.
        /// </summary>
        public ProfileClient(grpc::Client.ICallInvoker callInvoker) : base(callInvoker)
        {
        }

        /// <summary>
        /// Shortcut that sends the call with a freshly built CallOptions, for callers that only
        /// need cancellation.
        /// </summary>
        public global::System.Threading.Tasks.Task<GetProfileResponse> GetProfileAsync(GetProfileRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            return GetProfileAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        public async global::System.Threading.Tasks.Task<GetProfileResponse> GetProfileAsync(GetProfileRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            // Builds a call context from the GetProfile method descriptor, the options and the
            // token, then awaits the invoker. Only the Message of the result goes back to the
            // caller. There is no catch here, so an exception from the invoker surfaces through
            // the returned task.
            return (await CallInvoker.InvokeAsync<GetProfileRequest, GetProfileResponse>(request,
                new grpc::Client.CallContext(ProfileMethods.GetProfileMethodDesc, callOptions, cancellationToken))).Message;
        }

        /// <summary>
        /// Shortcut that sends SetProfile with a freshly built CallOptions.
        /// </summary>
        public global::System.Threading.Tasks.Task<SetProfileResponse> SetProfileAsync(SetProfileRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            return SetProfileAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        public async global::System.Threading.Tasks.Task<SetProfileResponse> SetProfileAsync(SetProfileRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            // Same path as GetProfileAsync under the SetProfile descriptor. Every method pairs its
            // own request type with its own descriptor from ProfileMethods.
            return (await CallInvoker.InvokeAsync<SetProfileRequest, SetProfileResponse>(request,
                new grpc::Client.CallContext(ProfileMethods.SetProfileMethodDesc, callOptions, cancellationToken))).Message;
        }

        /// <summary>
        /// Shortcut that sends VisitProfile with a freshly built CallOptions.
        /// </summary>
        public global::System.Threading.Tasks.Task<VisitProfileResponse> VisitProfileAsync(VisitProfileRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            return VisitProfileAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        public async global::System.Threading.Tasks.Task<VisitProfileResponse> VisitProfileAsync(VisitProfileRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            // Same path as GetProfileAsync under the VisitProfile descriptor, and it returns only
            // the Message of the result.
            return (await CallInvoker.InvokeAsync<VisitProfileRequest, VisitProfileResponse>(request,
                new grpc::Client.CallContext(ProfileMethods.VisitProfileMethodDesc, callOptions, cancellationToken))).Message;
        }

        /// <summary>
        /// Shortcut that sends ResetProfile with a freshly built CallOptions.
        /// </summary>
        public global::System.Threading.Tasks.Task<ResetProfileResponse> ResetProfileAsync(ResetProfileRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            return ResetProfileAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        public async global::System.Threading.Tasks.Task<ResetProfileResponse> ResetProfileAsync(ResetProfileRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            // Same path as GetProfileAsync under the ResetProfile descriptor, and it returns only
            // the Message of the result.
            return (await CallInvoker.InvokeAsync<ResetProfileRequest, ResetProfileResponse>(request,
                new grpc::Client.CallContext(ProfileMethods.ResetProfileMethodDesc, callOptions, cancellationToken))).Message;
        }

        /// <summary>
        /// Shortcut that sends GetAccountInfo with a freshly built CallOptions.
        /// </summary>
        public global::System.Threading.Tasks.Task<GetAccountInfoResponse> GetAccountInfoAsync(GetAccountInfoRequest request,
            global::System.Threading.CancellationToken cancellationToken)
        {
            return GetAccountInfoAsync(request, new grpc::CallOptions(), cancellationToken);
        }

        public async global::System.Threading.Tasks.Task<GetAccountInfoResponse> GetAccountInfoAsync(GetAccountInfoRequest request,
            grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
        {
            // Same path as GetProfileAsync under the GetAccountInfo descriptor, and it returns
            // only the Message of the result.
            return (await CallInvoker.InvokeAsync<GetAccountInfoRequest, GetAccountInfoResponse>(request,
                new grpc::Client.CallContext(ProfileMethods.GetAccountInfoMethodDesc, callOptions, cancellationToken))).Message;
        }
    }
}
