/*
 * Shows an integer amount between a minimum and a maximum, with a minus button on the left, a plus
 * button on the right and the number with an icon between them. Every change to the amount or to a
 * bound is clamped first, and then UpdateVisuals rewrites the text and disables each button once
 * the amount reaches that button's bound. Only the button clicks raise onAmountChanged; setting
 * the properties from code does not.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Utilities;

namespace UserInterface.Widgets
{
    class AmountPicker : Control, IFastAccess
    {
        public delegate void OnAmountChanged(int amount);
        public event OnAmountChanged onAmountChanged;

        public int amount 
        { 
            get => _amount; 
            set
            {
                _amount = GameMath.Clamp(value, _minAmount, _maxAmount);
                UpdateVisuals();
            }
        }
        public int minAmount 
        { 
            get => _minAmount; 
            set
            {
                _minAmount = value;
                // Narrowing a bound pulls the current amount inside it. For example, amount 8 with
                // maxAmount set to 5 becomes 5 and the plus button is disabled.
                _amount = GameMath.Clamp(_amount, _minAmount, _maxAmount);
                UpdateVisuals();
            }
        }
        public int maxAmount 
        { 
            get => _maxAmount; 
            set
            {
                _maxAmount = value;
                _amount = GameMath.Clamp(_amount, _minAmount, _maxAmount);
                UpdateVisuals();
            }
        }

        private int _amount;
        private int _minAmount;
        private int _maxAmount;

        private TextWithIcon _textWithIcon;
        private FancyButton _plusButton;
        private FancyButton _minusButton;

        private const float _spacing = 20;

        public AmountPicker(float width, float height, int minAmount, int maxAmount, string font, int fontSize, string icon, float iconSize)
        {
            // The fields are set directly, bypassing the property setters; the amount is clamped
            // and the button states are set once the buttons exist.
            _minAmount = minAmount;
            _maxAmount = maxAmount;

            AnchorBounds = new Rectangle(0, 0, width, height);

            // The text area fills the width left between two square buttons whose side is the
            // height. For width 300 and height 50 it is 200 wide and starts at x 50.
            _textWithIcon = new TextWithIcon(width - height * 2, height, font, fontSize, icon, iconSize, _spacing);
            _textWithIcon.X = height;
            _textWithIcon.SetText("0");
            _textWithIcon.SetTextColor(0x3A3532);
            AddChild(_textWithIcon);

            _minusButton = CreatePlusButton(height, "-");
            _minusButton.onClick += Decrement;
            AddChild(_minusButton);

            _plusButton = CreatePlusButton(height, "+");
            // The minus button stays at x 0, and this places the plus button flush with the right
            // edge, at x 250 in the example above.
            _plusButton.X = width - _plusButton.AnchorBounds.Width;
            _plusButton.onClick += Increment;
            AddChild(_plusButton);

            // _amount is still 0 here. With minAmount 1 and maxAmount 5 this opens the picker at 1
            // with minus disabled. UpdateVisuals touches both buttons, so this must come after
            // they are built.
            amount = _amount;
        }

        private void Increment()
        {
            // The setter clamps the step, so the event carries the clamped value.
            amount++;
            onAmountChanged?.Invoke(amount);
        }

        private void Decrement()
        {
            amount--;
            onAmountChanged?.Invoke(amount);
        }

        private void UpdateVisuals()
        {
            _textWithIcon.SetText(amount.ToString());
            _plusButton.interactable = amount < maxAmount;
            _minusButton.interactable = amount > minAmount;
        }

        private FancyButton CreatePlusButton(float size, string text)
        {
            // Builds both the plus and the minus button as square rounded panels. The second,
            // differently tinted sprite is passed for the last two state arguments.
            var upSprite = new NineSliceSprite("Menus/assets/png/" + common.panel_bg_round, size, size);
            Colorize.Tint(upSprite, 0xE2E2, 100);

            var downSprite = new NineSliceSprite("Menus/assets/png/" + common.panel_bg_round, size, size);
            Colorize.Tint(downSprite, 0xC6C6, 100);

            var button = new FancyButton(upSprite.Width, upSprite.Height, upSprite, downSprite, downSprite);

            var label = new Textfield();
            label.FontName = "rajdhani_semibold";
            label.TextColor = 0x3A3532;
            label.Align = TextFormatAlign.CENTER;
            label.VAlign = TextFormatVAlign.MIDDLE;
            label.FontSize = (int)size;
            label.Width = button.AnchorBounds.Width;
            label.Height = button.AnchorBounds.Height;
            label.Text = text;
            button.AddChild(label);
            
            return button;
        }
    }
}
