/*
 * Client side of the Anubis JSON control channel: connects to a host, waits for the greeting that
 * holds a nonce, then sends a login request and returns the reply. Each pending read puts a
 * TaskCompletionSource in a FIFO queue before the matching send, and the message handler completes
 * the oldest waiter still pending, so replies pair with waiters by arrival order. Reads end after
 * ReceiveTimeoutMS unless the caller's token cancels first, and failures surface as the Anubis
 * exception types.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.Lobby;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    public class AnubisClientSocket : TcpSocket
    {
        Session Session { get; set; }
        int ReceiveTimeoutMS = 10000;

        /// <summary>
        /// Pending receivers in request order; a waiter ended by timeout is already completed, so
        /// the handler skips past it.
        /// </summary>
        protected readonly ConcurrentQueue<TaskCompletionSource<ArraySegment<byte>>> AnubisMessageQueue = new ConcurrentQueue<TaskCompletionSource<ArraySegment<byte>>>();

        public AnubisClientSocket(Session session)
            : base(null)
        {
            Session = session;

            AnubisMessageReceived += OnAnubisMessageReceived;
        }

        ~AnubisClientSocket()
        {
            AnubisMessageReceived -= OnAnubisMessageReceived;
        }

        public async Task<JObject> Login(string host, int port, RoomUser user, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new AnubisRequestFailedException("Invalid host.");
            }

            if (user == null)
            {
                throw new AnubisRequestFailedException("Invalid room user.");
            }

            var response = await ConnectToAnubis(host, port, ct);
            ct.ThrowIfCancellationRequested();

            // The nonce from the connection greeting feeds the second phase of the handshake.
            response = await Login(response["nonce"].ToString(), user, ct);
            ct.ThrowIfCancellationRequested();

            return response;
        }

        public async Task<JObject> SendAnubisRequest(JObject request, CancellationToken ct)
        {
            // The receive is queued before sending so a quick reply always finds a waiter;
            // otherwise the handler would dequeue nothing and the message would be dropped.
            var asyncReceive = AsyncAnubisMessageReceive(ct);

            SendAnubisMessage(request);

            var response = await asyncReceive;
            ct.ThrowIfCancellationRequested();

            // A reply whose success field is not true raises an exception carrying both the
            // request and the response.
            if (!response.SafeGetBool("success"))
            {
                throw new AnubisRequestFailedException("Received error from Anubis.", response, request);
            }

            return response;
        }

        protected async Task<JObject> ConnectToAnubis(string host, int port, CancellationToken ct)
        {
            // Same ordering as SendAnubisRequest: the greeting is sent by the peer on connect, so
            // the waiter must exist before connecting.
            var asyncReceive = AsyncAnubisMessageReceive(ct);

            await ConnectAsync(host, port, ct);
            ct.ThrowIfCancellationRequested();

            var response = await asyncReceive;
            ct.ThrowIfCancellationRequested();

            return response;
        }

        protected async Task<JObject> Login(string nonce, RoomUser user, CancellationToken ct)
        {
            var encryptedNonce = "";

            // FakeNonce is the nonce AnubisServerSocket sends, and for it no encrypted token is
            // fetched. Instead the raw credential and fed_id are attached, which is what that
            // server reads in its login case.
            if (nonce != "FakeNonce" && Session != null)
            {
                // The role requested depends on Session.IsGameServer: lobby_admin for game
                // servers, lobby otherwise.
                encryptedNonce = await Session.EncryptedAccessToken(nonce, Session.IsGameServer ? "lobby_admin" : "lobby", ct);
                ct.ThrowIfCancellationRequested();
            }

            var login = LobbyApi.Login(encryptedNonce, user);
            if (nonce == "FakeNonce")
            {
                login["credential"] = Session.Credential.ToString();
                login["fed_id"] = Session.FedId.Username;
            }

            return await SendAnubisRequest(login, ct);
        }

        protected async Task<JObject> AsyncAnubisMessageReceive(CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<ArraySegment<byte>>();

            AnubisMessageQueue.Enqueue(tcs);

            using (var timeoutCTS = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // The linked source fires on caller cancellation or when the timeout elapses,
                // whichever comes first.
                timeoutCTS.CancelAfter((TimeSpan)new AsyncTimeout(ReceiveTimeoutMS));

                // Cancellation completes the task with an empty segment instead of faulting it, so
                // the await returns normally and the token check below separates a timeout from
                // real data.
                using (var callback = timeoutCTS.Token.Register(() => tcs.TrySetResult(default(ArraySegment<byte>))))
                {
                    await tcs.Task;

                    try
                    {
                        timeoutCTS.Token.ThrowIfCancellationRequested();

                        var data = tcs.Task.Result;
                        var jsonString = new string(Encoding.UTF8.GetChars(data.Array, data.Offset, data.Count));

                        return Json.LoadObject(jsonString);
                    }
                    catch (JsonReaderException ex)
                    {
                        throw new AnubisRequestFailedException("Failed to parse message from Anubis", null, null, ex);
                    }
                    catch (OperationCanceledException ex)
                    {
                        // When only the timeout fired and the caller's token is still live, a
                        // timeout exception is raised; a caller cancellation is rethrown
                        // unchanged.
                        if (!ct.IsCancellationRequested)
                        {
                            throw new AnubisRequestTimeoutException($"Receive message from Anubis timeout after {ReceiveTimeoutMS}(ms).", null, null, ex);
                        }

                        throw;
                    }
                }
            }
        }

        protected void OnAnubisMessageReceived(object sender, ItemEventArgs<ArraySegment<byte>> e)
        {
            TaskCompletionSource<ArraySegment<byte>> tcs;
            while (AnubisMessageQueue.TryDequeue(out tcs))
            {
                // The bytes are copied into a new array, so the completed waiter owns its data
                // apart from the event's segment.
                var data = new ArraySegment<byte>(e.Item.ToArray());
                // TrySetResult fails for waiters already completed by timeout. Those are dropped
                // and the next one is tried, and the message is discarded if none remain.
                if (tcs.TrySetResult(data))
                {
                    break;
                }
            }
        }
    }
}
