/*
 * Shows a token icon beside a formatted quantity on a resizable background, with the pair laid out
 * either centred or left-aligned. SetContent sets the tooltip data, icon image and label text,
 * then rescales and places the icon and label unless told not to. Size setters go through Resize,
 * which updates the anchor bounds, the background and the label height, then ResizeIco. ResizeIco
 * fits the icon to the box height and records the scale that Bump pops from. Bump and
 * AnimateSetText change the shown quantity, either with an icon pop or with a counting tween
 * through Amount.
 */
using Game.Components.CRM;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using System;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    [UIAsset("Menus/UITemplates/iap/currency_box.ui")]
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\IAPBundlePopup\\Component\\IAPCurrencyBox.cs")]
    public class IAPCurrencyBox : ContainerControl, IToolTippable, IFastAccess
    {
        private int _quantity;
        private Tween _bumpAnim;
        /// <summary>
        /// Resting icon scale. Bump pops above it and eases back to it. It is captured when the box
        /// is added to the stage and refreshed by each ResizeIco.
        /// </summary>
        private float _icoScale;
        private NineSliceSprite bg;
        private BitmapBase ico;
        private TextBase label;

        public IToolTipData TooltipData { get; private set; }
        public BitmapBase Ico { get => ico; }

        private float _bottomMargin = 0;
        public float IcoMargin { get => _icoMargin; set { _icoMargin = value; ResizeIco(); } }
        public float BottomMargin { get => _bottomMargin; set { _bottomMargin = value; AlignIco(); } }
        private float _icoMargin = 20;
        private float _width = 330;
        private float _height = 70;
        public float BoxWidth { get => _width; set { _width = value; Resize(_width, _height); } }
        public float BoxHeight { get => _height; set { _height = value; Resize(_width, _height); } }
        private bool _isCentered = true;
        public bool IsCentered
        {
            get => _isCentered;
            set
            {
                _isCentered = value;
                ResizeIco();
                AlignText();
            }
        }

        /// <summary>
        /// Exposed as float so a tween can drive it. The setter truncates toward zero, so 12.7
        /// becomes 12, and reformats the label without re-running layout.
        /// </summary>
        public float Amount
        {
            get => _quantity; set
            {
                _quantity = (int)value;
                label.Text = TextUtilities.FormatNumber(_quantity);
            }
        }

        public IAPCurrencyBox()
        {
            MouseChildren = false;
            // Init reads ico's scale, so ico must exist once the box reaches the stage.
            AddedToStage += Init;
        }

        private void Init(object sender, EventArgs e)
        {
            _icoScale = ico.ScaleX;
        }

        public void SetContent(Token token, int quantity, bool forceNoResize = false)
        {
            TooltipData = new TokenToolTipData(token) { ShowDesc = true };
            ico.Img = token.ProductionWheelIcon;
            _quantity = quantity;
            label.Text = TextUtilities.FormatNumber(quantity);
            // With forceNoResize the icon and label keep their old positions even if the new text
            // is wider or narrower.
            if (!forceNoResize)
            {
                ResizeIco();
                AlignText();
            }
        }
        public void SetContent(BundleItem data)
        {
            SetContent(data.Token, data.Quantity);
        }

        private void Resize(float width, float height)
        {
            _width = width;
            _height = height;
            AnchorBounds = new Rectangle(0, 0, _width, _height);
            bg.Width = AnchorBounds.Width;
            bg.Height = AnchorBounds.Height;
            label.Height = AnchorBounds.Height;
            ResizeIco();
        }

        public void ResizeIco()
        {
            // Height follows the box minus the margin, so a 70-high box with margin 20 gives a
            // 50-high icon. Copying ScaleY into ScaleX keeps the icon's aspect ratio.
            ico.Height = AnchorBounds.Height - _icoMargin;
            ico.ScaleX = ico.ScaleY;
            _icoScale = ico.ScaleX;
            AlignIco();
        }

        private void AlignIco()
        {
            // Centres the icon vertically, then lifts it by the bottom margin. For height 70 and a
            // 50-high icon with no margin, Y = 35 - 25 - 0 = 10.
            ico.Y = AnchorBounds.Height * 0.5f - (ico.Height * 0.5f) - _bottomMargin;
        }

        private void AlignText()
        {
            if (_isCentered)
            {
                // Icon, a 10-pixel gap and the text are measured together so the pair centres as
                // one block. For width 330, icon 50 and text 100: fw = 160, ico.X = 165 - 80 = 85
                // and label.X = 145.
                float fw = ico.Width + 10f + label.TextWidth;
                ico.X = (AnchorBounds.Width * 0.5f) - (fw * 0.5f);
                label.X = ico.X + ico.Width + 10f;
            }
            else
            {
                // Left-aligned mode puts the icon 10 pixels from the left edge with the same gap
                // before the text.
                ico.X = 10;
                label.X = ico.X + ico.Width + 10f;
            }
        }

        public void Bump(int amount)
        {
            // The icon jumps 0.4 above its resting scale, then eases back over 420 ms with Back
            // easing, which overshoots. Stopping the previous tween first keeps two tweens from
            // driving the scale at once.
            ico.ScaleX = ico.ScaleY = _icoScale + 0.4f;
            _bumpAnim?.Stop();
            _bumpAnim = Tween.To(ico, 420f, new TweenProperties(new { ScaleX = _icoScale, ScaleY = _icoScale }, 0f, Back.EaseOut));
            // The quantity changes at once rather than counting up, and layout is not redone for
            // the new text width.
            _quantity += amount;
            label.Text = TextUtilities.FormatNumber(_quantity);
        }

        /// <summary>
        /// The delay goes to the tween. Label position is not realigned while the text width
        /// changes.
        /// </summary>
        public void AnimateSetText(int value, int delay = 0)
        {
            // Tweens the amount, and so its label, from the current quantity to the target over one
            // second.
            Tween.FromTo(this, 1000f, new TweenProperties() { Ease = Cubic.EaseOut, Delay = delay }, new { Amount = _quantity }, new { Amount = value });
        }
    }
}
