/*
 * Lists link actions as the lowercase names error, relink and relink_all.
 */
namespace EngineOnline.OnlinePlatform
{
    public enum LinkAction
    {
        error,
        relink,
        relink_all,
    }
}
