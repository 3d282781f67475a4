/*
 * Builds the sold-slot view of a market slot. Init creates every child once, in the constructor,
 * at fixed positions and hides both backgrounds. SetContent can then be called again for each
 * slot: it resets visibility, fills the children from the offer and picks one of two layouts. The
 * owner layout shows buyer info, the plain background and the coin price. The visiting layout
 * shows the token name, the token image and the locked background, plus an unlock line when the
 * player's level is too low. IsLocked reads the player level through the Stage root, so the
 * control must be on stage when SetContent takes the visiting path.
 */
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Config;
using UserInterface.Widgets;
using UserInterface.Bridges.PlayerProfile;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Aspects;
using Game.Utils;

namespace UserInterface.Menus.Market.MarketSlotViewsStates
{
    public class MarketSlotSoldState : ContainerControl
    {
        #region Fields
        BitmapBase _bgSold;

        BitmapBase _bgLockedSold;

        FriendInfo _friendInfo;

        BitmapBase _tokenImageSold;

        TextBase _soldLabel;

        TextBase _soldTokenName;

        TextWithIcon _soldPrice;

        TextWithIcon _soldPriceLocked;

        private MarketSlot _data;

        private const float _tokenSize = 160f;

        private float _width;

        private float _height;
        #endregion

        #region Properties

        /// <summary>
        /// True when the offer's unlock level is above the player's profile level: an unlock level
        /// of 10 with player level 8 gives true, and level 10 gives false.
        /// </summary>
        bool IsLocked
        {
            get
            {
                return _data.offer.UnlockLevel > DisplayObjectUtilities.GetRoot(Stage).GetBridge<PlayerProfileBridge>().PlayerProfile.Level;
            }

        }

        #endregion

        #region Constructors
        public MarketSlotSoldState(float width, float height)
        {
            _width = width;
            _height = height;

            Init();
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Fills the view from one slot; isVisiting selects the layout, and _soldLabel is never
        /// touched here, so it shows in both layouts.
        /// </summary>
        public void SetContent(MarketSlot data, bool isVisiting)
        {
            // Everything optional is hidden first so a reused view does not keep the previous
            // slot's layout.
            _data = data;
            _tokenImageSold.Visible = false;
            _bgSold.Visible = false;
            _bgLockedSold.Visible = false;
            _soldPriceLocked.Visible = false;
            _soldTokenName.Visible = false;

            // Buyer info is filled even on the visiting path, where it is then hidden.
            _friendInfo.SetContent(data.offer.BuyerDisplayName, data.offer.BuyerLevel, data.offer.BuyerAvatar);

            Game.Data.Token token = Game.Data.Tokens.Table.GetByKey(data.offer.TokenId)?.Data;
            _soldTokenName.Text = token.Name.ToLocalUpper();
            _tokenImageSold.Img = token.ProductionWheelIcon;
            // Must follow the image assignment, because the placement reads the new image's scaled
            // width and height.
            ScaleAndPlaceImage();

            _soldPrice.Visible = true;
            _soldPrice.SetText(data.offer.Price.ToString(), 2000);
            _soldPrice.SetIcon(Paths.ASSETS + Assets.currencies.icon_coin);
            // Set after SetIcon so the offset applies to the icon just assigned.
            _soldPrice.Icon.Y = 5;

            if (isVisiting == false)
            {
                _friendInfo.Visible = true;
                _bgSold.Visible = true;
            }
            else
            {
                _soldTokenName.Visible = true;
                _friendInfo.Visible = false;
                _tokenImageSold.Visible = true;
                _bgLockedSold.Visible = true;
                _soldPrice.Visible = false;
                _soldPriceLocked.Visible = false;
                _soldTokenName.TextColor = 0x4D5053;
                _soldPriceLocked.SetTextColor(0x4D5053);
                // Clears any dark tint left by an earlier locked call, so an unlocked slot shows
                // the token in its normal colours.
                Colorize.ClearColorTransform(_tokenImageSold);

                // Only in the visiting layout does a locked offer show the unlock-level line with
                // a lock icon, and darken the token image.
                if(IsLocked)
                {                  
                    _soldPriceLocked.Visible = true;
                    Colorize.Tint(_tokenImageSold, TextColors.BasicBlack, 75);
                    _soldPriceLocked.SetText("menu.MARKET_UNLOCKS_AT".LocString(data.offer.UnlockLevel), 2000);
                    _soldPriceLocked.SetIcon(Assets.common.icon_lock);
                    Colorize.Tint(_soldPriceLocked.Icon, 0x4D5053, 100);
                    _soldPriceLocked.Icon.X = 5;
                    _soldPriceLocked.Icon.Y = 9;
                }
            }
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Fixes the image height at _tokenSize, then copies the vertical scale to the horizontal
        /// one to keep the aspect ratio. It centres the image and lifts it by 35, so with 300x400
        /// bounds and a 160x160 result, X = 70 and Y = (400-160)/2-35 = 85.
        /// </summary>
        void ScaleAndPlaceImage()
        {
            _tokenImageSold.Height = _tokenSize;
            _tokenImageSold.ScaleX = _tokenImageSold.ScaleY;
            _tokenImageSold.X = (this.AnchorBounds.Width - (_tokenImageSold.Width)) / 2;
            _tokenImageSold.Y = (this.AnchorBounds.Height - (_tokenImageSold.Height)) / 2 - 35;
        }

        void Init()
        {
            // Bounds come first because every child below is sized or positioned from them.
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            _bgSold = new BitmapBase(Assets.market.bg_slot_sold, false, 50, 50);
            _bgSold.Width = this.AnchorBounds.Width;
            _bgSold.Height = this.AnchorBounds.Height;
            AddChild(_bgSold);
                      
            _bgLockedSold = new BitmapBase(Assets.market.bg_slot_sold_locked, false, 50, 50);
            _bgLockedSold.Width = this.AnchorBounds.Width;
            _bgLockedSold.Height = this.AnchorBounds.Height;
            AddChild(_bgLockedSold);

            _friendInfo = new FriendInfo();          
            AddChild(_friendInfo);
            // Centred using the friend widget's own anchor width; the negative Y lets it reach
            // above the slot's top edge.
            _friendInfo.X = (this.AnchorBounds.Width * .5f) - (_friendInfo.AnchorBounds.Width * .5f);
            _friendInfo.Y = -15;

            _tokenImageSold = new BitmapBase();
            AddChild(_tokenImageSold);

            _soldLabel = new TextBase();
            // A fixed, rotated caption set once here; nothing later changes its text or
            // visibility.
            _soldLabel.Y = 100;
            _soldLabel.Width = 130;
            _soldLabel.Height = 50;
            _soldLabel.FontSize = 40;
            _soldLabel.RotationZ = -47;
            _soldLabel.FontName = Constants.RALEWAY_SEMIBOLD;
            _soldLabel.TextColor = TextColors.BasicBeige;
            _soldLabel.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _soldLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _soldLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.CENTER;
            _soldLabel.Text = "menu.SOLD".LocString();
            AddChild(_soldLabel);

            _soldTokenName = new TextBase();
            _soldTokenName.X = 10;
            _soldTokenName.Width = this.AnchorBounds.Width - 30;
            _soldTokenName.TextColor = TextColors.MenuNavy;
            _soldTokenName.FontSize = 35;
            _soldTokenName.FontName = Constants.RALEWAY_SEMIBOLD;
            _soldTokenName.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _soldTokenName.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.LEFT;
            _soldTokenName.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.CENTER;
            _soldTokenName.Text = "brun";
            AddChild(_soldTokenName);

            _soldPrice = new TextWithIcon(this.AnchorBounds.Width, 60, Constants.RAJDHANI_SEMIBOLD, 60, Paths.ASSETS + Assets.currencies.icon_coin, 50, 0, Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER, Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.CENTER, true);
            _soldPrice.SetTextColor(TextColors.MenuGrey);
            AddChild(_soldPrice);
            _soldPrice.X = 0;
            _soldPrice.Y = this.AnchorBounds.Height - _soldPrice.Height - 25;
                        
            _soldPriceLocked = new TextWithIcon(this.AnchorBounds.Width, 50, Constants.RAJDHANI_SEMIBOLD, 40, Paths.ASSETS + Assets.currencies.icon_coin, 30, 10, Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.LEFT, Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.CENTER, true);
            _soldPriceLocked.SetTextColor(TextColors.MenuNavy);
            AddChild(_soldPriceLocked);
            _soldPriceLocked.X = 25;
            // Anchored to the bottom edge, 15 above it, using the control's own height.
            _soldPriceLocked.Y = this.AnchorBounds.Height - _soldPriceLocked.Height - 15;

            // X is reset to 25 so the name lines up with the locked price line.
            _soldTokenName.X = 25;
            // Placed relative to the locked price line, so this must run after that line is
            // positioned.
            _soldTokenName.Y = _soldPriceLocked.Y - _soldTokenName.TextHeight + 28;

            // Both backgrounds start hidden; SetContent decides which one to show.
            _bgLockedSold.Visible = false;
            _bgSold.Visible = false;
        }
        #endregion
    }
}
