/*
 * A quantity picker for one token that shows the token name, a caption, and the current count in a
 * tinted box between minus and plus buttons. All layout is measured against a hidden rectangle
 * that is the given width and 300 high. Taps step CurrentQuantity by one. Its setter refreshes the
 * text, recomputes which buttons respond according to MinQuantity and MaxQuantity, and then
 * notifies ValueChange. Until CurrentQuantity is first set, the value shows a placeholder and the
 * buttons keep the state they were created with.
 */
using Game.Data;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Aspects;
using UserInterface.Utilities;

namespace UserInterface.Menus.Offer
{
    public class TokenStepper : Sprite
    {
        public delegate void OnValueChange();

        /// <summary>
        /// Invoked after every CurrentQuantity assignment, including assignments from outside and
        /// not only taps.
        /// </summary>
        public OnValueChange ValueChange;

        private Sprite bounds;

        private TextBase _quantityValue;

        private TextBase _tokenName;
        private TextBase _quantityLabel;
        private NineSliceSprite _quantityBg;

        private FancyButton _buttonMinus;
        private FancyButton _buttonPlus;

        private Token _currentToken;
        private int _currentQuantity;

        public int CurrentQuantity
        {
            get => _currentQuantity;

            set
            {
                _currentQuantity = value;

                // The count is shown as "X" followed by the localised number.
                _quantityValue.Text = $"X{_currentQuantity.LocNumber()}";
                // Text and button states are updated before listeners run, so a handler sees them
                // already in sync with the new value.
                CheckIfButtonsActive();
                ValueChange?.Invoke();
            }
        }

        /// <summary>
        /// Changing MaxQuantity or MinQuantity does not re-check the buttons until CurrentQuantity
        /// is next set.
        /// </summary>
        public int MaxQuantity { get; set; } = 10;

        public int MinQuantity { get; set; } = 1;

        private float _width;

        #region public methods

        public TokenStepper(float width)
        {
            _width = width;
            Init();
        }

        public void SetContent(Token token)
        {
            _currentToken = token;

            // Only the name label changes; the quantity and limits are left as they were.
            _tokenName.Text = _currentToken.Name.ToLocalUpper();
        }

        #endregion

        #region private methods

        private void Init()
        {
            bounds = new Sprite();

            // The rectangle is hidden, but its Width and Height still drive the widths and
            // positions set in Init and AlignAssets.
            bounds.Graphics.BeginFill(0x00);
            bounds.Graphics.DrawRect(0, 0, _width, 300);
            bounds.Visible = false;
            bounds.Graphics.EndFill();

            AddChild(bounds);

            _quantityLabel = new TextBase();
            _quantityLabel.Name = "_quantityLabel";
            _quantityLabel.Width = bounds.Width;
            _quantityLabel.TextColor = 0xB8F1FF;
            _quantityLabel.FontName = Constants.RAJDHANI_SEMIBOLD;
            _quantityLabel.Align = TextFormatAlign.CENTER;
            _quantityLabel.Text = LocStringExtensions.LocString("menu.QUANTITY_LABEL");
            _quantityLabel.FontSize = 40;

            AddChild(_quantityLabel);

            _tokenName = new TextBase();
            _tokenName.Name = "_tokenName";
            _tokenName.Width = bounds.Width - 20;
            _tokenName.TextColor = 0xB8F1FF;
            _tokenName.FontName = Constants.RALEWAY_SEMIBOLD;
            _tokenName.Align = TextFormatAlign.CENTER;
            _tokenName.Text = "TOKEN NAME";
            _tokenName.FontSize = 40;

            AddChild(_tokenName);

            // The value box has a fixed size of 430 by 60 whatever width the stepper was given.
            _quantityBg = new NineSliceSprite("Menus/assets/png/" + Assets.common.img_skewed, 430, 60, 0, 12, 0, 12);
            AddChild(_quantityBg);


            _quantityBg.Tint(0x0E2845, 100);

            _quantityValue = new TextBase();
            _quantityValue.Name = "_quantityValue";
            _quantityValue.Width = bounds.Width;
            _quantityValue.FontName = Constants.RAJDHANI_SEMIBOLD;
            _quantityValue.Align = TextFormatAlign.CENTER;
            // Placeholder text, replaced on the first CurrentQuantity set.
            _quantityValue.Text = "3x";
            _quantityValue.FontSize = 50;
            _quantityValue.TextColor = 0xF3FFFF;

            AddChild(_quantityValue);

            // The plus and minus buttons are built with identical arguments except for their
            // glyph.
            _buttonPlus = MenuUtils.CreateNineSliceButton(110,
                90,
                $"Menus/assets/png/" +
                Assets.common.btn_generique,
                "+",
                65,
                0x3A3532,
                TextFormatAlign.CENTER,
                null,
                0, 0, 40,
                true,
                true,
                string.Empty,
                Constants.RAJDHANI_SEMIBOLD);

            _buttonPlus.Name = "ButtonPlus";

            _buttonPlus.TouchTap += ButtonPlusTap;

            AddChild(_buttonPlus);

            _buttonMinus = MenuUtils.CreateNineSliceButton(110,
                90,
                $"Menus/assets/png/" +
                Assets.common.btn_generique,
                "-",
                65,
                0x3A3532,
                TextFormatAlign.CENTER,
                null,
                0, 0, 40,
                true,
                true,
                string.Empty,
                Constants.RAJDHANI_SEMIBOLD);

            _buttonMinus.Name = "ButtonMinus";

            _buttonMinus.TouchTap += ButtonMinusTap;
            AddChild(_buttonMinus);

            AlignAssets();
        }

        /// <summary>
        /// Only the texts are cleared; _currentQuantity and the button states stay unchanged, and
        /// ValueChange is not raised.
        /// </summary>
        public void SetEmpty()
        {
            _quantityValue.Text = "";
            _tokenName.Text = "";
        }

        private void ButtonPlusTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // Ignoring taps while not interactable makes the count stop at the limits. With
            // MaxQuantity 10, a tap at 9 moves to 10 and turns plus off, so later taps do nothing.
            if (_buttonPlus.interactable)
            {
                CurrentQuantity++;
            }
        }

        private void ButtonMinusTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            if (_buttonMinus.interactable)
            {
                CurrentQuantity--;
            }
        }

        private void AlignAssets()
        {
            // The plus button sits 10 in from the right edge. It is centred on the 300-high bounds
            // and then lowered by 30; for a button 90 high, Y = 150 - 45 + 30 = 135.
            _buttonPlus.X = bounds.X + bounds.Width - _buttonPlus.Width - 10;
            _buttonPlus.Y = bounds.Y + bounds.Height * 0.5f - _buttonPlus.Height * 0.5f + 30;

            // The minus button sits 15 from the left at the same height as plus.
            _buttonMinus.X = bounds.X + 15;
            _buttonMinus.Y = bounds.Y + bounds.Height * 0.5f - _buttonMinus.Height * 0.5f + 30;

            _quantityBg.X = 30;
            // The value box aligns with the buttons, 15 below their top.
            _quantityBg.Y = _buttonPlus.Y + 15;

            // The value is centred horizontally by its box width and vertically by its text
            // height.
            _quantityValue.X = _quantityBg.X + _quantityBg.Width * 0.5f - _quantityValue.Width * 0.5f;
            _quantityValue.Y = _quantityBg.Y + _quantityBg.Height * 0.5f - _quantityValue.TextHeight * 0.5f;

            _tokenName.X = 30;
            _tokenName.Y = bounds.Y + 15;


            _quantityLabel.X = 0;
            // The caption's position depends on the name's text height at Init time. AlignAssets
            // runs only from Init, so names set later do not move it.
            _quantityLabel.Y = _tokenName.TextHeight + 50;
        }

        private void CheckIfButtonsActive()
        {
            // Plus responds only below the maximum and minus only above the minimum. With limits 1
            // and 10, minus is off at 1 and plus is off at 10.
            _buttonPlus.interactable = _currentQuantity < MaxQuantity;
            _buttonMinus.interactable = _currentQuantity > MinQuantity;
        }

        #endregion
    }
}
