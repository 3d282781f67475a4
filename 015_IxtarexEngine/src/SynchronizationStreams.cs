/*
 * Prepares one synchronization pass for a connection, building up to two packets, one unreliable
 * and one reliable, on the shared StreamCache streams. The constructor resets those streams and
 * creates each packet only when both the settings and its argument enable it. It then writes a
 * leading bool marking each packet's kind. For each game object, callers run
 * BeginWritingGameObject, write into the exposed buffer streams, then call
 * FinishWritingGameObject, which copies each non-empty buffer into its packet. A packet property
 * returns null when nothing followed that leading bool.
 */
using System;
using Ixtarex.Collections;
using BytesArraySegment = System.ArraySegment<byte>;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
    public class SynchronizationStreams
    {
        private NetworkPacket unreliableSyncPacket;
        
        private NetworkPacket reliableSyncPacket;

        private BitStream unreliablebufferStream;
        private BitStream reliablebufferStream;
        private BitStream bufferStream;
        private BitStream unreliableStream;
        private BitStream reliableStream;
        private int initialPositionUnreliable;
        private int initialPositionReliable;

        private int gameObjectKey;

        #region Public
        public BitStream ReliableStream => reliablebufferStream;
        public BitStream UnreliableStream => unreliablebufferStream;
        public BitStream BufferStream => bufferStream;
        #endregion Public

        #region Internal

        /// <summary>
        /// Null when the packet is absent or empty, or when the stream length still equals the
        /// position recorded after the leading bool, meaning no game object was written.
        /// </summary>
        public NetworkPacket UnreliableSyncPacket => unreliableSyncPacket == null || unreliableSyncPacket.IsEmpty ||  unreliableStream.Length == initialPositionUnreliable ? null : unreliableSyncPacket;

        public NetworkPacket ReliableSyncPacket => reliableSyncPacket == null || reliableSyncPacket.IsEmpty || reliableStream.Length == initialPositionReliable ? null : reliableSyncPacket;

        public Connection Connection { get; }

        public SynchronizationSettings Settings { get; }

        /// <summary>
        /// Falls back to the reliable buffer when the unreliable one is absent; throws
        /// NullReferenceException if both are null.
        /// </summary>
        public bool IsWriting => unreliablebufferStream?.IsWriting ?? reliablebufferStream.IsWriting;

        public SynchronizationStreams(World world, Connection connection, SynchronizationSettings settings, bool reliable, bool unreliable, long timestamp)
        {
            Connection = connection;
            this.Settings = settings;
            // The streams are shared through the cache, so building a new instance on the same
            // settings wipes whatever an earlier instance wrote.
            settings.SyncStreamsCache.ResetStreams();
            this.unreliableSyncPacket = settings.SynchronizeUnReliable && unreliable ? NetworkPacket.CreatePacket(settings.SyncStreamsCache.UnreliableSyncStream, NetworkPacketType.Synchronization, timestamp) : null;
            this.reliableSyncPacket = settings.SynchronizeReliable && reliable ? NetworkPacket.CreatePacket(settings.SyncStreamsCache.ReliableSyncStream, NetworkPacketType.Synchronization, timestamp) : null;

            this.unreliablebufferStream = unreliableSyncPacket != null ? settings.SyncStreamsCache.UnreliableBufferStream : null;
            this.reliablebufferStream = reliableSyncPacket != null ? settings.SyncStreamsCache.ReliableBufferStream : null;
            // The general buffer stream exists only when there is a reliable packet.
            this.bufferStream = reliableSyncPacket != null ?  settings.SyncStreamsCache.BufferStream : null;
            
            this.unreliableStream = unreliableSyncPacket?.BitStream;
            this.reliableStream = reliableSyncPacket?.BitStream;
            // since there's an option to not write anything in unreliable or reliable packets, unreliable and reliable bool flags are now written in advance

            this.unreliableStream?.WriteBool(false);
            // The positions taken next fall after these bools, which is what lets the packet
            // properties detect that nothing else was written.
            this.reliableStream?.WriteBool(true);

            this.initialPositionUnreliable = unreliableStream?.Tell() ?? 0;
            this.initialPositionReliable = reliableStream?.Tell() ?? 0;
        }
        #endregion Internal

        public void BeginWritingGameObject(int gameObjectKey)
        {
            this.gameObjectKey = gameObjectKey;

            // Only the two per-object buffers are cleared here; BufferStream is left as is.
            unreliablebufferStream?.Clear();
            reliablebufferStream?.Clear();
        }

        public void FinishWritingGameObject(SynchronizationComponent synchronization)
        {
            WriteGameObject(unreliablebufferStream, unreliableStream, synchronization);
            WriteGameObject(reliablebufferStream, reliableStream, synchronization);
        }

        private void WriteGameObject(BitStream bufferStream, BitStream stream, SynchronizationComponent synchronization)
        {
            // An object that wrote nothing to a buffer adds nothing, not even its key, to that
            // packet.
            if (stream != null && bufferStream != null && !bufferStream.IsEmpty)
            {
                // Each object's layout is its key, then a 3-bit offset, then the packed buffer
                // bytes.
                stream.WriteInt(gameObjectKey);
                
                BytesArraySegment bts = bufferStream.Pack();
                // (8 - Length % 8) % 8 yields 0 to 7, which fits the 3-bit field. For example,
                // length 13 gives (8 - 5) % 8 = 3, and length 16 gives (8 - 0) % 8 = 0.
                int debugEndOffset = (8 - bufferStream.Length %8 ) % 8;
                stream.WriteInt(debugEndOffset, 3); 
                stream.Write(bts);

            
            }
        }
		
    }
}
