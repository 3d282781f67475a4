/*
 * Socket abstraction that sends single or listed byte segments and closes either synchronously or
 * through a cancellable Task. Connection state comes from IsConnected and the Connected,
 * Disconnected and DisconnectionDetected events. Incoming bytes arrive through DataReceived.
 * PollWrite takes a time in microseconds, and Update is a separate call with no arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public interface ISocket
    {
        bool PollWrite(int microseconds);

        /** Returns the number of bytes written. Should always be equal to segment.Count. **/
        int Send(ArraySegment<byte> segment);
        int Send(List<ArraySegment<byte>> segments);

        void Close();
        Task CloseAsync(CancellationToken ct);

        void Update();

        event EventHandler Connected;
        event EventHandler Disconnected;
        event EventHandler DisconnectionDetected;
        bool IsConnected { get; }

        event ItemEventHandler<ArraySegment<byte>> DataReceived;
        TransportProtocol TransportProtocol { get; }
    }
}
