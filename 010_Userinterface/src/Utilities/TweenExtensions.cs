using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utilities
{
    public static class TweenExtensions
    {
        /// <summary>
        /// Starts a tween of this object to the values of <paramref name="properties"/>, as Tween.To
        /// does; the returned tween can be stopped.
        /// </summary>
        public static Tween Tween(this DisplayObject self, float duration, TweenProperties properties)
        {
            return Ixtarex.Engine.UI.Animation.Tween.To(self, duration, properties);
        }
    }
}
