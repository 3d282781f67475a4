/*
 * Identifies where a remote call came from, by channel or by peer number. Peer stays -1 for
 * channel sources, and Session and FedId read through the channel's connection, so they need a
 * channel-built instance.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;

namespace Ixtarex.Engine {
    public class RemoteSource {
        public IChannel Channel { get; private set; }
        public int Peer { get; private set; } = -1;

        internal RemoteSource( int peer ) {
            Peer = peer;
        }
        internal RemoteSource( IChannel source ) {
            Channel = source;
        }

        public Session Session => Channel.Connection.Session;
        public Credential FedId => Channel.Connection.FedId;
    }
}
