/*
 * Decides whether a call to a method marked Remote should go over the network and, if so, sends
 * it. RemoteUtil.ShouldInvoke compares the attribute's callee with the current environment.
 * RemoteCallContext either queues the call on the synchronization component or writes it into a
 * packet and sends it. RemoteRequestContext sends a request through the synchronization
 * component's SendRequest RPC and awaits a Response, which SetResponse or Cancel complete.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using EngineOnline.Engine;

namespace Ixtarex.Engine {
    internal static class RemoteUtil {
        internal static bool ShouldInvoke( Component component, int methodId, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0 ) {

            if ( component == null ) {
                // A null component means the context was not built through the component extension
                // methods named in the message.
                throw new InvalidRemoteContextException( "RemoteContext should be created using the component extension method : this.RemoteCall() or this.RemoteRequest() for remote method", "" );
            }

            var sync = component.World?.GetSynchronization();
            if ( sync != null ) {
                bool pass = false;
                RPCInfo rpc = SynchronizationComponent.GetRPC( methodId, component.GetType() );

                RemoteAttribute rpcAttributes = rpc.RemoteAttribute;
                if ( rpcAttributes == null )
                    throw new RemoteAttributeMissingException( rpc.MethodInfo.Name );

                // The environment counts as Server on a server world or whenever the
                // synchronization component is not a server slave. Only a non-server world with a
                // slave synchronization component counts as ServerSlave.
                RemoteAttribute.Permission currentEnv = ( component.World.IsServer() || !sync.IsServerSlave ? RemoteAttribute.Permission.Server : RemoteAttribute.Permission.ServerSlave );

                // The method is meant to run exactly here, so it is not forwarded.
                if ( rpcAttributes.Callee == currentEnv )
                    return false;

                // Forwarding needs the application's world running, no RPC executing, and a
                // synchronization component acting as server or server slave.
                pass = GameApplication.Instance.World.IsRunning
                    && !sync.IsExecutingRPC
                    && ( sync.IsServer || sync.IsServerSlave );

                // If the callee flags do not include the current environment at all, the call is
                // forwarded even when the checks above failed.
                if ( !pass && !rpcAttributes.Callee.HasFlag( currentEnv ) )
                    pass = true;

                if ( pass && !component.World.IsServer() ) {
                    // An offline client never forwards.
                    if ( component.World.GetClient()?.CurrentClientMode == ClientComponent.ClientMode.Offline )
                        pass = false;
                }

                return pass;
            }
            return false;
        }
    }
    public class RemoteRequestContext {
        private TaskCompletionSource<Response> tcs;
        private Component component;

        internal RemoteRequestContext( Component component, string name, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0 ) {
            this.component = component;

            Name = name;
            File = file;
            Member = member;
            Line = line;
            // Hashed the same way as in RPC and RemoteCallContext, so the ids agree.
            MethodId = HashSum.ComputeHash( Name ).Value;
            CancellationToken = component.World.CancellationToken;
        }

        public string Name { get; private set; }
        public string File { get; private set; }
        public string Member { get; private set; }
        public int Line { get; private set; }

        public int MethodId { get; private set; }

        public CancellationToken CancellationToken { get; set; }

        public bool ShouldInvoke => RemoteUtil.ShouldInvoke( component, MethodId, File, Member, Line );

        /// <summary>
        /// In milliseconds: a request with no answer is cancelled after ten seconds by default.
        /// </summary>
        public int TimeoutMS { get; set; } = 10000;

        public bool Queueable { get; set; } = true;

        internal void Cancel() {
            tcs.TrySetCanceled();
        }

        internal void SetResponse( Response response ) {
            // Cleared before the task is completed, so code resumed by the completion already sees
            // the flag off.
            component.World.GetSynchronization().IsExecutingRPC = false;

            // Success completes the awaiting InvokeAsync with the response. Failed faults it with
            // a RemoteRequestException carrying the text of the value, and any other code cancels
            // it.
            if ( response.Result == Response.ResponseCode.Success )
                tcs.TrySetResult( response );
            else if ( response.Result == Response.ResponseCode.Failed )
                tcs.TrySetException( new RemoteRequestException( response.Value?.ToString() ) );
            else
                tcs.TrySetCanceled();
        }

        public async Task<object> InvokeAsync( params object[] args ) {
            // Created before the request is registered and sent, so an early response finds a task
            // to complete. Each call replaces the field, so SetResponse and Cancel act on the
            // latest request.
            tcs = new TaskCompletionSource<Response>();


            using ( var cts = CancellationTokenSource.CreateLinkedTokenSource( CancellationToken ) ) {
                // A timeout or cancellation of the world's token cancels the task; both are
                // disposed when the using blocks end.
                using ( var ctr = cts.Token.Register( () => { tcs.TrySetCanceled(); return; } ) ) {
                    cts.CancelAfter( ( TimeSpan )new AsyncTimeout( TimeoutMS ) );
                    var sync = component.World.GetSynchronization();
                    // Registers this context with the synchronization component, which returns the
                    // id sent along with the request.
                    uint id = sync.AddRequest( this );
                    var rpc = new RPC( MethodId, component, args );
                    // The request travels as the synchronization component's SendRequest RPC, with
                    // the inner RPC and id as its arguments. Queueable decides whether it is
                    // queued or sent at once.
                    new RemoteCallContext( sync, Queueable, "SendRequest" ).Invoke( rpc, id );
                    // Awaiting a cancelled task throws TaskCanceledException and a faulted one
                    // rethrows its RemoteRequestException, so only successful responses get past
                    // this line.
                    var resp = await tcs.Task;
                    if ( resp.Result == Response.ResponseCode.Cancelled || tcs.Task.IsCanceled ) {
                        throw new TaskCanceledException( $"Remote request {Name} cancelled" );
                    }

                    if ( resp.Result != Response.ResponseCode.Success || tcs.Task.IsFaulted ) {
                        throw new InvalidOperationException( $"Remote request {Name} failed" );
                    }

                    return resp.Value;
                }
            }
        }
        public struct Response {
            public enum ResponseCode {
                Success,
                Failed,
                Cancelled
            }

            /// <summary>
            /// Value defaults to null and Id to 0.
            /// </summary>
            public Response( ResponseCode result, object value = null, uint id = 0 ) {
                Result = result;
                Value = value;
                Id = id;
            }
            public ResponseCode Result { get; private set; }
            public object Value { get; private set; }
            public uint Id { get; private set; }
        }
    }

    public struct RemoteCallContext {
        private Component component;

        private string name;
        private int methodId;

        private bool queue;
        private bool isCommand;

        private string file;
        private string member;
        private int line;

        internal RemoteCallContext( Component component, bool queue, string name, bool isCommand = false, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0 ) {
            this.component = component;
            this.name = name;
            this.file = file;
            this.member = member;
            this.line = line;
            methodId = HashSum.ComputeHash( name ).Value;
            this.queue = queue;
            this.isCommand = isCommand;
        }

        public bool ShouldInvoke => ShouldInvokeCall;

        private bool ShouldInvokeCall => RemoteUtil.ShouldInvoke( component, methodId );

        public void Invoke( params object[] args ) {
            InvokeCall( args );
        }

        public bool CheckAndInvoke( params object[] args ) {
            // Returns the ShouldInvoke verdict; when it is false nothing is sent.
            var ret = ShouldInvoke;
            if ( ret ) {
                Invoke( args );
            }
            return ret;
        }

        private void InvokeCall( RemoteSource source, params object[] args ) {
            var sync = component.World?.GetSynchronization();

            // With no world, no synchronization component or a stopped world the call silently
            // does nothing.
            if ( component.World != null && sync != null && component.World.IsRunning ) {
                var queueRpc = new RPC( methodId, component, args );

                // Clients record the server time in ticks, or 0 when any link in that chain is
                // missing.
                if ( sync.IsClient )
                    sync.LastRPCTimestamp = component.World?.GetClient().CurrentClientLink?.Connection?.ServerTime.Ticks ?? 0;

                // Queued calls are handed over with their source and are not sent from here.
                if ( queue ) {
                    sync.QueueRPC( queueRpc, source );
                    return;
                }

                NetworkPacket packet = sync.GetRPCNetworkPacket( queueRpc, source?.Channel );
                packet.BitStream.Write( queueRpc );

                // With SendRPCOncePerUpdate set, the packet is built but not sent here. Targeted
                // calls go to the source channel; the others pick reliable or unreliable transport
                // from the RPC's Reliable flag.
                if ( !sync.SendRPCOncePerUpdate ) {
                    if ( source != null )
                        sync.SendPacket( packet, source.Channel );
                    else
                        sync.SendPacket( packet, queueRpc.Reliable ? Ixtarex.Engine.TransportProtocol.Reliable : Ixtarex.Engine.TransportProtocol.Unreliable );
                }
            }
        }

        public void InvokeFor( IChannel channel, params object[] args ) {
            // Targets a single channel by wrapping it as the call's source.
            InvokeCall( new RemoteSource( channel ), args );
        }

        private void InvokeCall( params object[] args ) {
            InvokeCall( null, args );
        }
    }

    public class RemoteRequestException : Exception {
        public RemoteRequestException( string message ) : base( message ) { }
    }
}
