/*
 * Keyed items convert to and from a slim type; ISyncDictSlimItem gives slim forms a key too.
 */
using System.Dynamic;

namespace Game.Utils
{
    public interface ISyncDictItem<KeyType, SlimType>
    {
        KeyType Key
        {
            get;
        }

        void FromSlim(SlimType slimItem);

        SlimType ToSlim();
    }

    public interface ISyncDictSlimItem<KeyType>
    {
        KeyType Key
        {
            get;
        }
    }
}
