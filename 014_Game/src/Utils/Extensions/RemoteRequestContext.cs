/*
 * Declares an empty class, so its instances carry no data or behaviour.
 */
namespace Game.Utils.Extensions
{
    public class RemoteRequestContext
    {
    }
}
