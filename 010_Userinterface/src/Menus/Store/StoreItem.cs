/*
 * Builds one tappable store tile for a purchasable pack and animates it. The constructor calls
 * Init, which lays out a fixed set of children. SetContent later fills those children from a
 * GameSingleItemData: name, timer, badges, price, quantity, top tag and icon. Adding the tile to
 * the stage loads a looping sparkle VFX, whose variant and offset depend on the item data and on
 * the index passed to SetContent. A tap plays a short scale bounce, and the buy callback runs only
 * when that bounce completes. Removal from the stage stops the tween, detaches the tap handler and
 * releases the VFX.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Filters;
using UserInterface.Utilities;
using UserInterface.Controls;
using Ixtarex.Engine.UI.VFX;

using Ixtarex.Engine.UI.Flash.Media;
using Game;
using Game.Components.CRM;
using Game.Utils;
using UserInterface.Widgets;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Config;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Store
{
    /// <summary>
    /// Tile control that consumes whole-tile taps, since MouseChildren is off and the purchase
    /// button itself is not mouse-enabled.
    /// </summary>
    [Reloadable]
    class StoreItem : ContainerControl
    {
        /// <summary>
        /// Purchase callback supplied through SetContent; it is invoked with the current data when
        /// the tap bounce finishes.
        /// </summary>
        private Action<GameItemData> _onBuy;

        /// <summary>
        /// Shared across all tiles and read by Init when sizing the item and name containers, so it
        /// has to be set before any StoreItem is constructed.
        /// </summary>
        public static float Width { get; set; }
        public static float Height { get { return _height; } }

        /// <summary>
        /// Item shown by this tile; it stays null until SetContent runs, and SetSparklesVfx checks
        /// for that.
        /// </summary>
        public GameItemData data { get; private set; }

        // STORE ITEM NAME
        private Textfield _itemName;

        // OLD PRICE LINE, PRICE OFF BADGE
        private RectangleSprite _oldPriceLine;
        private StoreItemBadge _priceOffBadge;

        // QUANTITY CONTAINER, QUANTITY, BONUS QUANTITY LABEL, QUANTITY OLD LINE
        private ContainerControl _quantityContainer;
        private TextBase _quantity;
        private TextBase _bonusQuantitLabel;
        private RectangleSprite _oldQuantityLine;
        
        // OUTLINE ON PROMO ITEMS
        private NineSliceSprite _promoOutline;

        // BONUS QUANTITY
        private StoreItemBadge _bonusQuantityBadge;

        // IAPButton ICON BIG
        private ImageLoaderBase _icon;

        // ITEM BACKGROUND
        private BitmapBase _bg;

        /// <summary>
        /// Layout constants. Several of them (_hMargins, _iconMargins, _nameMargin, _nameHeight)
        /// are also reused as plain pixel offsets, blur sizes and tint strengths elsewhere in the
        /// file.
        /// </summary>
        private const float _headerHeight = 80;
        private const float _footerHeight = 80;
        private const float _height = 500;

        // MARGINS AND SIZES
        private const float _hMargins = 10;
        private const float _vMargins = 0;
        private const float _iconMargins = 20;
        private const float _nameMargin = 15;
        private const float _nameHeight = 50;

        // NOTIF TEXT
        private Textfield _notif;

        // NOTIF BG
        private NineSliceSprite _notifBg;

        // TIMER
        private IAPTimeBox _timeBox;

        // PURCHASE BUTTON
        private FancyButton _purchaseButton;

        // STORE ITEM BOUNCE
        private Tween _bounce;

        // SPARKLES VFX
        private VFX _vfxLights;

        // CONTAINER FOR THE VFX SPARKLES
        private WorldDisplay _vfxLightsContainer;

        /// <summary>
        /// Slot index from SetContent, used only to choose the sparkle VFX offset; the default -1
        /// falls into the switch's default case, which centres the VFX.
        /// </summary>
        private int _index = -1;

        /// <summary>
        /// AnchorBounds is assigned before Init because Init centres the background, icon, timer
        /// and button against this 431 by 371 box.
        /// </summary>
        public StoreItem()
        {

            AnchorBounds = new Rectangle(0, 0, 431, 371);
            HitRect = new Rectangle(0, 0, 431, 371);

            // Init only builds placeholder children; nothing item-specific is shown until
            // SetContent is called.
            Init();

            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;

            // With MouseChildren off, a tap anywhere on the tile, including on the purchase
            // button, reaches the tile's own TouchTap handler.
            MouseEnabled = true;
            MouseChildren = false;
        }

        /// <summary>
        /// Convenience constructor: it builds the layout through the default constructor, then
        /// fills it at once.
        /// </summary>
        public StoreItem(GameSingleItemData data, Action<GameItemData> OnTouch, int idx) : this()
        {
            SetContent(data, OnTouch, idx);
        }

        /// <summary>
        /// Stores the index, data and callback first, because every Set* step below reads data.
        /// Call this before the tile is added to the stage so that OnAdded picks the sparkle
        /// variant and offset from the real data and index.
        /// </summary>
        public void SetContent(GameSingleItemData itemData, Action<GameItemData> onBuy, int index)
        {
            _index = index;
            data = itemData;
            _onBuy = onBuy;

            LocalizationComponent localizationComponent = GameDll.World.GetGlobalComponent<LocalizationComponent>();

            // TEXT NAME
            _itemName.HtmlText = localizationComponent.ApplyIdealFont(data.Name);

            // SET TIME LEFT FOR SPECIAL ITEMS
            SetTime();

            // BADGES
            SetBadges();

            // PURCHASE BUTTON TEXT
            SetPrice();

            // SHOW BONUS QUANTITY
            SetQuantity();

            // SET TOP TAGS
            SetTopTags();

            // ICON
            _icon.FullImagePath = "Menus/assets/png/" + data.GetIcon();
        }

        /// <summary>
        /// Decides whether to show the highlighted outline and the yellow top tag. Best value is
        /// only checked for GameSingleItemData and takes precedence over most purchased, so at most
        /// one tag text is set.
        /// </summary>
        private void SetTopTags()
        {
            // A price or quantity discount alone gets the outline but no tag text.
            bool hasShowPromo = data.HasPricePromo() || data.HasQuantityPromo(0);
            bool hasShowNotif = false;

            if (data is GameSingleItemData gameSingleItemData && gameSingleItemData.IsBestValue)
            {
                hasShowPromo = true;
                hasShowNotif = true;
                _notif.Text = "menu.BEST_VALUE".LocString();
            }
            else if (data.IsMostPurchase())
            {
                hasShowPromo = true;
                hasShowNotif = true;
                _notif.Text = "menu.MOST_PURCHASED".LocString();
            }

            // When a tag is shown, the timer box moves from its centred position to the right
            // edge: 431 minus its width minus 15. The tag background sits near the left edge (X =
            // 11), so the two end up at opposite ends.
            if (hasShowNotif)
            {
                _notif.Visible = _notifBg.Visible = true;
                _timeBox.X = AnchorBounds.Width - _timeBox.AnchorBounds.Width - _nameMargin;
            }

            // The outline is centred on the 431 by 371 box, shifted up 2 px, and inserted at index
            // 1 so it sits just above the background added at index 0.
            if (hasShowPromo)
            {
                _promoOutline = new NineSliceSprite("Menus/assets/png/" + Assets.iap.stroke_promo, 409, 348, 4, 4, 4, 4);
                _promoOutline.X = AnchorBounds.Width * 0.5f - _promoOutline.Width * 0.5f;
                _promoOutline.Y = AnchorBounds.Height * 0.5f - _promoOutline.Height * 0.5f - 2;
                AddChildAt(_promoOutline, 1);
            }
        }
        /// <summary>
        /// Shows the countdown box only when the item has a remaining time strictly greater than
        /// zero; a null or elapsed time hides it.
        /// </summary>
        private void SetTime()
        {
            if (data.CRMData.RemainingTime != null && data.CRMData.RemainingTime.Value.TotalMilliseconds > 0)
            {
                _timeBox.Visible = true;
                _timeBox.SetContent(data);
            }
            else
            {
                _timeBox.Visible = false;
            }
        }

        /// <summary>
        /// Quantity text is filled only for single-entry packs; for any other item count, the
        /// container is just repositioned and keeps its earlier text.
        /// </summary>
        private void SetQuantity()
        {
            // The quantity text is formatted through TextUtilities.FormatNumber with the arguments
            // (10, 2, 1).
            if (data.Items.Count == 1)
            {
                if (data.HasQuantityPromo(0))
                {
                    _quantity.Text = TextUtilities.FormatNumber(data.Items[0].Quantity, 10, 2, 1);

                    _bonusQuantitLabel.Visible = true;
                    _oldQuantityLine.Visible = true;
                    _bonusQuantitLabel.Text = data.Items[0].OldQuantity.ToString();

                    // The 105-tall box fits the 70 px quantity line plus the 35 px old-quantity
                    // label placed at Y = 70 in Init.
                    _quantityContainer.AnchorBounds = new Rectangle(0, 0, 200, 105);

                    // QUANTITY GLOW
                    _quantity.TextColor = 0xFFFB03; // #FFFB03
                    GlowFilter goldGlow = new GlowFilter(Color32.ParseHex("#e58f06"), 6, 6, 2, false);
                    goldGlow.BlurX = _nameMargin;
                    goldGlow.BlurY = _nameMargin;
                    goldGlow.Strength = 2;
                    _quantity.Filters = new Filter[] { goldGlow };

                    // CALIB OLD QUANTITY OFFSET
                    _oldQuantityLine.X = _bonusQuantitLabel.X + _bonusQuantitLabel.Width * 0.5f - _bonusQuantitLabel.TextWidth * 0.5f - 5;
                    // The strike line spans the old quantity's text width plus 5 px on each side,
                    // centred on the label's box and placed at its vertical middle.
                    _oldQuantityLine.Width = _bonusQuantitLabel.TextWidth + 10;
                    _oldQuantityLine.Y = _bonusQuantitLabel.Y + _bonusQuantitLabel.Height * 0.5f;
                }
                else
                {
                    _quantityContainer.AnchorBounds = new Rectangle(0, 0, 200, 70);
                    _quantity.Text = TextUtilities.FormatNumber(data.Items[0].Quantity, 10, 2, 1);
                }
            }

            // Centres the container vertically and lifts it 20 px. On the 371-tall tile this gives
            // 185.5 - 52.5 - 20 = 113 with a bonus, or 185.5 - 35 - 20 = 130.5 without one.
            _quantityContainer.Y = AnchorBounds.Height * 0.5f - _quantityContainer.AnchorBounds.Height * 0.5f - _iconMargins;
        }

        /// <summary>
        /// Fills the purchase button's price labels, which CreateIapButton built and named.
        /// </summary>
        private void SetPrice()
        {
            // The lookups rely on the child names "Old", "Line" and "Label" set in
            // CreateIapButton. "Label" only exists because Init passes non-empty button text.
            var oldPriceTf = _purchaseButton.additionalContent.GetChildByName("Old") as Textfield;
            var oldPriceLine = _purchaseButton.additionalContent.GetChildByName("Line") as RectangleSprite;
            var purchasePriceTf = _purchaseButton.additionalContent.GetChildByName("Label") as Textfield;

            // Both old-price parts start hidden, so a tile without a price promo shows only the
            // current price.
            oldPriceTf.Visible = oldPriceLine.Visible = false;
            LocalizationComponent localizationComponent = GameDll.World.GetGlobalComponent<LocalizationComponent>();

            if (data.HasPricePromo())
            {
                oldPriceTf.Visible = oldPriceLine.Visible = true;
                purchasePriceTf.HtmlText = localizationComponent.ApplyIdealFont(data.Pricing.DisplayPrice);
                oldPriceTf.HtmlText = localizationComponent.ApplyIdealFont(data.Pricing.OriginalDisplayPrice);

                purchasePriceTf.FontSize = 40;
                // On a promo, the current price shrinks to font size 40, takes the old label's
                // height and sits just below the old price, overlapping it by 10 px.
                purchasePriceTf.Height = oldPriceTf.Height;
                purchasePriceTf.Y = oldPriceTf.Y + oldPriceTf.Height - _hMargins;

                // The strike line is 10 px wider than the old price text and centred on that
                // label's box at its vertical middle.
                oldPriceLine.Width = oldPriceTf.TextWidth + 10;
                oldPriceLine.Y = oldPriceTf.Y + oldPriceTf.Height * 0.5f;
                oldPriceLine.X = oldPriceTf.X + oldPriceTf.Width * 0.5f - oldPriceLine.Width * 0.5f;
            }
            else
            {
                purchasePriceTf.HtmlText = localizationComponent.ApplyIdealFont(data.Pricing.DisplayPrice);

            }
        }

        /// <summary>
        /// Shows at most one badge; both share the same spot (27, 100). Percentages are rounded
        /// with Math.Round, which sends halves to the even neighbour (12.5 gives 12).
        /// </summary>
        private void SetBadges()
        {
            _bonusQuantityBadge.Visible = false;
            _priceOffBadge.Visible = false;

            // Combined promo: the old unit price is OriginalPrice / OldQuantity, and the discount
            // compares Price with what the new quantity would have cost at that unit price. For
            // example, 100 units at 10 becoming 150 units at 10 gives a unit price of 0.1, a pack
            // worth 15, and 1 - 10/15, shown as 33% off.
            if (data.HasPricePromo() && data.HasQuantityPromo(0))
            {
                _priceOffBadge.Visible = true;
                var deal = data.Pricing.OriginalPrice / data.Items[0].OldQuantity;
                var packPrice = data.Items[0].Quantity * deal;
                var offPercent = 1f - data.Pricing.Price / packPrice;

                _priceOffBadge.Label.Text = $"<span class='big'>{Math.Round(offPercent * 100)}</span>% " + "menu.OFF".LocString();
            }
            else if (data.HasPricePromo())
            {
                _priceOffBadge.Visible = true;
                var offPercent = 1f - data.Pricing.Price / data.Pricing.OriginalPrice;

                _priceOffBadge.Label.Text = $"<span class='big'>{Math.Round(offPercent * 100)}</span>% " + "menu.OFF".LocString();
            }
            else if (data.HasQuantityPromo(0))
            {
                // Quantity-only promo: the bonus is measured against the new quantity, not the old
                // one. For example, 150 against 100 gives 50/150, shown as 33% more. The float
                // cast keeps the division from truncating to zero.
                _bonusQuantityBadge.Visible = true;
                var bonusQ = data.Items[0].Quantity - data.Items[0].OldQuantity;
                var offPercent = bonusQ / (float)data.Items[0].Quantity;
                _bonusQuantityBadge.Label.Text = $"<span class='big'>{Math.Round(offPercent * 100)}</span>% " + "menu.MORE".LocString();
            }
        }

        /// <summary>
        /// Builds every child once. Order matters: the background goes to index 0, later AddChild
        /// calls stack on top, and SetTopTags slips the promo outline in at index 1.
        /// </summary>
        private void Init()
        {
            NormalizedPivot = new Vector2(0.5f, 0.5f);

            // ITEM BACKGROUND
            _bg = new BitmapBase();
            _bg.Name = "STORE_ITEM_BG";
            _bg.Img = $"Menus/assets/png/{Assets.iap.bg_store_mini}";
            _bg.X = AnchorBounds.Width * 0.5f - _bg.Width * 0.5f;
            _bg.Y = AnchorBounds.Height * 0.5f - _bg.Height * 0.5f;
            AddChildAt(_bg, 0);

            // VFX, NEEDED TO SHOW ON TOP EVERYTHING
            _vfxLightsContainer = new WorldDisplay();
            AddChild(_vfxLightsContainer);
            _vfxLightsContainer.MouseEnabled = _vfxLightsContainer.MouseChildren = false;

            // ITEM CONTAINER
            ContainerControl itemContainer = new ContainerControl();
            // Sized from the static Width and the 500 px constant height. Mouse input is disabled
            // so this container never takes the tile's taps.
            itemContainer.AnchorBounds = new Rectangle(0, 0, Width - 2 * _iconMargins, _height - 2 * _iconMargins);
            itemContainer.X = 0;
            itemContainer.Y = _hMargins;
            itemContainer.MouseChildren = false;
            itemContainer.MouseEnabled = false;
            AddChild(itemContainer);

            // ICON
            _icon = new ImageLoaderBase();
            // The icon gets a 500 by 500 hit rect and is centred on it vertically. On the 371-tall
            // tile that gives 185.5 - 250 - 10 = -74.5.
            _icon.HitRect = new Rectangle(0, 0, _height, _height);
            _icon.Y = AnchorBounds.Height * 0.5f - _icon.HitRect.Height * 0.5f - _hMargins;
            _icon.X = -10;
            itemContainer.AddChild(_icon);

            // PERCENT BONUS QUANTITY BADGE
            _bonusQuantityBadge = new StoreItemBadge(113, 113, "Menus/assets/png/" + Assets.iap.more_frame, "test", 0x000000, 24, 15, 32);
            // The bonus badge and the price-off badge share one position and start hidden;
            // SetBadges turns on at most one of them.
            _bonusQuantityBadge.X = 27;
            _bonusQuantityBadge.Y = 100;
            AddChild(_bonusQuantityBadge);
            _bonusQuantityBadge.Visible = false;

            // OFF BADGE
            _priceOffBadge = new StoreItemBadge(113, 113, "Menus/assets/png/" + Assets.iap.off_frame, "test", 0xFFFFFF, 24, 15, 32);
            _priceOffBadge.X = 27;
            _priceOffBadge.Y = 100;
            _priceOffBadge.Visible = false;
            AddChild(_priceOffBadge);

            // QUANTITY CONTAINER
            _quantityContainer = new ContainerControl();
            _quantityContainer.AnchorBounds = new Rectangle(0, 0, 200, 70);
            // Right-aligned in the tile: 431 - 200 - 20 = 211.
            _quantityContainer.X = AnchorBounds.Width - _quantityContainer.AnchorBounds.Width - _iconMargins;
            itemContainer.AddChild(_quantityContainer);

            // QUANTITY
            _quantity = new TextBase();
            _quantity.Width = 200;
            _quantity.Height = 70;
            _quantity.FontName = "rajdhani_semibold";
            _quantity.Align = TextFormatAlign.Center;
            _quantity.VAlign = TextFormatVAlign.Middle;
            _quantity.FontSize = 65;
            _quantity.Text = "THIS IS TEXT YES";
            _quantityContainer.AddChild(_quantity);

            GlowFilter glow = new GlowFilter(new Color32(7, 75, 200, 255), 6, 6, 2, false);
            glow.BlurX = _nameMargin;
            glow.BlurY = _nameMargin;
            glow.Strength = 2;
            _quantity.Filters = new Filter[] { glow };

            // STRIKE THROUGH QUANTITY
            _bonusQuantitLabel = new TextBase();
            // This Y is overwritten by the assignment further down, which also resolves to the 70
            // px quantity height.
            _bonusQuantitLabel.Y = _quantity.Y + _quantity.Height;
            _bonusQuantitLabel.Width = 200;
            _bonusQuantitLabel.Height = 35;
            _bonusQuantitLabel.FontSize = 32;
            _bonusQuantitLabel.FontName = "rajdhani_semibold";
            _bonusQuantitLabel.TextColor = 0xFBFFF8;
            _bonusQuantitLabel.AntiSpillType = AntiSpillType.None;
            _bonusQuantitLabel.Align = TextFormatAlign.Center;
            _bonusQuantitLabel.VAlign = TextFormatVAlign.Middle;
            _bonusQuantitLabel.Filters = TextColors.LightBlueShadow;
            _bonusQuantitLabel.Multiline = false;
            _bonusQuantitLabel.Text = "THIS IS TEXT YES";
            _bonusQuantitLabel.Y = _quantity.Height;
            _quantityContainer.AddChild(_bonusQuantitLabel);
            _bonusQuantitLabel.Visible = false;

            // Strike line for the old quantity; SetQuantity resizes and positions it against the
            // label's text width.
            _oldQuantityLine = new RectangleSprite(new Rectangle(0, 0, _nameHeight, 2), Color32.ParseHex("#fffff8"), Color32.ParseHex("#fffff8"));
            _oldQuantityLine.Visible = false;
            _quantityContainer.AddChild(_oldQuantityLine);

            // NOTIF
            _notifBg = new NineSliceSprite("Menus/assets/png/" + Assets.iap.bg_notif_iap_timer, 234, 37, 0, 16, 0, 16);
            _notifBg.X = 11;
            // A negative half-height lets the tag straddle the top edge of the item container.
            _notifBg.Y = -_notifBg.Height * 0.5f;
            itemContainer.AddChild(_notifBg);
            _notifBg.MouseEnabled = _notifBg.MouseChildren = false;
            Colorize.Tint(_notifBg, 0xFFE00B, 1);

            _notif = new Textfield();
            _notif.Width = _notifBg.Width - 20;
            _notif.Height = _notifBg.Height;
            _notif.X = _notifBg.X + _hMargins;
            _notif.Y = _notifBg.Y - 5;
            _notif.FontSize = 32;
            _notif.FontName = "rajdhani_semibold";
            _notif.TextColor = 0x3A3532;
            _notif.AntiSpillType = AntiSpillType.None;
            _notif.Align = TextFormatAlign.Center;
            _notif.VAlign = TextFormatVAlign.Middle;
            _notif.Leading = -5;
            _notif.Text = "menu.MOST_PURCHASED".LocString();
            _notif.MouseEnabled = false;
            itemContainer.AddChild(_notif);

            // TIMER BUY BUTTON
            _timeBox = DisplayObject.Create<IAPTimeBox>();
            AddChild(_timeBox);
            _timeBox.Bg.ImagePath = "Menus/assets/png/" + Assets.iap.bg_notif_iap_timer;
            _timeBox.Label.FontSize = 32;
            _timeBox.Bg.BorderRight = 16f;
            _timeBox.Bg.BorderLeft = 16f;
            _timeBox.BgHMargin = 5f;
            _timeBox.BoxWidth = 157;
            _timeBox.BoxHeight = 38f;
            _timeBox.IcoMargin = _hMargins;
            _timeBox.MouseEnabled = _timeBox.MouseChildren = false;
            // Centred horizontally and raised by half its height plus 10 px margin; SetTopTags may
            // move it to the right edge later.
            _timeBox.X = AnchorBounds.Width * 0.5f - _timeBox.AnchorBounds.Width * 0.5f;
            _timeBox.Y = -_timeBox.AnchorBounds.Height * 0.5f + _hMargins;
            // The tag starts hidden; SetTopTags only ever turns it on.
            _notifBg.Visible = _notif.Visible = false;

            // ITEM NAME CONTAINER
            ContainerControl nameContainer = new ContainerControl();
            nameContainer.AnchorBounds = new Rectangle(0, 0, Width, _height);
            AddChild(nameContainer);

            // ITEM NAME
            _itemName = new Textfield();
            _itemName.Width = AnchorBounds.Width - 30;
            _itemName.Height = 35;
            _itemName.FontSize = 32;
            _itemName.FontName = "rajdhani_semibold";
            _itemName.TextColor = 0x9DE9FF;
            _itemName.AntiSpillType = AntiSpillType.None;
            _itemName.Align = TextFormatAlign.Center;
            _itemName.VAlign = TextFormatVAlign.Middle;
            _itemName.Multiline = false;
            _itemName.Y = 35;

            _itemName.X = _nameMargin;
            nameContainer.AddChild(_itemName);

            // Tap handler registered at construction; OnRemoved detaches it.
            TouchTap += OnTapBuy;

            // BUTTON
            _purchaseButton = CreateIapButton(400, 94, "Menus/assets/png/" + Assets.iap.iap_button, "Text", 50, 0x2E3337);
            _purchaseButton.Name = "purchaseButton";
            _purchaseButton.X = AnchorBounds.Width * 0.5f - _purchaseButton.AnchorBounds.Width * 0.5f;
            _purchaseButton.Y = AnchorBounds.Height - _purchaseButton.AnchorBounds.Height - _iconMargins;
            // The button only shows the price; taps are handled by the tile through OnTapBuy.
            _purchaseButton.MouseEnabled = _purchaseButton.MouseChildren = false;
            AddChild(_purchaseButton);
        }

        /// <summary>
        /// The VFX is loaded on stage add rather than in Init, because the path and offset depend
        /// on data and _index from SetContent.
        /// </summary>
        private void OnAdded(object sender, EventArgs e)
        {
            SetSparklesVfx();
        }

        /// <summary>
        /// Requires that OnAdded has already loaded the VFX; before that, or if loading returned
        /// null, _vfxLights is null.
        /// </summary>
        public void SetSparklesActive(bool active)
        {
            _vfxLights.GameObject.Enabled = active;
        }

        /// <summary>
        /// Chooses between two sparkle effects by whether the item is a HC pack, then nudges the
        /// effect from the tile centre using a hand-tuned offset per index 0 to 5.
        /// </summary>
        private void SetSparklesVfx()
        {
            string path = "3d/VFX/ui/UI_iap_pack_lights.tx";
            if (data != null && data.IsHCPack())
            {
                path = "3d/VFX/ui/UI_iap_pack_lights_hc.tx";
            }
            // Manual release mode means the VFX stays alive until UnloadVFX in OnRemoved.
            _vfxLights = this.LoadVFX(path, VFXManager.ReleaseMode.Manual);

            // If loading fails, nothing is positioned or added, and _vfxLights remains null.
            if (_vfxLights == null)
                return;

            // HC offsets. For example, index 3 puts the effect 15 px left of and 5 px above the
            // centre (215.5, 185.5), giving (200.5, 180.5).
            if (data != null && data.IsHCPack())
            {
                switch (_index)
                {
                    case 0:
                    case 1:
                        _vfxLights.X = AnchorBounds.Width * 0.5f;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f - _hMargins;
                        break;
                    case 2:
                        _vfxLights.X = AnchorBounds.Width * 0.5f - 25;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f;
                        break;
                    case 3:
                        _vfxLights.X = AnchorBounds.Width * 0.5f - _nameMargin;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f - 5;
                        break;
                    case 4:
                        _vfxLights.X = AnchorBounds.Width * 0.5f - 30;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f  - _nameMargin;
                        break;
                    case 5:
                        _vfxLights.X = AnchorBounds.Width * 0.5f - 45;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f - _nameMargin;
                        break;
                    default:
                        _vfxLights.X = AnchorBounds.Width * 0.5f;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f;
                        break;
                }
            }
            else
            {
                // Non-HC offsets. With null data, which also lands here, the index stays -1 and
                // the default case centres the effect.
                switch (_index)
                {
                    case 0:
                    case 1:
                        _vfxLights.X = AnchorBounds.Width * 0.5f + _hMargins;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f + _hMargins;
                        break;
                    case 2:
                        _vfxLights.X = AnchorBounds.Width * 0.5f - _hMargins;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f - _hMargins;
                        break;
                    case 3:
                        _vfxLights.X = AnchorBounds.Width * 0.5f - 45;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f - _hMargins;
                        break;
                    case 4:
                        _vfxLights.X = AnchorBounds.Width * 0.5f - 35;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f - _nameMargin;
                        break;
                    case 5:
                        _vfxLights.X = AnchorBounds.Width * 0.5f - 75;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f - 25;
                        break;
                    default:
                        _vfxLights.X = AnchorBounds.Width * 0.5f;
                        _vfxLights.Y = AnchorBounds.Height * 0.5f;
                        break;
                }
            }
            
            // Looping keeps the sparkles running for as long as the tile stays on stage.
            _vfxLights.AnimatorComponent.Loop = true;
            _vfxLightsContainer.AddChild(_vfxLights);
        }

        /// <summary>
        /// Teardown mirrors OnAdded and the constructor: it stops any running tween, unhooks the
        /// tap handler and releases the manually loaded VFX before disposing its container.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            _bounce?.Stop();

            TouchTap -= OnTapBuy;

            if (_vfxLights != null)
            {
                // UnloadVFX takes the field by ref.
                this.UnloadVFX(ref _vfxLights);
            }

            _vfxLightsContainer?.Dispose();
        }

        /// <summary>
        /// A tap only starts the buy bounce; the purchase callback fires later from
        /// OnBounceComplete.
        /// </summary>
        private void OnTapBuy(object sender, TouchEventArgs touchEvent)
        {
            Bump(true);
        }

        /// <summary>
        /// Any running bounce is stopped first so two tweens never drive the scale at once.
        /// </summary>
        public void Bump(bool isBuy)
        {
            _bounce?.Stop();
            
            if (isBuy)
            {
                // Buy press: the tile snaps to 85% and springs back to 100% over 420 ms with
                // SuperBack, then OnBounceComplete invokes _onBuy.
                ScaleY = ScaleX = 0.85f;
                _bounce = Tween.To(this, 420f, new TweenProperties(new
                {
                    ScaleX = 1f,
                    ScaleY = 1f
                }, delay: 0, ease: SuperBack) {  OnComplete = OnBounceComplete });
            }
            else
            {
                // Non-buy appearance: the tile grows from zero over 750 ms, ending with Y and Z at
                // 0.98. StartSinAnim then keeps Y breathing between 0.98 and 1.
                ScaleY = ScaleX = 0;
                _bounce = Tween.To(this, 750f, new TweenProperties(new
                {
                    ScaleX = 1f,
                    ScaleY = 0.98f,
                    ScaleZ = 0.98f,
                }, delay: 0, ease: AntekBack) { OnComplete = StartSinAnim });
            }
        }

        /// <summary>
        /// Easing curve in the (time, begin, change, duration) form. t is normalised to 0..1 and
        /// fed into a quintic. The coefficients sum to exactly 1, so the curve starts at b and ends
        /// at b + c.
        /// </summary>
        private double AntekBack(double t, double b, double c, double d)
        {
            var ts = (t /= d) * t;
            var tc = ts * t;

            return b + c * (3.65 * tc * ts + -15.0475 * ts * ts + 24.795 * tc + -19.995 * ts + 7.5975 * t);

        }
        /// <summary>
        /// Same form as AntekBack with different coefficients, which also sum to 1, giving b at t =
        /// 0 and b + c at t = d.
        /// </summary>
        private double SuperBack(double t, double b, double c, double d)
        {
            var ts = (t /= d) * t;
            var tc = ts * t;

            return b + c * (5.095 * tc * ts + -12.19 * ts * ts + 15.095 * tc + -15 * ts + 8 * t);
        }

        /// <summary>
        /// Replaces the finished intro tween with an 800 ms sine tween toward scale 1. ScaleZ is
        /// not tweened and stays at 0.98.
        /// </summary>
        private void StartSinAnim(object sender)
        {
            _bounce = Tween.To(this, 800f, new TweenProperties(new
            {
                ScaleX = 1f,
                ScaleY = 1f
            }, delay: 0, ease: Easing.Sine.EaseInOut) {});

            // Yoyo with looping makes the Y scale swing back and forth between 0.98 and 1 until
            // the tween is stopped.
            _bounce.Yoyo = true;
            _bounce.Loop = true;
        }

        /// <summary>
        /// Completion callback of the buy bounce; this is where a tap turns into a purchase.
        /// </summary>
        private void OnBounceComplete(object sender)
        {
            _onBuy?.Invoke(data);
        }

        /// <summary>
        /// Invokes the buy callback directly, without the bounce.
        /// </summary>
        private void Buy()
        {
            _onBuy?.Invoke(data);
        }

        /*
        * Create all the buttons for the IAP Menu
        */
        private FancyButton CreateIapButton(float width, float height, string bg, string text, int fontSize = 40, uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.Center, string icon = null, float iconMargins = 0, float textMargins = 0, int darkenStrength = 20, bool desaturate = false, bool hasAnimation = true)
        {
            // Three separate nine-slice copies of the same image, for the normal, pressed and
            // disabled states, so that tinting one does not affect the others.
            NineSliceSprite baseSprite = new NineSliceSprite(bg, width, height, 0, 30, 0, 30);
            NineSliceSprite basePressedSprite = new NineSliceSprite(bg, width, height, 0, 30, 0, 30);
            NineSliceSprite baseDisabledSprite = new NineSliceSprite(bg, width, height, 0, 30, 0, 30);

            // WE MODIFY THE COLORS IF NECESSARY
            if (desaturate)
            {
                // The disabled state is darkened toward black with strength _iconMargins (20), and
                // also desaturated first when desaturate is set. The pressed state uses Tint's
                // default strength.
                Colorize.Desaturate(baseDisabledSprite);
                Colorize.Tint(baseDisabledSprite, 0x000000, _iconMargins);
            }
            else
            {
                Colorize.Tint(baseDisabledSprite, 0x000000, _iconMargins);
            }

            Colorize.Tint(basePressedSprite, 0x000000);

            FancyButton button;
            if(hasAnimation == true)
            {
                // Tap animation parameters are passed only when hasAnimation is true; otherwise
                // the button gets null.
                button = new FancyButton(baseSprite.Width, baseSprite.Height, baseSprite, basePressedSprite, baseDisabledSprite, 0, new FancyButton.TapAnimationParams());
            }
            else
            {
                button = new FancyButton(baseSprite.Width, baseSprite.Height, baseSprite, basePressedSprite, baseDisabledSprite, 0, null);
            }

            // FULL PRICE LINE
            RectangleSprite oldLine = new RectangleSprite(new Rectangle(0, 0, _hMargins, 2), Color32.ParseHex("#35b739"), Color32.ParseHex("#35b739"));
            oldLine.Name = "Line";
            button.additionalContent.AddChild(oldLine);
                
            // CROSSED OUT LABEL
            Textfield oldLabel = new Textfield();
            // The main label is created up front so the icon branch can reposition it even when
            // text is empty and it was never added.
            Textfield label = new Textfield();
            oldLabel.FontName = "rajdhani_semibold";
            oldLabel.TextColor = 0x35B739;
            oldLabel.Name = "CrossedOutLabel";
            oldLabel.Align = TextFormatAlign.Center;
            oldLabel.VAlign = TextFormatVAlign.Middle;
            // The old price is 18 points smaller than the main label (32 for the default 50) and
            // only half the button's height; SetPrice makes it visible on a price promo.
            oldLabel.FontSize = fontSize - 18;
            oldLabel.X = textMargins;
            oldLabel.Y = -5;
            oldLabel.Width = button.AnchorBounds.Width - textMargins * 2;
            oldLabel.Height = button.AnchorBounds.Height * 0.5f;
            oldLabel.AntiSpillType = AntiSpillType.None;
            oldLabel.HtmlText = "Old";
            // This second assignment replaces "CrossedOutLabel", leaving "Old", the name SetPrice
            // looks up.
            oldLabel.Name = "Old";
            oldLabel.Visible = false;
            button.additionalContent.AddChild(oldLabel);

            // MAIN LABEL
            if (!String.IsNullOrEmpty(text))
            {
                label.FontName = "rajdhani_semibold";
                label.TextColor = textColor;
                label.Align = TextFormatAlign.Center;
                label.Name = "Label";
                label.VAlign = TextFormatVAlign.Middle;
                label.FontSize = fontSize;
                label.X = textMargins;
                label.Y = -5;
                label.Width = button.AnchorBounds.Width - textMargins * 2;
                label.Height = button.AnchorBounds.Height;
                label.AntiSpillType = AntiSpillType.None;
                label.HtmlText = text;
                button.additionalContent.AddChild(label);
            }

            // ICON
            if (icon != null)
            {
                // The icon's height is the button height minus the icon margins, with width scaled
                // to match. It is centred when there is no text, otherwise placed at the left edge
                // 20 px in.
                BitmapBase bmp = new BitmapBase(icon, false, _nameHeight, _nameHeight);
                bmp.Height = height - iconMargins * 2;
                bmp.ScaleX = bmp.ScaleY;

                bmp.X = String.IsNullOrEmpty(text) ? (width - bmp.Width) / 2 : _iconMargins;
                bmp.Y = (height - bmp.Height) / 2;
                button.additionalContent.AddChild(bmp);

                // The text starts right after the icon. For centred text its width is reduced by
                // the icon width a second time, so the text is centred away from the icon.
                label.X = bmp.X + bmp.Width;
                label.Width = width - label.X;
                
                if (textAlign == TextFormatAlign.Center)
                    label.Width -= bmp.Width;
            }

            // Child elements ignore mouse input, so the button reacts only as a whole.
            button.MouseChildren = false;

            return button;
        }
    }
}
