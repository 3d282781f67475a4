/*
 * Shows one currency on the HUD as an icon, an amount and an optional notification mark, all laid
 * over a nine-slice background bubble. The sized constructor builds every child sprite from a
 * currency ID string. The parameterless constructor expects the sprites to be assigned from
 * outside, then wires the tooltip in Init once the control is added to the stage, and RefreshID
 * turns CurrencyType into an ID. The resolved ID is passed to ToToken() for the icon, tooltip data
 * and storage cap. Setting CurrencyValue reformats the text, Bump animates the icon while adding
 * to the amount, and HasNotif runs a self-rescheduling pulse of the mark.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Data.Extensions;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using System;
using System.ComponentModel;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.HUD.Controls
{
    [AllowFastAccess]
    public class CurrencyButton : Ixtarex.Engine.UI.Controls.Control
    {
        /// <summary>
        /// The key passed to ToToken() for the icon, tooltip and storage cap. It is set by the
        /// sized constructor or by RefreshID from CurrencyType.
        /// </summary>
        string _currencyID;
        CurrencyID currencyType;
        string _currency;
        int _currencyValue;

        /// <summary>
        /// The resting Y of the notification mark, captured when it is created and restored, along
        /// with a scale of 1, when HasNotif is turned off.
        /// </summary>
        float _notificationPosY;
        /// <summary>
        /// The icon's resting scale, which Bump tweens back to. It is captured after the icon has
        /// been sized, so a pop that starts during an earlier tween still returns here.
        /// </summary>
        float _icoScale;
        ToolTipHitZone _toolTipHitZone;

        /// <summary>
        /// The pending delayed call that fires the next pulse; _bumpNotif holds the scale tween
        /// currently running on the mark.
        /// </summary>
        Tween _interval;
        Tween _bumpNotif;
        private const float _buttonSize = 147f;

        public bool HasNotif
        {
            get
            {
                // Reports false rather than throwing when no notification sprite exists.
                return (_notification != null) ? _notification.Visible : false;
            }

            set
            {
                // The setter assumes _notification has been assigned.
                _notification.Visible = value;

                if (_notification.Visible)
                {
                    // The first pulse comes after 1250 ms. After that, BumpNotif reschedules
                    // itself every 2000 ms until false is assigned here.
                    _interval = Tween.DelayedCall(1250, BumpNotif);
                }
                else
                {
                    // Both the pending call and the running tween are stopped so the pulse loop
                    // cannot restart after the mark is hidden.
                    if (_interval != null)
                    {
                        _interval.Stop();
                    }
                    if (_bumpNotif != null)
                    {
                        _bumpNotif.Stop();
                    }
                    _notification.Y = _notificationPosY;
                    _notification.ScaleX = _notification.ScaleY = 1f;
                }
            }
        }


        [Category("Currency")]
        public CurrencyID CurrencyType
        {
            get
            {
                return currencyType;
            }
            set
            {
                currencyType = value;
                // Before the sprites are assigned, the ID falls back to the keys constant. Init
                // later calls RefreshID, which maps CurrencyType properly.
                if (mc_img == null)
                {
                    _currencyID = Constants.CURRENCYID_KEYS;
                }
                else
                    RefreshID();
            }
        }

        public string currency
        {
            get
            {
                return _currency;
            }
            set
            {
                _currency = value;
            }
        }

        public int CurrencyValue
        {
            get
            {
                return _currencyValue;
            }
            set
            {
                // Every assignment reformats the text, including the += and clamping done in Bump.
                _currencyValue = value;
                RefreshAmount();
            }
        }

        [Category("Sprites")]
        public TextBase txt_count { get; set; }

        [Category("Sprites")]
        public BitmapBase mc_img { get; set; }

        [Category("Sprites")]
        public NineSliceSprite mc_dark_bg_bubble { get; set; }

        [Category("Sprites")]
        public BitmapBase _notification { get; set; }

        [Category("Sprites")]
        public ControlBase PlusButtonControl { get; set; }

        /// <summary>
        /// The sprites are expected to be assigned externally, so the wiring is deferred until the
        /// control reaches the stage.
        /// </summary>
        public CurrencyButton()
        {
            AddedToStage += Init;
        }

        private void Init(object sender, EventArgs e)
        {
            // Runs first so that _currencyID matches CurrencyType, and the icon is already 72x72,
            // before the tooltip token and hit zone size are derived.
            RefreshID();
            TokenToolTipData t = new TokenToolTipData(_currencyID.ToToken());
            // The hit zone is 1.4 times the icon size and shifted up-left by 20% of its own size.
            // For a 72x72 icon, the zone is 100.8 square and placed at (-20.16, -20.16).
            _toolTipHitZone = new ToolTipHitZone(mc_img.Width * 1.4f, mc_img.Height * 1.4f, t, 0f);
            _toolTipHitZone.X = -_toolTipHitZone.Width * 0.2f;
            _toolTipHitZone.Y = -_toolTipHitZone.Height * 0.2f;
            _toolTipHitZone.TooltipData.ShowDesc = true;
            _toolTipHitZone.TooltipData.ShowFind = false;
            _toolTipHitZone.TooltipData.ShowDuration = false;
            AddChild(_toolTipHitZone);
            _icoScale = mc_img.ScaleY;
            // Unsubscribing makes this setup run only on the first stage add.
            AddedToStage -= Init;
        }

        public CurrencyButton(float width, float height, string currencyID)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);


            _currencyID = currencyID;

            // Keys and blueprint currency use a different bubble asset with different slice values
            // from the other currencies.
            if (_currencyID != Constants.CURRENCYID_KEYS && _currencyID != Constants.BLUEPRINT_CURRENCY)
            {
                mc_dark_bg_bubble = new NineSliceSprite("Menus/assets/png/" + Hud.bg_currency, 288f, 75f, 0, 78f, 0, 22f);
            }
            else
            {
                mc_dark_bg_bubble = new NineSliceSprite("Menus/assets/png/" + Hud.bg_currency_keys, 288f, 75f, 0, 20f, 0, 25f);
            }


            mc_dark_bg_bubble.Name = "mc_bg";
            AddChild(mc_dark_bg_bubble);
            txt_count = new TextBase();
            txt_count.Name = "txt_count";
            // The keys amount is centred across the whole bubble. Other currencies are
            // left-aligned in a 155-wide box starting at X 60, to the right of the icon.
            if (_currencyID == Constants.CURRENCYID_KEYS)
            {
                txt_count.Width = mc_dark_bg_bubble.Width;
                txt_count.X = 10;
                txt_count.Align = TextFormatAlign.Center;
            }
            else
            {
                txt_count.X = 60;
                txt_count.Width = 155;
                txt_count.Align = TextFormatAlign.Left;
            }

            txt_count.AntiSpillType = AntiSpillType.None;
            AlignText();
            txt_count.FontName = "rajdhani_semibold";

            txt_count.StyleSheet = TextColors.GetCurrencyStyleSheet();
            txt_count.FontSize = 40;
            // Placeholder text until CurrencyValue is first set.
            txt_count.Text = "0000";
            AddChild(txt_count);

            mc_img = new BitmapBase();
            mc_img.Name = "mc_img";
            AddChild(mc_img);
            // The control itself ignores the mouse while its children, such as the tooltip hit
            // zone, still receive input.
            MouseEnabled = false;
            MouseChildren = true;

            AlignAsset();

            mc_img.Img = _currencyID.ToToken().ProductionWheelIcon;
            mc_img.Center();

            // Fixes the height at 80 and copies the vertical scale to X so the icon keeps its
            // aspect ratio.
            mc_img.Height = 80;
            mc_img.ScaleX = mc_img.ScaleY;

            _icoScale = mc_img.ScaleY;

            mc_img.X = 30;

            // The keys icon sits 3 px above the bubble's vertical centre; other icons sit exactly
            // on it.
            if(_currencyID == Constants.CURRENCYID_KEYS)
            {
                mc_img.Y = mc_dark_bg_bubble.Y + mc_dark_bg_bubble.Height * 0.5f - 3f;
            }
            else
            {
                mc_img.Y = mc_dark_bg_bubble.Y + mc_dark_bg_bubble.Height * 0.5f;
            }

            _notification = new BitmapBase();
            _notification.Visible = false;
            _notification.Img = "Menus/assets/png/" + Hud.promo_mark;
            _notification.NormalizedPivot = new Vector2(0.5f, 0.5f);
            // With a centred pivot, the mark's right edge lands 10 px inside the anchor width. For
            // a width of 300 and a 40 px mark, X = 300 - 20 - 10 = 270.
            _notification.X = AnchorBounds.Width - _notification.Width * 0.5f - 10f;
            _notificationPosY = _notification.Y = -5f;
            // Parenting the mark to the bubble makes it scale along with the bubble when BumpBg
            // runs.
            mc_dark_bg_bubble.AddChild(_notification);



            // A nearly transparent rectangle spanning the full width and 10 px more than the
            // height.
            RectangleSprite anchor = new RectangleSprite(new Rectangle(0, 0, width, height + 10f), Color32.Black, Color32.Black, 1, -1, -1);
            anchor.Alpha = 0.00001f;
            AddChild(anchor);

            TokenToolTipData t = new TokenToolTipData(_currencyID.ToToken());
            _toolTipHitZone = new ToolTipHitZone(mc_img.Width * 1.4f, mc_img.Height * 1.4f, t, 0f);
            _toolTipHitZone.X = -_toolTipHitZone.Width * 0.2f;
            _toolTipHitZone.Y = -_toolTipHitZone.Height * 0.2f;
            _toolTipHitZone.TooltipData.ShowDesc = true;
            _toolTipHitZone.TooltipData.ShowFind = false;
            _toolTipHitZone.TooltipData.ShowDuration = false;
            AddChild(_toolTipHitZone);


        }



        /// <summary>
        /// A MaxStorageAmount of -1 means uncapped, so only the number is shown. Capped currencies
        /// show "value/cap", and once the value reaches the cap (for example 50 of 50) the value is
        /// wrapped in the "blue" class of the currency style sheet.
        /// </summary>
        private void RefreshAmount()
        {
            if (_currencyID.ToToken().MaxStorageAmount == -1)
            {
                txt_count.Text = TextUtilities.FormatNumber(_currencyValue, 7, 2, 1);
            }
            else
            {
                if (CurrencyValue < _currencyID.ToToken().MaxStorageAmount)
                {
                    txt_count.Text = TextUtilities.FormatNumber(_currencyValue, 4, 2, 1) + "/" + _currencyID.ToToken().MaxStorageAmount;
                }
                else
                {
                    txt_count.Text = "<span class='blue'>" + TextUtilities.FormatNumber(CurrencyValue, 4, 2, 1) + "</span>/" + _currencyID.ToToken().MaxStorageAmount;
                }
            }
        }

        private void RefreshID()
        {
            // Does nothing until the sprites exist; CurrencyType's setter relies on this.
            if (mc_img == null)
                return;

            // The plus button is shown first and hidden only for keys, so switching away from keys
            // makes it visible again.
            if (PlusButtonControl != null)
            {
                PlusButtonControl.Visible = true;
            }

            // Each case sets the text offset, the ID and the icon. The default case keeps the
            // current ID and image but still resizes them below.
            switch (CurrencyType)
            {
                case CurrencyID.KEYS:
                    txt_count.X = 56f;
                    _currencyID = Constants.CURRENCYID_KEYS;
                    mc_img.Img = "Menus/assets/png/newUIAssets/icons/key_icon_64.png";
                    if (PlusButtonControl != null)
                    {
                        PlusButtonControl.Visible = false;
                    }
                    break;
                case CurrencyID.COINS:
                    txt_count.X = 40f;
                    _currencyID = Constants.CURRENCYID_SOFT;
                    mc_img.Img = "Menus/assets/png/newUIAssets/icons/coin_icon_64.png";
                    break;
                case CurrencyID.CASH:
                    txt_count.X = 40f;
                    _currencyID = Constants.CURRENCYID_HARD;
                    mc_img.Img = "Menus/assets/png/newUIAssets/icons/cash_icon_64.png";
                    break;
                case CurrencyID.BPTOKENS:
                    txt_count.X = 56f;
                    _currencyID = Constants.BLUEPRINT_TOKENS;
                    mc_img.Img = _currencyID.ToToken().ProductionWheelIcon;
                    break;
                case CurrencyID.BPCURRENCY:
                    txt_count.X = 56f;
                    _currencyID = Constants.BLUEPRINT_CURRENCY;
                    mc_img.Img = _currencyID.ToToken().ProductionWheelIcon;
                    break;
                default:
                    break;
            }
            // Applied after every case so all icons end up the same 72x72 size.
            mc_img.Size = new Vector2(72f, 72f);
            UpdateLayout();
        }

        private void AlignAsset()
        {
            // The X is offset by half the icon width, and the Y sits 12 px above the bubble's
            // centre.
            mc_img.X = 35 + (mc_img.Width * 0.5f);
            mc_img.Y = mc_dark_bg_bubble.Y + mc_dark_bg_bubble.Height * 0.5f - 12f;
            AlignText();
        }

        private void AlignText()
        {
            // Centres the text vertically in the bubble, using the text's height at the moment of
            // the call.
            txt_count.Y = mc_dark_bg_bubble.Y + mc_dark_bg_bubble.Height * 0.5f - txt_count.TextHeight * 0.5f;
        }


        /// <summary>
        /// The icon pops to its resting scale plus 0.2 and eases back over 420 ms, whether or not
        /// any value is added.
        /// </summary>
        public void Bump(int value = 0, bool allowOverflow = false)
        {
            mc_img.ScaleX = mc_img.ScaleY = _icoScale + 0.2f;
            Tween.To(mc_img, 420,
                new TweenProperties(
                    new { scaleX = _icoScale, scaleY = _icoScale }
                    , 0, Easing.Quartic.EaseOut));

            // Unless allowOverflow is set, a capped currency is clamped. At or above the cap,
            // nothing is added. If the sum would reach the cap, the value is set to it; for
            // example, a cap of 100, a value of 95 and a bump of 10 gives 100.
            if ((!allowOverflow) && (_currencyID.ToToken().MaxStorageAmount != -1))
            {
                if (_currencyValue >= _currencyID.ToToken().MaxStorageAmount)
                {
                    return;
                }

                else if (CurrencyValue + value >= _currencyID.ToToken().MaxStorageAmount)
                {
                    CurrencyValue = _currencyID.ToToken().MaxStorageAmount;
                    return;
                }
            }

            //this is required here as we can recieve the currency amounts multiple times
            //and then, of course, during animations it causes weird jumps on the Currency

            CurrencyValue += value;

        }

        /// <summary>
        /// Pulses the plus button if one is present, otherwise the bubble, from 1.2 back to 1 over
        /// 420 ms. The pivot is centred first so the scaling happens around the middle.
        /// </summary>
        public void BumpBg()
        {
            if(PlusButtonControl != null)
            {
                PlusButtonControl.NormalizedPivot = new Vector2(0.5f, 0.5f);
                PlusButtonControl.ScaleX = PlusButtonControl.ScaleY = 1.2f;
                Tween.To(PlusButtonControl, 420,
                    new TweenProperties(
                        new { scaleX = 1, scaleY = 1 }
                        , 0, Easing.Quartic.EaseOut));
            }
            else
            {
                mc_dark_bg_bubble.NormalizedPivot = new Vector2(0.5f, 0.5f);
                mc_dark_bg_bubble.ScaleX = mc_dark_bg_bubble.ScaleY = 1.2f;
                Tween.To(mc_dark_bg_bubble, 420,
                    new TweenProperties(
                        new { scaleX = 1, scaleY = 1 }
                        , 0, Easing.Quartic.EaseOut));
            }
           
        }

        void BumpNotif(System.Object sender)
        {
            // Stopping the previous call and tween before scheduling new ones keeps at most one of
            // each alive. The call reschedules itself every 2000 ms.
            _interval?.Stop();
            _interval = Tween.DelayedCall(2000, BumpNotif);
            _bumpNotif?.Stop();
            // The first half of the pulse grows the mark to 1.25 over 250 ms; OnBumpPart1Complete
            // then shrinks it back.
            _bumpNotif = Tween.To(_notification, 250,
               new TweenProperties(
                   new { scaleX = 1.25f, scaleY = 1.25f }
                   , 0, Easing.Back.EaseIn)
                   { OnComplete = OnBumpPart1Complete });
        }

        private void OnBumpPart1Complete(System.Object sender)
        {
            // Returns the mark to scale 1 over 420 ms after a 50 ms delay, using the custom curve
            // below.
            _bumpNotif = Tween.To(_notification, 420,
               new TweenProperties(
                   new { scaleX = 1f, scaleY = 1f }
                   , 50, smoothBack));
        }

        /// <summary>
        /// An easing function taking (time, start, change, duration). t is normalised to 0..1 and
        /// run through a quintic whose coefficients sum to 1, so it starts at b and ends exactly at
        /// b + c. At t = 0.5 the factor is about 1.48, so the value overshoots the target and then
        /// comes back to it.
        /// </summary>
        private double smoothBack(double t, double b, double c, double d)
        {
            t /= d;
            double ts = t * t;
            double tc = ts * t;
            return b + c * (6.0525 * tc * ts + -15.3575 * ts * ts + 14.61 * tc + -10.305 * ts + 6 * t);
        }
    }
}
