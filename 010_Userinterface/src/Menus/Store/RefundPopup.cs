/*
 * Builds and fills the popup shown after a purchase is refunded. ElementsSetup creates the fixed
 * layout once: a dimmed backdrop, a titled window, an item strip, character art, a penalty badge,
 * and a footer with a warning and a close button. Each Show call reads RefundPopupParams from the
 * popup data. It replaces the ScrollingList of ItemRefund rows, copies the bundle items through
 * SetItemData, and shows the penalty badge only when the penalty is positive. The list asks for
 * each row's content through OnItemData, which reads the static _datalist when it is set and
 * otherwise the IAPRefunData copy.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Popups;
using Ixtarex.Aspects;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Game.Components.CRM;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Utilities;
using UserInterface.Utilities.Extensions;

namespace UserInterface.Menus.Store
{
    [FastAccess]
    internal class RefundPopup : PopupBase
    {
        private TopBarWindow _window;
        private Textfield _successFullyText;
        private Textfield _descripsion;
        private Textfield _consumText;
        private Textfield _consumValue;
        private Textfield _footerText;
        private FancyButton _gotItBtn;
        private FancyButton _infoBtn;
        private Sprite _itemBackgroup;
        private Sprite _footerBackgroup;
        private BitmapBase _character;
        private BitmapBase _currenciesHC;
        private NineSliceSprite _consumBackgroup;
        private BitmapBase _warningBtn;
        private RefundPenaltyInfoWindow _refundPenaltyInfo;

        /// <summary>
        /// Footer height in pixels. The footer's Y comes from it, and the character art and the
        /// penalty area are placed relative to that Y.
        /// </summary>
        private const float _footerHeight = 125;
        private float _scaleX = .8f;
        private float _scaleY = .6f;

        private  ContainerControl itemContainer;

        /// <summary>
        /// Replaced on every Show. The previous instance is unhooked and removed first.
        /// </summary>
        public  ScrollingList _itemView;
        /// <summary>
        /// Rebuilt from scratch by SetItemData. OnItemData reads it only when _datalist is null.
        /// </summary>
        private List<IAPRefunData> _itemsRefundData;
        /// <summary>
        /// Static, so every RefundPopup instance shares it. Show writes it and OnItemData reads it.
        /// </summary>
        private static IReadOnlyList<BundleItem> _datalist;

        public RefundPopup() : base()
        {
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            // LocalViewport spans the whole popup, so the half-transparent rectangle drawn over it
            // dims everything behind the window.
            Rectangle bandwidth = LocalViewport;
            Sprite bor = new Sprite();
            AddChild(bor);
            bor.Alpha = .5f;
            Draw.DrawRectangle(bandwidth, 0, bor);

            // Starts below the HUD top bar and takes the remaining height, so the centred window
            // sits in the space under the bar. Mouse input is disabled on the container itself.
            ContainerControl container = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, bandwidth.Width, bandwidth.Height - HUD.HUD.topBarHeight),
                X = bandwidth.X,
                Y = bandwidth.Y + HUD.HUD.topBarHeight,
                MouseEnabled = false
            };
            AddChild(container);

            _window = new TopBarWindow(1270, 830, "menu.TRASACTION_REFUNDED_TITLE".LocString(), TopBarWindow.Style.LargeMenu)
            {
                HAnchor = HorizontalAnchor.Center,
                VAnchor = VerticalAnchor.Center
            };
            container.AddChild(_window);
            _window.closeButton.onClick += OnCloseButton;

            _successFullyText = new Textfield()
            {
                FontName = "Raleway_SemiBoldItalic",
                TextColor = 0xd9e9f6u,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                AntiSpillType = AntiSpillType.None,
                FontSize = 35,
                Width = _window.content.AnchorBounds.Width,
                Height = 100,
                Text = "menu.TRASACTION_REFUNDED_SUCCESSFULLY".LocString()
            };
            _window.content.AddChild(_successFullyText);

            // The item strip is as wide as the headline and half the content height, and it starts
            // directly below the 100-pixel headline.
            itemContainer = new ContainerControl();
            itemContainer.AnchorBounds = new Rectangle(0, 0, _successFullyText.Width, _window.content.AnchorBounds.Height / 2);
            itemContainer.Y = _successFullyText.Height;
            _window.content.AddChild(itemContainer);

            _itemBackgroup = new Sprite();
            _itemBackgroup.Graphics.BeginFill(0);
            _itemBackgroup.Graphics.DrawRect(0, 0, itemContainer.AnchorBounds.Width, itemContainer.AnchorBounds.Height);
            _itemBackgroup.Graphics.EndFill();
            _itemBackgroup.Alpha = 0.5f;
            itemContainer.AddChild(_itemBackgroup);

            _descripsion = new Textfield()
            {
                FontName = "rajdhani_semibold",
                TextColor = 0x89e3f3u,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                AntiSpillType = AntiSpillType.None,
                FontSize = 30,
                Width = itemContainer.Width,
                Height = 100,
                Text = "menu.TRASACTION_REFUNDED_DESCRIPSION".LocString()
            };
            itemContainer.AddChild(_descripsion);

            ContainerControl footer = new ContainerControl();
            footer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _footerHeight);
            // Pins the footer to the bottom of the content with a 5-pixel gap. For example, a
            // content height of 700 gives Y = 700 - 125 - 5 = 570.
            footer.Y = _window.content.AnchorBounds.Height - footer.AnchorBounds.Height - 5;
            _window.content.AddChild(footer);

            _footerBackgroup = new Sprite();
            _footerBackgroup.Graphics.BeginFill(0);
            _footerBackgroup.Graphics.DrawRect(0, 0, footer.AnchorBounds.Width, footer.AnchorBounds.Height);
            _footerBackgroup.Graphics.EndFill();
            _footerBackgroup.Alpha = 0.5f;
            footer.AddChild(_footerBackgroup);

            _gotItBtn = MenuUtils.CreateNineSliceButton(300, 90,
                $"{Paths.ASSETS}{common.btn_generique_green}",
                "menu.GOT_IT".LocString(),
                40, 0x3a3532u, TextFormatAlign.CENTER, null, 0, 0, 20, false);
            _gotItBtn.AnchorReference = AnchorReference.Parent;
            _gotItBtn.VAnchor = VerticalAnchor.Center;
            // Measured from the window's full width rather than the footer's. With a 1270-wide
            // window the button's X is 920.
            _gotItBtn.X = _window.AnchorBounds.Width - 350;
            _gotItBtn.onClick += OnCloseButton;
            footer.AddChild(_gotItBtn);

            _warningBtn = new BitmapBase(common.notification_new, false, 50, 50);
            _warningBtn.X = _window.AnchorBounds.X + 50;
            _warningBtn.AnchorReference = AnchorReference.Parent;
            _warningBtn.VAnchor = VerticalAnchor.Center;
            footer.AddChild(_warningBtn);

            // The width fills the span between the warning icon and the button, minus margins. The
            // text starts 30 pixels right of the icon and is centred vertically in the footer
            // using the button's height.
            _footerText = new Textfield()
            {
                TextColor = 0xffffffu,
                Align = TextFormatAlign.LEFT,
                VAlign = TextFormatVAlign.BOTTOM,
                AntiSpillType = AntiSpillType.None,
                FontSize = 25,
                Width = _gotItBtn.X - _warningBtn.X - _warningBtn.Height - 50,
                Height = _gotItBtn.Height,
                FontName = "rajdhani_semibold",
                Text = "menu.TRANSACTION_WARNING".LocString(),
                X = _warningBtn.X + _warningBtn.Width + 30,
                Y = (footer.AnchorBounds.Height - _gotItBtn.Height) / 2
            };
            footer.AddChild(_footerText);

            _character = new BitmapBase(tutorial.menuchar_gwen, false, 50, 50);
            _character.AnchorReference = AnchorReference.Parent;
            _character.HAnchor = HorizontalAnchor.Center;
            // Height is fixed first and ScaleX is then copied from ScaleY, so the art keeps its
            // aspect ratio at 545 pixels tall.
            _character.Height = 545;
            _character.ScaleX = _character.ScaleY;
            // Rests the character's bottom edge on the top of the footer.
            _character.Y = footer.Y - _character.Height;
            // The padding is multiplied by the art's scale. Padding.Left is used below to size and
            // place the penalty area.
            _character.Padding = new Borders(0, 0, 0, -140 * _character.ScaleX);
            _window.content.AddChild(_character);

            // The penalty area takes the content width to the right of the character. Its height
            // is the gap between the bottom of the item strip and the top of the footer.
            float width = _window.content.AnchorBounds.Width - _character.Padding.Left - _character.Width;
            float height = footer.Y - (itemContainer.Y + itemContainer.AnchorBounds.Height);
            ContainerControl containerControl = new ContainerControl();
            containerControl.AnchorBounds = new Rectangle(0, 0, width, height);
            containerControl.X = _character.X + _character.Padding.Left + _character.Width;
            containerControl.Y = itemContainer.Y + itemContainer.Height;
            _window.content.AddChild(containerControl);

            // A 500x100 nine-slice badge, tinted and half transparent. The next lines centre it
            // inside the penalty area.
            _consumBackgroup = new NineSliceSprite($"{Paths.ASSETS}{common.img_skewed_small}", 500, 100, 0, 24, 0, 24);
            _consumBackgroup.Tint(0u, 100);
            _consumBackgroup.Alpha = 0.5f;
            _consumBackgroup.X = containerControl.AnchorBounds.Width * 0.5f - _consumBackgroup.Width * 0.5f;
            _consumBackgroup.Y = containerControl.AnchorBounds.Height * 0.5f - _consumBackgroup.Height * 0.5f;
            containerControl.AddChild(_consumBackgroup);


            _currenciesHC = new BitmapBase(tokens.token_currency_hardcurrency, false, 50, 50);
            // The currency icon sits 250 pixels into the badge and 20 down, and is forced to
            // 70x70.
            _currenciesHC.X = _consumBackgroup.X + 250;
            _currenciesHC.Y = _consumBackgroup.Y + 20;
            _currenciesHC.Width = 70;
            _currenciesHC.Height = 70;
            containerControl.AddChild(_currenciesHC);

            // Overlaps the lower part of the currency icon. The placeholder text is overwritten
            // with the real penalty in Show.
            _consumValue = new Textfield()
            {
                TextColor = 0xfc5775u,
                Align = TextFormatAlign.CENTER,
                AntiSpillType = AntiSpillType.None,
                FontSize = 40,
                Width = 170,
                Height = 50,
                Text = "-30",
                X = _currenciesHC.X + 20,
                Y = _currenciesHC.Y + _currenciesHC.Height - 50,
                Filters = TextColors.LightRedShadow
            };
            containerControl.AddChild(_consumValue);

            // The label fills the badge left of the icon, less margins. With a 500-wide badge and
            // a 250 offset, the width is 500 - 250 - 100 = 150, starting 50 pixels in.
            _consumText = new Textfield()
            {
                FontName = "rajdhani_semibold",
                TextColor = 0xd9e9f6u,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                AntiSpillType = AntiSpillType.None,
                FontSize = 20,
                Width = _consumBackgroup.Width - (_currenciesHC.X - _consumBackgroup.X) - 100,
                Height = _consumBackgroup.Height,
                Text = "menu.CONSUMED_ITEMS_PENALTY".LocString(),
                X = _consumBackgroup.X + 50,
                Y = _consumBackgroup.Y
            };
            containerControl.AddChild(_consumText);

            _infoBtn = MenuUtils.CreateBitmapButton(105, 75, common.btn_info_white, "", "", 100);
            // Overhangs the badge's right edge by 20 pixels and sits 15 pixels above it.
            _infoBtn.X = _consumBackgroup.X + _consumBackgroup.Width - _infoBtn.AnchorBounds.Width + 20;
            _infoBtn.Y = _consumBackgroup.Y - 15;
            containerControl.AddChild(_infoBtn);

            // Loaded from a UI template and cast with as, so the field is null if the template's
            // root is another type. It is added to the popup root, not to the window.
            _refundPenaltyInfo = DisplayObject.CreateFromFile(@"Menus/UITemplates/popup/refund_popup/refund_penalty_info_popup.ui") as RefundPenaltyInfoWindow;
            AddChild(_refundPenaltyInfo);
        }

        private void ShowRefundPenaltyInfo()
        {
            // Reached through _infoBtn's click handler, which AddBaseEventListeners wires up.
            _refundPenaltyInfo.Show();
        }
        
        public override void Show(PopupData data)
        {
            base.Show(data);
            // Data must be a RefundPopupParams, because Items is read directly from the result of
            // the as cast. The items also go into the static field that OnItemData reads.
            _datalist = (data.Data as ItemRefund.RefundPopupParams).Items;
            GridLayout g = new GridLayout()
            {
                HSpacing = 0,
                HAnchor = HorizontalAnchor.Center,
                VAnchor = VerticalAnchor.Center,
                CellHeight = .5f
            };

            // Inner and outer bounds are the same. The list starts below the description, is 280
            // narrower than the strip to match its X offset of 280, and is 80% of the strip's
            // height.
            var refundsAnchor = new Rectangle(0, _descripsion.Height, itemContainer.Width - 280, itemContainer.Height * 0.8f);
            var maxrefundAnchor = new Rectangle(0, _descripsion.Height, itemContainer.Width - 280, itemContainer.Height * 0.8f);
            // Covers the whole content area. Mouse handling is disabled on it and its children.
            var mask = new RectangleSprite(
                new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height),
                Ixtarex.Engine.Color32.Black,
                Ixtarex.Engine.Color32.Black,
                1, -1, -1)
            {
                MouseEnabled = false,
                MouseChildren = false,
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.Center,
                VAnchor = VerticalAnchor.Center,
            };
            // Unhooks and removes the previous list, so repeated Show calls don't stack lists or
            // handlers.
            if (_itemView != null)
            {
                _itemView.ItemData -= OnItemData;
                itemContainer.RemoveChild(_itemView);
            }
            _itemView = new ScrollingList(typeof(ItemRefund))
            {
                Layout = g,
                InnerBounds = refundsAnchor,
                OuterBounds = maxrefundAnchor,
                Mask = mask
            };
            _itemView.AddChild(mask);
            _itemView.ItemData += OnItemData;
            _itemView.X = 280;
            _itemView.Y = 25;
            itemContainer.AddChild(_itemView);
            // SetItemData rebuilds the IAPRefunData list and sets the list's ItemCount to the
            // number of bundle items.
            SetItemData(_datalist);

            // The text is always updated, but a penalty of zero or less hides every badge part,
            // including the info button.
            int penalty = (data.Data as ItemRefund.RefundPopupParams).Penalty;
            bool visible = penalty > 0;
            _consumValue.Text = $"-{penalty}";
            _consumBackgroup.Visible = visible;
            _consumText.Visible = visible;
            _currenciesHC.Visible = visible;
            _consumValue.Visible = visible;
            _infoBtn.Visible = visible;
        }

        public void OnItemData(object sender, ListViewItemEventArgs e)
        {
            // The list was created with typeof(ItemRefund), and the row is cast to that type here.
            ItemRefund itemRefund = e.DisplayItem as ItemRefund;

            // When _datalist is set, quantity and icon come straight from the bundle item at the
            // row index. Only when it is null is the IAPRefunData copy used, and an index past its
            // end gets a fixed quantity of 10 and a fixed icon.
            if (_datalist != null)
            {
                itemRefund.SetContent(_datalist[e.ItemIndex].Quantity, _datalist[e.ItemIndex].Token.ProductionWheelIcon);
            }
            else
            {
                if (_itemsRefundData.Count > e.ItemIndex)
                    itemRefund.SetContent(_itemsRefundData.ElementAt(e.ItemIndex).Value,
                        _itemsRefundData.ElementAt(e.ItemIndex).Id);
                else
                    itemRefund.SetContent(10, tokens.token_animals_steel_balls);
            }
        }
        /// <summary>
        /// Copies each bundle item's ProductionWheelIcon and Quantity into a new list that replaces
        /// the old one, then sizes the list view to match. The items must be non-null, since they
        /// are enumerated directly.
        /// </summary>
        public void SetItemData(IReadOnlyList<BundleItem> itemRefunds)
        {
            _itemsRefundData = new List<IAPRefunData>();
            foreach (var item in itemRefunds)
            {
                var iAPRefunData = new IAPRefunData
                {
                    Id = item.Token.ProductionWheelIcon,
                    Value = item.Quantity
                };
                _itemsRefundData.Add(iAPRefunData);
            }

            _itemView.ItemCount = _itemsRefundData.Count;
        }

        /// <summary>
        /// Each subscription here is removed one-for-one in RemoveBaseEventListeners.
        /// </summary>
        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();
            _window.closeButton.onClick += OnCloseButton;
            _infoBtn.onClick += ShowRefundPenaltyInfo;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();
            _window.closeButton.onClick -= OnCloseButton;
            _infoBtn.onClick -= ShowRefundPenaltyInfo;
        }

        /// <summary>
        /// Handler for both the window's close button and the Got It button; it simply hides the
        /// popup.
        /// </summary>
        public void OnCloseButton() {
            Hide();
        }
        /// <summary>
        /// Pairs an icon id with a quantity. SetItemData fills the fields with an object
        /// initialiser rather than this constructor.
        /// </summary>
        public struct IAPRefunData
        {
            public string Id;
            public int Value;

            public IAPRefunData(string id, int value)
            {
                Id = id;
                Value = value;
            }
        }
    }
}
