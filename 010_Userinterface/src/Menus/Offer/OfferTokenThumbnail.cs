/*
 * Shows one token amount as a tile: an icon, a quantity label and a selection frame that is hidden
 * until Selected is set true. The static size must be set before a thumbnail is constructed,
 * because Init derives the tile bounds from it and lays out every child once. SetContent then
 * fills the label and icon and sizes the icon by token type. Multiplier tokens are fitted by
 * width, and other tokens are fitted by height.
 */
using Game.Data;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Menus.Inventory;

namespace UserInterface.Menus.Offer
{
    public class OfferTokenThumbnail : Control
    {
        /// <summary>
        /// Shared by every thumbnail and read only in Init, so a new value affects only thumbnails
        /// created afterwards.
        /// </summary>
        public static float size { set; get; }

        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                // The frame exists from construction on, because the constructor runs Init first.
                _selectedFrame.Visible = _selected;
            }
        }

        private TokenAmount _data;
        public TokenAmount Data { get => _data; }

        private TextBase _quantitylabel;
        private BitmapBase _tokenImage;
        private NineSliceSprite _selectedFrame;

        public OfferTokenThumbnail() 
        {
            Init();

            Name = "OfferTokenThumbnail";
            // With MouseChildren off, the icon and label do not take pointer input themselves.
            MouseChildren = false;
        }

        public void SetContent(TokenAmount data)
        {
            _data = data; 
            _quantitylabel.Text = data.amount.ToString();
            _tokenImage.Img = data.token.ProductionWheelIcon;

            // Multiplier icons get 110% of the tile width and sit 10 units above the top. Other
            // icons fill the height minus 20 and are centred vertically: with size 200 the tile is
            // 200x122, so the icon is 102 high at Y = 10.
            if(data.token.Type == Token.EType.Multiplier)
            {
                _tokenImage.Width = AnchorBounds.Width * 1.1f;
                // Copying the scale keeps the image's aspect ratio after only one dimension was
                // set.
                _tokenImage.ScaleY = _tokenImage.ScaleX;

                _tokenImage.Y = -10F;
            }
            else
            {
                _tokenImage.Height = AnchorBounds.Height - 20f;
                _tokenImage.ScaleX = _tokenImage.ScaleY;
                _tokenImage.Y = (AnchorBounds.Height - _tokenImage.Height) / 2;
            }
            // Runs after either branch has fixed the width, so the icon is centred horizontally in
            // both cases.
            _tokenImage.X = AnchorBounds.Width * 0.5F - _tokenImage.Width * 0.5F;
        }

        private void Init()
        {

            // The height is 61% of the width; size 200 gives a 200x122 tile.
            AnchorBounds = new Rectangle(0, 0, size, size * .61F);
            _selectedFrame = new NineSliceSprite(
                    "Menus/assets/png/" + Assets.edit_mode.img_selection,
                    AnchorBounds.Width,
                    AnchorBounds.Height + 40f,
                    0f, 60f, 0f, 60f);

            _selectedFrame.Visible = false;
            AddChild(_selectedFrame);
            // The frame is 40 taller than the tile, so centring it lets it extend 20 above and 20
            // below.
            _selectedFrame.X = AnchorBounds.Width * 0.5F - _selectedFrame.Width * 0.5f;
            _selectedFrame.Y = AnchorBounds.Height * 0.5F - _selectedFrame.Height * 0.5f;

            _tokenImage = new BitmapBase();
            AddChild(_tokenImage);

            _quantitylabel = new TextBase
            {
                Name = "quantitylabel",
                Width = AnchorBounds.Width - 60f,
                FontSize = 50,
                FontName = "rajdhani_semibold",
                TextColor = 0xEAECF6,
                Filters = Config.TextColors.LightBlueShadow,
                Align = TextFormatAlign.Center,
                Text = "3",
            };
            AddChild(_quantitylabel);
            // TextHeight is measured from the placeholder text, and the label keeps this position
            // for later amounts.
            _quantitylabel.Y = AnchorBounds.Height - _quantitylabel.TextHeight - 5F;

            // The hit area is only the tile bounds, so the overhanging part of the frame does not
            // receive taps.
            HitRect = AnchorBounds;
        }
    }
}
