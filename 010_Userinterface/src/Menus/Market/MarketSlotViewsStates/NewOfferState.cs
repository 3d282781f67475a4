/*
 * Draws the empty-slot placeholder that invites creating a deal. Everything is built once in the
 * constructor: a nine-slice background filling the bounds, an icon centred and raised by 35, and a
 * localized caption just below it. The view has no setter for its content and starts hidden, so
 * its owner must make it visible.
 */
using UserInterface.Controls;
using UserInterface.Config;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Aspects;
using Game.Utils;

namespace UserInterface.Menus.Market.MarketSlotViewsStates
{
    public class NewOfferState : ContainerControl
    {
        #region Fields

        private float _width;

        private float _height;

        NineSliceSprite _bgCreate;
        #endregion

        #region Constructors
        public NewOfferState(float width, float height)
        {
            _width = width;
            _height = height;

            Init();
        }
        #endregion

        #region Private functions
        void Init()
        {
            // Bounds must be set before the children, because the background and the centring
            // below read them.
            AnchorBounds = new Rectangle(0, 0, _width, _height);
            // Zero insets make the nine-slice stretch as one piece over the full slot.
            _bgCreate = new NineSliceSprite(Paths.ASSETS + Assets.market.bg_slot_create, this.AnchorBounds.Width, this.AnchorBounds.Height, 0, 0, 0, 0);
            AddChild(_bgCreate);

            // Icon and caption are locals, so nothing can change them after construction.
            BitmapBase _createOfferIcon = new BitmapBase();
            _createOfferIcon.Img = Assets.market.icon_create;
            AddChild(_createOfferIcon);
            // Centred after Img is assigned, so its real width and height are known.
            _createOfferIcon.X = (AnchorBounds.Width * .5f) - (_createOfferIcon.Width * .5f);
            _createOfferIcon.Y = (AnchorBounds.Height * .5f) - (_createOfferIcon.Height * .5f) - 35;

            TextBase _createOfferText = new TextBase();
            _createOfferText.Width = this.AnchorBounds.Width;
            _createOfferText.FontName = Constants.RAJDHANI_SEMIBOLD;
            _createOfferText.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _createOfferText.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _createOfferText.FontSize = 40;
            _createOfferText.TextColor = TextColors.MenuNavy;
            _createOfferText.Text = "menu.CREATE_A_DEAL".LocString();
            // Places the caption directly under the icon's bottom edge.
            _createOfferText.Y = _createOfferIcon.Y + _createOfferIcon.Height;
            AddChild(_createOfferText);

            this.Visible = false;
        }
        #endregion
    }
}
