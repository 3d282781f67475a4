/*
 * Builds and fills one large shop tile for a building. The constructor creates and lays out every
 * child once through Init, and SetContent restyles those same children for a given ShopItemReport
 * each time it is called. SetContent first decides whether to show the building's alternate name
 * and image, found by ID in a side table and chosen by GetIsAlternateData from ownership and the
 * live map. It then hides all optional pieces, restores default colors and switches on the
 * report's state to reveal what that state needs. The tile's TouchTap runs OnPurchase, which hands
 * the tile to the callback stored by the last SetContent, but only in the buy or storage states.
 */
using Game.Data;
using Game.Data.Misc;
using Game.Utils;
using Game.Utils.Extensions;
using System;
using System.Linq;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using static UserInterface.Utilities.ShopUtils;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Shop
{
    /// <summary>
    /// One shop tile whose children are built once and restyled per report; the fields hold those
    /// children plus the report and callback from the latest SetContent call.
    /// </summary>
    public class ShopBigItem : ContainerControl
    {
        [FastAccess] private BitmapBase _bg = default;
        [FastAccess] private BitmapBase _bgLocked = default;
        [FastAccess] private FancyButton _infoButton = default;
        [FastAccess] private BitmapBase _buildingImage = default;
        [FastAccess] private SkewedMask _imageMask = default;
        [FastAccess] private NineSliceSprite _buildingQuantityBG = default;
        [FastAccess] private TextBase _buildingName = default;
        [FastAccess] private ContainerControl _buildingQuantityContainer = default;
        [FastAccess] private NineSliceSprite _buildingQuantityBg = default;
        [FastAccess] private TextBase _buildingQuantity = default;
        [FastAccess] private TextBase _timeToBuild = default;
        [FastAccess] private ContainerControl _lockedContainer = default;
        [FastAccess] private BitmapBase _lockedIco = default;
        [FastAccess] private TextBase _lockedText = default;
        [FastAccess] private TextWithIcon _price = default;
        [FastAccess] private TextBase _maxReached = default;
        [FastAccess] private Sprite _bottomBg = default;
        [FastAccess] private Building _data = default;
        /// <summary>
        /// Report from the latest SetContent; OnPurchase reads its state, so SetContent must run
        /// before the tile can be tapped.
        /// </summary>
        [FastAccess] private ShopItemReport _dataReport = default;
        [FastAccess] private ToolTipHitZone _toolTipHitzone = default;
        [FastAccess] private FancyButton _buyButton = default;
        [FastAccess] private Notification _notification = default;
        /// <summary>
        /// Callback from the latest SetContent; when it is null a tap does nothing.
        /// </summary>
        [FastAccess] private Action<ShopBigItem> _purchaseBuilding;

        /// <summary>
        /// Horizontal skew shared by the tooltip hit zone and the image mask, and also used as the
        /// notification's X position.
        /// </summary>
        private const float _skewOffset = 150f;

        public ShopItemReport DataReport => _dataReport;

        /// <summary>
        /// Builds every child once; later SetContent calls only restyle them, so one tile can be
        /// refilled with another report.
        /// </summary>
        public ShopBigItem()
        {
            Init();
            MouseEnabled = false;
        }

        /// <summary>
        /// Every optional piece is hidden and every color reset before the state switch, so a
        /// reused tile never keeps styling from an earlier report; hasNotif alone decides whether
        /// the notification badge shows.
        /// </summary>
        public void SetContent(ShopItemReport data, Action<ShopBigItem> purchaseBuilding, bool hasNotif)
        {
            bool isAlternate = false;

            // Looks up the alternate entry with the same building ID; FirstOrDefault gives null
            // when there is none, and then the regular name and image are used.
            var obfuscatedData = ObfuscatedBuildings.Table.Where(ob => ob.ID == data.building.ID).FirstOrDefault();

            if (obfuscatedData != null)
            {
                // Alternate name and image are used only when an entry exists and
                // GetIsAlternateData finds the building not yet owned, placed and operational.
                isAlternate = GetIsAlternateData(data, obfuscatedData);
            }

            _dataReport = data;
            _purchaseBuilding = purchaseBuilding;

            _buildingImage.Img = "";

            _buildingImage.Img = isAlternate ? obfuscatedData.ObfuscatedShopImagePath : _dataReport.building.ShopImagePath;

            // Image width is 1.4 times the tile width with height scaled to match; with the
            // 300-wide anchor from Init that is 420, and X becomes 150 - 210 + 135 = 75, right of
            // center.
            _buildingImage.Width = AnchorBounds.Width * 1.4f;
            _buildingImage.ScaleY = _buildingImage.ScaleX;

            _buildingImage.X = AnchorBounds.Width * 0.5f - _buildingImage.Width * 0.5f + 75f + 60f;
            _buildingImage.Y = 70f;

            // Build time is in seconds; a zero time hides the label, though its text is still
            // formatted.
            _timeToBuild.Visible = _dataReport.building.TimeToBuild != 0;
            _timeToBuild.Text = TextUtilities.LocalizedFormatTime(TimeSpan.FromSeconds(_dataReport.building.TimeToBuild));
            _buildingName.Text = isAlternate ? obfuscatedData.ObfuscatedNameID.LocString().ToLocalUpper() : _dataReport.building.Name.ToLocalUpper();

            _price.Visible = false;
            _maxReached.Visible = false;
            _lockedContainer.Visible = false;
            _buildingQuantityContainer.Visible = false;
            _bg.Visible = false;
            _bgLocked.Visible = false;
            _buyButton.Visible = false;
            _notification.Visible = hasNotif;

            // Filters and color transforms left by an earlier locked or storage state are removed
            // before the new state applies its own.
            Colorize.ClearFilters(_buildingImage);
            Colorize.ClearColorTransform(_buildingImage);
            Colorize.ClearColorTransform(_price.Icon);

            _buildingImage.Alpha = 1f;

            _buildingName.TextColor = TextColors.Blue;
            _price.Label.TextColor = TextColors.BlueLight;

            _price.Label.Filters = TextColors.BlueShadow;

            _timeToBuild.Filters = TextColors.BlueShadow;
            _timeToBuild.TextColor = TextColors.BlueLight2;

            // Each state only turns on what it needs and leaves everything else at the defaults
            // set above; for example ProjectLocked shows no lock line because _lockedContainer
            // stays hidden.
            switch (_dataReport.state)
            {
                case ShopItemReport.State.CanBuy:

                    _buyButton.Visible = true;

                    _price.Label.Filters = TextColors.None;
                    _buildingName.TextColor = TextColors.Black;
                    _timeToBuild.Filters = TextColors.BlueShadow;
                    _timeToBuild.TextColor = TextColors.BlueLight2;

                    _price.SetTextColor(TextColors.Black);

                    _bg.Visible = true;
                    _price.Visible = true;
                    if (_dataReport.building.Type != Building.EType.Decoration)
                    {
                        _buildingQuantityContainer.Visible = true;
                    }
                    
                    // Icon size and offset are set on every CanBuy call because the Storage state
                    // switches the same icon to size 55.
                    _price.IconSize = 35f;
                    // A null cost gives an empty icon path and an amount of 0, which then takes
                    // the FREE branch below.
                    _price.SetIcon(_dataReport.cost?.Token.ProductionWheelIcon ?? "");
                    _price.Icon.Y = 5f;
                    _price.SetText((_dataReport.cost?.Amount ?? 0).LocNumber(), 2000);

                    // Zero or missing cost hides the icon and moves the label to X 0 so the
                    // localized free text takes its place.
                    if ((_dataReport.cost?.Amount ?? 0) == 0)
                    {
                        _price.Icon.Visible = false;
                        _price.SetText("menu.FREE".LocString(), 2000);
                        _price.Label.X = 0f;
                    }
                    else
                    {
                        _price.Icon.Visible = true;
                    }
                    
                    // Owned over maximum, for example 2/5; the owned count sits in a span whose
                    // class matches the style name built in Init.
                    _buildingQuantity.Text = $"<span class='not_max'>{ _dataReport.amountOwned}</span>/{_dataReport.maxAmount}";

                    break;

                // Level lock: desaturated, black-tinted image, gray texts and a lock line naming
                // the required level, with no price or buy button.
                case ShopItemReport.State.LevelLocked:

                    _bgLocked.Visible = true;
                    _infoButton.Visible = false;

                    Colorize.Desaturate(_buildingImage);
                    Colorize.Tint(_buildingImage, 0x000000, 75);

                    _buildingName.TextColor = TextColors.Gray;
                    _timeToBuild.Filters = TextColors.None;
                    _timeToBuild.TextColor = TextColors.Gray;

                    _lockedContainer.Visible = true;

                    _lockedText.Text = "menu.GARAGE_CAR_UNLOCK_LEVEL".LocString(_dataReport.building.UnlockLevel);

                    break;

                // Same dimmed look as the level lock, but without the lock line.
                case ShopItemReport.State.ProjectLocked:

                    _bgLocked.Visible = true;
                    _infoButton.Visible = false;

                    Colorize.Desaturate(_buildingImage);
                    Colorize.Tint(_buildingImage, 0x000000, 75);

                    _buildingName.TextColor = TextColors.Gray;
                    _timeToBuild.Filters = TextColors.None;
                    _timeToBuild.TextColor = TextColors.Gray;

                    break;

                // Normal background, but the image is at half opacity and the max-reached label
                // replaces the price; there is no buy button and OnPurchase ignores taps in this
                // state.
                case ShopItemReport.State.MaxReached:

                    _bg.Visible = true;
                    
                    if (_dataReport.building.Type != Building.EType.Decoration)
                    {
                        _buildingQuantityContainer.Visible = true;
                    }

                    _buildingImage.Alpha = 0.5f;
                    _maxReached.Visible = true;

                    // Unlike the CanBuy text this span has no class, so the owned count is not
                    // tagged not_max.
                    _buildingQuantity.Text = $"<span>{_dataReport.amountOwned}</span>/{_dataReport.maxAmount}";

                    break;

                // The price slot shows an unload icon and the stored count instead of a cost, and
                // the quantity box stays hidden; the icon's black tint is undone by the
                // color-transform reset at the next SetContent.
                case ShopItemReport.State.Storage:

                    _bg.Visible = true;

                    _buyButton.Visible = true;

                    _price.Label.Filters = TextColors.None;
                    _buildingName.TextColor = TextColors.Black;

                    _price.SetTextColor(TextColors.Black);

                    _price.Visible = true;
                    _price.IconSize = 55f;
                    _price.SetIcon(Assets.edit_mode.icon_unload);
                    Colorize.Tint(_price.Icon, TextColors.Black, 100);
                    _price.SetText(_dataReport.amountOwned.ToString(), 2000);

                    break;

            }
        }

        /// <summary>
        /// Returns true while the building is not yet usable in the world: nothing owned, no
        /// matching instance on the current map, or that instance still not operational. Only the
        /// first instance with a matching ID is checked.
        /// </summary>
        private bool GetIsAlternateData(ShopItemReport data, ObfuscatedBuilding alternateData)
        {
            //CASE 1. Building not bought => return alternate data
            if (data.amountOwned == 0)
            {
                return true;
            }

            // A missing map yields an empty sequence, so the lookup finds nothing and case 2
            // returns true.
            var buildings = Stage.World.GetMap()?.GetBuildings(true) ?? Enumerable.Empty<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>();
            var building = buildings.Where(b => b.BuildingID == alternateData.ID).FirstOrDefault();

            //CASE 2. Building is not placed in world => returns alternate data
            if (building == null)
            {
                return true;
            }

            //CASE 3. Building not finished constructing => returns alternate data
            if (!building.IsOperational)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates and positions every child inside a 300 by 725 anchor, adding them in drawing
        /// order; _bg is created first because its scaled height positions the name and the
        /// quantity box.
        /// </summary>
        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 300, 725);

            _bg = new BitmapBase { Img = Assets.shop.btn_shop };
            _bg.Width = 461f;
            // Width fixed at 461, with height scaled by the same factor to keep the art's
            // proportions.
            _bg.ScaleY = _bg.ScaleX;
            AddChild(_bg);
            _bg.MouseChildren = _bg.MouseEnabled = false;
            _bg.Visible = false;

            _bgLocked = new BitmapBase { Img = Assets.shop.btn_shop_locked };
            _bgLocked.Width = 461f;
            _bgLocked.ScaleY = _bgLocked.ScaleX;
            _bgLocked.MouseChildren = _bgLocked.MouseEnabled = false;
            AddChild(_bgLocked);
            _bgLocked.Visible = false;

            // Hit zone covers the whole anchor using the shared skew; taps on the tile go to
            // OnPurchase.
            _toolTipHitzone = new ToolTipHitZone(AnchorBounds.Width, AnchorBounds.Height, null, _skewOffset);
            AddChild(_toolTipHitzone);
            TouchTap += OnPurchase;

            _buyButton = MenuUtils.CreateBitmapButton(326, 188, $"Menus/assets/png/{Assets.shop.btn_shop_green}", "", "");
            AddChild(_buyButton);
            _buyButton.X = 10;
            // Bottom-aligned: anchor height minus the button's own height, plus 5 to sit slightly
            // lower.
            _buyButton.Y = AnchorBounds.Height - _buyButton.AnchorBounds.Height + 5;
            _buyButton.Visible = false;

            _buildingImage = new BitmapBase { Img = Assets.shop.shop_transformer_ford };
            // Default placement only, since SetContent resets width and X; here width is 375 and X
            // is 150 - 187.5 = -37.5.
            _buildingImage.Width = AnchorBounds.Width * 1.25f;
            _buildingImage.ScaleY = _buildingImage.ScaleX;

            _buildingImage.X = AnchorBounds.Width * 0.5f - _buildingImage.Width * 0.5f;
            _buildingImage.Y = 70f;
            _buildingImage.MouseChildren = _buildingImage.MouseEnabled = false;
            AddChild(_buildingImage);

            _infoButton = MenuUtils.CreateBitmapButton(75, 50, Assets.common.btn_info_white, "", "", 100);

            _infoButton.X = 140f;
            _infoButton.Y = -5f;
            _infoButton.Visible = false;
            AddChild(_infoButton);

            _buildingName = new TextBase();
            _buildingName.Width = AnchorBounds.Width - 37.5f;

            _buildingName.FontName = "Raleway_SemiBoldItalic";
            _buildingName.TextColor = TextColors.Blue;
            _buildingName.Height = 95f;

            _buildingName.Align = TextFormatAlign.LEFT;
            _buildingName.VAlign = TextFormatVAlign.CENTER;
            _buildingName.Multiline = true;

            _buildingName.FontSize = 30;
            _buildingName.AntiSpillType = AntiSpillType.None;
            _buildingName.Text = "I HAS TEXT WOW";
            _buildingName.X = 55f;
            // Uses _bg's scaled height, so _bg must already exist and be sized.
            _buildingName.Y = _bg.Height - 200;
            _buildingName.MouseEnabled = false;

            AddChild(_buildingName);

            _timeToBuild = new TextBase();
            _timeToBuild.Width = AnchorBounds.Width - 67.5f;
            _timeToBuild.Height = 45f;

            _timeToBuild.FontName = Constants.RAJDHANI_SEMIBOLD;
            _timeToBuild.TextColor = TextColors.BlueLight2;

            _timeToBuild.Align = TextFormatAlign.RIGHT;
            _timeToBuild.VAlign = TextFormatVAlign.CENTER;
            _timeToBuild.Filters = TextColors.BlueShadow;

            _timeToBuild.FontSize = 38;
            _timeToBuild.AntiSpillType = AntiSpillType.None;
            _timeToBuild.Text = "0/3";
            _timeToBuild.MouseEnabled = false;
            _timeToBuild.X = 190f;
            _timeToBuild.Y = 25f;

            AddChild(_timeToBuild);

            _buildingQuantityContainer = new ContainerControl();
            _buildingQuantityContainer.AnchorBounds = new Rectangle(0, 0, 125, 45);
            // X is 300 - 125 + 50 = 225, so the box reaches past the anchor's right edge; the mask
            // assigned further down clips it.
            _buildingQuantityContainer.X = AnchorBounds.Width - _buildingQuantityContainer.AnchorBounds.Width + 50;
            _buildingQuantityContainer.Y = _bg.Height - _buildingQuantityContainer.AnchorBounds.Height - 200;
            _buildingQuantityContainer.MouseChildren = _buildingQuantityContainer.MouseEnabled = false;

            AddChild(_buildingQuantityContainer);

            // Background is 20 wider than the box and as tall.
            _buildingQuantityBg = new NineSliceSprite($"Menus/assets/png/{Assets.common.img_skewed_small}",
             _buildingQuantityContainer.AnchorBounds.Width + 20, _buildingQuantityContainer.AnchorBounds.Height,
            0f, 17f, 0f, 17f);

            _buildingQuantityBg.Alpha = 0.7f;

            _buildingQuantityContainer.AddChild(_buildingQuantityBg);
            // Style named not_max with color 0xBBFF00; the name matches the span class SetContent
            // writes in the CanBuy state.
            var stylesheet = new Ixtarex.Engine.UI.Flash.Text.StyleSheet();
            var textFormat = new Ixtarex.Engine.UI.Flash.Text.TextFormat();
            textFormat.Color = 0xBBFF00;
            stylesheet.SetStyle("not_max", textFormat);

            _buildingQuantity = new TextBase();
            _buildingQuantity.Width = _buildingQuantityContainer.AnchorBounds.Width;
            _buildingQuantity.Height = _buildingQuantityContainer.AnchorBounds.Height;

            _buildingQuantity.FontName = Constants.RAJDHANI_SEMIBOLD;
            _buildingQuantity.TextColor = TextColors.BlueLight2;

            _buildingQuantity.Align = TextFormatAlign.RIGHT;
            _buildingQuantity.VAlign = TextFormatVAlign.CENTER;

            _buildingQuantity.FontSize = 38;
            _buildingQuantity.AntiSpillType = AntiSpillType.None;
            _buildingQuantity.Text = "0/3";
            _buildingQuantity.MouseEnabled = false;

            _buildingQuantityContainer.AddChild(_buildingQuantity);

            _price = new TextWithIcon(240f, 35f, Constants.RAJDHANI_SEMIBOLD, 40, Assets.currencies.icon_coin, 35f, 15f);
            _price.Label.Filters = TextColors.BlueShadow;
            _price.Label.TextColor = TextColors.BlueLight;

            _price.X = 45;
            _price.Y = AnchorBounds.Height - _price.AnchorBounds.Height - 25f;
            _price.MouseChildren = _price.MouseEnabled = false;

            AddChild(_price);

            _lockedContainer = new ContainerControl();
            _lockedContainer.AnchorBounds = new Rectangle(0, 0, 240f, 30f);
            _lockedContainer.X = 50f;
            // Sits at 725 - 30 - 35 = 660 from the top.
            _lockedContainer.Y = AnchorBounds.Height - _lockedContainer.AnchorBounds.Height - 35f;
            _lockedContainer.MouseChildren = _lockedContainer.MouseEnabled = false;

            AddChild(_lockedContainer);

            _lockedIco = new BitmapBase { Img = Assets.common.icon_lock };
            _lockedIco.Height = 35f;
            _lockedIco.ScaleX = _lockedIco.ScaleY;
            _lockedContainer.AddChild(_lockedIco);
            _lockedContainer.MouseChildren = _lockedContainer.MouseEnabled = false;

            Colorize.Tint(_lockedIco, TextColors.Gray, 100);

            _lockedText = new TextBase();
            _lockedText.Width = AnchorBounds.Width;
            _lockedText.Height = _lockedIco.Height;

            _lockedText.FontName = Constants.RAJDHANI_SEMIBOLD;
            _lockedText.TextColor = TextColors.Gray;

            _lockedText.Align = TextFormatAlign.LEFT;
            _lockedText.VAlign = TextFormatVAlign.CENTER;

            _lockedText.FontSize = 35;
            _lockedText.AntiSpillType = AntiSpillType.None;
            _lockedContainer.AddChild(_lockedText);
            _lockedText.MouseEnabled = false;
            // Text starts 15 units after the lock icon's scaled width.
            _lockedText.X = _lockedIco.X + _lockedIco.Width + 15;

            _maxReached = new TextBase();
            _maxReached.Width = AnchorBounds.Width - 20;

            _maxReached.FontName = Constants.RAJDHANI_SEMIBOLD;
            _maxReached.TextColor = TextColors.Green;

            _maxReached.Align = TextFormatAlign.RIGHT;
            _maxReached.VAlign = TextFormatVAlign.CENTER;

            _maxReached.FontSize = 38;
            _maxReached.AntiSpillType = AntiSpillType.None;
            _maxReached.MouseEnabled = false;

            AddChild(_maxReached);
            _maxReached.X = 20;
            _maxReached.Text = "menu.MAXIMUM_REACHED_NOT_CAPS".LocString();
            // Bottom-aligned from the measured text height, which is why the localized text is set
            // first.
            _maxReached.Y = AnchorBounds.Height - _maxReached.TextHeight - 5;


            // Mask is 14 narrower than the anchor and moved 14 right, so it still ends at the
            // anchor's right edge, skewed by the shared offset.
            _imageMask = new SkewedMask(
                AnchorBounds.Width - 14f,
                AnchorBounds.Height,
                _skewOffset,
                false,
                (uint)0xFFFFFF
             );

            _imageMask.X = 14;
            _imageMask.MouseChildren = _imageMask.MouseEnabled = false;

            AddChild(_imageMask);

            // Both the building image and the quantity box are clipped to the skewed shape.
            _buildingQuantityContainer.Mask = _imageMask;
            _buildingImage.Mask = _imageMask;

            _notification = new Notification(75f, -1, Constants.RAJDHANI_SEMIBOLD);
            _notification.SetValue("!");

            _notification.X = _skewOffset;
            AddChild(_notification);
            _notification.MouseChildren = _notification.MouseEnabled = false;
            // SetContent later replaces this with its hasNotif argument.
            _notification.Visible = true;

        }

        /// <summary>
        /// Only the CanBuy and Storage states pass the tile to the callback; other states, or a
        /// null callback, leave the tap without effect.
        /// </summary>
        private void OnPurchase(object sender, TouchEventArgs touchEvent)
        {
            if (_dataReport.state == ShopItemReport.State.CanBuy || _dataReport.state == ShopItemReport.State.Storage)
            {
                _purchaseBuilding?.Invoke(this);
            }
        }
    }

}
