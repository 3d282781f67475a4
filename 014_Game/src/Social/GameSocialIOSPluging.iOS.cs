/*
 * Forwards iOS open-URL callbacks, with URL and source application, to
 * atlas.GLSocialManager.GLSocialFBHandleOpenUrl.
 */
using System;

namespace Game.Social
{
    public class GameSocialIOSPluging : Ixtarex.Engine.iOSPlugin
    {
        public override void OpenURL(IntPtr application, string url, string sourceApplication, IntPtr annotation)
        {
            atlas.GLSocialManager.GLSocialFBHandleOpenUrl(url, sourceApplication);
        }
    }
}
