/*
 * Builds a tappable placeholder for a locked slot: a locked-slot background button with a darker
 * tinted state, a gem cost label and a large plus sign drawn inside it. The constructor lays out
 * all children from the given size and offset but leaves the label empty, so SetContent must
 * follow to show the unlock cost and icon and attach the unlock callback. When an interactions
 * registry is supplied, the button is also registered under the unlock-production type along with
 * the selected game object.
 */
using Ixtarex.Engine.UI.Sprites;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Tutorial;
using UserInterface.Bridges;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Buildings
{
    [Fast]
    class LockedSlot : Control
    {
        FancyButton _button;
        TextWithIcon _amount;

        public LockedSlot(float width, float height, float xOffset, float yOffset)
        {
            Name = nameof(LockedSlot);
            AnchorBounds = new Rectangle(xOffset, yOffset, width, height);

            var tapStateNormal = new NineSliceSprite("Menus/assets/png/" + Assets.wheelmenu.img_bottom_slot_locked, width, height, 0, 61, 0, 61);
            var tapStateHighlight = new NineSliceSprite("Menus/assets/png/" + Assets.wheelmenu.img_bottom_slot_locked, width, height, 0, 61, 0, 61);
            // Only this second copy is darkened, and it is passed for both later button states, so
            // any non-normal state looks pressed.
            tapStateHighlight.Tint(0x000000, 20);
            _button = new FancyButton(tapStateNormal.Width, tapStateNormal.Height, tapStateNormal, tapStateHighlight, tapStateHighlight);
            _button.Name = "LockedSlotBtn";
            // The label and plus sign are children of the button, so this keeps pointer input on
            // the button itself.
            _button.MouseChildren = false;

            AddChild(_button);

            _amount = new TextWithIcon(_button.AnchorBounds.Width - 30f, 50f, "rajdhani_semibold", 35, "Menus/assets/png/" + Assets.currencies.icon_gem, 35f, 10f, TextFormatAlign.Left, TextFormatVAlign.Bottom);
            _amount.SetTextColor(0x04161D);
            _amount.X = 30f;
            // This puts the label's bottom 15 units above the slot's bottom; for a height of 200
            // and a label height of 50, Y is 135.
            _amount.Y = height - _amount.AnchorBounds.Height - 15;
            _button.AddChild(_amount);

            Textfield plus = new Textfield();
            plus.Width = _button.AnchorBounds.Width - 10;
            plus.Height = height - 40;
            plus.FontSize = 80;
            plus.FontName = "rajdhani_semibold";
            plus.TextColor = 0x04161D;
            plus.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            plus.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            plus.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Bottom;
            plus.Text = "+";
            _button.AddChild(plus);
        }

        public void SetContent(ITokenTableEntry costToUnlock, FancyButton.OnClick onUnlock, MenuInteractions interactions, GameObject selected)
        {
            _amount.SetText(costToUnlock.Amount.ToString(), 2000.0f);
            _amount.SetIcon(costToUnlock.Token.ProductionWheelIcon);

            // Assignment replaces any earlier callback, so calling SetContent again does not stack
            // handlers.
            _button.onClick = onUnlock;
            // With no registry the call is skipped, but the click callback still works.
            interactions?.RegisterControl<FancyButton>(MenusTypes.UnlockProductionButton, _button, selected);
        }
    }
}
