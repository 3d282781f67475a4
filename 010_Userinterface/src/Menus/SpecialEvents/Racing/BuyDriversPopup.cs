/*
 * Shows a racing-event popup that offers driver helmets for purchase. Show dims the viewport
 * behind a titled grey panel and adds one card to a centered horizontal row for each cost returned
 * by the token's GetDriverPurchaseCosts. Each card shows the received token's icon and quantity, a
 * pay button and a tooltip zone. Pressing the pay button passes that cost to the event component
 * and closes the popup. The popup also closes through its close button, a tap on the backdrop, or
 * a Redirector redirection while its base listeners are attached.
 */
using Game.Components.Gameplay.MiniGames.Events;
using Game.Data;
using Game.Data.MiniGameEvents;
using Game.Data.MiniGameEvents.Helpers;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Popups;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Colorize = UserInterface.Utilities.Colorize;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    /// <summary>
    /// Payload that Show reads from PopupData.Data: token supplies the purchase costs, and
    /// eventComponent carries out the chosen purchase.
    /// </summary>
    public class BuyDriversParam
    {
        public SpeedControlEventComponent eventComponent;
        public SpeedControlToken token;
    }

    public class BuyDriversPopup : PopupBase, IFastAccess
    {
        private GreyPopup _popup;
        private BuyDriversParam _data;

        /// <summary>
        /// Card layout values. _itemSpacing is used three ways: as the gap between cards, as the
        /// pay button's height, and as the amount trimmed from the card background's side.
        /// </summary>
        private const float _itemWidth = 320;
        private const float _itemHeight = 385;
        private const float _itemSpacing = 80;
        private const float _iconMargins = 40;
        private const float _bottomBarHeight = 140;

        public BuyDriversPopup()
        {
        }

        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();

            // Redirections close the popup. The handler is detached in RemoveBaseEventListeners,
            // so it lives only as long as the base listeners.
            Redirector.OnRedirection += OnRedirection;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();

            Redirector.OnRedirection -= OnRedirection;
        }

        private void OnRedirection()
        {
            Hide();
        }

        public override void Show(PopupData data)
        {
            base.Show(data);

            var viewport = LocalViewport;

            // The backdrop covers the whole local viewport at 60% opacity, and a tap on it closes
            // the popup.
            var bg = new Sprite();
            AddChild(bg);
            Draw.DrawRectangle(viewport, 0x152E43, bg);
            bg.Alpha = 0.6f;
            bg.TouchTap += (sender, touchEvent) =>
            {
                Hide();
            };

            _data = data.Data as BuyDriversParam;

            _popup = new GreyPopup(1250, 515, LocStringExtensions.LocString("menu.GET_HELMETS_POPUP_TITLE"));
            _popup.HAnchor = HorizontalAnchor.Center;
            _popup.VAnchor = VerticalAnchor.Center;
            _popup.closeButton.onClick += Hide;
            _popup.title.TextColor = (uint) 0x50EEEF;
            _popup.title.FontSize = 50;

            AddChild(_popup);

            var bar = new NineSliceSprite("./Menus/assets/png/" + Assets.common.panel_bg, _popup.content.AnchorBounds.Width,
                _bottomBarHeight, 0, 0, 0, 0);
            // Puts the 140-high bar at the bottom of the content area: with content height H, Y =
            // H − 140.
            bar.Y = _popup.content.AnchorBounds.Height - _bottomBarHeight;
            Colorize.Tint(bar, 0x2A2F37, 100);
            _popup.content.AddChild(bar);

            var filter = new GlowFilter(new Color32(10, 93, 204, 255), 6, 6, 2, false);
            filter.BlurX = 10;
            filter.BlurY = 10;
            filter.Strength = 1;

            _popup.title.Filters = new Filter[] {filter};

            var container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, _popup.content.AnchorBounds.Width,
                _popup.content.AnchorBounds.Height);

            _popup.content.AddChild(container);

            var layout = new HorizontalLayout();

            layout.HSpacing = _itemSpacing;
            layout.HAnchor = HorizontalAnchor.Center;
            layout.VAnchor = VerticalAnchor.Top;
            layout.Container = container;

            // Each cost adds one card. An empty list leaves the row empty.
            var purchaseCosts = _data.token.GetDriverPurchaseCosts();

            foreach (var purchase in purchaseCosts)
            {
                container.AddChild(CreateHelmet(_itemWidth, _itemHeight, purchase));
            }

            // Runs once all cards are added, so the whole row is spaced 80 apart and centered in
            // the container.
            layout.UpdateLayout();
        }

        private ContainerControl CreateHelmet(float width, float height, PurchaseCost purchase)
        {
            var item = new ContainerControl();
            
            item.AnchorBounds = new Rectangle(0, 0, width, height);

            var spacing = _itemSpacing;
            
            // The background is a square of side width − spacing, which is 320 − 80 = 240. It is
            // shifted right by 40, so it sits centered in the 320-wide card.
            var bg = new NineSliceSprite("./Menus/assets/png/" + Assets.common.panel_bg, width - spacing, width - spacing, 0, 0, 0, 0);
            bg.X = _iconMargins;
            Colorize.Tint(bg, 0x283140, 100);

            item.AddChild(bg);

            var icon = new BitmapBase();
            icon.Img = Assets.common.icon_find;
            icon.Width = 45;
            icon.ScaleY = icon.ScaleX;
            item.AddChild(icon);

            // Puts the icon near the background's right edge. For a 240-wide background and a
            // 45-wide icon, X = 240 − 45 + 20 = 215.
            icon.X = bg.Width - icon.Width + 20;
            icon.Y = 5;
            UserInterface.Utilities.Colorize.Tint(icon, 0xFFFFFF, 1f);

            var helmet = new BitmapBase(purchase.ReceivedToken.ProductionWheelIcon);
            // The helmet is 320 − 160 = 160 high and scaled uniformly. It is centered horizontally
            // with X = (320 − helmet.Width) / 2.
            helmet.Height = width - 160;
            helmet.ScaleX = helmet.ScaleY;
            helmet.X = (width - helmet.Width) / 2;
            helmet.Y = _iconMargins;

            item.AddChild(helmet);

            // The label covers the background's area less 20 in each dimension, with text aligned
            // to the bottom, so a quantity of 3 shows as "x3" under the helmet.
            var label = new Textfield();
            label.Width = bg.Width - 20;
            label.Height = bg.Height - 20;
            label.X = bg.X;
            label.Y = bg.Y;
            label.FontSize = 45;
            label.FontName = "rajdhani_semibold";
            label.TextColor = 0xFFFFFF;
            label.AntiSpillType = AntiSpillType.None;
            label.Align = TextFormatAlign.Center;
            label.VAlign = TextFormatVAlign.Bottom;
            label.Text = "x" + purchase.receivedQuantity;

            item.AddChild(label);

            TextWithIcon costText;
            var buyButton =
                MenuUtils.CreatePayButton(width, spacing, out costText, purchase.CostToken.ProductionWheelIcon,
                    "common/btn_generique_green.png", 45, 30, true);

            // The button is 320 wide and 80 high. It sits at Y = 385 − 80 = 305, filling the
            // bottom of the card.
            buyButton.Y = height - spacing;
            buyButton.onClick += () => { BuyHelmet(purchase); };

            item.AddChild(buyButton);

            // costText is returned through the out parameter of CreatePayButton, so its text can
            // only be set after the button exists.
            costText.SetText(purchase.costQuantity.ToString());

            var tooltipData = new TokenToolTipData(purchase.ReceivedToken);
            tooltipData.ShowDesc = true;
            
            // Covers the card above the pay button (320 × 305) and shows the received token's
            // description in the tooltip.
            var hitzone = new ToolTipHitZone(width, height - spacing, tooltipData);

            item.AddChild(hitzone);

            return item;
        }

        /// <summary>
        /// Hands the chosen cost to the event component and closes the popup straight away; this
        /// method asks for no confirmation.
        /// </summary>
        private void BuyHelmet(PurchaseCost purchase)
        {
            _data.eventComponent.Purchase(purchase);
            Hide();
        }

        /// <summary>
        /// Redirects through MenuUtils using the token and the current Stage, then closes the
        /// popup.
        /// </summary>
        private void OnFind(Token token)
        {
            MenuUtils.RedirectFromToken(token, Stage);
            Hide();
        }
    }
    
}
