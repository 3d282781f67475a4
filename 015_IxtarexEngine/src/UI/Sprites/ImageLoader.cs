/*
 * Loader event contract: the before-load handler returns a string, and the completion handler
 * returns nothing.
 */
namespace Ixtarex.Engine.UI.Sprites
{
    public delegate string BeforeFileLoadDelegate(object sender, LoadingResult loadingInfos);
    public delegate void LoadingCompleteDelegate(object sender, LoadingResult result);

    public interface IImageLoader
    {
        event BeforeFileLoadDelegate BeforeFileLoad;
    }
}
