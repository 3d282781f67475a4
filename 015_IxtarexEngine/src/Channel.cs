/*
 * Wraps an ISocket as an IChannel tied to a Connection, re-raising the socket's data and
 * disconnect events with the channel itself as sender and passing sends straight to the socket.
 * The constructor subscribes to the socket and the finalizer removes those subscriptions, so a
 * channel built without a socket forwards no events and sends nothing.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public class Channel : IChannel
    {
        public uint Id { get; private set; }
        public TransportProtocol TransportProtocol { get { return Socket.TransportProtocol; } }
        public ISocket Socket { get; private set; }
        public Connection Connection { get; protected set; }

        public event ItemEventHandler<ArraySegment<byte>> DataReceived;
        public event EventHandler Disconnected;

        /// <summary>
        /// Both socket and connection may be null; a null socket skips the event wiring.
        /// </summary>
        public Channel(uint id, ISocket socket, Connection connection)
        {
            Id = id;
            Socket = socket;

            if (Socket != null)
            {
                socket.DataReceived += Socket_DataReceived;
                socket.Disconnected += Socket_Disconnected;
            }
            Connection = connection;
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the channel, detaching from a socket that
        /// may outlive it.
        /// </summary>
        ~Channel()
        {
            if (Socket != null)
            {
                Socket.DataReceived -= Socket_DataReceived;
                Socket.Disconnected -= Socket_Disconnected;
            }
        }

        private void Socket_Disconnected(object sender, EventArgs e)
        {
            // The constructor subscribes this handler to the socket when one is given.
            Disconnected?.Invoke(this, e);
        }

        /// <summary>
        /// Passes the socket's event args through unchanged, so handlers see the same segment the
        /// socket reported.
        /// </summary>
        private void Socket_DataReceived(object sender, ItemEventArgs<ArraySegment<byte>> e)
        {
            DataReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Returns 0 when there is no socket; otherwise returns whatever the socket's Send returns.
        /// </summary>
        public virtual int Send(ArraySegment<byte> segment)
        {
            if (Socket == null)
            {
                return 0;
            }
            return Socket.Send(segment);
        }

        public virtual int Send(List<ArraySegment<byte>> segments)
        {
            if (Socket == null)
            {
                return 0;
            }
            return Socket.Send(segments);
        }
    }
}
