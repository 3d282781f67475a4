/*
 * Builds one shop tile from item data, laying out its token image, quantity pill, "most purchased"
 * header, price footer, promo badge and rarity background. The bundle overload of SetContent fills
 * all of these from a GameBundleItemData and then sizes the badges from the rendered text widths.
 * The string overload shows a greyed, desaturated sold state instead. The tap handler is attached
 * when the tile is first added to the stage and detached when it is first removed. A tap invokes
 * the stored buy callback with the tile's data unless the tile was marked sold.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Game.Components.CRM;
using static Game.GameDll;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using Ixtarex.Aspects;
using Game.Data.Extensions;
using Game;

namespace UserInterface.Menus.Store.HcShop
{
    [UIAsset("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui")]
    class HcShopBaseItem : BaseBundle
    {
        /// <summary>
        /// Stored by the bundle SetContent and invoked with _data when a tile that is not sold is
        /// tapped.
        /// </summary>
        protected Action<GameItemData> _onBuy;

        // all positive val goes to bot
        private const float _tokenVAlignLargePosition = 200f;

        /// <summary>
        /// The quantity pill is as wide as the label text plus this margin on each side, but never
        /// narrower than the minimum: text 30 wide gives 30 + 64 = 94, so 104 is used.
        /// </summary>
        private const float _quantityBGMinWidth = 104f;
        private const float _quantityBGMargin = 32f;

        /// <summary>
        /// Same rule for the promo badge: text 150 wide gives 150 + 48 = 198, which is above 144
        /// and is used as is.
        /// </summary>
        private const float _promoBGMinWidth = 144f;
        private const float _promoBGMargin = 24f;

        /// <summary>
        /// Used both as the height the currency icon is scaled to and as the fourth Borders value
        /// of the price label's padding.
        /// </summary>
        private const int _currencyHeight = 48;

        private GameBundleItemData _data;

        /// <summary>
        /// Each child property below looks the element up by name on every access and yields null
        /// if it is missing or of another type; nested ones such as _soldLabel need their parent
        /// container to exist.
        /// </summary>
        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "SoldContainer")]
        protected ContainerControl _soldContainer { get { return GetChildByName("SoldContainer") as ContainerControl; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "SoldContainer.SoldLabel")]
        protected TextBase _soldLabel { get { return _soldContainer.GetChildByName("SoldLabel") as TextBase; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "RoundedStroke")]
        protected NineSliceSprite _roundedStroke { get { return GetChildByName("RoundedStroke") as NineSliceSprite; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer")]
        protected ContainerControl _contentContainer { get { return GetChildByName("ContentContainer") as ContainerControl; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.RarityBg")]
        protected BitmapBase _rarityBg { get { return _contentContainer.GetChildByName("RarityBg") as BitmapBase; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.FooterContainer")]
        protected ContainerControl _footerContainer { get { return _contentContainer.GetChildByName("FooterContainer") as ContainerControl; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.FooterContainer.footerBg")]
        protected BitmapBase _footerBg { get { return _footerContainer.GetChildByName("footerBg") as BitmapBase; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.FooterContainer.Label")]
        protected TextBase _priceLabelWithCurrency { get { return _footerContainer.GetChildByName("Label") as TextBase; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.HeaderContainer")]
        protected ContainerControl _headerContainer { get { return _contentContainer.GetChildByName("HeaderContainer") as ContainerControl; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.HeaderContainer.label")]
        protected TextBase _headerLabel { get { return _headerContainer.GetChildByName("label") as TextBase; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.HeaderContainer.headerBg")]
        protected BitmapBase _headerBg { get { return _headerContainer.GetChildByName("headerBg") as BitmapBase; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.QuantityContainer")]
        protected ContainerControl _quantityContainer { get { return _contentContainer.GetChildByName("QuantityContainer") as ContainerControl; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.QuantityContainer.label")]
        protected TextBase _itemQuantityLabel { get { return _quantityContainer.GetChildByName("label") as TextBase; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.QuantityContainer.bg")]
        protected NineSliceSprite _quantityBG { get { return _quantityContainer.GetChildByName("bg") as NineSliceSprite; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.PromoContainer")]
        protected ContainerControl _promoContainer { get { return _contentContainer.GetChildByName("PromoContainer") as ContainerControl; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.PromoContainer.label")]
        protected TextBase _promoLabel { get { return _promoContainer.GetChildByName("label") as TextBase; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.PromoContainer.PromoBG")]
        protected NineSliceSprite _promoBG { get { return _promoContainer.GetChildByName("PromoBG") as NineSliceSprite; } }

        [UIOptional("Menus/UITemplates/hc_shop/hc_shop_base_item_template.ui", "ContentContainer.IAPTokenView")]
        protected IAPTokenView _tokenImg { get { return _contentContainer.GetChildByName("IAPTokenView") as IAPTokenView; } }

        /// <summary>
        /// Backed by a GameBundleItemData, so it stays null until the bundle SetContent runs, and
        /// is null if the data passed there is not a bundle.
        /// </summary>
        public GameItemData Data { get { return _data; } }

        /// <summary>
        /// Only the first two characters are read, each parsed as a single digit, and their
        /// difference picks the tile type: ['3','4'] gives 1 (1x2), ['0','3'] gives 3 (2x2). Any
        /// other difference, or a list shorter than two, gives 1x1; a non-digit makes int.Parse
        /// throw.
        /// </summary>
        public static Type GetItemTypeBySlot(List<char> list)
        {
            if (list.Count > 1)
            {
                switch (int.Parse(list[1].ToString()) - int.Parse(list[0].ToString()))
                {
                    case 1:
                        return typeof(HcShop1x2Item);
                    case 2:
                        return typeof(HcShop2x1Item);
                    case 3:
                        return typeof(HcShop2x2Item);
                    default:
                        return typeof(HcShop1x1Item);
                }
            }

            return typeof(HcShop1x1Item);
        }

        /// <summary>
        /// Touch wiring waits for AddedToStage so that taps are only handled while the tile is on
        /// stage.
        /// </summary>
        public HcShopBaseItem()
        {
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnDestroy;
        }

        /// <summary>
        /// Parks the token 200 units down, the starting point for an entry animation.
        /// </summary>
        public virtual void InitYValueBeforeAnim()
        {
            _tokenImg.Y = _tokenVAlignLargePosition;
        }

        /// <summary>
        /// Once true, taps are ignored; nothing in this class sets it back to false.
        /// </summary>
        private bool _isSold = false;

        /// <summary>
        /// Hides every informational part and the stroke, shows the localized SOLD label, gives the
        /// token a quantity of 0, swaps in the grey background and desaturates the whole content
        /// container.
        /// </summary>
        public virtual void SetContent(string itemStringID, int slot)
        {
            _headerContainer.Visible = _footerContainer.Visible = _quantityContainer.Visible = _promoContainer.Visible = _roundedStroke.Visible = false;

            _soldContainer.Visible = true;
            _soldLabel.Text = "menu.SOLD".LocString();

            _isSold = true;

            _tokenImg.SetContent(itemStringID.ToToken(), 0);
            _rarityBg.Img = "Menus/assets/png/" + Assets.iap.grey_bg;

            Colorize.Desaturate(_contentContainer);
        }

        /// <summary>
        /// Only the first entry of the bundle's Items drives the token and the quantity label.
        /// </summary>
        public override void SetContent(GameItemData data, Action<GameItemData> onBuy, Action<GameBundleItemData> onInfo)
        {
            _data = data as GameBundleItemData;

            _onBuy = onBuy;

            var item = _data.Items.FirstOrDefault();

            _soldContainer.Visible = false;
            _tokenImg.SetContent(item.Token, item.Quantity);

            var loc = GameDll.World.GetGlobalComponent<LocalizationComponent>();

            // A quantity of 500 becomes "x500", with the number localized and the label's virtual
            // font applied.
            _itemQuantityLabel.Text = loc.ApplyVirtualFont("x" + item.Quantity.ToString().LocNumber(), _itemQuantityLabel.FontName);

            _headerContainer.Visible = _data.IsMostPurchase();
            _headerLabel.Text = "menu.MOST_PURCHASED".LocString();

            // SetQuantityBG must run after the quantity label text is set, because the pill width
            // comes from that text's width.
            SetPrice();
            SetPromo();
            SetQuantityBG();

            SetBackgroundImg(_data.CRMData.Categories);
        }

        private void SetPrice()
        {
            // Without a currency the icon is an empty string, so the label shows the display price
            // followed by only a space.
            var currency = _data.CRMData.Pricing.Currency != null ? MenuUtils.GetHtmlScaledIcon(_data.CRMData.Pricing.Currency.ProductionWheelIcon, _currencyHeight) : string.Empty;

            if (_priceLabelWithCurrency != null)
            {
                LocalizationComponent loc = GameDll.World.GetGlobalComponent<LocalizationComponent>();

                _priceLabelWithCurrency.Padding = new Borders(0, 0, 0, _currencyHeight);

                _priceLabelWithCurrency.HtmlText = loc.ApplyVirtualFont(_data.Pricing.DisplayPrice.LocNumber(), _priceLabelWithCurrency.FontName) + " " + currency;
            }
        }

        private void SetPromo()
        {
            // Badge text is picked in priority order: combined price and quantity promo, price
            // promo alone, quantity promo alone; if none applies, the badge is hidden.
            _promoContainer.Visible = _data.HasPromo();

            if (_data.HasPromo())
            {
                if (_data.HasQuantityPromo(0) && _data.HasPricePromo())
                {
                    // The discount compares the current price with the old per-item price applied
                    // to the new quantity: OriginalPrice 200 for 100 items is 2 each, 150 items
                    // would cost 300, Price 240 gives 1 - 240/300 = 0.2, shown as 20.
                    float originalPricePerItem = _data.Pricing.OriginalPrice / _data.Items[0].OldQuantity;
                    float originalPriceForMultipleItems = _data.Items[0].Quantity * originalPricePerItem;
                    float percentOff = 1f - (_data.Pricing.Price / originalPriceForMultipleItems);

                    _promoLabel.Text = "menu.PERCENT_OFF".LocString(Math.Round(percentOff * 100f));
                }
                else if (_data.HasPricePromo())
                {
                    // Variation is negative for a discount, so -0.25 is negated and shown as 25.
                    _promoLabel.Text = "menu.PERCENT_OFF".LocString(Math.Round(-_data.Pricing.Variation.Value * 100));
                }
                else if (_data.HasQuantityPromo(0))
                {
                    // The bonus is measured against the new quantity: 150 now versus 100 before
                    // gives 50/150 ≈ 0.333, shown as 33.
                    int bonusQuantity = _data.Items[0].Quantity - _data.Items[0].OldQuantity;
                    float percent = (float)bonusQuantity / (float)_data.Items[0].Quantity;
                    _promoLabel.Text = "menu.PERCENT_MORE".LocString(Math.Round(percent * 100));
                }
                else
                {
                    _promoContainer.Visible = false;
                }
            }

            // Runs even when the badge is hidden; label and background share the width max(text +
            // 48, 144), and the container's anchor bounds are then widened to match.
            _promoLabel.Width = _promoBG.Width = _promoLabel.TextWidth + _promoBGMargin * 2 < _promoBGMinWidth ? _promoBGMinWidth : _promoLabel.TextWidth + _promoBGMargin * 2;
            _promoContainer.AnchorBounds = new Rectangle(_promoContainer.AnchorBounds.X, _promoContainer.AnchorBounds.Y, _promoLabel.Width, _promoContainer.AnchorBounds.Height);
        }

        public void SetQuantityBG()
        {
            var width = _itemQuantityLabel.TextWidth + _quantityBGMargin * 2 < _quantityBGMinWidth ? _quantityBGMinWidth : _itemQuantityLabel.TextWidth + _quantityBGMargin * 2;
            _quantityBG.Resize(width, _quantityContainer.AnchorBounds.Height);

            // Centers the pill horizontally: a container 200 wide and a pill 104 wide give X = 100
            // - 52 = 48.
            _quantityBG.X = _quantityContainer.AnchorBounds.Width / 2f - width / 2f;
        }

        private void SetBackgroundImg(IReadOnlyList<string> categories)
        {
            // The first tag matched in the order common, rare, epic, legendary wins; if none
            // matches, _rarityBg keeps whatever image it already had.
            var bgList = new List<BGPathsByTag>
            {
                new BGPathsByTag(GameItemData.TAG_COMMON, "Menus/assets/png/" + Assets.iap.common_bg),
                new BGPathsByTag(GameItemData.TAG_RARE, "Menus/assets/png/" + Assets.iap.blue_bg),
                new BGPathsByTag(GameItemData.TAG_EPIC, "Menus/assets/png/" + Assets.iap.purple_bg),
                new BGPathsByTag(GameItemData.TAG_LEGENDARY, "Menus/assets/png/" + Assets.iap.gold_bg)
            };

            foreach (var bg in bgList)
            {
                if (CRMStoreItemData.HasTag(categories, bg.TAG))
                {
                    _rarityBg.Img = bg.BGPath;
                    break;
                }
            }
        }

        /// <summary>
        /// Bump runs before the callback, so a tile that is not sold gives visual feedback even if
        /// _onBuy is null.
        /// </summary>
        protected virtual void OnBuyButtonClicked(object sender, TouchEventArgs touchEvent)
        {
            if (!_isSold)
            {
                Bump();

                _onBuy?.Invoke(_data);
            }
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            // Each stage handler removes itself, so the tap handler is attached only on the first
            // add and detached only on the first removal.
            AddedToStage -= OnAddedToStage;

            TouchTap += OnBuyButtonClicked;
        }

        private void OnDestroy(object sender, EventArgs e)
        {
            RemovedFromStage -= OnDestroy;

            TouchTap -= OnBuyButtonClicked;
        }
    }

    /// <summary>
    /// Pairs a category tag with the background image path that SetBackgroundImg applies when the
    /// tag is present.
    /// </summary>
    class BGPathsByTag
    {
        public string TAG { get; set; }

        public string BGPath { get; set; }

        public BGPathsByTag(string tag, string path)
        {
            TAG = tag;
            BGPath = path;
        }
    }
}
