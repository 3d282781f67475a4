/*
 * Adds reading from and writing to a BitStream to a serialization context.
 */
namespace Ixtarex.Engine
{
    public interface ISerializableCollectionContext : ISerializationContext
    {
        object SynchronizeFrom(BitStream bitstream);
        void SynchronizeTo(BitStream bitstream);
    }
}
