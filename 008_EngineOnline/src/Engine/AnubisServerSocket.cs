/*
 * Wraps an ITcpSocket and answers the Anubis handshake itself, so a client can log in without a
 * separate service. The constructor immediately sends a "create connection" message with nonce
 * "FakeNonce". A "login" message records the credential and fed id, and a "connect game" message
 * marks the client connected and raises Connected. Every other Anubis message and every socket
 * event is re-raised with this object as the sender, and transport calls pass straight through to
 * the wrapped socket. WaitForClientConnection keeps pumping Update until "connect game" arrives.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine {

    public class AnubisServerSocket : ITcpSocket {
        private ITcpSocket socket;
        public Credential Credential { get; protected set; }
        public string FedId { get; protected set; }

        public int Available => socket.Available;
        public int BytesToSend => socket.BytesToSend;
        /// <summary>
        /// Reports the handshake state set by "connect game" and cleared on disconnect, not the
        /// wrapped socket's own connection state.
        /// </summary>
        public bool IsConnected => ConnectedToClient;

        public bool PollWrite(int microseconds) => socket.PollWrite(microseconds);
        public TransportProtocol TransportProtocol => socket.TransportProtocol;

        public EndPoint LocalEndPoint => socket.LocalEndPoint;
        public EndPoint RemoteEndPoint => socket.RemoteEndPoint;

        public event ItemEventHandler<ArraySegment<byte>> DataReceived;
        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler DisconnectionDetected;
        public event EventHandler SendBufferEmpty;
        public event ItemEventHandler<ArraySegment<byte>> ControlMessageReceived;
        public event ItemEventHandler<ArraySegment<byte>> AnubisMessageReceived;

        private bool ConnectedToClient = false;
        private readonly ConcurrentQueue<TaskCompletionSource<byte[]>> asyncReceive = new ConcurrentQueue<TaskCompletionSource<byte[]>>();

        public AnubisServerSocket(ITcpSocket socket) {
            this.socket = socket;
            this.socket.DataReceived += Socket_DataReceived;
            this.socket.ControlMessageReceived += Socket_ControlMessageReceived;
            this.socket.AnubisMessageReceived += Socket_AnubisMessageReceived;
            this.socket.Disconnected += Socket_Disconnected;
            this.socket.DisconnectionDetected += Socket_DisconnectionDetected;
            this.socket.SendBufferEmpty += Socket_SendBufferEmpty;

            // Sent at construction so it becomes the first message the client receives; the
            // client's ConnectToAnubis has already registered a waiter for it, and the fixed nonce
            // steers its login onto the credential path.
            var json = new JObject();
            json["action"] = "create connection";
            json["success"] = true;
            json["nonce"] = "FakeNonce";
            SendAnubisMessage(json);
        }

        ~AnubisServerSocket() {
            if (this.socket != null) {
                this.socket.DataReceived -= Socket_DataReceived;
                this.socket.ControlMessageReceived -= Socket_ControlMessageReceived;
                this.socket.AnubisMessageReceived -= Socket_AnubisMessageReceived;
                this.socket.Disconnected -= Socket_Disconnected;
                this.socket.DisconnectionDetected -= Socket_DisconnectionDetected;
                this.socket.SendBufferEmpty -= Socket_SendBufferEmpty;
            }
        }

        public async Task CloseAsync(CancellationToken ct) {
            await socket.CloseAsync(ct);
        }

        public void Close() {
            socket.Close();
        }

        private void Socket_Disconnected(object sender, EventArgs e) {
            ConnectedToClient = false;
            Disconnected?.Invoke(this, e);
        }

        private void Socket_DisconnectionDetected(object sender, EventArgs e) {
            DisconnectionDetected?.Invoke(this, e);
        }

        private void Socket_SendBufferEmpty(object sender, EventArgs e) {
            SendBufferEmpty?.Invoke(this, e);
        }

        private void Socket_DataReceived(object sender, ItemEventArgs<ArraySegment<byte>> e) {
            DataReceived?.Invoke(this, e);
        }

        private void Socket_ControlMessageReceived(object sender, ItemEventArgs<ArraySegment<byte>> e) {
            ControlMessageReceived?.Invoke(this, e);
        }

        private void Socket_AnubisMessageReceived(object sender, ItemEventArgs<ArraySegment<byte>> e) {
            ProcessAnubisMessage(e.Item);
        }

        /// <summary>
        /// The payload must be a JSON object with an "action" field; it is parsed with no exception
        /// handling, so malformed input throws out to the socket's event invocation.
        /// </summary>
        private void ProcessAnubisMessage(ArraySegment<byte> data) {
            string message = new string(Encoding.UTF8.GetChars(data.Array, data.Offset, data.Count));
            var messageInfo = Json.LoadObject(message);
            var messageString = Json.ToLogFriendlyString(messageInfo);

            switch (messageInfo["action"].ToString()) {
                case "login":
                    // Stores whatever the client sent, through the explicit conversion to
                    // Credential; the reply always reports success, whatever the values are.
                    Credential = (Credential)messageInfo.SafeGetString("credential");
                    FedId = messageInfo.SafeGetString("fed_id");
                    var responseInfo = new JObject();
                    responseInfo["action"] = "login";
                    responseInfo["success"] = true;

                    SendAnubisMessage(responseInfo);
                    break;

                case "connect game":
                    var connResp = new JObject();
                    connResp["action"] = "connect game";
                    connResp["success"] = true;
                    // The slot is always "0000".
                    connResp["slot"] = "0000";
                    SendAnubisMessage(connResp);

                    // The flag is set and Connected raised only after the reply has been handed to
                    // the socket, so handlers see a connection the client has already been told
                    // about.
                    ConnectedToClient = true;
                    Connected?.Invoke(this, null);
                    break;

                default:
                    // Unhandled actions are forwarded with the original bytes, not the parsed
                    // object.
                    AnubisMessageReceived?.Invoke(this, new ItemEventArgs<ArraySegment<byte>>(data));
                    break;
            }
        }

        public int Send(ArraySegment<byte> segment) {
            return socket.Send(segment);
        }

        public virtual int Send(System.Collections.Generic.List<ArraySegment<byte>> segments) {
            return socket.Send(segments);
        }

        public void Update() {
            socket.Update();
        }

        public int Receive(byte[] buffer, int offset, int size) {
            return socket.Receive(buffer, offset, size);
        }

        public int SendAnubisMessage(JObject message) {
            return socket.SendAnubisMessage(message);
        }

        public int SendControlMessage(byte[] buffer) {
            return socket.SendControlMessage(buffer);
        }

        public void Dispose() {
            (socket as IDisposable)?.Dispose();
            // Clearing the field makes the finalizer skip unsubscribing from the wrapped socket
            // after Dispose.
            this.socket = null;
        }

        /// <summary>
        /// Returns at once when already connected. Otherwise it calls Update every 10 ms until
        /// Connected fires or the token triggers. Because Task.Delay also observes ct, cancellation
        /// usually ends the wait with an OperationCanceledException rather than a false result. The
        /// return value is read after the loop, so a disconnect that comes right after connecting
        /// yields false.
        /// </summary>
        public async Task<bool> WaitForClientConnection(CancellationToken ct) {
            if (!ConnectedToClient) {
                var tcs = new TaskCompletionSource<bool>();
                EventHandler connected = (sender, e) => tcs.TrySetResult(true);

                try {
                    Connected += connected;
                    using (var callback = ct.Register(() => tcs.TrySetResult(false))) {
                        while (!tcs.Task.IsCompleted) { // keep updating the socket until the connection is completed or the token is cancelled
                            Update();
                            await Task.Delay(10, ct);
                        }
                    }
                } finally {
                    // Removes the temporary handler on every exit path, including cancellation
                    // exceptions.
                    Connected -= connected;
                }
            }

            return ConnectedToClient;
        }
    }
}
