/*
 * A channel sends byte segments singly or as a list and raises DataReceived and Disconnected
 * events. It exposes its numeric Id, its transport protocol, its ISocket and its Connection.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public interface IChannel
    {
        int Send(ArraySegment<byte> segment);
        int Send(List<ArraySegment<byte>> segments);
        TransportProtocol TransportProtocol { get; }
        uint Id { get; }
        ISocket Socket { get; }
        Connection Connection { get; }
        
        event ItemEventHandler<ArraySegment<byte>> DataReceived;
        event EventHandler Disconnected;
    }
}
