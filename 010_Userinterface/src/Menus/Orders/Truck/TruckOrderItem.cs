/*
 * A UI tile for one token a truck order needs, showing its icon, an available/requested count, a
 * tinted checkmark when enough is held and a find button when short. The constructor builds and
 * places the children once, and SetContent fills them for a token. The find button stays hidden
 * until SetContent shows it, so OnFind only runs after _data is set.
 */
using System.Linq;

using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

using UserInterface.Assets;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;

using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Game.Utils;

using UserInterface.Menus.Shop;
using UserInterface.Menus.HUD;

namespace UserInterface.Menus.Orders.Truck
{ 
    class TruckOrderItem : Control, IToolTippable
    {
        public IToolTipData TooltipData { get; private set; }

        private BitmapBase _icon;
        private TextASlashB _tokenAmount;
        private DisplayObject _checkmark;
        private FancyButton _findButton;

        private Token _data;

        /// <summary>
        /// Height kept below the icon for the count and checkmark; the icon and the button layout
        /// use the item height minus this.
        /// </summary>
        private const float _footer = 50f;

        public TruckOrderItem(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            _icon = new BitmapBase();
            _icon.MouseEnabled = _icon.MouseChildren = false;
            AddChild(_icon);

            _tokenAmount = new TextASlashB(width, height, 20f, "rajdhani_semibold", 45, TextFormatAlign.CENTER, TextFormatVAlign.BOTTOM);
            _tokenAmount.MouseEnabled = _tokenAmount.MouseChildren = false;
            AddChild(_tokenAmount);

            _checkmark = new BitmapBase(common.checkmark, false, _footer, _footer);
            _checkmark.Width = 45f;
            _checkmark.Height = 45f;
            // Puts the checkmark in the bottom-right corner of the item.
            _checkmark.X = width - _checkmark.Width;
            _checkmark.Y = height - _checkmark.Height;
            Colorize.Tint(_checkmark, 0x00DF9B, 100);
            AddChild(_checkmark);

            _findButton = MenuUtils.CreateNineSliceButton(
                175f,
                55f,
                "Menus/assets/png/" + common.btn_generique,
                "menu.FIND_BUTTON".LocString(),
                30,
                0x0,
                TextFormatAlign.CENTER,
                "Menus/assets/png/" + common.icon_find,
                5f,
                0f,
                20);

            AddChild(_findButton);
            var _iconHeight = height - _footer;
            _findButton.Visible = false;
            // Centres the button on a square of side height minus footer; with height 250 and a
            // 175-wide button, X is 0 + 100 - 87.5 = 12.5.
            _findButton.X = _icon.X + _iconHeight * 0.5f - _findButton.Width * 0.5f;
            // Sits the button across the lower edge of that square, raised 30 more.
            _findButton.Y = _icon.Y + _iconHeight - _findButton.Height * 0.5f - 30f;
            _findButton.onClick += OnFind;
        }

        private void OnFind()
        {
            RootManager menu = Stage.GetRoot();
            Building building = null;
            // Yields the building components that can supply the token and, through the out
            // parameter, a building to buy instead.
            var origin = _data.DetermineOrigin(Stage.World, out building);

            BuildingComponent bc = null;

            // The first supplying component is opened through its menu; the shop for the returned
            // building is only the fallback.
            if (origin != null && origin.Count() > 0)
            {
                Stage stage = Stage;

                bc = origin.ElementAt(0);

                // Clears any menus above the HUD before opening the new one.
                menu.MenuStack.PopAllAbove(typeof(HUD.HUD));
                Utilities.Redirector.Redirect(bc.Data.MenuID, bc, stage);
            }
            else if (building != null)
            {
                menu.MenuStack.PopAllAbove(typeof(HUD.HUD));

                var arg = new ShopMenuArg();
                arg.tabID = building.MenuTypeID;
                arg.buildingID = building.Id;
                menu.MenuStack.Push(typeof(ShopMenu), arg);
            }
        }

        public void SetContent(Token token, int requested, int available)
        {
            _data = token;
            _icon.Img = token.ProductionWheelIcon;

            // Height is set first and ScaleX copied from ScaleY, which keeps the aspect ratio; the
            // resulting width then centres the icon.
            _icon.Height = AnchorBounds.Height - _footer;
            _icon.ScaleX = _icon.ScaleY;
            _icon.X = (AnchorBounds.Width - _icon.Width) / 2f;
            TooltipData = new TokenToolTipData(token);
            TooltipData.ShowDesc = true;

            _tokenAmount.SetValues(available.ToString(), requested.ToString());

            // When short, for example 3 requested and 1 available, the available value turns red
            // and the find button shows.
            if (requested > available)
            {
                _findButton.Visible = true;
                _tokenAmount.SetColors(0xFF0000, 0x3A3532, 0x3A3532);
            }
            else
            {
                _findButton.Visible = false;
                _tokenAmount.SetColors(0x3A3532, 0x3A3532, 0x3A3532);
            }

            // Equal counts count as enough, so the checkmark shows and the button stays hidden.
            _checkmark.Visible = available >= requested;
        }
    }
}
