/*
 * Sends JSON requests over the socket's Anubis message channel and matches each one to the next
 * message that arrives. Before anything is sent, each receive puts a TaskCompletionSource in a
 * FIFO queue, and the message handler completes the oldest one still pending. Login first connects
 * and reads the nonce from the connection response. It then sends a login request carrying either
 * an encrypted access token or, on the FakeNonce path, the session's credential and fed id. Errors
 * surface as AnubisRequestFailedException and receive timeouts as AnubisRequestTimeoutException,
 * while caller cancellation propagates as OperationCanceledException.
 */
using EngineOnline.OnlinePlatform;
using EngineOnline.OnlinePlatform.Lobby;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine {
    /// <summary>
    /// Raised for invalid arguments, unparsable messages and responses whose success flag is not
    /// true; Request and Response are null when the failure happened before either existed, and
    /// Reason is always "Failed".
    /// </summary>
    public class AnubisRequestFailedException : Exception, IAnubisRequestException {
        public AnubisRequestFailedException(string message, JObject response = null, JObject request = null, Exception innerException = null) : base(message, innerException) {
            Response = response;
            Request = request;
            Reason = "Failed";
        }

        public JObject Request { get; private set; }
        public JObject Response { get; private set; }
        public string Reason { get; private set; }
    }

    /// <summary>
    /// Derives from TimeoutException, so handlers written for plain timeouts also catch it; Reason
    /// is always "Timeout".
    /// </summary>
    public class AnubisRequestTimeoutException : TimeoutException, IAnubisRequestException {
        public AnubisRequestTimeoutException(string message, JObject response = null, JObject request = null, Exception innerException = null) : base(message, innerException) {
            Response = response;
            Request = request;
        }

        public JObject Request { get; private set; }
        public JObject Response { get; private set; }
        public string Reason => "Timeout";
    }

    public class AnubisClientSocket : TcpSocket {
        private Session Session { get; set; }
        private readonly int ReceiveTimeoutMS = 10000;   // milliseconds
        /// <summary>
        /// Waiters in the order they were registered; an entry already completed by timeout or
        /// cancellation stays queued until OnAnubisMessageReceived dequeues and skips it.
        /// </summary>
        protected readonly ConcurrentQueue<TaskCompletionSource<ArraySegment<byte>>> AnubisMessageQueue = new ConcurrentQueue<TaskCompletionSource<ArraySegment<byte>>>();

        public AnubisClientSocket(Session session) : base() {
            Session = session;
            AnubisMessageReceived += OnAnubisMessageReceived;
        }

        ~AnubisClientSocket() {
            AnubisMessageReceived -= OnAnubisMessageReceived;
        }

        public async Task<JObject> Login(string host, int port, RoomUser user, CancellationToken ct) {
            if (string.IsNullOrEmpty(host)) {
                throw new AnubisRequestFailedException("Invalid host.");
            }

            if (user == null) {
                throw new AnubisRequestFailedException("Invalid room user.");
            }

            var connectResponse = await ConnectToAnubis(host, port, ct);
            ct.ThrowIfCancellationRequested();

            // The connection response is expected to carry a "nonce" field, which decides between
            // the token path and the FakeNonce path in the login overload below.
            var nonce = connectResponse["nonce"].ToString();

            var loginResponse = await Login(nonce, user, ct);
            ct.ThrowIfCancellationRequested();

            return loginResponse;
        }

        /// <summary>
        /// The receive is registered before the send, so a reply that arrives immediately already
        /// has a waiter; otherwise the handler would find an empty queue and the reply would be
        /// lost. A response is accepted only when SafeGetBool reads "success" as true.
        /// </summary>
        public async Task<JObject> SendAnubisRequest(JObject request, CancellationToken ct) {
            var asyncReceive = AsyncAnubisMessageReceive(ct);
            SendAnubisMessage(request);
            var response = await asyncReceive;
            ct.ThrowIfCancellationRequested();
            if (!response.SafeGetBool("success")) {
                throw new AnubisRequestFailedException("Received error from Anubis.", response, request);
            }
            return response;
        }

        protected async Task<JObject> ConnectToAnubis(string host, int port, CancellationToken ct) {
            // Registered before connecting because the peer may send its connection message as
            // soon as the link opens; AnubisServerSocket sends its "create connection" message
            // from its constructor.
            var asyncReceive = AsyncAnubisMessageReceive(ct);
            await ConnectAsync(host, port, ct);
            ct.ThrowIfCancellationRequested();
            var connectResponse = await asyncReceive;
            ct.ThrowIfCancellationRequested();
            return connectResponse;
        }

        protected async Task<JObject> Login(string nonce, RoomUser user, CancellationToken ct) {
            // The token stays empty unless a real nonce arrived and a session exists; a
            // game-server session asks for the "lobby_admin" scope, and any other session asks for
            // "lobby".
            var encryptedToken = "";
            if (nonce != "FakeNonce" && Session != null) {
                encryptedToken = await Session.EncryptedAccessToken(nonce, Session.IsGameServer ? "lobby_admin" : "lobby", ct);
                ct.ThrowIfCancellationRequested();
            }

            var json = LobbyApi.Login(encryptedToken, user);
            // "FakeNonce" is the nonce AnubisServerSocket sends, and that class reads "credential"
            // and "fed_id" from the login message in place of a token.
            if (nonce == "FakeNonce") {
                json["credential"] = Session.Credential.ToString();
                json["fed_id"] = Session.FedId.Username;
            }

            return await SendAnubisRequest(json, ct);
        }

        /// <summary>
        /// The linked source combines caller cancellation with the ReceiveTimeoutMS limit. Either
        /// one completes the waiter with a default segment instead of faulting it, and
        /// ThrowIfCancellationRequested then turns that into an exception. Example: with no message
        /// for 10000 ms, the linked token cancels and ct is still clear, so an
        /// AnubisRequestTimeoutException is thrown. If ct itself was cancelled, the original
        /// OperationCanceledException is rethrown.
        /// </summary>
        protected async Task<JObject> AsyncAnubisMessageReceive(CancellationToken ct) {
            var tcs = new TaskCompletionSource<ArraySegment<byte>>();
            AnubisMessageQueue.Enqueue(tcs);
            using (var timeoutCTS = CancellationTokenSource.CreateLinkedTokenSource(ct))
            using (var callback = timeoutCTS.Token.Register(() => tcs.TrySetResult(default(ArraySegment<byte>)))) {
                timeoutCTS.CancelAfter(new AsyncTimeout(ReceiveTimeoutMS));
                await tcs.Task;
                try {
                    timeoutCTS.Token.ThrowIfCancellationRequested();
                    var result = tcs.Task.Result;
                    string message = new string(Encoding.UTF8.GetChars(result.Array, result.Offset, result.Count));
                    return Json.LoadObject(message);
                } catch (JsonReaderException e) {
                    throw new AnubisRequestFailedException("Failed to parse message from Anubis", innerException: e);
                } catch (OperationCanceledException e) {
                    if (ct.IsCancellationRequested) {
                        throw;
                    }

                    throw new AnubisRequestTimeoutException($"Receive message from Anubis timeout after {ReceiveTimeoutMS}(ms).", innerException: e);
                }
            }
        }

        /// <summary>
        /// Copies the bytes into a new array, so the waiter's segment does not share the event's
        /// buffer. Waiters whose TrySetResult fails were already finished by a timeout or
        /// cancellation and are discarded. The first waiter that accepts takes the message, and
        /// with no live waiter the message is dropped.
        /// </summary>
        protected void OnAnubisMessageReceived(object sender, ItemEventArgs<ArraySegment<byte>> e) {
            var msg = new ArraySegment<byte>(e.Item.ToArray());
            while (AnubisMessageQueue.TryDequeue(out TaskCompletionSource<ArraySegment<byte>> tcs)) {
                if (tcs.TrySetResult(msg)) {
                    break;
                }
            }
        }
    }
}
