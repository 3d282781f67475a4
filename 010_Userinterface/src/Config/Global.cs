/*
 * Shared layout values: a 1920×1080 master rectangle at the origin, bar and chat heights, a
 * default animation duration, and an input-blocker color.
 */
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Config
{
    public class Global {
        public static readonly Rectangle Master = new Rectangle(0, 0, 1920, 1080);

        public const float FreemiumBarHeight = 102;
        public const float MinimizedChatHeight = 54;
        public const float AnimationDurationDefault = 300;
        public const uint InputBlockerColor = 0x1C1F34;
    }
}
