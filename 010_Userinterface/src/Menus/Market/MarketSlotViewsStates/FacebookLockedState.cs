/*
 * Builds the locked view of a market slot that asks for Facebook friends: a nine-slice background,
 * a centered friends picture, a wrapped white label under it and a small Facebook icon beside the
 * label. The constructor stores the size and runs Init, which creates every child, so SetContent
 * can later swap the placeholder text for the cost message.
 */
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Utilities;
using UserInterface.Assets;
using Game.Utils;

namespace UserInterface.Menus.Market.MarketSlotViewsStates
{
    public class FacebookLockedState : ContainerControl
    {
		private float _width = 0f;
        private float _height = 0f;
        private NineSliceSprite _bgFaceBook = null;
        private TextBase _facebookLabel = null;

        /// <summary>
        /// Width and height are stored first because Init sizes AnchorBounds and the background
        /// from them.
        /// </summary>
        public FacebookLockedState(float width, float height)
        {
            _width = width;
            _height = height;

            //create
            Init();
        }

        public void SetContent(int cost)
        {
            // Replaces the placeholder text set in Init with the localized message formatted with
            // cost.
            _facebookLabel.Text = "menu.NEED_X_FACEBOOK_FRIEND".LocString(cost);
        }

        private void Init()
        {
            AnchorBounds = new Rectangle(0f, 0f, _width, _height);
            _bgFaceBook = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.market.bg_slot_facebook, AnchorBounds.Width, AnchorBounds.Height, 0f, 0f, 0f, 0f);
            AddChild(_bgFaceBook);

            var fbFriendsImg = new BitmapBase();
            fbFriendsImg.Img = UserInterface.Assets.market.img_facebook_friends;
            AddChild(fbFriendsImg);
            // Centers the picture, then lifts it by 40; a 400 by 300 slot with a 100 by 80 picture
            // gives X = 200 - 50 = 150 and Y = 150 - 40 - 40 = 70.
            fbFriendsImg.X = AnchorBounds.X + (AnchorBounds.Width * 0.5f) - fbFriendsImg.Width * 0.5f;
            fbFriendsImg.Y = AnchorBounds.Y + (AnchorBounds.Height * 0.5f) - fbFriendsImg.Height * 0.5f - 40f;

            _facebookLabel = new TextBase();
            _facebookLabel.Width = 300f;
            _facebookLabel.FontSize = 25;
            _facebookLabel.FontName = "rajdhani_semibold";
            _facebookLabel.AntiSpillType = AntiSpillType.Squeeze;
            _facebookLabel.Align = TextFormatAlign.Left;
            _facebookLabel.TextColor = 0xFFFFFF;
            _facebookLabel.Multiline = true;
            AddChild(_facebookLabel);
            _facebookLabel.Text = "menu.CREATE_A_DEAL".LocString();
            // The label starts at a fixed X of 90, whatever the slot width, and 10 below the
            // picture.
            _facebookLabel.X = 90f;
            _facebookLabel.Y = fbFriendsImg.Y + fbFriendsImg.Height + 10f;
            
            var facebookBitmap = new BitmapBase();
            facebookBitmap.Img = UserInterface.Assets.common.icon_Facebook;
            facebookBitmap.ScaleX = facebookBitmap.ScaleY = 0.6f;
            AddChild(facebookBitmap);
            // Places the icon so its right edge meets the label's left edge.
            facebookBitmap.X = _facebookLabel.X - facebookBitmap.Width;
            facebookBitmap.Y = _facebookLabel.Y;
        }
    }
}
