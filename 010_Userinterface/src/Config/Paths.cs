/*
 * Relative path prefixes for data, PNG assets, loaded assets, video and textures. `ASSETS_NO_DOT`
 * and `ASSETS` hold identical strings.
 */
namespace UserInterface.Config
{
    public class Paths
    {
        public const string DATA   = "./";
        public const string ASSETS_NO_DOT = "Menus/assets/png/";
        public const string ASSETS = "Menus/assets/png/";
        public const string LOADED_ASSETS = "Menus/assets/png/_loaded/";
        public const string VIDEO = "Menus/video/";
        public const string TEXTURES = "./Textures/";
    }
}
