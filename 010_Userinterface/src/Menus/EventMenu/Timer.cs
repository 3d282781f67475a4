/*
 * Shows an icon and a localised "ends in" countdown to an end date, switching to an "event ended"
 * text once server time reaches it. Either Start overload stores the date, builds the icon markup
 * and turns on advancing. Advance updates the label each frame. On the first frame that finds the
 * label empty, it also sets the font size and lays the label out over its background.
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

    [UIAsset("Menus/UITemplates/menu/event_menu/timer.ui")]
    public class Timer : ContainerControl
    {
        private string _timerIcon;
        private DateTime _endDate;
        [Category("Sprites")]
        public NineSliceSprite TimerBackground { get; set; }
        [Category("Sprites")]
        public Textended TimerLabel { get; set; }
        [Category("Properties")]
        public int IconHeight { get; set; } = 30;

        /// <summary>
        /// A null event is ignored and advancing is left as it was.
        /// </summary>
        public void Start(RacingEventComponent currentEvent)
        {
            if (currentEvent != null)
            {
                this.Start(currentEvent.Data.EndDate);
            }
        }

        internal void Start(DateTime endDate)
        {
            this._endDate = endDate;
            this._timerIcon = MenuUtils.GetHtmlScaledIcon(common.icn_timer, IconHeight, 0, 0);
            base.NeedsAdvance = true;
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // There is no check that Start ran, so if Advance runs first, _endDate is still
            // default(DateTime) and the label goes straight to the ended text.
            base.NeedsAdvance = ((base.Stage != null) && (TimerLabel != null));
            if (base.NeedsAdvance)
            {
                bool isFirstUpdate = string.IsNullOrEmpty(this.TimerLabel.HtmlText);
                if (isFirstUpdate)
                {
                    // Squeezing stays off while the first text is set and the font size read; it
                    // is switched to Squeeze before the label is sized.
                    this.TimerLabel.AntiSpillType = AntiSpillType.None;
                }
                if (ServerTime.Now < this._endDate)
                {
                    this.TimerLabel.HtmlText = this._timerIcon + " " + "event.ENDS_IN".LocString(MenuUtils.GetEventTime(this._endDate - ServerTime.Now, ""));
                }
                else
                {
                    this.TimerLabel.HtmlText = this._timerIcon + " " + "event.EVENT_ENDED".LocString(false);
                    base.NeedsAdvance = false;
                }
                if (isFirstUpdate)
                {
                    float radius;
                    int fontSize;
                    // If the markup opens with a font size tag, the number between the quotes
                    // becomes the label's font size; for <font size="24">..., sizeText ends as 24.
                    // A non-numeric value leaves FontSize unchanged.
                    if (this.TimerLabel.HtmlText.StartsWith("<font size=\""))
                    {
                        string sizeText = this.TimerLabel.HtmlText.Substring(0, this.TimerLabel.HtmlText.IndexOf("\">"));
                        sizeText = sizeText.Substring("<font size=\"".Length);
                        if (int.TryParse(sizeText, out fontSize))
                        {
                            this.TimerLabel.FontSize = fontSize;
                        }
                    }
                    this.TimerLabel.AntiSpillType = AntiSpillType.Squeeze;
                    if (TimerBackground != null)
                    {
                        this.TimerLabel.Width = this.TimerBackground.Width;
                        this.TimerLabel.Height = this.TimerBackground.Height;
                    }
                    // Centres the text on the background width, or on the control's width when
                    // there is no background; e.g. 300 and text width 120 give X = 150 - 60 = 90.
                    radius = this.TimerBackground?.Width ?? base.Width;
                    this.TimerLabel.X = (radius * 0.5f) - (this.TimerLabel.TextWidth * 0.5f);
                }
            }
        }
    }
}
