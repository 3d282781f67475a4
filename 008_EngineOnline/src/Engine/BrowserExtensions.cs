/*
 * Lets any World fetch its global BrowserComponent through a GetBrowser extension call.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public static class BrowserExtensions
    {
        public static BrowserComponent GetBrowser(this World world)
        {
            return world.GetGlobalComponent<BrowserComponent>();
        }
    }
}
