/*
 * Holds per-world synchronization switches, a reusable set of write streams and a per-component
 * cache of serialization contexts keyed by member. The StreamCache streams are created once with
 * the world's bitstream context, and ResetStreams clears them between uses. GetCacheForComponent
 * lazily creates a component's dictionary and ClearCacheForComponent drops it, so the next request
 * gets a fresh, empty one. Clear empties the cache for every component.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Util;
using System.IO.Compression;

namespace Ixtarex.Engine
{
    public class SynchronizationSettings
    {
        public StreamCache SyncStreamsCache;

		public bool SynchronizeReliable { get; set; }
        public bool SynchronizeUnReliable { get; set; }
        // rpc
        public bool SynchronizeRPC { get; set; }
        
        // delta
        private Dictionary<Component, Dictionary<FieldOrPropertyInfo, ISerializationContext>> deltaCache =
            new Dictionary<Component, Dictionary<FieldOrPropertyInfo, ISerializationContext>>();

          /// <summary>
          /// The world must already have its SynchronizationComponent, because StreamCache reads
          /// the bitstream context through GetBitstreamContext, which has no null check.
          /// </summary>
          public SynchronizationSettings(World world)
        {
            SyncStreamsCache = new StreamCache(world);
        }

        public void Clear()
        {
            deltaCache?.Clear();
        }

        /// <summary>
        /// Drops the cached member values for the component; the next request starts with an empty
        /// cache.
        /// </summary>
        public void ClearCacheForComponent(Component component)
        {
            if (deltaCache.ContainsKey(component))
            {
                deltaCache.Remove(component);
            }
        }

        /// <summary>
        /// Repeated calls return the same dictionary instance, so callers update the cache in
        /// place.
        /// </summary>
        internal Dictionary<FieldOrPropertyInfo, ISerializationContext> GetCacheForComponent(Component component)
        {
            if (!deltaCache.ContainsKey(component))
            {
                deltaCache.Add(component, new Dictionary<FieldOrPropertyInfo, ISerializationContext>());
            }

            return deltaCache[component];
        }

        public class StreamCache
        {
            public StreamCache(World world)
            {
                // Five separate write-mode streams that callers such as SynchronizationStreams
                // borrow instead of allocating new ones for each packet.
                UnreliableSyncStream = new BitStream(world.GetBitstreamContext(), BitStream.AccessMode.Write);
                ReliableSyncStream = new BitStream(world.GetBitstreamContext(), BitStream.AccessMode.Write);
                UnreliableBufferStream = new BitStream(world.GetBitstreamContext(), BitStream.AccessMode.Write);
                ReliableBufferStream = new BitStream(world.GetBitstreamContext(), BitStream.AccessMode.Write);
                BufferStream = new BitStream(world.GetBitstreamContext(), BitStream.AccessMode.Write);
            }
            public void ResetStreams()
            {
                UnreliableSyncStream.Clear();
                ReliableSyncStream.Clear();
                UnreliableBufferStream.Clear();
                ReliableBufferStream.Clear();
                BufferStream.Clear();
            }
            public BitStream UnreliableSyncStream { get; set; }
            public BitStream ReliableSyncStream { get; set; }
            public BitStream UnreliableBufferStream { get; set; }
            public BitStream ReliableBufferStream { get; set; }
            public BitStream BufferStream { get; set; }
        }
    }
}
