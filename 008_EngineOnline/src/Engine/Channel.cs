/*
 * Wraps a socket with an id and its owning connection, re-raising the socket's data-received and
 * disconnect events with the channel as sender and passing both send overloads through to the
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using Ixtarex.Engine;
using Ixtarex.Util;

namespace EngineOnline.Engine
{
    public class Channel : IChannel
    {
        public uint Id { get; private set; }
        public TransportProtocol TransportProtocol { get { return Socket.TransportProtocol; } }
        public ISocket Socket { get; private set; }

        public Connection Connection { get; protected set; }


        #region Events

        public event ItemEventHandler<ArraySegment<byte>> DataReceived;
        public event EventHandler Disconnected;

        #endregion

        #region Constructor & Destructor

        public Channel(uint id, ISocket socket, Connection connection)
        {
            Id = id;

            // Set the socket and register the Data received and Disconnected events
            Socket = socket;
            // A null socket is accepted: no events are forwarded then, and both Send overloads
            // return 0.
            if (Socket != null)
            {
                socket.DataReceived += Socket_DataReceived;
                socket.Disconnected += Socket_Disconnected;
            }

            Connection = connection;
        }

        ~Channel()
        {
            // Unregister from socket events
            if (Socket != null)
            {
                Socket.DataReceived -= Socket_DataReceived;
                Socket.Disconnected -= Socket_Disconnected;
            }
        }

        #endregion

        #region IChannel

        /// <summary>
        /// The constructor subscribes this handler to the socket when one is given.
        /// </summary>
        void Socket_Disconnected(object sender, EventArgs e)
        {
            // Re-raised with this channel as sender, so listeners can tell which channel the event
            // came from; the original event args pass through unchanged.
            Disconnected?.Invoke(this, e);
        }

        void Socket_DataReceived(object sender, ItemEventArgs<ArraySegment<byte>> e)
        {
            DataReceived?.Invoke(this, e);
        }

        public virtual int Send(ArraySegment<byte> segment)
        {
            // Returns the socket's result, or 0 when there is no socket, so callers see nothing
            // sent rather than an exception.
            return Socket?.Send(segment) ?? 0;
        }

        public virtual int Send(List<ArraySegment<byte>> segments)
        {
            return Socket?.Send(segments) ?? 0;
        }

        #endregion
    }
}
