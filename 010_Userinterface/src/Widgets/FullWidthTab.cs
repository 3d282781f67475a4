/*
 * Shows a full-width tab button that reports its own Index through onTabSelected when clicked, and
 * switches its label between two text colors as it is pressed, released, enabled or disabled. The
 * click handler is attached only while the tab is on stage. Tapping replays a bump tween that
 * widens the Disabled element.
 */
using System;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Controls;

namespace UserInterface.Widgets
{
    [UIAsset("Menus/UITemplates/components/full_width_tab.ui")]
    public class FullWidthTab : FancyButtonAnimated
    {
        public delegate void OnTabSelected(int index);

        public OnTabSelected onTabSelected;

        public int Index;

        public DisplayObject Content;

        public FullWidthTab()
        {
            RemovedFromStage += FullWidthTab_RemovedFromStage;
            // Removing before adding means a tab that is added to the stage again keeps only one
            // TabSelected handler, so one click never reports the Index twice.
            AddedToStage += FullWidthTab_AddedToStage;
            TouchEnd += onTouchEnd;
        }

        private void onTouchEnd(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // A disabled tab keeps the color that SetInteractability gave it, instead of being
            // reset when a touch ends.
            if (!interactable) return;
            ((Textfield)Label).TextColor = 16777215u;
        }

        private void FullWidthTab_AddedToStage(object sender, EventArgs e)
        {
            onClick -= TabSelected;
            onClick += TabSelected;
        }

        private void FullWidthTab_RemovedFromStage(object sender, EventArgs e)
        {
            // While off stage, clicks no longer reach onTabSelected.
            onClick -= TabSelected;
        }

        private void TabSelected()
        {
            this.onTabSelected?.Invoke(Index);
        }

        protected override void SetInteractability(bool value)
        {
            base.SetInteractability(value);
            // The same two label colors are used by the press and release animations.
            if (value)
            {
                ((Textfield)Label).TextColor = 16777215u;
            }
            else
            {
                ((Textfield)Label).TextColor = 1121599u;
            }
        }

        protected override void PlayPressAnim()
        {
            ((Textfield)Label).TextColor = 1121599u;
        }

        protected override void PlayTapAnim()
        {
            OnCompleteTapAnim(this);
            KillAllAnim();
            // The width is reset to 190 before tweening to 320 over 400, so each tap replays the
            // same growth from the start instead of carrying on from where an interrupted tween
            // stopped.
            Disabled.Size = new Vector2(190f, Disabled.Size.Y);
            _bumpAnim = Tween.To(Disabled, 400f, new TweenProperties(null)
            {
                ToValues = new
                {
                    Size = new Vector2(320f, Disabled.Size.Y)
                }
            });
        }

        protected override void PlayReleaseAnim()
        {
            base.PlayReleaseAnim();
            ((Textfield)Label).TextColor = 16777215u;
        }

    }
}
