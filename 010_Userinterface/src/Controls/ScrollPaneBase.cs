using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Controls
{
    [AdaptTo("[UserInterface.dll]UserInterface.Controls.ScrollPane,[:Extension]")]
    public class ScrollPaneBase : ScrollPane
    {
        /// <summary>
        /// Indicates whether you can begin to drag the display object. Not locked by default.
        /// </summary>
        public bool IsLocked = false;

        /// <summary>
        /// While IsLocked is set a touch never reaches the base handler, so no drag can start; a
        /// drag already in progress is not stopped here.
        /// </summary>
        protected override void TouchBeginHandler(object sender, TouchEventArgs touchEvent)
        {
            if (!IsLocked)
            {
                base.TouchBeginHandler(sender, touchEvent);
            }
        }
    }
}
