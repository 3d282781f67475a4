/*
 * Shows a countdown to a racing event's end date, with a timer icon and an "available" caption, on
 * a control built from a UI template. Start stores the event, builds the icon markup at IconHeight
 * and turns on per-frame advancing. Advance then rewrites the label each frame until the end date
 * passes or the stage, label or event is missing. Both labels are laid out once, on the first
 * frame that finds the timer label empty.
 */
namespace UserInterface.Menus.EventMenu
{
    using Assets;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Engine.UI.Sprites;
    using Game;
    using Game.Components.Gameplay.MiniGames.Events.FaceOff;
    using Game.Utils;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using UserInterface.Utilities;

    [UIAsset("Menus/UITemplates/menu/event_menu/car_center_timer.ui")]
    public class CarCenterTimer : ContainerControl
    {
        private RacingEventComponent _currentEvent;
        private string _timerIcon;
        [Category("Sprites")]
        public NineSliceSprite TimerBackground { get; set; }
        [Category("Sprites")]
        public Textended TimerLabel { get; set; }
        [Category("Sprites")]
        public Textended AvailableLabel { get; set; }
        [Category("Properties")]
        public int IconHeight { get; set; } = 20;

        public void Start(RacingEventComponent currentEvent)
        {
            this._currentEvent = currentEvent;
            // Built once here, so changing IconHeight after Start has no effect until Start is
            // called again.
            this._timerIcon = MenuUtils.GetHtmlScaledIcon(common.icn_timer, IconHeight, 0, 0);
            base.NeedsAdvance = true;
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // Recomputed every frame: leaving the stage or losing the label or event turns
            // advancing off, and in this class only Start turns it back on.
            base.NeedsAdvance = ((((base.Stage != null) && (TimerLabel != null)) && (this._currentEvent != null)));
            if (base.NeedsAdvance)
            {
                bool isFirstUpdate = string.IsNullOrEmpty(this.TimerLabel.HtmlText);
                // Once server time reaches EndDate the label shows a zero span and advancing
                // stops.
                if (ServerTime.Now < this._currentEvent.Data.EndDate)
                {
                    this.TimerLabel.HtmlText = this._timerIcon + " " + MenuUtils.GetEventTime(this._currentEvent.Data.EndDate - ServerTime.Now, "");
                }
                else
                {
                    this.TimerLabel.HtmlText = this._timerIcon + " " + MenuUtils.GetEventTime(new TimeSpan(0L), "");
                    base.NeedsAdvance = false;
                }
                if (isFirstUpdate)
                {
                    this.AvailableLabel.Text = "menu.AVAILABLE".LocString(false);
                    if (TimerBackground != null)
                    {
                        this.TimerLabel.Width = this.TimerBackground.Width;
                        this.AvailableLabel.Width = this.TimerBackground.Width;
                    }
                    // Places each label centred on 45% of the control's width; e.g. width 200 and
                    // label width 80 give X = 90 - 40 = 50.
                    this.TimerLabel.X = (base.Width * 0.45f) - this.TimerLabel.AnchorBounds.Width * 0.5f;
                    this.AvailableLabel.X = (base.Width * 0.45f) - this.AvailableLabel.AnchorBounds.Width * 0.5f;
                }
            }
        }
    }
}
