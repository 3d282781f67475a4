using System;
using System.Net;
using Ixtarex.Util;

using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A TCP socket that also carries control messages and Anubis messages, each with its own
    /// receive event.
    /// </summary>
    public interface ITcpSocket : ISocket
    {
        event ItemEventHandler<ArraySegment<byte>> ControlMessageReceived;

        event ItemEventHandler<ArraySegment<byte>> AnubisMessageReceived;
        /// <summary>
        /// Raised when no bytes are left waiting to be sent.
        /// </summary>
        event EventHandler SendBufferEmpty;

        /**
         * Parameters:
         *      Buffer: must be a stable (pre-allocated) buffer, with
         *              at least size bytes allocated after offset.
         *      Output: total number of bytes read into the 'buffer'.
         *              It is therefore only valid from 'offset' to 'offset + output',
         *              all other data in the buffer is not changed by the method.
         */
        int Receive(byte[] buffer, int offset, int size);

        int SendAnubisMessage(Newtonsoft.Json.Linq.JObject message);
        int SendControlMessage(byte[] buffer);

        /// <summary>
        /// Available is the number of bytes ready to read, and BytesToSend is the number still
        /// queued for sending.
        /// </summary>
        int Available { get; }
        int BytesToSend { get; }

        EndPoint LocalEndPoint { get; }
        EndPoint RemoteEndPoint { get; }
    }
}
