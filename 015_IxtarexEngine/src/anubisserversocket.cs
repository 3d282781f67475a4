/*
 * Wraps an ITcpSocket so it acts as the Anubis endpoint toward a client, answering the handshake
 * itself. On construction it sends a greeting whose nonce is FakeNonce. It answers login by
 * recording the credential and fed_id, and it answers connect game by marking the client connected
 * and raising Connected. Other Anubis messages, along with data, control, disconnect and
 * send-buffer events from the inner socket, are re-raised with this wrapper as sender, while sends
 * and receives pass straight through. WaitForClientConnection polls until that handshake finishes.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    public class AnubisServerSocket : ITcpSocket
    {
        bool ConnectedToClient = false;
        ITcpSocket socket;

        public Credential Credential { get; protected set; }
        public string FedId { get; protected set; }

        public int Available { get { return socket.Available; } }
        public int BytesToSend { get { return socket.BytesToSend; } }
        /// <summary>
        /// Reflects the finished handshake, not the TCP link: it becomes true only after connect
        /// game and false again on Disconnected.
        /// </summary>
        public bool IsConnected { get { return ConnectedToClient; } }

        public bool PollWrite(int microseconds)
        {
            return socket.PollWrite(microseconds);
        }

        public event ItemEventHandler<ArraySegment<byte>> DataReceived;
        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler DisconnectionDetected;
        public event EventHandler SendBufferEmpty;
        public event ItemEventHandler<ArraySegment<byte>> ControlMessageReceived;
        public event ItemEventHandler<ArraySegment<byte>> AnubisMessageReceived;

        public TransportProtocol TransportProtocol { get { return socket.TransportProtocol; } }
        public EndPoint LocalEndPoint { get { return socket.LocalEndPoint; } }
        public EndPoint RemoteEndPoint { get { return socket.RemoteEndPoint; } }

        private readonly ConcurrentQueue<TaskCompletionSource<byte[]>> asyncReceive = new ConcurrentQueue<TaskCompletionSource<byte[]>>();

        public AnubisServerSocket(ITcpSocket socket)
        {
            this.socket = socket;

            // Handlers are attached before the greeting goes out, so replies to it are routed
            // through this wrapper.
            socket.DataReceived += Socket_DataReceived;
            socket.ControlMessageReceived += Socket_ControlMessageReceived;
            socket.AnubisMessageReceived += Socket_AnubisMessageReceived;
            socket.Disconnected += Socket_Disconnected;
            socket.DisconnectionDetected += Socket_DisconnectionDetected;
            socket.SendBufferEmpty += Socket_SendBufferEmpty;

            // Request client credential
            var connection = new JObject();
            connection["action"] = "create connection";
            connection["success"] = true;
            // FakeNonce makes AnubisClientSocket.Login skip token encryption and send its raw
            // credential and fed_id instead.
            connection["nonce"] = "FakeNonce";
            SendAnubisMessage(connection);
        }

        ~AnubisServerSocket()
        {
            if (socket != null)
            {
                socket.DataReceived -= Socket_DataReceived;
                socket.ControlMessageReceived -= Socket_ControlMessageReceived;
                socket.AnubisMessageReceived -= Socket_AnubisMessageReceived;
                socket.Disconnected -= Socket_Disconnected;
                socket.DisconnectionDetected -= Socket_DisconnectionDetected;
                socket.SendBufferEmpty -= Socket_SendBufferEmpty;
            }
        }

        public async Task CloseAsync(CancellationToken ct)
        {
            await socket.CloseAsync(ct);
        }

        public void Close()
        {
            socket.Close();
        }

        private void Socket_Disconnected(object sender, EventArgs e)
        {
            ConnectedToClient = false;
            Disconnected?.Invoke(this, e);
        }

        private void Socket_DisconnectionDetected(object sender, EventArgs e)
        {
            DisconnectionDetected?.Invoke(this, e);
        }

        private void Socket_SendBufferEmpty(object sender, EventArgs e)
        {
            SendBufferEmpty?.Invoke(this, e);
        }

        private void Socket_DataReceived(object sender, ItemEventArgs<ArraySegment<byte>> e)
        {
            DataReceived?.Invoke(this, e);
        }

        private void Socket_ControlMessageReceived(object sender, ItemEventArgs<ArraySegment<byte>> e)
        {
            ControlMessageReceived?.Invoke(this, e);
        }

        private void Socket_AnubisMessageReceived(object sender, ItemEventArgs<ArraySegment<byte>> e)
        {
            // Anubis messages are handled here first rather than forwarded directly, so handshake
            // actions never reach subscribers.
            ProcessAnubisMessage(e.Item);
        }

        private void ProcessAnubisMessage(ArraySegment<byte> data)
        {
            var jsonString = new string(Encoding.UTF8.GetChars(data.Array, data.Offset, data.Count));
            var message = (JObject)Json.LoadObject(jsonString);
            Json.ToLogFriendlyString(message);

            // Every message must carry an action field; its value selects the reply.
            var action = message["action"].ToString();

            switch (action)
            {
                case "login":
                    // Stored so callers can read which client logged in through Credential and
                    // FedId.
                    Credential = (Credential)message.SafeGetString("credential");
                    FedId = message.SafeGetString("fed_id");

                    var login = new JObject();
                    login["action"] = "login";
                    login["success"] = true;

                    SendAnubisMessage(login);
                    break;
                case "connect game":
                    var connectGame = new JObject();
                    connectGame["action"] = "connect game";
                    connectGame["success"] = true;
                    // The reply always carries the same fixed slot value.
                    connectGame["slot"] = "0000";

                    SendAnubisMessage(connectGame);

                    // The flag is set before Connected is raised, so handlers and
                    // WaitForClientConnection already see IsConnected as true.
                    ConnectedToClient = true;
                    Connected?.Invoke(this, null);
                    break;
                default:
                    // Unrecognised actions reach subscribers with the original undecoded bytes.
                    this.AnubisMessageReceived?.Invoke(this, new Ixtarex.Util.ItemEventArgs<ArraySegment<byte>>(data));
                    break;
            }
        }

        public int Send(ArraySegment<byte> segment)
        {
            return ((ISocket)socket).Send(segment);
        }

        public virtual int Send(List<ArraySegment<byte>> segments)
        {
            return ((ISocket)socket).Send(segments);
        }

        public void Update()
        {
            socket.Update();
        }

        public int Receive(byte[] buffer, int offset, int size)
        {
            return socket.Receive(buffer, offset, size);
        }

        public int SendAnubisMessage(JObject message)
        {
            return socket.SendAnubisMessage(message);
        }

        public int SendControlMessage(byte[] buffer)
        {
            return socket.SendControlMessage(buffer);
        }

        public void Dispose()
        {
            (socket as IDisposable)?.Dispose();
            // After Dispose the forwarding members have no inner socket to use, so the wrapper
            // must not be used again.
            socket = null;
        }

        public async Task<bool> WaitForClientConnection(CancellationToken ct)
        {
            // Returns at once when the handshake has already finished.
            if (!ConnectedToClient)
            {
                var clientConnected = new TaskCompletionSource<bool>();

                EventHandler connected = (object sender, EventArgs e) =>
                {
                    clientConnected.TrySetResult(true);
                };

                try
                {
                    Connected += connected;
                    // Cancellation marks the wait false, though Task.Delay shares the token and
                    // can raise OperationCanceledException before the loop checks again.
                    using (var callback = ct.Register(() => clientConnected.TrySetResult(false)))
                    {
                        while (!clientConnected.Task.IsCompleted)
                        {
                            // Polls the inner socket every 10 ms until Connected fires or the
                            // token cancels.
                            Update();
                            await Task.Delay(10, ct);
                        }
                    }
                }
                finally
                {
                    // Always detaches the temporary handler, even when the delay throws on
                    // cancellation.
                    Connected -= connected;
                }
            }

            // The result comes from the flag, not the task, so a wait that was cancelled still
            // returns true if the handshake finished in the meantime.
            return ConnectedToClient;
        }
    }
}
