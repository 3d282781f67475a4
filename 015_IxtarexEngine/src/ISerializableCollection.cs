/*
 * A collection that converts itself to and from a List<object> and creates its own serialization
 * context.
 */
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public interface ISerializableCollection
    {
        ISerializableCollectionContext MakeCollectionSerializationContext();
        List<object> SerializeToList();
        void SerializeFromList(List<object> list);
    }
}
