/*
 * Builds a fixed 155 by 95 reward panel: a background image centered in the anchor bounds, an icon
 * bitmap with no image yet, a number label, and a row of three star slots placed above the panel.
 * The constructor does all of the layout in one pass through Init. Each star slot gets both a full
 * star and an empty star, added to the same container.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;

namespace UserInterface.Menus.CarCenter.AutoMakerHub
{
    [FastAccess]
    public class AutoMakerRewardBox : ContainerControl
    {        
        private NineSliceSprite _bg;
        private ContainerControl _starContainer;
        /// <summary>
        /// The full and empty star lists are filled in the same loop, so index i in each list
        /// refers to the same slot, 0 to 2.
        /// </summary>
        private List<BitmapBase> _starList;
        private List<BitmapBase> _starListEmpty;
        private BitmapBase _rewardIco;
        private TextBase _label;

        public AutoMakerRewardBox() : base()
        {
            Init();
        }
        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 155, 95);
            BitmapBase _rewardBg = new BitmapBase("Menus/assets/png/" + amp.reward_bg);
            // Centering uses the image's own size, so the image must know its width and height
            // when it is created; a 100 wide image lands at X = 77.5 - 50 = 27.5.
            _rewardBg.X = AnchorBounds.Width * 0.5f - _rewardBg.Width * 0.5f;
            _rewardBg.Y = AnchorBounds.Height * 0.5f - _rewardBg.Height * 0.5f;
            AddChild(_rewardBg);
            _rewardIco = new BitmapBase();
            AddChild(_rewardIco);

            _label = new TextBase();
            _label.Name = "_label";
            _label.FontSize = 40;
            // The label is 130 wide and sits at X 0, so centered text lines up at 65, left of the
            // panel's middle at 77.5.
            _label.Width = AnchorBounds.Width - 25;
            _label.Height = AnchorBounds.Height;
            _label.FontName = "rajdhani_semibold";
            _label.TextColor = 0xB8F1FF;
            _label.Align = TextFormatAlign.Center;
            _label.VAlign = TextFormatVAlign.Top;
            _label.MouseEnabled = false;
            _label.Text = "1";
            _label.Filters = TextColors.BlueShadow;

            _label.Y = 5;
            AddChild(_label);

            _starContainer = new ContainerControl();
            _starContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 27);
            _starContainer.X = 5;
            // A negative Y puts the star row above the panel's top edge, outside its AnchorBounds.
            _starContainer.Y = -25;
            AddChild(_starContainer);

            _starList = new List<BitmapBase>();
            _starListEmpty = new List<BitmapBase>();
            var xPosList = new List<float>() {25, 65, 105};
            for (var i = 0; i < 3; i++)
            {
                var star = new BitmapBase();
                star.Name = "star_" + i;
                star.Img = "Menus/assets/png/" + amp.icn_star_full;
                // For slot 0 the full star sits at (5, -14) in the container and the empty star at
                // (25, 5).
                star.X = xPosList[i] - 20;
                star.Y = -14;
                _starList.Add(star);
                _starContainer.AddChild(star);

                var starEmpty = new BitmapBase();
                starEmpty.Name = "starÈmpty_" + i;
                starEmpty.Img = "Menus/assets/png/" + amp.icn_star_empty;
                starEmpty.X = xPosList[i];
                starEmpty.Y = 5;
                _starListEmpty.Add(starEmpty);
                _starContainer.AddChild(starEmpty);
            }
        }
    }
}
