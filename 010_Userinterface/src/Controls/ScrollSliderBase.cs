/*
 * Builds a scroll bar from a caller-supplied track sprite and handle sprite, storing them in the
 * base fields and adding the track before the handle so the handle sits above it.
 */
#region

using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

#endregion

namespace UserInterface.Controls
{
    [AdaptTo("[UserInterface.dll]UserInterface.Controls.ScrollBar,[:Extension]")]
    public class ScrollSliderBase : ScrollBar
    {
        public ScrollSliderBase(Sprite track, Sprite handle)
        {
            slot = track;
            this.handle = handle;
            AddChild(slot);
            AddChild(handle);
        }
    }
}
