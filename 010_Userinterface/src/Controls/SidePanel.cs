/*
 * Slides a container's content in from the left or right edge on Show and out again on Hide, with
 * Toggle choosing between them by Visible. The content is offset down by the freemium bar height.
 * Visible becomes false only when the hide tween completes.
 */
#region

using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using UserInterface.Config;

#endregion

namespace UserInterface.Controls
{
    [AdaptTo("[UserInterface.dll]UserInterface.Controls.ContainerBase,[:Extension]")]
    public class SidePanel : ContainerBase
    {
        public enum SidePanelSide
        {
            Left,
            Right
        }

        /// <summary>
        /// Holds the hide tween so its completion handler can unsubscribe; it is null when no hide
        /// is running.
        /// </summary>
        protected Tween _tween;

        public SidePanel()
        {
            mc_content.Y = Global.FreemiumBarHeight;
        }

        public SidePanelSide Side { get; set; } = SidePanelSide.Left;

        public Ixtarex.Engine.UI.Flash.Geom.Rectangle Bounds { get; set; }

        public override void Show()
        {
            base.Show();
            // Bounds are measured on the first Show while their width is zero, then reused.
            if (Bounds.Width == 0)
                Bounds = mc_content.GetBounds(this);

            if (Side == SidePanelSide.Left)
            {
                // Starts fully past the left edge and slides to X = 0.
                mc_content.X = -Bounds.Width;
                Tween.To(mc_content, Global.AnimationDurationDefault, new TweenProperties(new {X = 0}));
            }

            else
            {
                // Starts at the master's right edge and slides until the content's right side
                // lines up with it.
                mc_content.X = Global.Master.Right;
                Tween.To(mc_content, Global.AnimationDurationDefault, new TweenProperties(new {X = Global.Master.Right - Bounds.Width}));
            }
        }

        public override void Hide()
        {
            if (Side == SidePanelSide.Left)
                _tween = Tween.To(mc_content, Global.AnimationDurationDefault, new TweenProperties(new {X = -mc_content.Width}));
            else
                _tween = Tween.To(mc_content, Global.AnimationDurationDefault, new TweenProperties(new {X = Global.Master.Right}));
            _tween.Complete += HideCompleteHandler;
        }

        private void HideCompleteHandler(object sender)
        {
            _tween.Complete -= HideCompleteHandler;
            _tween = null;
            // The panel stays visible during the slide-out animation.
            Visible = false;
        }

        public void Toggle()
        {
            if (Visible)
                Hide();
            else
                Show();
        }
    }
}
