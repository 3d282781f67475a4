/*
 * List items convert to and from a slim type, with no key.
 */
namespace Game.Utils
{
    public interface ISyncListItem<SlimType>
    {
        void FromSlim(SlimType slimItem);

        SlimType ToSlim();
    }
}
