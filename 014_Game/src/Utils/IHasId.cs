/*
 * Generic contract for anything that returns an identifier of type T.
 */
namespace Game.Utils
{
    public interface IHasId<T>
    {
        T GetId();
    }
}
