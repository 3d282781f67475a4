/*
 * Shows a confirmation popup that offers to refresh a blueprint shop's selection for a price.
 * ElementsSetup builds a centered window holding an image, a message label and a pay button. Show
 * then reads the BlueprintRefreshConfirmArgs from the popup data and writes the icon and amount of
 * the first cost entry onto the button. Tapping pay asks the shop component in those same args for
 * a manual refresh and hides the popup. The close button only hides it.
 */
using Game.Components.Gameplay.Buildings;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups.BlueprintPopup
{
    /// <summary>
    /// Holds the shop to refresh and the price to display; only the first entry of Cost is ever
    /// read.
    /// </summary>
    public class BlueprintRefreshConfirmArgs
    {
        public ShopComponent ShopComp;
        public Game.Utils.TokenTables.ITokenTable Cost;
    }

    public class BlueprintRefreshConfirm : PopupBase
    {
        private TopBarWindow _popup;
        private TextBase _label;

        private FancyButton _payButton;
        private BitmapBase _image;
        private TextWithIcon _payAmount;

        public BlueprintRefreshConfirm()
        {

        }

        public override void Show(PopupData data)
        {
            base.Show(data);

            // A cost table with several entries still shows only its first token's icon and amount
            // here.
            _payAmount.SetIcon((data.Data as BlueprintRefreshConfirmArgs).Cost[0].Token.ProductionWheelIcon);
            _payAmount.SetText((data.Data as BlueprintRefreshConfirmArgs).Cost[0].Amount.ToString());
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            _popup = new TopBarWindow(960, 560, "menu.REFRESH_NOW".LocString(),
                TopBarWindow.Style.Popup);
            _popup.HAnchor = HorizontalAnchor.Center;
            _popup.VAnchor = VerticalAnchor.Center;
            _popup.closeButton.TouchTap += OnClose;
            AddChild(_popup);

            _image = new UserInterface.Controls.BitmapBase();
            _image.Img = "Menus/assets/png/" + blueprint_shop.blueprint_refresh;
            _image.Height = 270;
            // Applies the vertical scale that comes from the fixed 270 height to the horizontal
            // axis as well, so the image is not stretched.
            _image.ScaleX = _image.ScaleY;
            // Centers the image: for a content width of 900 and an image width of 400, X is 450 -
            // 200 = 250.
            _image.X = _popup.content.AnchorBounds.Width * 0.5f - _image.Width * 0.5f;
            _image.Y = _popup.content.AnchorBounds.Height * 0.5f - _image.Height * 0.5f;
            _popup.content.AddChild(_image);

            _label = new UserInterface.Controls.TextBase();
            _label.Width = _popup.content.AnchorBounds.Width;
            _label.Height = 85;
            _label.FontSize = 40;
            _label.FontName = "rajdhani_semibold";
            _label.TextColor = 0x2A5A;
            _label.AntiSpillType = AntiSpillType.None;
            _label.Multiline = true;
            _label.Align = TextFormatAlign.Right;
            _label.VAlign = TextFormatVAlign.Middle;
            _label.Text = "menu.REFRESH_SELECTION".LocString();
            _label.Y = 50;
            _popup.content.AddChild(_label);

            // The helper returns the button's icon-and-text part through the out parameter, and
            // this is the only place _payAmount is set, so Show depends on this setup having run.
            _payButton = MenuUtils.CreatePayButton(360, 70, out _payAmount, "Menus/assets/png/" + currencies.icon_gem, "common/btn_generique_green.png", 40, 30f);
            _payButton.X = _popup.content.AnchorBounds.Width * 0.5f - _payButton.AnchorBounds.Width * 0.5f;
            _payButton.Y = _popup.content.AnchorBounds.Height - _payButton.AnchorBounds.Height - 30f;
            _payButton.TouchTap += OnTapPay;
            _popup.content.AddChild(_payButton);
        }

        void OnTapPay(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            (data.Data as BlueprintRefreshConfirmArgs).ShopComp.ManualRefresh();
            Hide();
        }

        void OnClose(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            Hide();
        }
    }



}
