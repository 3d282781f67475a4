/*
 * Presents one peer on one channel of a shared EnetSocket as a socket. Sends go to that peer and
 * channel with a fixed packet type, and incoming packets are filtered by peer and channel before
 * DataReceived is raised. A socket without a peer id binds to the first peer that sends its
 * identification message (magic bytes followed by the socket's GUID) and raises Connected. Close
 * unhooks from the shared socket, disconnects the peer and raises Disconnected. CloseAsync also
 * closes the shared socket once no peers remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Ixtarex.Util;

namespace Ixtarex.Engine {
    public class UdpSocket : ISocket {
        public event ItemEventHandler<ArraySegment<byte>> DataReceived;
        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler DisconnectionDetected;

        /// <summary>
        /// Derived from the packet type chosen in the constructor, so the unsequenced unreliable
        /// type reports Unreliable.
        /// </summary>
        public TransportProtocol TransportProtocol => PacketType == EnetSocket.PacketType.Reliable ? TransportProtocol.Reliable : TransportProtocol.Unreliable;

        private static byte[] MagicNumber = BitConverter.GetBytes( 0xCAFEEFAC );

        public uint EnetChannelId { get; private set; }

        public Guid SocketId = Guid.Empty;
        private byte[] IdentificationMessage;

        public int Port => Socket?.Port ?? 0;

        /// <summary>
        /// Ignores the timeout and just reports IsConnected.
        /// </summary>
        public bool PollWrite( int microseconds ) { return IsConnected; }
        /// <summary>
        /// Connected only when a peer is bound and the shared socket itself reports connected.
        /// </summary>
        public bool IsConnected => EnetPeerId != InvalidPeerId && (Socket?.IsConnected ?? false);

        public int RoundTripTime { get; private set; }

        private int totalRTT;
        private int totalRTTSamples;
        /// <summary>
        /// Integer mean of all samples; for example, samples of 30 and 31 ms give 61 / 2 = 30.
        /// </summary>
        public int AvgRoundTripTime => totalRTTSamples > 0 ? totalRTT / totalRTTSamples : 0;

        public const int InvalidPeerId = -1;

        public int EnetPeerId { get; private set; } = InvalidPeerId;

        protected EnetSocket Socket { get; private set; }

        protected EnetSocket.PacketType PacketType;

        public UdpSocket( EnetSocket socket, TransportProtocol type, uint channelId, int peerId = InvalidPeerId, Guid socketId = default( Guid ) ) {
            SocketId = socketId;

            // 4 bytes from the uint plus the 16-byte GUID, 20 bytes in all; an incoming
            // identification must equal these bytes exactly.
            IdentificationMessage = MagicNumber.Concat( SocketId.ToByteArray() ).ToArray();

            Socket = socket;
            Socket.SocketDisposing += Socket_SocketDisposing;

            PacketType = type == TransportProtocol.Reliable ? EnetSocket.PacketType.Reliable : EnetSocket.PacketType.UnreliableUnsequenced;
            // Passing a peer id binds the socket at once; with the default it waits for an
            // identification message.
            EnetPeerId = peerId;

            EnetChannelId = channelId;

            Socket.PacketReceived += PacketReceived;
            Socket.Disconnected += Socket_Disconnected;
        }

        private void Socket_SocketDisposing() {
            Close();
        }

        ~UdpSocket() {
            Close();
        }

        public void Update() { }

        /// <summary>
        /// Close runs synchronously and tcs is completed right after it, so the await returns at
        /// once. The ThrowIfCancellationRequested call then rethrows if ct was cancelled.
        /// </summary>
        public async Task CloseAsync( CancellationToken ct ) {
            if ( EnetPeerId != InvalidPeerId ) {
                var tcs = new TaskCompletionSource<bool>();
                // Kept because Close sets Socket to null, yet the shared socket is still needed
                // below.
                var socket = Socket;

                Close();
                tcs.TrySetResult( true );

                using ( var ctr = ct.Register( () => tcs.TrySetCanceled() ) ) {
                    await tcs.Task;
                }

                ct.ThrowIfCancellationRequested();

                // The shared socket is closed only when no other peer still uses it.
                if ( socket != null && socket.ConnectedPeers == 0 ) {
                    await socket.CloseAsync( ct );
                }
            }
        }

        public void Close() {
            // Guarded by the peer id, so calls after the first do nothing.
            if ( EnetPeerId != InvalidPeerId && Socket != null ) {
                Socket.PacketReceived -= PacketReceived;
                Socket.Disconnected -= Socket_Disconnected;

                Socket.Disconnect( EnetPeerId );
                Socket.SocketDisposing -= Socket_SocketDisposing;

                OnDisconnected();

                Socket = null;
            }
        }

        protected void OnDisconnected() {
            // Reset before Disconnected is raised, so handlers already see IsConnected as false.
            EnetPeerId = InvalidPeerId;

            Disconnected?.Invoke( this, null );
        }

        public bool SendIdentificationMessage() {

            // Always sent reliably, whatever packet type the socket uses for data.
            return Socket.SendPacket( new ArraySegment<byte>( IdentificationMessage ), EnetPeerId, EnetChannelId, EnetSocket.PacketType.Reliable );
        }

        public virtual int Send( ArraySegment<byte> segment ) {
            // Returns 0 when not connected or when the send fails, otherwise the byte count; a
            // 12-byte segment returns 12.
            if ( !IsConnected )
                return 0;

            if ( !Socket.SendPacket( segment, EnetPeerId, EnetChannelId, PacketType ) )
                return 0;

            return segment.Count;
        }

        public virtual int Send( List<ArraySegment<byte>> segments ) {
            if ( !IsConnected )
                return 0;

            if ( !Socket.SendPacket( segments, EnetPeerId, EnetChannelId, PacketType ) )
                return 0;

            return segments.AggregateCount();
        }

        private void Socket_Disconnected( object sender, int peerId ) {
            // The shared socket reports every peer, so only this socket's own peer closes it.
            if ( peerId == EnetPeerId ) {
                Close();
            }
        }

        private void PacketReceived( object sender, int peerId, uint channelId, ArraySegment<byte> data, int roundTripTime ) {
            // Before binding, a packet from any peer or channel that equals the identification
            // message exactly binds that peer. After binding, only packets from the bound peer on
            // this channel pass.
            if ( !IsConnected && data.Count == IdentificationMessage.Length && data.SequenceEqual( IdentificationMessage, data.Count ) ) {
                EnetPeerId = peerId;
                Connected?.Invoke( this, null );
            } else if ( peerId == EnetPeerId && channelId == EnetChannelId ) {
                // Each accepted packet sets the last round-trip time and adds one sample to the
                // average.
                RoundTripTime = roundTripTime;
                totalRTT += roundTripTime;
                ++totalRTTSamples;

                DataReceived?.Invoke( this, new ItemEventArgs<ArraySegment<byte>>( data ) );
            }
        }
    }
}
