/*
 * Builds a clickable card for one market ad, showing a nine-slice background, the seller's avatar
 * with a level badge, the seller's name, a centred token image with a quantity badge, the token's
 * name and a coin price. The constructor sizes most parts as fractions of the given height and
 * places every child once. It then calls SetContent to fill them from the ad data, and SetContent
 * can run again later to refill the same card. A tap raises onSelected only while the card holds
 * an ad.
 */
using Game.Data;
using Game.Data.Extensions;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Newtonsoft.Json;
using UserInterface.Bridges.Market;
using UserInterface.Controls;
using UserInterface.Widgets;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Newspaper
{
    class NewspaperAdView : Ixtarex.Engine.UI.Controls.Control
    {
        public delegate void OnSelected(NewspaperAdView ad);
        /// <summary>
        /// Called by Select with this card as the argument, and only when data is not null.
        /// </summary>
        public OnSelected onSelected;

        Textfield _name;
        Textfield _level;
        BitmapBase _avatar;
        TextWithIcon _price;
        BitmapBase _token;
        Textfield _tokenAmount;
        Textfield _desc;

        /// <summary>
        /// Copied from the AdData passed to SetContent; null marks an empty slot.
        /// </summary>
        public Bridges.Market.AdVO data { get; private set; }

        const float _margins = 15f;
        float _topBarHeight = 60;
        const float _bottomBarHeight = 60;
        const float _iconMargins = 80f;
        float _avatarSize = 70;
        float _levelSize = 35;
        /// <summary>
        /// Inset that matches the border of the chosen background: 16 for car tokens, 14 otherwise.
        /// It offsets the avatar, level badge, name width, amount badge and price.
        /// </summary>
        float _shadowBGMargin = 0;

        NineSliceSprite _bg;
        NineSliceSprite _amountBG;

        public NewspaperAdView(float width,float height,AdData adData)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            // With children excluded from hit testing, a tap anywhere on the card reaches this
            // control's TouchTap handler.
            MouseChildren = false;

            // Sizes scale with card height; for example, height 300 gives an avatar of 66, a top
            // bar of 33 and a level badge of 39.
            _avatarSize = height * 0.22f;
            _topBarHeight = height * 0.11f;
            _levelSize = height * 0.13f;

            // When adData.data is null, the null-conditional chain yields null, the comparison is
            // false and the single background is used.
            if (adData.data?.TokenId.ToToken().Type == Token.EType.Cars)
            {
                _bg = new NineSliceSprite($"Menus/assets/png/{UserInterface.Assets.magazine.btn_magazine_double}", width, height, 16f, 16f, 20f, 16f);
                _shadowBGMargin = 16f;
            }
            else
            {
                _bg = new NineSliceSprite($"Menus/assets/png/{UserInterface.Assets.magazine.btn_magazine}", width, height, 14f, 14f, 17f, 14f);
                _shadowBGMargin = 14f;
            }

            AddChild(_bg);

            _token = new BitmapBase();
            AddChild(_token);

            _avatar = new BitmapBase();
            _avatar.X = _shadowBGMargin;
            _avatar.Y = _shadowBGMargin/2;
            AddChild(_avatar);

            BitmapBase _levelCont = new BitmapBase(UserInterface.Assets.Hud.icn_lvl);
            _levelCont.Width = _levelSize;
            // Setting Width changed ScaleX, so copying it to ScaleY keeps the icon's aspect ratio.
            _levelCont.ScaleY = _levelCont.ScaleX;
            // The badge overlaps the avatar's right edge; with margin 14 and avatar 66 it sits at
            // 14 + 66 - 21 = 59.
            _levelCont.X = _avatar.X + _avatarSize - _shadowBGMargin*1.5f;
            _levelCont.Y = _shadowBGMargin;
            AddChild(_levelCont);

            _level = new Textfield();
            _level.X = _levelCont.X;
            _level.Y = _levelCont.Y;
            _level.Width = _levelSize;
            _level.Height = _levelCont.Height * 0.9f;
            _level.FontSize = 30;
            _level.FontName = "rajdhani_semibold";
            _level.TextColor = 0xEAECF6;
            _level.AntiSpillType = AntiSpillType.None;
            _level.Align = TextFormatAlign.CENTER;
            _level.VAlign = TextFormatVAlign.CENTER;
            _level.Text = "-99";
            AddChild(_level);

            _name = new Textfield();
            _name.X = _levelCont.X + _levelSize + 10;
            _name.Y = 16;
            // The name fills whatever width is left between the badge and the right inset.
            _name.Width = AnchorBounds.Width - _name.X - _shadowBGMargin;
            _name.Height = _topBarHeight;
            _name.FontSize = 30;
            _name.FontName = "Raleway_SemiBoldItalic";
            _name.TextColor = 0x3A3532;
            _name.AntiSpillType = AntiSpillType.None;
            _name.Align = TextFormatAlign.LEFT;
            _name.VAlign = TextFormatVAlign.CENTER;
            _name.Text = "TEST Friend Name".ToLocalUpper();

            AddChild(_name);

            // The quantity badge is 0.34h by 0.19h, right-aligned within half the inset, and its
            // top sits at mid-height.
            _amountBG = new NineSliceSprite($"Menus/assets/png/{UserInterface.Assets.common.bg_amount}", height * 0.34f, height * 0.19f, 1f, 1f, 1f, _margins);
            _amountBG.X = width - _amountBG.Width - _shadowBGMargin / 2;
            _amountBG.Y = height * 0.5f;
            AddChild(_amountBG);


            _tokenAmount = new Textfield();
            _tokenAmount.Width = _amountBG.Width;
            _tokenAmount.Height = _amountBG.Height;
            _tokenAmount.X = _amountBG.X;
            _tokenAmount.Y = _amountBG.Y;

            _tokenAmount.FontSize = 50;
            _tokenAmount.FontName = "rajdhani_semibold";
            _tokenAmount.TextColor = 0xB8F1FF;
            _tokenAmount.AntiSpillType = AntiSpillType.None;
            _tokenAmount.Align = TextFormatAlign.CENTER;
            _tokenAmount.VAlign = TextFormatVAlign.CENTER;
            _tokenAmount.Filters = UserInterface.Config.TextColors.BlueShadow;
            _tokenAmount.Text = "x999";
            AddChild(_tokenAmount);

            _desc = new Textfield();
            _desc.X = width * 0.05f;
            _desc.Y = height * 0.72f;
            _desc.Height = height * 0.1f;
            _desc.Width = AnchorBounds.Width - (_desc.Width + _desc.X);

            _desc.FontSize = 30;
            _desc.FontName = "Raleway_SemiBoldItalic";
            _desc.TextColor = 0x34424E;
            _desc.AntiSpillType = AntiSpillType.None;
            _desc.Align = TextFormatAlign.LEFT;
            _desc.VAlign = TextFormatVAlign.CENTER;
            _desc.Text = "TEST BRAND";
            AddChild(_desc);

            // The price row spans the card width minus a 5% margin and sits half an inset below
            // the description.
            _price = new TextWithIcon(AnchorBounds.Width - width*0.05f, height*0.07f,"rajdhani_semibold",40, "Menus/assets/png/newUIAssets/icons/coin_icon_32.png",40f);
            _price.Y = _desc.Y + _desc.Height + _shadowBGMargin/2;
            _price.X = _desc.X;
            _price.SetText("999999");
            _price.SetTextColor(0x34424E);
            AddChild(_price);

            SetContent(adData);
            // The handler is attached after the first SetContent, so taps are handled only once
            // content is in place.
            TouchTap += Select;
        }

        void Select(object sender, TouchEventArgs touchEvent)
        {
            if (data != null)
            {
                onSelected?.Invoke(this);
            }
        }
        /// <summary>
        /// Fills every child from the ad, or switches to the empty-slot look when adData.data is
        /// null.
        /// </summary>
        public void SetContent(AdData adData)
        {
            data = adData.data;
            if (data != null)
            {

                var locComponent = Game.GameDll.World.GetGlobalComponent<LocalizationComponent>();
                // An empty display name falls back to the localized default name.
                _name.HtmlText = locComponent.ApplyIdealFont(string.IsNullOrEmpty(data.DisplayName) ? "menu.DEFAULT_EMPIRE_NAME".LocString() : data.DisplayName.ToLocalUpper()); ;
            
                // A level of zero or below is shown as 99.
                _level.Text = data.Level > 0 ? data.Level.ToString() : "99";

                string imgPath = "";
                // AI-controlled sellers are recognised by this FedId string and get a fixed
                // localized name and a fallback tutorial portrait.
                if (data.FedId.ToString() == "none:AI_FRIEND")
                {
                    imgPath = !string.IsNullOrEmpty(data.Avatar) ? data.Avatar : $"Menus/assets/png/{UserInterface.Assets.tutorial.profiletoken_henry}";
                    _name.HtmlText = locComponent.ApplyIdealFont("menu.AI_FRIEND".LocString().ToLocalUpper());
                }
                else
                {
                    // The literal avatar value "none" is treated the same as a missing avatar.
                    imgPath = (!string.IsNullOrEmpty(data.Avatar) && data.Avatar != "none") ? data.Avatar : $"Menus/assets/png/{UserInterface.Assets.friends.img_friend_generic}";
                }
                _avatar.Img = imgPath;
                // Scale is reset first so the new size applies to the new image's natural size,
                // not to a scale left over from an earlier call.
                _avatar.ScaleX = _avatar.ScaleY = 1;
                _avatar.Width = _avatar.Height = _avatarSize;
                
                _token.Visible = true;
                // If the token key is not found, the image is set to null.
                _token.Img = Tokens.Table.GetByKey(data.TokenId)?.Data?.ProductionWheelIcon;
                // The image is 45% of the card height, centred horizontally and centred vertically
                // in a band of 0.612h below the top bar; at h=300 this gives height 135 and Y = 33
                // + (183.6 - 135)/2 = 57.3.
                _token.Height = AnchorBounds.Height * 0.45f;
                _token.ScaleX = _token.ScaleY;
                _token.X = (AnchorBounds.Width - _token.Width)/2f;
                _token.Y = _topBarHeight + ((AnchorBounds.Height * 0.612f) - _token.Height)/2;

                _tokenAmount.Text = $"x{data.Quantity.ToString()}";

                var refToken = data.TokenId.ToToken();
                _desc.Text = refToken?.Name.ToLocalUpper();

                var refCar = refToken?.ToCar();
                // Car tokens are drawn larger, at 55% of the height, in a 0.673h band raised by
                // 10.
                if (refCar != null)
                {
                    _token.Height = AnchorBounds.Height * 0.55f;
                    _token.ScaleX = _token.ScaleY;
                    _token.X = (AnchorBounds.Width - _token.Width) / 2f;
                    _token.Y = _topBarHeight - 10 + ((AnchorBounds.Height * 0.673f) - _token.Height) / 2;
                }
                _price.SetText(data.Price.LocNumber());
                _price.SetIcon("Menus/assets/png/newUIAssets/icons/coin_icon_32.png");
            }
            else
            {
                // Empty slot: a cancel icon takes the token's place, using the same sizing as a
                // normal token.
                _token.Img = $"Menus/assets/png/{UserInterface.Assets.friends.icon_cancel_invit}";
                _token.Height = AnchorBounds.Height * 0.5f;
                _token.ScaleX = _token.ScaleY;
                _token.X = (AnchorBounds.Width - _token.Width) / 2f;
                _token.Y =_topBarHeight + ((AnchorBounds.Height * 0.612f) - _token.Height) / 2;

                // The generic avatar is painted as a circle filled from the bitmap at its native
                // size, then scaled down to _avatarSize.
                var bmpData = Ixtarex.Engine.UI.Flash.Display.BitmapData.FromFile($"Menus/assets/png/{UserInterface.Assets.friends.img_friend_generic}");
                _avatar.ScaleX = _avatar.ScaleY = 1;
                _avatar.Graphics.EnableAntiAliasing = true;
                _avatar.Graphics.BeginBitmapFill(bmpData, new Rectangle(0, 0, bmpData.Width, bmpData.Height), false);
                // The centre and radius both come from the bitmap's width, so a square image is
                // fully covered by the circle.
                _avatar.Graphics.DrawCircle(bmpData.Width/2f,bmpData.Width/2f,bmpData.Width/2f);
                _avatar.Graphics.EndFill();
                _avatar.Height = _avatar.Width = _avatarSize;
            }
        }
    }
}
