/*
 * Tells whether a game object exists, is not disposed and is enabled.
 */
using Ixtarex.Engine;

namespace Game.Extensions
{
    public static class GameObjectExt
    {
        public static bool IsValidGameplayObject(GameObject go)
        {
            return go != null && !go.IsDisposed() && go.Enabled;
        }
    }
}
