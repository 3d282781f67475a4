/*
 * Builds the synchronization update packets for one connection. The constructor calls ResetStreams
 * on the stream cache in settings. It creates an unreliable and a reliable packet only when both
 * the settings and the arguments enable that channel, and writes a header flag to each packet
 * stream. Per game object, callers call BeginWritingGameObject, write into ReliableStream or
 * UnreliableStream, then call FinishWritingGameObject, which appends the object's key, padding
 * count and packed buffer to the packet stream. The packet properties return null when nothing was
 * written beyond the header.
 */
using Ixtarex.Atlas;
using Ixtarex.Collections;
using Ixtarex.Engine;
using Ixtarex.Logs;
using static Ixtarex.Logs.DDebug;
using EngineOnline.OnlinePlatform;

namespace EngineOnline.Engine
{
    public class SynchronizationStreams
    {
        NetworkPacket unreliableSyncPacket;
        NetworkPacket reliableSyncPacket;                
        BitStream unreliablebufferStream;
        BitStream reliablebufferStream;
        BitStream bufferStream;
        BitStream unreliableStream;
        BitStream reliableStream;
        int initialPositionUnreliable;
        int initialPositionReliable;
        /// <summary>
        /// Key of the object currently being written, set by BeginWritingGameObject and emitted by
        /// WriteGameObject.
        /// </summary>
        int gameObjectKey;

        public BitStream ReliableStream => reliablebufferStream;
        public BitStream UnreliableStream => unreliablebufferStream;
        public BitStream BufferStream => bufferStream;
        /// <summary>
        /// Null unless the packet exists, is non-empty, and its stream has grown past the position
        /// recorded after the header flag.
        /// </summary>
        public NetworkPacket UnreliableSyncPacket => unreliableSyncPacket != null && !unreliableSyncPacket.IsEmpty && unreliableStream.Length != initialPositionUnreliable ? unreliableSyncPacket : null;
        public NetworkPacket ReliableSyncPacket => reliableSyncPacket != null && !reliableSyncPacket.IsEmpty && reliableStream.Length != initialPositionReliable ? reliableSyncPacket : null;
        public Connection Connection { get; }
        public SynchronizationSettings Settings { get; }
        public bool IsWriting => unreliablebufferStream?.IsWriting ?? reliablebufferStream.IsWriting;

        public SynchronizationStreams(World world, Connection connection, SynchronizationSettings settings, bool reliable, bool unreliable, long timestamp, int levelUID)
        {
            Connection = connection;
            Settings = settings;
            settings.SyncStreamsCache.ResetStreams();

            unreliableSyncPacket = (settings.SynchronizeUnReliable && unreliable) ? NetworkPacket.CreatePacket(settings.SyncStreamsCache.UnreliableSyncStream, NetworkPacketType.SynchronizationUpdate, timestamp, levelUID) : null;
            reliableSyncPacket = (settings.SynchronizeReliable && reliable) ? NetworkPacket.CreatePacket(settings.SyncStreamsCache.ReliableSyncStream, NetworkPacketType.SynchronizationUpdate, timestamp, levelUID) : null;

            unreliablebufferStream = unreliableSyncPacket != null ? settings.SyncStreamsCache.UnreliableBufferStream : null;
            reliablebufferStream = reliableSyncPacket != null ? settings.SyncStreamsCache.ReliableBufferStream : null;
            // The general buffer stream is only provided when a reliable packet exists.
            bufferStream = reliableSyncPacket != null ? settings.SyncStreamsCache.BufferStream : null;
            unreliableStream = unreliableSyncPacket?.BitStream;
            reliableStream = reliableSyncPacket?.BitStream;
            unreliableStream?.WriteBool(false); // Include all GameObjects
            reliableStream?.WriteBool(true); // Patial Update GameObject Update
            // Positions are recorded after the header so the packet properties can tell that no
            // object was written.
            initialPositionUnreliable = unreliableStream?.Tell() ?? 0;
            initialPositionReliable = reliableStream?.Tell() ?? 0;
        }

        public void BeginWritingGameObject(int gameObjectKey)
        {
            this.gameObjectKey = gameObjectKey;
            // Clearing per object keeps one object's fields from leaking into the next object's
            // record.
            unreliablebufferStream?.Clear();
            reliablebufferStream?.Clear();
        }

        public void FinishWritingGameObject(SynchronizationComponent synchronization)
        {
            WriteGameObject(unreliablebufferStream, unreliableStream, synchronization);
            WriteGameObject(reliablebufferStream, reliableStream, synchronization);
        }

        void WriteGameObject(BitStream bufferStream, BitStream stream, SynchronizationComponent synchronization)
        {
            // Empty buffers are skipped, so objects with no changes add nothing, not even their
            // key.
            if (stream != null && bufferStream != null && !bufferStream.IsEmpty)
            {
                stream.WriteInt(gameObjectKey);
                var bytes = bufferStream.Pack();
                // Bits needed to fill the last byte: a 13-bit buffer gives (1+1)*8-13 = 3; a
                // 16-bit buffer gives (2+1)*8-16 = 8, and % 8 makes it 0.
                var paddingBits = ((bufferStream.Length / 8 + 1) * 8 - bufferStream.Length) % 8; // 0 - 7
                stream.WriteInt(paddingBits, 3); // 3 bits are required for 7 values  
                // The packed bytes follow the padding count, so a reader can discard that many
                // trailing bits.
                stream.Write(bytes);
            }
        }
    }
}
