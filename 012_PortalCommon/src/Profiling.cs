/*
 * Defines the TestProfile request and response protobuf messages and the Profiling RPC service
 * with its Echo and TestProfile methods. Each message serializes itself through WriteTo,
 * CalculateSize and two MergeFrom overloads. Fields it does not recognize are kept in
 * _unknownFields, so they survive a read-then-write round trip. ProfilingBase binds each method
 * descriptor to an invoker and a stub; the stub casts the untyped request and calls a virtual
 * handler that a service implementation overrides. ProfilingClient builds a call context from the
 * same descriptors and returns only the response message.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

using grpc = global::Ixtarex.Rpc.Core;
using grpcex = global::Ixtarex.Rpc.Core.Server;
namespace Portal.Common
{
    #region Messages

    /// <summary>
    /// Test profile service request message.
    /// </summary>
    public sealed class TestProfileRequest : pb::IMessage<TestProfileRequest>
    {
        /// <summary>Field number for the "local_profile" field.</summary>
        public const int LocalProfileFieldNumber = 1;

        /// <summary>
        /// Starts as null and collects fields whose tags this type does not know; they are written
        /// back after the known field.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>
        /// Null means the field is absent: WriteTo and CalculateSize skip it, and Equals treats two
        /// nulls as equal.
        /// </summary>
        private LocalProfile localProfile_;

        /// <summary>
        /// Each parse gets a fresh instance from the factory in _parser, filled by
        /// MergeFrom(CodedInputStream), so parsed messages share no state.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public static pb::MessageParser<TestProfileRequest> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Index 2 is this message's position in the Profiling descriptor's message list; it
            // has to follow the order of messages in that schema.
            get { return ProfilingReflection.Descriptor.MessageTypes[2]; }
        }

        /// <summary>
        /// Explicit IMessage member, so code that holds only an IMessage still reaches the same
        /// static descriptor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        static readonly pb::MessageParser<TestProfileRequest> _parser = new pb::MessageParser<TestProfileRequest>(() => new TestProfileRequest());

        [global::System.Diagnostics.DebuggerNonUserCode]
        public TestProfileRequest() { }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public TestProfileRequest(TestProfileRequest other) : this()
        {
            // The nested profile is copied through its own Clone rather than shared by reference,
            // so later edits to the copy do not reach the source.
            localProfile_ = other.localProfile_ != null ? other.localProfile_.Clone() : null;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public TestProfileRequest Clone()
        {
            // Clone goes through the copy constructor, so there is one copying path to keep in
            // step with new fields.
            return new TestProfileRequest(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public LocalProfile LocalProfile
        {
            get { return localProfile_; }
            set
            {
                // Assigning null clears the field; WriteTo then leaves it out of the output.
                localProfile_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as TestProfileRequest);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(TestProfileRequest other)
        {
            // Null never equals an instance; the reference check is a shortcut before comparing
            // the fields.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // object.Equals is true for two nulls, false when only one side is null, and otherwise
            // defers to LocalProfile's own Equals.
            if (!object.Equals(LocalProfile, other.LocalProfile)) return false;
            // Unknown fields count too, so two messages with equal profiles but different unknown
            // data are not equal.
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public override int GetHashCode()
        {
            // Starts at 1 and XORs in each present part, so an empty message hashes to 1; absent
            // parts add nothing, which matches how Equals treats them.
            int hash = 1;
            if (localProfile_ != null) hash ^= LocalProfile.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public override string ToString()
        {
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public void WriteTo(pb::CodedOutputStream output)
        {
            if (localProfile_ != null)
            {
                // Tag 10 is field number 1 with the length-delimited wire type: (1 << 3) | 2 = 10.
                output.WriteRawTag(10);
                // Writes the nested message's length prefix followed by its bytes.
                output.WriteMessage(LocalProfile);
            }
            // Unknown fields go out after the known field, in the form in which they were read.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CalculateSize()
        {
            int size = 0;
            if (localProfile_ != null)
            {
                // One byte for tag 10, plus the length prefix and the body counted by
                // ComputeMessageSize; this must match what WriteTo emits byte for byte.
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(LocalProfile);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public void MergeFrom(TestProfileRequest other)
        {
            // Merging from null changes nothing.
            if (other == null) {
                return;
            }
            // A present nested profile is merged into the existing one field by field instead of
            // replacing it; an absent one leaves this side as it is.
            if (other.localProfile_ != null) {
                if (localProfile_ == null) {
                    localProfile_ = new LocalProfile();
                }
                LocalProfile.MergeFrom(other.LocalProfile);
            }
            // Unknown fields from other are added to this message's set.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            // ReadTag returns 0 at the end of the input, or at the end of the current
            // length-limited message, which ends the loop.
            while ((tag = input.ReadTag()) != 0)
            {
                switch(tag) {
                    default:
                        // Any tag other than 10 is stored raw, so it is written back out
                        // unchanged.
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                    // If field 1 appears more than once, each occurrence is merged into the same
                    // instance, which is protobuf's rule for singular message fields.
                    case 10: {
                        if (localProfile_ == null) {
                            localProfile_ = new LocalProfile();
                        }
                        input.ReadMessage(localProfile_);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Test profile resulting message.
    /// </summary>
    public sealed class TestProfileResponse : pb::IMessage<TestProfileResponse>
    {
        /// <summary>
        /// The response declares no fields, so unknown data is all it carries; serialization, size
        /// and equality depend on this set alone.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public static pb::MessageParser<TestProfileResponse> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Index 3 places this message directly after TestProfileRequest (index 2) in the
            // descriptor's message list.
            get { return ProfilingReflection.Descriptor.MessageTypes[3]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        static readonly pb::MessageParser<TestProfileResponse> _parser = new pb::MessageParser<TestProfileResponse>(() => new TestProfileResponse());

        [global::System.Diagnostics.DebuggerNonUserCode]
        public TestProfileResponse() { }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public TestProfileResponse(TestProfileResponse other) : this()
        {
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public TestProfileResponse Clone()
        {
            return new TestProfileResponse(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as TestProfileResponse);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(TestProfileResponse other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // Two empty responses are equal because object.Equals(null, null) is true.
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public override int GetHashCode()
        {
            // An empty response hashes to 1.
            int hash = 1;
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public override string ToString()
        {
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public void WriteTo(pb::CodedOutputStream output)
        {
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public int CalculateSize()
        {
            int size = 0;
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            // An empty response has size 0, so it serializes to no bytes at all.
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public void MergeFrom(TestProfileResponse other)
        {
            if (other == null) {
                return;
            }
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        public void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Every tag goes to the unknown set, because this message declares no fields to
                // match.
                switch(tag) {
                    default:
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Profiling service with the Echo and TestProfile methods.
    /// </summary>
    public static class Profiling
    {
        /// <summary>
        /// Static initializers run in textual order, so this has to stay above the two method
        /// descriptors that read it.
        /// </summary>
        public static pbr::ServiceDescriptor ServiceDescriptor { get; } = Ixtarex.Rpc.Core.DescriptorHelper.GetServiceDescriptor(ProfilingReflection.Descriptor, "Profiling");

        /// <summary>
        /// Looked up by the name "Echo"; both the server bindings and the client calls route
        /// through this descriptor.
        /// </summary>
        static readonly pbr::MethodDescriptor EchoMethodDesc = Ixtarex.Rpc.Core.DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "Echo");
        
        static readonly pbr::MethodDescriptor TestProfileMethodDesc = Ixtarex.Rpc.Core.DescriptorHelper.GetMethodDescriptor(ServiceDescriptor, "TestProfile");
      

        /// <summary>
        /// Service base for the Profiling rpc service, the service include 2 methods.<br/>
        /// 1. <see cref="EchoAsync"/> This is the built-in test method.<br/>
        /// 2. <see cref="TestProfileAsync"/> Takes a <see cref="LocalProfile"/> in its request.
        /// </summary>
        public class ProfilingBase : grpcex.ServiceBase
        {
            /// <summary>
            /// Registers both methods under the service name. Each binding pairs a descriptor with
            /// an invoker, a stub and a factory that makes an empty request to parse into.
            /// </summary>
            public ProfilingBase() : base(ServiceDescriptor.Name)
            {
                AddMethod(new grpcex.RpcMethodBinding(EchoMethodDesc, EchoInvokerAsync, EchoAsyncStub, () => new EchoRequest()));
                AddMethod(new grpcex.RpcMethodBinding(TestProfileMethodDesc, TestProfileInvokerAsync, TestProfileAsyncStub, () => new TestProfileRequest()));
            }

            /// <summary>
            /// Narrows the untyped request with as and forwards it through the call invoker with
            /// Echo's request and response types; a request of another type arrives as null.
            /// </summary>
            public async global::System.Threading.Tasks.Task<grpc::CallResult<global::Google.Protobuf.IMessage>> EchoInvokerAsync(
                grpcex::ICallInvoker callInvoker, global::Google.Protobuf.IMessage request, grpcex::CallContext context)
            {
                // ConfigureAwait(false) lets the continuation run without returning to the
                // captured synchronization context.
                return await callInvoker.InvokeAsync<EchoRequest, EchoResponse>(request as EchoRequest, context).ConfigureAwait(false);
            }

            public async global::System.Threading.Tasks.Task<global::Google.Protobuf.IMessage> EchoAsyncStub(
                global::Google.Protobuf.IMessage request, grpcex::CallContext context)
            {
                // Dispatches to the virtual handler; without an override, the call fails with
                // NotImplementedException.
                return await EchoAsync(request as EchoRequest, context);
            }

            /// <summary>
            /// Handles the Echo call; must be overridden by the service implementation.
            /// </summary>
            /// <param name="request">The request received from the client.</param>
            /// <param name="context">The context of the server-side call handler being invoked.</param>
            /// <returns>The response to send back to the client (wrapped by a task).</returns>
            public virtual global::System.Threading.Tasks.Task<EchoResponse> EchoAsync(EchoRequest request, grpcex::CallContext context)
            {
                throw new global::System.NotImplementedException("Method not implemented: EchoAsync");
            }

            /// <summary>
            /// Works the same way as EchoInvokerAsync, but with the TestProfile request and
            /// response types.
            /// </summary>
            public async global::System.Threading.Tasks.Task<grpc::CallResult<global::Google.Protobuf.IMessage>> TestProfileInvokerAsync(
                grpcex::ICallInvoker callInvoker, global::Google.Protobuf.IMessage request, grpcex::CallContext context)
            {
                return await callInvoker.InvokeAsync<TestProfileRequest, TestProfileResponse>(request as TestProfileRequest, context).ConfigureAwait(false);
            }

            public async global::System.Threading.Tasks.Task<global::Google.Protobuf.IMessage> TestProfileAsyncStub(
                global::Google.Protobuf.IMessage request, grpcex::CallContext context)
            {
                // Dispatches to TestProfileAsync, which fails unless a service implementation
                // overrides it.
                return await TestProfileAsync(request as TestProfileRequest, context);
            }

            /// <summary>
            /// Handles the TestProfile call given an input <see cref="LocalProfile"/>; must be overridden by the service implementation.
            /// </summary>
            /// <param name="request">The request received from the client.</param>
            /// <param name="context">The context of the server-side call handler being invoked.</param>
            /// <returns>The response to send back to the client (wrapped by a task).</returns>
            public virtual global::System.Threading.Tasks.Task<TestProfileResponse> TestProfileAsync(TestProfileRequest request, grpcex::CallContext context)
            {
                throw new global::System.NotImplementedException("Method not implemented: TestProfileAsync");
            }
        }

        /// <summary>
        /// Profile service client proxy class.
        /// To use it locally, declare a ProfilingClient with a callInvoker and call a service method with a request and optionally a cancellationToken.
        /// The call is asynchronous. Use async/await, task.Wait(), task.WaitAll() or task.WhenAny semantics.
        /// </summary>
        public class ProfilingClient : grpc::Client.ClientBase
        {
            /// <summary>
            /// The given call invoker performs every call; this class only chooses the descriptor
            /// and unwraps the result.
            /// </summary>
            public ProfilingClient(grpc::Client.ICallInvoker callInvoker) : base(callInvoker)
            {
            }

            public global::System.Threading.Tasks.Task<EchoResponse> EchoAsync(EchoRequest request,
                global::System.Threading.CancellationToken cancellationToken)
            {
                // Shortcut overload that uses default CallOptions and passes the token through.
                return EchoAsync(request, new grpc::CallOptions(), cancellationToken);
            }

            public async global::System.Threading.Tasks.Task<EchoResponse> EchoAsync(EchoRequest request,
                grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
            {
                // Awaits the call result and returns only its Message.
                return (await CallInvoker.InvokeAsync<EchoRequest, EchoResponse>(request, 
                    new grpc::Client.CallContext(EchoMethodDesc, callOptions, cancellationToken))).Message;
            }

            public global::System.Threading.Tasks.Task<TestProfileResponse> TestProfileAsync(TestProfileRequest request,
                global::System.Threading.CancellationToken cancellationToken)
            {
                // Shortcut overload that uses default CallOptions and passes the token through.
                return TestProfileAsync(request, new grpc::CallOptions(), cancellationToken);
            }

            public async global::System.Threading.Tasks.Task<TestProfileResponse> TestProfileAsync(TestProfileRequest request,
                grpc::CallOptions callOptions, global::System.Threading.CancellationToken cancellationToken)
            {
                // Builds the context from TestProfileMethodDesc and returns only the Message of
                // the call result.
                return (await CallInvoker.InvokeAsync<TestProfileRequest, TestProfileResponse>(request, 
                    new grpc::Client.CallContext(TestProfileMethodDesc, callOptions, cancellationToken))).Message;
            }
        }
    }
}
