/*
 * Builds a fixed 220x220 preview of one offer: the token image, scaled to full height and centred
 * horizontally, with a translucent quantity badge in the bottom-right corner. Everything is
 * computed once in the constructor from the MarketSlot's token id and quantity, and nothing
 * refreshes it later.
 */
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Config;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Market.MarketSlotViewsStates
{
    class OfferPreview : Control
    {
        #region Fields

        BitmapBase _tokenImage;

        NineSliceSprite _tokenAmountBG;

        RectangleSprite _bgMask;

        TextBase _tokenAmount;
        #endregion

        #region Constructors
        public OfferPreview(MarketSlot data)
        {
            // Looks the token up by the offer's TokenId to get its icon.
            Game.Data.Token token = Game.Data.Tokens.Table.GetByKey(data.offer.TokenId)?.Data;
            AnchorBounds = new Rectangle(0, 0, 220, 220);

            #region Token image
            _tokenImage = new Controls.BitmapBase();
            _tokenImage.Img = token.ProductionWheelIcon;
            _tokenImage.Height = this.AnchorBounds.Height;
            // Copies the vertical scale to the horizontal one so the icon keeps its aspect ratio
            // after the height is forced to 220.
            _tokenImage.ScaleX = _tokenImage.ScaleY;
            _tokenImage.X = (this.AnchorBounds.Width * .5f) - (_tokenImage.Width * .5f);

            AddChild(_tokenImage);
            #endregion

            #region Token Amount 
            // A 123x65 badge ends up at X = 220-123 = 97 and Y = 220-65 = 155, flush with the
            // bottom-right corner.
            _tokenAmountBG = new NineSliceSprite(Paths.ASSETS + Assets.common.img_skewed, 123, 65, 0, 12, 0, 12);
            AddChild(_tokenAmountBG);
            Colorize.Tint(_tokenAmountBG, TextColors.MenuDarkGrey, 100);
            // Tinted dark grey, then half transparent, so the token image shows through the badge.
            _tokenAmountBG.Alpha = 0.5f;

            _tokenAmountBG.X = this.AnchorBounds.Width - _tokenAmountBG.Width;
            _tokenAmountBG.Y = this.AnchorBounds.Height - _tokenAmountBG.Height;


            _tokenAmount = new Controls.TextBase();
            _tokenAmount.Width = 83;
            _tokenAmount.FontSize = 50;
            _tokenAmount.FontName = Constants.RAJDHANI_SEMIBOLD;
            _tokenAmount.TextColor = 0xB8F1FF;
            _tokenAmount.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _tokenAmount.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            // Shows the quantity with an "x" prefix, so a quantity of 3 reads "x3".
            _tokenAmount.Text = "x" + data.offer.Quantity.ToString();
            _tokenAmount.Filters = TextColors.BlueShadow;

            // Centred on the badge: 97 + 61.5 - 41.5 = 117 for the 83-wide text.
            _tokenAmount.X = (_tokenAmountBG.X + (_tokenAmountBG.Width * .5f)) - (_tokenAmount.Width * .5f);
            // Centred vertically using the rendered text height rather than the field height.
            _tokenAmount.Y = (_tokenAmountBG.Y + (_tokenAmountBG.Height * .5f)) - (_tokenAmount.TextHeight * .5f);

            AddChild(_tokenAmount);
            #endregion

        }
        #endregion
    }
}
