/*
 * Shows one market offer as a card with a background, token image and name, quantity badge,
 * advertising icon, price line and a hidden loading wheel. The constructor builds every child once
 * through Init at the given size. SetContent then fills the card for one offer and can be called
 * again on the same instance, so it resets each visual it may have changed before. When visiting,
 * an offer above the player's level gets the locked background, a dimmed token and an unlock
 * message in place of the price. StartAnim and StopAnim turn per-frame Advance calls on and off,
 * which spin the wheel, and removal from the stage stops it.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Config;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Controls;
using Game.Data;
using Ixtarex.Util;
using Game.Utils;

namespace UserInterface.Menus.Market.MarketSlotViewsStates
{
    public class OfferState : ContainerControl
    {
        float _width;
        float _height;

        BitmapBase _bgOffer;
        BitmapBase _bgOfferLocked;
        TextBase _tokenName;
        BitmapBase _tokenImage;
        NineSliceSprite _tokenAmountBG;
        RectangleSprite _bgMask;
        TextBase _tokenAmount;
        BitmapBase _advertisingIcon;
        TextWithIcon _price;
        MarketSlot _data;

        /// <summary>
        /// Locked only when the unlock level is strictly above the player's level: UnlockLevel 5
        /// with player level 4 is locked, level 5 is not. It reads _data, so it is only valid after
        /// SetContent.
        /// </summary>
        private bool IsLocked => _data.offer.UnlockLevel > Game.Components.PlayerProfile.ProfileComponentsExtension.GetPlayerProfile(Game.GameDll.World).Level;

        const float _tokenSize = 160f;

        #region functionality
        BitmapBase _wheelIco;
        float _wheelScale;
        private float _rotationIncrement = 4f;

        /// <summary>
        /// Size is stored before Init because Init sizes every child from AnchorBounds built from
        /// these values.
        /// </summary>
        public OfferState(float width, float height) : base()
        {
            RemovedFromStage += Destroy;
            _width = width;
            _height = height;
            Init();
        }

        /// <summary>
        /// Unsubscribes itself so the handler runs once per subscription, and stops the wheel so it
        /// is not left advancing.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;
            StopAnim();
        }

        public void SetContent(MarketSlot data, bool isVisiting)
        {
            _data = data;
            // A new offer cancels any running loading wheel from the previous content.
            StopAnim();
            _advertisingIcon.Img = "";
            _tokenImage.Img = "";
            _tokenImage.Visible = true;

            var tokenTable = Game.Data.Tokens.Table.GetByKey(data.offer.TokenId);
            var token = tokenTable?.Data;
            _tokenName.Text = token.Name.ToLocalUpper();
            _tokenImage.Img = token.ProductionWheelIcon;

            _tokenAmount.Text = "x" + data.offer.Quantity.ToString();
            ScaleAndPlaceImage();

            _price.Visible = true;
            var priceText = data.offer.Price.LocNumber();
            _price.SetText(priceText, 2000);
            _price.SetIcon("Menus/assets/png/newUIAssets/icons/coin_icon_32.png");
            Colorize.Tint(_price.Icon, 0x050E1A, 0);
            _price.Icon.X = 5f;
            _price.Icon.Y = 5f;

            _advertisingIcon.Visible = !isVisiting;

            _tokenName.TextColor = 0x2E4765;
            //show "advertize icon" when the offer is advertized
            if (data.offer.Advertised)
            {
                _advertisingIcon.Img = Assets.market.icon_advertized;
                // Resets the scale because an earlier call may have shrunk the icon through the
                // other branch.
                _advertisingIcon.ScaleY = _advertisingIcon.ScaleX = 1;
                _advertisingIcon.X = 45f;
                _advertisingIcon.Y = 5f;
            } else
            {
                _advertisingIcon.Img = Assets.market.icon_advertized_missing;
                _advertisingIcon.Width = 55f;
                // Copies the horizontal scale that Width produced so the icon keeps its
                // proportions.
                _advertisingIcon.ScaleY = _advertisingIcon.ScaleX;
                _advertisingIcon.Y = 10f;
                _advertisingIcon.X = 45f;
            }

            //check if the offer is locked
            if (isVisiting && IsLocked)
            {
                // Only a visiting player sees the locked state. The own view always uses the
                // normal branch.
                _bgOfferLocked.Visible = true;
                _bgOffer.Visible = false;
                Colorize.Tint(_tokenImage, 0, 75);
                // The message width leaves room for the icon plus a 45 margin inside the card.
                _price.SetText("menu.MARKET_UNLOCKS_AT".LocString(data.offer.UnlockLevel), AnchorBounds.Width - _price.IconSize - 45);
                _price.SetIcon("Menus/assets/png/newUIAssets/icons/cadena_icon_24.png");
                _price.SetTextColor(0x4D5053);
                Colorize.Tint(_price.Icon, 0x4D5053);
                _price.Icon.X = 5f;
                _price.Icon.Y = 9f;
                _tokenName.TextColor = 0x4D5053;
                _tokenAmountBG.Visible = false;
                _tokenAmount.Visible = false;
            }
            else
            {
                // Undoes every locked-state change explicitly, since this instance may have shown
                // a locked offer before.
                _price.SetTextColor(0x2E4765);
                Colorize.ClearColorTransform(_tokenImage);
                Colorize.ClearColorTransform(_price.Icon);
                _bgOfferLocked.Visible = false;
                _bgOffer.Visible = true;
                _tokenAmountBG.Visible = true;
                _tokenAmount.Visible = true;
            }
        }
        #endregion

        void Init()
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            // Both backgrounds are always present, and SetContent switches which one is visible.
            // Adding children in this order sets their stacking, with later ones drawn on top.
            _bgOffer = new BitmapBase(Assets.market.bg_slot_basic);
            _bgOffer.Width = AnchorBounds.Width;
            _bgOffer.Height = AnchorBounds.Height;
            AddChild(_bgOffer);

            _bgOfferLocked = new BitmapBase(Assets.market.bg_slot_locked);
            _bgOfferLocked.Width = AnchorBounds.Width;
            _bgOfferLocked.Height = AnchorBounds.Height;
            AddChild(_bgOfferLocked);

            _tokenName = new TextBase();
            _tokenName.Width = AnchorBounds.Width - 35;
            _tokenName.Height = 50;
            _tokenName.FontSize = 35;
            _tokenName.FontName = "Raleway_SemiBoldItalic";
            _tokenName.TextColor = 0x2E4765;
            _tokenName.AntiSpillType = AntiSpillType.None;
            _tokenName.Align = TextFormatAlign.Left;
            _tokenName.Text = "Token Name";
            AddChild(_tokenName);

            _tokenImage = new BitmapBase();
            AddChild(_tokenImage);

            _tokenAmountBG = new NineSliceSprite($"Menus/assets/png/{Assets.common.img_skewed}", 123f, 65f, 0, 12, 0, 12);
            AddChild(_tokenAmountBG);
            Colorize.Tint(_tokenAmountBG, 0x2D518A);
            _tokenAmountBG.Alpha = 0.5f;
            // Sits 5 past the right edge: with a width of 300 the badge starts at 300 - 123 + 5 =
            // 182. The mask below clips the overhang.
            _tokenAmountBG.X = AnchorBounds.Width - _tokenAmountBG.Width + 5f;
            _tokenAmountBG.Y = AnchorBounds.Height - _tokenAmountBG.Height - 105;

            // The mask is 10 narrower than the card, so the badge is cut off inside the card's
            // right border.
            _bgMask = new RectangleSprite(new Rectangle(0, 0, AnchorBounds.Width - 10f, AnchorBounds.Height), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1);
            AddChild(_bgMask);
            _bgMask.Alpha = 0.5f;
            _tokenAmountBG.Mask = _bgMask;

            _tokenAmount = new TextBase();
            _tokenAmount.Width = 83;
            _tokenAmount.FontSize = 50;
            _tokenAmount.FontName = "rajdhani_semibold";
            _tokenAmount.TextColor = 0xB8F1FF;
            _tokenAmount.AntiSpillType = AntiSpillType.None;
            _tokenAmount.Align = TextFormatAlign.Right;
            _tokenAmount.Text = "x00";
            _tokenAmount.Filters = TextColors.BlueShadow;
            AddChild(_tokenAmount);
            // Centres the amount text on the badge horizontally and vertically.
            _tokenAmount.X = _tokenAmountBG.X + (_tokenAmountBG.Width * 0.5f) - (_tokenAmount.Width * 0.5f);
            _tokenAmount.Y = _tokenAmountBG.Y + (_tokenAmountBG.Height * 0.5f) - (_tokenAmount.TextHeight * 0.5f);

            _advertisingIcon = new BitmapBase();
            AddChild(_advertisingIcon);

            _price = new TextWithIcon(AnchorBounds.Width, 50, "rajdhani_semibold", 40, "Menus/assets/png/newUIAssets/icons/coin_icon_32.png", 30, 10,
                TextFormatAlign.Left, TextFormatVAlign.Bottom, true);
            _price.SetTextColor(0x050E1A);
            _price.Icon.AnchorReference = AnchorReference.Parent;
            _price.Icon.VAnchor = VerticalAnchor.Middle;
            AddChild(_price);
            _price.X = 25f;
            // Pinned to the bottom with a 15 margin.
            _price.Y = AnchorBounds.Height - _price.Height - 15;

            //put the token name above the price
            _tokenName.X = 25f;
            // Placed so the name sits just above the price, overlapping it by 10.
            _tokenName.Y = _price.Y - (_tokenName.TextHeight) + 10f;

           
            _wheelIco = new BitmapBase();
            _wheelIco.Img = $"Menus/assets/png/{Assets.common.tyre_loading}";
            _wheelIco.Height = 35;
            // Matches the width scale to the height scale so the wheel stays round.
            _wheelIco.ScaleX = _wheelIco.ScaleY;
            // Offset from the bottom-right corner by twice its own size plus 35.
            _wheelIco.X = AnchorBounds.Width - (_wheelIco.Width * 2) - 35;
            _wheelIco.Y = AnchorBounds.Height - (_wheelIco.Height * 2) - 35;
            AddChild(_wheelIco);
            // A centred pivot makes the rotation in Advance spin the wheel in place rather than
            // around a corner.
            _wheelIco.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            Colorize.Tint(_wheelIco, 0x000000);
            _wheelIco.Visible = false;
        }

        public void StartAnim()
        {
            // Turning on advancing is what drives Advance. Visibility alone does not animate the
            // wheel.
            NeedsAdvance = true;
            _wheelIco.Visible = true;
        }

        public void StopAnim()
        {
            _wheelIco.Visible = false;
            NeedsAdvance = false;
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // Because the flag is set again on every call, only StopAnim ends the rotation.
            NeedsAdvance = true; // continue advancing
            // The rotation step is fixed per call and does not use dt, so the speed follows how
            // often Advance runs.
            if (_wheelIco != null) _wheelIco.RotationZ += _rotationIncrement;
        }

        void ScaleAndPlaceImage()
        {
            // Fixes the height to 160 and lets the width follow at the same scale. On a 300 by 400
            // card a square image lands at X = 70 and Y = (400 - 160) / 2 - 35 = 85, which is
            // centred and raised 35.
            _tokenImage.Height = _tokenSize;
            _tokenImage.ScaleX = _tokenImage.ScaleY;
            _tokenImage.X = (AnchorBounds.Width - _tokenImage.Width) / 2;
            _tokenImage.Y = (AnchorBounds.Height - _tokenImage.Height) / 2 - 35;
        }
    }
}
