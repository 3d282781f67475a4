/*
 * Builds a tutorial hint panel: a rounded background, a pointer bitmap, a name line, a title line,
 * and two captioned finger illustrations. Init creates every child in a fixed order with its fixed
 * localized text, and ends by calling AlignAssets. AlignAssets then positions the children from
 * their measured sizes. The two finger groups each live in their own Sprite, so each image and its
 * caption move as one unit and can be anchored to the panel's bottom corners.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Popups.HintEditMode
{
    public class HintBubble : ContainerControl
    {
        /// <summary>
        /// The parts are public and are all created in Init.
        /// </summary>
        public NineSliceSprite _bgImage;
        public BitmapBase _bubblePoint;
        public BitmapBase _oneFingerImage;
        public BitmapBase _twoFingerImage;
        public TextBase _twoFingerText;
        public TextBase _oneFingerText;
        public TextBase _nameChar;
        public TextBase _hintText;
        public Sprite _oneFingerContainer;
        public Sprite _twoFingerContainer;
        public HintBubble() : base()
        {
            Init();
        }

        private void Init()
        {
            // The 900 by 420 background is the frame that AlignAssets measures when it places the
            // finger groups in the bottom corners.
            _bgImage = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg_round, 900, 420, 0, 0, 0, 0);
            UserInterface.Utilities.Colorize.Tint(_bgImage, 0xFFFFFF, 1f);
            AddChild(_bgImage);

            _bubblePoint = new BitmapBase();
            _bubblePoint.Img = Assets.tutorial.pointe;
            // The negative X puts the pointer outside the panel's left edge.
            _bubblePoint.X = -63;
            _bubblePoint.Y = 75;
            AddChild(_bubblePoint);

            _oneFingerContainer = new Sprite();
            AddChild(_oneFingerContainer);

            _twoFingerContainer = new Sprite();
            AddChild(_twoFingerContainer);

            _oneFingerImage = new BitmapBase();
            _oneFingerImage.Img = Assets.edit_mode.img_1finger;
            _oneFingerContainer.AddChild(_oneFingerImage);

            _twoFingerImage = new BitmapBase();
            _twoFingerImage.Img = Assets.edit_mode.img_2fingers;
            _twoFingerContainer.AddChild(_twoFingerImage);

            _twoFingerText = new TextBase();
            _twoFingerText.Name = "_twoFingerText";
            // Both captions are 400 wide, and AlignAssets centres each finger image over that
            // width. Y = 150 sets the caption below the image's top within the group.
            _twoFingerText.Width = 400;
            _twoFingerText.TextColor = 0x16AECF;
            _twoFingerText.FontName = "rajdhani_semibold";
            _twoFingerText.Align = TextFormatAlign.Center;
            _twoFingerText.Text = LocStringExtensions.LocString("menu.GROUNDPAINTING_TUTO_STEP_2", true);
            _twoFingerText.FontSize = 45;
            _twoFingerText.Y = 150;
            _twoFingerContainer.AddChild(_twoFingerText);

            _oneFingerText = new TextBase();
            _oneFingerText.Name = "_oneFingerText";
            _oneFingerText.Width = 400;
            _oneFingerText.TextColor = 0x16AECF;
            _oneFingerText.FontName = "rajdhani_semibold";
            _oneFingerText.Align = TextFormatAlign.Center;
            _oneFingerText.Text = LocStringExtensions.LocString("menu.GROUNDPAINTING_TUTO_STEP_1", true);
            _oneFingerText.FontSize = 45;
            _oneFingerText.Y = 150;
            _oneFingerContainer.AddChild(_oneFingerText);

            _nameChar = new TextBase();
            _nameChar.Name = "_nameChar";
            // The name and title lines are left aligned and 300 wide, and they are stacked from
            // the top-left corner.
            _nameChar.Width = 300;
            _nameChar.TextColor = 39354;
            _nameChar.FontName = "rajdhani_semibold";
            _nameChar.Align = TextFormatAlign.Left;
            _nameChar.Text = LocStringExtensions.LocString("tutorial.GWEN", false);
            _nameChar.FontSize = 45;
            AddChild(_nameChar);

            _hintText = new TextBase();
            _hintText.Name = "_hintText";
            _hintText.Width = 300;
            _hintText.TextColor = 4218730;
            _hintText.FontName = "rajdhani_semibold";
            _hintText.Align = TextFormatAlign.Left;
            _hintText.Text = LocStringExtensions.LocString("menu.GROUNDPAINTING_TUTO_TITLE", false);
            _hintText.FontSize = 45;
            AddChild(_hintText);

            // This must run last, because it reads text heights, image widths and container sizes
            // that only exist once every child is added and its text is set.
            AlignAssets();
        }

        private void AlignAssets()
        {
            _nameChar.X = 35;
            _nameChar.Y = 35;

            _hintText.X = 35;
            // The title follows the name's real text height plus 5, so a longer or wrapped name
            // pushes it down instead of overlapping it.
            _hintText.Y = _nameChar.Y + _nameChar.TextHeight + 5;

            // This centres the image over the 400-wide caption. An image 120 wide gets X = 200 -
            // 60 = 140.
            _twoFingerImage.X = _twoFingerText.Width * 0.5f - _twoFingerImage.Width * 0.5f;
            _oneFingerImage.X = _oneFingerText.Width * 0.5f - _oneFingerImage.Width * 0.5f;

            // The one-finger group sits 35 in from the background's left edge.
            _oneFingerContainer.X = _bgImage.X + 35;
            // Its bottom sits 35 above the background's bottom. With a height of 420 and a group
            // 250 high, Y = 420 - 250 - 35 = 135.
            _oneFingerContainer.Y = _bgImage.Height - _oneFingerContainer.Height - 35;

            // This mirrors the one-finger group: the right edge is 35 in from the background's
            // right side and the bottom is 35 above its bottom.
            _twoFingerContainer.X = _bgImage.Width - _twoFingerContainer.Width - 35;
            _twoFingerContainer.Y = _bgImage.Height - _twoFingerContainer.Height - 35;
        }
    }
}
