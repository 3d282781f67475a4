/*
 * Wraps a BitStream as a network packet whose header is the packet type, in the fewest bits that
 * fit it, followed by a 64-bit timestamp. The constructor writes that header on a writing stream
 * or reads it from a reading one. It then records the position after the header, so IsEmpty
 * reports whether any payload has been written or read since.
 */
using System;

namespace Ixtarex.Engine
{
    public class NetworkPacket
    {
        private int initialPosition;
        public long Timestamp = DateTime.MinValue.Ticks;

        /// <summary>
        /// The bit count is ceil(log2 n) over the NetworkPacketType names; e.g. 5 names give
        /// ceil(2.32) = 3 bits.
        /// </summary>
        private static int networkTypeBitCount = (int)Math.Ceiling(Math.Log(Enum.GetNames(typeof(NetworkPacketType)).Length) / Math.Log(2));

        public bool IsEmpty { get { return BitStream.Tell() == initialPosition; } }

        public static NetworkPacket CreatePacket(BitStream stream, long timestamp = 0)
        {
            // Peeks the type from the start of the stream without consuming it; the constructor
            // then reads past it.
            stream.Seek(0);
            NetworkPacketType type = (NetworkPacketType)stream.PeekInt(networkTypeBitCount);
            return CreatePacket(stream, type, timestamp);
        }

        public static NetworkPacket CreatePacket(World world, NetworkPacketType type, long timestamp = 0)
        {
            return CreatePacket(new BitStream(world.GetBitstreamContext(), Ixtarex.Engine.BitStream.AccessMode.Write), type, timestamp);
        }

        public static NetworkPacket CreatePacket(BitStream stream, NetworkPacketType type, long timestamp = 0)
        {
            return new NetworkPacket(stream, type, timestamp);
        }

        private NetworkPacket(BitStream bitStream, NetworkPacketType type, long timestamp)
        {
            Timestamp = timestamp == 0 ? DateTime.MinValue.Ticks : timestamp;
            this.PacketType = type;
            if (bitStream.IsWriting)
            {
                bitStream.WriteInt((int)PacketType, networkTypeBitCount);
                bitStream.WriteLong(Timestamp);
            }
            else
            {
                bitStream.ReadInt(networkTypeBitCount);
                Timestamp = bitStream.ReadLong();
            }
            BitStream = bitStream;
            initialPosition = bitStream.Tell();
        }

        public NetworkPacketType PacketType { get; }

        public BitStream BitStream { get; protected set; }
    }
}
