/*
 * Shows a countdown, an icon plus a text label, for one GameItemData and hides itself once no time
 * is left. SetContent stores the data and computes the time at once; while the time is positive
 * NeedsAdvance stays on, so each Advance recomputes it, and removal from the stage turns advancing
 * off. Resize sizes the background, icon and label from the box size and margins, and AlignText
 * places icon and label across the box according to Align and IsTimeLeft. The layout setters rerun
 * one of these two.
 */
using Game.Components.CRM;
using Game.Utils;
using System;
using Engine = Ixtarex.Engine;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    [Engine.UI.Flash.Display.UIAsset("Menus/UITemplates/iap/time_box.ui")]
    public class IAPTimeBox : Engine.UI.Controls.ContainerControl
    {
        /// <summary>
        /// UpdateTime reads this directly, so SetContent must run before any Advance.
        /// </summary>
        private GameItemData _data;
        private Engine.UI.Sprites.NineSliceSprite bg;
        private Controls.BitmapBase ico;
        private Controls.TextBase label;

        private Engine.UI.Layout.HorizontalAnchor _align = Engine.UI.Layout.HorizontalAnchor.Center;
        private float _icoPadding = 10f;
        private bool _isTimeLeft = true;
        private float _icoMargin = 20f;
        private float _width = 450f;
        private string _locId = "";
        private float _bgHMargin = 0f;
        private float _height = 52f;
        public Engine.UI.Sprites.NineSliceSprite Bg => bg;

        public Controls.TextBase Label => label;

        public Engine.UI.Layout.HorizontalAnchor Align
        {
            get { return _align; }
            set
            {
                _align = value;
                AlignText();
            }
        }
        public float IcoPadding
        {
            get { return _icoPadding; }
            set
            {
                _icoPadding = value;
                // Resize reads bg, ico and label, so this and the other layout setters need those
                // children in place.
                Resize(_width, _height);
            }
        }
        public bool IsTimeLeft
        {
            get { return _isTimeLeft; }
            set 
            { 
                _isTimeLeft = value;
                AlignText();
            }
        }
        public float IcoMargin
        {
            get { return _icoMargin; }
            set
            {
                _icoMargin = value;
                Resize(_width, _height);
            }
        }
        public float BoxWidth
        {
            get { return _width; }
            set
            {
                _width = value;
                Resize(_width, _height);
            }
        }
        public string LocId
        {
            get { return _locId; }
            // Unlike the other setters this neither relayouts nor refreshes the text; a new LocId
            // appears on the next SetTime.
            set { _locId = value; }
        }
        public float BgHMargin
        {
            get { return _bgHMargin; }
            set
            {
                _bgHMargin = value;
                Resize(_width, _height);
            }
        }
        public float BoxHeight
        {
            get { return _height; }
            set
            {
                _height = value;
                Resize(_width, _height);
            }
        }

        public IAPTimeBox()
        {
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            // Only stops per-frame updates; UpdateTime turns NeedsAdvance back on if it runs again
            // with time left.
            NeedsAdvance = false;
        }

        private void Resize(float width, float height)
        {
            _width = width;
            _height = height;
            AnchorBounds = new Engine.UI.Flash.Geom.Rectangle(0, 0, _width, _height);

            bg.X = -_bgHMargin;
            // The background extends BgHMargin past each side, e.g. width 450 and margin 5 give X
            // of -5 and width 460.
            bg.Width = _width + _bgHMargin * 2f;
            bg.Height = _height;
            // The icon shrinks by IcoMargin, keeps its aspect ratio and is centred vertically:
            // height 52 and margin 20 give a 32-high icon at Y 10.
            ico.Height = _height - _icoMargin;
            ico.ScaleX = ico.ScaleY;
            ico.Y = _height * 0.5f - ico.Height * 0.5f;

            // The label gets the width the icon leaves; its position comes from AlignText, rerun
            // here because widths changed.
            label.Width = _width - (float)ico.Width;
            label.Height = _height;
            AlignText();
        }

        private void AlignText()
        {
            // Combined width of icon, gap and rendered text, used to centre the pair, e.g. 32 + 10
            // + 100 = 142.
            var boxWidth = (float)ico.Width + _icoPadding + (float)label.TextWidth;
            switch(_align)
            {
                case Engine.UI.Layout.HorizontalAnchor.Left:
                {
                    ico.X = 0;
                    label.X = (float)ico.Width + _icoPadding;
                }
                break;

                case Engine.UI.Layout.HorizontalAnchor.Center:
                {
                    if(_isTimeLeft)
                    {
                        // Icon first, then text: in a 450-wide box the example above puts the icon
                        // at 154 and the label at 196.
                        ico.X = AnchorBounds.Width * 0.5f - boxWidth * 0.5f;
                        label.X = ico.X + (float)ico.Width + _icoPadding;
                    }
                    else
                    {
                        // Text first, then icon: label at 154 and icon at 154 + 100 + 10 = 264.
                        label.X = AnchorBounds.Width * 0.5f - boxWidth * 0.5f;
                        ico.X = label.X + (float)label.TextWidth + _icoPadding;
                    }
                }
                break;

                case Engine.UI.Layout.HorizontalAnchor.Right:
                {
                    // The icon sits on the right edge and the label lies left of it by its full
                    // field width plus padding, not by its text width.
                    ico.X = (float)AnchorBounds.Width - (float)ico.Width;
                    label.X = ico.X - (float)label.Width - _icoPadding;
                }
                break;

                default:
                {
                    // Any other anchor value falls back to centring with the icon first,
                    // regardless of IsTimeLeft.
                    ico.X = AnchorBounds.Width * 0.5f - boxWidth * 0.5f;
                    label.X = ico.X + (float)ico.Width + _icoPadding;
                }
                break;
            }
        }

        public void SetTime(double time)
        {
            if(_locId != "")
            {
                // The time is in milliseconds; with a LocId set, the formatted time is passed into
                // the localised string, otherwise it is shown alone.
                label.Text = _locId.LocString($"{Utilities.TextUtilities.FormatTime(time, false)}");
            }
            else
            {
                label.Text = $"{Utilities.TextUtilities.FormatTime(time, false)}";
            }

            // The text width may have changed, so positions are recomputed.
            AlignText();
        }

        public void SetContent(GameItemData data)
        {
            _data = data;
            UpdateTime();
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            UpdateTime();
        }

        private void UpdateTime()
        {
            // A pending next-bundle time takes precedence over the item's own remaining time; with
            // neither, the time is 0 and the box hides.
            double timeRemaining = _data.RemainingTime?.TotalMilliseconds ?? 0;
            if(_data.NextBundleRemainingTime() != null)
            {
                timeRemaining = _data.NextBundleRemainingTime().Value.TotalMilliseconds;
            }

            if(timeRemaining > 0)
            {
                Visible = true;
                SetTime(timeRemaining);

                // Keeps Advance calls coming so the countdown ticks; once the time reaches 0 the
                // else branch stops them and hides the box.
                NeedsAdvance = true;
            }
            else
            {
                NeedsAdvance = false;
                Visible = false;
            }
        }

        private void InitializeEvents()
        {

        }
    }
}
