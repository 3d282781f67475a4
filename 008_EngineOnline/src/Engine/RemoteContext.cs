using Ixtarex;
using Ixtarex.ECL;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine
{
    /// <summary>
    /// Synchronization for requesting responses to existing RPC functions
    /// </summary>
    public class RemoteRequestContext
    {        
        /// <summary>
        /// Caller file, member and line are filled in by the compiler, so call sites pass only
        /// component and name; they end up in the LogContext and in the ShouldInvoke check.
        /// </summary>
        public RemoteRequestContext(Component component, string name, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            this.component = component;
            Name = name;
            File = file;
            Member = member;
            Line = line;
            // The method id is a hash of Name, so both ends must use the same name string for a
            // request to match its handler.
            MethodId = HashSum.ComputeHash(Name).Value;
            // Defaults to the world's token, so shutting down the world cancels every pending
            // request unless a caller replaces it.
            CancellationToken = component.World.CancellationToken;
        }

        /// <summary>
        /// Time in ms after remote request gets cancelled
        /// </summary>
        public int TimeoutMS { get; set; } = 10000;

        /// <summary>
        /// Request can be added to queue so that we do not invoke a request unless it is allowed
        /// </summary>
        public bool Queueable { get; set; } = true;

        /// <summary>
        /// Whether the User is allowed to invoke a remote call (i.e. if it is remote, or first on server with update order)
        /// </summary>
        public bool ShouldInvoke
        {
            get { return RemoteUtil.ShouldInvoke(component, MethodId, File, Member, Line); }
        }

        public LogContext LogContext
        {
            get
            {
                return new LogContext("RemoteRequest", new
                {
                    Name = Name,
                    File = File,
                    Member = Member,
                    Line = Line,
                    MethodId = MethodId
                });
            }
        }

        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Registers the request once, then sends it and awaits the response, retrying only for
        /// guaranteed RPCs while the level is unchanged. Timeout, world cancellation and failure
        /// responses all end up as exceptions.
        /// </summary>
        public async Task<object> InvokeAsync(params object[] args)
        {
            var synchronization = component.World.GetSynchronization_Atlas();

            // The id is kept across retries so that a late response to any attempt still matches
            // this request.
            var id = synchronization.AddRequest(this);
            var rpc = new RPC(MethodId, component, args);

            int numTries = 0;
            // The level UID is taken before the first send. A different value later means the
            // synchronization state was reset, so the request is neither retried nor removed.
            var uid = synchronization.LevelUID;

            while (true)
            {
                // A fresh completion source is needed for each attempt, because one that was
                // cancelled or faulted cannot complete again.
                tcs = new TaskCompletionSource<Response>();
                // The linked source fires on either the caller's token or the per-attempt timeout.
                // Disposing it at the end of each attempt stops an old timer from cancelling the
                // next try.
                using (var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken))
                {
                    cancellationSource.CancelAfter(new AsyncTimeout(TimeoutMS));
                    try
                    {
                        // Cancellation only completes the awaited task as cancelled. The
                        // registration is disposed before a retry so it cannot touch the next
                        // attempt's completion source.
                        using (cancellationSource.Token.Register(() => tcs.TrySetCanceled()))
                        {
                            new RemoteCallContext(synchronization, Queueable, "SendRequest").Invoke(rpc, id);

                            // A Failed response faults this task and a Cancelled one cancels it,
                            // so both throw here and go to the catch below.
                            var response = await tcs.Task;

                            if (response.Result == Response.ResponseCode.Cancelled || tcs.Task.IsCanceled)
                            {
                                throw new TaskCanceledException("Remote request " + Name + " cancelled");
                            }

                            if (response.Result != Response.ResponseCode.Success || tcs.Task.IsFaulted)
                            {
                                throw new InvalidOperationException("Remote request " + Name + " failed");
                            }

                            return response.Value;
                        }
                    }
                    catch (Exception e)
                    {
                        //if we're on the same level (did not teleport)
                        if (uid == synchronization.LevelUID)
                        {
                            // if we failed, did we attempt to reconnect and reinvoke it guaranteed?
                            if (rpc.Guaranteed && await synchronization.RequestShouldContinue(this, e, numTries++))
                            {
                                // make sure the request is still there
                                synchronization.AddRequest(this, id);
                                // The retry reuses the same rpc object and id; numTries was
                                // already incremented in the condition above.
                                continue;
                            }

                            // remove request
                            synchronization.RemoveRequest(id);
                        }

                        // A bare throw keeps the original exception and stack trace for the
                        // caller.
                        throw;
                    }
                }
            }
        }

        private Component component;

        public string Name { get; private set; }
        public string File { get; private set; }
        public string Member { get; private set; }
        public int Line { get; private set; }

        public int MethodId { get; private set; }

        public struct Response
        {
            public Response(ResponseCode result, object value = null, uint id = 0)
            {
                Result = result;
                Value = value;
                Id = id;
            }

            public enum ResponseCode
            {
                Success = 0,
                Failed = 1,
                Cancelled = 2
            }

            public ResponseCode Result { get; private set; }

            public object Value { get; private set; }

            public uint Id { get; private set; }

            public LogContext LogContext
            {
                get
                {
                    return new LogContext("RemoteRequest.Response", new
                    {
                        Result = Result,
                        Value = Value,
                        Id = Id
                    });
                }
            }
        }

        /// <summary>
        /// TrySetCanceled does nothing if a response already completed the task, so a late Cancel
        /// is harmless.
        /// </summary>
        public void Cancel()
        {
            tcs.TrySetCanceled();
        }

        /// <summary>
        /// IsExecutingRPC is cleared before the task completes, because continuations of the
        /// awaiting InvokeAsync may run inline and must see it cleared.
        /// </summary>
        public void SetResponse(Response response)
        {
            component.World.GetSynchronization_Atlas().IsExecutingRPC = false;
            if (response.Result == Response.ResponseCode.Success)
            {
                tcs.TrySetResult(response);
            }
            else if (response.Result == Response.ResponseCode.Failed)
            {
                // The response value is used as the error text and may be null.
                tcs.TrySetException(new RemoteRequestException(response.Value?.ToString()));
            }
            else
            {
                // Cancelled and any unknown result code both cancel the waiting request.
                tcs.TrySetCanceled();
            }
        }
        private TaskCompletionSource<Response> tcs;
    }

    /// <summary>
    /// Context for synchronizing CDKs. A context object is created through Atlas and allows calling RemoteCalls.
    /// Not threadsafe.
    /// </summary>
    public struct RemoteCallContext
    {
        /// <summary>
        /// This is a struct that copies its settings on construction. It holds no send state, so
        /// each Invoke builds its RPC anew.
        /// </summary>
        public RemoteCallContext(Component component, 
            bool queue, 
            string name, 
            bool isCommand = false, 
            [CallerFilePath] string file = "", 
            [CallerMemberName]string member = "", 
            [CallerLineNumber] int line = 0)
        {
            this.component = component;
            this.name = name;
            this.file = file;
            this.member = member;
            this.line = line;
            methodId = HashSum.ComputeHash(name).Value;
            this.queue = queue;
            this.isCommand = isCommand;
        }

        public LogContext LogContext
        {
            get
            {
                return new LogContext("RemoteCall", new
                {
                    Name = name,
                    File = file,
                    Member = member,
                    Line = line,
                    MethodId = methodId
                });
            }
        }

        /// <summary>
        /// ShouldInvoke allows to detect if this method should be invoked and let the call detect if the call is remote and needs
        /// packets to be sent. This somewhat helps reduce code overhead and code readability. 
        ///  
        /// ouput parameters 
        ///  
        /// local:  
        /// if (context.ShouldInvoke) function(); else return; 
        /// =  
        /// if(!ShouldInvoke) return;  
        ///      
        /// server:  
        /// will verify if isCommand and if not indirectly invokes function(); this is guaranteed by the server 
        /// </summary> 
        public bool ShouldInvoke
        {
            get { return ShouldInvokeCall; }
        }

        private bool ShouldInvokeCall
        {
            get { return RemoteUtil.ShouldInvoke(component, methodId); }
        }

        /// <summary>
        /// Invokes a method, when sent on queue, futher control over InvokeCall with RemoteSource
        /// </summary>
        public void Invoke(params object[] args)
        {
            InvokeCall(args);
        }

        /// <summary>
        /// Merged CheckAndInvoke function 
        /// if(ShouldInvoke) Invoke(args) 
        /// args should be an empty parameter "new Type[]" if nothing needs to be sent 
        /// </summary>
        public bool CheckAndInvoke(params object[] args)
        {
            var shouldInvoke = ShouldInvoke;

            if (shouldInvoke)
            {
                Invoke(args);
            }

            return shouldInvoke;
        }

        /// <summary>
        /// Nothing is sent or queued when the world is missing or not running, or when it has no
        /// synchronization component.
        /// </summary>
        void InvokeCall(RemoteSource source, params object[] args)
        {
            SynchronizationComponent synchronization = component.World?.GetSynchronization_Atlas();

            if(component.World != null && synchronization != null && component.World.IsRunning)
            {
                var rpc = new RPC(methodId, component, args);

                if (synchronization.IsClient)
                {
                    // The stamp falls back to 0 when the client has no current link or connection.
                    synchronization.LastRPCTimestamp = component.World.GetClient_Atlas().CurrentClientLink?.Connection?.ServerTime.Ticks ?? 0;
                }


                // Queued RPCs return here. Their send is decided later by the synchronization
                // queue, together with the given source.
                if(queue)
                {
                    synchronization.QueueRPC(rpc, source);
                    return;
                }
                else
                {
                    // The RPC is written into the packet even when the send below is skipped.
                    var packet = synchronization.GetRPCNetworkPacket(rpc, source?.Channel);
                    packet.BitStream.Write(rpc);

                    // when locked we can't send RPCs during updates, we will send them later when the lock is disabled
                    // it's a bit ugly though because we're locking sends and not queueing them to be sent, meaning the 
                    // WriteData function in the subclass can't write anything to the packet, since it won't send the packet
                    // at all. Not sure what are the implications if we queue it to send. Sending it would speed things up.
                    if(!synchronization.SendRPCOncePerUpdate)
                    {
                        // An explicit source always uses its own channel. Otherwise reliable RPCs
                        // go over TCP and the rest over UDP.
                        if (source != null)
                            synchronization.SendPacket(packet, source.Channel);
                        else
                            synchronization.SendPacket(packet, rpc.Reliable ? TransportProtocol.TCP : TransportProtocol.UDP);
                    }
                }
            }
        }

        public void InvokeFor(IChannel channel, params object[] args)
        {
            InvokeCall(new RemoteSource(channel), args);
        }

        void InvokeCall(params object[] args)
        {
            InvokeCall(null, args);
        }

        private Component component;
        private string name;
        private int methodId;
        private bool queue;
        private bool isCommand;
        private string file;
        private string member;
        private int line;
    }

    public static class ServerTimeEx
    {
        /// <summary>
        /// A server returns its own UTC clock. A client waits for a link and throws
        /// TaskCanceledException if that link has no connection.
        /// </summary>
        public async static Task<DateTime> GetServerTime_Atlas(this World world, CancellationToken ct)
        {
            if (world.IsServer_Atlas())
            {
                return DateTime.UtcNow;
            }

            var currentLink = await world.GetClient_Atlas().GetCurrentClientLinkAsync(ct);

            ct.ThrowIfCancellationRequested();

            if (currentLink.Connection != null)
            {
                return currentLink.Connection.ServerTime;
            }

            throw new TaskCanceledException();
        }

        /// <summary>
        /// The non-waiting form returns null when the client has no link or connection yet.
        /// </summary>
        public static DateTime? GetServerTime_Atlas(this World world)
        {
            if (world.IsServer_Atlas())
            {
                return DateTime.UtcNow;
            }
            var currentLink = world.GetClient_Atlas().CurrentClientLink;
            return currentLink?.Connection?.ServerTime;
        }
    }
}
