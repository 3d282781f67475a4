/*
 * Abstracts one connection endpoint: Send takes one or several byte segments and returns an int,
 * while events report received data and disconnection.
 */
using Ixtarex.Engine;
using Ixtarex.Util;

namespace EngineOnline.Engine
{
    public interface IChannel
    {
        int Send(System.ArraySegment<byte> segment);
        int Send(System.Collections.Generic.List<System.ArraySegment<byte>> segments);

        TransportProtocol TransportProtocol { get; }

        uint Id { get; }
        ISocket Socket { get; }
        Connection Connection { get; }

        event ItemEventHandler<System.ArraySegment<byte>> DataReceived;
        event System.EventHandler Disconnected;
    }
}
