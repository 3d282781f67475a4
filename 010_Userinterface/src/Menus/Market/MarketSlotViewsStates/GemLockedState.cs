/*
 * Builds the locked view of a market slot bought with currency: a nine-slice background, a dark
 * add-a-slot caption with a plus icon, and a green pay button. MenuUtils.CreatePayButton hands
 * back the button's amount field through an out parameter. Init creates everything from the
 * constructor and leaves the control hidden; SetContent then fills that field with the cost and a
 * cash icon.
 */
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Utilities;
using UserInterface.Assets;
using Game.Utils;

namespace UserInterface.Menus.Market.MarketSlotViewsStates
{
    public class GemLockedState : ContainerControl
    {
		private float _width = 0f;
        private float _height = 0f;
        private NineSliceSprite _bgBasic = null;                
        private FancyButton _payButton = null;
        private TextWithIcon _payAmount = null;

        public GemLockedState(float width, float height)
        {
            _width = width;
            _height = height;
            
            //create
            Init();
        }

        public void SetContent(int cost)
        {
            // _payAmount is assigned only through CreatePayButton's out parameter in Init, so this
            // works once the constructor has run.
            _payAmount.SetText(cost.ToString());
            _payAmount.SetIcon("Menus/assets/png/newUIAssets/icons/cash_icon_32.png");
        }

        private void Init()
        {
            AnchorBounds = new Rectangle(0f, 0f, _width, _height);
            _bgBasic = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.market.bg_slot_create, AnchorBounds.Width, AnchorBounds.Height, 0f, 0f, 0f, 0f);
            AddChild(_bgBasic);
            var labelWithIcon = new TextWithIcon(AnchorBounds.Width, 50f, "rajdhani_semibold", 40, Hud.icon_plus);
            AddChild(labelWithIcon);
            labelWithIcon.SetTextColor(0x021427);
            labelWithIcon.SetIconColor(0x021427);
            labelWithIcon.SetText("menu.ADD_A_SLOT".LocString());            
            labelWithIcon.Y = AnchorBounds.Y + (AnchorBounds.Height * 0.5f) - labelWithIcon.Height * 0.5f - 40f;
            labelWithIcon.Icon.Y = 10f;
            labelWithIcon.Icon.Width = 30f;
            // Copies the horizontal scale into ScaleY so the icon keeps its proportions after its
            // width is set to 30.
            labelWithIcon.Icon.ScaleY = labelWithIcon.Icon.ScaleX;
            labelWithIcon.Icon.Y = 10f;
            // The label gets the caption width minus the icon width and an 80 margin, set before
            // UpdateAlignment so alignment uses the final sizes.
            labelWithIcon.Label.Width = labelWithIcon.AnchorBounds.Width - labelWithIcon.Icon.Width - 80f;
            labelWithIcon.UpdateAlignment();
            labelWithIcon.X = AnchorBounds.Width * 0.5f - labelWithIcon.AnchorBounds.Width * 0.5f;
            //buy slot button

            _payButton = UserInterface.Utilities.MenuUtils.CreatePayButton(250f,90f,out _payAmount,tokens.token_currency_keys,common.btn_generique_green,40,55f,true);
            _payButton.X = AnchorBounds.Width * 0.5f - _payButton.AnchorBounds.Width * 0.5f;
            // Pins the button 70 above the bottom edge: a 500-high slot and a 90-high button give
            // Y = 500 - 90 - 70 = 340.
            _payButton.Y = AnchorBounds.Height - _payButton.AnchorBounds.Height - 70f;
            
            AddChild(_payButton);
            // The control starts hidden.
            Visible = false;
        }

       
    }
}
