/*
 * Lets the player pick a coin quantity with four buttons: plus and minus step by one, and min and
 * max jump to MinQuantity or MaxQuantity. Every change goes through the CurrentQuantity setter,
 * which redraws the coin-icon value and recomputes which buttons are interactable. The tap
 * handlers act only while their button is interactable. Layout is measured against a hidden
 * rectangle that is the constructor's width wide and 300 high. Changing MinQuantity or MaxQuantity
 * does not refresh the button states; they update on the next CurrentQuantity assignment.
 */
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Offer
{
    public class PriceStepper : Sprite
    {
        /// <summary>
        /// The range defaults to 1 through 10 until a caller sets it.
        /// </summary>
        private int _maxQuantity = 10;
        private int _minQuantity = 1;
        public int MaxQuantity { get => _maxQuantity; set => _maxQuantity = value; }
        public int MinQuantity { get => _minQuantity; set => _minQuantity = value; }

        private Sprite bounds;
        private FancyButton _buttonPlus;
        private FancyButton _buttonMinus;
        private FancyButton _buttonMin;
        private FancyButton _buttonMax;

        private TextWithIcon _quantityValue;
        private BitmapBase _currencyBG;
        private TextBase _priceLabel;

        private int _currentQuantity;
        public int CurrentQuantity
        {
            get => _currentQuantity;
            // The setter stores the value as given and does not clamp it to the range. Only the
            // interactable flags limit what the buttons can do.
            set 
            {
                _currentQuantity = value;
                _quantityValue.SetText(_currentQuantity.LocNumber(), 2000f);
                // The icon is placed again after each SetText call.
                _quantityValue.Icon.Y = 30F;
                // Undoes SetEmpty, so any assignment shows the value again.
                _quantityValue.Visible = true;
                CheckIfButtonsActive();
}
        }

        private float _width;
        /// <summary>
        /// Init runs here, so all children exist before any property, including CurrentQuantity, is
        /// used.
        /// </summary>
        public PriceStepper(float width)
        {
            _width = width;
            Init();
        }

        private void Init()
        {
            // The fill is never visible. The rectangle only gives Width and Height for the layout
            // in Init and AlignAssets.
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0);
            bounds.Graphics.DrawRect(0, 0, _width, 300);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            AddChild(bounds);

            _currencyBG = new BitmapBase();
            _currencyBG.Img = Assets.common.panel_bg;
            // The background is 100 narrower than the bounds; with width 600 it is 500 wide.
            _currencyBG.Width = bounds.Width - 100F;
            _currencyBG.Height = 65F;
            AddChild(_currencyBG);
            _currencyBG.Tint(0x0E2845, 100);

            _priceLabel = new TextBase
            {
                Name = "_priceLabel",
                Width = bounds.Width,
                TextColor = 0xB8F1FF,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.Right,
                Text = "menu.PRICE_LABEL".LocString(false),
                FontSize = 40,
            };
            AddChild(_priceLabel);
            _priceLabel.X = 35F;

            _buttonPlus = MenuUtils.CreateNineSliceButton(110f, 90f, "Menus/assets/png/" + Assets.common.btn_generique, "+", 65, 0x3A3532, TextFormatAlign.Right, null, 0f, 0f, 40, true, true, "", "rajdhani_semibold", 0);
            _buttonPlus.Name = "ButtonPlus";
            _buttonPlus.TouchTap += ButtonPlusTap;
            AddChild(_buttonPlus);

            _buttonMinus = MenuUtils.CreateNineSliceButton(110f, 90f, "Menus/assets/png/" + Assets.common.btn_generique, "-", 65, 0x3A3532, TextFormatAlign.Right, null, 0f, 0f, 40, true, true, "", "rajdhani_semibold", 0);
            _buttonMinus.Name = "ButtonMinus";
            _buttonMinus.TouchTap += ButtonMinusTap;
            AddChild(_buttonMinus);

            _quantityValue = new TextWithIcon(
                bounds.Width, 
                100f, "rajdhani_semibold",
                50, "Menus/assets/png/newUIAssets/icons/coin_icon_32.png",
                40f, 10f, 
                TextFormatAlign.Right, 
                TextFormatVAlign.Center, 
                true);
            _quantityValue.Name = "_quantityValue";
            AddChild(_quantityValue);
            // The placeholder stays until CurrentQuantity is first assigned.
            _quantityValue.SetText("0X", 2000f);

            _buttonMin = MenuUtils.CreateNineSliceButton(250f, 90f, "Menus/assets/png/" + Assets.common.btn_generique, Game.Utils.LocStringExtensions.LocString("menu.MIN", false), 40, 0x3A3532, TextFormatAlign.Right, null, 0f, 0f, 40, true, true, "", "rajdhani_semibold", 0);
            _buttonMin.Name = "ButtonMin";
            _buttonMin.TouchTap += ButtonMinTap;
            AddChild(_buttonMin);

            _buttonMax = MenuUtils.CreateNineSliceButton(250f, 90f, "Menus/assets/png/" + Assets.common.btn_generique, Game.Utils.LocStringExtensions.LocString("menu.MAX", false), 40, 0x3A3532, TextFormatAlign.Right, null, 0f, 0f, 40, true, true, "", "rajdhani_semibold", 0);
            _buttonMax.Name = "ButtonMax";
            _buttonMax.TouchTap += ButtonMaxTap;
            AddChild(_buttonMax);

            // Must come last, because it reads the sizes of every child created above.
            AlignAssets();
        }

        public void SetEmpty()
        {
            // Only hides the value and leaves the quantity and button states unchanged.
            _quantityValue.Visible = false;
        }

        private void AlignAssets()
        {
            _buttonPlus.X = bounds.X + bounds.Width - _buttonPlus.Width;
            // Both step buttons share one row just below the price label, 15 units up into its
            // text height.
            _buttonMinus.Y = _buttonPlus.Y = _priceLabel.Y + _priceLabel.TextHeight - 15;

            // With width 600, the plus button sits at X = 490 and the minus button at X = 40. The
            // background starts at 70 and runs to 570, under the plus button.
            _buttonMinus.X = bounds.X + 40;
            _currencyBG.X = _buttonMinus.X + 30;
            _currencyBG.Y = _buttonMinus.Y + _buttonMinus.Height * 0.5f - _currencyBG.Height * 0.5f;
            _quantityValue.Y = _currencyBG.Y + _currencyBG.Height * 0.5f - _quantityValue.Height * 0.5f;

            _buttonMin.X = 20F;
            // The min and max buttons share a row 80 above the bounds bottom: 300 − 90 − 80 = 130.
            _buttonMin.Y = bounds.Y + bounds.Height - _buttonMin.Height - 80F;

            // The max button keeps a 10-unit right margin; with width 600 it sits at X = 340.
            _buttonMax.X = bounds.X + bounds.Width - _buttonMax.Width - 10F;
            _buttonMax.Y = bounds.Y + bounds.Height - _buttonMax.Height - 80F;
        }

        private void ButtonMaxTap(object sender, TouchEventArgs touchEvent)
        {
            if (_buttonMax.interactable)
            {
                CurrentQuantity = MaxQuantity;
            }
        }

        private void ButtonMinTap(object sender, TouchEventArgs touchEvent)
        {
            if (_buttonMin.interactable)
            {
                CurrentQuantity = MinQuantity;
            }
        }

        private void ButtonPlusTap(object sender, TouchEventArgs touchEvent) 
        {
            if(_buttonPlus.interactable)
            {
                // The increment reads the property and assigns it again, so the setter redraws and
                // re-evaluates the buttons.
                CurrentQuantity++;
            }
        }

        private void ButtonMinusTap(object sender, TouchEventArgs touchEvent)
        {
            if (_buttonMinus.interactable)
            {
                CurrentQuantity--;
            }
        }

        private void CheckIfButtonsActive()
        {
            // With min 1 and max 10: at 10, plus and max are disabled; at 1, minus and min are
            // disabled; at 5, all four are active.
            _buttonPlus.interactable = _currentQuantity + 1 <= MaxQuantity;
            _buttonMinus.interactable = _currentQuantity - 1 >= MinQuantity;
            // Min and max use equality rather than range tests, so each stays active at any value
            // other than its exact bound.
            _buttonMin.interactable = _currentQuantity != MinQuantity;
            _buttonMax.interactable = _currentQuantity != MaxQuantity;
}
    }
}
